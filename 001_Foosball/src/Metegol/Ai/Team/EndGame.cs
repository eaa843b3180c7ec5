/*
 * Ends every AI avatar's action on entry. Once the countdown falls below zero, it sends a single
 * EndGame event with the constructor arguments, but only if this team's score is strictly higher.
 */
using Metegol.Avatar;
using MelvoNia.Constants.Event;
using JalbeVio;

namespace Metegol.Ai.Team
{
    class EndGame : TimedTeamState
    {
        private object[] m_Args;

        private bool m_GameEnded;

        public EndGame(object[] args)
        {
            m_Args = args;

            // Replaces the configured timeout loaded by the base constructor, so TimeOut fires on
            // the first update with a positive frame time.
            m_TimeOut = 0;
        }

        public override void Enter()
        {
            base.Enter();

            foreach (AiAvatar avatar in AvatarsAi)
            {
                avatar.EndAction(null, true);
            }
        }

        protected override void TimeOut()
        {
            // With two teams this maps 0 to 1 and 1 to 0.
            int otherTeam = (Team.TeamIdentifier + 1) % 2;

            if (!m_GameEnded && (DataTable.TeamsScore[Team.TeamIdentifier] > DataTable.TeamsScore[otherTeam]))
            {
                if (!Singleton<NotifierManager>.Instance.SendEvent(EEvent.EndGame, m_Args))
                {
                    Logger.Log("Error", "Unable to send event: " + EEvent.EndGame);
                }
                else
                {
                    // TimeOut repeats every frame after the countdown expires, so this flag limits
                    // the event to one successful send.
                    m_GameEnded = true;
                }
            }
        }
    }
}
