/*
 * Keeps a set of child actors under one director actor and runs their update, fixed update and
 * late update right after its own. An actor whose InterfaceType is exactly the director's
 * interface type is stored as it is; any other actor is wrapped by a proxy from
 * ActorProxyFactorySet, so the director always holds values of its own interface. Adds are either
 * immediate or queued in m_ActorsToAdd until FlushAdd runs. Removals are always queued and applied
 * in ActorLateUpdate after every child has updated. Subclasses react to membership changes through
 * the two abstract hooks.
 */
using JalbeVio;
using System.Collections.Generic;

namespace Sports.Actor
{
    public abstract class AActorDirectorTyped<RealType, ActorType, ActorInterface, ActorComponentInterface> : AActorControllerTyped<RealType, ActorType, ActorInterface, ActorComponentInterface>, IActorBase where RealType : AActorDirectorTyped<RealType, ActorType, ActorInterface, ActorComponentInterface>, ActorInterface where ActorType : AActorTyped<ActorType, ActorInterface, ActorComponentInterface>, ActorInterface where ActorInterface : IActorBase where ActorComponentInterface : IActorComponent
    {
        /// <summary>
        /// Set by FlushAdd(true) and cleared at the end of the next ActorLateUpdate, which then
        /// merges the pending adds.
        /// </summary>
        private bool m_FlushAdd;
        
        /// <summary>
        /// Keyed by the object the caller passed in, so RemoveActor and the duplicate checks work
        /// with the caller's reference; the value is that object or the proxy wrapping it.
        /// </summary>
        protected Dictionary<IActorBase, ActorInterface> m_Actors;
        protected Dictionary<IActorBase, ActorInterface> m_ActorsToAdd;
        protected List<IActorBase> m_ActorsToRemove;

        public AActorDirectorTyped(ActorType actor, int statesCount) : base(actor, statesCount)
        {
            m_Actors = new Dictionary<IActorBase,ActorInterface>();
            m_ActorsToAdd = new Dictionary<IActorBase, ActorInterface>();
            m_ActorsToRemove = new List<IActorBase>();

            m_FlushAdd = false;
        }

        /// <summary>
        /// Shorthand for an immediate add: the actor joins m_Actors and ActorAddedToDirector fires
        /// before this returns.
        /// </summary>
        public void AddActor(ActorInterface actor)
        {
            AddActor<ActorInterface>(actor, true);
        }

        public void AddActor(ActorInterface actor, bool immediateAdd)
        {
            AddActor<ActorInterface>(actor, immediateAdd);
        }

        public void AddActor<TargetActorInterface>(TargetActorInterface actor, bool immediateAdd) where TargetActorInterface : IActorBase
        {
            // Type objects are compared by reference, so only an exact match of interface types
            // skips the proxy; a derived or related interface still goes through proxy lookup.
            if (ReferenceEquals(actor.InterfaceType, AActorControllerTyped<RealType, ActorType, ActorInterface, ActorComponentInterface>.s_InterfaceType))
            {
                if (!immediateAdd)
                {
                    // A deferred add is ignored when the actor is already pending or already a
                    // member, so queueing it twice keeps a single entry.
                    if (!m_ActorsToAdd.ContainsKey(actor) && !m_Actors.ContainsKey(actor))
                    {
                        // The cast goes through object because a generic argument cannot be cast
                        // to ActorInterface directly; the type check above is what makes this cast
                        // expected to hold.
                        m_ActorsToAdd.Add(actor, (ActorInterface)(object)actor);
                    }
                }
                else if (!m_Actors.ContainsKey(actor))
                {
                    m_Actors.Add(actor, (ActorInterface)(object)actor);
                    ActorAddedToDirector(actor);
                }
            }
            else
            {
                // Looks for a factory that maps the director's interface to the actor's.
                // InstanceOf below receives this director as its first object and the actor as its
                // second, and AActorProxy forwards updates to that second object.
                IActorProxyFactory proxy = ActorProxyFactorySet.FindProxy(AActorControllerTyped<RealType, ActorType, ActorInterface, ActorComponentInterface>.s_InterfaceType, actor.InterfaceType);

                if (proxy != null)
                {
                    ActorInterface wrapped = (ActorInterface)proxy.InstanceOf(this, actor);

                    if (!immediateAdd)
                    {
                        if (!m_ActorsToAdd.ContainsKey(actor) && !m_Actors.ContainsKey(actor))
                        {
                            m_ActorsToAdd.Add(actor, wrapped);
                        }
                    }
                    else if (!m_Actors.ContainsKey(actor))
                    {
                        m_Actors.Add(actor, wrapped);
                        ActorAddedToDirector(actor);
                    }
                }
                else
                {
                    // Without a matching factory the actor is not added at all, and only the
                    // assertion reports it.
                    Scene.CheckAssertion(false, "No proxy found to match " + typeof(TargetActorInterface).ToString() + " with " + typeof(ActorInterface).ToString());
                }
            }

        }

