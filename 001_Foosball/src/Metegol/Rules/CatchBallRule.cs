/*
 * Decides which avatar gains possession of the ball and when it is dropped. The ball reports
 * avatars entering and leaving its catch trigger, and those avatars are kept in a candidate set.
 * Each ApplyRule call ages a short queue of recent ball states, filters the candidates by their
 * state, facing, blocking, height and pass context, tests each one against the ball's position,
 * and gives the ball to the highest-weighted one. Ball events registered with NotifierManager
 * (pass, shot, fall, stun, vanish, tackle, teleport) drop or hand over the ball and add entries to
 * that queue. Queue entries stop a recent passer or shooter from taking the ball straight back,
 * and they keep a diving goalkeeper from deflecting the same ball twice. Initialize must run
 * before AddActionResultObserver or ApplyRule, and Shutdown removes the same delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static MelvoNia.Constants.Game;
using UnityEngine;
using JalbeVio;
using Metegol.Observation;

namespace Metegol.Rules
{
    using Ai;
    using Avatar;
    using Ball;
    using HumanPlayer;
    using Team;


    /// <summary>
    /// Is a Ruler, so it is driven through Initialize, ApplyRule and Shutdown. It also observes the
    /// ball's CatchBallEvent, which is received in ProceedOwnerChange.
    /// </summary>
    public class CatchBallRule : Ruler,
        Sports.Observation.IObjectObserver<CatchBallEvent>
    {
        /// <summary>
        /// Holds one recorded ball event: its kind, the avatar tied to it (which may be null), and
        /// how long it has been waiting at the Peek end of the queue.
        /// </summary>
        private class BallState
        {
            private const float c_MaxStateDuration = 0.3f;
            private const int c_MaxStateFrame = 15;

            public BallState(EBallState state, IAvatar stateParam)
            {
                m_State = state;
                m_StateParam = stateParam;
                m_Frame = 0;
                m_Duration = 0;
            }

            /// <summary>
            /// Has a side effect: each call counts one more frame and adds the current
            /// Time.deltaTime, so an entry only ages while ApplyRule is checking it. Both limits
            /// must be passed. At 30 fps the 16th call returns true, at about 0.53 s. At 60 fps, 16
            /// frames are only about 0.27 s, so it takes roughly 19 calls.
            /// </summary>
            public bool IsTooOld()
            {
                m_Frame++;
                m_Duration += Time.deltaTime;
                if (m_Frame > c_MaxStateFrame && m_Duration > c_MaxStateDuration)
                {
                    return true;
                }
                return false;
            }

            public EBallState State
            {
                get
                {
                    return m_State;
                }
            }
            private EBallState m_State = EBallState.None;

            public IAvatar StateParam
            {
                get
                {
                    return m_StateParam;
                }
            }

            private int m_Frame;
            private float m_Duration;
            private IAvatar m_StateParam;
        }

        private const int c_RulesCount = 6;

        /// <summary>
        /// Per-term multipliers for CatchingEvaluationWeight, indexed 0 to 7 in the order the terms
        /// are summed there. Index 3 is a divisor, not a multiplier.
        /// </summary>
        private readonly float[] c_RulesWeight =
            new float[] { 10, 5, 5, 5, 6, 10, 0, 8 };

        /// <summary>
        /// Squared ball speed. 36 means a real speed of 6 units per second.
        /// </summary>
        private const float c_BallSqrSpeedThreshold = 36f;
        /// <summary>
        /// Compared against squared distances. In CatchingEvaluation it allows a steal from within
        /// 0.5 units of the ball. In TryCatchBy it is also the most the catch segment is lengthened
        /// beyond CatchPosition.
        /// </summary>
        private const float c_CatchDistanceThreshold = 0.25f;
        /// <summary>
        /// Minimum dot product between an avatar's forward and the flat direction to the ball. -1
        /// is the lowest dot product two unit vectors can have, so this only rejects through
        /// rounding.
        /// </summary>
        private const float c_BallVisibility = -1f;
        /// <summary>
        /// Dot product above which the ball holder counts as lying in the same direction as the
        /// ball, about 37 degrees or less apart.
        /// </summary>
        private const float c_BallBetweenAvatars = 0.8f;

        /// <summary>
        /// Recent ball states, used as a deny list and as context for new entries. Passed and
        /// Teleported empty it before they are added. ApplyRule removes expired entries from the
        /// Peek end.
        /// </summary>
        private readonly JalbeVio.Queue<BallState> m_BallStack = new JalbeVio.Queue<BallState>();

        /// <summary>
        /// Avatars currently inside the ball's catch trigger. They are added on EnterInTrigger and
        /// removed on ExitFromTrigger. The current ball holder is never added.
        /// </summary>
        private HashSet<IAvatar> m_WantTakeBallList;

        private IBall m_Ball;

        private NotifierManager m_NotifierManager;

        /// <summary>
        /// Created in Initialize. Its single Event object is filled in and sent to every team when
        /// the ball changes team.
        /// </summary>
        private ActionResultObservable m_ActionResult;

        /// <summary>
        /// Subscribes to the ball straight away, so trigger events can fill the candidate set even
        /// before Initialize has run.
        /// </summary>
        public CatchBallRule(DataTable dataTable)
            : base(dataTable)
        {
            m_Ball = dataTable.Ball;
            m_Ball.AddCatchBallObserver(this);

            m_WantTakeBallList = new HashSet<IAvatar>();
        }

        /// <summary>
        /// Needs Initialize to have run first, because m_ActionResult is created there.
        /// </summary>
        public void AddActionResultObserver(
            Sports.Observation.IObjectObserver<ActionResultEvent> actionResultObserver)
        {
            m_ActionResult.AddObserver(actionResultObserver);
        }

        /// <summary>
        /// Draws with GUILayout, so it only works during an IMGUI pass. It lists the holder, the
        /// candidates, and each queued state with its avatar in red.
        /// </summary>
        protected override void DisplayDebugFunc()
        {
            if (DataTable.BallHolder != null)
            {
                GUILayout.Label("Catch Ball Rule - Want Take Ball List - BHolder: " + DataTable.BallHolder.Name
                    + ".T" + DataTable.BallHolder.Team.TeamIdentifier);
            }
            else
            {
                GUILayout.Label("Catch Ball Rule - Want Take Ball List");
            }
            foreach (IAvatar avatar in m_WantTakeBallList)
            {
                GUILayout.Label(avatar.Name + "_Team_" + avatar.Team.TeamIdentifier);
            }

            if (m_BallStack.Count > 0)
            {
                GUI.color = Color.red;
                GUILayout.Label("Stack :");
                foreach (BallState b in m_BallStack.Values)
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Label(b.State.ToString());
                    if (b.StateParam != null)
                    {
                        GUILayout.Label(b.StateParam.Team.TeamIdentifier + "_" + b.StateParam.Name);
                    }
                    GUILayout.EndHorizontal();
                }
                GUI.color = Color.white;
            }
        }

        /// <summary>
        /// Registers exactly the nine delegates that Shutdown removes. Any new EBallEvent handler
        /// must be added to both lists. Every team then gets RetakeBall results.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            m_NotifierManager = Singleton<NotifierManager>.Instance;

            m_NotifierManager.RegisterDelegate(AbortPass, EBallEvent.AbortPass);
            m_NotifierManager.RegisterDelegate(CatchFromTackle, EBallEvent.CatchFromTackle);
            m_NotifierManager.RegisterDelegate(DropFromFall, EBallEvent.DropFromFall);
            m_NotifierManager.RegisterDelegate(DropFromEvent, EBallEvent.DropFromEvent);
            m_NotifierManager.RegisterDelegate(DropFromPass, EBallEvent.DropFromPass);
            m_NotifierManager.RegisterDelegate(DropFromShoot, EBallEvent.DropFromShoot);
            m_NotifierManager.RegisterDelegate(DropFromStun, EBallEvent.DropFromStun);
            m_NotifierManager.RegisterDelegate(DropFromVanish, EBallEvent.DropFromVanish);
            m_NotifierManager.RegisterDelegate(TeleportTo, EBallEvent.TeleportTo);

            m_ActionResult = new ActionResultObservable();

            foreach (ITeam team in m_DataTable.Teams)
            {
                AddActionResultObserver(team);
            }
        }

        /// <summary>
        /// Unregisters the same nine handlers as Initialize, but does not remove the ball observer
        /// that was added in the constructor.
        /// </summary>
        public override void Shutdown()
        {
            base.Shutdown();

            m_NotifierManager.UnregisterDelegate(AbortPass, EBallEvent.AbortPass);
            m_NotifierManager.UnregisterDelegate(CatchFromTackle, EBallEvent.CatchFromTackle);
            m_NotifierManager.UnregisterDelegate(DropFromFall, EBallEvent.DropFromFall);
            m_NotifierManager.UnregisterDelegate(DropFromEvent, EBallEvent.DropFromEvent);
            m_NotifierManager.UnregisterDelegate(DropFromPass, EBallEvent.DropFromPass);
            m_NotifierManager.UnregisterDelegate(DropFromShoot, EBallEvent.DropFromShoot);
            m_NotifierManager.UnregisterDelegate(DropFromStun, EBallEvent.DropFromStun);
            m_NotifierManager.UnregisterDelegate(DropFromVanish, EBallEvent.DropFromVanish);
            m_NotifierManager.UnregisterDelegate(TeleportTo, EBallEvent.TeleportTo);
        }

        /// <summary>
        /// Does nothing. All the per-frame work happens in ApplyRule.
        /// </summary>
        public override void UpdateRule()
        {

        }

        /// <summary>
        /// Runs once per rule tick. It expires old states first, so the deny checks later in the
        /// tick only see fresh entries. Then it evaluates and resolves the candidates.
        /// </summary>
        public override void ApplyRule()
        {
            if (!base.Enabled)
            {
                return;
            }

            // Only expired entries at the Peek end are removed. The loop stops at the first entry
            // that is still young, even if entries behind it are older.
            while (m_BallStack.Count > 0 && m_BallStack.Peek().IsTooOld())
            {
                m_BallStack.Dequeue();
            }

            if (m_WantTakeBallList.Count > 0)
            {
                var possibleCatchers =
                    new List<IAvatar>(m_WantTakeBallList.Count);

                // When someone holds the ball, it can only be taken if the AI holder is not
                // flagged IsGoal, the holder is not tackling, and the holder's AiTeam exists and
                // is not in a phase. A null AiTeam blocks every steal.
                bool bCanBeTake = true;
                //evitar discutir la posesion con el humano
                if (DataTable.BallHolder != null)
                {
                    if (DataTable.AiBallHolder.IsGoal)
                    {
                        bCanBeTake = false;
                    }
                    else
                    {
                        bCanBeTake &= !DataTable.BallHolder.IsTackling();
                        bCanBeTake &= (DataTable.AiBallHolder.AiTeam != null &&
                            !DataTable.AiBallHolder.AiTeam.IsInPhase());
                    }
                }

                if (bCanBeTake)
                {
                    // TakeBall is called on every avatar that passes CatchingEvaluation, even if
                    // TryCatchBy then fails. Only avatars that pass both checks compete in
                    // ResolveReadyCatchers.
                    foreach (IAvatar iAvatar in m_WantTakeBallList)
                    {
                        bool bCatching = CatchingEvaluation(iAvatar);
                        if (bCatching)
                        {
                            var aiAvatar = iAvatar.AiBrain;
                            aiAvatar.TakeBall();
                            if (TryCatchBy(iAvatar))
                            {
                                possibleCatchers.Add(iAvatar);
                            }
                        }
                    }
                }

                if (possibleCatchers.Count > 0)
                {
                    ResolveReadyCatchers(possibleCatchers);
                }
            }
        }

        /// <summary>
        /// Applies the queue rules before adding an entry, in this order. A Missed state is only
        /// kept right after a Passed state. A Bounced state is dropped while a pass, shot or miss
        /// is recorded. A Teleported or Passed state starts a new history.
        /// </summary>
        private void PushBallState(EBallState newState, IAvatar stateParam)
        {
            EBallState stack = m_BallStack.Count > 0
                ? m_BallStack.Peek().State
                : EBallState.None;

            // AbortPass sends a null avatar, so the passer is copied from the Passed entry. For
            // example, if avatar A passes and the pass is aborted, the queue holds Passed(A) and
            // then Missed(A), and A is denied by both entries.
            if (newState == EBallState.Missed)
            {
                if (stack == EBallState.Passed)
                {
                    stateParam = m_BallStack.Peek().StateParam;
                }
                else
                {
                    return;
                }
            }
            // A bounce during a pass, shot or miss is not recorded, so it cannot add an entry that
            // carries no avatar.
            if (newState == EBallState.Bounced)
            {
                if (stack == EBallState.Passed ||
                    stack == EBallState.Shooted ||
                    stack == EBallState.Missed)
                {
                    return;
                }
            }
            // Clearing before adding means Peek returns the new entry right afterwards.
            // DropFromPass and TeleportTo depend on this.
            if (newState == EBallState.Teleported ||
                newState == EBallState.Passed)
            {
                m_BallStack.Clear();
            }
            m_BallStack.Enqueue(new BallState(newState, stateParam));
            if (DebugComponent_Rules.CatchBallRuleEventLog)
            {
                Logger.Log(m_BallStack.Peek().State.ToString() + " " + m_BallStack.Peek().StateParam.Name);
            }
        }

        /// <summary>
        /// Records the miss without dropping anything. The passer has already let go of the ball in
        /// DropFromPass.
        /// </summary>
        private void AbortPass(object[] param)
        {
            PushBallState(EBallState.Missed, null);
        }

        /// <summary>
        /// Param 0 is the tackler. MakeCatchTheBall drops the current holder before giving the ball
        /// to the tackler.
        /// </summary>
        private void CatchFromTackle(object[] param)
        {
            PushBallState(EBallState.Tackled, (IAvatar)param[0]);
            MakeCatchTheBall((IAvatar)param[0]);
        }

        /// <summary>
        /// Ignores a repeated fall by the same avatar when it is already the entry at Peek, so one
        /// fall is recorded once. The ball is only dropped if the falling avatar is the holder.
        /// </summary>
        private void DropFromFall(object[] param)
        {
            var avatar = param[0] as IAvatar;
            if (m_BallStack.Peek() != null &&
                m_BallStack.Peek().State == EBallState.Fallen &&
                m_BallStack.Peek().StateParam == avatar)
            {
                return;
            }
            
            PushBallState(EBallState.Fallen, avatar);
            if (avatar == DataTable.BallHolder)
            {
                MakeDropTheBall(avatar);
            }
        }

        /// <summary>
        /// Param 0 is the avatar losing the ball. After a successful drop, the ball is handed back
        /// to physics.
        /// </summary>
        private void DropFromEvent(object[]param)
        {
            PushBallState(EBallState.Out, (IAvatar)param[0]);
            //HACK: VR
            if (MakeDropTheBall((IAvatar)param[0]))
            {
                // A kinematic or parented ball would not respond to physics, so the state is
                // logged, then the ball is unparented and made non-kinematic.
                if (this.DataTable.Ball.RigidBody.isKinematic)
                {
                    string str = "DropFromEvent: ball is kinematic - ";
                    str += "hasParent: " + (this.DataTable.Ball.Transform.parent != null) + " - ";
                    str += "Velocity: " + this.DataTable.Ball.Vehicle.Velocity + " - ";

                    Logger.Log("Error", str);

                    this.DataTable.Ball.Transform.parent = null;
                    this.DataTable.Ball.RigidBody.isKinematic = false;
                }

                // The ball leaves with the velocity its Vehicle had while it was carried, instead
                // of stopping dead.
                this.DataTable.Ball.RigidBody.velocity = this.DataTable.Ball.Vehicle.Velocity;
            }
        }

        private void DropFromPass(object[] param)
        {
            PushBallState(EBallState.Passed, (IAvatar)param[0]);
            // Passed cleared the queue, so Peek returns the entry just added and the passer in
            // param 0 is the one dropped.
            MakeDropTheBall(m_BallStack.Peek().StateParam);
        }

        private void DropFromShoot(object[] param)
        {
            PushBallState(EBallState.Shooted, (IAvatar)param[0]);
            MakeDropTheBall((IAvatar)param[0]);
        }

        private void DropFromStun(object[] param)
        {
            PushBallState(EBallState.Stunned, (IAvatar)param[0]);
            MakeDropTheBall((IAvatar)param[0]);
        }

        private void DropFromVanish(object[] param)
        {
            PushBallState(EBallState.Vanished, (IAvatar)param[0]);
            MakeDropTheBall((IAvatar)param[0]);
        }

        /// <summary>
        /// Param 0 is the target position as a Vector3. Param 1 is the avatar that should receive
        /// the ball there, or null.
        /// </summary>
        private void TeleportTo(object[] param)
        {
            PushBallState(EBallState.Teleported, (IAvatar)param[1]);

            // The current holder lets go before the ball moves, so the ball is not moved while
            // still attached to its old owner.
            if (m_DataTable.BallHolder != null)
            {
                MakeDropTheBall(m_DataTable.BallHolder);
            }
            m_DataTable.Ball.Teleport((Vector3)param[0]);
            // Peek is the Teleported entry just added, so this reads param 1. If it is null, the
            // ball stays free at the new position.
            if (m_BallStack.Peek().StateParam != null)
            {
                MakeCatchTheBall(m_BallStack.Peek().StateParam);
            }
        }

        /// <summary>
        /// Called for the ball's own Bounced event. PushBallState may discard it depending on the
        /// current state.
        /// </summary>
        private void Bounced()
        {
            PushBallState(EBallState.Bounced, null);
        }

        /// <summary>
        /// Deflects the ball away from a diving goalkeeper instead of letting him catch it. A ball
        /// hitting his side bounces harder than one hitting him front-on.
        /// </summary>
        private void MakeBounceTheBall(IAvatar goalKeeper)
        {
            Vector3 ballDir = (m_Ball.Position - goalKeeper.CatchPosition).NormalizedSafe();
            Vector3 goalDir = (m_Ball.Position - DataTable.Goal.Position).NormalizedSafe();
            Vector3 pusherDir = (DataTable.LatestBallToucher.Position - goalKeeper.CatchPosition).NormalizedSafe();

            // Close to 1 when the ball is straight in front of or behind the keeper, close to 0
            // when it is at his side.
            float forwardAngle = Mathf.Abs(Vector3.Dot(ballDir, goalKeeper.Forward));
            // Casting to Vector4 gives w = 0, so the matrix only rotates the direction into the
            // keeper's local space. This is true when the last toucher and the ball are on the
            // same local x side of the keeper.
            bool sameOutSide =
                Mathf.Sign((goalKeeper.Transform.worldToLocalMatrix * (Vector4)pusherDir).x)
                == Mathf.Sign((goalKeeper.Transform.worldToLocalMatrix * (Vector4)ballDir).x);

            float rotationFactor = 1f - forwardAngle;

            Vector3 rotationTarget = goalKeeper.Forward;
            //HACK: this is the gamey hack to bounce in de wall above the x like a boss
            if (m_Ball.Position.y > 0.3f)
            {
                rotationTarget = goalDir;
            }
            else
            {
                rotationTarget = Vector3.RotateTowards(rotationTarget, Vector3.up, 0.8975979f/*deg*2pi/360=rad*/, 1f);
                rotationFactor *= 0.75f;
            }

            // Doubles the factor, capped at 1. For example, a low ball at the keeper's side gives
            // 1 × 0.75 = 0.75, which becomes 1.
            if (sameOutSide)
            {
                rotationFactor = Mathf.Clamp01(rotationFactor * 2);
            }

            // The speed scale runs from 0.2 to 0.9. With factor 1, a 12 unit/s reflected ball
            // leaves at 10.8 and is then capped to 10 by ClampMagnitude.
            Vector3 bounceVelocity =
                Vector3.Reflect(m_Ball.Velocity, rotationTarget) * (0.2f + rotationFactor * 0.7f);

            m_Ball.RigidBody.velocity = Vector3.ClampMagnitude(bounceVelocity, 10);

            // This entry blocks this keeper from a second deflection or a catch while it remains
            // queued.
            PushBallState(EBallState.BouncedByGoal, goalKeeper);
        }

        /// <summary>
        /// The current holder is dropped before the catcher's own checks. If the catcher is then
        /// refused below, the ball is left free.
        /// </summary>
        private void MakeCatchTheBall(IAvatar catcher)
        {
            if (m_DataTable.BallHolder != null)
            {
                if (catcher == m_DataTable.BallHolder)
                {
                    if (DebugComponent_Rules.CatchBallRuleLog)
                    {
                        Logger.LogYellow("BallHolder already has The ball");
                    }
                    return;
                }
                else
                {
                    MakeDropTheBall(m_DataTable.BallHolder);
                }
            }

            // A falling, stunned or vanished catcher gets nothing, and no state is recorded for
            // him.
            if (catcher.IsFalling() ||
                catcher.IsStunned() ||
                catcher.IsVanished())
            {
                return;
            }

            // A diving goalkeeper never catches here. He deflects the ball once, and returns
            // without doing anything while his BouncedByGoal entry is queued.
            if (catcher.IsGoalKeeper() && catcher.IsDiving())
            {
                if (m_BallStack.Count > 0)
                {
                    foreach (BallState b in m_BallStack.Values)
                    {
                        if (b.State == EBallState.BouncedByGoal &&
                            b.StateParam == catcher)
                        {
                            return;
                        }
                    }
                }
                MakeBounceTheBall(catcher);
                return;
            }

            // Denies the avatar tied to any queued shot, pass, miss or fall, so a player cannot
            // catch his own pass or shot back while that entry lasts.
            if (m_BallStack.Count > 0)
            {
                foreach (BallState b in m_BallStack.Values)
                {
                    if (b.State == EBallState.Shooted ||
                        b.State == EBallState.Passed ||
                        b.State == EBallState.Missed ||
                        b.State == EBallState.Fallen) //HACK: cleanup: a fallen avatar trying to steal the ball again could be a bug!
                    {
                        if (b.StateParam == catcher)
                        {
                            if (DebugComponent_Rules.CatchBallRuleLog)
                            {
                                Logger.LogYellow("Error", "MakeCatchTheBall Deny to "
                                    + catcher.Name + " from Team" + catcher.Team.TeamIdentifier
                                    + " because he " + b.State.ToString() + " the ball.");
                            }
                            return;
                        }
                    }
                }
            }

            // AI stays enabled for avatars without a human player. For a human-controlled avatar,
            // it stays enabled only while that avatar is receiving or intercepting a pass.
            catcher.CatchBall(m_Ball);

            //Strike (Humano y Ai) y Strike (Ai), siempre el ultimo en poseer un pase, al tirar puede deshabilitar la IA luego de 1 frame
            catcher.AiBrain.Enable = m_DataTable.GetHumanPlayer(catcher) == null // Solo IA YES
                || catcher.AiBrain.IsReceivingPass()                  // Humano que recibe Pase
                || catcher.AiBrain.IsInterceptingPass();              // Humano que intercepta Pase

            // A human avatar that just took the ball is stopped, so it does not keep its previous
            // AI movement.
            if (!catcher.AiBrain.Enable)
            {
                catcher.Move(Vector3.zero, EMoveType.Normal);
            }
        }

        /// <summary>
        /// Returns true only when the ball was actually released. DropFromEvent checks this result
        /// before fixing the ball's physics state.
        /// </summary>
        private bool MakeDropTheBall(IAvatar dropper)
        {
            if (dropper == null)
            {
                Logger.LogYellow("Error", "dropper not valid: " + m_DataTable.BallHolder);
                return false;
            }

            // Dropping is allowed if this rule sees the dropper as the holder, or if the avatar
            // itself reports having the ball.
            if (dropper == m_DataTable.BallHolder || dropper.HasTheBall())
            {
                // Snaps the ball to the catch point before release, so it leaves from the
                // dropper's hands.
                m_Ball.Transform.position = dropper.CatchPosition;
                dropper.DropBall(m_Ball);
                return true;
            }
            Logger.LogYellowWithContext("Error", "dropper does not have the ball: ",
                dropper.GameObject);
            if (m_DataTable.BallHolder != null)
            {
                Logger.LogYellow("Error", "ballHolder: " + m_DataTable.BallHolder.GameObject);
            }
            else
            {
                Logger.LogYellow("Error", "ballHolder: No One !");
            }
            return false;
        }

        /// <summary>
        /// An avatar already in the set that enters the trigger again is recorded as the
        /// LatestBallToucher instead. MakeBounceTheBall later uses that avatar.
        /// </summary>
        private void AddPossibleCatcher(IAvatar avatar)
        {
            if (DataTable.BallHolder != avatar)
            {
                if (!m_WantTakeBallList.Contains(avatar))
                {
                    m_WantTakeBallList.Add(avatar);
                }
                else
                {
                    m_DataTable.LatestBallToucher = avatar;
                }
            }
        }

        /// <summary>
        /// Only acts if the avatar was really in the set. Because of short-circuit order,
        /// TryDisable is only attempted when AbortTakeBall succeeds and a human player owns the
        /// avatar.
        /// </summary>
        private void RemovePossibleCatcher(IAvatar avatar)
        {
            if (m_WantTakeBallList.Remove(avatar))
            {
                AiAvatar aiAvatar = avatar.AiBrain;
                HumanPlayer humanPlayer = DataTable.GetHumanPlayer(avatar) as HumanPlayer;
                if (aiAvatar.AbortTakeBall() && (humanPlayer != null)
                    && aiAvatar.TryDisable())
                {
                    humanPlayer.RestrictToContext(global::Metegol.HumanPlayer.HumanPlayer.EContext.AllInput);
                    if (avatar.HasTheBall())
                    {
                        // The human gets full input back. The controller passed to
                        // ActivateController (2 or 1) depends on whether the avatar ended up with
                        // the ball.
                        humanPlayer.ActivateController(2);
                    }
                    else
                    {
                        humanPlayer.ActivateController(1);
                    }
                }
            }
        }

        /// <summary>
        /// A chain of filters, each of which can only turn the result to false. Avatar state comes
        /// first, then the queued deny list, then facing, then whether the holder is in the way,
        /// then ball height.
        /// </summary>
        private bool IsAbleToCatchBall(IAvatar avatar)
        {
            bool result = true;
            result &= !avatar.HasTheBall();
            result &= !(DataTable.BallHolder == avatar);
            result &= avatar.IsAbleToCatchBall();
            result &= !avatar.IsFalling();
            result &= !avatar.IsTackling();
            result &= !avatar.IsStunned();
            result &= !avatar.IsVanished();
            if (!result)
            {
                return false;
            }
            // The same deny list as MakeCatchTheBall, except that BouncedByGoal is included here
            // and Fallen is not.
            if (m_BallStack.Count > 0)
            {
                foreach (BallState b in m_BallStack.Values)
                {
                    if (b.State == EBallState.Shooted ||
                        b.State == EBallState.Passed ||
                        b.State == EBallState.Missed ||
                        b.State == EBallState.BouncedByGoal)
                    {
                        if (b.StateParam == avatar)
                        {
                            return false;
                        }
                    }
                }
            }

            if (DebugComponent_Rules.CatchBallRuleLog)
            {
                Logger.LogYellow("player is able to catch ball 0"
                    + avatar.Team.TeamIdentifier + " " + avatar.Name);
            }
            Vector3 directionToBall = m_Ball.Position - avatar.Position;
            directionToBall.y = 0;
            float distToBall = directionToBall.magnitude;
            directionToBall = directionToBall.NormalizedSafe();

            // Facing can be overridden by receiving a pass, taking the ball, or controlling the
            // ball.
            float forwardAngle = Vector3.Dot(avatar.Forward, directionToBall);
            result &= (forwardAngle >= c_BallVisibility)
                || avatar.AiBrain.IsReceivingPass()
                || avatar.AiBrain.IsTakingBall()
                || avatar.IsControllingBall();

            if (DebugComponent_Rules.CatchBallRuleLog)
            {
                Logger.LogYellow("player condition 2 "
                    + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + result);
            }

            // Rejects the avatar when the holder is nearer than the ball and in roughly the same
            // direction. For example, with the avatar at (0,0,0), the ball at (2,0,0) and the
            // holder at (1,0,0.2): the holder is about 1.02 away against 2 for the ball, and the
            // dot product is about 0.98, so the check fails.
            if (DataTable.BallHolder != null)
            {
                Vector3 directionToBH = DataTable.BallHolder.Position - avatar.Position;
                directionToBH.y = 0;
                float directionBH = directionToBH.magnitude;
                directionToBall = directionToBall.NormalizedSafe();
                directionToBH = directionToBH.NormalizedSafe();
                float directionDot = Vector3.Dot(directionToBall, directionToBH);

                result &= avatar.AiBrain.IsReceivingPass()
                || distToBall < directionBH
                || directionDot < c_BallBetweenAvatars
                || avatar.IsControllingBall();

                if (DebugComponent_Rules.CatchBallRuleLog)
                {
                    Logger.LogYellow("player condition 3 "
                        + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + result);
                }
            }

            // The ball must not be higher than the avatar's head plus the ball's radius.
            // Goalkeepers are exempt.
            result &= m_Ball.Position.y <= (avatar.Position.y + avatar.Height + m_Ball.Radius)
                || avatar.Post == EPost.Goalkeeper;

            if (DebugComponent_Rules.CatchBallRuleLog)
            {
                Logger.LogYellow("player condition 4 "
                    + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + result);
            }

            return result;
        }

        /// <summary>
        /// Checks whether a candidate may take the ball in its current situation. A free ball and a
        /// ball held by an opponent use different tests. A ball held by a teammate is never taken.
        /// </summary>
        private bool CatchingEvaluation(IAvatar avatar)
        {
            if (!IsAbleToCatchBall(avatar))
            {
                if (DebugComponent_Rules.CatchBallRuleLog)
                {
                    Logger.LogYellow("player not able to catch ball"
                    + avatar.Team.TeamIdentifier + " " + avatar.Name);
                }
                return false;
            }
            bool result = true;
            IAvatar ballHolder = m_DataTable.BallHolder;
            if (ballHolder == null)
            {
                // When the ball is free, the avatar must be at least as fast as the ball, unless
                // it is in a pass or take-ball action, is controlling the ball, or is nearly still
                // (speed of 1 or less) while the ball moves slower than 6 units per second.
                result &= m_Ball.Vehicle.Speed <= avatar.CurrentSpeed;
                result |= avatar.AiBrain.IsReceivingPass();
                result |= avatar.AiBrain.IsInterceptingPass();
                result |= avatar.AiBrain.IsTakingBall();
                result |= avatar.IsControllingBall();
                result |= avatar.CurrentSpeed <= 1
                    && m_Ball.RigidBody.velocity.sqrMagnitude < c_BallSqrSpeedThreshold;

                if (DebugComponent_Rules.CatchBallRuleLog)
                {
                    Logger.LogYellow("player condition 0 "
                        + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + result);
                }
            }
            else if (ballHolder.Team != avatar.Team)
            {
                // Stealing from an opponent needs all of the following: being within 0.5 units of
                // the ball, standing in the holder's front half-space (a dot product of 0 or
                // more), a holder that is not a goalkeeper, is not busy, is not in a team phase
                // and is not sliding, and, against a holder that is still, moving at speed 1 or
                // more.
                Vector3 avatarBallHolder = avatar.Position - ballHolder.Position;

                float secureDot = Vector3.Dot(ballHolder.Forward,
                    avatarBallHolder.NormalizedSafe());

                float distance = (avatar.Position - m_Ball.Position).sqrMagnitude;
                result &= distance <= c_CatchDistanceThreshold;

                if (DebugComponent_Rules.CatchBallRuleLog)
                {
                    Logger.LogYellow("player condition 1 "
                        + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + result);
                }

                result &= secureDot >= 0;

                if (DebugComponent_Rules.CatchBallRuleLog)
                {
                    Logger.LogYellow("player condition 1 "
                        + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + result);
                }

                result &= !(ballHolder.Post == EPost.Goalkeeper);

                if (DebugComponent_Rules.CatchBallRuleLog)
                {
                    Logger.LogYellow("player condition 1 "
                        + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + result);
                }

                result &= !ballHolder.IsPerformingAction();

                if (DebugComponent_Rules.CatchBallRuleLog)
                {
                    Logger.LogYellow("player condition 1 "
                        + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + result);
                }

                result &= !ballHolder.Team.AiBrain.IsInPhase();

                if (DebugComponent_Rules.CatchBallRuleLog)
                {
                    Logger.LogYellow("player condition 1 "
                        + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + result);
                }

                result &= !ballHolder.IsTackling();
                result &= !ballHolder.IsPlayingAnimation("RunSlideTackle");
                result &= !ballHolder.IsPlayingAnimation("RunSlideTackle_Woman");

                if (ballHolder.CurrentSpeed <= 1)
                {
                    result &= avatar.CurrentSpeed >= 1;
                }

                if (DebugComponent_Rules.CatchBallRuleLog)
                {
                    Logger.LogYellow("player condition 1 "
                        + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + result);
                }
            }
            else
            {
                // A teammate already holds the ball, so the candidate is refused.
                result = false;
                if (DebugComponent_Rules.CatchBallRuleLog)
                {
                    Logger.LogYellow("player condition 2 "
                        + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + result);
                }
            }
            return result;
        }

        /// <summary>
        /// Only used to rank two or more ready catchers. Terms 0, 1 and 6 depend only on the ball
        /// and the holder, so they are the same for every candidate and do not change the order.
        /// </summary>
        private float CatchingEvaluationWeight(IAvatar avatar)
        {
            float a = 0.0f;

            a += ((m_DataTable.BallHolder == null) ? 1.0f : -1.0f) * c_RulesWeight[0];
            // For example, with no holder (+10), a ball at speed 4 ((36-16)×5 = 100), an avatar at
            // speed 3 ((3-4)×5 = -5), a squared gap of 0.5 (/5 = 0.1), the ball coming head-on
            // (-1×6), no tackle and facing the ball (1×8), the total is 107.1.
            a += (c_BallSqrSpeedThreshold - (m_Ball.RigidBody.velocity.sqrMagnitude)) * c_RulesWeight[1];
            a += (avatar.CurrentSpeed - m_Ball.RigidBody.velocity.magnitude) * c_RulesWeight[2];
            // The squared distance from the catch point to the ball is divided by the weight and
            // added to the score.
            a += (m_Ball.Position - avatar.CatchPosition).sqrMagnitude / c_RulesWeight[3];
            a += Vector3.Dot(m_Ball.RigidBody.velocity.NormalizedSafe(), avatar.Forward) * c_RulesWeight[4];
            a += (avatar.IsTackling() ? 1 : 0) * c_RulesWeight[5];
            // Weight 6 is 0, so whether the ball is free does not affect the score.
            a += (m_Ball.IsFree() ? 1 : 0) * c_RulesWeight[6];
            a += Vector3.Dot(avatar.Forward, (m_Ball.Position - avatar.Position).NoY().NormalizedSafe()) * c_RulesWeight[7];

            return a;
        }

        /// <summary>
        /// Always keeps the first argument. In a tie, the candidate seen first when iterating the
        /// HashSet wins, and HashSet order is not defined.
        /// </summary>
        private IAvatar CatchingEvaluationBetween(IAvatar avatar1, IAvatar avatar2)
        {
            return avatar1;
        }

        /// <summary>
        /// A geometric test for whether the ball touches a short segment reaching out from the
        /// avatar. An avatar receiving a pass passes this test regardless. Blocking, stun and a
        /// team lock rule the avatar out in every case.
        /// </summary>
        private bool TryCatchBy(IAvatar avatar)
        {
            bool result = false;

            if (avatar.IsDiving())
            {
                // The segment runs from the avatar's position to CatchPosition, lengthened by at
                // most 0.25 in the same direction. For example, a catch point 0.6 ahead reaches
                // 0.85 ahead.
                Vector3 catchSphere = avatar.CatchPosition - avatar.Position;
                catchSphere += Vector3.ClampMagnitude(catchSphere, c_CatchDistanceThreshold);
                catchSphere += avatar.Position;

                bool intersectSegment = false;
                float u = 0f;
                Vector3 p = Vector3.zero;
                // The ball counts as touching when Matht.GetSqrDistance returns less than 0.25 and
                // also reports that the closest point lies on the segment.
                float d = Matht.GetSqrDistance(avatar.Position, catchSphere, m_Ball.Position, out intersectSegment, out u, out p);

                result |= d < c_CatchDistanceThreshold;
                result &= intersectSegment;
            }
            else
            {

                Vector3 catchSphere = avatar.CatchPosition - avatar.Position;
                catchSphere += Vector3.ClampMagnitude(catchSphere, c_CatchDistanceThreshold);
                catchSphere += avatar.Position;

                bool intersectSegment = false;
                float u = 0f;
                Vector3 p = Vector3.zero;
                float d = Matht.GetSqrDistance(avatar.Position, catchSphere, m_Ball.Position, out intersectSegment, out u, out p);

                result |= d < c_CatchDistanceThreshold;
                result &= intersectSegment;
            }


            // Receiving a pass is OR'd in before the final checks. Those checks, applied with AND,
            // can still refuse a receiver.
            result |= avatar.AiBrain.IsReceivingPass();

            result &= !avatar.IsBlocking();
            result &= !avatar.IsStunned();

            result &= !avatar.AiBrain.LockedByTeam;

            if (DebugComponent_Rules.CatchBallRuleLog)
            {
                Logger.LogYellow("player TryCatchBy "
                + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + result);
            }
            
            return result;
        }

        /// <summary>
        /// Gives the ball to one of the catchers that are ready. A single catcher wins outright.
        /// Otherwise the highest CatchingEvaluationWeight wins, and a tie keeps the earlier
        /// candidate.
        /// </summary>
        private void ResolveReadyCatchers(List<IAvatar> avatars)
        {
            IAvatar catcherAvatar = null;
            if (avatars.Count == 1)
            {
                catcherAvatar = avatars[0];
            }
            else if (avatars.Count > 0)
            {
                IAvatar highest = avatars[0];
                float rating = CatchingEvaluationWeight(avatars[0]);
                for (int i = 1; i < avatars.Count; i++)
                {
                    float newRating = CatchingEvaluationWeight(avatars[i]);
                    if (newRating > rating)
                    {
                        highest = avatars[i];
                        rating = newRating;
                    }
                    else if (newRating == rating)
                    {
                        highest = CatchingEvaluationBetween(highest, avatars[i]);
                    }
                }
                catcherAvatar = highest;
            }
            // Every avatar other than the winner has MissControlPass called, including avatars
            // that were never candidates.
            foreach (IAvatar avatar in m_DataTable.Avatars)
            {
                if (avatar != catcherAvatar)
                {
                    avatar.MissControlPass();
                }
            }
            // Changing from one team to another is reported to every team as a successful
            // RetakeBall by the winner, before the old holder drops the ball.
            if (m_DataTable.BallHolder != null)
            {
                if (m_DataTable.BallHolder.Team != catcherAvatar.Team)
                {
                    m_ActionResult.Event.Action = EAction.RetakeBall;
                    m_ActionResult.Event.Value = global::Metegol.Observation.ActionResultEvent.EValue.Success;
                    m_ActionResult.Event.Avatar = catcherAvatar;
                    m_ActionResult.NotifyObserversOnEvent();
                }
                MakeDropTheBall(m_DataTable.BallHolder);
            }
            // MakeCatchTheBall can still refuse, for example because of the deny list or a diving
            // keeper. In that case the ball stays free after the drop above.
            MakeCatchTheBall(catcherAvatar);
        }

        //OBSERVER METHODS

        #region Observer IBallOwnerChange

        public void NotifyObserverAdded(Sports.Observation.IObjectObserver<CatchBallEvent> objectObserver,
            Sports.Observation.AObservableObject<CatchBallEvent> observableObject)
        {
        }

        public void NotifyObserverRemoved(Sports.Observation.IObjectObserver<CatchBallEvent> objectObserver,
            Sports.Observation.AObservableObject<CatchBallEvent> observableObject)
        {
        }

        //Events Needed
        public void NotifyEventRegisterNeeded(Sports.Observation.AObservableObject<CatchBallEvent> observableObject)
        {
            // Connects the ball's catch events to ProceedOwnerChange. This is how the candidate
            // set gets filled.
            observableObject.RegisterToEvent(this, ProceedOwnerChange);
        }

        public void NotifyEventUnregisterNeeded(Sports.Observation.AObservableObject<CatchBallEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, ProceedOwnerChange);
        }

        /// <summary>
        /// Converts trigger enter and exit into candidate set changes, and a bounce into a queued
        /// Bounced state. Any other event value is ignored.
        /// </summary>
        private void ProceedOwnerChange(Sports.Observation.AObservableObject<CatchBallEvent> owner, CatchBallEvent evt)
        {
            switch (evt.Value)
            {
                case CatchBallEvent.EValue.EnterInTrigger:
                    AddPossibleCatcher(evt.Avatar);
                    break;

                case CatchBallEvent.EValue.ExitFromTrigger:
                    RemovePossibleCatcher(evt.Avatar);
                    break;

                case CatchBallEvent.EValue.Bounced:
                    Bounced();
                    break;
            }
        }

        #endregion Observer IBallOwnerChange

        /// <summary>
        /// None is never queued. PushBallState uses it as the current state when the queue is
        /// empty.
        /// </summary>
        private enum EBallState
        {
            Fallen,
            Out,
            Passed,
            Missed,
            Shooted,
            Stunned,
            Tackled,
            Teleported,
            Vanished,
            Bounced,
            BouncedByGoal,
            None
        }
    }
}
