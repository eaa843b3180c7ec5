/*
 * Shows the screen between rounds of a two-team match in any of five game modes. Each constructor
 * calls InitEndOfRound to set up the shared arrays, then records the mode, team names, rounds won
 * and the stat rows that mode shows. LoadPrefab renames the prefab's Stat slots to those stat
 * names, hides the unused slots, and fills each row from the mode's factory stats table. Enter
 * pauses the game, writes names, scores and round chevrons, and decides which buttons to keep.
 * Update turns input on after a short delay, and Exit resumes play by asking the mode's in-game
 * state to launch or reset the next round.
 */
using Gui;
using UnityEngine;
using JalbeVio;
using System.Collections.Generic;
using System.Reflection;
using Foosball.Game;
using static MelvoNia.Constants.Game;

namespace Gui
{
	/// <summary>
	/// Index 0 and index 1 of every per-team array are the two teams, and every loop here runs over
	/// exactly those two.
	/// </summary>
	public class GuiEndOfRound : GuiState
	{
		/// <summary>
		/// Goals per team, stored as the caller's array reference rather than a copy; they decide
		/// the winner unless the PassToTen constructor overrides it.
		/// </summary>
		int[]		m_Scores;
		string[]	m_TeamNames;
		/// <summary>
		/// Rounds won per team, compared with RoundCount to tell whether the match is over.
		/// </summary>
		int[]		m_Rounds;
		EGameMode	m_GameMode;
		/// <summary>
		/// Seconds since the screen was entered; Update adds to it and Exit sets it back to zero.
		/// </summary>
		float		m_Timer;
		/// <summary>
		/// Buttons and controllers stay off until m_Timer passes this many seconds.
		/// </summary>
		float		m_WaitToClick = 0.75f;
		bool		m_ButtonsEnabled;

		Sports.Game.GameFSM m_GameFSM;
		string[] m_StatNames;
		/// <summary>
		/// Stays -1 only until InitEndOfRound sets it to 0 or 1 from the scores.
		/// </summary>
		int m_WinningTeam = -1;

		#region FoosBall
		static Dictionary<string, int> foosballControlWorksGoals;

		static Dictionary<string, int> foosballJuniorKingGoals;

		static Dictionary<string, int> foosballTeamWorkGoals;

		static Dictionary<string, int> foosballFierceGoals;
		#endregion

		/// <summary>
		/// Foosball variant: the rounds won by each team are read from the team objects.
		/// </summary>
		public GuiEndOfRound(Sports.Game.GameFSM gameFsm,
							 int[] scores,
							 Foosball.Team.ITeam[ ] teams)
			: base( "GuiEndOfRound" )
		{
			InitEndOfRound( gameFsm, scores );

			// Needs teams to hold at least two entries; it writes into the arrays that
			// InitEndOfRound allocated.
			for (int i = 0; i < 2; i++)
			{
				m_TeamNames[ i ] = teams[ i ].TeamEnum.ToString();
				m_Rounds[ i ] = teams[ i ].AchievedRounds;
			}

			m_GameMode = EGameMode.Foosball;

			m_StatNames = new string[] {
				"Shoots",
				"GoalStops",
				"Passes",
				"Tackles",
				"Fouls",
				"MarkedFouls"
			};

		}

		/// <summary>
		/// Futvolley variant: the rounds array is passed in and replaces the two-slot array that
		/// InitEndOfRound created.
		/// </summary>
		public GuiEndOfRound(Sports.Game.GameFSM gameFsm,
							 int[] scores,
							 int[] rounds,
							 Futvolley.Team.ITeam[ ] teams )
			: base( "GuiEndOfRound" )
		{
			InitEndOfRound( gameFsm, scores );

			m_Rounds = rounds;

			for (int i = 0; i < 2; i++)
			{
				m_TeamNames[ i ] = teams[ i ].TeamEnum.ToString();
			}

			m_GameMode = EGameMode.Futvolley;

			m_StatNames = new string[] {
				"WinningPoints",
				"Aces",
				"BestSeries",
				"Passes",
				"Fouls",
				"SuperShotPercent"
			};


		}


