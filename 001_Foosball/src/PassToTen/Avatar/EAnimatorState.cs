/*
 * Lists animator states. Idle through SpecialSkill take 0 to 8, None is -1, and Count is 9. The
 * Fake... entries run from -2 down to -40 below None.
 */
namespace PassToTen.Avatar
{
    public enum EAnimatorState
    {
        /// <summary>
        /// Every Fake entry is negative, so a test for value &gt;= 0 separates them from the real
        /// action states.
        /// </summary>
        FakeIdleCurtsy = -40,
        FakeRunTackle = -39,
        FakeIdleJoy = -38,
        FakeDribbleIntentional = -37,
        FakeSSIntentional = -36,
        FakeFallBackCrush = -35,
        FakePerfume = -34,
        FakeTraining = -33,
        FakeTalk = -32,
        FakeYes = -31,
        FakeJoggingWithBall = -30,
        FakeNo = -29,
        FakeFist = -28,
        FakeDefinitlyNo = -27,
        FakeShrug = -26,
        FakeJuggles = -25,
        FakeIdleForGK = -24,
        FakeTannedDribble = -23,
        FakeReceiveBall = -22,
        FakeStandUp = -21,
        FakeLaughSantaClaus = -20,
        FakeLaughBig = -19,
        FakeTannedsSpecial = -18,
        FakeMarkFoul = -17,
        FakeJumpLeftBallForGK = -16,
        FakeJumpLeftForGK = -15,
        FakePassForGK = -14,
        FakeFrontFall = -13,
        FakeRunWithBall = -12,
        FakeShootFromRun = -11,
        FakeShootFromIdle = -10,
        FakeIdle = -9,
        FakeJogging = -8,
        FakeWalk = -7,
        FakeTired = -6,
        FakePass = -5,
        FakeRun = -4,
        FakeDribble = -3,
        FakeTackle = -2,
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
        /// Count equals the number of states from 0 to 8, so it can size an array indexed by those
        /// states.
        /// </summary>
        Count = 9
    }
}
