using System;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;
using Foosball;
using Foosball.Avatar;
using Foosball.Game;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;

/// <summary>
/// Collects per-round stats for team 0 and team 1 from NotifierManager events, stores each finished
/// round in the match lists, and after each counted event checks the story-mode challenges of the
/// current field. Team 0 is the left side, and the challenges are judged on it unless noted.
/// </summary>
public class StatsTable : TalreVia {
	#region ATTRIBUTES

	/// <summary>
	/// SStats is the struct that represents the diffrent stats the player makes during the current round
	/// </summary>
	public struct SStats {
		/// <summary>
		/// Score counts Goal events during the round; RealScore is copied from the DataTable at
		/// round end and is the one the conditions use.
		/// </summary>
		public int Score;
		public int RealScore;
		
		public int Shoots;
		public int ScoredShoots;
		
		public int GoalStops;
		
		public int Tackles;
		public int Tackled;
		
		public int Dribbles;
		public int Dodges;
		
		public int Volleys;
		public int ScoredVolleys;

		public int Heads;
		public int ScoredHeads;

		public int Fouls;
		public int MarkedFouls;
		public int ValidatedFouls;
		
		public int Specialskills;
		public int SuperDribbles;

		public int Passes;
		public int BestPassesSerie;

		public int SpecialStripped;
		public int SpecialGranates;
		public int SpecialUnibrownies;
		public int SpecialIntentionalFoulers;
		public int SpecialPinkGang;
		public int SpecialRollingPlayers;
		public int SpecialEasternIcecubes;
		public int SpecialTanneds;
		
		public int SpeDribbleStripped;
		public int SpeDribbleGranates;
		public int SpeDribbleUnibrownies;
		public int SpeDribbleIntentionalFoulers;
		public int SpeDribblePinkGang;
		public int SpeDribbleRollingPlayers;
		public int SpeDribbleEasternIcecubes;
		public int SpeDribbleTanneds;
		
		public int DribbleStripped;
		public int DribbleGranates;
		public int DribbleUnibrownies;
		public int DribbleIntentionalFoulers;
		public int DribblePinkGang;
		public int DribbleRollingPlayers;
		public int DribbleEasternIcecubes;
		public int DribbleTanneds;
	};
	private enum EInGameHUDState{
		Initialize,
		Come,
		Wait,
		Leave,
		NewEvent,
		None
	};
	
	private NotifierManager m_NotifierManager;
	private AssetManager m_AssetManager;
	
	private bool m_IsDebugging = false;
	
	private GameObject m_DebugGO;
	private tk2dTextMesh m_DebugText;

	private DataTable m_DataTable;
	
	private SStats m_Team0RoundStats = default(SStats);
	private SStats m_Team1RoundStats = default(SStats);
	
	private List<SStats> m_Team0MatchStats = new List<SStats>();
	private List<SStats> m_Team1MatchStats = new List<SStats>();

	private bool m_EndRoundListening = true;
	private bool m_JustStockedLastRound = false;

	/// <summary>
	/// ETeam.Count means no field has been read yet; see KickOffEvent.
	/// </summary>
	private ETeam m_CurrentField = ETeam.Count;
	
	/// <summary>
	/// Holds Head, VolleyLeft (standing for any volley) or Normal; GoalEvent reads it only while
	/// m_WaitingAfterShoot is true.
	/// </summary>
	private EShootType m_LastShootType = EShootType.Normal;
	private bool m_LastWithBallWasLeftTeam = true;
	/// <summary>
	/// True between a shot or special skill and the next pass, foul, tackle, dribble, dodge or
	/// goal.
	/// </summary>
	private bool m_WaitingAfterShoot = false;

	private int m_PassSerie = 0;

	private float m_LastDribbleTime = 0;

	private bool m_GoalKeeperHasDived = false;
	private bool m_GoalKeeperHasIntercepted = false;

	public bool m_Fake;

	/// <summary>
	/// Index 0 is the current field's first challenge, index 1 its second; each is set once met.
	/// </summary>
	private bool[] m_AchievementsDone = new bool[2];
	
	#endregion
	
	#region BEHAVIOUR

