/*
 * Smash state: on entry it notifies the controller, freezes the ball's physics at its current
 * position and picks an interpolation step by smash type. Each fixed step slides the ball toward
 * the controller's anchor until the controller allows sending. Then a velocity that clears the net
 * is searched for and passed to Shoot with no initial velocity. The search follows the counter's,
 * with finer steps, no random jitter and debug drawing of the rays and the last checked path.
 */
namespace Futvolley.Avatar.States
{
    using UnityEngine;
	
	using JalbeVio.Physics;

    public class AvatarControllerSmash  :	Sports.Actor.AActorControllerBase<AvatarController, Avatar>.ActorControllerState
    {
		public Vector3 Target
	    {
	        get { return m_Target; }
	        set { m_Target = value; }
	    }
	    private Vector3 m_Target = Vector3.zero;
	
	    public int FrameBeforeSnap
	    {
	        get
	        {
	            return m_FrameBeforeSnap;
	        }
	        set
	        {
	            m_FrameBeforeSnap = value;
	        }
	    }
		
		private bool m_BallSent;
		private int m_FrameBeforeSnap;
		
		
		private Vector3 m_InitialBallPos = Vector3.zero;
		
		private float m_InterpolT;
		private float m_StepT;
		
		private int m_FrameCount;

		public AvatarControllerSmash() : base((int)AvatarController.EStatesId.Smash) { }

        protected override void   StateEnter()
        {
            base.StateEnter();

            m_ContextFSM.ActorControllerTyped.EnterInSmash();

            // Reset on each entry so every smash sends the ball once.
            m_BallSent = false;
			
			m_InterpolT = 0;
			
			m_FrameCount = 1;

			m_InitialBallPos = m_ContextFSM.ActorControllerTyped.Ball.Position;
			// There is no snap delay here: the ball is captured and frozen at once, so the first
			// fixed step already moves it.
			m_ContextFSM.ActorControllerTyped.Ball.rigidbody.isKinematic = true;
			
			// Head smashes reach the anchor in 5 steps of 0.2; others take 12 steps of 1/12.
			if(m_ContextFSM.ActorControllerTyped.SmashHead)
			{
				m_StepT = 0.2f;
			}
			else
			{
				m_StepT = 1.0f / 12.0f;
			}

        }

        protected override void 	StateFixedUpdate()
        {
			base.StateFixedUpdate();
			
			if(!m_BallSent)
            {
				// Lerp clamps t at 1, so after the last step the ball stays on the anchor until it
				// is sent.
				m_InterpolT = m_StepT * m_FrameCount;
				m_ContextFSM.ActorControllerTyped.Ball.Position = Vector3.Lerp(m_InitialBallPos, m_ContextFSM.ActorControllerTyped.BallAnchorPos, m_InterpolT);
				   
				m_FrameCount++;
				                        
				if(m_ContextFSM.ActorControllerTyped.SmashCanSendTheBall())
				{
					m_BallSent = true;
					Vector3 velocity = ComputeVelocity();
					m_ContextFSM.ActorControllerTyped.Ball.Shoot(m_Target,
						                                        velocity,
																m_ContextFSM.ActorControllerTyped.Team.TeamIdentifier,
																m_ContextFSM.ActorControllerTyped.AvatarID,
																Vector3.zero, //no impact of the initial velocity of the smash
																m_ContextFSM.ActorControllerTyped.GGIColor);

				}
            }
        }

        protected override bool ShouldExitState()
        {
            return m_ContextFSM.ActorControllerTyped.IsSmashOver();
        }

        protected override void 	StateExit()
        {
			m_ContextFSM.ActorControllerTyped.ExitSmash();
            base.StateExit();
        }
        
