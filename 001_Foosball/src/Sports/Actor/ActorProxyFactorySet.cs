/*
 * Holds every registered proxy factory in a static list and answers each lookup with the first
 * factory, in registration order, whose CanMatch accepts the pair of types; a null result means
 * none matched.
 */
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;

namespace Sports.Actor
{
    public static class ActorProxyFactorySet
    {
        private static readonly List<IActorProxyFactory> m_Proxies = new List<IActorProxyFactory>();

        public static void AddActorControllerProxyToSet(IActorProxyFactory proxy)
        {
            if (!Scene.CheckAssertion(proxy, "Try to add null to proxy set"))
            {
                return;
            }

            // Duplicates are not filtered, so a factory added twice is listed twice, and the
            // earliest matching factory is the one returned.
            m_Proxies.Add(proxy);
        }

        public static IActorProxyFactory FindProxy(System.Type type1, System.Type type2)
        {
            foreach (IActorProxyFactory proxy in m_Proxies)
            {
                if (proxy.CanMatch(type1, type2))
                    return proxy;
            }
            return null;
        }
    }
}
