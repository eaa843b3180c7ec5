using UnityEngine;
using JalbeVio;
using JalbeVio.Pause;

/// <summary>
/// This class manages etherAndAir's flower behavior. 
/// It is used to implement IWindable, the interface which is used by the wind manager to communicate with the object.</summary>
public class WindFlower : IxteFen, IPausable, IWindable
{
    private const float c_FrictionThreshold = 1.0f;
    private const float c_RiseFactor = 3.0f;

    private float m_BrakingFactor = 1.5f;
    private float m_CurrentRotationForce;
    private float m_ValueVector;
    private float m_HighFactor = 1.0f;

    private Vector3 m_VectorRight = Vector3.right;
    private Vector3 m_VectorForward = Vector3.forward;

    private PauseManager m_PauseManager;
    private bool m_IsPaused;


    //***     Methodes     *****************************************************  

    #region unity methods
    protected override void Start()
    {
        base.Start();

        // Rotation is reset before the axes are read, so m_VectorRight and m_VectorForward match
        // the parent's axes and stay fixed while the flower spins.
        transform.localRotation = Quaternion.identity;

        m_VectorRight = transform.right;
        m_VectorForward = transform.forward;
        // WindManager drives ComputeValueVector and UpdateWind; OnDestroy removes both this
        // registration and the pause one.
        Singleton<WindManager>.Instance.Register(this);

        Register(PauseManager.ELayer.Physic);

    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        Singleton<WindManager>.Instance.UnRegister(this);
        Unregister();
    }
    #endregion
    #region IPausable Members

    /// <summary>
    /// Pause the object.
    /// </summary>
    public object[] Pause(object layer)
    {
        m_IsPaused = true;

        return null;
    }
    /// <summary>
    /// Register the object to the PauseManager.
    /// </summary>
    public void Register(object layer)
    {
        // Registers on both Physics and Sound whatever layer is passed; a Pause from either sets
        // m_IsPaused, and a Resume from either clears it.
        m_PauseManager = Singleton<PauseManager>.Instance;
        m_PauseManager.RegisterObject(this, PauseManager.ELayer.Physic);
        m_PauseManager.RegisterObject(this, PauseManager.ELayer.Game);
    }
    /// <summary>
    /// Resume the objcet.
    /// </summary>
    public void Resume(object[] param, object layer)
    {
        m_IsPaused = false;
    }
    /// <summary>
    /// Unregister the object from the PauseManager.
    /// </summary>
    public void Unregister()
    {
        m_PauseManager.UnregisterObject(this);
    }

    #endregion


    #region IWindable Members
    /// <summary>
    /// This method is called when the normal of the wind is changing.</summary>
    /// <param name="windVector"> The direction of the wind.</param>
    public void ComputeValueVector(Vector3 windVector)
    {
        m_ValueVector = ValueScalarVector(windVector);
    }
    /// <summary>
    /// Update rotation of the object depending on the wind
    /// </summary>
    /// <param name="windForce"> The force of the wind</param>
    public void UpdateWind(float windForce)
    {
        // The force is left untouched while paused, so the spin continues at the same rate after
        // resume.
        if (m_IsPaused)
        {
            return;
        }

        //positive rotation and positive vector
        if (m_CurrentRotationForce >= 0 && m_ValueVector > 0)
        {
            // Same sign: the force grows toward windForce and shrinks back once past it. The step
            // is deltaTime × windForce × 3 × value: wind 2, value 0.5 and deltaTime 0.02 give
            // 0.06.
            if (m_CurrentRotationForce < windForce)
            {
                m_CurrentRotationForce += Time.deltaTime * windForce * c_RiseFactor * m_ValueVector;
            }
            else
            {
                m_CurrentRotationForce -= Time.deltaTime * windForce * c_RiseFactor * m_ValueVector;
            }
        }

        //negative rotation and negative vector
        if (m_CurrentRotationForce < 0 && m_ValueVector < 0)
        {
            if (Mathf.Abs(m_CurrentRotationForce) < windForce)
            {
                m_CurrentRotationForce += Time.deltaTime * windForce * c_RiseFactor * m_ValueVector;
            }
            else
            {
                m_CurrentRotationForce -= Time.deltaTime * windForce * c_RiseFactor * m_ValueVector;
            }
        }
        //negative rotation and positive vector
        if (m_CurrentRotationForce < 0 && m_ValueVector > 0)
        {
            // Opposite signs: the force is pushed toward the wind's side. The checks run in
            // sequence, so a frame that flips the sign can apply a second branch.
            m_CurrentRotationForce += Time.deltaTime * windForce * c_RiseFactor * m_ValueVector;
        }
        //positive rotation and negative vector
        if (m_CurrentRotationForce > 0 && m_ValueVector < 0)
        {
            m_CurrentRotationForce += Time.deltaTime * windForce * c_RiseFactor * m_ValueVector;
        }

        //friction
        if (windForce < c_FrictionThreshold)
        {
            //positive rotation
            if (m_CurrentRotationForce > 0)
            {
                // Below the friction threshold, every branch moves the force toward zero by
                // deltaTime × 1.5 × |value|, e.g. 0.015 at value 0.5 and deltaTime 0.02; a small
                // force can overshoot past zero.
                if (m_ValueVector > 0)
                {
                    m_CurrentRotationForce -= Time.deltaTime * m_BrakingFactor * m_ValueVector;
                }
                else
                {
                    m_CurrentRotationForce += Time.deltaTime * m_BrakingFactor * m_ValueVector;
                }

            }
            //negative rotation
            else
            {
                if (m_ValueVector > 0)
                {
                    m_CurrentRotationForce += Time.deltaTime * m_BrakingFactor * m_ValueVector;
                }
                else
                {
                    m_CurrentRotationForce -= Time.deltaTime * m_BrakingFactor * m_ValueVector;
                }
            }
        }

        // The force is applied as degrees per call around local Y, without deltaTime scaling.
        transform.Rotate(0f, m_HighFactor * m_CurrentRotationForce, 0f, Space.Self);

    }
    #endregion
    #region Methodes
    /// <summary>
    /// This method calculates the value of the scalar of the local vectors .
    /// </summary>
    /// <param name="VectorWind">The direction of the wind</param>
    /// <returns>The value of the scalar of the local vector righ and forward</returns>
    private float ValueScalarVector(Vector3 VectorWind)
    {
        float valueRight = 0;
        float valueForward = 0;

        // The wind's component along the right axis is used; the forward axis counts only when the
        // wind is exactly perpendicular to right. If both are zero the result is 0, and the wind
        // then changes nothing.
        valueRight = Vector3.Dot(VectorWind, m_VectorRight);


        // if the wind direction is orthonormal to the right vector.
        if (valueRight == 0)
        {
            valueForward = Vector3.Dot(VectorWind, m_VectorForward);

            if (valueForward != 0)
                return valueForward;
        }
        return valueRight;
    }
    
    #endregion

}
