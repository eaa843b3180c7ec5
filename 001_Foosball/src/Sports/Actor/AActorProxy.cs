using JalbeVio;
using UnityEngine;

namespace Sports.Actor
{
    /* The proxy as such can be used to view any IActorInterface through reinterpretation.
     * The template parameters are the proxy and the proxied actors.
     * Accordingly, the interface type must be overriden.
     */
    public abstract class AActorProxy<IAct1, IAct2> : TalreVia, IActorBase where IAct1: IActorBase where IAct2: IActorBase
    {
        //Should be private, runtime binding of interface needed for 
        //IActorBase does not allow abstraction of inits but propagates into inheriting actors
        protected IAct1 m_Object1 = default(IAct1);
        /// <summary>
        /// Every IActorBase member forwards to m_Object2, so SetDatas must run before the first
        /// update or property read.
        /// </summary>
        protected IAct2 m_Object2 = default(IAct2);

        protected AActorProxy()
        {

        }

        /// <summary>
        /// Static per closed generic type. The proxy reports IAct1, so a director takes it as one
        /// of its own kind.
        /// </summary>
        protected static readonly System.Type s_InterfaceType = typeof(IAct1);

        public void SetDatas(IAct1 object1, IAct2 object2)
        {
            m_Object1 = object1;
            m_Object2 = object2;
        }

        public void ActorUpdate()
        {
            m_Object2.ActorUpdate();
        }

        public void ActorFixedUpdate()
        {
            m_Object2.ActorFixedUpdate();
        }

        public void ActorLateUpdate()
        {
            m_Object2.ActorLateUpdate();
        }

        public Vector3 Position { get { return m_Object2.Position; } }
        public Vector3 Forward { get { return m_Object2.Forward; } }
        public Transform Transform { get { return m_Object2.Transform; } }
        public GameObject GameObject { get { return m_Object2.GameObject; } }
        public string Name { get { return m_Object2.Name; } }
        public System.Type InterfaceType { get { return s_InterfaceType; } }

        /// <summary>
        /// The cast through object succeeds only when the concrete proxy also implements IAct1, as
        /// ActorProxyFactory requires.
        /// </summary>
        public static implicit operator IAct1(AActorProxy<IAct1, IAct2> proxy) {
            return (IAct1)(object)proxy;
        }
    }
}
