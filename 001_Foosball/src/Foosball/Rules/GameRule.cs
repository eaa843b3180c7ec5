namespace Foosball.Rules
{
using System;

using MelvoNia.Constants.Event;
using JalbeVio;
using UnityEngine;
using Foosball.Team;


/**
* Checks if the match score has reached the game target.
*/
public class
	GameRule : Ruler
{
	////////////////////////////////////////////////////////////////////////
	#region Constructors

	/**
	* Constructor that creates and initializes the rule.
	* 
	* @param the Data Table that provides the current match data.
	*/
	public
		GameRule(DataTable dataTable) : base (dataTable)
		{
		m_TeamId		= -1;
		m_RoundTime		= 60.0f;

		///////////////////////////////////////////////////////////////////
		// Get a reference to the notifier object.
		JalbeVio.Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);

		///////////////////////////////////////////////////////////////////
		// Register to the events this rule is interested in: _Goal.
		m_NotifierManager.RegisterDelegate(this.Goal, EEvent.Goal_Validated);

		///////////////////////////////////////////////////////////////////
		// Initialize data in the table. 
		m_RoundTime		= m_DataTable.ValuesToReach[0]*60;
		// ValuesToReach[0] is in minutes, so 3 gives a 180 s round, and [1] is the rounds to
		// reach. Zero in either turns that limit off in EndGame.
		m_RoundCount	= m_DataTable.ValuesToReach[1];

        m_DataTable.TeamsScore[0 /* Blue	*/] = 0;
        m_DataTable.TeamsScore[1 /* Red		*/] = 0;

            // A positive handicap starts Red with that many goals, and a negative one starts Blue
            // with its absolute value, so -2 gives 2-0.
            if (m_DataTable.Handicap > 0)
            {
               m_DataTable.TeamsScore[1] = m_DataTable.Handicap;
            }
            else
            {
               m_DataTable.TeamsScore[0] += m_DataTable.Handicap * -1; 
            }
		}

	
	/**
	* Shutdowns the rule.
	*/
	public override void
		Shutdown()
		{
		base.Shutdown();

		// Unregister to the events the rule was interested in: _Goal.
		m_NotifierManager.UnregisterDelegate(this.Goal, EEvent.Goal_Validated);
		}
	#endregion
	////////////////////////////////////////////////////////////////////////
	
	
	////////////////////////////////////////////////////////////////////////
	#region Rule functionality
	
	
	/**
	* Updates the rule.
	*/
	public override void
		UpdateRule()
		{
		this.EndGame();
		}


	/**
	* Applies the rule.
	*/
	public override void
		ApplyRule()
		{}
	
	
	/**
	* Ends the round if reached the time limit, or the game if done enough rounds.
	*/
	public void
		ForceEndRound()
		{
		// Pushing the elapsed time on by a whole round makes the next EndGame see the time limit
		// reached.
		m_DataTable.ElapsedTime += m_RoundTime;
		}
	#endregion
	////////////////////////////////////////////////////////////////////////
	
	
	////////////////////////////////////////////////////////////////////////
	#region Notifications
	
	
	/**
	* Registers the team that achieved a goal.
	* 
	* @param args An array containing the team that achieved a goal.
	*/
	private void
		Goal(System.Object[] args)
		{
		if (args != null)
			{
			// args[0] indexes TeamsScore directly, so it must be 0 or 1.
			m_TeamId = (int) (args[0]);

			this.Goal();
			}
		}
		
		
	/**
	* Increments score from team when gets a goal, and shows a sound
	* corresponding to the Whistle.
	* If the team has achieved the game goal, winners logic starts.
	*/
	private void
		Goal()
		{
		JalbeVio.Logger.Log("Ruler", "GameRule.Goal - teamId: " + m_TeamId);

		// Add score for the team
		m_DataTable.TeamsScore[m_TeamId]++;

		// Play "Goal" sound
		int startWhistles	= SoundConfig.GetMatchSoundCount(SoundConfig.EMatchSound.StartWhistle);
		int startWhistle	= UnityEngine.Random.Range(0,startWhistles)+1;

		m_SoundManager.Play
			((SoundConfig.EMatchSound.StartWhistle)+"_"+startWhistle,
			 SoundConfig.EAudioGroup.SFX, JalbeVio.Pause.PauseManager.ELayer.GUI,
			 0.0f, 0.0f, 1f, 64, false, false, true);

		// With 5 rounds to reach, floor(5 * 0.7) is 3, so the music intensifies when a team scores
		// its 4th.
		if
			(!m_IntensifiedMusic
			&& m_DataTable.TeamsScore[m_TeamId]
				> Mathf.FloorToInt(m_RoundCount * 0.7f))
			{
			if
				(!m_NotifierManager.SendEvent
					(EEvent.Music_Intensify, null))
				{
				JalbeVio.Logger.Log
					("Error", "Unable to send event: "+EEvent.Music_Intensify);
				}
			}

		// Check game end... Just this same...
		// ...because otherwise _ValidateGoldGoal would be sent forever
		this.EndGame();
		}


	/**
	* Checks if the game is over.
	*/
	private void
		EndGame()
		{
		float time = m_DataTable.ElapsedTime;

		// Check if the game should be over
		bool endGame = false;

		// Check if someone achieved the rounds to win the game.
			if (m_RoundCount > 0)
				{
				// A team must reach m_RoundCount exactly.
				endGame |=
					(m_DataTable.Teams[0].AchievedRounds == m_RoundCount
					|| m_DataTable.Teams[1].AchievedRounds == m_RoundCount);
				}

		if (m_RoundTime > 0)
			{
			endGame |= (time >= m_RoundTime);
			// With a 180 s round the music intensifies from 126 s on, and only once.
			if	(	!m_IntensifiedMusic
					&& time >= m_RoundTime * 0.7f)
				{
				if
					(!m_NotifierManager.SendEvent
						(EEvent.Music_Intensify, null))
					{
					JalbeVio.Logger.Log
						("Error", "Unable to send event: "+EEvent.Music_Intensify);
					}

				m_IntensifiedMusic = true;
				}
			}

		if (endGame)
			{
			// A reached limit with a leader ends the match.
			if (m_DataTable.TeamsScore[0] != m_DataTable.TeamsScore[1])
				{
				// GoldGoal is read before it is set, so listeners learn whether the win came in
				// golden goal.
				object[] args = { m_DataTable, m_DataTable.GoldGoal };
				m_DataTable.GoldGoal = true; // It is a Golden Goal!!!

				// From here on only EndGame and StartEndGame stay on the authorized list.
				m_NotifierManager.ClearAuthorizedList();
				m_NotifierManager.AddEventToAuthorizedList(EEvent.EndGame);
				m_NotifierManager.AddEventToAuthorizedList(EEvent.StartEndGame);

				MelvoNia.Main.ShowCursor(true);
				if
					(!m_NotifierManager.ForceSendEvent
						(EEvent.StartEndGame, args))
					{
					JalbeVio.Logger.Log
						("Error", "Unable to send event: "+EEvent.StartEndGame);
					}
				}
			else
				{
				// A tie starts golden goal only once, since GoldGoal stays set. The next validated
				// goal then ends the match, because Goal calls EndGame.
				if (!m_DataTable.GoldGoal)
					{
					m_DataTable.GoldGoal = true;

					if
						(!m_NotifierManager.SendEvent
							(EEvent.GoldGoal))
						{
						JalbeVio.Logger.Log
							("Error", "Unable to send event: "+EEvent.GoldGoal);
						}

					if	(	!m_IntensifiedMusic
							&& !m_NotifierManager.SendEvent
							(EEvent.Music_Intensify, null))
						{
						JalbeVio.Logger.Log
							("Error", "Unable to send event: "+EEvent.Music_Intensify);
						}
					}
				}
			}
		}
	#endregion
	////////////////////////////////////////////////////////////////////////

	////////////////////////////////////////////////////////////////////////
	#region Attributes

	/**
	* Counter of the rounds.
	*/
	private int		m_RoundCount;

	/**
	* The identifier of the team that achieved a goal.
	*/
	private int		m_TeamId;

	/**
	* The duration of each round.
	*/
	private float	m_RoundTime;

	/**
	* Flag to know if the music has been intensified.
	*/
	private bool	m_IntensifiedMusic = false;

	/**
	* A reference to the notifier object.
	*/
	private NotifierManager	m_NotifierManager;
	#endregion
	////////////////////////////////////////////////////////////////////////	
}
}
