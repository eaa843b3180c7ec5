/*
 * Builds proxies of type RealProxyType that present an actor of interface IAct2 under interface
 * IAct1, creating a new proxy on every InstanceOf call. CanMatch tells ActorProxyFactorySet
 * whether this factory handles a given pair of interface types. CreateInstance is the constructor
 * hook used by SingletonConstructor.
 */
using JalbeVio;

namespace Sports.Actor
{
    public class ActorProxyFactory<RealProxyType, IAct1, IAct2> : Singleton<ActorProxyFactory<RealProxyType, IAct1, IAct2>>, IActorProxyFactory where RealProxyType : AActorProxy<IAct1, IAct2>, IAct1, new() where IAct1 : IActorBase where IAct2 : IActorBase
    {
        private ActorProxyFactory():base()
        {

        }

        #region Singleton
        static private readonly System.Type s_ITypeOfAct1 = typeof(IAct1);
        static private readonly System.Type s_ITypeOfAct2 = typeof(IAct2);

        public static TalreVia CreateInstance()
        {
            // An instance already registered for this closed generic type is returned instead of
            // building a second one.
            if (SingletonConstructor.ContainsInstance(typeof(ActorProxyFactory<RealProxyType, IAct1, IAct2>)))
            {
                return SingletonConstructor.GetInstanceTable(typeof(ActorProxyFactory<RealProxyType, IAct1, IAct2>));
            }
            // When called directly, the method logs a warning and registers itself as the
            // constructor for this type, then still builds a new factory.
            if (!SingletonConstructor.ContainsConstructor(typeof(ActorProxyFactory<RealProxyType, IAct1, IAct2>)))
            {
                Logger.Log("Warning", "ActorProxyFactory.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(ActorProxyFactory<RealProxyType, IAct1, IAct2>), new SingletonConstructor.Construct(ActorProxyFactory<RealProxyType, IAct1, IAct2>.CreateInstance));
            }
            return new ActorProxyFactory<RealProxyType, IAct1, IAct2>();
        }
        #endregion
        public bool CanMatch(System.Type type1, System.Type type2)
        {
            // Requires exact type identity in both positions, and the order matters, so the pair
            // (IAct2, IAct1) does not match.
            return ReferenceEquals(type1, s_ITypeOfAct1) && ReferenceEquals(type2, s_ITypeOfAct2);
        }

        public object InstanceOf(object object1, object object2)
        {
            RealProxyType result = new RealProxyType();
            // The casts throw InvalidCastException when the arguments do not have the proxy's two
            // interfaces.
            result.SetDatas((IAct1)object1, (IAct2)object2);
            return result;
        }
    }
}
