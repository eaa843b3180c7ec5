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
    /// Used when a player is treceiving a pass. Passer call this state just after kicking the ball, so there's no freeze.
    /// You can force the avatar to pass to him, or not, and you know about the time the ball will take to get to the receiver.
    /// </summary>
    class ReceivePass : AvatarState, IFinishableState
    {
        //////// CONSTANTS
        // Consts
        const float c_PassMainOffset = 0.5f;
        const float c_PassBackOffset = 0.35f;

        //////// VARIABLES
        // Managers
        NotifierManager m_NotifierManager = null;

        // Actions
        bool m_ActionChoosen = false;

        // Misc
        float m_PassTime = 0;
        EAction m_ActionChoosed = EAction.None;
        bool m_HumanHasChoosen = false;
        AiAvatar m_PassTarget = null;
        EGamePhase m_Phase = EGamePhase.Default;
        bool m_IsCenter = false;
        Vector3 m_BallFinalPosition = Vector3.zero;
        Vector3 m_AvatarFinalPosition = Vector3.zero;
        Vector3 m_Offset = Vector3.zero;
        bool m_PassInMove = false;
        float m_CachedDistance = 0;
        bool m_Interception = false;
        
        /// <summary>
        /// Receive a pass, set necessary parameters, set default parameters
        /// </summary>
        /// <param name="passTime">Pass time</param>
        /// <param name="position">Final position of the avatar</param>
        /// <param name="ballPosition">Ball final position</param>
        public ReceivePass(float passTime, Vector3 position, Vector3 ballPosition, bool interception)
        {
            m_PassTime = passTime;
            m_BallFinalPosition = ballPosition;
            m_AvatarFinalPosition = position;
            // Offset from the avatar's own landing spot to the ball's landing spot; pursuit
            // steering adds it so the avatar meets the ball from its own spot instead of running
            // onto it.
            m_Offset = m_BallFinalPosition - m_AvatarFinalPosition;
            m_Interception = interception;
        }

        #region IAvatarState implementation
        /// <summary>
        /// Set up receiver steering. Adjust offset and predicition time according to pass so steering will lead the ball if needed.
        /// </summary>
        public override void Enter()
        {
            // Default
            base.Enter();
            Brain.Avoidance = false;

            // Set Phase
            m_Phase = Brain.AiTeam.CurrentPhase;
            
            // Get Managers
            m_NotifierManager = Singleton<NotifierManager>.Instance;

            // Flag team
            Brain.AiTeam.ActionInProgress = true;

            // Get the ball or recieve it
            GoToVehicle(Ball.Vehicle, 0.25f);
            // Adjust offset for recieving
            Brain.PursuitSteer.PredictionTime = m_PassTime;
            Brain.PursuitSteer.Offset = m_Offset;

            // Logs
            if (DebugComponent_AI.DisplayBritetix)
            {
                Logger.Log(AvatarControlled.Name + " EnterRecievePass " + m_PassTime);
            }

            // Can overwrite the pass time given to the constructor with one predicted from the
            // ball's current flight.
            UpdatePredictionTime();

            // A reception counts as in motion when the avatar runs faster than 1, or its landing
            // spot is more than 1 unit away (squared length above 1).
            m_PassInMove = AvatarControlled.IsMoving() && AvatarControlled.CurrentSpeed > 1;
            m_PassInMove |= (m_AvatarFinalPosition - Position).sqrMagnitude > 1;

            // Inertia is set only for this first frame; Update clears it every frame after.
            AvatarVehicle.HasInertia = m_PassInMove;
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

            // Counts down to the expected arrival. A negative value means the ball should already
            // be here.
            m_PassTime -= Time.deltaTime;
            
            base.Update();

            UpdatePredictionTime();

            // Someone cathc the ball before, return to default
            if (SomebodyHasBall() && !IsBallHolder())
            {
                // The rest of Update is skipped this frame after the abort.
                AbortRecievePass();
                return;
            }

            if (IsBallHolder())
            {
                // The holder keeps the ball where it is, with zero time to reach it.
                AvatarControlled.ControlBall(Ball.Position, Ball.Position, 0, true);
            }

            //// Big miss somewhere, return to default
            if (m_PassTime < -0.6f || (m_Phase == EGamePhase.KickOff && m_PassTime < -0.1f))
            {
                // Grace after the expected arrival is 0.6 s, or 0.1 s at kick-off. After that the
                // reception is given up unless the ball is already held. Before it, GoToPosition
                // is tested last, so it only moves the avatar when no earlier condition holds.
                if (!IsBallHolder())
                {
                    AbortRecievePass();
                }
            }
            else
            {
                //// Meaning
                ///////// Is the ball holder, nothing to do
                ///////// The AI control the ball, nothing to do
                ///////// Is in Kick off, nothing to do because the ball is frozen
                ///////// The avatar is already on its final position, nothing to do
                if (IsBallHolder() || AvatarControlled.IsControllingBall() || m_Phase == EGamePhase.KickOff || Brain.IsGoal
                    || !m_PassInMove || GoToPosition(m_AvatarFinalPosition, 0.1f))
                {
                    // Acquire ball
                    AvatarControlled.ControlBall(Ball.Position, m_BallFinalPosition, m_PassTime, true);
                    

                    //// Meaning:
                    //////////// No choice yet
                    //////////// Not in an interception state (so we have no time to do a choice)
                    if (!m_ActionChoosen && !m_Interception)
                    {

                        // If it's not made by a human
                        if (DataTable.GetHumanPlayer(AvatarControlled) == null)
                        {
                            // AI Choice
                            if (ChooseActionWithBall())
                            {
                                // Set only when a choice succeeds, so a false return is retried
                                // next frame. Interceptions never get to choose.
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
                }

                // Pursuit lead time follows the countdown only while inside the grace window.
                Brain.PursuitSteer.PredictionTime = m_PassTime;
            }

            // Pursuit runs only for receptions in motion. A static receiver is left to
            // ControlBall.
            Brain.PursuitSteer.Active = m_PassInMove;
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

            // Logs
            if (DebugComponent_AI.DisplayBritetix)
            {
                Logger.LogYellow(AvatarControlled.Name + " ExitRecievePass " + m_PassTime);
            }

            // Ensure ball holding if no more action was done in kff phase
            if (!IsBallHolder() && m_Phase == EGamePhase.KickOff && !m_Interception)
            {
                // At kick-off, if nothing took the ball, it is caught here so the ball is not left
                // loose. Interceptions are excluded.
                AvatarControlled.CatchBall(Ball);
            }
            
            // Sent last, after the team flag and the event lock are released.
            m_NotifierManager.SendEvent(EEvent.Ai_ActionFinished, Brain);
        }

        /// <summary>
        /// Called when an action is finished (pass or shoot), return to default state
        /// </summary>
        /// <param name="owner">Observable states</param>
        /// <param name="evt">Events values</param>
        public void OnActionFinished(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            // Events from other avatars are ignored.
            if (evt.m_AvatarCaller == AvatarControlled)
            {
                // Only good event
                if (m_ActionChoosen)
                {
                    // Once an action is chosen, only shoot, pass or drop ends the reception.
                    // Before that, only catching the ball does.
                    if (evt.m_Action == AvatarActionEvent.EValue.Shoot ||
                        evt.m_Action == AvatarActionEvent.EValue.Pass ||
                        evt.m_Action == AvatarActionEvent.EValue.DropBall)
                    {
                        EndRecievePass();
                    }
                }
                else
                {
                    if (evt.m_Action == AvatarActionEvent.EValue.CatchBall)
                    {
                        EndRecievePass();
                    }
                }

                // Always good event
                if (evt.m_Action == AvatarActionEvent.EValue.FallOnContact)
                {
                    // A fall on contact aborts whether or not an action was chosen.
                    if (m_Interception == false)
                    {
                        AbortRecievePass();
                    }
                    else
                    {
                        AbortRecievePass();
                    }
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
            // Only stored. ChooseHumanAction applies it on a later Update.
            m_ActionChoosed = EAction.Shoot;
            m_HumanHasChoosen = true;
        }

        /// <summary>
        /// Let the avatar choose best passing choice or a given one
        /// </summary>
        /// <param name="optionnalTarget">Avatar to pass, leave null for simple ai passing</param>
        public bool ChoosePass(Metegol.Avatar.IAvatar optionnalTarget)
        {
            // The first human choice wins, and later calls are refused.
            if (m_HumanHasChoosen) return false;

            if (optionnalTarget != null)
            {
                m_ActionChoosed = EAction.Pass;
                m_HumanHasChoosen = true;
                m_PassTarget = optionnalTarget.AiBrain;
                // With an explicit target, the center flag comes from whether that target stands
                // in the goal's center receive zone.
                m_IsCenter = Goal.IsInCenterReceiveZone(m_PassTarget.Position);

                return true;
            }

            // Decisive target first, then tactical. Unlike the AI choice, no retreat pass is tried
            // here.
            m_PassTarget = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Decisive, out m_IsCenter);
            
            if (m_PassTarget == null) m_PassTarget = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Tactical, out m_IsCenter);

            if (m_PassTarget != null)
            {
                m_ActionChoosed = EAction.Pass;
                m_HumanHasChoosen = true;
                return true;

            }

            // Nothing chosen. m_PassTarget is left null.
            return false;
        }
        #endregion

        #region Methods
        /// <summary>
        /// When passing or shooting, return to default behavior
        /// Unblock the event lock
        /// </summary>
        public void EndRecievePass()
        {
            Brain.LockedByEvent = false;
            // At kick-off the holder picks one of three moves with about equal chance. For
            // example, a value of 0.5 passes to the closest friend.
            if (IsBallHolder() && m_Phase == EGamePhase.KickOff)
            {
                float div = UnityEngine.Random.value;

                if (div < 0.33f)
                    Brain.Overflowing(Brain.ClosestEnnemy);
                else if (div < 0.66f)
                    Brain.Passing(Brain.ClosestFriend, false);
                else Brain.Dodging(Brain.ClosestEnnemy);
            }
            else
                Brain.DefaultState();
        }

        public bool IsIntercepting()
        {
            return m_Interception;
        }

        /// <summary>
        /// Static. Picks the receiving offset so the receiver faces toward its likely next action.
        /// Order: goalkeeper or kick-off, near goal, nearer the goal than the keeper, the human's
        /// next target, the AI's next target, then facing.
        /// </summary>
        public static Vector3 GetPassOffset(Metegol.Avatar.IAvatar passTarget, Metegol.Avatar.IAvatar passSender)
        {
            // Goal shoot
            if (passTarget.AiBrain.IsGoal || passTarget.Team.AiBrain.CurrentPhase == EGamePhase.KickOff)
            {
                // Flat offset of 0.7 units toward the passer.
                return (passSender.Position - passTarget.Position).NoY().NormalizedSafe() * 0.7f;
            }

            // Squared distance, so 36 means 6 units.
            float onGoalHimDistance = (passTarget.Position - passTarget.AiBrain.Goal.Position).sqrMagnitude;

            // Close to the goal
            if (onGoalHimDistance < 36)
            {
                return GoalOffset(passTarget);
            }

            // When the target is nearer the goal than the keeper, the offset turns toward the
            // goal.
            float onGoalMeDistance = (passTarget.AiBrain.DataTable.GoalKeeper.Position - passTarget.AiBrain.Goal.Position).sqrMagnitude;

            // Is he aimed to the goal
            if (onGoalHimDistance < onGoalMeDistance)
            {
                return GoalOffset(passTarget);
            }
            else if (passTarget.Team.IsControlled)
            {
                // Get human current controller
                HumanPlayer.HumanPlayer humanPlayer = null;
                float maxDistance = 0; 
                // With several human players, the one whose controlled avatar is farthest from the
                // target is used.
                if (passTarget.Team.HumanPlayers.Length > 1)
                {
                    for (int i = 0; i < passTarget.Team.HumanPlayers.Length; i++ )
                    {
                        if (passTarget.Team.HumanPlayers[i] != null)
                        {
                            float distance = (passTarget.Position - passTarget.Team.HumanPlayers[i].Controllable.Position).magnitude;
                            if (distance > maxDistance)
                            {
                                maxDistance = distance;
                                humanPlayer = passTarget.Team.HumanPlayers[i] as HumanPlayer.HumanPlayer;
                            }                            
                        }
                    }
                }
                else
                {
                    humanPlayer = passTarget.Team.HumanPlayers[0] as HumanPlayer.HumanPlayer;
                    
                }
                // The human's likely next target comes from the controller at index 2, cast as the
                // offensive controller.
                HumanPlayer.OffensiveController controller = humanPlayer.GetControllers()[2] as HumanPlayer.OffensiveController;
                    
                Metegol.Avatar.IAvatar hisPassTarget = controller.PossiblePassTarget(passTarget);

                if (hisPassTarget != null)
                {
                    return PassOffset(passTarget, hisPassTarget);
                }
            }

            // IA controled
            {
                // Also reached when the human controller offers no target.
                AiAvatar passAvatar = passTarget.AiBrain.WhoToGiveTheBall(AiAvatar.EPassType.Decisive);

                if (passAvatar == null)
                {
                    passAvatar = passTarget.AiBrain.WhoToGiveTheBall(AiAvatar.EPassType.Tactical);
                }

                if (passAvatar != null)
                {
                    return PassOffset(passTarget, passAvatar.AvatarControlled);
                }
            }         

            
            // No target at all: the offset lies between the ball direction and the receiver's
            // facing.
            return BaseOffset(passTarget);
        }

        private static Vector3 GoalOffset(Metegol.Avatar.IAvatar passTarget)
        {
            Vector3 goalDir = (passTarget.AiBrain.Goal.Position - passTarget.Position).NormalizedSafe();
            Vector3 ballDir = (passTarget.AiBrain.Ball.Position - passTarget.Position).NormalizedSafe();

            // Halfway between the ball direction and the goal direction. Ball to the left and goal
            // straight ahead give a direction 45° between them.
            return AdjustOffsetForReciever(passTarget, Vector3.Slerp(ballDir, goalDir, 0.5f));
        }

        private static Vector3 PassOffset(Metegol.Avatar.IAvatar passTarget, Metegol.Avatar.IAvatar hisPassTarget)
        {
            Vector3 passDir = (hisPassTarget.Position - passTarget.Position).NormalizedSafe();
            Vector3 ballDir = (passTarget.AiBrain.Ball.Position - passTarget.Position).NormalizedSafe();

            return AdjustOffsetForReciever( passTarget, Vector3.Slerp(ballDir, passDir, 0.5f) );
        }

        private static Vector3 BaseOffset(Metegol.Avatar.IAvatar passTarget)
        {
            Vector3 ballDir = (passTarget.AiBrain.Ball.Position - passTarget.Position).NormalizedSafe();

            return AdjustOffsetForReciever(passTarget, Vector3.Slerp(ballDir, passTarget.Forward, 0.5f));
        }

        /// <summary>
        /// Offset length depends on how far the direction agrees with the receiver's facing. A dot
        /// above 0 gives 0.35 + 0.15·dot (dot 1 gives 0.5, dot 0.5 gives 0.425). A dot below -0.45,
        /// about 117° or more behind, gives no offset. Anything in between gives 0.35.
        /// </summary>
        private static Vector3 AdjustOffsetForReciever(Metegol.Avatar.IAvatar reciever, Vector3 direction)
        {
            Vector3 dir = direction.NormalizedSafe();
            float dot = Vector3.Dot(reciever.Forward, dir);

            if (dot > 0)
            {
                return dir * (0.15f * dot + c_PassBackOffset);
            }
            else if (dot < -0.45f)
            {
                return Vector3.zero;
            }
            else
            {
                return dir * c_PassBackOffset;
            }
        }

        /// <summary>
        /// Miss the pass, return to default
        /// </summary>
        void AbortRecievePass()
        {
            // The missed control is always reported first, in both branches.
            AvatarControlled.MissControlPass();
            if (m_Interception)
            {
                // An interception unlocks and returns to default at once. Otherwise only AbortPass
                // is sent, and the lock is released later in Exit.
                Brain.LockedByEvent = false;
                Brain.DefaultState();
            }
            else
            {
                // // Logs
                if (DebugComponent_AI.DisplayBritetix)
                {
                    Logger.LogYellow(AvatarControlled.Name + " AbortRecievePass " + m_PassTime);
                }

                m_NotifierManager.SendEvent(EBallEvent.AbortPass, null);
            }
        }

        /// <summary>
        /// AI choice, bury or shoot with given probability
        /// </summary>
        /// <returns></returns>
        bool ChooseActionWithBall()
        {
            // A goalkeeper never chooses here.
            if (Brain.IsGoal) return false;

            // The width of the shooting cone is angle.y - angle.x. A pass is looked for only when
            // the cone is narrower than AlwaysShootMinCone or the avatar is nearer the goal than
            // the keeper. Otherwise m_PassTarget keeps whatever it held before.
            Vector2 angle = Brain.ComputeShootDirection();
            float onGoalMeDistance = (Position - Goal.Position).sqrMagnitude;
            float onGoalHimDistance = (DataTable.GoalKeeper.Position - Goal.Position).sqrMagnitude;

            // Player Shoot
            if (angle.y - angle.x < Brain.GetConstant("AlwaysShootMinCone") || onGoalMeDistance < onGoalHimDistance)
            {
                // Choose a passing option
                m_PassTarget = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Decisive, out m_IsCenter);
                if (m_PassTarget == null) m_PassTarget = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Tactical, out m_IsCenter);
                if (m_PassTarget == null) m_PassTarget = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Retreat, out m_IsCenter);
            }

            // Never pass in his own goal
            if (m_PassTarget != null && m_PassTarget.IsGoal)
            {
                // A goalkeeper is never kept as a pass target.
                m_PassTarget = null;
            }

            // Shoot if close to the goal
            if (onGoalMeDistance < 36)
            {
                // Within 6 units of the goal (36 squared), it always shoots, before CouldShoot is
                // consulted.
                Shoot();
                return true;
            }

            if (Brain.CouldShoot())
            {
                // If we've found a suitable pass
                if (m_PassTarget != null)
                {
                    // The limit is the chance to pass. For example, limit 0.5 with influence 0.2
                    // gives 0.4 when selfish (shoots 60% of the time) and 0.6 when selfless.
                    float limit = Brain.GetConstant("PassOverShootChoice");

                    if (AvatarControlled.Stats.GetTeamPlay() == Metegol.Avatar.AvatarStats.ETeamPlay.Selfish)
                        limit -= limit * Brain.GetConstant("TeamplayPassOverShootInfluence");
                    else if (AvatarControlled.Stats.GetTeamPlay() == Metegol.Avatar.AvatarStats.ETeamPlay.Selfless)
                        limit += limit * Brain.GetConstant("TeamplayPassOverShootInfluence");

                    if (UnityEngine.Random.value > limit)
                    {
                        Shoot();
                        return true;
                    }
                    else
                    {
                        Pass();
                        return true;
                    }
                }
                else
                {
                    Shoot();
                    return true;

                }
            }
            else
            {
                if (m_PassTarget != null)
                {
                    Pass();
                    return true;
                }
                else  // Nothing !!! argh we're gonna miss it
                {
                    // False keeps m_ActionChoosen unset, so Update tries again next frame.
                    return false;
                }
            }          
        }

        /// <summary>
        /// Human chose
        /// </summary>
        /// <returns></returns>
        bool ChooseHumanAction()
        {
            if (Brain.IsGoal) return false;

            // No human action while the team is in a phase.
            if (Team.AiBrain.IsInPhase()) return false;

            if (m_HumanHasChoosen)
            {
                if (m_ActionChoosed == EAction.Pass)
                {
                    Pass();
                }
                else if (m_ActionChoosed == EAction.Shoot)
                {
                    Shoot();
                }
                // A stored human choice is applied once, and Update then marks the action as
                // chosen.
                return true;
            }

            return false;
        }

        void Pass()
        {
            // Does nothing when there is no target or the target is a goalkeeper.
            if (m_PassTarget != null && !m_PassTarget.IsGoal)
            {
                Brain.PreparePass(m_PassTarget, m_IsCenter);
                Brain.Pass();
                m_ActionChoosed = EAction.Pass; // Security
            }
        }

        void Shoot()
        {
            Brain.PrepareShoot();
            Brain.Shoot();
            m_ActionChoosed = EAction.Shoot;
        }

        void UpdatePredictionTime()
        {
            // Resets the best distance, then samples the ball's predicted flight until
            // PredictionCondition returns true.
            m_CachedDistance = float.MaxValue;
            float passTime = m_PassTime;
            PhysicPrediction.PredictPhysic(Ball.Position, Ball.Velocity, PredictionCondition);

            // A ball at or past its closest point gives 0: the countdown then goes on, so the
            // grace window after the arrival can run out.
            if (m_PassTime <= 0f)
                m_PassTime = passTime;
        }

        protected bool PredictionCondition(Vector3 position, Vector3 velocity, float timeElapsed)
        {
            // Prediction never looks more than 2 s ahead.
            if (timeElapsed >= 2) return true;

            float distance = 0;

            // change the Y position according to the ball predicted position
            if (m_Interception)
            {
                // Interceptions compare only horizontal distance and take the predicted height as
                // the new ball landing height.
                distance = (m_BallFinalPosition - position).NoY().sqrMagnitude;
            }
            else
            {
                distance = (m_BallFinalPosition - position).sqrMagnitude;
            }

            // While samples get closer to the landing point, the closest one's time becomes the
            // pass time. The first sample that is not closer ends the search.
            if (distance < m_CachedDistance)
            {
                m_CachedDistance = distance;
                m_PassTime = timeElapsed;
                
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
