/*
 * Brings a player onto an incoming pass, then has it shoot or pass on, or take a random follow-up
 * after a kickoff. Enter records the game phase and aims pursuit steering at the ball. Each Update
 * re-runs a ball prediction, so m_PassTime counts down to the ball's closest point to
 * m_BallFinalPosition; it controls the ball, chooses an action once, and aborts when the pass is
 * lost or late. ChooseShoot and ChoosePass store a human's request for ChooseHumanAction to carry
 * out. The static GetPassOffset family builds a short receive offset pointing between the ball and
 * the receiver's likely next target.
 */
using UnityEngine;

namespace Foosball.Ai.Avatar
{
    class ReceivePass : AvatarState, IFinishableState
    {
        const float c_PassMainOffset = 0.5f;   // common offset to add to the position when passing the ball 
        /// <summary>
        /// Base length of every non-zero offset returned by AdjustOffsetForReciever.
        /// </summary>
        const float c_PassBackOffset = 0.35f;   // common offset to add to the position when passing the ball on the back isn't a good thing     

        JalbeVio.NotifierManager m_NotifierManager = null;
        /// <summary>
        /// Captured once in Enter, so the kickoff rules below follow the phase at entry, not any
        /// later phase.
        /// </summary>
        MelvoNia.Constants.Game.EGamePhase m_Phase = MelvoNia.Constants.Game.EGamePhase.Default;

        /// <summary>
        /// Once set, Update stops choosing, and OnActionFinished waits for Shoot, Pass or DropBall
        /// instead of CatchBall.
        /// </summary>
        bool m_ActionChoosen = false;
        /// <summary>
        /// Seconds until the ball is nearest m_BallFinalPosition; rewritten by each prediction
        /// pass, and it only goes negative once the ball is at or past that point.
        /// </summary>
        float m_PassTime;

        Vector3 m_BallFinalPosition = Vector3.zero;
        Vector3 m_AvatarFinalPosition = Vector3.zero;
        Vector3 m_Offset = Vector3.zero;

        /// <summary>
        /// Stores the human's requested action, and is then overwritten by the action Pass or Shoot
        /// carries out.
        /// </summary>
        MelvoNia.Constants.Game.EAction m_ActionChoosed = MelvoNia.Constants.Game.EAction.None;
        /// <summary>
        /// Set by ChooseShoot or a successful ChoosePass; once set, ChoosePass refuses any new
        /// request.
        /// </summary>
        bool m_HumanHasChoosen = false;
        /// <summary>
        /// Chosen by ChoosePass or ChooseActionWithBall; Pass ignores it when it is null or a
        /// goalkeeper.
        /// </summary>
        AiAvatar m_PassTarget = null;
        /// <summary>
        /// Written through out by WhoToGiveTheBall, or by the centre receive zone test, and handed
        /// to PreparePass.
        /// </summary>
        bool m_IsCenter = false;
        /// <summary>
        /// True when the avatar enters moving faster than 1, or more than 1 unit from its target
        /// point; it gates pursuit steering and the walk in.
        /// </summary>
        bool m_PassInMove = false;

        /// <summary>
        /// Smallest squared distance in the current prediction pass; reset to float.MaxValue before
        /// each pass.
        /// </summary>
        float m_CachedDistance = 0f;

