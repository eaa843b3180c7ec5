/*
 * Idle team state: its empty Enter and Update replace the base formation and ball-catch work.
 */
using JalbeVio.FSM;

namespace PassToTen.Ai.Team
{
    internal class Waiting : TeamState
    {
        public Waiting() { }

        public override void Enter() { }

        public override void Update() { }
    }
}