        /// <summary>
        /// Only current members are queued, so an actor still waiting in m_ActorsToAdd is not
        /// affected; the removal takes effect at the end of the next ActorLateUpdate.
        /// </summary>
        public void RemoveActor(IActorBase actor)
        {
            if(m_Actors.ContainsKey(actor))
            {
                m_ActorsToRemove.Add(actor);
            }
        }

        public override void ActorUpdate()
        {
            base.ActorUpdate();
            // m_Actors is enumerated here, so it must not change during a child's update. That is
            // why removals are queued, and why adds made from inside an update should use
            // immediateAdd false.
            foreach (IActorBase item in m_Actors.Keys)
            {
                item.ActorUpdate();
            }
        }


        public override void ActorFixedUpdate()
        {
            base.ActorFixedUpdate();
            foreach (IActorBase item in m_Actors.Keys)
            {
                item.ActorFixedUpdate();
            }
        }

        public override void ActorLateUpdate()
        {
            base.ActorLateUpdate();
            foreach (IActorBase item in m_Actors.Keys)
            {
                item.ActorLateUpdate();
            }
            // Removals run after every child's late update, so an actor removed during a frame
            // still receives all three updates of that frame.
            foreach (IActorBase item in m_ActorsToRemove)
            {
                m_Actors.Remove(item);
                ActorRemovedFromDirector(item);
            }
            m_ActorsToRemove.Clear();

            // Pending adds merge only after removals. For example, if FlushAdd(true) is called
            // during frame N, the queued actors enter m_Actors at the end of frame N's late
            // update, so their first ActorUpdate is in frame N+1.
            if (m_FlushAdd)
            {
                m_FlushAdd = false;

                foreach (IActorBase item in m_ActorsToAdd.Keys)
                {
                    // An actor can be both pending and a member if it was queued and then added
                    // immediately; in that case the existing member entry is kept.
                    if (!m_Actors.ContainsKey(item))
                    {
                        m_Actors.Add(item, m_ActorsToAdd[item]);
                        ActorAddedToDirector(item);
                    }
                }

                m_ActorsToAdd.Clear();
            }
        }

        public void FlushAdd()
        {
            FlushAdd(false);
        }

        /// <summary>
        /// With atNextTurn false the pending actors are merged now, using the same duplicate check
        /// as the late update path.
        /// </summary>
        public void FlushAdd(bool atNextTurn)
        {
            if(atNextTurn)
            {
                m_FlushAdd = true;
            }
            else
            {
                foreach (IActorBase item in m_ActorsToAdd.Keys)
                {
                    if (!m_Actors.ContainsKey(item))
                    {
                        m_Actors.Add(item, m_ActorsToAdd[item]);
                        ActorAddedToDirector(item);
                    }
                }

                m_ActorsToAdd.Clear();
            }
        }

        /// <summary>
        /// Called after the actor is inserted into m_Actors, with the caller's original reference
        /// rather than any proxy.
        /// </summary>
        protected abstract void ActorAddedToDirector(IActorBase actor);
        protected abstract void ActorRemovedFromDirector(IActorBase actor);
    }
    
}