        /// <summary>
        /// In interception mode distances use the NoY gap, no follow-up action is chosen, and an
        /// abort returns straight to the default state.
        /// </summary>
        bool m_Interception = false;

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public ReceivePass(float passTime, Vector3 position, Vector3 ballPosition, bool interception)
        {
            m_PassTime = passTime;
            m_BallFinalPosition = ballPosition;
            m_AvatarFinalPosition = position;
            m_Offset = m_BallFinalPosition - m_AvatarFinalPosition;
            m_Interception = interception;
        }
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        /// <summary>
        /// OnEnter state()
        /// </summary>
        public override void Enter()
        {
            base.Enter();

            Brain.Avoidance = false;

            m_Phase = Brain.AiTeam.CurrentPhase;

            //get a reference on notification manager
            m_NotifierManager = JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance;

            //-----------------------------------------            
            Brain.AiTeam.ActionInProgress = true;

            //-----------------------------------------
            GoToVehicle(Ball.Vehicle, 0.25f);
            // Uses the constructor's time; the refined time from UpdatePredictionTime below only
            // reaches PursuitSteer on the first Update.
            Brain.PursuitSteer.PredictionTime = m_PassTime;
            Brain.PursuitSteer.Offset = m_Offset;

            if (DebugComponent_AI.DisplayBritetix)
                JalbeVio.Logger.Log(AvatarControlled.Name + " EnterRecievePass " + m_PassTime);

            UpdatePredictionTime();

            m_PassInMove = AvatarControlled.IsMoving() && AvatarControlled.CurrentSpeed > 1f;
            m_PassInMove |= (m_AvatarFinalPosition - Position).sqrMagnitude > 1f;

            // Update clears inertia every frame, so this lasts only until the first update.
            AvatarVehicle.HasInertia = m_PassInMove;
        }
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public override void OnDrawGizmos()
        {
            Vector3 YOffset = Vector3.up * .2f;
            Gizmos.color = Color.green;
            JalbeVio.GizmosTools.DrawArrow(Position + YOffset, m_AvatarFinalPosition + YOffset);

            Gizmos.color = Color.yellow;
            JalbeVio.GizmosTools.DrawArrow(Ball.Position + YOffset, m_BallFinalPosition + YOffset);

            Gizmos.color = Color.red;
            JalbeVio.GizmosTools.DrawArrow(m_AvatarFinalPosition + YOffset, m_BallFinalPosition + YOffset);
        }
        
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        /// <summary>
        /// update state()
        /// </summary>
        public override void Update()
        {
            AvatarVehicle.HasInertia = false;

            // Counting down before the prediction lets the time go negative once the prediction
            // reports the ball at its closest point.
            m_PassTime -= Time.deltaTime;

            base.Update();
            
            UpdatePredictionTime();

            // A pass taken by any other player is lost; the return skips the rest of the frame.
            if (SomebodyHasBall() && !IsBallHolder())
            {
                AbortRecievePass();                       
                return;
            }
            
            // A holder keeps the ball where it is, with the current position as target, even past
            // the time limit.
            if (IsBallHolder())
                AvatarControlled.ControlBall(Ball.Position, Ball.Position, 0, true);

            // The wait after arrival is 0.6 s, but only 0.1 s during a kickoff. Example: a
            // countdown of -0.15 aborts at kickoff, but in play the receiver waits until it drops
            // below -0.6.
            if (m_PassTime < -.6f || (m_Phase == MelvoNia.Constants.Game.EGamePhase.KickOff && m_PassTime < -.1f))
            {
                if (!IsBallHolder())
                    AbortRecievePass();
            }
            else
            {
                // Any of control already held, kickoff, a goalkeeper receiver or not walking in
                // skips the walk. Otherwise GoToPosition runs and moves the avatar, and
                // ControlBall and the choice start once it reports arrival within 0.1.
                if (IsBallHolder() || AvatarControlled.IsControllingBall() || m_Phase == MelvoNia.Constants.Game.EGamePhase.KickOff || Brain.IsGoal || !m_PassInMove || GoToPosition(m_AvatarFinalPosition, 0.1f))
                {
                    AvatarControlled.ControlBall(Ball.Position, m_BallFinalPosition, m_PassTime, true);                    

                    // An interceptor never picks a follow-up here; it leaves on CatchBall or on
                    // abort.
                    if (!m_ActionChoosen && !m_Interception)
                    {
                        if (DataTable.GetHumanPlayer(AvatarControlled) == null)
                        {
                            if (ChooseActionWithBall()) m_ActionChoosen = true;
                        }
                        else
                        {
                            if (ChooseHumanAction()) m_ActionChoosen = true;
                        }
                    }
                }

                Brain.PursuitSteer.PredictionTime = m_PassTime;
            }

            Brain.PursuitSteer.Active = m_PassInMove;
        }
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        /// <summary>
        /// OnExit state()
        /// </summary>
        public override void Exit()
        {
            base.Exit();

            AvatarVehicle.HasInertia = false;

            Brain.AiTeam.ActionInProgress = false;
            Brain.LockedByEvent = false;

            if (DebugComponent_AI.DisplayBritetix) 
                JalbeVio.Logger.LogYellow(AvatarControlled.Name + " ExitRecievePass " + m_PassTime);

            // At a kickoff, a planned receiver leaving without the ball is made to catch it before
            // the finish event goes out.
            if (!IsBallHolder() && m_Phase == MelvoNia.Constants.Game.EGamePhase.KickOff && !m_Interception)
                AvatarControlled.CatchBall(Ball);

            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Ai_ActionFinished, Brain);
        }
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        /// <summary>
        /// OnActionFinished()
        /// </summary>
        /// <param name="owner">action observable</param>
        /// <param name="evt">action event</param>
        public void OnActionFinished(Sports.Observation.AObservableObject<Observation.AvatarActionEvent> owner, Observation.AvatarActionEvent evt)
        {
            // Events from other avatars are ignored.
            if (evt.m_AvatarCaller == AvatarControlled)
            {
                // After a choice, a shot, pass or drop ends the state; before one, the catch ends
                // it.
                if (m_ActionChoosen)
                {
                    if (evt.m_Action == Observation.AvatarActionEvent.EValue.Shoot
                        || evt.m_Action == Observation.AvatarActionEvent.EValue.Pass
                        || evt.m_Action == Observation.AvatarActionEvent.EValue.DropBall)
                        EndRecievePass();
                }
                else
                {
                    if (evt.m_Action == Observation.AvatarActionEvent.EValue.CatchBall)
                        EndRecievePass();
                }

                // A fall on contact aborts whether or not an action was chosen.
                if (evt.m_Action == Observation.AvatarActionEvent.EValue.FallOnContact)
                    AbortRecievePass();
            }
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------              

        public void ChooseShoot()
        {
            m_ActionChoosed = MelvoNia.Constants.Game.EAction.Shoot;
            m_HumanHasChoosen = true;
        }

        /// <summary>
        /// Returns false when a request already exists or no target is found. An explicit target is
        /// taken as is, and counts as a centre when it stands in the opponent goal's centre receive
        /// zone.
        /// </summary>
        public bool ChoosePass(Foosball.Avatar.IAvatar optionnalTarget)
        {
            if (m_HumanHasChoosen)
                return false;

            if (optionnalTarget != null)
            {
                m_ActionChoosed = MelvoNia.Constants.Game.EAction.Pass;
                m_HumanHasChoosen = true;

                m_PassTarget = optionnalTarget.AiBrain;

                m_IsCenter = OpponentGoal.IsInCenterReceiveZone(m_PassTarget.Position);

                return true;
            }
            else
            {
                // Tries the Decisive pick first, then Tactical; m_IsCenter ends up from whichever
                // call ran last.
                m_PassTarget = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Decisive, out m_IsCenter);

                if (m_PassTarget == null)
                    m_PassTarget = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Tactical, out m_IsCenter);

                if (m_PassTarget != null)
                {
                    m_ActionChoosed = MelvoNia.Constants.Game.EAction.Pass;
                    m_HumanHasChoosen = true;
                    return true;
                }

                return false;
            }
        }

        public void EndRecievePass()
        {
            Brain.LockedByEvent = false;

            // A kickoff holder picks at random: below 0.33 overflow the closest enemy (33%), below
            // 0.9 pass to the closest friend (57%), otherwise dodge the closest enemy (10%). Every
            // other finish returns to the default state.
            if (IsBallHolder() && m_Phase == MelvoNia.Constants.Game.EGamePhase.KickOff)
            {
                float chance = Random.value;

                if (chance < .33f)
                    Brain.Overflowing(Brain.ClosestEnnemy);
                else if (chance < .9f)
                    Brain.Passing(Brain.ClosestFriend);
                else
                    Brain.Dodging(Brain.ClosestEnnemy);
            }
            else
                Brain.DefaultState();            
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------       
        public bool IsIntercepting()
        {
            return m_Interception;
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------                  
        public static Vector3 GetPassOffset(Foosball.Avatar.IAvatar passTarget, Foosball.Avatar.IAvatar passSender)
        {
            //we are kicking off or reciever is a goal so the return pass would have the same directinon of the current forward
            if (passTarget.Team.AiBrain.CurrentPhase == MelvoNia.Constants.Game.EGamePhase.KickOff || passTarget.AiBrain.IsGoal)
                return (passSender.Position - passTarget.Position).NoY().NormalizedSafe() * .7f;                      

            // A kickoff or goalkeeper receiver gets 0.7 units of horizontal direction back toward
            // the sender. Otherwise: point blank or nearer than the keeper aims at goal, then a
            // human's visible pass target, then the AI's Decisive or Tactical pick, and last the
            // return-pass bisector.
            float myDistanceToGoal = (passTarget.Position - passTarget.Team.OpponentGoal.Position).sqrMagnitude;

            //point blank shoot
            if (myDistanceToGoal < 36f)
                return GoalOffset(passTarget);

            // Squared like myDistanceToGoal, so the comparison below matches true distances.
            float opponentKeeperDistanceToGoal = (passTarget.Team.OpponentTeam.AiBrain.GoalKeeper.Position - passTarget.Team.OpponentGoal.Position).sqrMagnitude;

            //we are closer to their goal
            if (myDistanceToGoal < opponentKeeperDistanceToGoal)
                return GoalOffset(passTarget);

            if (passTarget.Team.IsControlled)
            {
                HumanPlayer.HumanPlayer hp = null;
                float hpmaxDistToBall = 0f;

                // With several human players, the one whose controllable is farthest from
                // passTarget is used, and null slots are skipped; with one, slot 0 is taken
                // directly.
                if (passTarget.Team.HumanPlayers.Length > 1)
                {
                    for (int i = 0; i < passTarget.Team.HumanPlayers.Length; ++i)
                    {
                        if (passTarget.Team.HumanPlayers[i] != null)
                        {
                            float hpdistToBall = (passTarget.Position - passTarget.Team.HumanPlayers[i].Controllable.Position).magnitude;

                            if (hpdistToBall > hpmaxDistToBall)
                            {
                                hpmaxDistToBall = hpdistToBall;
                                hp = passTarget.Team.HumanPlayers[i] as HumanPlayer.HumanPlayer;
                            }
                        }
                    }
                }
                else hp = passTarget.Team.HumanPlayers[0] as HumanPlayer.HumanPlayer;

                // Picks the offensive controller by the Offensive index into the controller array.
                HumanPlayer.OffensiveController offV = hp.GetControllers()[(int)MelvoNia.Constants.Game.EPlayerController.Offensive] as HumanPlayer.OffensiveController;

                Foosball.Avatar.IAvatar hisTarget = offV.PossiblePassTarget(passTarget);

                //the player see a friend        
                if (hisTarget != null)
                    return PassOffset(passTarget, hisTarget);
            }
            
            // Each WhoToGiveTheBall call returns null when it finds no one, which moves on to the
            // next fallback.
            AiAvatar target = passTarget.AiBrain.WhoToGiveTheBall(AiAvatar.EPassType.Decisive);

            if (target == null)
                target = passTarget.AiBrain.WhoToGiveTheBall(AiAvatar.EPassType.Tactical);

            if (target != null)
                return PassOffset(passTarget, target.AvatarControlled);
            else //If nothing so far, do a return pass.
                return BaseOffset(passTarget);
        }

        /// <summary>
        /// Slerp at 0.5 of two unit vectors gives the direction halfway between toward-ball and
        /// toward-goal.
        /// </summary>
        static Vector3 GoalOffset(Foosball.Avatar.IAvatar passTarget)
        {
            Vector3 targetToGoal = (passTarget.Team.OpponentGoal.Position - passTarget.Position).NormalizedSafe();
            Vector3 targetToBall = (passTarget.AiBrain.Ball.Position - passTarget.Position).NormalizedSafe();

            return AdjustOffsetForReciever(passTarget, Vector3.Slerp(targetToBall, targetToGoal, .5f));
        }

        /// <summary>
        /// Same halfway direction, but between toward-ball and toward the next pass target.
        /// </summary>
        static Vector3 PassOffset(Foosball.Avatar.IAvatar passTarget, Foosball.Avatar.IAvatar hisPassTarget)
        {
            Vector3 targetToHisTarget = (hisPassTarget.Position - passTarget.Position).NormalizedSafe();
            Vector3 targetToBall = (passTarget.AiBrain.Ball.Position - passTarget.Position).NormalizedSafe();

            return AdjustOffsetForReciever(passTarget, Vector3.Slerp(targetToBall, targetToHisTarget, .5f));
        }
        
        /// <summary>
        /// Halfway between toward-ball and the receiver's facing.
        /// </summary>
        static Vector3 BaseOffset(Foosball.Avatar.IAvatar passTarget)
        {
            //no passing target do a return pass.
            Vector3 targetToBall = (passTarget.AiBrain.Ball.Position - passTarget.Position).NormalizedSafe();

            return AdjustOffsetForReciever(passTarget, Vector3.Slerp(targetToBall, passTarget.Forward, .5f));
        }

        /// <summary>
        /// Scales by the match with the receiver's facing. A dot above 0 gives length 0.35 + 0.15 ×
        /// dot, up to 0.5 when aligned; a dot below -0.45 gives no offset; anything in between
        /// gives 0.35. Example: dot 0.6 gives 0.44.
        /// </summary>
        static Vector3 AdjustOffsetForReciever(Foosball.Avatar.IAvatar reciever, Vector3 direction)
        {
            Vector3 rel = direction.NormalizedSafe();
            float dot = Vector3.Dot(reciever.Forward, rel);

            if (dot > 0.0f)
                return rel * ((dot * .15f) + c_PassBackOffset);
            else if (dot < -.45f)
                return Vector3.zero;
            else
                return rel * c_PassBackOffset;
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        void AbortRecievePass()
        {
            AvatarControlled.MissControlPass();            

            // An interceptor returns to its default state at once; a planned receiver sends
            // AbortPass instead and makes no state change here.
            if (m_Interception)
            {
                Brain.LockedByEvent = false;
                Brain.DefaultState();
            }
            else
            {
                if (DebugComponent_AI.DisplayBritetix)
                    JalbeVio.Logger.LogYellow(AvatarControlled.Name + " AbortRecievePass " + m_PassTime);

                m_NotifierManager.SendEvent(MelvoNia.Constants.Game.EBallEvent.AbortPass);
            }
        }

        /// <summary>
        /// A goalkeeper never chooses here. A narrow cone, or being nearer than the keeper, starts
        /// a target search: Decisive, then Tactical, then Retreat. Point blank always shoots; with
        /// CouldShoot a shot competes with a pass by chance; otherwise a found target gets the
        /// pass, or false lets Update retry.
        /// </summary>
        bool ChooseActionWithBall()
        {
            if (Brain.IsGoal) return false;

            //45 ° shoot = 1
            //-45 ° shoot = -1
            Vector2 cone = Brain.ComputeShootDirection();

            float myDistanceToGoal = (Position - OpponentGoal.Position).sqrMagnitude;
            float opponentKeeperDistanceToGoal = (OpponentTeam.AiBrain.GoalKeeper.Position - OpponentGoal.Position).sqrMagnitude;

            if (cone.y - cone.x < Brain.GetConstant("AlwaysShootMinCone") || myDistanceToGoal < opponentKeeperDistanceToGoal)
            {
                m_PassTarget = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Decisive, out m_IsCenter);

                if (m_PassTarget == null)
                    m_PassTarget = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Tactical, out m_IsCenter);

                if (m_PassTarget == null)
                    m_PassTarget = Brain.WhoToGiveTheBall(AiAvatar.EPassType.Retreat, out m_IsCenter);
            }

            // Goalkeeper targets are dropped; a target kept from an earlier call passes through
            // this check too.
            if (m_PassTarget != null && m_PassTarget.IsGoal)
                m_PassTarget = null;

            //point blank shoot
            if (myDistanceToGoal < 36f)
            {
                Shoot();
                return true;
            }

            if (Brain.CouldShoot())
            {                
                if (m_PassTarget != null)
                {
                    // proba is the chance to pass, since a random value above it shoots. Example:
                    // 0.4 with influence 0.5 becomes 0.2 when Selfish and 0.6 when Selfless.
                    float proba = Brain.GetConstant("PassOverShootChoice");

                    if (AvatarControlled.Stats.GetTeamPlay() == Foosball.Avatar.AvatarStats.ETeamPlay.Selfish)
                        proba -= proba * Brain.GetConstant("TeamplayPassOverShootInfluence");
                    else if(AvatarControlled.Stats.GetTeamPlay() == Foosball.Avatar.AvatarStats.ETeamPlay.Selfless)
                        proba += proba * Brain.GetConstant("TeamplayPassOverShootInfluence");

                    if (Random.value > proba)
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

            if (m_PassTarget != null)
            {
                Pass();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Waits while the receiver is a goalkeeper or the team is in a phase; once a request is
        /// stored, it runs it and returns true.
        /// </summary>
        bool ChooseHumanAction()
        {
            if (Brain.IsGoal) return false;

            if (Team.AiBrain.IsInPhase()) return false;

            if (m_HumanHasChoosen)
            {
                if (m_ActionChoosed == MelvoNia.Constants.Game.EAction.Pass)
                {
                    Pass();
                }
                else if (m_ActionChoosed == MelvoNia.Constants.Game.EAction.Shoot)
                {
                    Shoot();
                }

                return true;
            }

            return false;
        }

        void Pass()
        {
            // Only a non-goalkeeper target is passed to; otherwise nothing happens, including no
            // change to m_ActionChoosed.
            if (m_PassTarget != null && !m_PassTarget.IsGoal)
            {
                Brain.PreparePass(m_PassTarget, m_IsCenter);
                Brain.Pass();
                m_ActionChoosed = MelvoNia.Constants.Game.EAction.Pass;
            }
        }

        void Shoot()
        {
            Brain.PrepareShoot();
            Brain.Shoot();
            m_ActionChoosed = MelvoNia.Constants.Game.EAction.Shoot;
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        void UpdatePredictionTime()
        {
            // Reset so the first predicted sample always counts as the best so far.
            m_CachedDistance = float.MaxValue;
            // Saved because PredictionCondition overwrites m_PassTime during the pass.
            float passTime = m_PassTime;

            JalbeVio.Physics.PhysicPrediction.PredictPhysic(Ball.Position, Ball.Velocity, PredictionCondition);

            // A ball at or past its closest point gives 0: the countdown then goes on, so the
            // grace window after the arrival can run out.
            if (m_PassTime <= 0f)
                m_PassTime = passTime;
        }

        /// <summary>
        /// Returns false while each sample is closer than the best so far, so the pass ends at the
        /// first sample that is not closer; m_PassTime then holds that sample's time. Example:
        /// squared distances 9, 4, 5 at 0.1, 0.2, 0.3 s leave 0.2.
        /// </summary>
        protected bool PredictionCondition(Vector3 position, Vector3 velocity, float timeElapsed)
        {
            // stop predicting after 2 seconds
            if (timeElapsed >= 2f)
                return true;

            float distance = 0f;

            if (m_Interception)
                distance = (m_BallFinalPosition - position).NoY().sqrMagnitude;
            else
                distance = (m_BallFinalPosition - position).sqrMagnitude;

            if (distance < m_CachedDistance)
            {
                m_CachedDistance = distance;
                m_PassTime = timeElapsed;

                // The interception target takes the ball's predicted height at its closest point.
                if (m_Interception)
                    m_BallFinalPosition.y = position.y;

                return false;
            }

            return true;
        }
    }
}