		/// <summary>
		/// Jokgu variant, built like the Futvolley one and using the same six stat rows.
		/// </summary>
		public GuiEndOfRound(Sports.Game.GameFSM gameFsm,
							 int[] scores,
							 int[] rounds,
							 Jokgu.Team.ITeam[ ] teams )
			: base( "GuiEndOfRound" )
		{
			InitEndOfRound( gameFsm, scores );

			m_Rounds = rounds;

			for( int i = 0; i < 2; i++ )
			{
				m_TeamNames[ i ] = teams[ i ].TeamEnum.ToString();
			}

			m_GameMode = EGameMode.Jokgu;

			m_StatNames = new string[]
			{
				"WinningPoints",
				"Aces",
				"BestSeries",
				"Passes",
				"Fouls",
				"SuperShotPercent"
			};
		}

		/// <summary>
		/// PassToTen variant: the explicit winningTeam is assigned after InitEndOfRound, so it
		/// overrides the winner derived from the scores.
		/// </summary>
		public GuiEndOfRound(Sports.Game.GameFSM gameFsm,
							 int[] scores,
							 PassToTen.Team.ITeam[ ] teams, int winningTeam)
			: base( "GuiEndOfRound" )
		{
			InitEndOfRound( gameFsm, scores );

			m_WinningTeam = winningTeam;

			for( int i = 0; i < 2; i++ )
			{
				m_TeamNames[ i ] = teams[ i ].TeamEnum.ToString();
				m_Rounds[ i ] = teams[ i ].AchievedRounds;
			}

			m_GameMode = EGameMode.PassToTen;

			m_StatNames = new string[] {
				"Interceptions",
				"OutOfField",
				"Passes",
				"Possession"
			};
		}

		/// <summary>
		/// Metegol variant, which uses four stat rows and reads rounds won from the teams.
		/// </summary>
		public GuiEndOfRound(Sports.Game.GameFSM gameFsm,
							 int[] scores,
							 Metegol.Team.ITeam[ ] teams )
			: base( "GuiEndOfRound" )
		{
			InitEndOfRound( gameFsm, scores );


			for( int i = 0; i < 2; i++ )
			{
				m_TeamNames[ i ] = teams[ i ].TeamEnum.ToString();
				m_Rounds[ i ] = teams[ i ].AchievedRounds;
			}

			m_GameMode = EGameMode.MetegolEntra;

			m_StatNames = new string[] {
				"Shoots",
				"Passes",
				"Tackles",
				"Fouls"
			};
		}


		/// <summary>
		/// Shared setup that each constructor calls first. It allocates m_Rounds and m_TeamNames,
		/// so the constructors' loops must run after it.
		/// </summary>
		void InitEndOfRound(Sports.Game.GameFSM gameFsm,
														int[] scores)
		{
			m_MovibleButtons = false;
			
			m_Rounds = new int[2];
			m_TeamNames = new string[2];
			m_Scores = scores;

			// A tie goes to team 1: scores of 2 and 2 give index 1, and only a strictly higher
			// score at index 0 picks team 0.
			m_WinningTeam = m_Scores[0] > m_Scores[1] ? 0 : 1;

			m_GameFSM = gameFsm;
		}

		/// <summary>
		/// Writes each team name into the objects TeamName1 and TeamName2; any of these objects
		/// that is missing is skipped.
		/// </summary>
		void SetTeamsName()
		{
			GameObject go	= null;

			for( int i = 0; i < 2; ++i )
			{
				go = Finder.FindGameObject( m_ScreenPrefab, "TeamName" + ( i + 1 ), false );
					
				if( go != null )
				{
					var textMesh = go.GetComponent<tk2dTextMesh>();
					SetText( textMesh, m_TeamNames[ i ] );
				}
			}
		}

