/*
 * Winding-down state: on entry every AI avatar's action is ended, and the zero timeout makes
 * TimeOut run every frame from the first Update. Only a team ahead on score sends the EndGame
 * event. The flag is set only after a successful send, so a failed send is retried on later
 * frames.
 */
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace Foosball.Ai.Team
{
	class EndGame : TimedTeamState
	{
		private object[] m_Args;
		private bool m_GameEnded;

		public EndGame(object[] args)
		{
			m_Args = args;
			m_TimeOut = 0f;
		}
		
		public override void Enter()
		{
			base.Enter();
			foreach (AiAvatar avatar in AvatarsAi)
			{
				avatar.EndAction(null, true);
			}
		}
		
		override protected void TimeOut()
		{
			// With team identifiers 0 and 1, this gives the other team.
			int currentTeamIndex = (Team.TeamIdentifier + 1) % 2;
			if (!m_GameEnded && DataTable.TeamsScore[Team.TeamIdentifier] > DataTable.TeamsScore[currentTeamIndex])
			{
				if (!Singleton<NotifierManager>.Instance.SendEvent(EEvent.EndGame, m_Args))
				{
					Logger.Log("Error", "Unable to send event: " + EEvent.EndGame);
				}
				else
				{
					m_GameEnded = true;
				}
			}
		}
	}
}
