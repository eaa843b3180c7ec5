/*
 * Drives an avatar's counter move, one state of the actor controller's state machine. On entry it
 * resets its per-hit values unless the InTheWind flag is set; while that flag is set, every fixed
 * step is skipped. Each fixed step may trigger a smash. Once, when the controller allows it, the
 * ball is snapped: its physics is frozen and its position and velocity are recorded, and it then
 * slides toward the controller's anchor over about 0.1 s. When sending is allowed, a velocity that
 * clears the net is searched for and handed to the ball's Shoot.
 */
namespace Futvolley.Avatar.States
{
    using UnityEngine;



    public class AvatarControllerCounter  :	Sports.Actor.AActorControllerBase<AvatarController, Avatar>.ActorControllerState
    {
        /// <summary>
        /// When true, StateEnter keeps the previous interpolation values and StateFixedUpdate does
        /// nothing at all; StateExit clears it.
        /// </summary>
        private bool m_InTheWind;
        public Vector3 Target
        {
            get { return m_Target; }
            set { m_Target = value; }
        }
        private Vector3 m_Target = Vector3.zero;

        public bool InTheWind
        {
            get { return m_InTheWind; }
            set { m_InTheWind = value; }
        }

		/// <summary>
		/// While true, Smash() is called on the controller on every fixed step where
		/// IsCounterOverForSmash holds and the ball has not yet been sent; cleared on exit.
		/// </summary>
		public bool Smashing
		{
			get { return m_Smashing; }
			set { m_Smashing = value; }
		}
        
		private bool m_Smashing;
		private bool m_BallSent;
		/// <summary>
		/// Never counted down in this state: a positive value only marks the snap as pending, and
		/// the snap sets it to 0, which also starts the interpolation.
		/// </summary>
		private int m_FrameBeforeSnap;
		/// <summary>
		/// Ball velocity captured at the snap and passed to Shoot next to the computed velocity.
		/// </summary>
		private Vector3 m_InitialVelocity = Vector3.zero;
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
		public Vector3 InitialVelocity
		{
			get
			{
				return m_InitialVelocity;
			}
		}
		
		private Vector3 m_InitialBallPos = Vector3.zero;
		
        private float m_InterpolT;
		private float m_StepT;
		
		private int m_FrameCount;
        public AvatarControllerCounter() : base((int)AvatarController.EStatesId.Counter) { }

        protected override void   StateEnter()
        {
            base.StateEnter();

            m_ContextFSM.ActorControllerTyped.EnterInCounter();

            // Cleared on every entry so each counter sends the ball at most once.
            m_BallSent = false;
            
            if(!m_InTheWind)
            {
                m_InterpolT = 0;
				m_FrameCount = 1;
			}
        }

        protected override void 	StateFixedUpdate()
        {
			base.StateFixedUpdate();
			
			// After the first send, neither the smash check, the snap nor the send runs again in
			// this state.
			if(!m_InTheWind && !m_BallSent)
            {     
				if(Smashing && m_ContextFSM.ActorControllerTyped.IsCounterOverForSmash())
				{
					m_ContextFSM.ActorControllerTyped.Smash();
				}   
                     
				// Runs once: setting FrameBeforeSnap to 0 makes the test fail afterwards. A
				// kinematic rigidbody keeps physics from moving the ball while it is placed by
				// hand below.
				if(m_ContextFSM.ActorControllerTyped.CounterCanSnap() && m_FrameBeforeSnap > 0)
				{
					m_FrameBeforeSnap = 0;

                    m_InitialVelocity = m_ContextFSM.ActorControllerTyped.Ball.rigidbody.velocity;
                    m_ContextFSM.ActorControllerTyped.Ball.rigidbody.isKinematic = true;
                    m_InitialBallPos = m_ContextFSM.ActorControllerTyped.Ball.Position;
                                        
                    // Inverse of the number of fixed steps in 0.1 s. Example: with fixedDeltaTime
                    // 0.02, 0.1 / 0.02 = 5 steps, so m_StepT = 0.2 and the ball reaches the anchor
                    // on the fifth interpolated step.
                    m_StepT = 1.0f / (0.1f / Time.fixedDeltaTime);                
				}

                if (m_FrameBeforeSnap <= 0)
                {
					// Vector3.Lerp clamps t at 1, so once m_StepT * m_FrameCount passes 1 the ball
					// stays on the anchor while the count keeps rising.
					m_InterpolT = m_StepT * m_FrameCount;
					m_ContextFSM.ActorControllerTyped.Ball.Position = Vector3.Lerp(m_InitialBallPos, m_ContextFSM.ActorControllerTyped.BallAnchorPos, m_InterpolT);
					 
                    m_FrameCount++;
                }
				
				// m_BallSent is set first so the send happens once; the velocity is searched from
				// the ball's current position.
				if(m_ContextFSM.ActorControllerTyped.CounterCanSendTheBall())
				{
					m_BallSent = true;
					Vector3 velocity = ComputeVelocity();
					m_ContextFSM.ActorControllerTyped.Ball.Shoot(m_Target,
						                                        velocity,
																m_ContextFSM.ActorControllerTyped.Team.TeamIdentifier,
																m_ContextFSM.ActorControllerTyped.AvatarID,
						                                        m_InitialVelocity,
																m_ContextFSM.ActorControllerTyped.GGIColor);
				}
            }
        }

        /// <summary>
        /// The state ends only when the controller reports the counter over, whether or not the
        /// ball was sent.
        /// </summary>
        protected override bool ShouldExitState()
        {
            return m_ContextFSM.ActorControllerTyped.IsCounterOver();
        }

        protected override void 	StateExit()
        {
            base.StateExit();
            
            m_InTheWind = false;
            m_Smashing = false;
        }

        /// <summary>
        /// Gathers the search inputs: unit directions from the ball to the target and to the
        /// over-net point, half the ball collider's height as radius, and the over-net point's y
        /// plus that radius as the minimum height.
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
			
			return GetHighestVelocityPossible(ref direction, overNetDirection, ballRadius, minimumPosY);
		}

		/// <summary>
		/// Raises the aim by taking the higher y of the two unit directions and adding the radius.
		/// For targets with |x| &lt;= 2 it adds another 0.4, raises the minimum by 0.2 and uses a
		/// 0.2 step instead of 0.05. Example: direction.y 0.1, over-net y 0.3 and radius 0.11 start
		/// at 0.41, or 0.81 near x = 0.
		/// </summary>
		private Vector3 GetHighestVelocityPossible(ref Vector3 direction,
			                              Vector3 overNetDirection,
			                              float ballRadius,
			                              float minimumPosY)
		{
			float maxY = direction.y;
			float ySteps = 0.05f;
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

				ySteps = 0.2f;
			}
			
			return GetVelocityForBallsThatDontTouch(ref direction, ySteps, minimumPosY, tries);
		}

		/// <summary>
		/// Predicts a path from the ball to the target for the current direction and reads its y at
		/// x = 0. While that is below minimumPosY, it raises direction.y by ySteps and predicts
		/// again, at most tries times. With 10 tries and a 0.05 step, y rises by at most 0.5 before
		/// the search stops, whether the height was met or not.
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

			// Height of the predicted path at x = 0, compared with the required clearance.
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

			// A random 0 to 0.1 is added to y, and the returned velocity comes from this jittered
			// direction; its height at x = 0 is not checked again.
			direction.y += Random.Range(0.0f, 0.1f);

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