		void SetTeamsScores()
		{
			GameObject go					= null;
			tk2dTextMesh textMesh			= null;

			for( int i = 0; i < 2; ++i )
			{
				go = Finder.FindGameObject( m_ScreenPrefab, "Score" + ( i + 1 ), false );
				
				if( go != null )
				{
					textMesh = go.GetComponent<tk2dTextMesh>();
					SetText( textMesh, m_Scores[ i ].ToString() );
				}

				go = Finder.FindGameObject( m_ScreenPrefab, "TeamIcon" + ( i + 1 ), false );

				if( go != null )
				{
					tk2dSprite sprite = go.GetComponent<tk2dSprite>();
					if( sprite != null)
					{
						// The icon sprite name is the team name plus a suffix; for example, the
						// winning team named m_TeamNames[0] gets the sprite m_TeamNames[0] +
						// "_Win".
						var status = ( i == m_WinningTeam ) ? "_Win" : "_Loose";

						sprite.SetSprite( m_TeamNames[ i ] + status );
					}
				}
			}
		}

		/// <summary>
		/// Each team's Rounds1 or Rounds2 object holds child slots named "1" to "3". Slots at or
		/// past the round count are hidden, and the remaining slots show one lit chevron for each
		/// round won.
		/// </summary>
		void SetRounds()
		{
			GameObject go = null;
			var rounds = RoundCount();

			for( int i = 0; i < 2; ++i )
			{
				go = Finder.FindGameObject( m_ScreenPrefab, "Rounds" + ( i + 1 ), false );

				for( int j = 0; j < 3; ++j )
				{
					var child = go.transform.FindChild( ( j + 1 ).ToString( ) );

					// With a RoundCount of 3 and 1 round won, slot 1 is On and slots 2 and 3 are
					// Off. With a RoundCount of 2, slot 3 is hidden. With a RoundCount of 1, every
					// slot is hidden.
					if( j >= rounds || rounds == 1 )
						child.gameObject.SetActive( false );
					else
					{
						var sprite = child.GetComponent<tk2dSprite>( );
						var name = ( j < m_Rounds[ i ] ) ? "Chevron_On" : "Chevron_Off";
						sprite.spriteId = sprite.GetSpriteIdByName( name );
					}
					
				}
			}
		}

		public override void Enter()
		{
			base.Enter();

			m_GuiManager.JustPauseGame();
			m_GuiManager.DisableAllControllers();
			m_ButtonsEnabled = false;

			SetTeamsName();
			SetTeamsScores();
			SetRounds();

			var rounds = RoundCount();
			var continueButtonName = "Button_Continue";

			// Mid-match, Button_Continue is removed and NextRound stays. Once either team reaches
			// the round count, Button_NextRound is removed instead.
			if( m_Rounds[ 0 ] >= rounds || m_Rounds[ 1 ] >= rounds )
			{
				continueButtonName = "Button_NextRound";
			}
			
			var 
			go = Finder.FindGameObject( m_ScreenPrefab, continueButtonName, false );
			if( go != null )
			{
				GameObject.DestroyImmediate( go );

				// Outside story mode, or in story mode once team 1 has reached the round count,
				// Button_Continue is also removed if it still exists, and Retry takes its
				// position.
				if ( !m_IsStoryMode || m_IsStoryMode && m_Rounds[1] >= rounds){ 
					go = Finder.FindGameObject( m_ScreenPrefab, "Button_Continue", false );
					if ( go!= null ){
						var btnRetry = Finder.FindGameObject(m_ScreenPrefab, "Button_Retry", false);
						if (btnRetry != null){
							btnRetry.transform.position = go.transform.position;
						}
						GameObject.DestroyImmediate (go);
					}
				}

				// The navigable list is rebuilt after the removals, so that selection only moves
				// over the buttons that remain.
				RefreshNavigableItems();
				SetCurrentNavigableItemSelected();
			}

			// If the current state is the Foosball or the PassToTen in-game state and it is
			// flagged as fading, a 0.5 s fade-out starts and the flag is cleared so the fade runs
			// only once.
			if( m_GameFSM.CurrentState != null )
			{
				if (typeof(Foosball.Game.InGame).IsAssignableFrom(m_GameFSM.CurrentState.GetType()))
				{
					if (((Foosball.Game.InGame)(m_GameFSM.CurrentState)).IsFading)
					{
						ScreenFader.Instance.StartFade(ScreenFader.EFade.FadeOut, 0.5f);
						((Foosball.Game.InGame)(m_GameFSM.CurrentState)).IsFading = false;
					}
				}
				else if (typeof(PassToTen.Game.InGame).IsAssignableFrom(m_GameFSM.CurrentState.GetType()))
				{
					if (((PassToTen.Game.InGame)(m_GameFSM.CurrentState)).IsFading)
					{
						ScreenFader.Instance.StartFade(ScreenFader.EFade.FadeOut, 0.5f);
						((PassToTen.Game.InGame)(m_GameFSM.CurrentState)).IsFading = false;
					}
				}
			}
		}

