/*
 * Controller over an avatar that reads and writes name, height and controlled state straight
 * through to the controlled avatar's Actor, keeping no copy of its own.
 */
using Sports.Actor;


namespace Sports.Avatar
{
    abstract public class AAvatarControllerBase<RealType, AvatarType>: AActorControllerBase<RealType, AvatarType>, IActorBase, IAvatar where RealType : AAvatarControllerBase<RealType, AvatarType>, IActorBase, IAvatar where AvatarType : AAvatarBase<AvatarType>, IActorBase, IAvatar
    {
        protected AAvatarControllerBase(AvatarType avatar, int statesCount):base(avatar, statesCount)
        {
            
        }

        /// <summary>
        /// The controlled avatar's data.
        /// </summary>
        public string AvatarName
        {
            // Values are not cached, so a change made here is seen at once by the avatar itself.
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
            get { return Actor.IsControlled; }
            set { Actor.IsControlled = value; }
        }
    }
}
