/*
 * Drives one foosball avatar through a state machine of actions: moving, idling, shooting,
 * passing, tackling, dribbling, special skills, ball control, and reactions such as falling,
 * vanishing and stunning. Each action is passed on to the wrapped Actor and to every sub-actor the
 * director holds. Public request methods such as Move, PrepareShoot or Tackle check their guards,
 * store their arguments on the matching state object in m_InternalStates, and ask the FSM to
 * change state. The EnterIn, Update and ExitFrom methods then do the work and publish progress on
 * a shared action observable. CheckNextState replays a queued state through the Restore methods,
 * which read the stored arguments back and run the request again. Ball-contact events arrive
 * through the notifier manager and lead to a fall.
 */
using System;
using UnityEngine;

using MelvoNia;

using Sports.Actor;
using Sports.Avatar;
using Sports.Observation;

using Metegol;
using Metegol.Avatar;
using Metegol.Avatar.States;
using Metegol.Observation;

namespace Metegol.Avatar
{
    /// <summary>
    /// Besides directing its Actor, the class observes two event types. It observes CatchBallEvent
    /// so that catches name the director instead of the inner Actor. It observes
    /// ActorChangeOwnerEvent so that it gives up actors another director has taken.
    /// </summary>
    public class AvatarDirector : AAvatarDirectorTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>, IAvatar, IAvatarPrivate, IObjectObserver<CatchBallEvent>, IObjectObserver<ActorChangeOwnerEvent>
    {
        /// <summary>
        /// Each id below Count is the index of its state object in m_InternalStates.
        /// CheckNextState, ControlBall and CanChangeNextState cast StateIdentifier values back to
        /// this enum, so each state's identifier is expected to equal its id here.
        /// </summary>
        public enum EStatesId
        {
            /// <summary>
            /// -1 is the value ControlBall casts when the FSM has no next state, so that case lands
            /// on None and falls to the default branch there.
            /// </summary>
            None = -1,

            Move = 0,
            Idle,
            PrepareShoot,
            Shoot,
            FinishShoot,
            PreparePass,
            Pass,
            FinishPass,
            Tackle,
            FallOnContact,
            Dribble,
            PrepareSpecialSkill,
            SpecialSkill,
            FinishSpecialSkill,
            ControlBall,
            Vanish,
            Stun,
            Curtsy,
            PlayAnimation,
            
            /// <summary>
            /// Passed to the base constructor as the number of states; every id before it is a slot
            /// the constructor fills. A new state needs its id placed before Count, a slot
            /// assignment in the constructor and, to be replayed, a case in CheckNextState.
            /// </summary>
            Count,

            /// <summary>
            /// Named by the ControlBall exit check, but no state of the director has it, so it
            /// sits after Count with no slot and no state ever reports it.
            /// </summary>
            Familiarize
        }

        /// <summary>
        /// Publishes AddedToController and RemovedFromController events for actors joining or
        /// leaving this director; other directors subscribe to it through AddChangeOwnerObserver.
        /// </summary>
        private ActorChangeOwnerObservable m_ChangeOwnerObservable = null;
        /// <summary>
        /// Carries every action notification of this avatar. Its single Event object is changed in
        /// place before each NotifyObserversOnEvent, so any field a method does not assign keeps
        /// the value left by the previous notification.
        /// </summary>
        private AvatarFinishedActionObservable m_AvatarActionObservable = null;

        /// <summary>
        /// Cached notifier singleton, used to send special skill stats events. The collision
        /// delegate registered on it in the constructor is removed in Shutdown.
        /// </summary>
        private JalbeVio.NotifierManager m_NotifierManager = null;

        /// <summary>
        /// Creates one state object per id and registers for ball-avatar collisions. Later code
        /// reads each slot with an as-cast to its concrete state type, so a slot holding another
        /// type makes that cast yield null and the member access after it throw.
        /// </summary>
        public AvatarDirector(Avatar actor) : base(actor, (int)EStatesId.Count)
        {
            // Points the actor's vehicle back at this director, so code that reaches the avatar
            // through the vehicle gets the director and its state checks rather than the bare
            // Actor.
            actor.Vehicle.Avatar = this;

            //Add observable
            m_ChangeOwnerObservable = new ActorChangeOwnerObservable();
            m_AvatarActionObservable = new AvatarFinishedActionObservable();
            

            m_InternalStates[(int)EStatesId.Move] = new AvatarDirectorMove();
            m_InternalStates[(int)EStatesId.Idle] = new AvatarDirectorIdle();

            m_InternalStates[(int)EStatesId.PrepareShoot] = new AvatarDirectorPrepareShoot();
            m_InternalStates[(int)EStatesId.Shoot] = new AvatarDirectorShoot();
            m_InternalStates[(int)EStatesId.FinishShoot] = new AvatarDirectorFinishShoot();

            m_InternalStates[(int)EStatesId.PreparePass] = new AvatarDirectorPreparePass();
            m_InternalStates[(int)EStatesId.Pass] = new AvatarDirectorPass();
            m_InternalStates[(int)EStatesId.FinishPass] = new AvatarDirectorFinishPass();

            m_InternalStates[(int)EStatesId.Tackle] = new AvatarDirectorTackle();
            m_InternalStates[(int)EStatesId.Dribble] = new AvatarDirectorDribble();
            m_InternalStates[(int)EStatesId.FallOnContact] = new AvatarDirectorFallOnContact();

            m_InternalStates[(int)EStatesId.PrepareSpecialSkill] = new AvatarDirectorPrepareSpecialSkill();
            m_InternalStates[(int)EStatesId.SpecialSkill] = new AvatarDirectorSpecialSkill();
            m_InternalStates[(int)EStatesId.FinishSpecialSkill] = new AvatarDirectorFinishSpecialSkill();

            m_InternalStates[(int)EStatesId.ControlBall] = new AvatarDirectorControlBall();

            m_InternalStates[(int)EStatesId.PlayAnimation] = new AvatarDirectorPlayAnimation();

            m_InternalStates[(int)EStatesId.Vanish] = new AvatarDirectorVanish();
            m_InternalStates[(int)EStatesId.Stun] = new AvatarDirectorStun();
            m_InternalStates[(int)EStatesId.Curtsy] = new AvatarDirectorCurtsy();

            // The delegate stays registered until Shutdown runs; until then every ball-avatar
            // collision reaches AvatarHitByBall on this instance.
            m_NotifierManager = JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance;
            m_NotifierManager.RegisterDelegate(AvatarHitByBall, MelvoNia.Constants.Event.EEvent.BallAvatarCollision);
        }

        /// <summary>
        /// Base hook called with each actor added to this director. It fills the shared
        /// change-owner event and broadcasts it, so other directors observing this one can drop
        /// that actor through their ProceedOwnerChange.
        /// </summary>
        override protected void ActorAddedToDirector(IActorBase actor)
        {
            ActorChangeOwnerEvent evt = m_ChangeOwnerObservable.Event;
            evt.TargetActor = actor;
            evt.NewParentDirector = this;
            evt.Value = ActorChangeOwnerEvent.EValue.AddedToController;
            
            m_ChangeOwnerObservable.NotifyObserversOnEvent();
        }

        /// <summary>
        /// Counterpart hook for removals. NewParentDirector is null because no new owner is known,
        /// and ProceedOwnerChange in this class takes no action on this value.
        /// </summary>
        override protected void ActorRemovedFromDirector(IActorBase actor)
        {
            ActorChangeOwnerEvent evt = m_ChangeOwnerObservable.Event;
            evt.TargetActor = actor;
            evt.NewParentDirector = null;
            evt.Value = ActorChangeOwnerEvent.EValue.RemovedFromController;

            m_ChangeOwnerObservable.NotifyObserversOnEvent();
        }

        /// <summary>
        /// Replays the given state. Each case calls the matching Restore method, which reads the
        /// arguments stored on the state object and runs the request again. Guards such as
        /// IsVanished, IsStunned, team flags and readiness conditions are therefore checked anew.
        /// Curtsy and PlayAnimation have no case here, so they reach the default branch, which only
        /// logs.
        /// </summary>
        override public void CheckNextState(ActorControllerState state)
        {
            JalbeVio.Scene.CheckAssertion(state, "FoosballAvatar: Try to go to NULL state.");

            // The switch reads StateIdentifier from the state, so the assertion above stands guard
            // against a null argument reaching it.
            switch ((EStatesId)state.StateIdentifier)
            {
                case EStatesId.Idle:
                    RestoreIdle();
                    break;
                case EStatesId.Move:
                    RestoreMove();
                    break;
                case EStatesId.PrepareShoot:
                    RestorePrepareShoot();
                    break;
                case EStatesId.Shoot:
                    RestoreShoot();
                    break;
                case EStatesId.FinishShoot:
                    RestoreFinishShoot();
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
                    {
                        JalbeVio.Logger.Log("FoosballAvatar", "State not handled : " + state.TypeNameClean);
                        break;
                    }
            }
            
            // If the replay made the queued state current, the queue is cleared so the same state
            // is not taken up again. If the replay did not switch, the next state is left as it
            // is.
            if (IsCurrentState(m_InternalFSM.NextState))
            {
                SetNextState(null);
            }
        }

        /// <summary>
        /// Removes the collision delegate added in the constructor, using the same method group and
        /// event id. It looks the notifier up again instead of using the cached field.
        /// </summary>
        override public void Shutdown()
        {
            JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance.UnregisterDelegate(AvatarHitByBall, MelvoNia.Constants.Event.EEvent.BallAvatarCollision);
        }

