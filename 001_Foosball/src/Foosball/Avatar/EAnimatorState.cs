namespace Foosball.Avatar
{
    /// <summary>
    /// States of the avatar's animator. The value is written as is into the animator's state
    /// parameter, so the real states run from 0 to 8 and Count = 9 comes after them. None (-1)
    /// stands for no state.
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
        Count = 9
    }
}
