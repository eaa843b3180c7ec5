/*
 * Avatar state that pulls the ball onto the avatar's anchor and then sends it as a shot, a pass or
 * a failed kick. Callers set FrameBeforeSnap, and possibly InTheWind, before entry, and
 * ShootOrPass records the player's choice. Each physics tick counts down to a snap, then slides
 * the ball toward the anchor. When the controller allows sending, the tick fires the chosen
 * action, or makes the ball fail once the tolerance runs out. Exit clears the flags for the next
 * use.
 */
using UnityEngine;

using JalbeVio;
using Sports.Ball;

using Jokgu.Avatar;

namespace Jokgu.Avatar.States
{
    public class AvatarControllerPassShoot : Sports.Actor.AActorControllerBase<AvatarController, Avatar>.ActorControllerState
    {
        /// <summary>
        /// When true, StateEnter keeps the previous interpolation counters, and the fixed update
        /// does nothing.
        /// </summary>
        private bool m_InTheWind = false;
        private bool m_EndAction = false;
        private bool m_Shoot = false;
        private bool m_BallSent = false;
        private int m_FrameBeforeSnap = 0;
        private float m_InterpolT = 0.0f;
        private float m_StepT;
        private int m_FrameCount = 0;
        private int m_FrameTolerance = 2;
        private Vector3 m_Target = Vector3.zero;
        private AvatarController.EPassShootSuccess m_SuccessLevel = AvatarController.EPassShootSuccess.Medium;
        private Vector3 m_InitialBallPos = Vector3.zero;
        private Vector3 m_InitialVelocity = Vector3.zero;

        public AvatarControllerPassShoot() : base((int)AvatarController.EStatesId.PassShoot)
        {
            
        }

        protected override void StateEnter()
        {
            base.StateEnter();

            m_ContextFSM.ActorControllerTyped.EnterInPassShoot();

            if(!m_InTheWind)
            {
                m_InterpolT = 0.0f;
                // A step of 0.2 per tick moves the ball from its captured position to the anchor
                // in five ticks: t runs 0.2, 0.4, up to 1.0. Vector3.Lerp clamps any later t to 1.
                m_StepT = 0.2f;
                m_FrameCount = 1;
                m_FrameTolerance = 2;
            }
        }
		
		protected override void StateFixedUpdate()
		{
			base.StateFixedUpdate();

            if(!m_InTheWind && !m_BallSent)
            {
                // Worked example with FrameBeforeSnap set to 3: ticks one to three only count
                // down, the third tick captures the ball, and lerping starts on the fourth tick.
                if(m_FrameBeforeSnap <= 0)
                {
                    m_InterpolT = m_StepT * m_FrameCount;
                    m_ContextFSM.ActorControllerTyped.Ball.Position = Vector3.Lerp(m_InitialBallPos, m_ContextFSM.ActorControllerTyped.BallAnchorPos, m_InterpolT);
                    ++m_FrameCount;
                }
				
				--m_FrameBeforeSnap;
				
                // Ball hits the position
                if(m_FrameBeforeSnap == 0)
                {
                    // This branch runs only on the tick the counter lands exactly on 0, so it
                    // needs a positive starting value. The velocity and position captured here
                    // become the lerp start and the velocity passed to FailShoot.
                    m_InitialVelocity = m_ContextFSM.ActorControllerTyped.Ball.rigidbody.velocity;
                    m_InitialBallPos = m_ContextFSM.ActorControllerTyped.Ball.Position;
                    m_ContextFSM.ActorControllerTyped.Ball.ReadyToBeShot();
                }
				
                // Send the ball only if it is snapped and not overriden and the ball is on the position
                if(m_ContextFSM.ActorControllerTyped.PassShootCanSendTheBall())
                {
                    // A ShootOrPass assignment has armed m_EndAction, and m_Shoot picks Shoot over
                    // Pass. Setting m_BallSent stops every later tick from re-entering this block.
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

                        m_ContextFSM.ActorControllerTyped.PlaySound("ImpactBall", true, 1f, m_ContextFSM.ActorControllerTyped.Ball.transform);
                        m_EndAction = false;
                        m_Shoot = false;
                    }
                    else
                    {
                        // The tolerance drops only on ticks where sending is possible. Starting
                        // from 2, the second such tick without a choice triggers FailShoot.
                        --m_FrameTolerance;

                        if(m_FrameTolerance <= 0)
                        {
                            m_BallSent = true;
                            m_EndAction = false;
                            m_Shoot = false;
							
							m_ContextFSM.ActorControllerTyped.Ball.FailShoot(m_ContextFSM.ActorControllerTyped.TargetSystem.Position, m_ContextFSM.ActorControllerTyped.Team.TeamIdentifier, m_InitialVelocity);
							m_ContextFSM.ActorControllerTyped.PlaySound("RunWithBall", true, 1f, m_ContextFSM.ActorControllerTyped.Ball.transform);
                        }
                    }
                }
            }
		}

        protected override bool ShouldExitState()
        {
            if(m_ContextFSM.ActorControllerTyped.IsPassShootOver())
            {
                // Do not flick the aimer for the next move
                m_ContextFSM.ActorControllerTyped.Move(Vector3.zero, false);
            }

            return m_ContextFSM.ActorControllerTyped.IsPassShootOver();
        }

        protected override void StateExit()
        {
            // Flags are cleared before ExitPassShoot so the next entry starts a fresh send.
            m_InTheWind = false;
            m_BallSent = false;
            m_EndAction = false;
            m_Shoot = false;
            m_ContextFSM.ActorControllerTyped.ExitPassShoot();
			
            base.StateExit();
        }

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

        public int FrameBeforeSnap
        {
            get { return m_FrameBeforeSnap; }
            set { m_FrameBeforeSnap = value; }
        }

        public bool CanStillPassShoot()
        {
            // Stays true until the ball has been shot, passed or made to fail. A later ShootOrPass
            // is no longer acted on.
            return !m_BallSent;
        }

        public bool ShootOrPass
        {
            get { return m_Shoot; }
            // Assigning either value arms m_EndAction, so assigning false still counts as a choice
            // and produces a Pass.
            set { m_Shoot = value; m_EndAction = true; }
        }

        public bool EndAction
        {
            get { return m_EndAction; }
        }
        
        public Vector3 InitialVelocity
        {
            get { return m_InitialVelocity; }
        }
    }
}
