namespace Metegol.Avatar
{
    /// <summary>
    /// Values of the Animator's state integer, set by AvatarComponentStandard.SetAnimatorState.
    /// Real states run from 0 to 8, with Count = 9 after them; None (-1) clears the state.
    /// </summary>
    public enum EAnimatorState
    {
        None = -1,
        Idle = 0,
        Move = 1,
        Pass = 2,
        ControlBall = 3,
        Shoot = 4,
        Tackle = 5,
        FallOnContact = 6,
        Dribble = 7,
        SpecialSkill = 8,
        /// <summary>
        /// Count must stay last and equal the number of non-negative states.
        /// </summary>
        Count = 9
    }
}