	/// <summary>
	/// KickOff starts a round and clears its stats; EndGame stores it into the match lists.
	/// </summary>
	public StatsTable (DataTable dataTable) {
		m_NotifierManager = Singleton<NotifierManager>.Instance;
		m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(PassEvent),EEvent.Stats_Pass);
		m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(ShootEvent),EEvent.Stats_Shoot);
		m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(TackleEvent),EEvent.Stats_Tackle);
		m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(DribbleEvent),EEvent.Stats_Dribble);
		m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(SpecialSkillEvent),EEvent.Stats_SpecialSkill);
		m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(DodgeEvent),EEvent.Stats_Dodge);
		m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(GoalInterceptEvent),EEvent.Stats_KeepIntercept);
		m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(GoalTakeBallEvent),EEvent.Stats_KeepCatch);
		m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(GoalDiveEvent),EEvent.Stats_KeepDiveTry);
		m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(GoalStopEvent),EEvent.Stats_KeepDiveEnd);
		m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(GoalCatchEvent),EEvent.Stats_KeepDiveSuccess);
		m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(FoulEvent),EEvent.Foul);
		m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(FoulMarkedEvent),EEvent.Foul_Marked);
		m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(FoulValidEvent),EEvent.Foul_Validated);
		m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(GoalEvent),EEvent.Goal);
		m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(EndOfRoundEvent),EEvent.EndGame);
		m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(KickOffEvent),EEvent.KickOff);

		if (m_IsDebugging)
		{
			m_AssetManager = Singleton<AssetManager>.Instance;

			m_DebugGO = m_AssetManager.InstantiatePrefab("Prefabs/Screen/Debug/DebugAchievementsAsset");
			if (m_DebugGO == null)
			{
				m_IsDebugging = false;
				return;
			}
			
			m_DebugText = m_DebugGO.GetComponent<tk2dTextMesh>();
			if (m_DebugText == null)
			{
				m_IsDebugging = false;
				return;
			}
			
			m_DebugText.text = "TEAM 0 - Score = 0\n     "+
				"Passes= 0 (0 best serie)\n     "+
					"Shoots= 0 (0 scored)\n          inc. Volleys= 0 (0), Heads= 0 (0)\n     "+
					"Fouls= 0 (0 marked & 0 validated)\n     "+
					"Dribbles= 0 (0 dodged)\n     "+
					"GoalKeeps= 0\n     "+
					"Tackles= 0 (0 taken)\n     "+
					"SSkills= 0   SDribbles= 0\nTEAM 1 - Score = 0\n     "+
					"Passes= 0 (0 best serie)\n     "+
					"Shoots= 0 (0 scored)\n          inc. Volleys= 0 (0), Heads= 0 (0)\n     "+
					"Fouls= 0 (0 marked & 0 validated)\n     "+
					"Dribbles= 0 (0 dodged)\n     "+
					"GoalKeeps= 0\n     "+
					"Tackles= 0 (0 taken)\n    "+
					"SSkills= 0   SDribbles= 0";
			m_DebugText.maxChars = m_DebugText.text.Length;
			m_DebugText.Commit();
		}

		m_AchievementsDone[0] = false;
		m_AchievementsDone[1] = false;
		
		m_DataTable = dataTable;

	}
	
	/// <summary>
	/// PassEvent is the function that receives the Events messages and update the stats on the SStats variables
	/// </summary>
	private void PassEvent(object[] args){
		// When args[0] is false nothing is counted, but the shot and intercept flags are still
		// cleared below.
		if((bool)args[0]){
			// A series counts consecutive passes by one side; a pass by the other side restarts it
			// at 1. Example: left passes three times (series 3), then right passes once (series
			// 1); left's BestPassesSerie stays 3.
			if(m_LastWithBallWasLeftTeam == (bool)args[1]){
				m_PassSerie ++;
			}
			else{
				m_PassSerie = 1;
				m_LastWithBallWasLeftTeam = (bool)args[1];
			}
			
			// args[1] true means the left team, team 0.
			if((bool)args[1]){
				m_Team0RoundStats.Passes ++;
				if(m_Team0RoundStats.BestPassesSerie < m_PassSerie){
					m_Team0RoundStats.BestPassesSerie = m_PassSerie;
				}
			}
			else{
				m_Team1RoundStats.Passes ++;
				if(m_Team1RoundStats.BestPassesSerie < m_PassSerie){
					m_Team1RoundStats.BestPassesSerie = m_PassSerie;
				}
			}
		}
		
		m_WaitingAfterShoot = false;
		m_GoalKeeperHasIntercepted = false;
		UpdateDebug ();
		UnlockAchievements();
	}
	
	/// <summary>
	/// ShootEvent is the function that receives the Events messages and update the stats on the SStats variables
	/// </summary>
	private void ShootEvent(object[] args){

		if((bool)args[0]){
			m_Team0RoundStats.Shoots ++;
			m_LastShootType = EShootType.Normal;
			EShootType lShootType = (EShootType)(int)args[1];
			if(lShootType == EShootType.Head){
				m_Team0RoundStats.Heads ++;
				m_LastShootType = EShootType.Head;
			}
			else if(	lShootType == EShootType.VolleyLeft
			        	|| lShootType == EShootType.VolleyRight
			        	|| lShootType == EShootType.HighVolleyLeft
			        	|| lShootType == EShootType.HighVolleyRight){
				m_Team0RoundStats.Volleys ++;
				// Every volley kind is stored as VolleyLeft, which GoalEvent reads as "any
				// volley"; a goal after a VolleyRight or a high volley is counted in
				// ScoredVolleys.
				m_LastShootType = EShootType.VolleyLeft;
			}
		}
		else{
			m_Team1RoundStats.Shoots ++;
			m_LastShootType = EShootType.Normal;
			EShootType lShootType = (EShootType)(int)args[1];
			if(lShootType == EShootType.Head){
				m_Team1RoundStats.Heads ++;
				m_LastShootType = EShootType.Head;
			}
			else if(	lShootType == EShootType.VolleyLeft
			        	|| lShootType == EShootType.VolleyRight
			        	|| lShootType == EShootType.HighVolleyLeft
			        	|| lShootType == EShootType.HighVolleyRight){
				m_Team1RoundStats.Volleys ++;
				// Same folding of the four volley kinds into VolleyLeft as for team 0.
				m_LastShootType = EShootType.VolleyLeft;
			}
		}
		
		m_LastWithBallWasLeftTeam = (bool)args[0];
		m_WaitingAfterShoot = true;
		m_GoalKeeperHasIntercepted = false;
		UpdateDebug ();
		UnlockAchievements();
	}
	
	/// <summary>
	/// GoalEvent is the function that receives the Events messages and update the stats on the SStats variables
	/// </summary>
	private void GoalEvent(object[] args){
		bool lIsLeft = false;
		// args[0] is an int team index; 0 is the left team (team 0), any other value team 1.
		if((int)args[0] == 0){
			lIsLeft = true;
		}
		
		if(lIsLeft){
			m_Team0RoundStats.Score ++;
			// Only a goal that follows a shot or special skill, with no pass, foul, tackle,
			// dribble, dodge or goal in between, is split into scored heads, volleys and shots;
			// any other goal raises Score alone.
			if(m_WaitingAfterShoot){
				if(m_LastShootType == EShootType.Head){
					m_Team0RoundStats.ScoredHeads ++;
				}
				else if (m_LastShootType == EShootType.VolleyLeft){
					m_Team0RoundStats.ScoredVolleys ++;
				}else {
					m_Team0RoundStats.ScoredShoots ++;
				}
			}
		}
		else{
			m_Team1RoundStats.Score ++;
			if(m_WaitingAfterShoot){
				if(m_LastShootType == EShootType.Head){
					m_Team1RoundStats.ScoredHeads ++;
				}
				else if (m_LastShootType == EShootType.VolleyLeft){
					m_Team1RoundStats.ScoredVolleys ++;
				}else {
					m_Team1RoundStats.ScoredShoots ++;
				}
			}
		}

		m_WaitingAfterShoot = false;
		m_LastWithBallWasLeftTeam = lIsLeft;
		m_GoalKeeperHasIntercepted = false;
		UpdateDebug ();
		UnlockAchievements();
	}
	
	/// <summary>
	/// FoulEvent is the function that receives the Events messages and update the stats on the SStats variables
	/// </summary>
	private void FoulEvent(object[] args){
		IAvatar lAvatar = (IAvatar)args[0];
		// Only fouls by a controlled avatar count here; marked and validated fouls count for any
		// avatar.
		if (!lAvatar.IsControlled){
			return;
		}

		if(lAvatar.Team.IsLeftSide) {
			m_Team0RoundStats.Fouls ++;
		}
		else {
			m_Team1RoundStats.Fouls ++;
		}
		
		m_GoalKeeperHasIntercepted = false;
		m_WaitingAfterShoot = false;
		UpdateDebug ();
		UnlockAchievements();
	}
	
	/// <summary>
	/// FoulMarkedEvent is the function that receives the Events messages and update the stats on the SStats variables
	/// </summary>
	private void FoulMarkedEvent(object[] args){
		IAvatar lAvatar = (IAvatar)args[0];
		if(lAvatar.Team.IsLeftSide) {
			m_Team0RoundStats.MarkedFouls ++;
		}
		else {
			m_Team1RoundStats.MarkedFouls ++;
		}
		
		m_GoalKeeperHasIntercepted = false;
		m_WaitingAfterShoot = false;
		UpdateDebug ();
		UnlockAchievements ();
	}
	
	/// <summary>
	/// FoulValidEvent is the function that receives the Events messages and update the stats on the SStats variables
	/// </summary>
	private void FoulValidEvent(object[] args){
		IAvatar lAvatar = (IAvatar)args[0];
		if(lAvatar.Team.IsLeftSide) {
			m_Team0RoundStats.ValidatedFouls ++;
		}
		else {
			m_Team1RoundStats.ValidatedFouls ++;
		}
		
		m_GoalKeeperHasIntercepted = false;
		m_WaitingAfterShoot = false;
		UpdateDebug ();
		UnlockAchievements ();
	}
	
	/// <summary>
	/// DribbleEvent is the function that receives the Events messages and update the stats on the SStats variables
	/// </summary>
	private void DribbleEvent(object[] args){
		// Dribble events within 1.5 s of the last counted one are ignored entirely, flags
		// included. Example: counted at 10.0 s, the next counts only after 11.5 s.
		if(m_LastDribbleTime + 1.5f < Time.time){

			IAvatar lAvatar = (IAvatar)args[0];
			bool lIsLeft = lAvatar.Team.IsLeftSide;

			// The dribble style is an ETeam value; a style outside these eight cases still counts
			// in Dribbles below.
			switch(lAvatar.GetDribble()){
				case ETeam.Stripped :
					if(lIsLeft){
						m_Team0RoundStats.DribbleStripped ++;
					}else {
						m_Team1RoundStats.DribbleStripped ++;
					}
					break;
				case ETeam.Granates :
					if(lIsLeft){
						m_Team0RoundStats.DribbleGranates ++;
					}else {
						m_Team1RoundStats.DribbleGranates ++;
					}
					break;
				case ETeam.Tanneds :
					if(lIsLeft){
						m_Team0RoundStats.DribbleTanneds ++;
					}else {
						m_Team1RoundStats.DribbleTanneds ++;
					}
					break;
				case ETeam.IntentionalFoolers :
					if(lIsLeft){
						m_Team0RoundStats.DribbleIntentionalFoulers ++;
					}else {
						m_Team1RoundStats.DribbleIntentionalFoulers ++;
					}
					break;
				case ETeam.PinkGang :
					if(lIsLeft){
						m_Team0RoundStats.DribblePinkGang ++;
					}else {
						m_Team1RoundStats.DribblePinkGang ++;
					}
					break;
				case ETeam.Unibrownies :
					if(lIsLeft){
						m_Team0RoundStats.DribbleUnibrownies ++;
					}else {
						m_Team1RoundStats.DribbleUnibrownies ++;
					}
					break;
				case ETeam.RollingPlayers :
					if(lIsLeft){
						m_Team0RoundStats.DribbleRollingPlayers ++;
					}else {
						m_Team1RoundStats.DribbleRollingPlayers ++;
					}
					break;
				case ETeam.EasternIceCubes :
					if(lIsLeft){
						m_Team0RoundStats.DribbleEasternIcecubes ++;
					}else {
						m_Team1RoundStats.DribbleEasternIcecubes ++;
					}
					break;
			}

			if(lIsLeft){
				m_Team0RoundStats.Dribbles ++;
			}else {
				m_Team1RoundStats.Dribbles ++;
			}



			m_WaitingAfterShoot = false;
			m_LastWithBallWasLeftTeam = lIsLeft;
			m_GoalKeeperHasIntercepted = false;
			m_LastDribbleTime  = Time.time;
			UpdateDebug ();
			UnlockAchievements ();
		}
	}
	
	/// <summary>
	/// GoalDiveEvent is the function that receives the Events messages and update the stats on the SStats variables
	/// </summary>
	private void GoalDiveEvent(object[] args){
		m_GoalKeeperHasDived = true;
	}
	
	/// <summary>
	/// GoalStopEvent is the function that receives the Events messages and update the stats on the SStats variables
	/// </summary>
	private void GoalStopEvent(object[] args){
		m_GoalKeeperHasDived = false;
	}
	
	/// <summary>
	/// GoalCatchEvent is the function that receives the Events messages and update the stats on the SStats variables
	/// </summary>
	private void GoalCatchEvent(object[] args){
		// A catch counts as a save only while a dive is open (Stats_KeepDiveTry seen,
		// Stats_KeepDiveEnd not yet). The flag is consumed, so one dive gives at most one save.
		if(m_GoalKeeperHasDived){
			m_GoalKeeperHasDived = false;
			// args[0] true credits team 0.
			if((bool)args[0]){
				m_Team0RoundStats.GoalStops ++;
			}
			else{
				m_Team1RoundStats.GoalStops ++;
			}
			UpdateDebug ();
			UnlockAchievements ();
		}
	}
	
	/// <summary>
	/// GoalTakeBallEvent is the function that receives the Events messages and update the stats on the SStats variables
	/// </summary>
	private void GoalTakeBallEvent(object[] args){
		// A catch counts as a save only after an intercept with no pass, shot, goal, foul, tackle,
		// dribble, dodge or skill in between, since each of those clears the flag.
		if(m_GoalKeeperHasIntercepted){
			m_GoalKeeperHasIntercepted = false;
			if((bool)args[0]){
				m_Team0RoundStats.GoalStops ++;
			}
			else{
				m_Team1RoundStats.GoalStops ++;
			}
		}

		UpdateDebug ();
		UnlockAchievements ();
	}
	
	/// <summary>
	/// GoalInterceptEvent is the function that receives the Events messages and update the stats on the SStats variables
	/// </summary>
	private void GoalInterceptEvent(object[] args){
		m_GoalKeeperHasIntercepted = true;
	}
	
	/// <summary>
	/// TackleEvent is the function that receives the Events messages and update the stats on the SStats variables
	/// </summary>
	private void TackleEvent(object[] args){
		// args[0] is the tackling side, args[1] the tackled side.
		if(((AvatarDirector)args[0]).IsLeftSide){
			m_Team0RoundStats.Tackles ++;
		}
		else {
			m_Team1RoundStats.Tackles ++;
		}

		if(((AvatarDirector)args[1]).IsLeftSide){
			m_Team0RoundStats.Tackled ++;
		}
		else {
			m_Team1RoundStats.Tackled ++;
		}
		
		m_WaitingAfterShoot = false;
		m_GoalKeeperHasIntercepted = false;
		UpdateDebug ();
		UnlockAchievements ();
	}
	
	/// <summary>
	/// DodgeEvent is the function that receives the Events messages and update the stats on the SStats variables
	/// </summary>
	private void DodgeEvent(object[] args){
		IAvatar lAvatar = (IAvatar)args[0];
		bool lIsLeft = lAvatar.Team.IsLeftSide;

		if(lIsLeft){
			m_Team0RoundStats.Dodges ++;
		}else {
			m_Team1RoundStats.Dodges ++;
		}
		
		m_WaitingAfterShoot = false;
		m_LastWithBallWasLeftTeam = lIsLeft;
		m_GoalKeeperHasIntercepted = false;
		UpdateDebug ();
		UnlockAchievements ();
	}
	
	/// <summary>
	/// SpecialSkillEvent is the function that receives the Events messages and update the stats on the SStats variables
	/// </summary>
	private void SpecialSkillEvent(object[] args){
		bool lIsLeft = (bool)args[0];

		if(lIsLeft){
			// In args[1], 2 marks a super dribble, counted in SuperDribbles and the SpeDribble
			// fields; any other value counts as a special skill. args[2] is the ETeam of the
			// skill's style.
			if((int)args[1] == 2){
				m_Team0RoundStats.SuperDribbles ++;
			}else {
				m_Team0RoundStats.Specialskills ++;
			}

			switch((ETeam)(int)args[2]){
				case ETeam.Stripped :
					if((int)args[1] == 2){
						m_Team0RoundStats.SpeDribbleStripped ++;
					}
					else {
						m_Team0RoundStats.SpecialStripped ++;
					}
					break;
				case ETeam.Granates :
					if((int)args[1] == 2){
						m_Team0RoundStats.SpeDribbleGranates ++;
					}
					else {
						m_Team0RoundStats.SpecialGranates ++;
					}
					break;
				case ETeam.Unibrownies :
					if((int)args[1] == 2){
						m_Team0RoundStats.SpeDribbleUnibrownies ++;
					}
					else {
						m_Team0RoundStats.SpecialUnibrownies ++;
					}
					break;
				case ETeam.IntentionalFoolers :
					if((int)args[1] == 2){
						m_Team0RoundStats.SpeDribbleIntentionalFoulers ++;
					}
					else {
						m_Team0RoundStats.SpecialIntentionalFoulers ++;
					}
					break;
				case ETeam.PinkGang :
					if((int)args[1] == 2){
						m_Team0RoundStats.SpeDribblePinkGang ++;
					}
					else {
						m_Team0RoundStats.SpecialPinkGang ++;
					}
					break;
				case ETeam.RollingPlayers :
					if((int)args[1] == 2){
						m_Team0RoundStats.SpeDribbleRollingPlayers ++;
					}
					else {
						m_Team0RoundStats.SpecialRollingPlayers ++;
					}
					break;
				case ETeam.EasternIceCubes :
					if((int)args[1] == 2){
						m_Team0RoundStats.SpeDribbleEasternIcecubes ++;
					}
					else {
						m_Team0RoundStats.SpecialEasternIcecubes ++;
					}
					break;
				case ETeam.Tanneds :
					if((int)args[1] == 2){
						m_Team0RoundStats.SpeDribbleTanneds ++;
					}
					else {
						m_Team0RoundStats.SpecialTanneds ++;
					}
					break;
			}
		}
		else {
			if((int)args[1] == 2){
				m_Team1RoundStats.SuperDribbles ++;
			}else {
				m_Team1RoundStats.Specialskills ++;
			}

			switch((ETeam)(int)args[2]){
				case ETeam.Stripped :
					if((int)args[1] == 2){
						m_Team1RoundStats.SpeDribbleStripped ++;
					}
					else {
						m_Team1RoundStats.SpecialStripped ++;
					}
					break;
				case ETeam.Granates :
					if((int)args[1] == 2){
						m_Team1RoundStats.SpeDribbleGranates ++;
					}
					else {
						m_Team1RoundStats.SpecialGranates ++;
					}
					break;
				case ETeam.Unibrownies :
					if((int)args[1] == 2){
						m_Team1RoundStats.SpeDribbleUnibrownies ++;
					}
					else {
						m_Team1RoundStats.SpecialUnibrownies ++;
					}
					break;
				case ETeam.IntentionalFoolers :
					if((int)args[1] == 2){
						m_Team1RoundStats.SpeDribbleIntentionalFoulers ++;
					}
					else {
						m_Team1RoundStats.SpecialIntentionalFoulers ++;
					}
					break;
				case ETeam.PinkGang :
					if((int)args[1] == 2){
						m_Team1RoundStats.SpeDribblePinkGang ++;
					}
					else {
						m_Team1RoundStats.SpecialPinkGang ++;
					}
					break;
				case ETeam.RollingPlayers :
					if((int)args[1] == 2){
						m_Team1RoundStats.SpeDribbleRollingPlayers ++;
					}
					else {
						m_Team1RoundStats.SpecialRollingPlayers ++;
					}
					break;
				case ETeam.EasternIceCubes :
					if((int)args[1] == 2){
						m_Team1RoundStats.SpeDribbleEasternIcecubes ++;
					}
					else {
						m_Team1RoundStats.SpecialEasternIcecubes ++;
					}
					break;
				case ETeam.Tanneds :
					if((int)args[1] == 2){
						m_Team1RoundStats.SpeDribbleTanneds ++;
					}
					else {
						m_Team1RoundStats.SpecialTanneds ++;
					}
					break;
			}
		}

		// Type 3 also counts as a pass for the same side. PassEvent clears m_WaitingAfterShoot, so
		// this call must stay before the flag is set to true below, or a goal after this skill
		// would not be split into scored heads, volleys or shots. PassEvent also runs UpdateDebug
		// and UnlockAchievements, so both run twice for this event.
		if((int)args[1] == 3){
			PassEvent (new object[]{true,lIsLeft});
		}

		// A skill opens the same window as a shot. A following goal is split by the
		// m_LastShootType left from the last ShootEvent, because this method does not change it.
		m_WaitingAfterShoot = true;
		m_LastWithBallWasLeftTeam = (bool)args[0];
		m_GoalKeeperHasIntercepted = false;
		UpdateDebug();
		UnlockAchievements ();
	}
	
	/// <summary>
	/// EndOfRoundEvent is the function that receives the Events messages and update the stats on the SStats variables
	/// </summary>
	private void EndOfRoundEvent(object[] args){
		// EndGame may arrive more than once per round. This flag, reopened only by KickOffEvent,
		// stores each round once, so the two match lists stay the same length.
		if(m_EndRoundListening){
			m_EndRoundListening = false;
			// RealScore comes from the DataTable, not from the Score counter, and is what the
			// round-based conditions compare.
			m_Team0RoundStats.RealScore = m_DataTable.TeamsScore[0];
			m_Team1RoundStats.RealScore = m_DataTable.TeamsScore[1];
			// SStats is a struct, so the lists keep copies; later changes to the round stats leave
			// stored rounds untouched.
			m_Team0MatchStats.Add(m_Team0RoundStats);
			m_Team1MatchStats.Add(m_Team1RoundStats);
			// The round stats still hold the values just stored until the next kick-off; this flag
			// keeps the "at least" conditions from counting them twice.
			m_JustStockedLastRound = true;
			UpdateDebug();
			UnlockAchievements ();
		}
	}
	
	/// <summary>
	/// KickOffEvent is the function that receives the Events messages and update the stats on the SStats variables
	/// </summary>
	private void KickOffEvent(object[] args){
		m_EndRoundListening = true;
		
		// Clearing here rather than at round end keeps the last round readable through
		// Team0RoundStats and Team1RoundStats between rounds.
		m_Team0RoundStats = default(SStats);
		m_Team1RoundStats = default(SStats);

		m_JustStockedLastRound = false;
	
		// ETeam.Count marks the field as unset; it is read on the first kick-off only and kept for
		// the whole match.
		if(m_CurrentField == ETeam.Count){
			m_CurrentField = m_DataTable.Field.FieldEnum;
		}
	}

	//------------------------ ACHIEVEMENTS ------------------------

	/// <summary>
	/// UnlockAchievements gets the current game field and check if the player has complete the achievements
	/// </summary>
	private void UnlockAchievements(){
		// Challenges are checked only in story mode. Fields without a case here, Stripped among
		// them, check nothing.
		if(Singleton<GameFactory>.Instance.StoryMode){

			switch(this.m_CurrentField){
				case ETeam.Granates :
					UnlockGranates ();
					break;
				case ETeam.Tanneds :
					UnlockTanneds ();
					break;
				case ETeam.IntentionalFoolers :
					UnlockIntentionalFoulers ();
					break;
				case ETeam.PinkGang :
					UnlockPinkGang ();
					break;
				case ETeam.Unibrownies :
					UnlockUnibrownies ();
					break;
				case ETeam.RollingPlayers :
					UnlockRollingPlayers ();
					break;
				case ETeam.EasternIceCubes :
					UnlockEasternIcecubes ();
					break;
				case ETeam.Ultimate :
					UnlockUltimate ();
					break;
			}

			// Once m_Fake is set, both challenges are marked done after the checks, so no further
			// feedback is sent for them.
			if(this.m_Fake){
				m_AchievementsDone[0] = true;
				m_AchievementsDone[1] = true;
			}
		}
	}

	/// <summary>
	/// UnlockGranates checks if the player has completed the achievements in the Granates field
	/// </summary>
	private void UnlockGranates(){
		// Only finished rounds are looked at, so this challenge can be met at a round's end at the
		// earliest.
		if(WinARoundByAtLeast(3)){
			// Feedback is sent only the first time a challenge is met; the flag then stays set,
			// since nothing after the constructor clears it.
			if(!m_AchievementsDone[0]){
				m_NotifierManager.SendEvent(EEvent.Stats_Feedback,new object[]{"AchievementDone"});
			}
			m_AchievementsDone[0] = true;
		}
		if(DodgedAtLeast(3)){
			if(!m_AchievementsDone[1]){
				m_NotifierManager.SendEvent(EEvent.Stats_Feedback,new object[]{"AchievementDone"});
			}
			m_AchievementsDone[1] = true;
		}
	}

	/// <summary>
	/// UnlockTanneds checks if the player has completed the achievements in the Tanneds field
	/// </summary>
	private void UnlockTanneds(){
		if(WinAllRoundsByAtLeast(2)){
			if(!m_AchievementsDone[0]){
				m_NotifierManager.SendEvent(EEvent.Stats_Feedback,new object[]{"AchievementDone"});
			}
			m_AchievementsDone[0] = true;
		}
		if(DribblesAtLeast(15)){
			if(!m_AchievementsDone[1]){
				m_NotifierManager.SendEvent(EEvent.Stats_Feedback,new object[]{"AchievementDone"});
			}
			m_AchievementsDone[1] = true;
		}
	}
	
	/// <summary>
	/// UnlockIntentionalFoulers checks if the player has completed the achievements in the Intentional Foulers field
	/// </summary>
	private void UnlockIntentionalFoulers(){
		if(NoMarkedFouls()){
			if(!m_AchievementsDone[0]){
				m_NotifierManager.SendEvent(EEvent.Stats_Feedback,new object[]{"AchievementDone"});
			}
			m_AchievementsDone[0] = true;
		}
		if(TackledAtLeast(10)){
			if(!m_AchievementsDone[1]){
				m_NotifierManager.SendEvent(EEvent.Stats_Feedback,new object[]{"AchievementDone"});
			}
			m_AchievementsDone[1] = true;
		}
	}
	
	/// <summary>
	/// UnlockPinkGang checks if the player has completed the achievements in the Pink Gang field
	/// </summary>
	private void UnlockPinkGang(){
		// Both parts read finished rounds only, so this is met at a round's end at the earliest.
		if(WinMatch () && ScoredAtLeast(10)){
			if(!m_AchievementsDone[0]){
				m_NotifierManager.SendEvent(EEvent.Stats_Feedback,new object[]{"AchievementDone"});
			}
			m_AchievementsDone[0] = true;
		}
		if(UsedSpecialskillAtLeast(3)){
			if(!m_AchievementsDone[1]){
				m_NotifierManager.SendEvent(EEvent.Stats_Feedback,new object[]{"AchievementDone"});
			}
			m_AchievementsDone[1] = true;
		}
	}
	
	/// <summary>
	/// UnlockUnibrownies checks if the player has completed the achievements in the Unibrownies field
	/// </summary>
	private void UnlockUnibrownies(){
		if(TakeNoGoalInARound()){
			if(!m_AchievementsDone[0]){
				m_NotifierManager.SendEvent(EEvent.Stats_Feedback,new object[]{"AchievementDone"});
			}
			m_AchievementsDone[0] = true;
		}
		if(PassesInARowAtLeast(10)){
			if(!m_AchievementsDone[1]){
				m_NotifierManager.SendEvent(EEvent.Stats_Feedback,new object[]{"AchievementDone"});
			}
			m_AchievementsDone[1] = true;
		}
	}
	
	/// <summary>
	/// UnlockRollingPlayers checks if the player has completed the achievements in the Rolling Players field
	/// </summary>
	private void UnlockRollingPlayers(){
		if(NoFoulsInARound()){
			if(!m_AchievementsDone[0]){
				m_NotifierManager.SendEvent(EEvent.Stats_Feedback,new object[]{"AchievementDone"});
			}
			m_AchievementsDone[0] = true;
		}
		if(MarkedFoulsAtLeast(5)){
			if(!m_AchievementsDone[1]){
				m_NotifierManager.SendEvent(EEvent.Stats_Feedback,new object[]{"AchievementDone"});
			}
			m_AchievementsDone[1] = true;
		}

	}
	
	/// <summary>
	/// UnlockEasternIcecubes checks if the player has completed the achievements in the Eastern Icecubes field
	/// </summary>
	private void UnlockEasternIcecubes(){
		if(SpecificDribblesAtLeast (3,ETeam.PinkGang)){
			if(!m_AchievementsDone[0]){
				m_NotifierManager.SendEvent(EEvent.Stats_Feedback,new object[]{"AchievementDone"});
			}
			m_AchievementsDone[0] = true;
		}
		if(GoalStopsAtLeast (5)){
			if(!m_AchievementsDone[1]){
				m_NotifierManager.SendEvent(EEvent.Stats_Feedback,new object[]{"AchievementDone"});
			}
			m_AchievementsDone[1] = true;
		}
	}
	
	/// <summary>
	/// UnlockUltimate checks if the player has completed the achievements in the Ultimate field
	/// </summary>
	private void UnlockUltimate(){
		if(GoalsInARoundAtLeast(6)){
			if(!m_AchievementsDone[0]){
				m_NotifierManager.SendEvent(EEvent.Stats_Feedback,new object[]{"AchievementDone"});
			}
			m_AchievementsDone[0] = true;
		}
		if(DifferentDribblesInTeam () >= 3){
			if(!m_AchievementsDone[1]){
				m_NotifierManager.SendEvent(EEvent.Stats_Feedback,new object[]{"AchievementDone"});
			}
			m_AchievementsDone[1] = true;
		}
	}

	//  ------------------ CONDITIONS --------------------

	/// <summary>
	/// WinMatch returns true if the player has won more of the finished rounds than it has not won.
	/// </summary>
	private bool WinMatch(){
		int lWinCounter = 0;
		// The two match lists are always appended together, so index i is the same round in both.
		for(int i = 0; i < m_Team0MatchStats.Count;  i++){
			SStats lStats0 = m_Team0MatchStats[i];
			SStats lStats1 = m_Team1MatchStats[i];
			// A drawn round counts as not won. Example: won, drawn, won gives 1 - 1 + 1 = 1, true;
			// won, lost gives 0, false; no finished round gives false.
			if(lStats0.RealScore > lStats1.RealScore){
				lWinCounter ++;
			}else {
				lWinCounter --;
			}
		}
		return lWinCounter > 0;
	}

	/// <summary>
	/// ScoredAtLeast returns if the player has scored a total of goals in the finished rounds.
	/// </summary>
	private bool ScoredAtLeast(int goals){
		int lTotalGoals = 0;
		foreach(SStats lStats in m_Team0MatchStats){
			lTotalGoals += lStats.RealScore;
		}
		if(lTotalGoals >= goals){
			return true;
		}
		return false;
	}

	/// <summary>
	/// WinAllRoundsByAtLeast returns true if the player has won all finished rounds of the match by a minimum of goals.
	/// </summary>
	private bool WinAllRoundsByAtLeast(int goals){
		for(int i = 0; i < m_Team0MatchStats.Count;  i++){
			SStats lStats0 = m_Team0MatchStats[i];
			SStats lStats1 = m_Team1MatchStats[i];
			if(lStats0.RealScore - lStats1.RealScore < goals){
				return false;
			}
		}
		// The loop passes trivially on an empty list; this keeps the result false then. Example
		// with goals 2: 3-1 and 4-2 gives true, 3-1 and 3-2 gives false.
		return m_Team0MatchStats.Count > 0;
	}

	/// <summary>
	/// WinARoundByAtLeast returns true if the player has won a finished round of the match by a minimum of goals.
	/// </summary>
	private bool WinARoundByAtLeast(int goals){
		for(int i = 0; i < m_Team0MatchStats.Count ; i++){
			SStats lStats0 = m_Team0MatchStats[i];
			SStats lStats1 = m_Team1MatchStats[i];
			if(lStats0.RealScore - lStats1.RealScore >= goals){
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// GoalsInARoundAtLeast returns true if the home team has scored in a finished round a minimum of goals.
	/// </summary>
	private bool GoalsInARoundAtLeast(int goals){
		// Unlike most conditions, this and DifferentDribblesInTeam use the home team rather than
		// always team 0.
		List<SStats> lStats = (m_DataTable.TeamAtHome == 0) ? m_Team0MatchStats : m_Team1MatchStats;
		foreach(SStats lStat in lStats){
			if(lStat.RealScore >= goals){
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// TakeNoGoalInARound returns true if the player has received none goal in a finished round.
	/// </summary>
	private bool TakeNoGoalInARound(){
		// Team 1's RealScore is the number of goals team 0 conceded in that round.
		foreach(SStats lStats in m_Team1MatchStats){
			if(lStats.RealScore == 0){
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// OverHeadScoredAtLeast returns true if the player has scored with an overhead at least times times (including in current round).
	/// </summary>
	private bool OverHeadScoredAtLeast(int times){
		int lOverheads = 0;
		foreach(SStats lStats in m_Team0MatchStats){
			lOverheads += lStats.ScoredHeads + lStats.ScoredVolleys;
		}
		if(!m_JustStockedLastRound){
			lOverheads += m_Team0RoundStats.ScoredHeads + m_Team0RoundStats.ScoredVolleys;
		}
		if(lOverheads >= times){
			return true;
		}
		return false;
	}

	/// <summary>
	/// DodgedAtLeast returns true if the player has dodged an opponent at least times times (including in current round).
	/// </summary>
	private bool DodgedAtLeast(int times){
		int lDodges = 0;
		foreach(SStats lStats in m_Team0MatchStats){
			lDodges += lStats.Dodges;
		}
		// The running round is added only if it was not just stored, so each round is counted
		// once.
		if(!m_JustStockedLastRound){
			lDodges += m_Team0RoundStats.Dodges;
		}
		if(lDodges >= times){
			return true;
		}
		return false;
	}

	/// <summary>
	/// DribblesAtLeast returns true if the player has beaten an opponent at least times times (including in current round).
	/// </summary>
	private bool DribblesAtLeast(int dribbles){
		int lDribbles = 0;
		foreach(SStats lStats in m_Team0MatchStats){
			// Super dribbles from special skills count alongside plain dribbles.
			lDribbles += lStats.Dribbles + lStats.SuperDribbles;
		}
		if(!m_JustStockedLastRound){
			lDribbles += m_Team0RoundStats.Dribbles + m_Team0RoundStats.SuperDribbles;
		}
		if(lDribbles >= dribbles){
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// SpecificDribblesAtLeast returns true if the player has beaten an opponent with the dribble of a specific team at least dribbles times (including in current round).
	/// </summary>
	private bool SpecificDribblesAtLeast(int dribbles, ETeam team){
		int lDribbles = 0;
		foreach(SStats lStats in m_Team0MatchStats){
			// Only the eight style cases add; any other team value adds nothing.
			switch(team){
				case ETeam.Stripped :
					lDribbles += lStats.DribbleStripped;
					break;
				case ETeam.Granates :
					lDribbles += lStats.DribbleGranates;
					break;
				case ETeam.Tanneds :
					lDribbles += lStats.DribbleTanneds;
					break;
				case ETeam.IntentionalFoolers :
					lDribbles += lStats.DribbleIntentionalFoulers;
					break;
				case ETeam.PinkGang :
					lDribbles += lStats.DribblePinkGang;
					break;
				case ETeam.Unibrownies :
					lDribbles += lStats.DribbleUnibrownies;
					break;
				case ETeam.RollingPlayers :
					lDribbles += lStats.DribbleRollingPlayers;
					break;
				case ETeam.EasternIceCubes :
					lDribbles += lStats.DribbleEasternIcecubes;
					break;
			}
		}
		if(!m_JustStockedLastRound){
			switch(team){
				case ETeam.Stripped :
					lDribbles += m_Team0RoundStats.DribbleStripped;
					break;
				case ETeam.Granates :
					lDribbles += m_Team0RoundStats.DribbleGranates;
					break;
				case ETeam.Tanneds :
					lDribbles += m_Team0RoundStats.DribbleTanneds;
					break;
				case ETeam.IntentionalFoolers :
					lDribbles += m_Team0RoundStats.DribbleIntentionalFoulers;
					break;
				case ETeam.PinkGang :
					lDribbles += m_Team0RoundStats.DribblePinkGang;
					break;
				case ETeam.Unibrownies :
					lDribbles += m_Team0RoundStats.DribbleUnibrownies;
					break;
				case ETeam.RollingPlayers :
					lDribbles += m_Team0RoundStats.DribbleRollingPlayers;
					break;
				case ETeam.EasternIceCubes :
					lDribbles += m_Team0RoundStats.DribbleEasternIcecubes;
					break;
			}
		}
		if(lDribbles >= dribbles){
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// NoMarkedFouls returns true if the player has no marked foul in any finished round of the match.
	/// </summary>
	private bool NoMarkedFouls(){
		// Only finished rounds are read; with none finished this returns false.
		foreach(SStats lStats in m_Team0MatchStats){
			if(lStats.MarkedFouls != 0){
				return false;
			}
		}
		return m_Team0MatchStats.Count > 0;
	}

	/// <summary>
	/// NoFoulsInARound returns true if the player has no foul (not regarding if were marked as foul or not) in some finished round.
	/// </summary>
	private bool NoFoulsInARound(){
		// Fouls only counts fouls by controlled avatars, so uncontrolled fouls do not spoil a
		// round.
		foreach(SStats lStats in m_Team0MatchStats){
			if(lStats.Fouls == 0){
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// MarkedFoulsAtLeast returns true if the player has a minimum of times marked fouls in the whole game.
	/// </summary>
	private bool MarkedFoulsAtLeast(int times){
		int lMarkedFouls = 0;
		foreach(SStats lStats in m_Team0MatchStats){
			lMarkedFouls += lStats.MarkedFouls;
		}
		if(!m_JustStockedLastRound){
			lMarkedFouls += m_Team0RoundStats.MarkedFouls;
		}
		if(lMarkedFouls >= times){
			return true;
		}
		return false;
	}

	/// <summary>
	/// TackledAtLeast returns true if the player has tackled at least times times (including in current round).
	/// </summary>
	private bool TackledAtLeast(int times){
		int lTacklesReceived = 0;
		foreach(SStats lStats in m_Team0MatchStats){
			// Sums tackles made by team 0 (Tackles), not tackles received (Tackled).
			lTacklesReceived += lStats.Tackles;
		}
		if(!m_JustStockedLastRound){
			lTacklesReceived += m_Team0RoundStats.Tackles;
		}
		if(lTacklesReceived >= times){
			return true;
		}
		return false;
	}

	/// <summary>
	/// UsedSpecialskillAtLeast returns true if the player has used a minimum of times Special Skill (including in current round).
	/// Not regarding if it was a perfect special skill.
	/// </summary>
	private bool UsedSpecialskillAtLeast(int times){
		int lSpecials = 0;
		foreach(SStats lStats in m_Team0MatchStats){
			lSpecials += lStats.Specialskills;
		}
		if(!m_JustStockedLastRound){
			lSpecials += m_Team0RoundStats.Specialskills;
		}
		if(lSpecials >= times){
			return true;
		}
		return false;
	}

	/// <summary>
	/// PassesInARowAtLeast returns true if the player has made a serie of passes of at least passes.
	/// Current round regarded if it has already passed.
	/// </summary>
	private bool PassesInARowAtLeast(int passes){
		// Series are compared per round, not summed: series of 6 and 5 in two rounds do not reach
		// 10.
		foreach(SStats lStats in m_Team0MatchStats){
			if(lStats.BestPassesSerie >= passes){
				return true;
			}
		}
		if(!m_JustStockedLastRound && m_Team0RoundStats.BestPassesSerie >= passes){
			return true;
		}
		return false;
	}

	/// <summary>
	/// GoalStopsAtLeast returns true if the player has stopped a minimum of stops goals.
	/// Current round regarded if it has already stopped.
	/// </summary>
	private bool GoalStopsAtLeast(int stops){
		int lSaves = 0;
		foreach(SStats lStats in m_Team0MatchStats){
			lSaves += lStats.GoalStops;
		}
		if(!m_JustStockedLastRound){
			lSaves += m_Team0RoundStats.GoalStops;
		}
		return lSaves >= stops;
	}

	/// <summary>
	/// DifferentDribblesInTeam returns the number of different dribbles among the avatars of the home team.
	/// </summary>
	private int DifferentDribblesInTeam(){
		// Counts distinct dribble styles among the home team's avatars, read from the avatars, not
		// from the stats. Example: styles A, A, B give 2.
		List<ETeam> lTypes = new List<ETeam>();
		IAvatar[] lAvatars = m_DataTable.Teams[m_DataTable.TeamAtHome].Avatars;
		foreach(IAvatar lAvatar in lAvatars){
			ETeam lDribble = lAvatar.GetDribble();
			if(!lTypes.Contains(lDribble)){
				lTypes.Add (lDribble);
			}
		}
		return lTypes.Count;
	}

	#endregion

	#region PROPERTIES

	public bool[] AchievementsDone {
		get {
			// Returns the array itself; writes through it change what the unlock checks see.
			return m_AchievementsDone;
		}
	}

	public SStats Team0RoundStats {
		get {
			// Returns a copy of the struct; changing it does not affect the table.
			return m_Team0RoundStats;
		}
	}

	public SStats Team1RoundStats {
		get {
			return m_Team1RoundStats;
		}
	}

	#endregion

	#region METHODS

	/// <summary>
	/// UpdateDebug updates the debug text if stats are being showed
	/// </summary>
	private void UpdateDebug(){
		if(m_IsDebugging){
		m_DebugText.text = "TEAM 0 - Score = "+m_Team0RoundStats.Score+""+
			"\n     Passes= "+m_Team0RoundStats.Passes+" ("+
				m_Team0RoundStats.BestPassesSerie+" best serie)"+
					"\n     Shoots= "+m_Team0RoundStats.Shoots+" ("+
						m_Team0RoundStats.ScoredShoots+" scored)"+
						"\n          inc. Volleys= "+m_Team0RoundStats.Volleys+" ("+
						m_Team0RoundStats.ScoredVolleys+"), Heads= "+
						m_Team0RoundStats.Heads+" ("+
						m_Team0RoundStats.ScoredHeads+")"+
					"\n     Fouls= "+m_Team0RoundStats.Fouls+" ("+
					m_Team0RoundStats.MarkedFouls+" marked & "+
					m_Team0RoundStats.ValidatedFouls+" validated)"+
					"\n     Dribbles= "+m_Team0RoundStats.Dribbles+" ("+
					m_Team0RoundStats.Dodges+" dodged)"+
					"\n     GoalKeeps= "+m_Team0RoundStats.GoalStops+""+
					"\n     Tackles= "+m_Team0RoundStats.Tackles+" ("+
					m_Team0RoundStats.Tackled+" taken)"+
					"\n     SSkills= "+m_Team0RoundStats.Specialskills+"   SDribbles= "+
					m_Team0RoundStats.SuperDribbles+
			"\nTEAM 1 - Score = "+m_Team1RoundStats.Score+""+
					"\n     Passes= "+m_Team1RoundStats.Passes+" ("+
					m_Team1RoundStats.BestPassesSerie+" best serie)"+
					"\n     Shoots= "+m_Team1RoundStats.Shoots+" ("+
					m_Team1RoundStats.ScoredShoots+" scored)"+
					"\n          inc. Volleys= "+m_Team1RoundStats.Volleys+" ("+
					m_Team1RoundStats.ScoredVolleys+"), Heads= "+
					m_Team1RoundStats.Heads+" ("+
					m_Team1RoundStats.ScoredHeads+")"+
					"\n     Fouls= "+m_Team1RoundStats.Fouls+" ("+
					m_Team1RoundStats.MarkedFouls+" marked & "+
					m_Team1RoundStats.ValidatedFouls+" validated)"+
					"\n     Dribbles= "+m_Team1RoundStats.Dribbles+" ("+
					m_Team1RoundStats.Dodges+" dodged)"+
					"\n     GoalKeeps= "+m_Team1RoundStats.GoalStops+""+
					"\n     Tackles= "+m_Team1RoundStats.Tackles+" ("+
					m_Team1RoundStats.Tackled+" taken)"+
					"\n     SSkills= "+m_Team1RoundStats.Specialskills+"   SDribbles= "+
					m_Team1RoundStats.SuperDribbles;
		// Setting maxChars to the text length before Commit keeps tk2dTextMesh from cutting the
		// text as the numbers grow.
		m_DebugText.maxChars = m_DebugText.text.Length;
		m_DebugText.Commit();
		}
	}

	#endregion
}
