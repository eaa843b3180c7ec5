/*
 * A test launcher for a sphere. While the rigidbody is kinematic, a prediction component draws the
 * path the ball would follow at m_Power along transform.forward, and that path ends once y drops
 * under zero. Pressing L launches the ball with that velocity and turns prediction off. Pressing L
 * again puts it back at the saved pose and turns prediction on. Each physics step refreshes the
 * predicted velocity and damps the real one while the ball is low.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Physics;

public class BallLauncher : IxteFen
{
    #region Public

    public float m_Power = 20f;
    public bool m_ClearConsoleAtLaunch = true;
    public float m_Friction = 0;
    public bool m_BreakAtLaunch = false;
    /// <summary>
    /// Filled in Start from the sphere collider's radius, so the object needs a SphereCollider;
    /// with any other collider the as-cast yields null and reading radius throws.
    /// </summary>
    float m_Radius = 0;

    #endregion

    #region Private

    PhysicPredictionComponent m_PredictionComponent = null;
    Vector3 m_StartPosition = Vector3.zero;
    Quaternion m_StartRotation = Quaternion.identity;

    #endregion

    #region Call backs
    protected override void Start()
    {
        base.Start();
        transform.IsValid();
        // Reuses an existing PhysicPredictionComponent or adds one, so the later calls in this
        // class always have a component to talk to.
        m_PredictionComponent = gameObject.GetComponent<PhysicPredictionComponent>();
        if (m_PredictionComponent == null)
        {
            m_PredictionComponent = gameObject.AddComponent<PhysicPredictionComponent>();
        }
        m_PredictionComponent.DrawGizmo = true;
        m_PredictionComponent.Predict = true;
        m_PredictionComponent.WantedVelocity = transform.forward * m_Power;
        m_PredictionComponent.DefaultEndCondition = PhysicPredictionComponent.EDefaultEndCondition.YUnderZero;
        m_Radius = (collider as SphereCollider).radius;
    }

    protected override void Update()
    {
        base.Update();
        if (Input.GetKeyDown(KeyCode.L))
        {
            // Kinematic means the ball is resting, so this press launches it; otherwise it is
            // flying and this press resets it.
            if (rigidbody.isKinematic)
            {
                // The pose is saved at launch time, so a reset returns to wherever the ball sat
                // when L was pressed, not to where it was at Start.
                m_StartPosition = transform.position;
                m_StartRotation = transform.rotation;
                rigidbody.isKinematic = false;
                rigidbody.velocity = transform.forward * m_Power;
                m_PredictionComponent.Predict = false;
                if (m_BreakAtLaunch)
                {
                    Debug.Break();
                }
            }
            else
            {
                rigidbody.isKinematic = true;
                transform.position = m_StartPosition;
                transform.rotation = m_StartRotation;
                m_PredictionComponent.Predict = true;
            }
        }	
	}

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        // Refreshed every physics step so the preview follows any change of rotation or m_Power
        // made while aiming.
        m_PredictionComponent.WantedVelocity = transform.forward * m_Power;

        // For reaching end condition
        FakeFriction();
    }
    #endregion

    #region Private
    private void FakeFriction()
    {
        if (rigidbody.isKinematic)
        {
            return;
        }

        // Damping applies only while the ball's centre is at or below one radius above y = 0.
        if (transform.position.y <= m_Radius)
        {
            float sqrMagnitude = rigidbody.velocity.sqrMagnitude;
            float ratio = 1f;
            // Fast balls lose speed in proportion to squared speed: speed 10 with m_Friction 2
            // gives 2*100*0.001 = 0.2, so ratio 0.8. Below speed 1 the loss is half the clamped
            // friction: 0.4 gives ratio 0.8. With the default friction of 0 the ratio stays 1.
            if (sqrMagnitude > 1f)
            {
                ratio -= Mathf.Clamp(m_Friction * sqrMagnitude * 0.001f, 0, 1);
            }
            else
            {
                ratio -= Mathf.Clamp(m_Friction, 0, 1) * 0.5f;
            }
            rigidbody.velocity *= ratio;
        }
    }
    #endregion
}
