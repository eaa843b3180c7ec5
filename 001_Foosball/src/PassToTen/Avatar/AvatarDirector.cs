/*
 * Coordinates one foosball avatar. Commands such as moving, passing, tackling, dribbling,
 * controlling the ball and special skills are turned into transitions of an internal finite-state
 * machine, and the state objects then call back the EnterIn…, Update… and ExitFrom… methods here.
 * Each command stores its arguments in its state object before asking for the transition, so
 * CheckNextState can later replay a queued command from those stored values. Most actions are sent
 * first to the wrapped Avatar and then to every child actor in m_Actors, such as a caught ball.
 * Progress is broadcast through an avatar-action observable, a change-owner observable and
 * NotifierManager statistics events.
 */
using System;
using PassToTen.Ai;
using PassToTen.Avatar.States;
using PassToTen.Ball;
using PassToTen.Observation;
using PassToTen.Steering;
using PassToTen.Team;
using MelvoNia.Constants.Debug;
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;
using Sports.Actor;
using Sports.Avatar;
using Sports.Observation;
using UnityEngine;
using JalbeVio;
using JalbeVio.Anim;
using JalbeVio.FSM;

namespace PassToTen.Avatar
{
    /// <summary>
    /// Acts as the public IAvatar facade for an Avatar actor. It owns the state array
    /// m_InternalStates and the machine m_InternalFSM inherited from the typed base director. It
    /// also observes CatchBallEvent, so catch notifications can name the director, and
    /// ActorChangeOwnerEvent, so actors that leave it are removed.
    /// </summary>
    public class AvatarDirector : AAvatarDirectorTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>,
        IAvatar, IAvatarPrivate,
        IObjectObserver<CatchBallEvent>,
        IObjectObserver<ActorChangeOwnerEvent>
    {
        /// <summary>
        /// The identifiers double as indexes into m_InternalStates, and Count sizes that array in
        /// the base constructor call. None is -1, which matches the -1 that ControlBall substitutes
        /// when no next state is queued. The order of members must therefore stay in step with the
        /// array indexing.
        /// </summary>
        public enum EStatesId { None = -1, Move, Idle, PrepareShoot, Shoot, FinishShoot, PreparePass, Pass, FinishPass, Tackle, FallOnContact, Dribble, PrepareSpecialSkill, SpecialSkill, FinishSpecialSkill, ControlBall, Vanish, Stun, Curtsy, PlayAnimation, Count }

        // Change owner observers
        private ActorChangeOwnerObservable m_ChangeOwnerObservable = null;
        /// <summary>
        /// A single observable serves every avatar action. Each notifying method writes the Event
        /// fields it needs, such as action, time, caller and parameters, just before calling
        /// NotifyObserversOnEvent.
        /// </summary>
        private AvatarFinishedActionObservable m_AvatarActionObservable = null;

        /// <summary>
        /// Holds the cached NotifierManager singleton. It is used to register the ball-collision
        /// delegate and to send the special-skill statistics events.
        /// </summary>
        private NotifierManager m_NotifierManager = null;


        /// <summary>
        /// Passes Count to the base so one slot exists per state identifier. The constructor then
        /// fills the slots it uses, each with a new state object.
        /// </summary>
        public AvatarDirector(Avatar actor)
            : base(actor, (int) EStatesId.Count)
        {
            // Sets the back-reference from the actor's steering vehicle to this director, so
            // vehicle-side code reaches the director rather than the bare actor.
            actor.Vehicle.Avatar = this;
            m_ChangeOwnerObservable = new ActorChangeOwnerObservable();
            m_AvatarActionObservable = new AvatarFinishedActionObservable();

            // The instances created here are the identity of each state. IsCurrentState and
            // IsNextState compare object references against these slots, so a slot must never be
            // replaced after construction.
            m_InternalStates[(int) EStatesId.Move] = new AvatarDirectorMove();
            m_InternalStates[(int) EStatesId.Idle] = new AvatarDirectorIdle();
            m_InternalStates[(int) EStatesId.PreparePass] = new AvatarDirectorPreparePass();
            m_InternalStates[(int) EStatesId.Pass] = new AvatarDirectorPass();
            m_InternalStates[(int) EStatesId.FinishPass] = new AvatarDirectorFinishPass();
            m_InternalStates[(int) EStatesId.Tackle] = new AvatarDirectorTackle();
            m_InternalStates[(int) EStatesId.Dribble] = new AvatarDirectorDribble();
            m_InternalStates[(int) EStatesId.FallOnContact] = new AvatarDirectorFallOnContact();
            m_InternalStates[(int) EStatesId.PrepareSpecialSkill] = new AvatarDirectorPrepareSpecialSkill();
            m_InternalStates[(int) EStatesId.SpecialSkill] = new AvatarDirectorSpecialSkill();
            m_InternalStates[(int) EStatesId.FinishSpecialSkill] = new AvatarDirectorFinishSpecialSkill();
            m_InternalStates[(int) EStatesId.ControlBall] = new AvatarDirectorControlBall();
            m_InternalStates[(int) EStatesId.PlayAnimation] = new AvatarDirectorPlayAnimation();
            m_InternalStates[(int) EStatesId.Vanish] = new AvatarDirectorVanish();
            m_InternalStates[(int) EStatesId.Stun] = new AvatarDirectorStun();
            m_InternalStates[(int) EStatesId.Curtsy] = new AvatarDirectorCurtsy();

            m_NotifierManager = NotifierManager.Instance;
            // Subscribes AvatarHitByBall to ball–avatar collisions. Shutdown removes the same
            // delegate, and the pair must stay symmetrical or the singleton keeps calling a dead
            // director.
            m_NotifierManager.RegisterDelegate(AvatarHitByBall, EEvent.BallAvatarCollision);
        }

        /// <summary>
        /// Called by the base when an actor joins this director. It fills the shared change-owner
        /// event with the actor, this director as the new parent and AddedToController, then
        /// notifies observers.
        /// </summary>
        protected override void ActorAddedToDirector(IActorBase actor)
        {
            var evtArgs = m_ChangeOwnerObservable.Event;
            evtArgs.TargetActor = actor;
            evtArgs.NewParentDirector = this;
            evtArgs.Value = ActorChangeOwnerEvent.EValue.AddedToController;
            m_ChangeOwnerObservable.NotifyObserversOnEvent();
        }

        /// <summary>
        /// Mirror of ActorAddedToDirector. NewParentDirector is null and the value is
        /// RemovedFromController, which this director's own ProceedOwnerChange also reacts to when
        /// it is registered on another observable.
        /// </summary>
        protected override void ActorRemovedFromDirector(IActorBase actor)
        {
            var evtArgs = m_ChangeOwnerObservable.Event;
            evtArgs.TargetActor = actor;
            evtArgs.NewParentDirector = null;
            evtArgs.Value = ActorChangeOwnerEvent.EValue.RemovedFromController;
            m_ChangeOwnerObservable.NotifyObserversOnEvent();
        }


        #region Director
        /// <summary>
        /// Replays a queued command by calling the Restore… method for the state's identifier. Each
        /// Restore… reissues the original command with the arguments stored in that state object,
        /// so the guards and readiness conditions are evaluated again. Any other identifier only
        /// logs the state's type name.
        /// </summary>
        public override void CheckNextState(ActorControllerState state)
        {
            Scene.CheckAssertion(state, "FoosballAvatar: Try to go to NULL state.");
            switch ((EStatesId) state.StateIdentifier)
            {
                case EStatesId.Idle:
                    RestoreIdle();
                    break;
                case EStatesId.Move:
                    RestoreMove();
                    break;
                case EStatesId.PreparePass:
                    RestorePreparePass();
                    break;
                case EStatesId.Pass:
                    RestorePass();
                    break;
                case EStatesId.FinishPass:
                    RestoreFinishPass();
                    break;
                case EStatesId.Tackle:
                    RestoreTackle();
                    break;
                case EStatesId.Dribble:
                    RestoreDribble();
                    break;
                case EStatesId.FallOnContact:
                    RestoreFallOnContact();
                    break;
                case EStatesId.PrepareSpecialSkill:
                    RestorePrepareSpecialSkill();
                    break;
                case EStatesId.SpecialSkill:
                    RestoreSpecialSkill();
                    break;
                case EStatesId.FinishSpecialSkill:
                    RestoreFinishSpecialSkill();
                    break;
                case EStatesId.ControlBall:
                    RestoreControlBall();
                    break;
                case EStatesId.Vanish:
                    RestoreVanish();
                    break;
                case EStatesId.Stun:
                    RestoreStun();
                    break;
                default:
                    Logger.Log("FoosballAvatar", "State not handled : " + state.TypeNameClean);
                    break;
            }

            // Once the replay has made the queued state current, the queue is cleared so the same
            // command is not replayed again.
            if (IsCurrentState(m_InternalFSM.NextState))
                SetNextState(null);
        }

        /// <summary>
        /// Undoes the collision registration made in the constructor.
        /// </summary>
        public override void Shutdown()
        {
            NotifierManager.Instance.UnregisterDelegate(AvatarHitByBall, EEvent.BallAvatarCollision);
        }

        /// <summary>
        /// Runs the base reset, clears queued and running actions, then assigns Idle directly. No
        /// readiness condition or CanChangeNextState check is consulted.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            CancelAllActions();
            m_InternalFSM.CurrentState = m_InternalStates[(int) EStatesId.Idle];
        }
        