        /// <summary>
        /// Same inputs as the counter: unit directions to the target and to the over-net point,
        /// half the collider height as radius, and net height plus radius as the minimum. Both rays
        /// are drawn in the scene view.
        /// </summary>
        private Vector3 ComputeVelocity()
		{
			Vector3 overNetTarget = m_ContextFSM.ActorControllerTyped.TargetSystem.DataTable.Field.OverNetPos;
			Vector3 direction = m_Target - m_ContextFSM.ActorControllerTyped.Ball.Position;
			Vector3 overNetDirection =  overNetTarget - m_ContextFSM.ActorControllerTyped.Ball.Position;
			
			float ballRadius = m_ContextFSM.ActorControllerTyped.Ball.ColliderCpmt.bounds.size.y / 2.0f;
			float minimumPosY = overNetTarget.y + ballRadius;
			
			
			direction = direction.NormalizedSafe();
			overNetDirection = overNetDirection.NormalizedSafe();
			Debug.DrawRay(m_ContextFSM.ActorControllerTyped.Ball.Position, direction, Color.gray);
			Debug.DrawRay(m_ContextFSM.ActorControllerTyped.Ball.Position, overNetDirection, Color.magenta);
			Debug.Break();
			
			return GetHighestVelocityPossible(ref direction, overNetDirection, ballRadius, minimumPosY);
		}

		/// <summary>
		/// Starts from the higher y of the two directions plus the radius; for |target.x| &lt;= 2
		/// it adds 0.4 to y and 0.2 to the minimum height. Steps are 0.02, or 0.1 near x = 0, so
		/// ten tries raise y by at most 0.2 or 1.0.
		/// </summary>
		private Vector3 GetHighestVelocityPossible(ref Vector3 direction,
			                              Vector3 overNetDirection,
			                              float ballRadius,
			                              float minimumPosY)
		{
			float maxY = direction.y;
			float ySteps = 0.02f;
			int tries = 10;
			
			//Cas ou la trajectoire principale est plus basse que OverNetTarget (on applique donc un avantage de trajectoire qui y passe)
			if(direction.y < overNetDirection.y)
			{
				maxY = overNetDirection.y;
			}
			
			//Application de l'offset (rayon du ballon)
			direction.y = maxY + ballRadius;

			//Cas ou le shoot va vers l'animateur
			if(Mathf.Abs(m_Target.x) <= 2.0f)
			{
				minimumPosY += 0.2f;
				direction.y += 0.4f;

				ySteps = 0.1f;
			}
			
			return GetVelocityForBallsThatDontTouch(ref direction, ySteps, minimumPosY, tries);
		}

		/// <summary>
		/// Re-predicts while raising direction.y until the path's y at x = 0 reaches minimumPosY or
		/// the tries run out. It then draws the last path as black segments and returns the
		/// velocity for that direction.
		/// </summary>
		private Vector3 GetVelocityForBallsThatDontTouch(ref Vector3 direction,
			                                    float ySteps,
			                                    float minimumPosY,
			                                    int tries)
		{	
			Vector3[] trajectory;
			
			JalbeVio.Physics.PhysicPrediction.PredictVelocityNeeded(m_ContextFSM.ActorControllerTyped.Ball.Position,
			                                                       direction,
			                                                       m_Target,
			                                                       JalbeVio.Physics.PhysicPrediction.YUnderZero,
			                                                       25,
			                                                       0.075f,
			                                                       out trajectory);

			float underNet = m_ContextFSM.ActorControllerTyped.GetYOfTrajectoryPointForX(0, trajectory);

			while(tries > 0 && underNet < minimumPosY)
			{
				direction.y += ySteps;
				
				JalbeVio.Physics.PhysicPrediction.PredictVelocityNeeded(m_ContextFSM.ActorControllerTyped.Ball.Position,
				                                                       direction,
				                                                       m_Target,
				                                                       JalbeVio.Physics.PhysicPrediction.YUnderZero,
				                                                       25,
				                                                       0.075f,
				                                                       out trajectory);	


				underNet = m_ContextFSM.ActorControllerTyped.GetYOfTrajectoryPointForX(0, trajectory);

				tries--;

			}

			// Draws nothing when the trajectory has fewer than two points.
			for(int i = 0; i < trajectory.Length - 1; i++)
			{
				Debug.DrawLine(trajectory[i],trajectory[i+1], Color.black);
			}

			// Uses the same direction as the last check, so the returned velocity matches the path
			// that was tested and drawn.
			return JalbeVio.Physics.PhysicPrediction.PredictVelocityNeeded(m_ContextFSM.ActorControllerTyped.Ball.Position,
			                                                       direction,
			                                                       m_Target,
			                                                       JalbeVio.Physics.PhysicPrediction.YUnderZero,
			                                                       25,
			                                                       0.075f,
			                                                       out trajectory);	
		}
    }
}
