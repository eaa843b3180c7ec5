/*
 * Makes an object bob and rock in place: each frame it moves along its local z axis and turns
 * about z, reversing each motion at limits measured from its starting height and z angle.
 * ComputeSpeed turns the position within each range into a speed on a sine curve between the min
 * and max speeds. UpdateDirection flips the two direction flags after each step. The pause manager
 * can freeze the motion through the IPausable methods.
 */
using System;

using JalbeVio;
using JalbeVio.Pause;
using UnityEngine;

public class FloatingCup : IxteFen, IPausable {	
	
	//--FIELDS--
	#region Fields

    public float m_MaxUpwardsMovement = -0.1f;
    public float m_MaxDownwardsMovement = 0.3f;
    public float m_MinRollSpeed = 0.05f;
    public float m_MaxRollSpeed = 0.15f;
    public float m_MaxClockwiseRotation = 0.08f;
    public float m_MaxCounterclockwiseRotation = 0.15f;
    public float m_MinRotationSpeed = 5;
    private float m_MidRotationSpeed = 10;
    public float m_MaxRotationSpeed = 15;

    private float m_InitialYPosition;
    private float m_InitialZRotation;
    private int m_MovementDirection = 1;
    private int m_RotationDirection = 1;
    private bool m_IsPaused;
    private PauseManager m_PauseManager;
	#endregion
	
	//--CONSTRUCTORS--
	#region Constructors
	
	override protected void Start() {
		base.Start();
        // The limits stay tied to the pose captured here rather than to the moving transform.
        m_InitialYPosition = transform.position.y;
		m_InitialZRotation = transform.eulerAngles.z;
        m_MidRotationSpeed = (m_MaxRotationSpeed + m_MidRotationSpeed) / 2.0f;
        Register(PauseManager.ELayer.Game);
	}
	#endregion
	
	//--PROPERTIES--
	#region Properties
	#endregion
	
	//--METHODS--
	#region Methods
    override protected void Update() {
        if (m_IsPaused == true) {
            return;
        }
        
        base.Update();
        float movement;
        float rotation;
        float speed;

        float minPosition = m_InitialYPosition - m_MaxDownwardsMovement;
        float maxPosition = m_InitialYPosition + m_MaxUpwardsMovement;
        // If a range is empty or inverted, that motion is skipped entirely.
        if (minPosition < maxPosition) {        
            speed = ComputeSpeed(transform.position.y, minPosition, maxPosition, m_MinRollSpeed, m_MaxRollSpeed);
            movement = m_MovementDirection * speed * Time.deltaTime;
            transform.Translate(0, 0, movement);
        }
        
        minPosition = m_InitialZRotation - m_MaxClockwiseRotation;
        maxPosition = m_InitialZRotation + m_MaxCounterclockwiseRotation;
        if (minPosition < maxPosition) {
            // DeltaAngle gives the signed offset from the start angle and avoids the 0/360 wrap. A
            // start of 0 and a current 359.95 yields -0.05, not 359.95.
            speed = ComputeSpeed(m_InitialZRotation + Mathf.DeltaAngle(m_InitialZRotation, transform.eulerAngles.z), minPosition, maxPosition, m_MinRotationSpeed, m_MaxRotationSpeed);
            rotation = m_RotationDirection * speed * Time.deltaTime;
            transform.Rotate(0, 0, rotation);
        }

        UpdateDirection();
    }

    /// <summary>
    /// No state is returned, and Resume ignores its param.
    /// </summary>
    public virtual object[] Pause(object layer) {
        m_IsPaused = true;
        return null;
    }

    public virtual void Resume(object[] param, object layer) {
        m_IsPaused = false;
    }

    public virtual void Register(object layer) {
        // The manager is cached in m_PauseManager. Unregister reads that field, so Register must
        // run first.
        Singleton<PauseManager>.GetInstance(ref m_PauseManager);
        m_PauseManager.RegisterObject(this, layer);
    }

    public virtual void Unregister() {
        m_PauseManager.UnregisterObject(this);
    }
	#endregion
	
	#region Methods (Private)
	
    private void UpdateDirection() {
        if (m_MovementDirection == 1) {
            if (transform.position.y <= m_InitialYPosition - m_MaxDownwardsMovement) {
                m_MovementDirection = -1;
            }
        } else if (m_MovementDirection == -1) {
            if (transform.position.y >= m_InitialYPosition + m_MaxUpwardsMovement) {
                m_MovementDirection = 1;
            }
        }

        // The rotation flag flips using the same signed offset from the start angle that Update
        // uses.
        if (m_RotationDirection == 1) {
            if (Mathf.DeltaAngle(m_InitialZRotation, transform.eulerAngles.z) >= m_MaxCounterclockwiseRotation) {
                m_RotationDirection= -1;
            }
        } else if (m_RotationDirection == -1) {
            if (Mathf.DeltaAngle(m_InitialZRotation, transform.eulerAngles.z) <= -m_MaxClockwiseRotation) {
                m_RotationDirection = 1;
            }
        }
    }

    /// <summary>
    /// For roll speeds 0.05 and 0.15, medSpeed is 0.10. A mu of 0 gives angle -π/2 and speed 0.05,
    /// mu 0.5 gives π/2 and 0.15, and mu 1 gives 3π/2 and 0.05 again.
    /// </summary>
    private float ComputeSpeed(float currentPosition, float minPosition, float maxPosition, float minSpeed, float maxSpeed) {        
        float speed;
        float medSpeed = (maxSpeed + minSpeed) / 2.0f;
        float mu; // (Where am I between first and second positions?
        float angle; // in radians

        mu = Matht.GetMu(minPosition, maxPosition, currentPosition);
        angle = mu * 2 * (float)Math.PI;
        angle -= (float)Math.PI / 2;
        speed = (maxSpeed - medSpeed) * Mathf.Sin(angle) + medSpeed;
        return speed;
    }
	#endregion
	
	
}
