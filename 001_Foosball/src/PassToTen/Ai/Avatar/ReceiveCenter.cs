/*
 * Drives an AI avatar that is to receive a center: it chases the ball with an offset, keeps
 * predicting when the ball will come closest to the planned contact point, takes control of it and
 * then passes it on. Enter sets up pursuit and movement. Update runs the countdown m_CenterTime,
 * which UpdatePredictionTime and PredictionCondition overwrite while the ball is still
 * approaching. Action events arriving in OnActionFinished end or abort the state. A
 * human-controlled avatar passes only after ChoosePass has stored a target, while an AI avatar
 * picks one itself. Exit clears the team and brain flags and sends Ai_ActionFinished.
 */
using UnityEngine;
using Sports.Observation;
using JalbeVio;
using JalbeVio.Event;
using JalbeVio.Physics;
using JalbeVio.Steering;

using PassToTen.Avatar;
using PassToTen.Observation;

using MelvoNia.Constants;
using MelvoNia.Constants.Event;

namespace PassToTen.Ai.Avatar
{
    using Game = MelvoNia.Constants.Game;

    /// <summary>
    /// Each instance carries the data of one center, given to the constructor, and Enter, Update
    /// and the prediction callback then read and rewrite it.
    /// </summary>
    class ReceiveCenter : AvatarState, IFinishableState
    {
        #region Constant

        private const float c_HeadOffset = 0.5f;
        private const float c_LowVolleyOffset = 0.35f;
        private const float c_HighVolleyOffset = 0.7f;

        #endregion
        #region Member

        /// <summary>
        /// Fetched in Enter and used by Exit and AbortRecieveCenter, so those need Enter to have
        /// run first.
        /// </summary>
        private NotifierManager                                 m_NotifierManager;

        /// <summary>
        /// Set once a pass has been launched. It stops further choosing and switches
        /// OnActionFinished from waiting for CatchBall to waiting for Shoot or DropBall.
        /// </summary>
        private bool                                            m_ActionChoosen     = false;
        /// <summary>
        /// Seconds left until the ball reaches its closest point to m_BallFinalPosition. It goes
        /// negative once that moment has passed, and below -0.6 the center is abandoned unless the
        /// avatar holds the ball.
        /// </summary>
        private float                                           m_CenterTime;        
        /// <summary>
        /// Set by ChoosePass. Later ChoosePass calls then return false, and ChooseHumanAction is
        /// allowed to pass.
        /// </summary>
        private bool                                            m_HumanHasChoosen   = false;
        private AiAvatar                                        m_PassTarget        = null;
        /// <summary>
        /// True when the chosen pass is to be played as a center rather than a direct pass.
        /// </summary>
        private bool                                            m_IsCenter          = false;
        /// <summary>
        /// Decided once in Enter. It controls whether pursuit steering runs and whether the avatar
        /// must walk to m_AvatarFinalPosition before taking the ball.
        /// </summary>
        private bool                                            m_CenterInMove      = false;

        /// <summary>
        /// Best squared distance found during the current prediction run. It is reset to
        /// float.MaxValue before each run.
        /// </summary>
        private float                                           m_CachedDistance       = 0f;

        private Vector3                                         m_BallFinalPosition    = Vector3.zero;
        private Vector3                                         m_AvatarFinalPosition  = Vector3.zero;
        private Vector3                                         m_Offset               = Vector3.zero;

        /// <summary>
        /// Changes the abort path, makes the distance test ignore height, and decides whether an
        /// interception is recorded at Exit.
        /// </summary>
        private bool                                            m_Interception         = false;

        #endregion

        #region ReceiveCenter

        /// <summary>
        /// The offset is the ball target relative to the avatar target. For example, ball target
        /// (3,0,5) and avatar target (2,0,4) give (1,0,1), which Enter hands to the pursuit
        /// steering.
        /// </summary>
        public ReceiveCenter(float centerTime, Vector3 position, Vector3 ballPosition, bool interception)
        {
            m_CenterTime     = centerTime;
            m_HumanHasChoosen   = false;
            m_BallFinalPosition     = ballPosition;
            m_AvatarFinalPosition   = position;
            m_Offset                = m_BallFinalPosition - m_AvatarFinalPosition;
            m_Interception          = interception;
        }

        #endregion
        #region Override

        public override void Enter()
        {
            base.Enter();

            m_NotifierManager       = Singleton<NotifierManager>.Instance;
            Brain.AiTeam.ActionInProgress = true;
            // Pursuit of the ball vehicle is set up with the constructor's time and offset, and
            // the first prediction then refines m_CenterTime.
            GoToVehicle(Ball.Vehicle, 0.25f);
            Brain.PursuitSteer.PredictionTime = m_CenterTime;
            Brain.PursuitSteer.Offset = m_Offset;

            UpdatePredictionTime();

            // The avatar counts as in move if it is already running faster than 1, or if it is
            // more than 1 unit from its target (squared distance over 1). For example, an avatar
            // standing 0.8 units away gives 0.64, so it neither pursues nor walks and controls the
            // ball from where it is.
            m_CenterInMove      = AvatarControlled.IsMoving() && AvatarControlled.CurrentSpeed > 1f;
            m_CenterInMove     |= (m_AvatarFinalPosition - Position).sqrMagnitude > 1f;
            // Inertia is only set here, and Update clears it every frame.
            AvatarVehicle.HasInertia        = m_CenterInMove;
        }

