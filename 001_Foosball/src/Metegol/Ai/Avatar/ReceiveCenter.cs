using Metegol.Observation;
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;
using Sports.Observation;
using System;
using System.Linq;
using UnityEngine;
using JalbeVio;
using JalbeVio.Physics;
using JalbeVio.Steering;

namespace Metegol.Ai.Avatar
{
    /// <summary>
    /// Used when a player is  Recieving a Center. Passer call this state just after kicking the ball, so there's no freeze.
    /// You can force the avatar to pass to him, or not, and you know about the time the ball will take to get to the receiver.
    /// </summary>
    class ReceiveCenter : AvatarState, IFinishableState
    {
        //////// CONSTANTS
        // Consts
        const float c_HeadOffset = 0.5f;
        const float c_LowVolleyOffset = 0.35f;
        const float c_HighVolleyOffset = 0.7f;

        //////// VARIABLES
        // Managers
        NotifierManager m_NotifierManager = null;

        // Actions
        bool m_ActionChoosen = false;

        // Misc
        float m_CenterTime = 0;       
        bool m_HumanHasChoosen = false;
        Vector3 m_BallFinalPosition = Vector3.zero;
        Vector3 m_AvatarFinalPosition = Vector3.zero;
        Vector3 m_Offset = Vector3.zero;
        bool m_CenterInMove = false;
        float m_CachedDistance = 0;
        bool m_Interception = false;
        
        /// <summary>
        /// Receive a Center, set necessary parameters, set default parameters
        /// </summary>
        /// <param name="CenterTime">Center time</param>
        /// <param name="position">Final position of the avatar</param>
        /// <param name="ballPosition">Ball final position</param>
        public ReceiveCenter(float centerTime, Vector3 position, Vector3 ballPosition, bool interception)
        {
            m_CenterTime = centerTime;
            // Set from the start, so a receiver with a human player always shoots the center.
            m_HumanHasChoosen = true;
            m_BallFinalPosition = ballPosition;
            m_AvatarFinalPosition = position;
            m_Offset = m_BallFinalPosition - m_AvatarFinalPosition; 
            m_Interception = interception;
        }

        #region IAvatarState implementation
        /// <summary>
        /// Set up receiver steering. Adjust offset and predicition time according to Center so steering will lead the ball if needed.
        /// </summary>
        public override void Enter()
        {
            // Default
            base.Enter();

            // Get Managers
            m_NotifierManager = Singleton<NotifierManager>.Instance;

            // Flag team
            Brain.AiTeam.ActionInProgress = true;

            // Get the ball or recieve it
            GoToVehicle(Ball.Vehicle, 0.25f);
            // Adjust offset for recieving
            Brain.PursuitSteer.PredictionTime = m_CenterTime;
            // Unlike ReceivePass, this offset is reset in Exit.
            Brain.PursuitSteer.Offset = m_Offset;
            UpdatePredictionTime();

            // The same in-motion rule as a pass: speed above 1, or the landing spot more than 1
            // unit away.
            m_CenterInMove = AvatarControlled.IsMoving() && AvatarControlled.CurrentSpeed > 1;
            m_CenterInMove |= (m_AvatarFinalPosition - Position).sqrMagnitude > 1;

            AvatarVehicle.HasInertia = m_CenterInMove;
        }

        /// <summary>
        /// Draw informations for user
        /// </summary>
        public override void OnDrawGizmos()
        {
            Vector3 up = Vector3.up * 0.2f;

            Gizmos.color = Color.green;
            GizmosTools.DrawArrow(Position + up, m_AvatarFinalPosition + up);

            Gizmos.color = Color.yellow;
            GizmosTools.DrawArrow(Ball.Position + up, m_BallFinalPosition + up);

            Gizmos.color = Color.red;
            GizmosTools.DrawArrow(m_AvatarFinalPosition + up, m_BallFinalPosition + up);
        }

        /// <summary>
        /// Main loop, main function
        /// </summary>
        public override void Update()
        {
            AvatarVehicle.HasInertia = false;
            m_CenterTime -= Time.deltaTime;

            base.Update();

            UpdatePredictionTime();

            // Someone cathc the ball before, return to default
            if (SomebodyHasBall() && !IsBallHolder())
            {
                AbortRecieveCenter();
                return;
            }

            if (IsBallHolder())
            {
                // Unlike a pass, the holder steers the ball toward the landing point.
                AvatarControlled.ControlBall(Ball.Position, m_BallFinalPosition, 0, true);
            }

            //// Big miss somewhere, return to default
            if (m_CenterTime < -0.6f)
            {
                // Grace is 0.6 s, with no kick-off case.
                if (!IsBallHolder())
                {
                    AbortRecieveCenter();
                }
            }
            else
            {
                // Meaning
                //////// Is the ball holder, nothing to do
                //////// The AI control the ball, nothing to do
                //////// The avatar is already on its final position, nothing to do
                if (IsBallHolder() || AvatarControlled.IsControllingBall() || !m_CenterInMove || GoToPosition(m_AvatarFinalPosition, 0.1f))
                {
                    // Acquire ball
                    AvatarControlled.ControlBall(Ball.Position, m_BallFinalPosition, m_CenterTime, true);
                }

                //// Meaning:
                //////////// No choice yet
                if (!m_ActionChoosen)
                {
                    // If it's not made by a human
                    if (DataTable.GetHumanPlayer(AvatarControlled) == null)
                    {
                        // AI Choice
                        if (ChooseActionWithBall())
                        {
                            // A choice is tried every frame, even before the ball is controlled
                            // and during interceptions.
                            m_ActionChoosen = true;
                        }
                    }
                    else
                    {
                        // Human Choice   
                        if (ChooseHumanAction())
                        {
                            m_ActionChoosen = true;
                        }
                    }
                }

                Brain.PursuitSteer.PredictionTime = m_CenterTime;
            }

            Brain.PursuitSteer.Active = m_CenterInMove;
        }


