/*
 * A test driver for a body that carries DontGoThroughThings, limited to layer 17. Space teleports
 * the body back to its start position and fires it straight down at m_Power. The GUI shows the
 * component's FramesBeforeCollision every frame.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Physics;

public class NetSoftBodies : IxteFen 
{
    #region Public
    public float m_Power = 12f;

    #endregion

    #region Private
    DontGoThroughThings m_Dont = null;
    Vector3 m_StartPosition = Vector3.zero;
    #endregion

    #region Call backs

    protected override void Start()
    {
        base.Start();
        // DontGoThroughThings must be on the same object; without it GetComponent returns null and
        // the next line throws.
        m_Dont = this.gameObject.GetComponent<DontGoThroughThings>();
        //NetLayer
        m_Dont.LayerMask = 1 << 17;

        m_StartPosition = transform.position;
    }

    protected override void Update() 
	{
        base.Update();
        if (Input.GetKeyDown(KeyCode.Space))
        {
            transform.position = m_StartPosition;
            rigidbody.isKinematic = false;
            // Up times minus m_Power points downward at m_Power, which is 12 by default.
            rigidbody.velocity = Vector3.up * -m_Power;
        }
    }

    private void OnGUI()
    {
        Rect r = ScreenDevice.CreateRect(0, 0, 1, 1);
        GUI.Label(r, "FramesBeforeCollision: " + m_Dont.FramesBeforeCollision);
    }
    #endregion

}