        public override void OnDrawGizmos()
        {
            Vector3 faceOffset = Vector3.up * 0.2f;

            Gizmos.color = Color.green;
            GizmosTools.DrawArrow(Position + faceOffset, m_AvatarFinalPosition + faceOffset);

            Gizmos.color = Color.yellow;            
            GizmosTools.DrawArrow(Ball.Position + faceOffset, m_BallFinalPosition + faceOffset);
            
            Gizmos.color = Color.red;
            GizmosTools.DrawArrow(m_AvatarFinalPosition + faceOffset, m_BallFinalPosition + faceOffset);
        }

        public override void Update()
        {
            // Clearing inertia each frame means only the entry frame can carry it.
            AvatarVehicle.HasInertia = false;

            // The countdown is decreased before prediction. A later prediction step replaces it
            // while the ball is still approaching.
            m_CenterTime -= Time.deltaTime;
            base.Update();

            UpdatePredictionTime();

            // Another avatar holding the ball ends the reception at once, and the return skips the
            // rest of the frame.
            if(SomebodyHasBall())
            {
                if(!IsBallHolder())
                {
                    AbortRecieveCenter();
                    return;
                }
            }

            if(IsBallHolder())
            {
                // While held, the ball is steered toward m_BallFinalPosition with a time of 0.
                AvatarControlled.ControlBall(Ball.Position, m_BallFinalPosition, 0f, true, Game.EAction.None);
            }

            // There is a grace period of 0.6 s past the predicted arrival. A holder is never
            // aborted here.
            if(m_CenterTime < -0.6f)
            {
                if(!IsBallHolder())
                {
                    AbortRecieveCenter();
                }
            }
            else
            {
                // Thanks to short-circuiting, GoToPosition is only called for an in-move avatar
                // that neither holds nor controls the ball, so it walks to its target until that
                // call returns true.
                if(IsBallHolder()
                    || AvatarControlled.IsControllingBall()
                    || !m_CenterInMove
                    || GoToPosition(m_AvatarFinalPosition, 0.1f))
                {                    
                    AvatarControlled.ControlBall(Ball.Position, m_BallFinalPosition, m_CenterTime, true, Game.EAction.None);
                }

                // The choice is retried each frame until a pass is launched, whether or not the
                // avatar has the ball yet.
                if (!m_ActionChoosen)
                {
                    // When no human player is found for this avatar, the AI picks the pass.
                    // Otherwise the pass waits for ChoosePass.
                    if (DataTable.GetHumanPlayer(AvatarControlled) == null)
                    {
                        if(ChooseActionWithBall())
                        {
                            m_ActionChoosen = true;
                        }
                    }
                    else if(ChooseHumanAction())
                    {
                        m_ActionChoosen = true;
                    }
                }

                // The refreshed countdown is fed back so pursuit aims at the predicted meeting
                // time.
                Brain.PursuitSteer.PredictionTime = m_CenterTime;
            }

            // Pursuit runs only for receptions decided as in move at Enter.
            Brain.PursuitSteer.Active = m_CenterInMove;
        }

        public override void Exit()
        {
            base.Exit();

            AvatarVehicle.HasInertia = false;
            Brain.AiTeam.ActionInProgress = false;
            Brain.LockedByEvent = false;
            // The offset is zeroed so the next state's pursuit is not shifted.
            Brain.PursuitSteer.Offset = Vector3.zero;

            // An interception is counted only if the avatar still holds the ball when leaving.
            if(m_Interception && IsBallHolder())
            {
                Singleton<PassToTen.Game.GameFactory>.Instance.DataTable.StatsTable.AddInterception(AvatarControlled.Team.TeamIdentifier);
            }

            m_NotifierManager.SendEvent(EEvent.Ai_ActionFinished, new object[] {Brain});
        }

        /// <summary>
        /// Only events from this avatar count. Before a pass is chosen, the state waits for
        /// CatchBall. Afterwards it waits for Shoot or DropBall.
        /// </summary>
        public void OnActionFinished(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            if(evt.m_AvatarCaller == AvatarControlled)
            {
                if(m_ActionChoosen)
                {
                    if(    evt.m_Action == AvatarActionEvent.EValue.Shoot
                        || evt.m_Action == AvatarActionEvent.EValue.DropBall
                        )
                    {
                        EndRecieveCenter();
                    }
                }
                else
                {
                    if(evt.m_Action == AvatarActionEvent.EValue.CatchBall)
                    {
                        EndRecieveCenter();
                    }
                }
                
                // A fall aborts the reception whether or not an action was chosen.
                if(evt.m_Action == AvatarActionEvent.EValue.FallOnContact)
                {
                    AbortRecieveCenter();
                }
            }
        }

