/*
 * Runs one timed round of 90 seconds: the constructor writes round time and count 1 into the
 * DataTable, resets it and subscribes to validated goals. Each update reads elapsed time from the
 * DataTable, sends Music_Intensify once at 70 percent of the round, and ends the game when the
 * table reports game over. Any validated goal also ends the game at once.
 */
using UnityEngine;
using JalbeVio;
using PassToTen.Avatar;
using MelvoNia.Constants.Event;

namespace PassToTen.Rules
{
	public class GameRule : Ruler
	{
		/// <summary>
		/// Stays -1 until a goal event supplies the scoring team.
		/// </summary>
		private int				m_TeamId = -1;
		private float			m_RoundTime = 90.0f;
		private float			m_ElapsedTime = 0.0f;
		private bool			m_IntensifiedMusic = false;
		private NotifierManager m_NotifierManager;

		public GameRule(DataTable dataTable)
			: base(dataTable)
		{
			Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);
			m_NotifierManager.RegisterDelegate(Goal, EEvent.Goal_Validated);
			m_DataTable.RoundTime = m_RoundTime;
			m_DataTable.RoundCount = 1;
			m_DataTable.ResetDataTableValues();
		}

		public override void	Shutdown()
		{
			base.Shutdown();
			m_NotifierManager.UnregisterDelegate(Goal, EEvent.Goal_Validated);
		}

		public override void	UpdateRule()
		{
			m_ElapsedTime = DataTable.ElapsedTime;
			// With the 90 second round this fires once at 63 seconds.
			if (m_IntensifiedMusic == false && m_ElapsedTime >= (m_RoundTime * 0.7f))
			{
				if (m_NotifierManager.SendEvent(EEvent.Music_Intensify, null) == false)
					Logger.Log("Error", "Unable to send event: " + EEvent.Music_Intensify);
				m_IntensifiedMusic = true;
			}
			if (DataTable.IsGameOver())
			{
				m_ElapsedTime = 0.0f;
				EndGame();
			}
		}

		public override void	ApplyRule()
		{
		}

		/// <summary>
		/// Uses a plain SendEvent and leaves the authorized list as it is, unlike EndGame.
		/// </summary>
		public void		ForceEndRound()
		{
			object[]	args;

			args = new object[]{this.m_DataTable};
			m_NotifierManager.SendEvent(EEvent.StartEndGame, args);
			MelvoNia.Main.ShowCursor(true);
		}

		public void		ResetGameRule()
		{
			m_DataTable.ResetDataTableValues();
			m_DataTable.ElapsedTime = 0.0f;
		}

		private void	Goal(params object[] args)
		{
			if (args == null)
				return;
			// args[0] must be a boxed int, or the cast throws.
			m_TeamId = (int)args[0];
			Goal();
		}

		private void	Goal()
		{
			Logger.Log("Ruler", "GameRule.Goal - teamId: " + m_TeamId);
			EndGame();
		}

		/// <summary>
		/// Ends the game.
		/// </summary>
		private void	EndGame()
		{
			object[]	args;

			// After this, only EndGame and StartEndGame are on the authorized list, and
			// StartEndGame is force-sent.
			m_NotifierManager.ClearAuthorizedList();
			m_NotifierManager.AddEventToAuthorizedList(EEvent.EndGame);
			m_NotifierManager.AddEventToAuthorizedList(EEvent.StartEndGame);
			MelvoNia.Main.ShowCursor(true);
			args = new object[]{m_DataTable};
			if (m_NotifierManager.ForceSendEvent(EEvent.StartEndGame, args) == false)
				Logger.Log("Error", "Unable to send event: " + EEvent.StartEndGame);
		}
	}
}