        #endregion

        #region Commands

        /// <summary>
        /// Clears the queued next state first, so a pending command cannot be replayed after the
        /// cancel. It then cancels the actor and every child actor.
        /// </summary>
        public void CancelAllActions()
        {
            SetNextState(null);
            Actor.CancelAllActions();
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).CancelAllActions();
        }

        // *** Idle ***

        public void Idle()
        {
            // A falling avatar may always go idle. Otherwise a vanished or stunned one ignores the
            // request. For example, falling and stunned proceeds to Idle, while stunned and not
            // falling returns here.
            if (!IsFalling() && (IsVanished() || IsStunned()))
                return;
            // Actor.IsReadyToIdle is passed as the transition condition. SetCurrentState does
            // nothing when Idle is already current.
            SetCurrentState(EStatesId.Idle, Actor.IsReadyToIdle);
        }

        /// <summary>
        /// Called when the Idle state is entered. The idle order goes to the actor and then to each
        /// child actor.
        /// </summary>
        public void EnterInIdle()
        {
            Actor.Idle();
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).Idle();
        }

        /// <summary>
        /// Replays Idle with all of its guards, so a queued Idle stays blocked while the avatar is
        /// vanished or stunned and not falling.
        /// </summary>
        private void RestoreIdle()
        {
            Idle();
        }

        // *** Move ***

        public void Move(Vector3 direction, EMoveType moveType)
        {
            // The direction and move type are stored in the Move state before the zero check, so a
            // replay always sees the latest request, including a zero one.
            if (IsVanished() || IsStunned())
                return;

            (m_InternalStates[(int) EStatesId.Move] as AvatarDirectorMove).MoveDirection = direction;
            (m_InternalStates[(int) EStatesId.Move] as AvatarDirectorMove).MoveType = moveType;

            // A zero vector means stop. For example, Move(Vector3.zero, t) stores zero and
            // switches to Idle instead of Move, and RestoreMove would later do the same.
            if (direction == Vector3.zero)
            {
                Idle();
                return;
            }

            // When Move is already current, SetCurrentState returns without a transition. The Move
            // state object then keeps running with the new stored direction.
            SetCurrentState(EStatesId.Move, Actor.IsReadyToMove);
        }

        public void Orient(Vector3 direction)
        {
            Actor.Orient(direction);
        }

        public void Orient(Vector3 direction, float rotationSpeed)
        {
            Actor.Orient(direction, rotationSpeed);
        }

        public bool IsMoving()
        {
            return IsCurrentState(EStatesId.Move);
        }

        public bool IsTurningBack()
        {
            return Actor.IsTurningBack();
        }

        public bool IsInField()
        {
            return Actor.IsInField();
        }

        /// <summary>
        /// Per-frame move called from the Move state. It forwards the stored direction and move
        /// type to the actor and to every child actor.
        /// </summary>
        public void UpdateMove(Vector3 direction, EMoveType moveType)
        {
            Actor.Move(direction, moveType);
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).Move(direction, moveType);
        }

        /// <summary>
        /// Rebuilds the last Move request from the Move state object and runs it through Move
        /// again.
        /// </summary>
        private void RestoreMove()
        {
            var direction = (m_InternalStates[(int) EStatesId.Move] as AvatarDirectorMove).MoveDirection;
            var moveType = (m_InternalStates[(int) EStatesId.Move] as AvatarDirectorMove).MoveType;
            Move(direction, moveType);
        }

        // *** Catch Ball ***

        public void CatchBall(IBall ball)
        {
            // The ball becomes a child actor of this director, so later fan-out loops over
            // m_Actors include it. ActorAddedToDirector fires the AddedToController notification.
            AddActor(ball, true);
            // FlushAdd is called before the ref-parameter fan-out below iterates m_Actors.
            FlushAdd();
            Actor.CatchBall(ball);

            // Start values for the ref chain: no transform, zero animation time and rotation
            // allowed. The actor and children may overwrite them in turn.
            Transform inTransform = null;
            var animationTime = 0.0f;
            var canRotate = true;
            // The values come back through the ref parameters, but this overload does not use them
            // afterwards.
            CatchBall(ref inTransform, ref animationTime, ref canRotate);

            // Announces the catch as finished, with this director as the parameter avatar.
            m_AvatarActionObservable.Event.m_AvatarParam = this;
            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.CatchBall;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.End;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        /// <summary>
        /// The same three variables are passed by reference to the actor and then to each child in
        /// turn. Each receiver therefore sees and may change what the previous one wrote, and the
        /// caller reads the final values.
        /// </summary>
        public void CatchBall(ref Transform inTransform, ref float animationTime, ref bool canRotate)
        {
            Actor.CatchBall(ref inTransform, ref animationTime, ref canRotate);
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).CatchBall(ref inTransform, ref animationTime, ref canRotate);
        }

        // *** Drop Ball ***

        public void DropBall(IBall ball)
        {
            // The ball is removed before the actor and children are told to drop it.
            // ActorRemovedFromDirector then announces RemovedFromController.
            RemoveActor(ball);
            Actor.DropBall(ball);
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).DropBall(ball);

            m_AvatarActionObservable.Event.m_AvatarParam = this;
            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.DropBall;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.End;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        public bool HasTheBall()
        {
            return Actor.HasTheBall();
        }

        public bool IsAbleToCatchBall()
        {
            return Actor.IsAbleToCatchBall();
        }


        // *** Pass ***

        public void PreparePass(ref IAvatar passDestination, float gaugePercent, EPassType passType)
        {
            // Debug
            if (!DebugComponent_PassToTen.CenterActive)
                passType = EPassType.Normal;

            // This guard runs after the debug override, so the override still rewrites passType
            // locally even when the request is dropped here.
            if (IsVanished() || IsStunned())
                return;

            // A pass becomes a special-skill pass only when all of these hold: special skills are
            // debug-enabled, the actor has a Pass skill, the team allows skills, there is a
            // target, and the pass is not an air pass. A center pass keeps its nature through the
            // center flag.
            if (DebugComponent_PassToTen.SpecialSkills && HasSpecialSkill(EAction.Pass) && Actor.Team.SpecialSkillEnabled && passDestination != null && passType != EPassType.Air)
            {
                PrepareSpecialSkillPass(passDestination, gaugePercent, (passType == EPassType.Center));
                return;
            }

            (m_InternalStates[(int) EStatesId.PreparePass] as AvatarDirectorPreparePass).PassDestination = passDestination;
            (m_InternalStates[(int) EStatesId.PreparePass] as AvatarDirectorPreparePass).GaugePercent = gaugePercent;
            (m_InternalStates[(int)EStatesId.PreparePass] as AvatarDirectorPreparePass).PassType = passType;

            // The new pass parameters were already stored above. While a pass or shot is running,
            // they only update the stored values, and the running action is not restarted or
            // cancelled.
            if (!IsCurrentState(EStatesId.Pass) && !IsCurrentState(EStatesId.FinishPass) && 
                !IsCurrentState(EStatesId.PrepareShoot) && !IsCurrentState(EStatesId.Shoot) && !IsCurrentState(EStatesId.FinishShoot))
            {
                // Cancelling first clears any queued next state and any running action before
                // PreparePass is requested.
                CancelAllActions();
                SetCurrentState(EStatesId.PreparePass, Actor.IsReadyToPreparePass);
            }
        }

        /// <summary>
        /// Per-frame update from the PreparePass state. passDestination is passed by reference, so
        /// the actor or children may retarget it, and the event reports the retargeted value.
        /// </summary>
        public void UpdatePreparePass(ref IAvatar passDestination, float gaugePercent, EPassType passType)
        {
            Actor.PreparePass(ref passDestination, gaugePercent, passType);
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).PreparePass(ref passDestination, gaugePercent, passType);
            
            // Sends an InProgress PreparePass event carrying the gauge, caller, target, center
            // flag and pass type.
            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.PreparePass;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.InProgress;
            m_AvatarActionObservable.Event.m_FloatParam1 = gaugePercent;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.Event.m_AvatarParam = passDestination;
            // The boolean parameter means a center pass.
            m_AvatarActionObservable.Event.m_BoolParam = (passType == EPassType.Center);
            m_AvatarActionObservable.Event.m_PassType = passType;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        /// <summary>
        /// Replays PreparePass from the stored target, gauge and type, going through the
        /// special-skill and state guards again.
        /// </summary>
        private void RestorePreparePass()
        {
            var passDestination = (m_InternalStates[(int) EStatesId.PreparePass] as AvatarDirectorPreparePass).PassDestination;
            var gaugePercent = (m_InternalStates[(int) EStatesId.PreparePass] as AvatarDirectorPreparePass).GaugePercent;
            var passType = (m_InternalStates[(int)EStatesId.PreparePass] as AvatarDirectorPreparePass).PassType;
            PreparePass(ref passDestination, gaugePercent, passType);
        }

        /// <summary>
        /// Does not change state. It only sets ImmediatePass on the PreparePass state object, and
        /// the null check covers a slot holding some other type.
        /// </summary>
        public void Pass()
        {
            var avatarDirectorPreparePass = m_InternalStates[(int)EStatesId.PreparePass] as AvatarDirectorPreparePass;
            if (avatarDirectorPreparePass != null) avatarDirectorPreparePass.ImmediatePass = true;
        }

        /// <summary>
        /// When Director is asked for pass. Not Director Selected (Teammate)
        /// </summary>
        public void AskedForPass(IAvatar passSender, float gaugePercent, ref float time, ref Vector3 position, ref Vector3 ballPosition, ref EPassType passType)
        {
            // Used on the receiving teammate. The actor fills in time, position, ball position and
            // pass type through the ref parameters.
            Actor.AskedForPass(passSender, gaugePercent, ref time, ref position, ref ballPosition, ref passType);
        }

        /// <summary>
        /// Finalises a pass through the actor and children, each of which may change the ref
        /// values, and then announces a Pass End event.
        /// </summary>
        public void Passed(ref IAvatar passDestination, ref Vector3 ballDestination, ref Vector3 receiverPosition, ref float time, ref float gaugePercent, ref EPassType passType)
        {
            Actor.Passed(ref passDestination, ref ballDestination, ref receiverPosition, ref time, ref gaugePercent, ref passType);
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).Passed(ref passDestination, ref ballDestination, ref receiverPosition, ref time, ref gaugePercent, ref passType);

            // The event never names an opponent or nobody. For example, a null target or a target
            // from another Team is replaced by this director, so observers see the passer as the
            // parameter avatar.
            if (passDestination == null || passDestination.Team != Team)
                passDestination = this;

            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.Pass;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.End;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.Event.m_AvatarParam = passDestination;
            m_AvatarActionObservable.Event.m_VectorParam1 = ballDestination;
            m_AvatarActionObservable.Event.m_VectorParam2 = receiverPosition;
            m_AvatarActionObservable.Event.m_FloatParam1 = time;
            m_AvatarActionObservable.Event.m_FloatParam2 = gaugePercent;
            m_AvatarActionObservable.Event.m_PassType = passType;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        /// <summary>
        /// The three pass queries split on the values stored by the last PreparePass. A non-null
        /// target that is not Center means passing, a non-null Center target means centering, and a
        /// null target means clearing. Each also needs a pass state to be current or the actor to
        /// report that action.
        /// </summary>
        public bool IsPassing()
        {
            var passDestination = (m_InternalStates[(int) EStatesId.PreparePass] as AvatarDirectorPreparePass).PassDestination;
            var center = (m_InternalStates[(int) EStatesId.PreparePass] as AvatarDirectorPreparePass).PassType == EPassType.Center;
            // The stored target and type stay until the next PreparePass overwrites them. A later
            // check therefore still sees the previous pass's values while the actor reports
            // IsPassing.
            return (passDestination != null) &&
                !center &&
                (IsCurrentState(EStatesId.PreparePass) ||
                IsCurrentState(EStatesId.Pass) ||
                IsCurrentState(EStatesId.FinishPass) ||
                Actor.IsPassing());
        }

        /// <summary>
        /// Same test as IsPassing, with the Center condition reversed.
        /// </summary>
        public bool IsCentering()
        {
            var passDestination = (m_InternalStates[(int) EStatesId.PreparePass] as AvatarDirectorPreparePass).PassDestination;
            var center = (m_InternalStates[(int)EStatesId.PreparePass] as AvatarDirectorPreparePass).PassType == EPassType.Center;
            return (passDestination != null) &&
                center &&
                (IsCurrentState(EStatesId.PreparePass) ||
                IsCurrentState(EStatesId.Pass) ||
                IsCurrentState(EStatesId.FinishPass) ||
                Actor.IsCentering());
        }

        /// <summary>
        /// A pass with no target counts as a clearance whatever its pass type.
        /// </summary>
        public bool IsClearing()
        {
            IAvatar passDestination = (m_InternalStates[(int) EStatesId.PreparePass] as AvatarDirectorPreparePass).PassDestination;
            return (passDestination == null) &&
                (IsCurrentState(EStatesId.PreparePass) ||
                IsCurrentState(EStatesId.Pass) ||
                IsCurrentState(EStatesId.FinishPass) ||
                Actor.IsClearing());
        }

        /// <summary>
        /// Called on entering the Pass state. It starts the pass on the actor and children, then
        /// sends a Pass Start event.
        /// </summary>
        public void EnterInPass()
        {
            Actor.Pass();
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).Pass();

            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.Pass;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.Start;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        /// <summary>
        /// Called when leaving Pass. The zeroed locals only seed the ref chain in Passed.
        /// </summary>
        public void ExitFromPass()
        {
            IAvatar passDestination = null;
            var passDirection = Vector3.zero;
            var receiverPosition = Vector3.zero;
            var time = 0.0f;
            var gaugePercent = 0.0f;
            var passType = EPassType.Normal;

            // Only while the ball is still held. The actor and children may then fill in the real
            // values. If the target stays null, Passed reports this director as the target.
            if (HasTheBall())
                Passed(ref passDestination, ref passDirection, ref receiverPosition, ref time, ref gaugePercent, ref passType);
        }

        /// <summary>
        /// No readiness condition is given, so replaying Pass or FinishPass depends only on
        /// CanChangeNextState and the already-current check.
        /// </summary>
        private void RestorePass()
        {
            SetCurrentState(EStatesId.Pass, null);
        }

        private void RestoreFinishPass()
        {
            SetCurrentState(EStatesId.FinishPass, null);
        }

        // *** Miss Control Pass ***

        public void MissControlPass()
        {
            // Marks the ControlBall state as missed before the avatar is forced back to idle.
            Actor.MissControlPass();
            (m_InternalStates[(int) EStatesId.ControlBall] as AvatarDirectorControlBall).ControlMissed = true;
            // Requests Idle through the normal path first. Reset right after also cancels
            // everything and assigns Idle directly, so the avatar ends idle either way.
            SetCurrentState(EStatesId.Idle, null);
            Reset();

            // The MissControlPass event sets no time field.
            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.MissControlPass;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        // *** Tackle ***

        public void Tackle(Vector3 direction)
        {
            // Vanished or stunned avatars ignore tackle requests, as they do for most action
            // commands here.
            if (IsVanished() || IsStunned())
                return;

            // When the actor has a Tackle special skill and the team allows skills, the request
            // goes to PrepareSpecialSkillTackle and no normal tackle is started or stored.
            if (HasSpecialSkill(EAction.Tackle) && Actor.Team.SpecialSkillEnabled)
            {
                PrepareSpecialSkillTackle(direction);
                return;
            }

            (m_InternalStates[(int) EStatesId.Tackle] as AvatarDirectorTackle).TackleDirection = direction;
            // The direction stored just above is what RestoreTackle replays.
            SetCurrentState(EStatesId.Tackle, Actor.IsReadyToTackle);
        }

        /// <summary>
        /// True while the Tackle state is current, or while the actor still reports tackling after
        /// the state has changed.
        /// </summary>
        public bool IsTackling()
        {
            return IsCurrentState(EStatesId.Tackle) || Actor.IsTackling();
        }

        /// <summary>
        /// Tell if the current tackle will be dangerous.
        /// </summary>
        public bool IsTackleDangerous()
        {
            return Actor.IsTackleDangerous();
        }

        /// <summary>
        /// return the offest position of the Avatar Position during the Tackle Action
        /// </summary>
        public Vector3 GetTacklePositionOffest()
        {
            return Actor.GetTacklePositionOffest();
        }

        /// <summary>
        /// Called on entering the Tackle state. It forwards the direction to the actor and
        /// children, then sends a Tackle Start event.
        /// </summary>
        public void EnterInTackle(Vector3 direction)
        {
            m_Actor.Tackle(direction);
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).Tackle(direction);

            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.Tackle;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.Start;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        /// <summary>
        /// Sends the matching Tackle End event. Nothing is forwarded to the actor.
        /// </summary>
        public void ExitFromTackle()
        {
            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.Tackle;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.End;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        private void RestoreTackle()
        {
            var tackleDirection = (m_InternalStates[(int) EStatesId.Tackle] as AvatarDirectorTackle).TackleDirection;
            Tackle(tackleDirection);
        }

        // *** Dribble ***

        public void Dribble(Vector3 direction)
        {
            // Dribble follows the same pattern as Tackle: a guard, a special-skill detour, the
            // stored direction, then a conditional transition.
            if (IsVanished() || IsStunned())
                return;

            // Sends the request to the special-skill dribble when it is available. That path can
            // also just steer a running dribble, as shown in PrepareSpecialSkillDribble.
            if (HasSpecialSkill(EAction.Dribble) && Actor.Team.SpecialSkillEnabled)
            {
                PrepareSpecialSkillDribble(direction);
                return;
            }

            (m_InternalStates[(int) EStatesId.Dribble] as AvatarDirectorDribble).Direction = direction;
            // The stored direction is what RestoreDribble replays.
            SetCurrentState(EStatesId.Dribble, Actor.IsReadyToDribble);
        }

        public bool IsDribbling()
        {
            return IsCurrentState(EStatesId.Dribble) || Actor.IsDribbling();
        }

        /// <summary>
        /// tell if the current dribble is protected
        /// </summary>
        public bool IsDribbleInvincible()
        {
            return Actor.IsDribbleInvincible();
        }

        /// <summary>
        /// return who is dribbling
        /// </summary>
        public ETeam GetDribble()
        {
            return Actor.GetDribble();
        }

        public void EnterInDribble(Vector3 direction)
        {
            m_Actor.Dribble(direction);
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).Dribble(direction);

            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.Dribble;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.Start;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        /// <summary>
        /// Per-frame dribble update. It forwards the direction every frame, then asks the actor
        /// whether this frame produced a dribble event.
        /// </summary>
        public void UpdateDribble(Vector3 direction)
        {
            m_Actor.Dribble(direction);
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).Dribble(direction);

            // Event Dribble Avatar
            if (Actor.IsDribbleEvent(m_AvatarActionObservable))
            {
                // Sends a Dribble event with time Event, only on frames where the actor reported
                // one.
                m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.Dribble;
                m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.Event;
                m_AvatarActionObservable.Event.m_AvatarCaller = this;
                m_AvatarActionObservable.NotifyObserversOnEvent();
            }
        }

        public void ExitFromDribble()
        {
            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.Dribble;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.End;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        private void RestoreDribble()
        {
            var direction = (m_InternalStates[(int) EStatesId.Dribble] as AvatarDirectorDribble).Direction;
            Dribble(direction);
        }

        // *** Fall On Contact ***

        public void FallOnContact(Vector3 direction)
        {
            // Stores the fall direction for replay and requests FallOnContact with no readiness
            // condition.
            if (IsVanished() || IsStunned())
                return;

            (m_InternalStates[(int) EStatesId.FallOnContact] as AvatarDirectorFallOnContact).Direction = direction;
            SetCurrentState(EStatesId.FallOnContact, null);
        }

        public void FallOnContact()
        {
            if (IsVanished() || IsStunned())
                return;

            (m_InternalStates[(int) EStatesId.FallOnContact] as AvatarDirectorFallOnContact).Direction = Forward;
            // The parameterless overload falls along the avatar's Forward vector.
            SetCurrentState(EStatesId.FallOnContact, null);
        }

        /// <summary>
        /// The Idle guard reads this, so a falling avatar can go idle even while it counts as
        /// vanished or stunned.
        /// </summary>
        public bool IsFalling()
        {
            return IsCurrentState(EStatesId.FallOnContact) || Actor.IsFalling();
        }

        public bool IsProjectable()
        {
            return Actor.IsProjectable();
        }

        /// <summary>
        /// Called on entering FallOnContact. The actor starts falling before CancelAllActions runs,
        /// and the children get the fall order only afterwards.
        /// </summary>
        public void EnterInFallOnContact(Vector3 direction)
        {
            Actor.FallOnContact(direction);
            CancelAllActions();
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).FallOnContact(direction);
        }

        /// <summary>
        /// Announces the end of the fall with this director as the parameter avatar.
        /// </summary>
        public void ExitFromFallOnContact()
        {
            m_AvatarActionObservable.Event.m_AvatarParam = this;
            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.FallOnContact;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.End;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        /// <summary>
        /// Replays the fall with the stored direction. Vanish and Stun can still block it.
        /// </summary>
        private void RestoreFallOnContact()
        {
            var direction = (m_InternalStates[(int) EStatesId.FallOnContact] as AvatarDirectorFallOnContact).Direction;
            FallOnContact(direction);
        }

        // *** Control Ball ***

        public bool IsControllingBall()
        {
            // Compares the current state with the ControlBall instance directly, which is
            // equivalent to IsCurrentState(EStatesId.ControlBall).
            return m_InternalFSM.CurrentState == m_InternalStates[(int) EStatesId.ControlBall];
        }

        public bool IsBallControlled()
        {
            return Actor.IsBallControlled();
        }

        public void ControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, EAction nextAction)
        {
            // The ball data is stored on the ControlBall state for the state's own use and for
            // RestoreControlBall.
            if (IsVanished() || IsStunned())
                return;

            (m_InternalStates[(int) EStatesId.ControlBall] as AvatarDirectorControlBall).BallPosition = ballPosition;
            (m_InternalStates[(int) EStatesId.ControlBall] as AvatarDirectorControlBall).BallFinalPosition = ballFinalPosition;
            (m_InternalStates[(int) EStatesId.ControlBall] as AvatarDirectorControlBall).ArrivalTime = arrivalTime;
            (m_InternalStates[(int) EStatesId.ControlBall] as AvatarDirectorControlBall).FromPass = fromPass;
            // The nextAction argument is replaced. It becomes Pass when the queued next state is
            // PreparePass and None otherwise, with -1 (None) standing in when nothing is queued.
            if (((EStatesId) (m_InternalFSM.NextState != null ? m_InternalFSM.NextState.StateIdentifier : -1)) == EStatesId.PreparePass)
                nextAction = EAction.Pass;
            else
                nextAction = EAction.None;
            (m_InternalStates[(int) EStatesId.ControlBall] as AvatarDirectorControlBall).NextAction = nextAction;
            // No readiness condition is given. If ControlBall is already current, only the stored
            // values change.
            SetCurrentState(EStatesId.ControlBall, null);
        }

        /// <summary>
        /// Enter and Update both forward the same five values to Actor.ControlBall. Children do not
        /// receive ball-control orders.
        /// </summary>
        public void EnterInControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, EAction nextAction)
        {
            Actor.ControlBall(ballPosition, ballFinalPosition, arrivalTime, fromPass, nextAction);
        }

        public void UpdateControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, EAction nextAction)
        {
            Actor.ControlBall(ballPosition, ballFinalPosition, arrivalTime, fromPass, nextAction);
        }

        /// <summary>
        /// Announces the end of ball control.
        /// </summary>
        public void ExitFromControlBall()
        {
            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.ControlBall;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.End;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.NotifyObserversOnEvent();		
        }

        /// <summary>
        /// Replays ControlBall from the stored values. The stored NextAction is recomputed from the
        /// queued next state inside ControlBall.
        /// </summary>
        private void RestoreControlBall()
        {
            var ballPosition = (m_InternalStates[(int) EStatesId.ControlBall] as AvatarDirectorControlBall).BallPosition;
            var ballFinalPosition = (m_InternalStates[(int) EStatesId.ControlBall] as AvatarDirectorControlBall).BallFinalPosition;
            var arrivalTime = (m_InternalStates[(int) EStatesId.ControlBall] as AvatarDirectorControlBall).ArrivalTime;
            var nextAction = (m_InternalStates[(int) EStatesId.ControlBall] as AvatarDirectorControlBall).NextAction;
            var fromPass = (m_InternalStates[(int) EStatesId.ControlBall] as AvatarDirectorControlBall).FromPass;
            ControlBall(ballPosition, ballFinalPosition, arrivalTime, fromPass, nextAction);
        }

        // *** Others ***

        public void MarkTheFoul()
        {
            // Marking a foul is also restricted to an avatar that is only moving or idling.
            if (IsVanished() || IsStunned())
                return;

            // Any other current state, such as a pass, a tackle or a special skill, makes the
            // request a no-op.
            if (!IsCurrentState(EStatesId.Move) && !IsCurrentState(EStatesId.Idle))
                return;
            Actor.MarkTheFoul();
        }

        public bool IsMarkingTheFoul()
        {
            return Actor.IsMarkingTheFoul();
        }

        public bool IsGoalKeeper()
        {
            return Actor.IsGoalKeeper();
        }

        public bool IsDiving()
        {
            return Actor.IsDiving();
        }

        public bool IsBlocking()
        {
            return Actor.IsBlocking();
        }

        public bool HasBallInHands()
        {
            return Actor.HasBallInHands();
        }

        public bool HasSpecialSkill(EAction skill)
        {
            return Actor.HasSpecialSkill(skill);
        }

        public ETeam SpecialSkillAvailable()
        {
            return Actor.SpecialSkillAvailable();
        }

        public void RegisterSpecialSkill(ETeam specialSkill)
        {
            Actor.RegisterSpecialSkill(specialSkill);
        }

        public void ResetSpecialSkill()
        {
            Actor.ResetSpecialSkill();
        }

        public void ResetSpecialSkillComponent()
        {
            Actor.ResetSpecialSkillComponent();
        }

        // *** House Skills ***

        public void PrepareSpecialSkillShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
        {
            // The shot special skill needs both the team switch and the actor's Shoot skill.
            // Unlike the other special-skill entries, it has no vanish or stun guard.
            if (!Team.SpecialSkillEnabled || !Actor.HasSpecialSkill(EAction.Shoot)) return;

            (m_InternalStates[(int) EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).AngleBetweenDirAndGoalCenter = angleBetweenDirAndGoalCenter;
            (m_InternalStates[(int) EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).GaugePercent = gaugePercent;
            (m_InternalStates[(int) EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).SpecialSkill = EAction.Shoot;
            // The transition is refused while a special skill, a shot or a pass is already
            // current, but the stored angle, gauge and skill above are still updated.
            if (!IsCurrentState(EStatesId.SpecialSkill) && !IsCurrentState(EStatesId.FinishSpecialSkill) &&
                !IsCurrentState(EStatesId.PrepareShoot) && !IsCurrentState(EStatesId.Shoot) && !IsCurrentState(EStatesId.FinishShoot) &&
                !IsCurrentState(EStatesId.PreparePass) && !IsCurrentState(EStatesId.Pass) && !IsCurrentState(EStatesId.FinishPass))
                SetCurrentState(EStatesId.PrepareSpecialSkill, Actor.IsReadyToPrepareSpecialSkill, EAction.Shoot);
        }

        public void PrepareSpecialSkillPass(IAvatar passDestination, float gaugePercent, bool center)
        {
            // Same structure as the shot entry, with the vanish and stun guard added. It is also
            // the target of PreparePass's special-skill detour.
            if (IsVanished() || IsStunned())
                return;
            if (!Team.SpecialSkillEnabled || !Actor.HasSpecialSkill(EAction.Pass)) return;

            (m_InternalStates[(int) EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).PassDestination = passDestination;
            (m_InternalStates[(int) EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).GaugePercent = gaugePercent;
            (m_InternalStates[(int) EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).SpecialSkill = EAction.Pass;
            if (!IsCurrentState(EStatesId.SpecialSkill) && !IsCurrentState(EStatesId.FinishSpecialSkill) &&
                !IsCurrentState(EStatesId.PrepareShoot) && !IsCurrentState(EStatesId.Shoot) && !IsCurrentState(EStatesId.FinishShoot) &&
                !IsCurrentState(EStatesId.PreparePass) && !IsCurrentState(EStatesId.Pass) && !IsCurrentState(EStatesId.FinishPass))
                SetCurrentState(EStatesId.PrepareSpecialSkill, Actor.IsReadyToPrepareSpecialSkill, EAction.Pass);
        }

        public void PrepareSpecialSkillTackle(Vector3 direction)
        {
            if (IsVanished() || IsStunned())
                return;
            if (!Team.SpecialSkillEnabled || !Actor.HasSpecialSkill(EAction.Tackle)) return;
        }

        /// <summary>
        /// Dribble has the extra case of steering a running dribble instead of preparing a new one.
        /// </summary>
        public void PrepareSpecialSkillDribble(Vector3 direction)
        {
            if (IsVanished() || IsStunned())
                return;
            if (!Team.SpecialSkillEnabled || !Actor.HasSpecialSkill(EAction.Dribble)) return;

            (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).SpecialSkill = EAction.Dribble;
            (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).Direction = direction;
            // Three outcomes exist. When no special skill is active and the avatar is not
            // dribbling, the prepare state is requested. When the SpecialSkill state is current or
            // the avatar is dribbling, only the direction is updated. When FinishSpecialSkill is
            // current and the avatar is not dribbling, nothing happens.
            if (!IsCurrentState(EStatesId.SpecialSkill) && !IsCurrentState(EStatesId.FinishSpecialSkill) && !IsDribbling())
                SetCurrentState(EStatesId.PrepareSpecialSkill, Actor.IsReadyToPrepareSpecialSkill, EAction.Dribble);
            else if (IsCurrentState(EStatesId.SpecialSkill) || IsDribbling())
                SpecialSkill(direction);
        }

        public void PrepareSpecialSkillAction()
        {
            if (IsVanished() || IsStunned())
                return;
            // The generic Action skill takes no parameters. Only the skill kind is stored before
            // the transition.
            if (!Team.SpecialSkillEnabled || !Actor.HasSpecialSkill(EAction.Action)) return;

            (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).SpecialSkill = EAction.Action;
            // An Action skill is only blocked by a running or finishing special skill, not by
            // passes or shots.
            if (!IsCurrentState(EStatesId.SpecialSkill) && !IsCurrentState(EStatesId.FinishSpecialSkill))
                SetCurrentState(EStatesId.PrepareSpecialSkill, Actor.IsReadyToPrepareSpecialSkill, EAction.Action);
        }

        /// <summary>
        /// The four UpdatePrepareSpecialSkill… methods are per-frame fan-outs from the prepare
        /// state to the actor and children.
        /// </summary>
        public void UpdatePrepareSpecialSkillAction()
        {
            Actor.PrepareSpecialSkillAction();
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).PrepareSpecialSkillAction();
        }

        public void UpdatePrepareSpecialSkillPass(IAvatar passDestination, float gaugePercent)
        {
            // The prepared special pass is always forwarded with center set to false.
            Actor.PrepareSpecialSkillPass(passDestination, gaugePercent, false);
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).PrepareSpecialSkillPass(passDestination, gaugePercent, false);
        }

        public void UpdatePrepareSpecialSkillShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
        {
            Actor.PrepareSpecialSkillShoot(angleBetweenDirAndGoalCenter, gaugePercent);
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).PrepareSpecialSkillShoot(angleBetweenDirAndGoalCenter, gaugePercent);
        }

        public void UpdatePrepareSpecialSkillDribble(Vector3 direction)
        {
            Actor.PrepareSpecialSkillDribble(direction);
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).PrepareSpecialSkillDribble(direction);
        }

        /// <summary>
        /// Replays the last prepared special skill from its stored data. Values not covered by a
        /// case, such as None or the Count marker set in RestoreFinishSpecialSkill, do nothing.
        /// </summary>
        public void RestorePrepareSpecialSkill()
        {
            var specialSkill = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).SpecialSkill;
            switch (specialSkill)
            {
                case EAction.Pass:
                    var passDestination = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).PassDestination;
                    var gaugePercent = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).GaugePercent;
                    // The center flag is not stored, so the replay always prepares a non-center
                    // special pass.
                    PrepareSpecialSkillPass(passDestination, gaugePercent, false);
                    break;
                case EAction.Dribble:
                    var direction = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).Direction;
                    PrepareSpecialSkillDribble(direction);
                    break;
                case EAction.Shoot:
                    var angleBetweenDirAndGoalCenter = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).AngleBetweenDirAndGoalCenter;
                    var gaugePercentShoot = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).GaugePercent;
                    PrepareSpecialSkillShoot(angleBetweenDirAndGoalCenter, gaugePercentShoot);
                    break;
                // A stored Tackle skill replays as nothing.
                case EAction.Tackle:
                    break;
                case EAction.Action:
                    PrepareSpecialSkillAction();
                    break;
            }
        }

        /// <summary>
        /// True from preparation through to finishing. The actor's own state is not consulted.
        /// </summary>
        public bool SpecialSkillActive()
        {
            return IsCurrentState(EStatesId.PrepareSpecialSkill) || IsCurrentState(EStatesId.SpecialSkill) || IsCurrentState(EStatesId.FinishSpecialSkill);
        }

        /// <summary>
        /// Only records the direction on the SpecialSkill state. The state is not changed here.
        /// </summary>
        public void SpecialSkill(Vector3 direction)
        {
            (m_InternalStates[(int)EStatesId.SpecialSkill] as AvatarDirectorSpecialSkill).Direction = direction;
        }

        /// <summary>
        /// The five …Done methods share one ending: a SpecialSkill End event tagged with the skill
        /// in m_SSParam, then a Stats_SpecialSkill event carrying the team side, the action and the
        /// team.
        /// </summary>
        public void SpecialSkillActionDone()
        {
            Actor.SpecialSkillActionDone();
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).SpecialSkillActionDone();

            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.SpecialSkill;
            m_AvatarActionObservable.Event.m_SSParam = EAction.Action;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.End;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.NotifyObserversOnEvent();
            // The statistics event goes through the global notifier rather than the avatar
            // observable, so listeners do not need a reference to this avatar.
            m_NotifierManager.SendEvent(EEvent.Stats_SpecialSkill, Team.IsLeftSide, EAction.Action, Team.TeamEnum);
        }

        /// <summary>
        /// The actor and children resolve the shot through the ref parameters. The event then
        /// carries the final direction, time and gauge.
        /// </summary>
        public void SpecialSkillShootDone(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType)
        {
            Actor.SpecialSkillShootDone(ref shootDirection, ref gaugePercent, ref time, ref shootType);
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).SpecialSkillShootDone(ref shootDirection, ref gaugePercent, ref time, ref shootType);

            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.SpecialSkill;
            m_AvatarActionObservable.Event.m_SSParam = EAction.Shoot;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.End;
            m_AvatarActionObservable.Event.m_VectorParam1 = shootDirection;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.Event.m_AvatarParam = this;
            m_AvatarActionObservable.Event.m_FloatParam1 = time;
            m_AvatarActionObservable.Event.m_FloatParam2 = gaugePercent;
            m_AvatarActionObservable.NotifyObserversOnEvent();

            m_NotifierManager.SendEvent(EEvent.Stats_SpecialSkill, Team.IsLeftSide, EAction.Shoot, Team.TeamEnum);
        }
        
        /// <summary>
        /// Same ref chain as the shot. The event reports the final target, direction and time,
        /// while minSpeed, center and gauge are not put into the event.
        /// </summary>
        public void SpecialSkillPassDone(ref IAvatar passDestination, ref Vector3 passDirection, ref float time, ref float gaugePercent, ref float minSpeed, ref bool center)
        {
            Actor.SpecialSkillPassDone(ref passDestination, ref passDirection, ref time, ref gaugePercent, ref minSpeed, ref center);
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).SpecialSkillPassDone(ref passDestination, ref passDirection, ref time, ref gaugePercent, ref minSpeed, ref center);

            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.SpecialSkill;
            m_AvatarActionObservable.Event.m_SSParam = EAction.Pass;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.End;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.Event.m_AvatarParam = passDestination;
            m_AvatarActionObservable.Event.m_VectorParam1 = passDirection;
            m_AvatarActionObservable.Event.m_FloatParam1 = time;
            m_AvatarActionObservable.NotifyObserversOnEvent();

            m_NotifierManager.SendEvent(EEvent.Stats_SpecialSkill, Team.IsLeftSide, EAction.Pass, Team.TeamEnum);
        }

        /// <summary>
        /// The dribble skill has no actor call and only announces its end and statistics.
        /// </summary>
        public void SpecialSkillDribbleDone()
        {
            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.SpecialSkill;
            m_AvatarActionObservable.Event.m_SSParam = EAction.Dribble;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.End;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.Event.m_AvatarParam = this;
            m_AvatarActionObservable.NotifyObserversOnEvent();

            m_NotifierManager.SendEvent(EEvent.Stats_SpecialSkill, Team.IsLeftSide, EAction.Dribble, Team.TeamEnum);
        }

        /// <summary>
        /// The tackle skill only sends the statistics event, with no avatar-action event.
        /// </summary>
        public void SpecialSkillTackleDone()
        {
            m_NotifierManager.SendEvent(EEvent.Stats_SpecialSkill, Team.IsLeftSide, EAction.Tackle, Team.TeamEnum);
        }

        /// <summary>
        /// Called on entering SpecialSkill. The actor and children start with a zero direction, and
        /// later directions arrive through UpdateSpecialSkill.
        /// </summary>
        public void EnterInSpecialSkill()
        {
            Actor.SpecialSkill(Vector3.zero);
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).SpecialSkill(Vector3.zero);

            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.SpecialSkill;
            // The event is tagged with the skill stored when the special skill was prepared.
            m_AvatarActionObservable.Event.m_SSParam = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).SpecialSkill;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.Start;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.Event.m_AvatarParam = this;
            m_AvatarActionObservable.NotifyObserversOnEvent();

        }

        /// <summary>
        /// Dispatches the matching …Done call for the stored skill. The zeroed locals only seed the
        /// ref chains.
        /// </summary>
        public void ExitFromSpecialSkill()
        {
            var specialSkill = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).SpecialSkill;
            switch (specialSkill)
            {
                case EAction.Pass:
                    IAvatar passDestination = null;
                    var passDirection = Vector3.zero;
                    var gaugePercent = 0.0f;
                    var minSpeed = 0.0f;
                    var center = false;
                    var time = 0.0f;

                    SpecialSkillPassDone(ref passDestination, ref passDirection, ref time, ref gaugePercent, ref minSpeed, ref center);
                    break;
                case EAction.Dribble:
                    SpecialSkillDribbleDone();
                    break;
                case EAction.Shoot:
                    var shootDirection = Vector3.zero;
                    var gaugePercentShoot = 0.0f;
                    var timeShoot = 0.0f;
                    var shootType = EShootType.Normal;
                    SpecialSkillShootDone(ref shootDirection, ref gaugePercentShoot, ref timeShoot, ref shootType);
                    break;
                case EAction.Tackle:
                    SpecialSkillTackleDone();
                    break;
                case EAction.Action:
                    SpecialSkillActionDone();
                    break;
            }
        }

        /// <summary>
        /// Per-frame special-skill update. It forwards the direction stored via
        /// SpecialSkill(direction) to the actor and children.
        /// </summary>
        public void UpdateSpecialSkill(Vector3 direction)
        {
            Actor.SpecialSkill(direction);
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).SpecialSkill(direction);

            var specialSkill = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).SpecialSkill;

            // Only a dribble skill produces mid-action events, and only on frames where the actor
            // reports one.
            if (specialSkill == EAction.Dribble && Actor.IsDribbleEvent(m_AvatarActionObservable))
            {
                m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.SpecialSkill;
                m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.Event;
                m_AvatarActionObservable.Event.m_AvatarCaller = this;
                m_AvatarActionObservable.NotifyObserversOnEvent();
            }
        }

        public void RestoreSpecialSkill()
        {
            var direction = (m_InternalStates[(int)EStatesId.SpecialSkill] as AvatarDirectorSpecialSkill).Direction;
            // Writes the stored direction back unchanged, then re-requests the state without a
            // readiness condition.
            SpecialSkill(direction);
            SetCurrentState(EStatesId.SpecialSkill, null);
        }

        /// <summary>
        /// After the finish state is requested, the stored skill is set to Count. Any later replay
        /// or exit dispatch on the prepare state then matches no case.
        /// </summary>
        public void RestoreFinishSpecialSkill()
        {
            SetCurrentState(EStatesId.FinishSpecialSkill, null);
            (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).SpecialSkill = EAction.Count;
        }

        // *** PlayAnimation ***

        /// <summary>
        /// Play the Animation associated to the EAnimatorState
        /// </summary>
        public void PlayAnimation(EAnimatorState animState)
        {
            // Stores the animator state and requests PlayAnimation with no readiness condition.
            // Vanished or stunned avatars ignore it.
            if (IsVanished() || IsStunned())
                return;
            (m_InternalStates[(int) EStatesId.PlayAnimation] as AvatarDirectorPlayAnimation).AnimationState = animState;
            SetCurrentState(EStatesId.PlayAnimation, null);
        }

        /// <summary>
        /// Being in the PlayAnimation state counts as playing any clip. The name and layer only
        /// matter when the actor is asked instead.
        /// </summary>
        public bool IsPlayingAnimation(string animationClipName, int indexLayer)
        {
            return IsCurrentState(EStatesId.PlayAnimation) || Actor.IsPlayingAnimation(animationClipName, indexLayer);
        }

        /// <summary>
        /// Called on entering PlayAnimation. The animation is played on the actor and on each
        /// child.
        /// </summary>
        public void EnterInPlayAnimation(EAnimatorState animState)
        {
            m_Actor.PlayAnimation(animState);
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).PlayAnimation(animState);
        }

        // *** Vanish ***

        public void Vanish()
        {
            // Vanish, Stun and Curtsy have no guard and no readiness condition. They are requested
            // whatever the avatar is doing, subject only to CanChangeNextState.
            SetCurrentState(EStatesId.Vanish, null);
        }

        /// <summary>
        /// The actor's own flag also counts, so the avatar stays vanished while the actor reports
        /// it even after the state has changed.
        /// </summary>
        public bool IsVanished()
        {
            return IsCurrentState(EStatesId.Vanish) || Actor.IsVanished();
        }

        public void EnterInVanish()
        {
            // Everything is cancelled before the actor vanishes. Children are not told separately
            // beyond the cancel.
            CancelAllActions();
            Actor.Vanish();

            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.Vanish;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        private void RestoreVanish()
        {
            Vanish();
        }

        // *** Stung ***

        public void Stun()
        {
            // Same unconditional request as Vanish.
            SetCurrentState(EStatesId.Stun, null);
        }

        public bool IsStunned()
        {
            return IsCurrentState(EStatesId.Stun) || Actor.IsStunned();
        }

        /// <summary>
        /// Like EnterInVanish: everything is cancelled, then the actor is stunned and a Stun event
        /// is sent.
        /// </summary>
        public void EnterInStun()
        {
            CancelAllActions();
            Actor.Stun();

            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.Stun;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        private void RestoreStun()
        {
            Stun();
        }

        // *** GoalCurtsy ***

        public void Curtsy()
        {
            // Same unconditional request as Vanish and Stun.
            SetCurrentState(EStatesId.Curtsy, null);
        }

        public bool IsCurtsying()
        {
            return IsCurrentState(EStatesId.Curtsy) || Actor.IsCurtsying();
        }

        /// <summary>
        /// Everything is cancelled, then the actor plays the curtsy and an event is sent.
        /// </summary>
        public void EnterInCurtsy()
        {
            CancelAllActions();
            Actor.Curtsy();

            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.Stun;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        private void RestoreCurtsy()
        {
            Curtsy();
        }

        // *** Components Management ***

        public void SetDefaultBehaviour<ComponentClass>(AAvatarComponentBase<ComponentClass>.Builder componentBuilder)
            where ComponentClass : AAvatarComponentBase<ComponentClass>
        {
            // Behaviour components and decorators live on the actor. These three methods only
            // forward to it.
            Actor.SetDefaultBehaviour(componentBuilder);
        }

        public void DecorateBehaviour<DecoratorClass, BuilderSubclass>(AAvatarDecoratorBase<DecoratorClass>.Builder<BuilderSubclass> decoratorBuilder)
            where DecoratorClass : AAvatarDecoratorBase<DecoratorClass>
            where BuilderSubclass : AAvatarDecoratorBase<DecoratorClass>.Builder<BuilderSubclass>
        {
            Actor.DecorateBehaviour(decoratorBuilder);
        }

        public void DecorateBehaviour(System.Type decoratorBuilderType)
        {
            Actor.DecorateBehaviour(decoratorBuilderType);
        }

        #region Observers

        /// <summary>
        /// Registers an observer for the add and remove notifications from ActorAddedToDirector and
        /// ActorRemovedFromDirector.
        /// </summary>
        public void AddChangeOwnerObserver(IObjectObserver<ActorChangeOwnerEvent> observer)
        {
            m_ChangeOwnerObservable.AddObserver(observer);
        }

        /// <summary>
        /// Registers an observer for every avatar-action event sent by this director.
        /// </summary>
        public void AddAvatarActionObserver(IObjectObserver<AvatarActionEvent> observer)
        {
            m_AvatarActionObservable.AddObserver(observer);
        }
        #endregion

        public void ActivateSkill(ETeam skill, bool activate)
        {
            Actor.ActivateSkill(skill, activate);
        }

        /// <summary>
        /// Only the listed prepare, action and special-skill states count. FinishPass, FinishShoot,
        /// Tackle, Dribble and movement states do not.
        /// </summary>
        public bool IsPerformingAction()
        {
            bool value = false;
            value |= IsCurrentState(EStatesId.PreparePass);
            value |= IsCurrentState(EStatesId.PrepareShoot);
            value |= IsCurrentState(EStatesId.Pass);
            value |= IsCurrentState(EStatesId.Shoot);
            value |= IsCurrentState(EStatesId.PrepareSpecialSkill);
            value |= IsCurrentState(EStatesId.SpecialSkill);
            value |= IsCurrentState(EStatesId.FinishSpecialSkill);

            return value;
        }

        /// <summary>
        /// Debug capacities are toggled on the actor and each child.
        /// </summary>
        public void DebugAvatar(EAvatarCapacity debug, bool active)
        {
            Actor.DebugAvatar(debug, active);
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).DebugAvatar(debug, active);
        }

        /// <summary>
        /// Selection is shown on the actor and mirrored to each child.
        /// </summary>
        public void SelectPlayer(bool select)
        {
            Actor.SelectPlayer(select);
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).SelectPlayer(select);
        }

        /// <summary>
        /// Used to set the color of the avatar controller
        /// </summary>
        public void SetControllerColor(Color controllerColor)
        {
            Actor.SetControllerColor(controllerColor);
            foreach (var actorDirector in m_Actors.Values)
                (actorDirector as IAvatarPrivate).SetControllerColor(controllerColor);
        }
        #endregion

        /// <summary>
        /// Makes this director a CatchBallEvent observer of the ball. The register callback below
        /// then hooks ProceedOwnerChange to that ball's events.
        /// </summary>
        public void RegisterAsBallCatcher(IBall ball)
        {
            ball.AddCatchBallObserver(this);
        }

        /// <summary>
        /// The properties below only read from or write to the wrapped actor. The director keeps no
        /// copy of any of these values.
        /// </summary>
        public Renderer BodyRenderer
        {
            get { return Actor.BodyRenderer; }
        }

        public AvatarVehicle Vehicle
        {
            get { return Actor.Vehicle; }
        }

        public Mecanimator Animator
        {
            get { return Actor.Animator; }
        }

        public Transform RightFoot
        {
            get { return Actor.RightFoot; }
        }

        public AiAvatar AiBrain
        {
            get { return Actor.AiBrain; }
            set { Actor.AiBrain = value; }
        }

        public EPost Post
        {
            get { return Actor.Post; }
            set { Actor.Post = value; }
        }

        public ITeam Team
        {
            get { return Actor.Team; }
            set { Actor.Team = value; }
        }

        public EAvatar AvatarEnum
        {
            get { return Actor.AvatarEnum; }
            set { Actor.AvatarEnum = value; }
        }

        public bool IsLeftSide
        {
            get { return Actor.IsLeftSide; }
            set { Actor.IsLeftSide = value; }
        }

        public float CurrentSpeed
        {
            get { return Actor.CurrentSpeed; }
        }

        public Vector3 CatchPosition
        {
            get { return Actor.CatchPosition; }
        }

        public bool CanMarkTheFoul
        {
            get { return Actor.CanMarkTheFoul; }
            set { Actor.CanMarkTheFoul = value; }
        }

        public bool Visible
        {
            get { return Actor.Visible; }
        }

        public float MoveEasinessCoef
        {
            get { return Actor.MoveEasinessCoef; }
            set { Actor.MoveEasinessCoef = value; }
        }

        public float MoveMalus
        {
            get { return Actor.MoveMalus; }
            set { Actor.MoveMalus = value; }
        }

        public float Acceleration
        {
            get { return Actor.Acceleration; }
        }

        public AvatarStats Stats
        {
            get { return Actor.Stats; }
        }

        /// <summary>
        /// Forwards to the actor only, with no child fan-out.
        /// </summary>
        public void GiveBallSound()
        {
            Actor.GiveBallSound();
        }

        #region FSM

        /// <summary>
        /// Does nothing when the target is already current, so repeating a command does not
        /// re-enter its state. Otherwise CanChangeNextState is handed to ChangeState together with
        /// the readiness condition.
        /// </summary>
        private void SetCurrentState(EStatesId stateId, ActorControllerFSM.ChangeStateConditionDelegate conditionFunc)
        {
            if (!IsCurrentState(stateId))
                m_InternalFSM.ChangeState(m_InternalStates[(int) stateId], conditionFunc, CanChangeNextState);
        }

        /// <summary>
        /// Same as the identifier overload, but compares against an explicit state object.
        /// </summary>
        private void SetCurrentState(ActorControllerState state, ActorControllerFSM.ChangeStateConditionDelegate conditionFunc)
        {
            if (m_InternalFSM.CurrentState != state)
                m_InternalFSM.ChangeState(state, conditionFunc, CanChangeNextState);
        }

        /// <summary>
        /// Used for special skills, where the readiness delegate takes a parameter such as the
        /// EAction being prepared.
        /// </summary>
        private void SetCurrentState(EStatesId stateId, ActorControllerFSM.ChangeStateConditionDelegateWithParam conditionFunc, object conditionParam)
        {
            if (!IsCurrentState(stateId))
                m_InternalFSM.ChangeState(m_InternalStates[(int) stateId], conditionFunc, conditionParam, CanChangeNextState);
        }

        private void SetCurrentState(ActorControllerState state, ActorControllerFSM.ChangeStateConditionDelegateWithParam conditionFunc, object conditionParam)
        {
            if (m_InternalFSM.CurrentState != state)
                m_InternalFSM.ChangeState(state, conditionFunc, conditionParam, CanChangeNextState);
        }

        private void SetNextState(EStatesId stateId)
        {
            m_InternalFSM.NextState = m_InternalStates[(int) stateId];
        }

        private void SetNextState(ActorControllerState state)
        {
            m_InternalFSM.NextState = state;
        }

        /// <summary>
        /// Every state query is a reference comparison against the instance in m_InternalStates.
        /// </summary>
        public bool IsCurrentState(EStatesId stateId)
        {
            return m_InternalFSM.CurrentState == m_InternalStates[(int) stateId];
        }

        public bool IsNextState(EStatesId stateId)
        {
            return m_InternalFSM.NextState == m_InternalStates[(int) stateId];
        }

        public bool IsCurrentState(ActorControllerState state)
        {
            return m_InternalFSM.CurrentState == state;
        }

        public bool IsNextState(ActorControllerState state)
        {
            return m_InternalFSM.NextState == state;
        }

        /// <summary>
        /// Decides which states may become the queued next state, depending on what is current. For
        /// example, during Tackle a Shoot is refused, during Dribble another Dribble is refused,
        /// and during any pass or shot state Dribble, PreparePass and PrepareShoot are refused.
        /// </summary>
        private bool CanChangeNextState(ActorControllerState state)
        {
            var result = true;
            // With no candidate or no current state, the per-state rules are skipped. A null
            // candidate then passes the Move and Idle checks below and is allowed.
            if (state != null && m_InternalFSM.CurrentState != null)
            {
                switch ((EStatesId) (m_InternalFSM.CurrentState as ActorControllerState).StateIdentifier)
                {
                    case EStatesId.Tackle:
                        result &= CanChangeNextStateAfterTackle((EStatesId) state.StateIdentifier);
                        break;
                    case EStatesId.Dribble:
                        result &= CanChangeNextStateAfterDribble((EStatesId) state.StateIdentifier);
                        break;
                    // All six pass and shot states share one rule: no dribble and no new pass or
                    // shot preparation may queue behind them.
                    case EStatesId.PrepareShoot:
                    case EStatesId.Shoot:
                    case EStatesId.FinishShoot:
                    case EStatesId.PreparePass:
                    case EStatesId.Pass:
                    case EStatesId.FinishPass:
                        result &= state.StateIdentifier != (int) EStatesId.Dribble;
                        result &= state.StateIdentifier != (int) EStatesId.PreparePass;
                        result &= state.StateIdentifier != (int) EStatesId.PrepareShoot;
                        break;
                }
            }

            // Move and Idle can never be queued, in any state, because each new Move or Idle
            // request is issued again directly rather than replayed.
            result &= state != m_InternalStates[(int) EStatesId.Move];
            result &= state != m_InternalStates[(int) EStatesId.Idle];
            return result;
        }

        /// <summary>
        /// After a tackle, only PrepareShoot and Shoot are refused. Every other state may follow.
        /// </summary>
        private bool CanChangeNextStateAfterTackle(EStatesId stateId)
        {
            switch (stateId)
            {
                case EStatesId.PrepareShoot:
                case EStatesId.Shoot:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// After a dribble, only another Dribble is refused.
        /// </summary>
        private bool CanChangeNextStateAfterDribble(EStatesId stateId)
        {
            switch (stateId)
            {
                case EStatesId.Dribble:
                    return false;
                default:
                    return true;
            }
        }
        #endregion

        /// <summary>
        /// Receives BallAvatarCollision from the notifier. It expects exactly two arguments: the
        /// avatar that was hit and a boxed Vector3 fall direction.
        /// </summary>
        private void AvatarHitByBall(object[] args)
        {
            // A missing array or a wrong argument count is ignored silently.
            if (args == null || args.Length != 2)
                return;

            // The exact-type test excludes subclasses of Avatar. Only the collision aimed at this
            // director's own actor makes it fall, so all directors can share one subscription.
            if (args[0].GetType() == typeof (Avatar) && (Avatar) args[0] == m_Actor)
                FallOnContact((Vector3) args[1]);
        }

        /// <summary>
        /// Returns the queued state's clean type name, or an empty string when nothing is queued.
        /// </summary>
        public string NextStateName
        {
            get { return m_InternalFSM.NextState != null ? m_InternalFSM.NextState.TypeNameClean : string.Empty; }
        }

        #region Observers management

        /// <summary>
        /// Adding or removing observers needs no bookkeeping here.
        /// </summary>
        public void NotifyObserverAdded(IObjectObserver<CatchBallEvent> objectObserver,
            AObservableObject<CatchBallEvent> observableObject)
        {
        }

        public void NotifyObserverRemoved(IObjectObserver<CatchBallEvent> objectObserver,
            AObservableObject<CatchBallEvent> observableObject)
        {
        }

        /// <summary>
        /// Called when a catch-ball observable needs its event hooked. It connects
        /// ProceedOwnerChange for catch events.
        /// </summary>
        public void NotifyEventRegisterNeeded(AObservableObject<CatchBallEvent> observableObject)
        {
            observableObject.RegisterToEvent(this, ProceedOwnerChange);
        }

        public void NotifyEventUnregisterNeeded(AObservableObject<CatchBallEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, ProceedOwnerChange);
        }

        /// <summary>
        /// Rewrites the catcher in a CatchBallEvent from the bare actor to this director, so later
        /// readers of the event get the director facade. Events about other avatars are left
        /// unchanged.
        /// </summary>
        private void ProceedOwnerChange(AObservableObject<CatchBallEvent> owner, CatchBallEvent evt)
        {
            if (evt.Avatar == Actor)
                evt.Avatar = this;
        }

        public void NotifyObserverAdded(IObjectObserver<ActorChangeOwnerEvent> objectObserver,
            AObservableObject<ActorChangeOwnerEvent> observableObject)
        {
        }

        public void NotifyObserverRemoved(IObjectObserver<ActorChangeOwnerEvent> objectObserver,
            AObservableObject<ActorChangeOwnerEvent> observableObject)
        {
        }

        /// <summary>
        /// Hooks the change-owner overload of ProceedOwnerChange to the given observable.
        /// </summary>
        public void NotifyEventRegisterNeeded(AObservableObject<ActorChangeOwnerEvent> observableObject)
        {
            observableObject.RegisterToEvent(this, ProceedOwnerChange);
        }

        public void NotifyEventUnregisterNeeded(AObservableObject<ActorChangeOwnerEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, ProceedOwnerChange);
        }

        /// <summary>Receives change owner notifications from the subject.
        /// </summary>
        private void ProceedOwnerChange(AObservableObject<ActorChangeOwnerEvent> owner, ActorChangeOwnerEvent evt)
        {
            // Only removal is handled: the target actor is detached from this director.
            // AddedToController notifications are ignored.
            switch (evt.Value)
            {
                case ActorChangeOwnerEvent.EValue.RemovedFromController:
                    RemoveActor(evt.TargetActor);
                    break;
            }
        }
        #endregion
    }
}
