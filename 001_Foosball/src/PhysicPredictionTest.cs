/*
 * On Start it asks the prediction component for the launch velocity that carries the ball from its
 * current position past the target's x, using the component's XAfterTargetPosX check, and stores
 * the result. Pressing Space releases the ball with that velocity.
 */
using JalbeVio.Physics;
using UnityEngine;

public class PhysicPredictionTest : MonoBehaviour 
{
    #region Public
    /// <summary>
    /// All three references must be set in the inspector, because Start dereferences each of them.
    /// </summary>
    [SerializeField]
    GameObject m_Ball = null;
    [SerializeField]
    GameObject m_Target = null;
    [SerializeField]
    PhysicPredictionComponent m_PPComponent = null;
    #endregion

    #region Private
    Vector3[] m_Positions;
    Vector3 m_Velocity = Vector3.zero;
    #endregion

    #region Call backs
    private void Start() 
	{
        m_Velocity = Vector3.up * 6f + Vector3.right * 4f;
        m_PPComponent.TargetPosition = m_Target.transform.position;
        m_PPComponent.ConditionToCheck = m_PPComponent.XAfterTargetPosX;
        m_PPComponent.PredictVelocityAndSlopeNeeded(m_Ball.transform.position);
        // Replaces the up-and-right starting value set above with the computed one.
        m_Velocity = m_PPComponent.ComputedVelocity;
	}
	
	private void Update() 
	{
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // Try it
            m_Ball.rigidbody.isKinematic = false;
            m_Ball.rigidbody.velocity = m_Velocity;
        }
    }

    private bool ConditionCheckTest(Vector3 position, Vector3 velocity, float timeElapsed) 
    {
        // && binds tighter than ||, so this is true once past 1 s while below y = -1, or after 4 s
        // regardless of position.
        if (timeElapsed > 1f && position.y < -1f || timeElapsed > 4f)
        {
            return true;
        }
        return false;
    }
    #endregion
}
