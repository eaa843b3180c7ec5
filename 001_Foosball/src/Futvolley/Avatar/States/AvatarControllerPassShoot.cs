/*
 * Pass-or-shoot state: fixed steps count FrameBeforeSnap down to a snap that records the ball's
 * position and velocity and marks it ready to be shot. The ball then slides to the controller's
 * anchor in 0.2 steps. When the controller lets the ball leave, it is passed or shot if
 * ShootOrPass was set. Otherwise, after two such steps without a choice, it is sent as a failed
 * shot. Once the action is over the avatar gets a zero move, and exit clears the flags.
 */
namespace Futvolley.Avatar.States
{
	using UnityEngine;
	
	using JalbeVio.Physics;

	public class AvatarControllerPassShoot : Sports.Actor.AActorControllerBase<AvatarController, Avatar>.ActorControllerState
	{
		public Vector3 Target
		{
			get { return m_Target; }
			set { m_Target = value; }
		}
		public bool InTheWind
		{
			get { return m_InTheWind; }
			set { m_InTheWind = value; }
		}
		public AvatarController.EPassShootSuccess SuccessLevel
		{
			get { return m_SuccessLevel; }
			set { m_SuccessLevel = value; }
		}
		
		private bool m_InTheWind;
		private int m_FrameBeforeSnap;
		
		private Vector3 m_Target = Vector3.zero;
		private AvatarController.EPassShootSuccess m_SuccessLevel = AvatarController.EPassShootSuccess.Medium;
		
		private bool m_EndAction;
		private bool m_Shoot;
		private bool m_BallSent;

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
		
		/// <summary>
		/// True until the ball has been sent in the current pass-shoot; reset in StateExit, not on
		/// entry.
		/// </summary>
		public bool CanStillPassShoot()
		{
			return !m_BallSent;
		}
		
		/// <summary>
		/// Setting either value also marks the choice as made, which the send step requires; true
		/// shoots, false passes.
		/// </summary>
		public bool ShootOrPass
		{
			get
			{
				return m_Shoot;
			}
			set
			{
				m_Shoot = value;
				m_EndAction = true;
			}
		}
		
		public bool EndAction
		{
			get
			{
				return m_EndAction;
			}
		}

		private Vector3 m_InitialBallPos = Vector3.zero;
		
		private float m_InterpolT;
		private float m_StepT;
		
		private int m_FrameCount;
		/// <summary>
		/// Send steps allowed without a choice before the ball fails; reset to 2 on each entry that
		/// is not in the wind.
		/// </summary>
		private int m_FrameTolerance = 2;
		
		public Vector3 InitialVelocity
		{
			get
			{
				return m_InitialVelocity;
			}
		}
		
		private Vector3 m_InitialVelocity = Vector3.zero;
		
		public AvatarControllerPassShoot()
				: base((int)AvatarController.EStatesId.PassShoot)
		{
		}
		
		protected override void StateEnter()
		{
			base.StateEnter();

			m_ContextFSM.ActorControllerTyped.EnterInPassShoot();
			
			if(!m_InTheWind)
			{
				m_InterpolT = 0;
				m_StepT = 0.2f;
				m_FrameCount = 1;
				m_FrameTolerance = 2;
			}
		}
		
		protected override void StateFixedUpdate()
		{
			base.StateFixedUpdate();

			if(!m_InTheWind  && !m_BallSent)
			{
				// Checked before the decrement, so interpolation starts the step after the snap.
				// Example: FrameBeforeSnap 3 snaps on the third fixed step, then t is 0.2, 0.4 …
				// 1.0 on steps four to eight.
				if(m_FrameBeforeSnap <= 0)
				{
					m_InterpolT = m_StepT * m_FrameCount;
					m_ContextFSM.ActorControllerTyped.Ball.Position = Vector3.Lerp(m_InitialBallPos, m_ContextFSM.ActorControllerTyped.BallAnchorPos, m_InterpolT);
				   
					m_FrameCount++;
				}

				m_FrameBeforeSnap--;
				// The count keeps going negative, so exactly 0 is hit once; a value of 0 or less
				// at entry never takes this snapshot.
				if(m_FrameBeforeSnap == 0)
				{//read to be shot
					m_InitialVelocity = m_ContextFSM.ActorControllerTyped.Ball.rigidbody.velocity;
					m_InitialBallPos = m_ContextFSM.ActorControllerTyped.Ball.Position;

					m_ContextFSM.ActorControllerTyped.Ball.ReadyToBeShot();

				}

				if(m_ContextFSM.ActorControllerTyped.PassShootCanSendTheBall())
				{
					if(m_EndAction)
					{
						m_BallSent = true;
						if(m_Shoot)
						{
							m_ContextFSM.ActorControllerTyped.Shoot();
						}
						else
						{
							m_ContextFSM.ActorControllerTyped.Pass();
						}
								
						m_ContextFSM.ActorControllerTyped.PlaySound("ImpactBall", true, 1, m_ContextFSM.ActorControllerTyped.Ball.transform);
					}
					else
					{
						m_FrameTolerance--;

						//The ball leaves the avatar without any chance to land on other avatar
						if(m_FrameTolerance <= 0)
						{
							m_BallSent = true;
							m_ContextFSM.ActorControllerTyped.Ball.FailShoot(m_ContextFSM.ActorControllerTyped.TargetSystem.Position, m_ContextFSM.ActorControllerTyped.Team.TeamIdentifier, m_InitialVelocity);

							m_ContextFSM.ActorControllerTyped.PlaySound("RunWithBall", true, 1, m_ContextFSM.ActorControllerTyped.Ball.transform);
						}
					}
				}
			}
		}
		
		protected override bool ShouldExitState()
		{
			// The avatar is given a zero move on the check that finds the action over, just before
			// the state ends.
			if(m_ContextFSM.ActorControllerTyped.IsPassShootOver())
			{
				m_ContextFSM.ActorControllerTyped.Move(Vector3.zero, false);
			}
			return m_ContextFSM.ActorControllerTyped.IsPassShootOver();
		}
		
		protected override void StateExit()
		{
			m_InTheWind = false;
			
			m_BallSent = false;
			
			m_EndAction = false;
			
			m_ContextFSM.ActorControllerTyped.ExitPassShoot();

			base.StateExit();
		}
	}
}
