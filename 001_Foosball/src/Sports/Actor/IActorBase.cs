using UnityEngine;

namespace Sports.Actor
{
    /// <summary>
    /// The non virtual interface of every actor: the real actors (AActorBase, AActorTyped), the
    /// controllers and directors that drive one, and the proxies that show an actor as another.
    /// A director ticks its actors through it and matches proxies by InterfaceType.
    /// </summary>
    public interface IActorBase
    {
        void ActorUpdate();
        void ActorFixedUpdate();
        void ActorLateUpdate();

        Vector3 Position { get; }
        Vector3 Forward { get; }
        Transform Transform { get; }
        GameObject GameObject { get; }
        string Name { get; }

        /// <summary>
        /// The interface the actor is seen through, not its runtime type.
        /// </summary>
        System.Type InterfaceType { get; }
    }
}//namespace Sports.Actor