		/// <summary>
		/// Hides the previous screen. In story mode, with Steam initialized, a match won by
		/// Stripped unlocks in-game achievements for the losing team; the WinMatch trophy unlocks
		/// only when that loser is Granates, which also passes 7 rather than 0.
		/// </summary>
		protected override void OnFirstUpdate()
		{
			base.OnFirstUpdate ();

			SetEnableButtons (false);

			PreviousState.ForceHide();

			if (Steamworks.IsInitialized 
					&& JalbeVio.Singleton<Foosball.Game.GameFactory>.Instance.StoryMode) {

				string winnerTeam = m_TeamNames[m_WinningTeam];
				// 1 minus the winner index gives the other team: 0 gives 1 and 1 gives 0.
				string loserTeam = m_TeamNames[1-m_WinningTeam];

				var rounds = RoundCount();

				var winMatch = (m_Rounds[0] >= rounds || m_Rounds[1] >= rounds);

				if (winMatch) {
					if (winnerTeam == ETeam.Stripped.ToString()){

						var winStripped = false;

						if (loserTeam == ETeam.Granates.ToString()){
							Zennetro.Achievements.UnlockTrophy("WinMatch");
							winStripped = true;
						}

						Zennetro.Achievements.UnlockIngame(loserTeam, AchievementsDone, winStripped ? 7f : 0f);
					}
				}

			}
		}


		/// <summary>
		/// Once the delay has passed, controllers and buttons are enabled a single time, guarded by
		/// m_ButtonsEnabled.
		/// </summary>
		public override void Update()
		{
			base.Update();

			m_Timer += Time.deltaTime;

			if(m_Timer > m_WaitToClick)
			{
				if(!m_ButtonsEnabled)
				{
					EnableAllowedControllers();
					SetEnableButtons(true);
					m_ButtonsEnabled = true;
				}
			}
		}

		/// <summary>
		/// Reactivates the previous state and resets the timer so that the next entry waits again.
		/// It then casts the FSM's current state to the mode's InGame type to start the next round.
		/// </summary>
		public override void Exit()
		{
			base.Exit();

			m_PreviousState.IsActive = true;
			m_Timer = 0f;

			// The parity of rounds played so far: 1 and 0 give 1, and 1 and 1 give 0.
			int currentRound = (m_Rounds[0] + m_Rounds[1]) % 2;

			switch ( m_GameMode )
			{
				case EGameMode.Foosball:
					((Foosball.Game.InGame)m_GameFSM.CurrentState).LaunchNextRound( currentRound );
					break;

				case EGameMode.Futvolley:
					((Futvolley.Game.InGame)m_GameFSM.CurrentState).ResetBallAndTeams( currentRound );
					break;

				case EGameMode.Jokgu:
					( (Jokgu.Game.InGame)m_GameFSM.CurrentState ).ResetBallAndTeams( currentRound );
					break;

				case EGameMode.PassToTen:
					((PassToTen.Game.InGame)m_GameFSM.CurrentState).LaunchNextRound( currentRound );
					break;

				case EGameMode.MetegolEntra:
					((Metegol.Game.InGame)m_GameFSM.CurrentState).LaunchNextRound( currentRound );
					break;

				default:
					break;
			}

		}

