/*
 * Director over an avatar: on top of AActorDirectorTyped's handling of child actors, it forwards
 * name, height and controlled state to the directed avatar's Actor. These values therefore always
 * come from the avatar rather than from the director.
 */
using Sports.Actor;

namespace Sports.Avatar
{
    public abstract class AAvatarDirectorTyped<Subtype, AvatarType, AvatarInterface, ComponentInterface> : AActorDirectorTyped<Subtype, AvatarType, AvatarInterface, ComponentInterface>, IActorBase, IAvatar where Subtype : AAvatarDirectorTyped<Subtype, AvatarType, AvatarInterface, ComponentInterface>, AvatarInterface where AvatarType : AAvatarTyped<AvatarType, AvatarInterface, ComponentInterface>, AvatarInterface where AvatarInterface : IActorBase, IAvatar where ComponentInterface : IActorComponent
        {
            protected AAvatarDirectorTyped(AvatarType avatar, int statesCount) : base(avatar, statesCount)
            {
            
            }

            /// <summary>
            /// The directed avatar's data.
            /// </summary>
            public string AvatarName
            {
                get { return Actor.AvatarName; }
                set { Actor.AvatarName = value; }
            }

            public double Height
            {
                get { return Actor.Height; }
                set { Actor.Height = value; }
            }

            public bool IsControlled
            {
                // Only the director's own avatar is affected; the child actors it directs keep
                // their own controlled state.
                get { return Actor.IsControlled; }
                set { Actor.IsControlled = value; }
            }
        }
}
