/*
 * Final team state. On entry it ends every avatar's current action. When the timer runs out, only
 * the winning side sends the EndGame event with the stored arguments, and then the team goes to
 * Waiting.
 */
using MelvoNia.Constants.Event;
using JalbeVio;

namespace PassToTen.Ai.Team
{
    internal class EndGame : TimedTeamState
    {
        private object[] m_Args;

        public EndGame(object[] args)
        {
            m_Args = args;
        }

        public override void Enter()
        {
            base.Enter();

            foreach (var avatar in AvatarsAi)
            {
                avatar.EndAction(null, true);
            }
        }

        protected override void TimeOut()
        {
            // Maps the side to the index that WhoHasWon is compared with: 0 for the left team, 1
            // for the right.
            var left = Team.IsLeftSide ? 0 : 1;

            if (left == DataTable.WhoHasWon())
            {
                if (!Singleton<NotifierManager>.Instance.SendEvent(EEvent.EndGame, m_Args))
                {
                    Logger.Log("Error", "Unable to send event: " + EEvent.EndGame);
                }
            }

            AiTeam.Waiting();
        }
    }
}
