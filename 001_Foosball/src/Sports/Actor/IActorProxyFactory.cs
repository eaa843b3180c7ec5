namespace Sports.Actor
{
    /// <summary>
    /// Builds proxies that show an actor of one interface as an actor of another
    /// (see ActorProxyFactory and ActorProxyFactorySet).
    /// </summary>
    public interface IActorProxyFactory
    {
        /// <summary>
        /// True when the factory shows an actor of interface type2 as one of interface type1.
        /// </summary>
        bool CanMatch(System.Type type1, System.Type type2);

        /// <summary>
        /// A new proxy through which object1 sees object2.
        /// </summary>
        object InstanceOf(object object1, object object2);
    }
}//namespace Sports.Actor
