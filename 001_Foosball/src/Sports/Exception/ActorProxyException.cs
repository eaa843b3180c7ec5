/*
 * Exception whose message names the interface type that received an untranslated call.
 */
using System;

namespace Sports.Exception
{
	public class ActorProxyException : System.Exception
	{
		public ActorProxyException(Type interfaceType) : base("Sports.Actor.Proxy - " + interfaceType.ToString() + " : Try to call a non-translated message.")
		{
		}
	}
}