		/// <summary>
		/// Only the controllers used during play are enabled on this screen.
		/// </summary>
		public override void EnableAllowedControllers()
		{
			m_GuiManager.EnablePlayingControllersOnly();
		}

		/// <summary>
		/// Every child of Stats that has a text mesh is a row named after a stat, a name that
		/// LoadPrefab assigned. The row label is localized from that name. Each nested text mesh
		/// whose name contains "0" shows team 0's round stats, and every other nested mesh shows
		/// team 1's.
		/// </summary>
		public override void SetNavigableItemsTextAndCam()
		{
			base.SetNavigableItemsTextAndCam();

			GameObject stats = Finder.FindGameObject(m_ScreenPrefab, "Stats", false);

			if( stats.IsValid("stats gO") )
			{
				foreach( Transform childTransform in stats.transform )
				{
					if(childTransform.gameObject != null)
					{
						tk2dTextMesh textMesh = (childTransform.GetComponent<tk2dTextMesh>());
						if (textMesh != null)
						{
							SetText( textMesh, Localization.GetLocalizedText( textMesh.name ) );

							tk2dTextMesh[ ] textMeshes = (childTransform.GetComponentsInChildren<tk2dTextMesh>());
							foreach( var childTextMesh in textMeshes )
							{
								if(childTextMesh.gameObject != null && childTextMesh != textMesh)
								{
									var isTeam0 = childTextMesh.name.Contains("0");

									// The values are compared as ints, which gives the same result
									// as comparing the enum values.
									if((int)m_GameMode == (int)EGameMode.Foosball)
									{
										StatsTable.SStats stats2set = (isTeam0) ? JalbeVio.Singleton<Foosball.Game.GameFactory>.Instance.DataTable.StatsTable.Team0RoundStats :
										JalbeVio.Singleton<Foosball.Game.GameFactory>.Instance.DataTable.StatsTable.Team1RoundStats;
									
										SetText( childTextMesh, GetStatValue( textMesh.name, stats2set ) );
									}
									else if( m_GameMode == EGameMode.Futvolley )
									{
										Futvolley.StatsTable.SStats stats2set = ( isTeam0 ) ? JalbeVio.Singleton<Futvolley.Game.GameFactory>.Instance.DataTable.StatsTable.Team0RoundStats :
										JalbeVio.Singleton<Futvolley.Game.GameFactory>.Instance.DataTable.StatsTable.Team1RoundStats;

										SetText( childTextMesh, GetStatValue( textMesh.name, stats2set ) );
									}
									else if( m_GameMode == EGameMode.Jokgu )
									{
										// Jokgu rows use the Futvolley stats struct, so they go
										// through the Futvolley overload of GetStatValue.
										Futvolley.StatsTable.SStats stats2set = ( isTeam0 ) ? JalbeVio.Singleton<Jokgu.Game.GameFactory>.Instance.DataTable.StatsTable.Team0RoundStats :
										JalbeVio.Singleton<Jokgu.Game.GameFactory>.Instance.DataTable.StatsTable.Team1RoundStats;

										SetText( childTextMesh, GetStatValue( textMesh.name, stats2set ) );
									}
									else
									{
										if( m_GameMode == EGameMode.PassToTen )
										{
											PassToTen.StatsTable.SStats stats2set = ( isTeam0 ) ? JalbeVio.Singleton<PassToTen.Game.GameFactory>.Instance.DataTable.StatsTable.Team0RoundStats :
										JalbeVio.Singleton<PassToTen.Game.GameFactory>.Instance.DataTable.StatsTable.Team1RoundStats;

											// The sum of both teams' possession lets the
											// Possession row be shown as a percentage share.
											var totalPossessionTime =
												JalbeVio.Singleton<PassToTen.Game.GameFactory>.Instance.DataTable.StatsTable.Team0RoundStats.Possession +
												JalbeVio.Singleton<PassToTen.Game.GameFactory>.Instance.DataTable.StatsTable.Team1RoundStats.Possession;

											SetText( childTextMesh, GetStatValue( textMesh.name, stats2set, totalPossessionTime ) );
										}
										else if( m_GameMode == EGameMode.MetegolEntra )
										{
											Metegol.StatsTable.SStats stats2set = ( isTeam0 ) ?
												JalbeVio.Singleton<Metegol.Game.GameFactory>.Instance.DataTable.StatsTable.Team0RoundStats :
												JalbeVio.Singleton<Metegol.Game.GameFactory>.Instance.DataTable.StatsTable.Team1RoundStats;

											SetText( childTextMesh, GetStatValue( textMesh.name, stats2set ) );
										}
									}
									
								}

							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Scales the prefab, then renames Stat0 to Stat6 in order to the mode's stat names and
		/// deactivates any slot beyond them; for example, PassToTen's four names fill Stat0 to
		/// Stat3 and hide Stat4 to Stat6.
		/// </summary>
		protected override void LoadPrefab()
		{
			base.LoadPrefab();

			if(m_ScreenPrefab != null)
			{
				m_ScreenPrefab.transform.localScale *= m_ScaleModifier;
			}

			GameObject stats = Finder.FindGameObject(m_ScreenPrefab, "Stats", false);

			if( stats.IsValid("stats gO") )
			{
				GameObject subStat = null;
				for (int i = 0; i < 7; i++)
				{
					subStat = Finder.FindGameObject( m_ScreenPrefab, "Stat" + i.ToString(), false );
					if(subStat.IsValid("subStat gO"))
					{
						if (m_StatNames.IsValid("m_StatNames") && m_StatNames.Length > i)
						{
							subStat.name = m_StatNames[i];
						}
						else
						{
							subStat.SetActive(false);
						}
					}
				}
			}

			SetNavigableItemsTextAndCam();
		}

		/// <summary>
		/// Reads the round count from the mode's data table, which assumes the FSM's DataTable has
		/// that mode's type; a mode matched by no case returns 1.
		/// </summary>
		int RoundCount()
		{
			var rounds = 1;
			switch ( m_GameMode )
			{
				case EGameMode.Foosball:
					rounds = ( (Foosball.DataTable)m_GameFSM.DataTable ).RoundCount;
					break;

				case EGameMode.Futvolley:
					rounds = ( (Futvolley.DataTable)m_GameFSM.DataTable ).RoundCount;
					break;

				case EGameMode.Jokgu:
					rounds = ( (Jokgu.DataTable)m_GameFSM.DataTable ).RoundCount;
					break;

				case EGameMode.PassToTen:
					rounds = ( (PassToTen.DataTable)m_GameFSM.DataTable ).RoundCount;
					break;

				case EGameMode.MetegolEntra:
					rounds = ( (Metegol.DataTable)m_GameFSM.DataTable ).RoundCount;
					break;
			}

			return rounds;
		}

		/// <summary>
		/// Foosball rows: the row name selects a field, and an unknown name shows "X".
		/// </summary>
		string GetStatValue( string statName, StatsTable.SStats statTable )
		{
			string returnValue = "0";
			switch( statName )
			{
				case "Shoots":
					returnValue = statTable.Shoots.ToString();
					break;
				case "GoalStops":
					returnValue = statTable.GoalStops.ToString();
					break;
				case "Passes":
					returnValue = statTable.Passes.ToString();
					break;
				case "Tackles":
					returnValue = statTable.Tackles.ToString();
					break;
				case "Fouls":
					returnValue = statTable.Fouls.ToString();
					break;
				case "MarkedFouls":
					returnValue = statTable.MarkedFouls.ToString();
					break;
				default:
					returnValue = "X";
					break;
			}

			return returnValue;
			
		}

		/// <summary>
		/// Futvolley and Jokgu rows: WinningPoints shows PointScored, BestSeries shows BestStreak,
		/// Passes shows Pass and Fouls shows BallOut; an unknown name shows "X".
		/// </summary>
		string GetStatValue( string statName, Futvolley.StatsTable.SStats statTable )
		{
			string returnValue = "0";
			switch( statName )
			{
				case "WinningPoints":
					returnValue = statTable.PointScored.ToString();
					break;
				case "Aces":
					returnValue = statTable.Aces.ToString();
					break;
				case "BestSeries":
					returnValue = statTable.BestStreak.ToString();
					break;
				case "Passes":
					returnValue = statTable.Pass.ToString();
					break;
				case "Fouls":
					returnValue = statTable.BallOut.ToString();
					break;
				case "SuperShotPercent":
					// The share of BestShoot in Shoot, truncated: 2 of 3 gives 66. When there are
					// no shots the value stays "0".
					if( statTable.Shoot > 0.0f )
					{
						int percentage = (int)( 100.0f * statTable.BestShoot / statTable.Shoot );
						returnValue = percentage.ToString();
					}
					break;
				default:
					returnValue = "X";
					break;
			}

			return returnValue;
		}

		/// <summary>
		/// PassToTen rows: counts are shown as they are, and Possession is shown as this team's
		/// share of the combined possession total.
		/// </summary>
		string GetStatValue( string statName, PassToTen.StatsTable.SStats statTable, float totalPossessionTime)
		{
			string returnValue = "0";
			switch( statName )
			{
				case "Interceptions":
					returnValue = statTable.Interceptions.ToString();
					break;
				case "OutOfField":
					returnValue = statTable.OutOfField.ToString();
					break;
				case "Passes":
					returnValue = statTable.Passes.ToString();
					break;
				case "Possession":
					// The share is rounded to the nearest whole number by adding 0.5 before
					// truncating: 2 of 3 is 66.67, which becomes 67. A total of zero leaves "0".
					if( totalPossessionTime > 0.0f )
					{
						var possessionPercent = 100.0f * statTable.Possession / totalPossessionTime;
						int percentage = (int)( possessionPercent + 0.5f );
						returnValue = percentage.ToString();
					}
					break;
				default:
					returnValue = "X";
					break;
			}

			return returnValue;
		}

		/// <summary>
		/// Metegol rows: Shoots, Passes, Tackles and Fouls; an unknown name shows "X".
		/// </summary>
		string GetStatValue( string statName, Metegol.StatsTable.SStats statTable)
		{
			string returnValue = "0";
			switch( statName )
			{
				case "Shoots":
					returnValue = statTable.Shoots.ToString();
					break;
				case "Passes":
					returnValue = statTable.Passes.ToString();
					break;
				case "Tackles":
					returnValue = statTable.Tackles.ToString();
					break;
				case "Fouls":
					returnValue = statTable.Fouls.ToString();
					break;
				default:
					returnValue = "X";
					break;
			}

			return returnValue;
		}

		public int[ ] Rounds
		{
			get { return m_Rounds; }
		}

		/// <summary>
		/// Returns the Foosball stats table's flags. In any other mode it logs a warning and
		/// returns two false flags.
		/// </summary>
		public bool[] AchievementsDone {
			get{
				if ((int)m_GameMode == (int)EGameMode.Foosball){
					return JalbeVio.Singleton<Foosball.Game.GameFactory>.Instance.DataTable.StatsTable.AchievementsDone;
				}
				else {
					Logger.Log("Warning", "EoR: AchievementDone() called out of FoosBall mode");
					return new bool[2];
				}
			}
		}
	}
}