        /// <summary>
        /// Default functionalities, release locks
        /// </summary>
        public override void Exit()
        {
            // Default
            base.Exit();
            AvatarVehicle.HasInertia = false;
            
            // Unlock team
            Brain.AiTeam.ActionInProgress = false;

            // Default unlocking
            Brain.LockedByEvent = false;

            // Reset offset
            Brain.PursuitSteer.Offset = Vector3.zero;
            
            m_NotifierManager.SendEvent(EEvent.Ai_ActionFinished, Brain);
        }
        
        /// <summary>
        /// Called when an action is finished (Center or shoot), return to default state
        /// </summary>
        /// <param name="owner">Observable states</param>
        /// <param name="evt">Events values</param>
        public void OnActionFinished(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            if (evt.m_AvatarCaller == AvatarControlled)
            {
                // Only good event
                if (m_ActionChoosen)
                {
                    // A center ends only on a shot or a drop. Passing is not an option here.
                    if (evt.m_Action == AvatarActionEvent.EValue.Shoot || evt.m_Action == AvatarActionEvent.EValue.DropBall)
                    {
                        EndRecieveCenter();
                    }
                }
                else
                {
                    if (evt.m_Action == AvatarActionEvent.EValue.CatchBall)
                    {
                        EndRecieveCenter();
                    }
                }

                // Always good event
                if (evt.m_Action == AvatarActionEvent.EValue.FallOnContact)
                {
                    AbortRecieveCenter();
                }
            }
        }
        #endregion

        #region User Functions
        /// <summary>
        /// Force the avatar to shoot
        /// </summary>
        public void ChooseShoot()
        {
            // Only re-sets a flag the constructor already sets.
            m_HumanHasChoosen = true;
        }
        #endregion

        #region Methods
        /// <summary>
        /// When passing or shooting, return to default behavior
        /// Unblock the event lock
        /// </summary>
        public void EndRecieveCenter()
        {
            Brain.LockedByEvent = false;
            Brain.DefaultState();
        }

        public bool IsIntercepting()
        {
            return m_Interception;
        }

        /// <summary>
        /// Miss the Center, return to default
        /// </summary>
        void AbortRecieveCenter()
        {
            AvatarControlled.MissControlPass();
            if (m_Interception)
            {
                Brain.LockedByEvent = false;
                Brain.DefaultState();
            }
            else
            {
                // // Logs
                if (DebugComponent_AI.DisplayBritetix)
                {
                    Logger.LogYellow("AbortRecievePass " + m_CenterTime);
                }

                // Uses the same AbortPass event as a missed pass.
                m_NotifierManager.SendEvent(EBallEvent.AbortPass, null);
            }
        }

        /// <summary>
        /// AI choice, bury or shoot with given probability
        /// </summary>
        /// <returns></returns>
        bool ChooseActionWithBall()
        {
            // Player Shoot
            Vector2 angle = Brain.ComputeShootDirection();
            float onGoalMeDistance = (Position - Goal.Position).sqrMagnitude;
            float onGoalHimDistance = (DataTable.GoalKeeper.Position - Goal.Position).sqrMagnitude;

            // close to the goal
            if (angle.y - angle.x < Brain.GetConstant("AlwaysShootMinCone") || onGoalMeDistance < onGoalHimDistance)
            {
                // On a center the AI only ever shoots. If none of the three checks passes, it
                // returns false and retries next frame.
                Shoot();
                return true;
            }

            // Shoot if close to the goal
            if (onGoalMeDistance < 36)
            {
                Shoot();
                return true;
            }

            if (Brain.CouldShoot())
            {
                Shoot();
                return true;
            }            
            return false;
        }

        /// <summary>
        /// Human chose
        /// </summary>
        /// <returns></returns>
        bool ChooseHumanAction()
        {
            if (m_HumanHasChoosen)
            {
                Shoot();
                return true;
            }

            return false;
        }

        void Shoot()
        {
            Brain.PrepareShoot();
            Brain.Shoot();
        }

        void UpdatePredictionTime()
        {
            m_CachedDistance = float.MaxValue;
            float centerTime = m_CenterTime;
            PhysicPrediction.PredictPhysic(Ball.Position, Ball.Velocity, PredictionCondition);

            // A ball at or past its closest point gives 0: the countdown then goes on, so the
            // give-up time after the arrival can run out.
            if (m_CenterTime <= 0f)
                m_CenterTime = centerTime;
        }

        protected bool PredictionCondition(Vector3 position, Vector3 velocity, float timeElapsed)
        {
            // The prediction rules are the same as for a pass: a 2 s horizon, horizontal distance
            // for interceptions, and stop at the first sample that is not closer.
            if (timeElapsed >= 2) return true;

            float distance = 0;

            // change the Y position according to the ball predicted position
            if (m_Interception)
            {
                distance = (m_BallFinalPosition - position).NoY().sqrMagnitude;
            }
            else
            {
                distance = (m_BallFinalPosition - position).sqrMagnitude;
            }

            if (distance < m_CachedDistance)
            {
                m_CachedDistance = distance;
                m_CenterTime = timeElapsed;

                // change the Y position according to the ball predicted position

                if (m_Interception)
                {
                    m_BallFinalPosition.y = position.y;
                }

            }
            else
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}