        /// <summary>
        /// Runs the base reset and then CancelAllActions, which also clears the queued next state.
        /// It then assigns Idle straight to CurrentState, bypassing ChangeState, so neither a
        /// readiness condition nor CanChangeNextState is consulted.
        /// </summary>
        override public void Reset()
        {
            base.Reset();
            CancelAllActions();

            m_InternalFSM.CurrentState = m_InternalStates[(int)EStatesId.Idle];
        }

        /// <summary>
        /// Clears the queued next state first, then cancels on the Actor and on every sub-actor.
        /// The FSM's current state is left untouched, so callers that need a new state request it
        /// afterwards.
        /// </summary>
        public void CancelAllActions()
        {
            SetNextState(null);

            Actor.CancelAllActions();

            foreach (IAvatarPrivate subActor in m_Actors.Values)
            {
                subActor.CancelAllActions();
            }
        }

        /// <summary>
        /// A falling avatar skips the vanish and stun check, so a fall can end in Idle even while
        /// IsVanished or IsStunned is true. Otherwise those two states block the request. The FSM
        /// gets Actor.IsReadyToIdle as the condition for the switch.
        /// </summary>
        public void Idle()
        {
            if (!IsFalling())
            {
                if (IsVanished() || IsStunned())
                    return;
            }

            SetCurrentState(EStatesId.Idle, Actor.IsReadyToIdle);
        }

        /// <summary>
        /// Idles the Actor first, then each sub-actor; it is the entry side of the Idle state.
        /// </summary>
        public void EnterInIdle()
        {
            Actor.Idle();

            foreach (IAvatarPrivate subActor in m_Actors.Values)
            {
                subActor.Idle();
            }
        }

        private void RestoreIdle()
        {
            Idle();
        }

