namespace Futvolley.Constants
{
    /// <summary>
    /// The actions an avatar is asked whether it can succeed from where it stands (see
    /// AvatarController.ActionCanBeSucceeded).
    /// </summary>
    public enum EAvatarAction
    {
        /// <summary>
        /// Sending back a shot ball last touched by the other team.
        /// </summary>
        Counter = 0,
    }

    /// <summary>
    /// The ways the avatar controller can meet the ball, one slot each in its contact-frame and
    /// launch-point tables. The first five keep the values of Avatar.EPassShootType (the animator's
    /// pass-shoot types), so the avatar's chosen type indexes the same slot; Counter, Smash and
    /// SmashFeet follow them. Count sizes the tables.
    /// </summary>
    public enum EPassShootType
    {
        HeadHigh = 0,
        HeadLow,
        FootHigh,
        FootLow,
        FootSlide,
        Counter,
        Smash,
        SmashFeet,
        Count
    }
}