        #endregion
        #region IFinishableState

        /// <summary>
        /// Allows one choice per state, and returns false once made. The pass itself is played
        /// later by ChooseHumanAction in Update.
        /// </summary>
        public bool ChoosePass(PassToTen.Avatar.IAvatar optionnalTarget)
        {
            if (m_HumanHasChoosen)
            {
                return false;
            }
            if (optionnalTarget != null)
            {
                m_HumanHasChoosen   = true;
                m_PassTarget        = optionnalTarget.AiBrain;
                // An explicit target the brain cannot pass to directly is played as a center.
                m_IsCenter          = !Brain.CanPassTo(optionnalTarget.AiBrain);
                return true;
            }

            // Without an explicit target, Tactical is tried first, then ByDefault. If neither
            // finds a target, the method returns false and the flag stays unset, so it can be
            // called again.
            m_PassTarget = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Tactical, out m_IsCenter);
            if (m_PassTarget == null)
            {
                m_PassTarget = Brain.WhoToGiveTheBall(AiAvatar.EPassType.ByDefault, out m_IsCenter);
            }

            if (m_PassTarget != null)
            {
                m_HumanHasChoosen = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlocks the brain before falling back to its default state.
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

        #endregion

        #region Gestion

        /// <summary>
        /// Marks the pass as missed. An interception just returns to the default state, while a
        /// normal reception broadcasts AbortPass with no payload.
        /// </summary>
        private void AbortRecieveCenter()
        {
            AvatarControlled.MissControlPass();

            if(m_Interception)
            {
                Brain.LockedByEvent = false;
                Brain.DefaultState();
            }
            else
            {
                if(DebugComponent_AI.DisplayBritetix)
                    Logger.LogYellow("AbortRecievePass " + m_CenterTime);
                m_NotifierManager.SendEvent(Game.EBallEvent.AbortPass, null);
            }
        }   


        /// <summary>
        /// Tries Tactical, then Retreat, then ByDefault, and passes immediately. False leaves the
        /// action unchosen, so Update tries again next frame.
        /// </summary>
        private bool ChooseActionWithBall()
        {
            m_PassTarget = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Tactical, out m_IsCenter);
            if (m_PassTarget == null)
            {
                m_PassTarget = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Retreat, out m_IsCenter);
            }
            if (m_PassTarget == null)
            {
                m_PassTarget = Brain.WhoToGiveTheBall(AiAvatar.EPassType.ByDefault, out m_IsCenter);
            }
            if (m_PassTarget != null)
            {
                Pass();
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// No pass is played while the team brain reports a phase, or before ChoosePass has stored
        /// a target.
        /// </summary>
        private bool ChooseHumanAction()
        {
            if(Team.AiBrain.IsInPhase())
            {
                return false;
            }
            if (m_HumanHasChoosen)
            {
                Pass();
                return true;
            }
            
            return false;
        }

        private void Pass()
        {
            if (m_PassTarget != null)
            {
                Brain.PreparePass(m_PassTarget, m_IsCenter);
                Brain.Pass();
            }
        }

        private void UpdatePredictionTime()
        {
               
            // Starting from float.MaxValue makes the first step examined count as closest.
            m_CachedDistance = float.MaxValue;
            PhysicPrediction.PredictPhysic(Ball.Position, Ball.Velocity, PredictionCondition);
        }
        /// <summary>
        /// Steps at or past 2 s return true. A later step replaces m_CenterTime only when its
        /// squared distance is strictly below m_CachedDistance. Interceptions compare on the
        /// ground plane and take that step's height.
        /// </summary>
        protected bool PredictionCondition(Vector3 position, Vector3 velocity, float timeElapsed)
        {
            if(timeElapsed >= 2f)
            {
                return true;
            }

            float currentDistance = 0f;
            if(m_Interception)
            {
                currentDistance = (m_BallFinalPosition - position).NoY().sqrMagnitude;
            }
            else
            {
                currentDistance = (m_BallFinalPosition - position).sqrMagnitude;
            }
            // Example: steps at 0, 0.1 and 0.2 s with squared distances 4, 1 and 2.25 give a best
            // of 4 at 0 s (the time is kept), then 1 with m_CenterTime 0.1, then true at 0.2 s.
            if(currentDistance < m_CachedDistance)
            {
                m_CachedDistance = currentDistance;
                // The start point does not replace the countdown, so a ball already past its
                // closest point keeps counting down and an overdue center is still abandoned.
                if(timeElapsed > 0f)
                {
                    m_CenterTime        = timeElapsed;
                }

                if(m_Interception)
                {
                    // For interceptions the target takes the ball's predicted height at that step.
                    m_BallFinalPosition.y = position.y;
                }
                
                return false;
            }
            return true;
        }

        #endregion
    }
}
