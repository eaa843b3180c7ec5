/*
 * Spins the object about its local z axis at m_SpeedRotation degrees per second, scaled by frame
 * time; the default -70 turns it the negative way.
 */
using UnityEngine;
using JalbeVio;

public class VentilatorScript : IxteFen
{
    #region Public

    private Vector3 m_RotationAxe = new Vector3(0, 0, 1);
    public float m_SpeedRotation = -70;

    protected override void Update()
    {
        base.Update();
        transform.Rotate(m_RotationAxe, m_SpeedRotation * Time.deltaTime);
    }
    #endregion
}
