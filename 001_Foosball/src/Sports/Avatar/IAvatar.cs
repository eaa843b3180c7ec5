using Sports.Actor;

namespace Sports.Avatar
{
    /// <summary>
    /// An actor that plays a sport: a player's avatar, its controller or director, or a proxy.
    /// </summary>
    public interface IAvatar : IActorBase
    {
        string AvatarName { get; set; }
        double Height { get; set; }

        /// <summary>
        /// True while a human player controls the avatar.
        /// </summary>
        bool IsControlled { get; set; }
    }
}
