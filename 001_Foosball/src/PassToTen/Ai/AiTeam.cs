/*
 * Runs one team's AI: it keeps per-avatar lists of nearest teammates and opponents, switches the
 * team between behaviour states in response to match events, and lets its avatars cut out passes
 * made by the other team. The constructor loads tuning constants from the AI config and subscribes
 * to match events through the NotifierManager. Each Update refreshes per-avatar data every frame,
 * opponent distances every FixedUpdateFrameInterval and teammate distances every
 * UpdateFrameInterval. Each state change checks the current state's type name, so asking again for
 * the state already running does nothing, except MatchToFormation, which restarts.
 * ModulateDifficulty must run before the clocks or the interception code read their constants.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using JalbeVio;
using JalbeVio.FSM;
using JalbeVio.XKInput;
using JalbeVio.Performance;
using MelvoNia.Ai;
using MelvoNia;
using MelvoNia.Config;
using MelvoNia.Constants;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;
using Sports.Observation;
using PassToTen;
using PassToTen.Ai.Team;
using PassToTen.Observation;
using PassToTen.Team;
using PassToTen.Ai;
using PassToTen.Ball;
using PassToTen.Avatar;

namespace PassToTen.Ai
{
	public class AiTeam : AAiTeam<IAvatar, ITeam, AiAvatar>, IObjectObserver<AvatarActionEvent>
	{
		public enum EAttackZone
		{
			OurSide,
			PreLeft,
			Left,
			PreCenter,
			Center,
			Right,
			PreRight
		}
		
		public enum EDefenseZone
		{
			EnnemySide,
			Center,
			Left,
			Right
		}
		
		/// <summary>
		/// Shared event hub, fetched once in the constructor; Shutdown must unregister exactly the
		/// delegates the constructor registers.
		/// </summary>
		protected NotifierManager m_NotifierManager;
		protected CountedUpdate m_UpdateControl = new CountedUpdate();
		/// <summary>
		/// Frames still to skip before this kind of refresh can run; a team whose identifier is 1
		/// starts at one full interval, so its first refreshes come that many Update calls later
		/// than they would from zero.
		/// </summary>
		protected int m_PhysicsWaitFrames;
		protected int m_GameWaitFrames;
		protected int m_TeamWaitFrames;
		
		/// <summary>
		/// Count is used as "no phase yet"; OnFormationMatched logs an error and Action_Restart
		/// does nothing while it is left at this value.
		/// </summary>
		protected EGamePhase m_CurrentPhase = EGamePhase.Count;
		
		protected bool m_ActionInProgress;
		protected AiAvatar m_BallCatcher;
		protected AiAvatar m_Blocker;
		protected AiAvatar m_Marker;
		protected AiAvatar m_Tackler;
		
		protected List<AiAvatar> m_TakenAvatars = new List<AiAvatar>();
		
		/// <summary>
		/// Tuning values by name; any key read before SetConstant has stored it throws
		/// KeyNotFoundException.
		/// </summary>
		private Dictionary<string, float> m_Constants = new Dictionary<string, float>();
		
		public AiTeam(ITeam team, DataTable dataTable) : base(team, dataTable)
		{
			// Back-link so the opponent's brain can reach this team's avatars through
			// OpponentTeam.AiBrain.
			team.AiBrain = this;
			CreateConstants();
			
			// The two refresh rates are stored as floats in the config and truncated here to whole
			// frame counts.
			m_UpdateControl.FixedUpdateFrameInterval = (int)Constants["PhysicsInformationsUpdateRate"];
			m_UpdateControl.UpdateFrameInterval = (int)Constants["GameInformationsUpdateRate"];
			
			if(team.TeamIdentifier == 1)
			{
				m_PhysicsWaitFrames = m_UpdateControl.FixedUpdateFrameInterval;
				m_GameWaitFrames = m_UpdateControl.UpdateFrameInterval;
			}
			
			m_NotifierManager = Singleton<NotifierManager>.Instance;
			m_NotifierManager.RegisterDelegate(OnStartEndGame, EEvent.StartEndGame);
			m_NotifierManager.RegisterDelegate(OnKickOff, EEvent.KickOff);
			m_NotifierManager.RegisterDelegate(OnOutOfField_Validated, EEvent.OutOfField_Validated);
			m_NotifierManager.RegisterDelegate(OnGoal, EEvent.Goal_Validated);
			m_NotifierManager.RegisterDelegate(Action_Restart, EEvent.Action_Restart);
			m_NotifierManager.RegisterDelegate(Action_Restart, EEvent.KickOff_Restart);
		}
		
		public override void Shutdown ()
		{
			m_NotifierManager.UnregisterDelegate(OnStartEndGame, EEvent.StartEndGame);
			m_NotifierManager.UnregisterDelegate(OnKickOff, EEvent.KickOff);
			m_NotifierManager.UnregisterDelegate(OnOutOfField_Validated, EEvent.OutOfField_Validated);
			m_NotifierManager.UnregisterDelegate(OnGoal, EEvent.Goal_Validated);
			m_NotifierManager.UnregisterDelegate(Action_Restart, EEvent.Action_Restart);
			m_NotifierManager.UnregisterDelegate(Action_Restart, EEvent.KickOff_Restart);
		}
		
		public override void Sleep ()
		{
			if(DebugComponent_AI.DisplayBritetix)
				Logger.Log("Sleep " + Team.TeamIdentifier);
			base.Sleep ();
		}
		
		public override void WakeUp ()
		{
			if(DebugComponent_AI.DisplayBritetix)
				Logger.Log("WakeUp " + Team.TeamIdentifier);
			base.WakeUp ();
			// A team woken with no state yet always gets a defined one, so the debug views and
			// IsInPhase have something to inspect.
			if(CurrentState == null)
				Waiting();
		}
        
		public override void Update ()
		{
			base.Update();
			
			for( int a = 0; a < AvatarsAi.Count; a++ )
				AvatarsAi[a].UpdateAvatarsinformations( Time.deltaTime );
			
			// While the wait counter is positive the frame only counts it down; CanFixedUpdate is
			// asked only once the counter reaches zero.
			if( m_PhysicsWaitFrames > 0 )
				m_PhysicsWaitFrames--;
			else if( m_UpdateControl.CanFixedUpdate() )
				UpdatePhysicsInformations();
			
			if( m_GameWaitFrames > 0 )
				m_GameWaitFrames--;
			else if( m_UpdateControl.CanUpdate() )
				UpdateGameInformations();
		}
		
		public override void AddAgent (AiAvatar aiAgent)
		{
			base.AddAgent (aiAgent);
			aiAgent.AiTeam = this;
		}
		
		public override void OnGUI() 
		{
			if(DebugComponent_AI.DisplayAiTeam)
			{
				GUI.color = Color.white;
				if(Team.IsLeftSide)
					GUILayout.BeginArea(new Rect(10, Screen.height*0.75f, (Screen.width - 20f)/2, Screen.height*0.25f));
				else
					GUILayout.BeginArea(new Rect(Screen.width/2f + 10, Screen.height*0.75f, (Screen.width - 20f)/2, Screen.height*0.25f));
				
				if(CurrentState != null)
					GUILayout.Label(CurrentState.TypeNameClean);
				GUILayout.Label(m_CurrentPhase.ToString());
				GUILayout.Toggle(m_ActionInProgress, "Action In Progress");
				GUILayout.BeginHorizontal();
				GUILayout.Toggle(m_BallCatcher != null, "Has Catcher");
				GUILayout.Toggle(m_Marker != null, "Has Marker");
				GUILayout.Toggle(m_Tackler != null, "Has Tackler");
				GUILayout.Toggle(m_Blocker != null, "Has Blocker");
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
				GUILayout.EndHorizontal();
				
				GUILayout.EndArea();
			}
		}
		
		public override void OnDrawGizmos() 
		{
			if(!DebugComponent_AI.DisplayAiTeam)
				return;
			if(CurrentState != null)
				((PassToTen.Ai.Team.TeamState)CurrentState).OnDrawGizmos();
		}
		
		/// <summary>
		/// Rebuilds ClosestEnnemies for both teams: every pair of one own avatar and one opponent
		/// is measured once and stored in both avatars' lists, keyed by rounded squared distance so
		/// the nearest opponent comes first.
		/// </summary>
		void UpdatePhysicsInformations()
		{
			for( int a = 0; a < AvatarsAi.Count; a++ )
			{
				int distance;
				
				int b = 0;
				for( ; b < AvatarsAi.Count; b++ )
				{
					AvatarsAi[b].ClosestEnnemies.Clear();
					
					// Clears the opponent's list at this team's index b, so it relies on the
					// opponent having at least as many avatars as this team.
					OpponentTeam.AiBrain.AvatarsAi[b].ClosestEnnemies.Clear();
				}
			
				b = 0;
				for( ; b < AvatarsAi.Count; b++ )
				{
					for( int c = 0; c < OpponentTeam.AiBrain.AvatarsAi.Count; c++ )
					{
						// Squared distance rounded to an int, e.g. avatars 1.5 m apart give 2.25,
						// stored as key 2; close values can collide, which AddToList resolves.
						distance = Mathf.RoundToInt( ( AvatarsAi[b].Position -
							OpponentTeam.AiBrain.AvatarsAi[c].Position ).sqrMagnitude );
						if( !AddToList( AvatarsAi[b].ClosestEnnemies,
							OpponentTeam.AiBrain.AvatarsAi[c], distance ) )
							Log("Error : can'at add avatar to ClosestEnnemies");
					
						if( !AddToList( OpponentTeam.AiBrain.AvatarsAi[c].ClosestEnnemies,
							AvatarsAi[b], distance ) )
							Log("Error : can'at add avatar to ClosestEnnemies");
					}
				}
			}
		}
			
		/// <summary>
		/// Rebuilds ClosestFriends: each unordered pair (a, b) with b &gt; a is measured once and
		/// added to both avatars' lists, so no avatar lists itself.
		/// </summary>
		void UpdateGameInformations()
		{
			int a = 0;
			for( ; a < AvatarsAi.Count; a++ )
			{
				AvatarsAi[a].ClosestFriends.Clear();
			}
			
			a = 0;
			for( ; a < AvatarsAi.Count; a++ )
			{
				int distance;
				
				for( int b = a + 1; b < AvatarsAi.Count; b++ )
				{
					distance = Mathf.RoundToInt( ( AvatarsAi[a].Position -								AvatarsAi[b].Position ).sqrMagnitude );
					if( !AddToList( AvatarsAi[a].ClosestFriends, AvatarsAi[b], distance ) )
						Log("Error : can'at add avatar to ClosestFriends");
					
					if( !AddToList( AvatarsAi[b].ClosestFriends, AvatarsAi[a], distance ) )
						Log("Error : can'at add avatar to ClosestFriends");
				}
			}
		}
		
		/// <summary>
		/// Adds an avatar under its distance key, or if that key is taken, under the first free key
		/// above it, probing distance+1 up to distance+Count. Example: keys {4, 5} and distance 4
		/// probe 5 (taken), then 6, which is free, so the avatar is stored at 6. The nudge keeps
		/// both entries while keeping order roughly by distance.
		/// </summary>
		bool AddToList( SortedList<int, AiAvatar> list, AiAvatar addedAvatar, int distanceOfAddedAvatar )
		{
			if( list.ContainsKey( distanceOfAddedAvatar ) )
			{
				for( int a = 1; a <= list.Count; a++ )
				{
					if( !list.ContainsKey( distanceOfAddedAvatar + a ) )
					{
						list.Add( distanceOfAddedAvatar + a, addedAvatar );
						return true;
					}	
				}
			}
			else
			{
				list.Add( distanceOfAddedAvatar, addedAvatar );
				return true;
			}
			
			return false;
		}
				
		/// <summary>
		/// Loads the config values the constructor needs before it sets the update intervals; the
		/// clock and difficulty constants come later from ModulateDifficulty.
		/// </summary>
		void CreateConstants()
		{
			ConfigAi configAi = Singleton<ConfigManager>.Instance
				.GetConfigFile( EConfigFile.Ai ) as ConfigAi;
	
			SetConstant( "PhysicsInformationsUpdateRate",
				configAi.TryGetvalue( "PhysicsInformationsUpdateRate" ) );
			SetConstant( "GameInformationsUpdateRate",
				configAi.TryGetvalue( "GameInformationsUpdateRate" ) );
			SetConstant( "TeamInformationsUpdateRate",
				configAi.TryGetvalue( "TeamInformationsUpdateRate" ) );
			SetConstant( "FieldFormationChangeStep",
				configAi.TryGetvalue( "FieldFormationChangeStep" ) );
			SetConstant( "FieldFormationPredictionTime",
				configAi.TryGetvalue( "FieldFormationPredictionTime" ) );
		}
		
		/// <summary>
		/// Reads constants that only ModulateDifficulty stores, so calling this before it throws.
		/// </summary>
		void CreateClocks()
		{
			AddClock( "Strategy", Constants[ "StrategyClock" ] );
			AddClock( "Tactic", Constants[ "TacticClock" ] );
			AddClock( "TeamTackleClock", Constants[ "TeamTackleClock" ] );
		}
		
		void OnStartEndGame(params object[] args)
		{
			EndGame(args);
		}
		
		/// <summary>
		/// args[0] is the scoring team's identifier: the team that scored lines up to receive the
		/// kick-off and the team that conceded lines up to take it.
		/// </summary>
		void OnGoal(params object[] args)
		{
			int scoringTeam = (int)args[0];
			if(Team.TeamIdentifier == scoringTeam)
				OnGoalMarked();
			else
				OnGoalTaken();
		}
		
		void OnKickOff(params object[] args)
		{
			int kickingTeam = (int)args[0];
			if(Team.TeamIdentifier == kickingTeam)
				MatchToFormation(EGamePhase.KickOff);
			else
				MatchToFormation(EGamePhase.KickOffVersus);
		}
		
		/// <summary>
		/// args[0] is where the ball went out and args[1] a team identifier; when it is not this
		/// team, this team gets Attack placement at that position, otherwise Defense placement.
		/// </summary>
		void OnOutOfField_Validated(params object[] args)
		{
			Vector3 position = (Vector3)args[0];
			int team = (int)args[1];
			
			if( team != Team.TeamIdentifier)
				OnTouchWon(position);
			else
				OnTouchGiven(position);
		}
		
		/// <summary>
		/// Ignored while the AI is disabled; the restart state is chosen from CurrentPhase, with
		/// the kick-off and attack phases giving the offensive variant.
		/// </summary>
		void Action_Restart(params object[] args)
		{
			if(!Enable)
				return;
			
			switch(CurrentPhase)
			{
			case EGamePhase.KickOff:
				KickOffPhase (true);
				break;
			case EGamePhase.KickOffVersus:
				KickOffPhase (false);
				break;
			case EGamePhase.Attack:
				TouchPhase (true);
				break;
			case EGamePhase.Defense:
				TouchPhase (false);
				break;
			default:
				break;
			}
		}
		
		void OnGoalMarked()
		{
			MatchToFormation(EGamePhase.KickOffVersus);
		}
		
		void OnGoalTaken()
		{
			MatchToFormation(EGamePhase.KickOff);
		}
		
		void OnTouchWon(Vector3 ballPosition)
		{
			MatchToFormation(EGamePhase.Attack, ballPosition);
		}
		
		void OnTouchGiven(Vector3 ballPosition)
		{
			MatchToFormation(EGamePhase.Defense, ballPosition);
		}
		
		/// <summary>
		/// Reacts to a finished pass by the other team: the receiver's AskedForPass fills in the
		/// pass data through the ref arguments, then the first own avatar in list order whose catch
		/// position lies close to the ball-to-target line is sent to cut it out.
		/// </summary>
		void TryInterceptPass( AvatarActionEvent evt )
		{
			if( evt.m_AvatarParam != null && evt.m_AvatarCaller != null &&
				evt.m_AvatarCaller.Team.TeamIdentifier != Team.TeamIdentifier )
			{
				float msgParam = -1;
				Vector3 ballPosition = evt.m_AvatarCaller.Position;
				Vector3 targetPosition = Vector3.zero;
				EPassType passType = evt.m_PassType;
				evt.m_AvatarParam.AskedForPass( evt.m_AvatarCaller, evt.m_FloatParam1,
					ref msgParam, ref ballPosition, ref targetPosition, ref passType );
				
				Vector3 closestPosition = new Vector3();
				foreach( AiAvatar avatar in m_AvatarsAi )
				{
					bool isOnLine = false;
					float factor = 0f;
					const float difficulty = 0.5f;
					const float dulta = 3f;
					// Height is dropped from all three points; the allowed value grows with
					// difficulty, e.g. Difficulty 0.5 gives 0.5 + 3 * 0.5 = 2.0, and Difficulty 0
					// gives 0.5.
					if( Matht.GetSqrDistance( Ball.Position.NoY(), targetPosition.NoY(),
						avatar.AvatarControlled.CatchPosition.NoY(), out isOnLine, out factor,
						out closestPosition ) <
						difficulty + dulta * Constants["Difficulty"] )
					{
						// The factor returned with the distance must lie strictly between 0.2 and
						// 0.8, so points near either end of the line are not taken.
						if( isOnLine && factor > 0.2f && factor < 0.8f )
						{
							Vector3 intercept;
							const float minDist = 0.5f;
							// The run target sits at most 0.5 m from the closest point on the
							// line, on the avatar's side, so the avatar stops just short of the
							// line.
							intercept = closestPosition + Vector3.ClampMagnitude( avatar.Position -
								closestPosition, minDist );
							avatar.ReceivePass( msgParam * factor, intercept, closestPosition, true );
							
							// Only one avatar per pass is sent to intercept.
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Same search as TryInterceptPass for crossed balls, with a smaller difficulty term, 1.5
		/// instead of 3, and only a factor above 0.6 accepted.
		/// </summary>
		void TryInterceptCenter( AvatarActionEvent evt )
		{
			if( evt.m_AvatarParam != null && evt.m_AvatarCaller != null &&
				evt.m_AvatarCaller.Team.TeamIdentifier != Team.TeamIdentifier )
			{
				float msgParam = -1;
				Vector3 ballPosition = evt.m_AvatarCaller.Position;
				Vector3 targetPosition = Vector3.zero;
				EPassType passType = evt.m_PassType;
				evt.m_AvatarParam.AskedForPass( evt.m_AvatarCaller, evt.m_FloatParam1,
					ref msgParam, ref ballPosition, ref targetPosition, ref passType );
				
				Vector3 closestPosition = new Vector3();
				foreach( AiAvatar avatar in m_AvatarsAi )
				{
					bool isOnLine = false;
					float factor = 0f;
					const float difficulty = 0.5f;
					const float dulta = 1.5f;
					if( Matht.GetSqrDistance( Ball.Position.NoY(), targetPosition.NoY(),
						avatar.AvatarControlled.CatchPosition.NoY(), out isOnLine, out factor,
						out closestPosition ) <
						difficulty + dulta * Constants["Difficulty"] )
					{
						if( isOnLine && factor > 0.6f )
						{
							Vector3 intercept;
							const float minDist = 0.5f;
							intercept = closestPosition + Vector3.ClampMagnitude( avatar.Position -
								closestPosition, minDist );
							// Sets the catch point's height to 0.8 for ReceiveCenter; the run
							// target was already computed from the flat point.
							closestPosition.y = 0.8f;
							avatar.ReceiveCenter( msgParam * factor, intercept, closestPosition, true );
							
							break;
						}
					}
				}
			}
		}
		
		#region StateChange
		/// <summary>
		/// Chooses between the two open-play states from possession; does nothing while the AI is
		/// disabled.
		/// </summary>
		public void DefaultState()
		{
			if(!Enable)	
				return;
			
			if( Team.HasTheBall() )
				ShareBall();
			else
				Interception();
		}
		
		public void ShareBall()
		{
			// Matched by substring of the type name, so any state whose name contains "ShareBall"
			// counts as already running.
			if(CurrentState == null || !CurrentState.TypeName.Contains("ShareBall"))
			{
				Log("ShareBall");
				ChangeState( new ShareBall() );
			}
		}
		
		public void Interception()
		{
			if(CurrentState == null || !CurrentState.TypeName.Contains("Interception"))
			{
				Log("Interception");
				ChangeState( new Interception() );
			}
		}
		
		public void MatchToFormation( EGamePhase phase )
		{
			MatchToFormation( phase, Vector3.zero );
		}
		
		/// <summary>
		/// Unlike the other state changes this always builds a new state: a running
		/// MatchToFormation is aborted first, so a new phase or ball position replaces the old
		/// placement.
		/// </summary>
		public void MatchToFormation( EGamePhase phase, Vector3 ballPosition )
		{
			if(CurrentState == null || !CurrentState.TypeName.Contains("MatchToFormation"))
			{
				Log("MatchToFormation");
				ChangeState( new MatchToFormation( phase, ballPosition ) );
			}
			else
			{
				Log("MatchToFormation Update");
				((MatchToFormation)CurrentState).Abort();
				ChangeState( new MatchToFormation( phase, ballPosition ) );
			}
		}
		
		public void EndGame(params object[] args)
		{
			if(CurrentState == null || !CurrentState.TypeName.Contains("EndGame"))
			{
				Log("EndGame");
				ChangeState( new EndGame(args) );
			}
		}
		
		public void Waiting()
		{
			if(CurrentState == null || !CurrentState.TypeName.Contains("Waiting"))
			{
				Log("Waiting");
				ChangeState( new Waiting() );
			}
		}
		
		public void KickOffPhase( bool offensive )
		{
			if(CurrentState == null || !CurrentState.TypeName.Contains("KickOffPhase"))
			{
				Log("KickOffPhase");
				ChangeState( new KickOffPhase( offensive ) );
			}
		}
		
		public void TouchPhase( bool offensive )
		{
			if(CurrentState == null || !CurrentState.TypeName.Contains("TouchPhase"))
			{
				Log("TouchPhase");
				ChangeState( new PassToTen.Ai.Team.TouchPhase( offensive ) );
			}
		}
		
		/// <summary>
		/// True only while a TouchPhase state runs; KickOffPhase does not count.
		/// </summary>
		public bool IsInPhase()
		{
			return (CurrentState != null && CurrentState is PassToTen.Ai.Team.TouchPhase );
		}
		
		/// <summary>
		/// Decided by substrings of the current state's clean type name, so renaming a state class
		/// changes the result.
		/// </summary>
		public bool IsDefending()
		{
			if( CurrentState != null )
			{
				if( CurrentState.TypeNameClean.Contains( "Defend" ) )
					return true;
				if( CurrentState.TypeNameClean.Contains( "Retreat" ) )
					return true;
			}
			
			return false;
		}
		
		public bool IsAttacking()
		{
			if( CurrentState != null )
			{
				if( CurrentState.TypeNameClean.Contains( "Attack" ) )
					return true;
				if( CurrentState.TypeNameClean.Contains( "Push" ) )
					return true;
			}
			
			return false;
		}	
		
		#endregion
		
		#region UsefulFunctions
		public void Log(string outMessage)
		{
			Logger.Log("AiTeam", Team.TeamName + " : " + outMessage);
		}
		
		/// <summary>
		/// Once placement is reached the team waits, then reports to the match flow: kick-off
		/// phases send an event with no payload, attack and defense send whether the team has the
		/// ball.
		/// </summary>
		public void OnFormationMatched(bool teamHasBall)
		{
			Waiting();
			
			switch (m_CurrentPhase)
			{
			case EGamePhase.KickOff:
			case EGamePhase.KickOffVersus:
				m_NotifierManager.SendEvent (EEvent.KickOff_PlacementDone, null);
				break;
			case EGamePhase.Attack:
			case EGamePhase.Defense:
				m_NotifierManager.SendEvent (EEvent.Action_PlacementDone, teamHasBall);
				break;
			default:
				Logger.Log("Error", "Bad Formation Matched");
				break;
			}
		}
		
		#endregion
		
		#region Difficulty
		/// <summary>
		/// Difficulty is stored raw and each clock is scaled by 1 + modulate * slider before the
		/// clocks are rebuilt. Example: a StrategyClock of 10 with slider 1 becomes 10 * (1 - 0.66)
		/// = 3.4, and with slider 0 stays 10.
		/// </summary>
		public void ModulateDifficulty( float difficultySlider )
		{
			ConfigAi configAi = Singleton<ConfigManager>.Instance
				.GetConfigFile( EConfigFile.Ai ) as ConfigAi;
	
			SetConstant( "Difficulty", difficultySlider );
			SetConstant( "StrategyClock", configAi.TryGetvalue( "StrategyClock" ), - 0.660f,
				difficultySlider );
			SetConstant( "TacticClock", configAi.TryGetvalue( "TacticClock" ), - 0.840f,
				difficultySlider );
			SetConstant( "TeamTackleClock", configAi.TryGetvalue( "TeamTackleClock" ), - 0.660f,
				difficultySlider );
			CreateClocks();
		}
		
		/// <summary>
		/// Stores baseValue * (1 + modulate * level), overwriting any earlier value under the same
		/// key.
		/// </summary>
		public void SetConstant( string key, float baseValue, float modulate, float level )
		{
			if( m_Constants.ContainsKey( key ) )
				m_Constants[ key ] = baseValue * ( 1 + modulate*level );
			else
				m_Constants.Add( key, baseValue * ( 1 + modulate*level ) );
		}
		
		public void SetConstant( string key, float baseValue )
		{
			if( m_Constants.ContainsKey( key ) )
				m_Constants[ key ] = baseValue;
			else
				m_Constants.Add( key, baseValue );
		}
		#endregion
		#region Avatar
		/// <summary>
		/// Takes the nearest avatar out of the caller's list and returns it, so repeated calls hand
		/// out avatars one by one by distance; an empty list gives null. Unlike the other lookups,
		/// height is included in this distance.
		/// </summary>
		public AiAvatar GetClosestAvatar( ref List<AiAvatar> avatars, Vector3 position )
		{
			float closestDist = float.MaxValue;
			AiAvatar closestAvatar = null;
			
			if(avatars.Count == 0)
				return null;
			
			// A single candidate is taken without measuring.
			if(avatars.Count == 1)
				closestAvatar = avatars[0];
			else
			{
				foreach( AiAvatar ga in avatars )
				{
					float mag = ( ga.Position - position ).sqrMagnitude;
					if( mag < closestDist )
					{
						closestDist = mag;
						closestAvatar = ga;
					}
				}
			}
			
			avatars.Remove( closestAvatar );
			
			return closestAvatar;
		}
		
		public AiAvatar GetClosestAvatar( AiAvatar player )
		{
			return GetClosestAvatar( player.Position, player );
		}
		
		public SortedList<float, AiAvatar> GetClosestAvatars( AiAvatar player )
		{
			return GetClosestAvatars( player.Position, player );
		}

		/// <summary>
		/// Returns the own avatar nearest to the position on the ground plane, skipping
		/// ignoredAvatar; null when no other avatar exists.
		/// </summary>
		public AiAvatar GetClosestAvatar( Vector3 position, AiAvatar ignoredAvatar )
		{
			AiAvatar closestAvatar = null;
			float closestDist = float.MaxValue;
			
			float curSqrDist;
			foreach( AiAvatar ga in m_AvatarsAi )
			{
				if( ga == ignoredAvatar )
					continue;
				Vector3 vecDist = ga.Position - position;
				vecDist.y = 0;
				curSqrDist = vecDist.sqrMagnitude;
				if( curSqrDist < closestDist )
				{
					closestDist = curSqrDist;
					closestAvatar = ga;
				}
			}
			
			return closestAvatar;
		}
		
		/// <summary>
		/// Returns every own avatar except ignoredAvatar, sorted by flat squared distance from the
		/// position.
		/// </summary>
		public SortedList<float, AiAvatar> GetClosestAvatars( Vector3 position,
			AiAvatar ignoredAvatar )
		{
			SortedList<float, AiAvatar> closestAvatars = new SortedList<float, AiAvatar>();
			
			foreach( AiAvatar ga in m_AvatarsAi )
			{
				if( ga == ignoredAvatar )
					continue;
				Vector3 vecDist = ga.Position - position;
				vecDist.y = 0;
				// The y component is reused to hold the squared distance, which becomes the
				// sorted-list key.
				vecDist.y = vecDist.sqrMagnitude;
				// Ties are pushed upward until unique by the larger of 0.0001 and a millionth of
				// the key, e.g. two avatars at 4.0 get keys 4.0 and 4.0001.
				while( closestAvatars.ContainsKey( vecDist.y ) )
					vecDist.y += Mathf.Max( 0.0001f, vecDist.y * 0.000001f );
				closestAvatars.Add( vecDist.y, ga );
			}
			
			return closestAvatars;
		}
		
		/// <summary>
		/// Searches the opponent brain's avatars, so distances are measured from this player to
		/// every opposing avatar.
		/// </summary>
		public AiAvatar GetClosestEnnemy( AiAvatar player )
		{
			return OpponentTeam.AiBrain.GetClosestAvatar( player );
		}
		
		public SortedList<float, AiAvatar> GetClosestEnnemies( AiAvatar player )
		{
			return OpponentTeam.AiBrain.GetClosestAvatars( player );
		}
		
		/// <summary>
		/// Places the ball at the avatar's feet, raised by the ball radius so it rests on the
		/// ground, then hands it over through a TeleportTo event.
		/// </summary>
		public void GiveBallToAvatar(AiAvatar avatar)
		{
			Vector3 newBallPosition = new Vector3(0, Ball.Radius, 0);
			newBallPosition += avatar.Position;
			newBallPosition += avatar.AvatarControlled.Forward * 0.5f; // Half a meter in front of the avatar
			
			// Velocity is cleared only on a non-kinematic body, so the ball does not carry its old
			// motion after the teleport.
			if(!Ball.RigidBody.isKinematic)
				Ball.RigidBody.velocity = Vector3.zero;
			
			m_NotifierManager.SendEvent(EBallEvent.TeleportTo, newBallPosition, avatar.AvatarControlled);
			
			// Making the current spot the avatar's home keeps it from walking away after receiving
			// the ball.
			avatar.HomePosition = avatar.Position;
			avatar.SetInstantHomePosition();
		}
		
		#endregion
		#region Getters/Setters
		public Dictionary<string, float> Constants { get{return m_Constants;} }
		public EGamePhase CurrentPhase
		{
			get{ return m_CurrentPhase;}
			set{ m_CurrentPhase = value;}
		}
		public AiAvatar BallCatcher{ get {return m_BallCatcher;} set {m_BallCatcher = value;}}
		public AiAvatar Blocker{ get {return m_Blocker;} set {m_Blocker = value;}}
		public AiAvatar Marker{ get {return m_Marker;} set {m_Marker = value;}}
		public AiAvatar Tackler{ get {return m_Tackler;} set {m_Tackler = value;}}
		public List<AiAvatar> TakenAvatars{ get {return m_TakenAvatars;} set {m_TakenAvatars = value;}}
		public bool ActionInProgress{ get {return m_ActionInProgress;} set {m_ActionInProgress = value;}}
		public DataTable DataTable { get { return (DataTable) m_DataTable; } }
		public IBall Ball{ get { return DataTable.Ball; } }
		public ITeam OpponentTeam{get{ return Team.OpponentTeam;}}
		
		#endregion
		#region AvatarActionObserver
		public void NotifyObserverAdded( IObjectObserver<AvatarActionEvent> objectObserver,
			AObservableObject<AvatarActionEvent> observableObject )
		{
		}
		
		public void NotifyObserverRemoved( IObjectObserver<AvatarActionEvent> objectObserver,
			AObservableObject<AvatarActionEvent> observableObject )
		{
		}
		
		/// <summary>
		/// Subscribes OnAction to the avatar action events of the observed object;
		/// NotifyEventUnregisterNeeded removes the same handler.
		/// </summary>
		public void NotifyEventRegisterNeeded(
			AObservableObject<AvatarActionEvent> observableObject )
		{
			observableObject.RegisterToEvent( this, OnAction );
		}
		
		public void NotifyEventUnregisterNeeded(
			AObservableObject<AvatarActionEvent> observableObject )
		{
			observableObject.UnregisterFromEvent( this, OnAction );
		}
		
		/// <summary>
		/// Only passes that have ended trigger interception; center passes use the wider
		/// crossed-ball search, all other pass types the straight-pass one.
		/// </summary>
		protected virtual void OnAction( AObservableObject<AvatarActionEvent> owner,
			AvatarActionEvent evt )
		{
			if( evt.m_Time == AvatarActionEvent.ETime.End )
			{
				switch( evt.m_Action )
				{
				case AvatarActionEvent.EValue.Pass:
					if( evt.m_PassType == EPassType.Center )
						TryInterceptCenter( evt );
					else
						TryInterceptPass( evt );
					break;
				default:
					break;
				}
			}
		}
		
		#endregion
	}
}
