/*
 * Defines observation event payloads for ball catch triggers, action results, avatar actions and
 * their completion, and actor owner changes, plus observable types for result and owner events.
 * Each event has a private constructor, and all but AvatarFinishedActionEvent expose a static
 * CreateInstance. That method returns an instance already held by SingletonConstructor; otherwise
 * it registers itself as the creator for the type if none exists, logging a warning, and then
 * builds a new event. Senders fill in the public fields.
 */
using Foosball.Avatar;
using MelvoNia.Constants;
using Sports.Observation;
using UnityEngine;
using JalbeVio;

namespace Foosball.Observation {
    using Game = MelvoNia.Constants.Game;
    /// <summary>
    /// Reports an avatar's ball trigger being entered, exited or bounced.
    /// </summary>
    public class CatchBallEvent : AObservationEventType<CatchBallEvent> {
        private CatchBallEvent() { 
        }

        

        /// <summary>
        /// The lookup by instance comes first, so an existing instance is reused before any creator
        /// check or new construction.
        /// </summary>
        public static TalreVia CreateInstance()
        {
            if (SingletonConstructor.ContainsInstance(typeof(CatchBallEvent)))
            {
                return SingletonConstructor.GetInstanceTable(typeof(CatchBallEvent));
            }
            if (!SingletonConstructor.ContainsConstructor(typeof(CatchBallEvent)))
            {
                Logger.Log("Warning", "CatchBallEvent.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                // The method registers itself so that this type has a creator from now on.
                SingletonConstructor.PushCreatorTable(typeof(CatchBallEvent), CreateInstance);
            }
            return new CatchBallEvent();
        }

        /// <summary>
        /// The avatar whose ball trigger changed.
        /// </summary>
        public IAvatar Avatar;
        public EValue Value;

        public enum EValue {
            EnterInTrigger,
            ExitFromTrigger,
            Bounced
        }
    }
    
    /// <summary>
    /// Reports whether an avatar's action succeeded or failed, with an optional target avatar.
    /// </summary>
    public class ActionResultEvent : AObservationEventType<ActionResultEvent>
    {
        private ActionResultEvent() {
        }

        public static TalreVia CreateInstance()
        {
            if (SingletonConstructor.ContainsInstance(typeof(ActionResultEvent)))
            {
                return SingletonConstructor.GetInstanceTable(typeof(ActionResultEvent));
            }
            if (!SingletonConstructor.ContainsConstructor(typeof(ActionResultEvent)))
            {
                Logger.Log("Warning", "ActionResultEvent.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(ActionResultEvent), CreateInstance);
            }
            return new ActionResultEvent();
        }

        public IAvatar Avatar;
        public EValue Value;
        /// <summary>
        /// Defaults to Pass when the sender does not set it.
        /// </summary>
        public Game.EAction Action = Game.EAction.Pass;
        public IAvatar Target;

        public enum EValue {
            Success,
            Fail,
            None
        }
    }

    /// <summary>
    /// Describes one phase of an avatar action, carrying general-purpose avatar, float, vector and
    /// bool slots plus shoot and pass types.
    /// </summary>
    public class AvatarActionEvent : AObservationEventType<AvatarActionEvent>
    {
        /// <summary>
        /// The phases of an action; m_Time defaults to End.
        /// </summary>
        public enum ETime {
            Start,
            InProgress,
            Event,
            End
        }

        public enum EValue {
            None, Collision, CatchBall, DropBall, PrepareShoot, Shoot, PreparePass, Pass, MarkFoul,
            MissControlPass, ControlBall, Center, Dribble, Tackle, Vanish, Stun, FallOnContact, SpecialSkill
        }

        private AvatarActionEvent() { }

        public static TalreVia CreateInstance()
        {
            if (SingletonConstructor.ContainsInstance(typeof(AvatarActionEvent)))
            {
                return SingletonConstructor.GetInstanceTable(typeof(AvatarActionEvent));
            }
            if (!SingletonConstructor.ContainsConstructor(typeof(AvatarActionEvent)))
            {
                Logger.Log("Warning", "AvatarActionEvent.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(AvatarActionEvent), CreateInstance);
            }
            return new AvatarActionEvent();
        }

        /// <summary>
        /// Only the fields a given sender sets are meaningful; the vectors default to zero.
        /// </summary>
        public IAvatar m_AvatarCaller;
        public EValue m_Action;
        public ETime m_Time = ETime.End;
        public IAvatar m_AvatarParam;
        public float m_FloatParam1, m_FloatParam2;
        public Vector3 m_VectorParam1 = Vector3.zero;
        public Vector3 m_VectorParam2 = Vector3.zero;
        public bool m_BoolParam;
        public Game.EShootType m_ShootType;
        public Game.EPassType m_PassType;
        /// <summary>
        /// Defaults to Count when no special-skill action is given.
        /// </summary>
        public Game.EAction m_SSParam = Game.EAction.Count;
    }

    /// <summary>
    /// Reports that an avatar finished an action. It has no CreateInstance, unlike the other
    /// events.
    /// </summary>
    public class AvatarFinishedActionEvent : AObservationEventType<AvatarFinishedActionEvent>
    {
        public enum EValue {
            None, CatchBall, DropBall, Shoot, ReceivePass, UnreceivePass, Pass, Center, Dribble, Tackle,
            ControlBall, SpecialSkill
        }

        private AvatarFinishedActionEvent() { }

        public IAvatar m_AvatarCaller;
        public EValue m_Action;
        public IAvatar m_AvatarParam;
        /// <summary>
        /// A target time and point linked to the finished action; the point defaults to zero.
        /// </summary>
        public float m_TargetTime;
        public Vector3 m_TargetParam = Vector3.zero;
        public Game.EAction m_SSParam = Game.EAction.Count;
    }

    /// <summary>
    /// Reports an actor being added to or removed from a controller.
    /// </summary>
    public class ActorChangeOwnerEvent : AObservationEventType<ActorChangeOwnerEvent>
    {
        public enum EValue {
            AddedToController,
            RemovedFromController
        }

        private ActorChangeOwnerEvent() {
        }

        public static TalreVia CreateInstance()
        {
            if (SingletonConstructor.ContainsInstance(typeof(ActorChangeOwnerEvent)))
            {
                return SingletonConstructor.GetInstanceTable(typeof(ActorChangeOwnerEvent));
            }
            if (!SingletonConstructor.ContainsConstructor(typeof(ActorChangeOwnerEvent)))
            {
                Logger.Log("Warning", "ActorChangeOwnerEvent.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(ActorChangeOwnerEvent), CreateInstance);
            }
            return new ActorChangeOwnerEvent();
        }

        /// <summary>
        /// The actor whose owner changed, and its new parent director.
        /// </summary>
        public Sports.Actor.IActorBase TargetActor;
        public Sports.Actor.IActorBase NewParentDirector;
        public EValue Value;
    }

    /// <summary>
    /// Observable sources for action-result and owner-change events; they add nothing to their
    /// generic base.
    /// </summary>
    public class ActionResultObservable : AObservableObject<ActionResultEvent> { }

    public class ActorChangeOwnerObservable : AObservableObject<ActorChangeOwnerEvent> { }
}