        /// <summary>
        /// Direction and move type are written to the Move state before the zero check. A zero
        /// direction therefore still overwrites the stored values and then becomes an Idle request.
        /// For example, after Move(Vector3.zero, t), RestoreMove replays that zero vector and sends
        /// the avatar to Idle again.
        /// </summary>
        public void Move(Vector3 direction, MelvoNia.Constants.Game.EMoveType moveType)
        {
            if (IsVanished() || IsStunned())
                return;

            (m_InternalStates[(int)EStatesId.Move] as AvatarDirectorMove).MoveDirection = direction;
            (m_InternalStates[(int)EStatesId.Move] as AvatarDirectorMove).MoveType = moveType;

            // Unity's == on Vector3 compares approximately, so an input that is only nearly zero
            // also counts as no movement and leads to Idle.
            if (direction == Vector3.zero)
            {
                Idle();
                return;
            }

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

        /// <summary>
        /// Unlike most Is methods here, this checks only the director's state and does not ask the
        /// Actor.
        /// </summary>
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
        /// Applies movement to the Actor and then every sub-actor with no guard checks; the vanish
        /// and stun checks belong to Move, not here.
        /// </summary>
        public void UpdateMove(Vector3 direction, MelvoNia.Constants.Game.EMoveType moveType)
        {
            Actor.Move(direction, moveType);

			foreach (IAvatarPrivate subActor in m_Actors.Values)
			{
                subActor.Move(direction, moveType);
			}
        }

        /// <summary>
        /// Replays through Move with the stored values, so a stored zero direction goes to Idle and
        /// the vanish and stun guards apply again.
        /// </summary>
        private void RestoreMove()
        {
            Vector3 direction = (m_InternalStates[(int)EStatesId.Move] as AvatarDirectorMove).MoveDirection;
            MelvoNia.Constants.Game.EMoveType moveType = (m_InternalStates[(int)EStatesId.Move] as AvatarDirectorMove).MoveType;

            Move(direction, moveType);
        }

        /// <summary>
        /// Takes the ball as a sub-actor and tells the Actor and the sub-actors about the catch. It
        /// then runs the ref-chained overload with throwaway locals and finally reports CatchBall
        /// End. FlushAdd is called right after AddActor and before m_Actors is walked by the loops
        /// below.
        /// </summary>
        public void CatchBall(Ball.IBall ball)
        {
            AddActor(ball, true);
            FlushAdd();

			Actor.CatchBall(ball);

			foreach (IAvatarPrivate subActor in m_Actors.Values)
			{
				subActor.CatchBall(ball);
			}

            // Call for all the sub avatars
            Transform tr = null;
            float time = 0.0f;
            bool canRotate = true;
            // The ref locals start as null, 0 and true. Whatever the Actor and the sub-actors
            // write into them is dropped when this method returns.
            this.CatchBall(ref tr, ref time, ref canRotate);

            // m_AvatarCaller is not assigned here, so observers of this CatchBall End see the
            // caller left by the previous notification.
            m_AvatarActionObservable.Event.m_AvatarParam = this;
            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.CatchBall;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.End;
            
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        /// <summary>
        /// The values pass along a chain. The Actor goes first, then each sub-actor in m_Actors
        /// order, and each one receives what the one before it wrote. A later sub-actor can
        /// therefore read or override what an earlier one set.
        /// </summary>
        public void CatchBall (ref UnityEngine.Transform inTransform, ref float animationTime, ref bool canRotate)
        {
            Actor.CatchBall(ref inTransform, ref animationTime, ref canRotate);

            foreach (IAvatarPrivate subActor in m_Actors.Values)
            {
                subActor.CatchBall(ref inTransform, ref animationTime, ref canRotate);
            }
        }

        /// <summary>
        /// Removes the ball from this director's actors before telling the Actor and the sub-actors
        /// to drop it, then publishes DropBall End with this avatar as parameter.
        /// </summary>
        public void DropBall(Ball.IBall ball)
        {
            RemoveActor(ball);

			Actor.DropBall(ball);

			foreach (IAvatarPrivate subActor in m_Actors.Values)
			{
				subActor.DropBall(ball);
			}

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

        /// <summary>
        /// Guards run in this order: team shoot availability, vanish or stun, a running
        /// slide-tackle clip, then the special skill route. The arguments are stored before the
        /// final state check. A call made mid-shot or mid-pass therefore only updates the values
        /// that RestorePrepareShoot would replay.
        /// </summary>
        public void PrepareShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
        {
            if (!Team.ShootAvailable)
                return;

            if (IsVanished() || IsStunned())
            {
                return;
            }
            // IsPlayingAnimation is also true whenever the director is in PlayAnimation, whatever
            // the clip name. Any scripted animation started through PlayAnimation therefore also
            // blocks the shot here.
            if (IsPlayingAnimation("RunSlideTackle", 0) ||
                IsPlayingAnimation("RunSlideTackle_Woman", 0))
            {
                return;
            }

            // A non-goalkeeper with a shoot special skill, on a team with special skills enabled,
            // goes through the special skill shoot instead; the normal PrepareShoot state object
            // is not touched.
            if (HasSpecialSkill(MelvoNia.Constants.Game.EAction.Shoot) && Team.SpecialSkillEnabled)
            {
                PrepareSpecialSkillShoot(angleBetweenDirAndGoalCenter, gaugePercent);
                return;
            }

            (m_InternalStates[(int)EStatesId.PrepareShoot] as AvatarDirectorPrepareShoot).AngleBetweenDirAndGoalCenter = angleBetweenDirAndGoalCenter;
            (m_InternalStates[(int)EStatesId.PrepareShoot] as AvatarDirectorPrepareShoot).GaugePercent = gaugePercent;

            // A shot or pass already past its preparation is not restarted. While in PrepareShoot
            // itself the check passes: CancelAllActions still runs and clears any queued next
            // state, but SetCurrentState does nothing because the state is already current.
            if (!IsCurrentState(EStatesId.Shoot) &&
                !IsCurrentState(EStatesId.FinishShoot) &&
                !IsCurrentState(EStatesId.PreparePass) &&
                !IsCurrentState(EStatesId.Pass) &&
                !IsCurrentState(EStatesId.FinishPass))
            {
                CancelAllActions();

                SetCurrentState(EStatesId.PrepareShoot, Actor.IsReadyToPrepareShoot);
            }
        }

        public float ComputeShootCone(out Vector3 leftPos, out Vector3 rightPos, out Vector3 topPos, out float accuracy)
        {
            return Actor.ComputeShootCone(out leftPos, out rightPos, out topPos, out accuracy);
        }

        /// <summary>
        /// Pushes aim angle and gauge to the Actor and every sub-actor. It then publishes
        /// PrepareShoot InProgress with the gauge in FloatParam1, the angle in FloatParam2, and
        /// this avatar as both caller and parameter.
        /// </summary>
        public void UpdatePrepareShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
        {
			Actor.PrepareShoot(angleBetweenDirAndGoalCenter, gaugePercent);

			foreach (IAvatarPrivate subActor in m_Actors.Values)
			{
				subActor.PrepareShoot(angleBetweenDirAndGoalCenter, gaugePercent);
			}

			m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.PrepareShoot;
			m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.InProgress;
			m_AvatarActionObservable.Event.m_FloatParam1 = gaugePercent;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.Event.m_AvatarParam = this;
			m_AvatarActionObservable.Event.m_FloatParam2 = angleBetweenDirAndGoalCenter;
			m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        /// <summary>
        /// Replays through PrepareShoot, so the guards and the special skill route are evaluated
        /// again with the stored angle and gauge.
        /// </summary>
        private void RestorePrepareShoot()
        {
            float angleBetweenDirAndGoalCenter = (m_InternalStates[(int)EStatesId.PrepareShoot] as AvatarDirectorPrepareShoot).AngleBetweenDirAndGoalCenter;
            float gaugePercent = (m_InternalStates[(int)EStatesId.PrepareShoot] as AvatarDirectorPrepareShoot).GaugePercent;

            PrepareShoot(angleBetweenDirAndGoalCenter, gaugePercent);
        }

        /// <summary>
        /// Does not change state. It sets ImmediateShoot on the PrepareShoot state object and
        /// leaves acting on that flag to the state. It returns early when the team cannot shoot, or
        /// when the special skill shoot applies, which uses the PrepareSpecialSkill state instead.
        /// </summary>
        public void Shoot()
        {
            if (!Team.ShootAvailable)
                return;

            if (HasSpecialSkill(MelvoNia.Constants.Game.EAction.Shoot) && Actor.Team.SpecialSkillEnabled)
                return;

            AvatarDirectorPrepareShoot prepareShootState = m_InternalStates[(int)EStatesId.PrepareShoot] as AvatarDirectorPrepareShoot;
            if (prepareShootState != null)
            {
                prepareShootState.ImmediateShoot = true;
            }
        }

        public bool AskedForShoot(IAvatar shooter, MelvoNia.Constants.Game.EShootType shootType, ref float time, ref Vector3 direction)
        {
            return Actor.AskedForShoot(shooter, shootType, ref time, ref direction);
        }

        /// <summary>
        /// The ref parameters let the Actor and then each sub-actor refine direction, gauge, time
        /// and shoot type in turn. The values left at the end of that chain are the ones published
        /// in Shoot End.
        /// </summary>
        public void Shooted(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref MelvoNia.Constants.Game.EShootType shootType)
        {
            Actor.Shooted(ref shootDirection, ref gaugePercent, ref time, ref shootType);

			foreach (IAvatarPrivate subActor in m_Actors.Values)
			{
                subActor.Shooted(ref shootDirection, ref gaugePercent, ref time, ref shootType);
			}

			m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.Shoot;
			m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.End;
			m_AvatarActionObservable.Event.m_VectorParam1 = shootDirection;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.Event.m_AvatarParam = this;
			m_AvatarActionObservable.Event.m_FloatParam1 = time;
			m_AvatarActionObservable.Event.m_FloatParam2 = gaugePercent;
			m_AvatarActionObservable.Event.m_ShootType = shootType;
			m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        public bool IsShooting()
        {
            // True in any of the three shoot states, or whenever the Actor reports shooting by
            // itself regardless of the director's state.
            return IsCurrentState(EStatesId.PrepareShoot) || IsCurrentState(EStatesId.Shoot) || IsCurrentState(EStatesId.FinishShoot) || Actor.IsShooting();
        }

        /// <summary>
        /// Starts the shot on the Actor and every sub-actor, then publishes Shoot Start. Only
        /// action, time and caller are set, so the other event fields keep earlier values.
        /// </summary>
        public void EnterInShoot()
        {
            Actor.Shoot();

			foreach (IAvatarPrivate subActor in m_Actors.Values)
			{
				subActor.Shoot();
			}

            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.Shoot;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.Start;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        /// <summary>
        /// If the avatar still holds the ball when leaving the shoot state, a shot is reported with
        /// defaults: zero direction, gauge 0, time -1 and Normal type. The Actor or the sub-actors
        /// may overwrite these through the refs in Shooted. Without the ball nothing is sent.
        /// </summary>
        public void ExitFromShoot()
        {
            Vector3 direction = Vector3.zero;
            float gaugePercent = 0.0f;
            float time = -1.0f;
            MelvoNia.Constants.Game.EShootType shootType = MelvoNia.Constants.Game.EShootType.Normal;

            if (HasTheBall())
                Shooted(ref direction, ref gaugePercent, ref time, ref shootType);
        }

        /// <summary>
        /// Shoot, FinishShoot, Pass and FinishPass are restored directly, with no readiness
        /// condition and none of the guards that the prepare stages re-run.
        /// </summary>
        private void RestoreShoot()
        {
            SetCurrentState(EStatesId.Shoot);
        }

        private void RestoreFinishShoot()
        {
            SetCurrentState(EStatesId.FinishShoot);
        }

        /// <summary>
        /// The special skill pass is used only when a destination exists. A null destination, which
        /// IsClearing treats as a clearance, always goes through the normal pass states. As in
        /// PrepareShoot, the values are stored before the state check.
        /// </summary>
        public void PreparePass(IAvatar passDestination, float gaugePercent, bool center)
        {
            if (IsVanished() || IsStunned())
            {
                return;
            }

            if (HasSpecialSkill(MelvoNia.Constants.Game.EAction.Pass) && Actor.Team.SpecialSkillEnabled)
            {
                if(passDestination != null)
                {
                    PrepareSpecialSkillPass(passDestination, gaugePercent, center);
                    return;
                }
            }

            (m_InternalStates[(int)EStatesId.PreparePass] as AvatarDirectorPreparePass).PassDestination = passDestination;
            (m_InternalStates[(int)EStatesId.PreparePass] as AvatarDirectorPreparePass).GaugePercent = gaugePercent;
            (m_InternalStates[(int)EStatesId.PreparePass] as AvatarDirectorPreparePass).Center = center;

            // Blocks a restart during Pass, FinishPass or any shoot stage. While already in
            // PreparePass, actions are cancelled and the queue is cleared, but SetCurrentState
            // does nothing.
            if (!IsCurrentState(EStatesId.Pass) && !IsCurrentState(EStatesId.FinishPass)
                    && !IsCurrentState(EStatesId.PrepareShoot) && !IsCurrentState(EStatesId.Shoot) && !IsCurrentState(EStatesId.FinishShoot))
            {
                CancelAllActions();

                SetCurrentState(EStatesId.PreparePass, Actor.IsReadyToPreparePass);
            }
        }

        /// <summary>
        /// Pushes destination, gauge and center flag to the Actor and every sub-actor, then
        /// publishes PreparePass InProgress. The pass type is derived from the flag: center true
        /// gives Center, false gives Normal.
        /// </summary>
        public void UpdatePreparePass(IAvatar passDestination, float gaugePercent, bool center)
        {
			Actor.PreparePass(passDestination, gaugePercent, center);

			foreach (IAvatarPrivate subActor in m_Actors.Values)
			{
				subActor.PreparePass(passDestination, gaugePercent, center);
			}

			m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.PreparePass;
			m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.InProgress;
			m_AvatarActionObservable.Event.m_FloatParam1 = gaugePercent;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.Event.m_AvatarParam = passDestination;
			m_AvatarActionObservable.Event.m_BoolParam = center;
			m_AvatarActionObservable.Event.m_PassType = center ? MelvoNia.Constants.Game.EPassType.Center : MelvoNia.Constants.Game.EPassType.Normal;
			m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        /// <summary>
        /// Replays through PreparePass, so a stored destination may now take the special skill
        /// route if the skill became available in the meantime.
        /// </summary>
        private void RestorePreparePass()
        {
            IAvatar passDestination = (m_InternalStates[(int)EStatesId.PreparePass] as AvatarDirectorPreparePass).PassDestination;
            float gaugePercent = (m_InternalStates[(int)EStatesId.PreparePass] as AvatarDirectorPreparePass).GaugePercent;
            bool center = (m_InternalStates[(int)EStatesId.PreparePass] as AvatarDirectorPreparePass).Center;

            PreparePass(passDestination, gaugePercent, center);
        }

        /// <summary>
        /// Like Shoot, it only sets ImmediatePass on the PreparePass state object and leaves the
        /// state change to that state; there are no guards here.
        /// </summary>
        public void Pass()
        {
            AvatarDirectorPreparePass preparePassState = m_InternalStates[(int)EStatesId.PreparePass] as AvatarDirectorPreparePass;
            if (preparePassState != null)
            {
                preparePassState.ImmediatePass = true;
            }
        }

        public void AskedForPass(IAvatar passSender, float gaugePercent, ref float time, ref Vector3 position, ref Vector3 ballPosition, ref MelvoNia.Constants.Game.EPassType passType)
        {
            Actor.AskedForPass(passSender, gaugePercent, ref time, ref position, ref ballPosition, ref passType);
        }

        /// <summary>
        /// Runs the ref chain like Shooted. Afterwards a destination that is null, or on the other
        /// team, is replaced by this avatar before publishing. For example, a pass whose
        /// destination ends on the opposing team is reported with the passer as AvatarParam.
        /// </summary>
        public void Passed(ref IAvatar passDestination, ref Vector3 ballDestination, ref Vector3 receiverPosition, ref float time, ref float gaugePercent, ref MelvoNia.Constants.Game.EPassType passType)
        {
            Actor.Passed(ref passDestination, ref ballDestination, ref receiverPosition, ref time, ref gaugePercent, ref passType);

			foreach (IAvatarPrivate subActor in m_Actors.Values)
			{
				subActor.Passed(ref passDestination, ref ballDestination, ref receiverPosition, ref time, ref gaugePercent, ref passType);
			}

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
        /// IsPassing, IsCentering and IsClearing split one pass flow by the values stored on the
        /// PreparePass state. A destination without center is a pass, a destination with center is
        /// centering, and no destination is a clearance. The stored values outlive the pass: an old
        /// null destination keeps IsPassing false even while Actor.IsPassing is true.
        /// </summary>
        public bool IsPassing()
        {
            IAvatar passDestination = (m_InternalStates[(int)EStatesId.PreparePass] as AvatarDirectorPreparePass).PassDestination;
            bool center = (m_InternalStates[(int)EStatesId.PreparePass] as AvatarDirectorPreparePass).Center;
            
            return passDestination != null && !center && (IsCurrentState(EStatesId.PreparePass) || IsCurrentState(EStatesId.Pass) || IsCurrentState(EStatesId.FinishPass) || Actor.IsPassing());
        }

        public bool IsCentering()
        {
            IAvatar passDestination = (m_InternalStates[(int)EStatesId.PreparePass] as AvatarDirectorPreparePass).PassDestination;
            bool center = (m_InternalStates[(int)EStatesId.PreparePass] as AvatarDirectorPreparePass).Center;

            return passDestination != null && center && (IsCurrentState(EStatesId.PreparePass) || IsCurrentState(EStatesId.Pass) || IsCurrentState(EStatesId.FinishPass) || Actor.IsCentering());
        }

        public bool IsClearing()
        {
            IAvatar passDestination = (m_InternalStates[(int)EStatesId.PreparePass] as AvatarDirectorPreparePass).PassDestination;
            
            return passDestination == null && (IsCurrentState(EStatesId.PreparePass) || IsCurrentState(EStatesId.Pass) || IsCurrentState(EStatesId.FinishPass) || Actor.IsClearing());
        }

        /// <summary>
        /// Starts the pass on the Actor and every sub-actor and publishes Pass Start with only
        /// action, time and caller set.
        /// </summary>
        public void EnterInPass()
        {
            Actor.Pass();

			foreach (IAvatarPrivate subActor in m_Actors.Values)
			{
				subActor.Pass();
			}

            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.Pass;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.Start;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        /// <summary>
        /// As with ExitFromShoot, a pass with empty defaults is reported only if the ball is still
        /// held. Passed then swaps the null destination for this avatar before publishing.
        /// </summary>
        public void ExitFromPass()
        {
            IAvatar passDestination = null;
            Vector3 ballDestination = Vector3.zero;
            Vector3 receiverPosition = Vector3.zero;
            float time = 0.0f;
            float gaugePercent = 0.0f;
            MelvoNia.Constants.Game.EPassType passType = MelvoNia.Constants.Game.EPassType.Normal;

            if (HasTheBall())
                Passed(ref passDestination, ref ballDestination, ref receiverPosition, ref time, ref gaugePercent, ref passType);
        }

        private void RestorePass()
        {
            SetCurrentState(EStatesId.Pass);
        }

        private void RestoreFinishPass()
        {
            SetCurrentState(EStatesId.FinishPass);
        }

        /// <summary>
        /// Marks the ControlBall state as missed and requests Idle. It then calls Reset, which
        /// cancels all actions and assigns Idle directly, so the avatar ends in Idle even if the
        /// guarded request did not switch. The notification sets only action and caller; its time
        /// keeps the previous value.
        /// </summary>
        public void MissControlPass()
        {
            Actor.MissControlPass();

            (m_InternalStates[(int)EStatesId.ControlBall] as AvatarDirectorControlBall).ControlMissed = true;

            SetCurrentState(EStatesId.Idle);
            Reset();

			m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.MissControlPass;
			m_AvatarActionObservable.Event.m_AvatarCaller = this;
			m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        /// <summary>
        /// With a tackle special skill available, the request goes to PrepareSpecialSkillTackle
        /// before the direction is stored. Otherwise the direction is stored and Tackle is
        /// requested under Actor.IsReadyToTackle.
        /// </summary>
        public void Tackle(Vector3 direction)
        {
            if (IsVanished() || IsStunned())
            {
                return;
            }

            if (HasSpecialSkill(MelvoNia.Constants.Game.EAction.Tackle) && Actor.Team.SpecialSkillEnabled)
            {
                PrepareSpecialSkillTackle(direction);
                return;
            }

            (m_InternalStates[(int)EStatesId.Tackle] as AvatarDirectorTackle).TackleDirection = direction;

            SetCurrentState(EStatesId.Tackle, Actor.IsReadyToTackle);
        }

        public bool IsTackling()
        {
            return IsCurrentState(EStatesId.Tackle) || Actor.IsTackling();
        }

        public bool IsTackleDangerous()
        {
            return Actor.IsTackleDangerous();
        }

        public Vector3 GetTacklePositionOffest()
        {
            return Actor.GetTacklePositionOffest();
        }

        /// <summary>
        /// Starts the tackle on the Actor and every sub-actor and publishes Tackle Start;
        /// ExitFromTackle publishes the matching End without involving the participants.
        /// </summary>
        public void EnterInTackle(Vector3 direction)
        {
            m_Actor.Tackle(direction);

            foreach (IAvatarPrivate subActor in m_Actors.Values)
            {
                subActor.Tackle(direction);
            }

            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.Tackle;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.Start;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        public void ExitFromTackle()
        {
            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.Tackle;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.End;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        private void RestoreTackle()
        {
            Vector3 direction = (m_InternalStates[(int)EStatesId.Tackle] as AvatarDirectorTackle).TackleDirection;

            Tackle(direction);
        }

        /// <summary>
        /// Same guard pattern as Tackle. Vanish or stun block the request, and a dribble special
        /// skill takes precedence over storing the direction and requesting Dribble.
        /// </summary>
        public void Dribble(Vector3 direction)
        {
            if (IsVanished() || IsStunned())
            {
                return;
            }

            if (HasSpecialSkill(MelvoNia.Constants.Game.EAction.Dribble) && Actor.Team.SpecialSkillEnabled)
            {
                PrepareSpecialSkillDribble(direction);
                return;
            }

            (m_InternalStates[(int)EStatesId.Dribble] as AvatarDirectorDribble).Direction = direction;

            SetCurrentState(EStatesId.Dribble, Actor.IsReadyToDribble);
        }

        public bool IsDribbling()
        {
            return IsCurrentState(EStatesId.Dribble) || Actor.IsDribbling();
        }

        public bool IsDribbleInvincible()
        {
            return Actor.IsDribbleInvincible();
        }

        public MelvoNia.Constants.Game.ETeam GetDribble()
        {
            return Actor.GetDribble();
        }

        public void EnterInDribble(Vector3 direction)
        {
            m_Actor.Dribble(direction);

            foreach (IAvatarPrivate subActor in m_Actors.Values)
            {
                subActor.Dribble(direction);
            }

            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.Dribble;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.Start;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        /// <summary>
        /// Re-applies the direction to the Actor and every sub-actor. A Dribble Event notification
        /// goes out only when Actor.IsDribbleEvent, which is handed the observable, returns true.
        /// </summary>
        public void UpdateDribble(Vector3 direction)
        {
            m_Actor.Dribble(direction);

            foreach (IAvatarPrivate subActor in m_Actors.Values)
            {
                subActor.Dribble(direction);
            }

            if (Actor.IsDribbleEvent(m_AvatarActionObservable))
            {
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

        /// <summary>
        /// Replays through Dribble, so guards and the special skill route are evaluated again.
        /// </summary>
        private void RestoreDribble()
        {
            Vector3 direction = (m_InternalStates[(int)EStatesId.Dribble] as AvatarDirectorDribble).Direction;

            Dribble(direction);
        }

        /// <summary>
        /// Passes no readiness condition, unlike most requests. Only the vanish and stun guard and
        /// CanChangeNextState apply to the fall.
        /// </summary>
        public void FallOnContact(Vector3 direction)
        {
            if (IsVanished() || IsStunned())
            {
                return;
            }

            (m_InternalStates[(int)EStatesId.FallOnContact] as AvatarDirectorFallOnContact).Direction = direction;

            SetCurrentState(EStatesId.FallOnContact);
        }

        /// <summary>
        /// Variant for a contact without a known direction; the fall uses the director's Forward
        /// vector.
        /// </summary>
        public void FallOnContact()
        {
            if (IsVanished() || IsStunned())
            {
                return;
            }

            (m_InternalStates[(int)EStatesId.FallOnContact] as AvatarDirectorFallOnContact).Direction = Forward;

            SetCurrentState(EStatesId.FallOnContact);
        }

        public bool IsFalling()
        {
            return IsCurrentState(EStatesId.FallOnContact) || Actor.IsFalling();
        }

        public bool IsProjectable()
        {
            return Actor.IsProjectable();
        }

        /// <summary>
        /// The order of steps matters. The Actor starts falling first. CancelAllActions then clears
        /// the queued next state and cancels the Actor and every sub-actor. Only after that are the
        /// sub-actors told to fall, so their fall comes after the cancel and not before it.
        /// </summary>
        public void EnterInFallOnContact(Vector3 direction)
        {
            Actor.FallOnContact(direction);

            CancelAllActions();

            foreach (IAvatarPrivate subActor in m_Actors.Values)
            {
                subActor.FallOnContact(direction);
            }
        }

        /// <summary>
        /// Publishes FallOnContact End with this avatar as parameter; caller is not set, so it
        /// keeps its previous value.
        /// </summary>
        public void ExitFromFallOnContact()
        {
            m_AvatarActionObservable.Event.m_AvatarParam = this;
            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.FallOnContact;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.End;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        private void RestoreFallOnContact()
        {
            Vector3 direction = (m_InternalStates[(int)EStatesId.FallOnContact] as AvatarDirectorFallOnContact).Direction;

            FallOnContact(direction);
        }

        /// <summary>
        /// Compares CurrentState with the ControlBall slot directly and, unlike the other Is
        /// methods, does not ask the Actor.
        /// </summary>
        public bool IsControllingBall()
        {
            return m_InternalFSM.CurrentState == m_InternalStates[(int)EStatesId.ControlBall];
        }

        public bool IsBallControlled()
        {
            return Actor.IsBallControlled();
        }

        /// <summary>
        /// The nextAction argument is not used as given. It is recomputed from the queued next
        /// state: PrepareShoot gives Shoot, PreparePass gives Pass, and anything else or nothing
        /// queued gives None. For example, with PrepareShoot queued as next state, the ControlBall
        /// state stores NextAction Shoot.
        /// </summary>
        public void ControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, MelvoNia.Constants.Game.EAction nextAction)
        {
            if (IsVanished() || IsStunned())
            {
                return;
            }

            (m_InternalStates[(int)EStatesId.ControlBall] as AvatarDirectorControlBall).BallPosition = ballPosition;
            (m_InternalStates[(int)EStatesId.ControlBall] as AvatarDirectorControlBall).BallFinalPosition = ballFinalPosition;
            (m_InternalStates[(int)EStatesId.ControlBall] as AvatarDirectorControlBall).ArrivalTime = arrivalTime;
            (m_InternalStates[(int)EStatesId.ControlBall] as AvatarDirectorControlBall).FromPass = fromPass;

            // With no next state the expression yields -1, which casts to EStatesId.None and
            // reaches the default branch.
            switch ((EStatesId)(m_InternalFSM.NextState != null? m_InternalFSM.NextState.StateIdentifier : -1))
            {
                case EStatesId.PrepareShoot:
                    {
                        nextAction = MelvoNia.Constants.Game.EAction.Shoot;
                        break;

                    }
                case EStatesId.PreparePass:
                    {
                        nextAction = MelvoNia.Constants.Game.EAction.Pass;
                        break;
                    }
                default:
                    {
                        nextAction = MelvoNia.Constants.Game.EAction.None;
                        break;
                    }
            }

            (m_InternalStates[(int)EStatesId.ControlBall] as AvatarDirectorControlBall).NextAction = nextAction;

            SetCurrentState(EStatesId.ControlBall);
        }

        /// <summary>
        /// Entry and update of ball control go only to the Actor; sub-actors are not involved in
        /// this state.
        /// </summary>
        public void EnterInControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, MelvoNia.Constants.Game.EAction nextAction)
        {
            Actor.ControlBall(ballPosition, ballFinalPosition, arrivalTime, fromPass, nextAction);
        }

        public void UpdateControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, MelvoNia.Constants.Game.EAction nextAction)
        {
            Actor.ControlBall(ballPosition, ballFinalPosition, arrivalTime, fromPass, nextAction);
        }

        /// <summary>
        /// Publishes ControlBall End with action, time and caller.
        /// </summary>
        public void ExitFromControlBall()
        {
            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.ControlBall;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.End;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        /// <summary>
        /// The stored NextAction is passed back in, but ControlBall recomputes it from whatever
        /// next state is queued at the moment of the replay.
        /// </summary>
        private void RestoreControlBall()
        {
            Vector3 ballPosition = (m_InternalStates[(int)EStatesId.ControlBall] as AvatarDirectorControlBall).BallPosition;
            Vector3 ballFinalPosition = (m_InternalStates[(int)EStatesId.ControlBall] as AvatarDirectorControlBall).BallFinalPosition;
            float arrivalTime = (m_InternalStates[(int)EStatesId.ControlBall] as AvatarDirectorControlBall).ArrivalTime;
			MelvoNia.Constants.Game.EAction nextAction = (m_InternalStates[(int)EStatesId.ControlBall] as AvatarDirectorControlBall).NextAction;
			bool fromPass = (m_InternalStates[(int)EStatesId.ControlBall] as AvatarDirectorControlBall).FromPass;

            ControlBall(ballPosition, ballFinalPosition, arrivalTime, fromPass, nextAction);
        }

        /// <summary>
        /// Allowed only from Move or Idle and not while vanished or stunned. The director's state
        /// does not change; the Actor handles the foul itself.
        /// </summary>
        public void MarkTheFoul()
        {
            if (IsVanished() || IsStunned())
            {
                return;
            }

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

        /// <summary>
        /// Goalkeepers never report a special skill through this method. The PrepareSpecialSkill
        /// methods below query Actor.HasSpecialSkill directly, so this goalkeeper rule applies only
        /// where this method is called.
        /// </summary>
        public bool HasSpecialSkill(MelvoNia.Constants.Game.EAction skill)
        {
            if (Actor.IsGoalKeeper())
                return false;

            return Actor.HasSpecialSkill(skill);
        }

        public MelvoNia.Constants.Game.ETeam SpecialSkillAvailable()
        {
            return Actor.SpecialSkillAvailable();
        }

        public void RegisterSpecialSkill(MelvoNia.Constants.Game.ETeam specialSkill)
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

        /// <summary>
        /// Stores angle, gauge and Shoot as the chosen skill on the shared PrepareSpecialSkill
        /// state. It then enters that state, with Shoot as the condition parameter, unless a
        /// special skill, shoot or pass stage is already running. It has no vanish or stun check of
        /// its own; PrepareShoot makes that check before routing here.
        /// </summary>
        public void PrepareSpecialSkillShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
        {
            if (!Team.SpecialSkillEnabled || !Actor.HasSpecialSkill(MelvoNia.Constants.Game.EAction.Shoot))
                return;

            (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).AngleBetweenDirAndGoalCenter = angleBetweenDirAndGoalCenter;
            (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).GaugePercent = gaugePercent;
            (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).SpecialSkill = MelvoNia.Constants.Game.EAction.Shoot;

            if (!IsCurrentState(EStatesId.SpecialSkill) && !IsCurrentState(EStatesId.FinishSpecialSkill)
                    && !IsCurrentState(EStatesId.PrepareShoot) && !IsCurrentState(EStatesId.Shoot) && !IsCurrentState(EStatesId.FinishShoot)
                    && !IsCurrentState(EStatesId.PreparePass) && !IsCurrentState(EStatesId.Pass) && !IsCurrentState(EStatesId.FinishPass))
            {
                SetCurrentState(EStatesId.PrepareSpecialSkill, Actor.IsReadyToPrepareSpecialSkill, MelvoNia.Constants.Game.EAction.Shoot);
            }
        }

        /// <summary>
        /// Stores destination, gauge and Pass as the chosen skill. The list of blocking states is
        /// the same as in PrepareSpecialSkillShoot, and Pass is the condition parameter.
        /// </summary>
        public void PrepareSpecialSkillPass(IAvatar passDestination, float gaugePercent, bool center)
        {
            if (IsVanished() || IsStunned())
            {
                return;
            }

            if (!Team.SpecialSkillEnabled || !Actor.HasSpecialSkill(MelvoNia.Constants.Game.EAction.Pass))
                return;

            (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).PassDestination = passDestination;
            (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).GaugePercent = gaugePercent;
            (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).SpecialSkill = MelvoNia.Constants.Game.EAction.Pass;

            if (!IsCurrentState(EStatesId.SpecialSkill) && !IsCurrentState(EStatesId.FinishSpecialSkill)
                     && !IsCurrentState(EStatesId.PrepareShoot) && !IsCurrentState(EStatesId.Shoot) && !IsCurrentState(EStatesId.FinishShoot)
                     && !IsCurrentState(EStatesId.PreparePass) && !IsCurrentState(EStatesId.Pass) && !IsCurrentState(EStatesId.FinishPass))
            {
                SetCurrentState(EStatesId.PrepareSpecialSkill, Actor.IsReadyToPrepareSpecialSkill, MelvoNia.Constants.Game.EAction.Pass);
            }
        }

        public void PrepareSpecialSkillTackle(Vector3 direction)
        {
            if (IsVanished() || IsStunned())
            {
                return;
            }

            if (!Team.SpecialSkillEnabled || !Actor.HasSpecialSkill(MelvoNia.Constants.Game.EAction.Tackle))
                return;
        }

        /// <summary>
        /// There are three outcomes. Outside SpecialSkill and FinishSpecialSkill and not dribbling,
        /// it enters PrepareSpecialSkill. In SpecialSkill or while dribbling, it only updates the
        /// running skill's direction through SpecialSkill. In FinishSpecialSkill without dribbling,
        /// it only stores the values. IsDribbling includes Actor.IsDribbling, so an Actor still
        /// dribbling counts.
        /// </summary>
        public void PrepareSpecialSkillDribble(Vector3 direction)
        {
            if (IsVanished() || IsStunned())
            {
                return;
            }

            if (!Team.SpecialSkillEnabled || !Actor.HasSpecialSkill(MelvoNia.Constants.Game.EAction.Dribble))
                return;

            (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).SpecialSkill = MelvoNia.Constants.Game.EAction.Dribble;
            (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).Direction = direction;
            
            if (!IsCurrentState(EStatesId.SpecialSkill) && !IsCurrentState(EStatesId.FinishSpecialSkill) && !IsDribbling())
            {
                SetCurrentState(EStatesId.PrepareSpecialSkill, Actor.IsReadyToPrepareSpecialSkill, MelvoNia.Constants.Game.EAction.Dribble);
            }
            else if (IsCurrentState(EStatesId.SpecialSkill) || IsDribbling())
            {
                SpecialSkill(direction);
            }
        }

        /// <summary>
        /// Stores Action as the chosen skill and enters PrepareSpecialSkill unless a special skill
        /// is running or finishing; no shoot or pass states block this one.
        /// </summary>
        public void PrepareSpecialSkillAction()
        {
            if (IsVanished() || IsStunned())
            {
                return;
            }

            if (!Team.SpecialSkillEnabled || !Actor.HasSpecialSkill(MelvoNia.Constants.Game.EAction.Action))
                return;

            (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).SpecialSkill = MelvoNia.Constants.Game.EAction.Action;

            if (!IsCurrentState(EStatesId.SpecialSkill) && !IsCurrentState(EStatesId.FinishSpecialSkill))
            {
                SetCurrentState(EStatesId.PrepareSpecialSkill, Actor.IsReadyToPrepareSpecialSkill, MelvoNia.Constants.Game.EAction.Action);
            }
        }

        public void UpdatePrepareSpecialSkillAction()
        {
            Actor.PrepareSpecialSkillAction();

            foreach (IAvatarPrivate subActor in m_Actors.Values)
            {
                subActor.PrepareSpecialSkillAction();
            }
        }

        /// <summary>
        /// Passes center as false to every participant, whatever the original pass request carried.
        /// </summary>
        public void UpdatePrepareSpecialSkillPass(IAvatar passDestination, float gaugePercent)
        {
			Actor.PrepareSpecialSkillPass(passDestination, gaugePercent, false);

			foreach (IAvatarPrivate subActor in m_Actors.Values)
			{
				subActor.PrepareSpecialSkillPass(passDestination, gaugePercent, false);
			}
		}

        public void UpdatePrepareSpecialSkillShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
        {
			Actor.PrepareSpecialSkillShoot(angleBetweenDirAndGoalCenter, gaugePercent);

			foreach (IAvatarPrivate subActor in m_Actors.Values)
			{
				subActor.PrepareSpecialSkillShoot(angleBetweenDirAndGoalCenter, gaugePercent);
			}
		}

        public void UpdatePrepareSpecialSkillDribble(Vector3 direction)
        {
            Actor.PrepareSpecialSkillDribble(direction);

            foreach (IAvatarPrivate subActor in m_Actors.Values)
            {
                subActor.PrepareSpecialSkillDribble(direction);
            }
        }

        /// <summary>
        /// Replays the request recorded by the stored skill. Pass uses the stored destination and
        /// gauge with center false, Dribble its direction, Shoot its angle and gauge, and Action no
        /// arguments. Tackle, and the Count value set by RestoreFinishSpecialSkill, replay nothing.
        /// </summary>
        public void RestorePrepareSpecialSkill()
        {
            MelvoNia.Constants.Game.EAction specialSkill = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).SpecialSkill;

            switch (specialSkill)
            {
                case MelvoNia.Constants.Game.EAction.Pass:
                    {
                        IAvatar passDestination = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).PassDestination;
                        float gaugePercent = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).GaugePercent;

                        PrepareSpecialSkillPass(passDestination, gaugePercent, false);
                        break;
                    }
                case MelvoNia.Constants.Game.EAction.Dribble:
                    {
                        Vector3 direction = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).Direction;

                        PrepareSpecialSkillDribble(direction);
                        break;
                    }
                case MelvoNia.Constants.Game.EAction.Shoot:
                    {
                        float angleBetweenDirAndGoalCenter = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).AngleBetweenDirAndGoalCenter;
                        float gaugePercent = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).GaugePercent;

                        PrepareSpecialSkillShoot(angleBetweenDirAndGoalCenter, gaugePercent);
                        break;
                    }
                case MelvoNia.Constants.Game.EAction.Tackle:
                    break;

                case MelvoNia.Constants.Game.EAction.Action:
                    {
                        PrepareSpecialSkillAction();
                        break;
                    }

                default:
                    break;
            }
        }

        /// <summary>
        /// True in any of the three special skill states; the Actor is not consulted.
        /// </summary>
        public bool SpecialSkillActive()
        {
            return IsCurrentState(EStatesId.PrepareSpecialSkill) || IsCurrentState(EStatesId.SpecialSkill) || IsCurrentState(EStatesId.FinishSpecialSkill);
        }

        /// <summary>
        /// Only records the direction on the SpecialSkill state object; nothing is sent to the
        /// Actor here.
        /// </summary>
        public void SpecialSkill(Vector3 direction)
        {
            (m_InternalStates[(int)EStatesId.SpecialSkill] as AvatarDirectorSpecialSkill).Direction = direction;
        }

        /// <summary>
        /// After the participants finish and SpecialSkill End with SSParam Action is published, a
        /// stats event carrying the skill and the team enum is sent through the notifier.
        /// </summary>
        public void SpecialSkillActionDone()
        {
            Actor.SpecialSkillActionDone();

			foreach (IAvatarPrivate subActor in m_Actors.Values)
			{
				subActor.SpecialSkillActionDone();
			}    

            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.SpecialSkill;
			m_AvatarActionObservable.Event.m_SSParam = MelvoNia.Constants.Game.EAction.Action;
			m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.End;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.NotifyObserversOnEvent();

            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_SpecialSkill, false, MelvoNia.Constants.Game.EAction.Action, Team.TeamEnum);
        }

        /// <summary>
        /// Same ref chain as Shooted, but reported as SpecialSkill End with SSParam Shoot. The
        /// chain may refine the shoot type, but the type is not put into this event.
        /// </summary>
        public void SpecialSkillShootDone(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref MelvoNia.Constants.Game.EShootType shootType)
        {
            Actor.SpecialSkillShootDone(ref shootDirection, ref gaugePercent, ref time, ref shootType);

			foreach (IAvatarPrivate subActor in m_Actors.Values)
			{
				subActor.SpecialSkillShootDone(ref shootDirection, ref gaugePercent, ref time, ref shootType);
			}

			m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.SpecialSkill;
			m_AvatarActionObservable.Event.m_SSParam = MelvoNia.Constants.Game.EAction.Shoot;
			m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.End;
			m_AvatarActionObservable.Event.m_VectorParam1 = shootDirection;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.Event.m_AvatarParam = this;
			m_AvatarActionObservable.Event.m_FloatParam1 = time;
			m_AvatarActionObservable.Event.m_FloatParam2 = gaugePercent;
			m_AvatarActionObservable.NotifyObserversOnEvent();
            
            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_SpecialSkill, false, MelvoNia.Constants.Game.EAction.Shoot, Team.TeamEnum);
        }

        /// <summary>
        /// Only destination, direction and time reach the event. Gauge, minimum speed and center
        /// stay with the participants. Unlike Passed, a null destination is published as null.
        /// </summary>
        public void SpecialSkillPassDone(ref IAvatar passDestination, ref Vector3 passDirection, ref float time, ref float gaugePercent, ref float minSpeed, ref bool center)
        {
            Actor.SpecialSkillPassDone(ref passDestination, ref passDirection, ref time, ref gaugePercent, ref minSpeed, ref center);

			foreach (IAvatarPrivate subActor in m_Actors.Values)
			{
				subActor.SpecialSkillPassDone(ref passDestination, ref passDirection, ref time, ref gaugePercent, ref minSpeed, ref center);
			}

			m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.SpecialSkill;
			m_AvatarActionObservable.Event.m_SSParam = MelvoNia.Constants.Game.EAction.Pass;
			m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.End;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
			m_AvatarActionObservable.Event.m_AvatarParam = passDestination;
			m_AvatarActionObservable.Event.m_VectorParam1 = passDirection;
			m_AvatarActionObservable.Event.m_FloatParam1 = time;
			m_AvatarActionObservable.NotifyObserversOnEvent();
            
            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_SpecialSkill, false, MelvoNia.Constants.Game.EAction.Pass, Team.TeamEnum);
        }

        /// <summary>
        /// No participant is called; only the End notification and the stats event are sent.
        /// </summary>
        public void SpecialSkillDribbleDone()
        {
			m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.SpecialSkill;
			m_AvatarActionObservable.Event.m_SSParam = MelvoNia.Constants.Game.EAction.Dribble;
			m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.End;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.Event.m_AvatarParam = this;
			m_AvatarActionObservable.NotifyObserversOnEvent();
            
            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_SpecialSkill, false, MelvoNia.Constants.Game.EAction.Dribble, Team.TeamEnum);
        }

        public void SpecialSkillTackleDone()
        {
            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_SpecialSkill, false, MelvoNia.Constants.Game.EAction.Tackle, Team.TeamEnum);
        }

        /// <summary>
        /// Starts the skill on all participants with a zero direction; directions come later
        /// through UpdateSpecialSkill. SSParam is read from the PrepareSpecialSkill state, which
        /// holds the chosen skill, not from the SpecialSkill state.
        /// </summary>
        public void EnterInSpecialSkill()
        {
            Actor.SpecialSkill(Vector3.zero);

            foreach (IAvatarPrivate subActor in m_Actors.Values)
            {
                subActor.SpecialSkill(Vector3.zero);
            }

            m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.SpecialSkill;
            m_AvatarActionObservable.Event.m_SSParam = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).SpecialSkill;
            m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.Start;
            m_AvatarActionObservable.Event.m_AvatarCaller = this;
            m_AvatarActionObservable.Event.m_AvatarParam = this;
            m_AvatarActionObservable.NotifyObserversOnEvent();
        }

        /// <summary>
        /// Dispatches on the stored skill to its Done method, with zeroed ref values for the
        /// participants to fill. The Count marker and any other value send nothing. Unlike
        /// ExitFromShoot and ExitFromPass, there is no ball check before reporting.
        /// </summary>
        public void ExitFromSpecialSkill()
        {
            MelvoNia.Constants.Game.EAction specialSkill = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).SpecialSkill;

            switch (specialSkill)
            {
                case MelvoNia.Constants.Game.EAction.Pass:
                    {
                        IAvatar passDestination = null;
                        Vector3 passDirection = Vector3.zero;
                        float time = 0.0f;
                        float gaugePercent = 0.0f;
                        float minSpeed = 0.0f;
                        bool center = false;

                        SpecialSkillPassDone(ref passDestination, ref passDirection, ref time, ref gaugePercent, ref minSpeed, ref center);

                        break;
                    }
                case MelvoNia.Constants.Game.EAction.Dribble:
                    {
                        SpecialSkillDribbleDone();

                        break;
                    }
                case MelvoNia.Constants.Game.EAction.Shoot:
                    {
                        Vector3 shootDirection = Vector3.zero;
                        float gaugePercent = 0.0f;
                        float time = 0.0f;
                        MelvoNia.Constants.Game.EShootType shootType = MelvoNia.Constants.Game.EShootType.Normal;

                        SpecialSkillShootDone(ref shootDirection, ref gaugePercent, ref time, ref shootType);

                        break;
                    }

                case MelvoNia.Constants.Game.EAction.Tackle:
                    SpecialSkillTackleDone();
                    break;

                case MelvoNia.Constants.Game.EAction.Action:
                    SpecialSkillActionDone();
                    break;

                default:
                    break;
            }
        }	

        /// <summary>
        /// Applies the direction to every participant. A SpecialSkill Event notification is sent
        /// only for a dribble skill, and only when Actor.IsDribbleEvent reports one.
        /// </summary>
        public void UpdateSpecialSkill(Vector3 direction)
        {
            Actor.SpecialSkill(direction);

			foreach (IAvatarPrivate subActor in m_Actors.Values)
			{
				subActor.SpecialSkill(direction);
            }

            MelvoNia.Constants.Game.EAction specialSkill = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).SpecialSkill;
            if (specialSkill == MelvoNia.Constants.Game.EAction.Dribble && Actor.IsDribbleEvent(m_AvatarActionObservable))
            {
                m_AvatarActionObservable.Event.m_Action = AvatarActionEvent.EValue.SpecialSkill;
                m_AvatarActionObservable.Event.m_Time = AvatarActionEvent.ETime.Event;
                m_AvatarActionObservable.Event.m_AvatarCaller = this;
                m_AvatarActionObservable.NotifyObserversOnEvent();
            }
        }

        /// <summary>
        /// Writes the stored direction back unchanged through SpecialSkill, then re-enters
        /// SpecialSkill with no condition.
        /// </summary>
        public void RestoreSpecialSkill()
        {
            Vector3 direction = (m_InternalStates[(int)EStatesId.SpecialSkill] as AvatarDirectorSpecialSkill).Direction;

            SpecialSkill(direction);

            SetCurrentState(EStatesId.SpecialSkill);
        }

        /// <summary>
        /// Sets the skill marker to EAction.Count after requesting FinishSpecialSkill. Later calls
        /// of RestorePrepareSpecialSkill and ExitFromSpecialSkill then find no skill and do
        /// nothing.
        /// </summary>
        public void RestoreFinishSpecialSkill()
        {
            SetCurrentState(EStatesId.FinishSpecialSkill);
            (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as AvatarDirectorPrepareSpecialSkill).SpecialSkill = MelvoNia.Constants.Game.EAction.Count;
        }

        /// <summary>
        /// Stores the animator state and requests PlayAnimation with no readiness condition; vanish
        /// or stun block it.
        /// </summary>
        public void PlayAnimation(EAnimatorState animState)
        {
            if (IsVanished() || IsStunned())
            {
                return;
            }

            (m_InternalStates[(int)EStatesId.PlayAnimation] as AvatarDirectorPlayAnimation).AnimationState = animState;

            SetCurrentState(EStatesId.PlayAnimation);
        }

        /// <summary>
        /// True for any clip while the director is in PlayAnimation. The clip name and layer are
        /// checked on the Actor only when the director is not in that state.
        /// </summary>
        public bool IsPlayingAnimation(string animationClipName, int indexLayer)
        {
            return IsCurrentState(EStatesId.PlayAnimation) || Actor.IsPlayingAnimation(animationClipName, indexLayer);
        }

        public void EnterInPlayAnimation(EAnimatorState animState)
        {
            m_Actor.PlayAnimation(animState);

            foreach (IAvatarPrivate subActor in m_Actors.Values)
            {
                subActor.PlayAnimation(animState);
            }
        }

        /// <summary>
        /// Requests Vanish with no guard and no readiness condition; only the CanChangeNextState
        /// predicate is handed to the FSM.
        /// </summary>
        public void Vanish()
        {
            SetCurrentState(EStatesId.Vanish);
        }

        /// <summary>
        /// This is the guard most requests above check first. The Actor's own flag keeps it true
        /// even when the director is not in Vanish.
        /// </summary>
        public bool IsVanished()
        {
            return IsCurrentState(EStatesId.Vanish) || Actor.IsVanished();
        }

        /// <summary>
        /// Cancels all actions, including the sub-actors', but only the Actor is told to vanish.
        /// The notification sets no time value.
        /// </summary>
        public void EnterInVanish()
        {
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

        /// <summary>
        /// Like Vanish, Stun is requested with no guard and no readiness condition.
        /// </summary>
        public void Stun()
        {
            SetCurrentState(EStatesId.Stun);
        }

        public bool IsStunned()
        {
            return IsCurrentState(EStatesId.Stun) || Actor.IsStunned();
        }

        /// <summary>
        /// Cancels all actions, then stuns only the Actor; sub-actors are cancelled but not
        /// stunned.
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

        public void Curtsy()
        {
            SetCurrentState(EStatesId.Curtsy);
        }

        /// <summary>
        /// True in the director's Curtsy state or while the Actor reports curtsying by itself.
        /// </summary>
        public bool IsCurtsying()
        {
            return IsCurrentState(EStatesId.Curtsy) || Actor.IsCurtsying();
        }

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

        /// <summary>
        /// Behaviour setup is forwarded to the Actor only; sub-actors get no component or decorator
        /// here.
        /// </summary>
        public void SetDefaultBehaviour<ComponentClass>(AAvatarComponentBase<ComponentClass>.Builder componentBuilder)
            where ComponentClass : AAvatarComponentBase<ComponentClass>
        {
            Actor.SetDefaultBehaviour<ComponentClass>(componentBuilder);
        }

        public void DecorateBehaviour<DecoratorClass, BuilderSubclass>(AAvatarDecoratorBase<DecoratorClass>.Builder<BuilderSubclass> decoratorBuilder)
            where DecoratorClass : AAvatarDecoratorBase<DecoratorClass>
            where BuilderSubclass : AAvatarDecoratorBase<DecoratorClass>.Builder<BuilderSubclass>
        {
            Actor.DecorateBehaviour<DecoratorClass, BuilderSubclass>(decoratorBuilder);
        }

        public void DecorateBehaviour(Type decoratorBuilderType)
        {
            Actor.DecorateBehaviour(decoratorBuilderType);
        }

        /// <summary>
        /// Directors that register here get ActorChangeOwnerEvent notifications from this
        /// director's add and remove hooks.
        /// </summary>
        public void AddChangeOwnerObserver(IObjectObserver<ActorChangeOwnerEvent> observer)
        {
            m_ChangeOwnerObservable.AddObserver(observer);
        }

        public void AddAvatarActionObserver(IObjectObserver<AvatarActionEvent> observer)
        {
            m_AvatarActionObservable.AddObserver(observer);
        }

		public void ActivateSkill(MelvoNia.Constants.Game.ETeam skill, bool activate)
		{
			Actor.ActivateSkill(skill, activate);
		}

        /// <summary>
        /// FinishShoot and FinishPass are not counted, while FinishSpecialSkill is. The Actor is
        /// not consulted.
        /// </summary>
        public bool IsPerformingAction()
        {
            bool isPerformingAction = false;

            isPerformingAction |= IsCurrentState(EStatesId.PreparePass);
            isPerformingAction |= IsCurrentState(EStatesId.PrepareShoot);
            isPerformingAction |= IsCurrentState(EStatesId.Pass);
            isPerformingAction |= IsCurrentState(EStatesId.Shoot);
            isPerformingAction |= IsCurrentState(EStatesId.PrepareSpecialSkill);
            isPerformingAction |= IsCurrentState(EStatesId.SpecialSkill);
            isPerformingAction |= IsCurrentState(EStatesId.FinishSpecialSkill);

            return isPerformingAction;
        }

        /// <summary>
        /// Debug, selection and controller colour settings go to the Actor first and then to every
        /// sub-actor.
        /// </summary>
        public void DebugAvatar(MelvoNia.Constants.Debug.EAvatarCapacity debug, bool active)
        {
            Actor.DebugAvatar(debug, active);

            foreach (IAvatarPrivate subActor in m_Actors.Values)
            {
                subActor.DebugAvatar(debug, active);
            }
        }

        public void SelectPlayer(bool select)
        {
            Actor.SelectPlayer(select);

            foreach (IAvatarPrivate subActor in m_Actors.Values)
            {
                subActor.SelectPlayer(select);
            }
        }

        public void SetControllerColor(Color controllerColor)
        {
            Actor.SetControllerColor(controllerColor);

            foreach (IAvatarPrivate subActor in m_Actors.Values)
            {
                subActor.SetControllerColor(controllerColor);
            }
        }

        /// <summary>
        /// Subscribes this director to the ball's catch events; the observer callbacks below hook
        /// ProceedOwnerChange for that event type.
        /// </summary>
        public void RegisterAsBallCatcher(Ball.IBall ball)
        {
            ball.AddCatchBallObserver(this);
        }

        public void GiveBallSound()
        {
            Actor.GiveBallSound();
        }

        public Renderer BodyRenderer
        {
            get { return Actor.BodyRenderer; }
        }

        public Steering.AvatarVehicle Vehicle
        {
            get { return Actor.Vehicle; }
        }

        public JalbeVio.Anim.Mecanimator Animator
        {
            get { return Actor.Animator; }
        }

        public Transform RightFoot
        {
            get { return Actor.RightFoot; }
        }

        public Ai.AiAvatar AiBrain
        {
            get { return Actor.AiBrain; }
            set { Actor.AiBrain = value; }
        }

        public MelvoNia.Constants.Game.EPost Post
        {
            get { return Actor.Post; }
            set { Actor.Post = value; }
        }

        public Team.ITeam Team
        {
            get { return Actor.Team; }
            set { Actor.Team = value; }
        }

        public MelvoNia.Constants.Game.EAvatar AvatarEnum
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
        /// Empty string when nothing is queued, otherwise the clean type name of the queued state.
        /// </summary>
        public string NextStateName
        {
            get { return m_InternalFSM.NextState != null ? m_InternalFSM.NextState.TypeNameClean : string.Empty; }
        }

        #region IObjectObserver<CatchBallEvent> Implementation

        public void NotifyObserverAdded(IObjectObserver<CatchBallEvent> objectObserver, AObservableObject<CatchBallEvent> observableObject)
        {
            // DO NOTHING
        }

        public void NotifyObserverRemoved(IObjectObserver<CatchBallEvent> objectObserver, AObservableObject<CatchBallEvent> observableObject)
        {
            // DO NOTHING
        }

        /// <summary>
        /// Overload resolution on the event type picks the CatchBallEvent version of
        /// ProceedOwnerChange; the unregister call uses the same one.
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
        /// Rewrites a catch reported for the inner Actor so it names this director instead; catches
        /// by other avatars pass unchanged. The event object is changed in place, so anything
        /// reading it afterwards sees the director.
        /// </summary>
        private void ProceedOwnerChange(AObservableObject<CatchBallEvent> owner, CatchBallEvent evt)
        {
            if (evt.Avatar == Actor)
            {
                evt.Avatar = this;
            }
        }

        #endregion

        #region IObjectObserver<ActorChangeOwnerEvent> Implementation

        public void NotifyObserverAdded(IObjectObserver<ActorChangeOwnerEvent> objectObserver, AObservableObject<ActorChangeOwnerEvent> observableObject)
        {
            // DO NOTHING
        }

        public void NotifyObserverRemoved(IObjectObserver<ActorChangeOwnerEvent> objectObserver, AObservableObject<ActorChangeOwnerEvent> observableObject)
        {
            // DO NOTHING
        }

        /// <summary>
        /// Here overload resolution picks the ActorChangeOwnerEvent version of ProceedOwnerChange.
        /// </summary>
        public void NotifyEventRegisterNeeded(AObservableObject<ActorChangeOwnerEvent> observableObject)
        {
            observableObject.RegisterToEvent(this, ProceedOwnerChange);
        }

        public void NotifyEventUnregisterNeeded(AObservableObject<ActorChangeOwnerEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, ProceedOwnerChange);
        }

        /// <summary>
        /// An AddedToController event from an observed director drops that actor from this
        /// director, so that only its new owner holds it. Removed events need no action here.
        /// </summary>
        private void ProceedOwnerChange(AObservableObject<ActorChangeOwnerEvent> owner, ActorChangeOwnerEvent evt)
        {
            switch (evt.Value)
            {
                case ActorChangeOwnerEvent.EValue.RemovedFromController:
                    {
                        break;
                    }
                case ActorChangeOwnerEvent.EValue.AddedToController:
                    {
                        RemoveActor(evt.TargetActor);
                        break;
                    }
                default:
                    break;
            }
        }

        #endregion

        #region State Transition Functions
        /// <summary>
        /// Asks for a change only when the target is not already current, so repeated requests for
        /// the running state do nothing and do not restart it. Every overload hands
        /// CanChangeNextState to ChangeState alongside the optional condition.
        /// </summary>
        private void SetCurrentState(EStatesId stateId, ActorControllerFSM.ChangeStateConditionDelegate conditionFunc = null)
        {
            if (!IsCurrentState(stateId))
            {
                m_InternalFSM.ChangeState(m_InternalStates[(int)stateId], conditionFunc, CanChangeNextState);
            }
        }

        private void SetCurrentState(ActorControllerState state, ActorControllerFSM.ChangeStateConditionDelegate conditionFunc)
        {
            if (m_InternalFSM.CurrentState != state)
            {
                m_InternalFSM.ChangeState(state, conditionFunc, CanChangeNextState);
            }
        }

        /// <summary>
        /// Variant used by the special skill requests, which pass the chosen skill as the parameter
        /// for Actor.IsReadyToPrepareSpecialSkill.
        /// </summary>
        private void SetCurrentState(EStatesId stateId, ActorControllerFSM.ChangeStateConditionDelegateWithParam conditionFunc, object conditionParam)
        {
            if (!IsCurrentState(stateId))
            {
                m_InternalFSM.ChangeState(m_InternalStates[(int)stateId], conditionFunc, conditionParam, CanChangeNextState);
            }
        }

        private void SetCurrentState(ActorControllerState state, ActorControllerFSM.ChangeStateConditionDelegateWithParam conditionFunc, object conditionParam)
        {
            if (m_InternalFSM.CurrentState != state)
            {
                m_InternalFSM.ChangeState(state, conditionFunc, conditionParam, CanChangeNextState);
            }
        }

        /// <summary>
        /// Writes the queue directly, with no condition and no CanChangeNextState check.
        /// </summary>
        private void SetNextState(EStatesId stateId)
        {
            m_InternalFSM.NextState = m_InternalStates[(int)stateId];
        }

        private void SetNextState(ActorControllerState state)
        {
            m_InternalFSM.NextState = state;
        }

        public bool IsCurrentState(EStatesId stateId)
        {
            return m_InternalFSM.CurrentState == m_InternalStates[(int)stateId];
        }

        public bool IsNextState(EStatesId stateId)
        {
            return m_InternalFSM.NextState == m_InternalStates[(int)stateId];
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
        /// Predicate handed to ChangeState for a candidate state. Move and Idle are always refused.
        /// During Tackle, PrepareShoot and Shoot are refused. During Dribble, another Dribble is
        /// refused. During any shoot or pass stage, Dribble, PreparePass and PrepareShoot are
        /// refused. For example, current Shoot with candidate PreparePass gives false, while
        /// candidate Tackle gives true.
        /// </summary>
        private bool CanChangeNextState(ActorControllerState state)
        {
            bool canChangeResult = true;

            // With a null candidate or no current state the switch is skipped. A null candidate
            // then passes the Move and Idle tests below and yields true.
            if (state != null && m_InternalFSM.CurrentState != null)
            {
                switch((EStatesId)(m_InternalFSM.CurrentState as ActorControllerState).StateIdentifier)
                {
                    case EStatesId.Tackle:
                    {
                        canChangeResult &= CanChangeNextStateAfterTackle((EStatesId)state.StateIdentifier);
                        break;
                    }
                    case EStatesId.Dribble:
                    {
                        canChangeResult &= CanChangeNextStateAfterDribble((EStatesId)state.StateIdentifier);
                        break;
                    }
                    case EStatesId.PrepareShoot:
                    case EStatesId.Shoot:
                    case EStatesId.FinishShoot:
                    case EStatesId.PreparePass:
                    case EStatesId.Pass:
                    case EStatesId.FinishPass:
                        canChangeResult &= (state.StateIdentifier != (int)EStatesId.Dribble);
						canChangeResult &= (state.StateIdentifier != (int)EStatesId.PreparePass);
						canChangeResult &= (state.StateIdentifier != (int)EStatesId.PrepareShoot);
                        break;

                    default:
                        break;
                }
            }

            // These two tests run after the switch for every current state, so this predicate
            // never allows Move or Idle, whatever state the avatar is in.
            canChangeResult &= (state != m_InternalStates[(int)EStatesId.Move]);
            canChangeResult &= (state != m_InternalStates[(int)EStatesId.Idle]);

            return canChangeResult;
        }

        /// <summary>
        /// Refuses only PrepareShoot and Shoot after a tackle; every other candidate, including
        /// another Tackle, passes this step.
        /// </summary>
        private bool CanChangeNextStateAfterTackle(EStatesId stateId)
        {
            switch (stateId)
            {
                case EStatesId.PrepareShoot:
                case EStatesId.Shoot:
                    return(false);
                default:
                    return(true);
            }
        }

        /// <summary>
        /// Refuses only a second Dribble while dribbling; a dribble special skill runs in its own
        /// states and is not caught here.
        /// </summary>
        private bool CanChangeNextStateAfterDribble(EStatesId stateId)
        {
            switch (stateId)
            {
                case EStatesId.Dribble:
                    return(false);
                default:
                    return(true);
            }
        }
        #endregion

        /// <summary>
        /// Expects exactly two arguments: the hit Avatar and a boxed Vector3 direction; anything
        /// else is ignored. The type test uses GetType equality, so a subclass of Avatar does not
        /// match. Only a hit on this director's own actor calls FallOnContact, which still applies
        /// the vanish and stun guards.
        /// </summary>
        private void AvatarHitByBall(object[] args)
        {
            if (args == null || args.Length != 2)
            {
                return;
            }

            if (args[0].GetType() == typeof(Avatar) && (Avatar)args[0] == m_Actor)
            {
                FallOnContact((Vector3)args[1]);
            }
        }
    }
}
