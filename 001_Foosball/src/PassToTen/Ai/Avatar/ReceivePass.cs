/*
 * Drives an AI avatar that is to receive a pass. It pursues the ball with an offset and
 * re-predicts each frame when the ball will be closest to the planned contact point. It then
 * controls the ball and, unless intercepting, passes it on. The team phase captured at Enter
 * changes several rules at kick-off: a shorter grace period, no walk to the target, a forced catch
 * on Exit, and a random pass or dodge when the state ends. OnActionFinished ends or aborts the
 * state from action events, and ChoosePass lets a human choose the next pass. The static
 * GetPassOffset computes where a receiver should take the ball, from the direction of that
 * receiver's own likely next pass.
 */
using System;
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
    /// Each instance carries the data of one pass, given to the constructor, and Enter, Update and
    /// the prediction callback then read and rewrite it.
    /// </summary>
    class ReceivePass : AvatarState, IFinishableState
    {
        #region Constant

        private const float c_PassMainOffset = 0.5f;
        private const float c_PassBackOffset = 0.35f;

        #endregion
        #region Member

        /// <summary>
        /// Fetched in Enter and used by Exit and AbortRecievePass, so those need Enter to have run
        /// first.
        /// </summary>
        private NotifierManager                                 m_NotifierManager;

        /// <summary>
        /// Set once a pass has been launched. It switches OnActionFinished from waiting for
        /// CatchBall to waiting for Shoot, Pass or DropBall.
        /// </summary>
        private bool                                            m_ActionChoosen     = false;
        /// <summary>
        /// Seconds left until the ball's closest approach. This value goes negative when the ball
        /// is overdue.
        /// </summary>
        private float                                           m_PassTime;        
        /// <summary>
        /// Set by ChoosePass, which then refuses later calls.
        /// </summary>
        private bool                                            m_HumanHasChoosen   = false;
        private AiAvatar                                        m_PassTarget        = null;
        private bool                                            m_IsCenter          = false;
        /// <summary>
        /// Decided once in Enter. It controls pursuit and the walk to m_AvatarFinalPosition.
        /// </summary>
        private bool                                            m_PassInMove        = false;

        /// <summary>
        /// The team phase at Enter. It is kept for the whole state, so a phase change afterwards
        /// does not alter the kick-off rules.
        /// </summary>
        private Game.EGamePhase                                 m_Phase             = Game.EGamePhase.Default;

        /// <summary>
        /// Best squared distance found during the current prediction run.
        /// </summary>
        private float                                           m_CachedDistance       = 0f;
        /// <summary>
        /// Makes the state skip choosing a pass, compare distances without height, and record an
        /// interception on Exit.
        /// </summary>
        private bool                                            m_Interception     = false;

        private Vector3                                         m_BallFinalPosition    = Vector3.zero;
        private Vector3                                         m_AvatarFinalPosition  = Vector3.zero;
        private Vector3                                         m_Offset               = Vector3.zero;

        #endregion

        #region ReceivePass

        public ReceivePass(float passTime, Vector3 position, Vector3 ballPosition, bool interception)
        {
            m_PassTime              = passTime;
            m_BallFinalPosition     = ballPosition;
            m_AvatarFinalPosition   = position;
            // The offset is the ball target relative to the avatar target. For example, (3,0,5)
            // minus (2,0,4) gives (1,0,1), which goes to the pursuit steering in Enter.
            m_Offset                = m_BallFinalPosition - m_AvatarFinalPosition;
            m_Interception          = interception;
        }

        #endregion
        #region Override

        public override void Enter()
        {
            base.Enter();

            // Avoidance is switched off for the whole reception.
            Brain.Avoidance         = false;
            m_Phase                 = Brain.AiTeam.CurrentPhase;
            m_NotifierManager       = Singleton<NotifierManager>.Instance;
            Brain.AiTeam.ActionInProgress = true;
            GoToVehicle(Ball.Vehicle, 0.25f);
            Brain.PursuitSteer.PredictionTime = m_PassTime;
            Brain.PursuitSteer.Offset = m_Offset;

            if(DebugComponent_AI.DisplayBritetix)
                Logger.Log("EnterRecievePass " + m_PassTime);

            // The first prediction runs before the movement test, refining m_PassTime at once.
            UpdatePredictionTime();

            // The avatar is in move if it is running faster than 1, or if it is more than 1 unit
            // from its target (squared distance over 1).
            m_PassInMove            = AvatarControlled.IsMoving() && AvatarControlled.CurrentSpeed > 1f;
            m_PassInMove           |= (m_AvatarFinalPosition - Position).sqrMagnitude > 1f;
            AvatarVehicle.HasInertia        = m_PassInMove;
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
            // Inertia is cleared each frame, so only the entry frame can carry it.
            AvatarVehicle.HasInertia = false;

            // The countdown is decreased before prediction, which replaces it while the ball is
            // still approaching.
            m_PassTime -= Time.deltaTime;
            base.Update();

            UpdatePredictionTime();

            // Another avatar holding the ball aborts the reception, and the return skips the rest
            // of the frame.
            if(SomebodyHasBall() && !IsBallHolder())
            {
                AbortRecievePass();
                return;
            }

            if(IsBallHolder())
            {
                // A holder keeps the ball at its current position rather than the planned target.
                AvatarControlled.ControlBall(Ball.Position, Ball.Position, 0f, true, Game.EAction.None);
            }

            // The normal grace period is 0.6 s past the predicted arrival, or 0.1 s at kick-off. A
            // holder is never aborted here.
            if( m_PassTime < -0.6f || ( m_Phase == Game.EGamePhase.KickOff && m_PassTime < -0.1f ) )
            {
                if(!IsBallHolder())
                {
                    AbortRecievePass();
                }
            }
            else
            {
                // At kick-off the avatar takes the ball without walking to its target. Otherwise
                // GoToPosition is only called for an in-move avatar that neither holds nor
                // controls the ball.
                if(IsBallHolder()
                    || AvatarControlled.IsControllingBall()
                    || m_Phase == Game.EGamePhase.KickOff
                    || !m_PassInMove
                    || GoToPosition(m_AvatarFinalPosition, 0.1f))
                {
                    AvatarControlled.ControlBall(Ball.Position, m_BallFinalPosition, m_PassTime, true, Game.EAction.None);

                    // A pass is chosen only once ball control has started, and never during an
                    // interception.
                    if (!m_ActionChoosen && !m_Interception)
                    {
                        // When no human player is found for this avatar, the AI picks and plays
                        // the pass. Otherwise the pass waits for ChoosePass.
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
                }

                // The refreshed countdown is fed back so pursuit aims at the predicted meeting
                // time.
                Brain.PursuitSteer.PredictionTime = m_PassTime;
            }

            // Pursuit runs only for receptions decided as in move at Enter.
            Brain.PursuitSteer.Active = m_PassInMove;
        }

        public override void Exit()
        {
            base.Exit();

            AvatarVehicle.HasInertia = false;
            Brain.AiTeam.ActionInProgress = false;
            Brain.LockedByEvent = false;

            if(DebugComponent_AI.DisplayBritetix)
                Logger.LogYellow("ExitRecievePass " + m_PassTime);

            // An interception is counted only if the avatar still holds the ball when leaving.
            if(m_Interception && IsBallHolder())
            {
                Singleton<PassToTen.Game.GameFactory>.Instance.DataTable.StatsTable.AddInterception(AvatarControlled.Team.TeamIdentifier);
            }
            // A kick-off receiver that leaves without the ball is made to catch it, unless it was
            // intercepting.
            if(!IsBallHolder() && m_Phase == Game.EGamePhase.KickOff && !m_Interception)
            {
                AvatarControlled.CatchBall(Ball);
            }

            m_NotifierManager.SendEvent(EEvent.Ai_ActionFinished, new object[] {Brain});
        }

        /// <summary>
        /// Only events from this avatar count. Before a pass is chosen, CatchBall ends the state.
        /// Afterwards, Shoot, Pass or DropBall end it.
        /// </summary>
        public void OnActionFinished(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            if(evt.m_AvatarCaller == AvatarControlled)
            {
                if(m_ActionChoosen)
                {
                    if(    evt.m_Action == AvatarActionEvent.EValue.Shoot
                        || evt.m_Action == AvatarActionEvent.EValue.Pass
                        || evt.m_Action == AvatarActionEvent.EValue.DropBall
                        )
                    {
                        EndRecievePass();
                    }
                }
                else
                {
                    if(evt.m_Action == AvatarActionEvent.EValue.CatchBall)
                    {
                        EndRecievePass();
                    }
                }
                
                // A fall aborts the reception at any point.
                if(evt.m_Action == AvatarActionEvent.EValue.FallOnContact)
                {
                    AbortRecievePass();
                }
            }
        }

        #endregion
        #region IFinishableState

        /// <summary>
        /// Allows one choice per state. Without an explicit target it tries Tactical, then
        /// ByDefault, and a failed search leaves it callable again.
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
        /// At kick-off with the ball, Random.value (0 to 1) splits the outcome: below 0.5 it passes
        /// to the closest friend, otherwise it dodges the closest enemy. Any other case returns to
        /// the default state.
        /// </summary>
        public void EndRecievePass()
        {
            Brain.LockedByEvent = false;
            if(IsBallHolder() && m_Phase == Game.EGamePhase.KickOff)
            {
                float random = UnityEngine.Random.value;
                if(random < 0.5f)
                {
                    Brain.Passing(Brain.ClosestFriend, false);
                }
                else
                {
                    Brain.Dodging(Brain.ClosestEnnemy);
                }
            }
            else
            {
                Brain.DefaultState();
            }
        }

        public bool IsIntercepting()
        {
            return m_Interception;
        }

        #endregion

        #region Statics

        /// <summary>
        /// Returns the offset from the receiver to where it should take the ball. At kick-off this
        /// is 0.7 units toward the sender on the ground plane. For a controlled team, the human's
        /// possible pass target is tried first, then the AI's Tactical and ByDefault choices, and
        /// finally a base offset.
        /// </summary>
        public static Vector3 GetPassOffset(IAvatar passTarget, IAvatar passSender)
        {
            if(passTarget.Team.AiBrain.CurrentPhase == Game.EGamePhase.KickOff)
            {
                return (passSender.Position - passTarget.Position).NoY().NormalizedSafe() * 0.7f;
            }

            if(passTarget.Team.IsControlled)
            {
                HumanPlayer.HumanPlayer humanWhichCanReceive = null;
                float humanReceiverDistance = 0f;

                // With several humans, the one whose controllable is farthest from the receiver is
                // chosen. For example, humans at 2 and 5 units give the one at 5. With a single
                // human, index 0 is used.
                if(passTarget.Team.HumanPlayers.Length > 1)
                {
                    for (int i = 0; i < passTarget.Team.HumanPlayers.Length; i++)
                    {
                        if(passTarget.Team.HumanPlayers[i] != null)
                        {
                            float distance = (passTarget.Position - passTarget.Team.HumanPlayers[i].Controllable.Position).magnitude;
                            if(distance > humanReceiverDistance)
                            {
                                humanReceiverDistance   = distance;
                                humanWhichCanReceive    = passTarget.Team.HumanPlayers[i] as HumanPlayer.HumanPlayer;
                            }
                        }
                    }
                }
                else
                {
                    humanWhichCanReceive = passTarget.Team.HumanPlayers[0] as HumanPlayer.HumanPlayer;
                }

                HumanPlayer.OffensiveController controller = humanWhichCanReceive.GetControllers()[(int)MelvoNia.Constants.Game.EPlayerController.Offensive] as HumanPlayer.OffensiveController;

                // The offensive controller of that human names the receiver's likely next target.
                // If it names none, the AI search below runs instead.
                IAvatar humanTarget = controller.PossiblePassTarget(passTarget);
                if (humanTarget != null)
                {
                    return PassOffset(passTarget, humanTarget);
                }
            }

            AiAvatar aiTarget = passTarget.AiBrain.WhoToGiveTheBall(AiAvatar.EPassType.Tactical);
            if (aiTarget == null)
            {
                aiTarget = passTarget.AiBrain.WhoToGiveTheBall(AiAvatar.EPassType.ByDefault);
            }
            if (aiTarget != null)
            {
                return PassOffset(passTarget, aiTarget.AvatarControlled);
            }

            return BaseOffset(passTarget);
        }
        /// <summary>
        /// Points halfway, by slerp, between the direction to the ball and the direction to the
        /// next target.
        /// </summary>
        private static Vector3 PassOffset(IAvatar passTarget, IAvatar hisPassTarget)
        {
            Vector3 direction   = (hisPassTarget.Position - passTarget.Position).NormalizedSafe();
            Vector3 ballDir     = (passTarget.AiBrain.Ball.Position - passTarget.Position).NormalizedSafe();
            return AdjustOffsetForReciever(passTarget, Vector3.Slerp(ballDir, direction, 0.5f));
        }
        /// <summary>
        /// Same as PassOffset, but uses the receiver's facing direction in place of a next target.
        /// </summary>
        private static Vector3 BaseOffset(IAvatar passTarget)
        {
            Vector3 ballDir     = (passTarget.AiBrain.Ball.Position - passTarget.Position).NormalizedSafe();
            return AdjustOffsetForReciever(passTarget, Vector3.Slerp(ballDir, passTarget.Forward, 0.5f));
        }
        /// <summary>
        /// Scales the offset by how much the direction agrees with the receiver's facing. For a
        /// positive dot the length is 0.35 + 0.15 × dot, so a dot of 0.6 gives 0.44 and a dot of 1
        /// gives 0.5. A dot from -0.45 to 0 gives 0.35, and below -0.45 the offset is zero.
        /// </summary>
        private static Vector3 AdjustOffsetForReciever(IAvatar reciever, Vector3 direction)
        {
            Vector3 forward   = direction.NormalizedSafe();
            float dot       = Vector3.Dot(reciever.Forward, forward);

            if (dot > 0f)
            {
                return forward * (0.15f * dot + c_PassBackOffset);
            }
            else if(dot < -0.45f)
            {
                return Vector3.zero;
            }
            return forward * c_PassBackOffset;
        }


        #endregion

        #region Gestion

        /// <summary>
        /// Marks the pass as missed. An interception returns to the default state, while a normal
        /// reception broadcasts AbortPass with no payload.
        /// </summary>
        private void AbortRecievePass()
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
                    Logger.LogRed("AbortRecievePass " + m_PassTime);
                m_NotifierManager.SendEvent(Game.EBallEvent.AbortPass, null);
            }
        }

        /// <summary>
        /// Tries Tactical, then Retreat, then ByDefault, and passes immediately. False leaves the
        /// action unchosen, so the choice is retried while ball control continues.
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

        /// <summary>
        /// Prepares the pass with the stored center flag before playing it.
        /// </summary>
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
        /// Called for each predicted step of the ball. Steps at or past 2 s return true without
        /// comparing. A later step replaces m_PassTime only when its squared distance to
        /// m_BallFinalPosition is strictly below m_CachedDistance. Interceptions compare on the
        /// ground plane only, then take that step's height as the target height.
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
            // Example: steps at 0, 0.1 and 0.2 s with squared distances 4, 1 and 2.25 give
            // m_PassTime 0.1, and the step at 0.2 s returns true.
            if(currentDistance < m_CachedDistance)
            {
                m_CachedDistance = currentDistance;
                // The start point does not replace the countdown, so a ball already past its
                // closest point keeps counting down and an overdue pass is still abandoned.
                if(timeElapsed > 0f)
                {
                    m_PassTime       = timeElapsed;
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
