/*
 * Avatar view of a proxied actor: it inherits position, naming and update forwarding from
 * AActorProxy, but every IAvatar property, whether read or written, throws an ActorProxyException
 * carrying the proxy's interface type. A director holding such a proxy can update the wrapped
 * actor but must not query avatar data through it. The class is concrete with a public
 * parameterless constructor, which ActorProxyFactory needs for its new() constraint.
 */
using Sports.Actor;
using Sports.Exception;
using JalbeVio;
using UnityEngine;

namespace Sports.Avatar
{
    public class AAvatarProxy<AvatarInterface, ToProxyInterface> : AActorProxy<AvatarInterface, ToProxyInterface>, IAvatar where AvatarInterface: IAvatar, IActorBase where ToProxyInterface: IActorBase
    {
        public AAvatarProxy():base()
        {

        }

        #region IAvatar implementation
        public int Age
        {
            get
            {
                // s_InterfaceType is typeof(AvatarInterface), so the exception names the interface
                // the proxy poses as, not the wrapped actor's interface.
                throw new ActorProxyException(s_InterfaceType);
            }
            set
            {
                throw new ActorProxyException(s_InterfaceType);
            }
        }

        public double Weight
        {
            get
            {
                throw new ActorProxyException(s_InterfaceType);
            }
            set
            {
                throw new ActorProxyException(s_InterfaceType);
            }
        }

        public double Height
        {
            get
            {
                throw new ActorProxyException(s_InterfaceType);
            }
            set
            {
                throw new ActorProxyException(s_InterfaceType);
            }
        }

        public int Birthday
        {
            get
            {
                throw new ActorProxyException(s_InterfaceType);
            }
            set
            {
                throw new ActorProxyException(s_InterfaceType);
            }
        }

        public string AvatarName
        {
            get
            {
                throw new ActorProxyException(s_InterfaceType);
            }
            set
            {
                throw new ActorProxyException(s_InterfaceType);
            }
        }

        public bool Male
        {
            get
            {
                throw new ActorProxyException(s_InterfaceType);
            }
            set
            {
                throw new ActorProxyException(s_InterfaceType);
            }
        }

        /// <summary>
        /// Setters throw too, so even writing the controlled state through a proxy fails.
        /// </summary>
        public bool IsControlled
        {
            get
            {
                throw new ActorProxyException(s_InterfaceType);
            }
            set
            {
                throw new ActorProxyException(s_InterfaceType);
            }
        }

        #endregion
    }
}
