/*
 * Runs one team's AI: it holds a team-level state machine whose states set formations, attack side
 * and defensive posture, and it keeps shared data that the avatars and those states read. In the
 * constructor it links itself to the team, loads tunable constants from the Ai config and
 * subscribes to match events from the notifier. Shutdown removes the same subscriptions. Each
 * frame, Update refreshes every avatar, then runs three throttled passes that rebuild
 * closest-enemy lists, closest-friend lists and the set of center receivers. Match events and
 * observed avatar actions (passes, centers, catches) become state changes through the
 * MatchToFormation, phase and strategy methods, or trigger interception attempts.
 */
using System.Collections.Generic;
using JalbeVio.FSM;
using JalbeVio;
using MelvoNia.Constants.Event;
using Foosball.Avatar;
using Foosball.Team;
using Foosball.Ai.Team;
using Foosball.Field;
using UnityEngine;
using static MelvoNia.Constants.Game;
using MelvoNia.Config;
using JalbeVio.Performance;
using Sports.Observation;
using Foosball.Observation;
using Foosball.Ball;

namespace Foosball.Ai
{
	/// <summary>
	/// Observes AvatarActionEvent so that opponent passes and centers can be intercepted and ball
	/// catches reset the team tackle clock.
	/// </summary>
	public class AiTeam : MelvoNia.Ai.AAiTeam<IAvatar, ITeam, AiAvatar>,  IObjectObserver<AvatarActionEvent>
	{

		#region Variables

		// Notifier
		protected JalbeVio.NotifierManager m_NotifierManager;

		// Team informations
		protected EGamePhase m_CurrentPhase = EGamePhase.Count;
		/// <summary>
		/// Starts at Middle; set by EvaluateStrategy and ChangeStrategy and read when crediting
		/// field usage.
		/// </summary>
		protected ESide m_CurrentSide = ESide.Middle;

		//Constants
		private Dictionary<string, float> m_Constants = new Dictionary<string, float> ();

		// Clock
		protected CountedUpdate m_UpdateControl = new CountedUpdate ();
		/// <summary>
		/// Frames still to skip before the physics pass may run; non-zero only for the team with
		/// identifier 1, which starts one full interval behind the other team.
		/// </summary>
		protected int m_PhysicsWaitFrames; 
		/// <summary>
		/// Frames still to skip before the game-information pass may run.
		/// </summary>
		protected int m_GameWaitFrames;
		/// <summary>
		/// Frames still to skip before the team-information pass may run.
		/// </summary>
		protected int m_TeamWaitFrames;
		
		// Actors informations
		protected AiAvatar m_GoalKeeper;
		protected bool m_ActionInProgress = false;
		protected AiAvatar m_FuturBallHolder = null;
		protected AiAvatar m_BallCatcher = null;
		protected AiAvatar m_Presser = null;
		protected AiAvatar m_Blocker = null;
		protected AiAvatar m_Marker = null;
		protected AiAvatar m_Tackler = null;
		protected AiAvatar m_CenterCaller = null;
		/// <summary>
		/// Rebuilt by UpdateTeamInformations; CenterCalled is true whenever this list is non-empty.
		/// </summary>
		protected List<AiAvatar> m_CenterRecievers = new List<AiAvatar> ();

		#endregion
		#region Logic

		/// <summary>
		/// CreateConstants has to run before the interval reads below, because those reads use the
		/// indexer, which throws if a key is missing.
		/// </summary>
		public AiTeam ( ITeam team, DataTable dataTable ):base(team, dataTable)
		{
			// Ai team bi-directionnal Link
			team.AiBrain = this;
			// Transform the config file in constants
			CreateConstants ();

			// Set the meta clocks
			m_UpdateControl.FixedUpdateFrameInterval = (int)Constants["PhysicsInformationsUpdateRate"];
			// Config values are floats and the cast truncates them, so a rate of 3.7 gives an
			// interval of 3 frames.
			m_UpdateControl.UpdateFrameInterval = (int)Constants["GameInformationsUpdateRate"];
			m_UpdateControl.LateUpdateFrameInterval = (int)Constants["TeamInformationsUpdateRate"];

			// For the delegate to be called at the first frame, we need to not wait for the first interval
			if ( team.TeamIdentifier == 1 ) //left side have 0
			{
				// The team with identifier 1 waits one full interval per tier, so its throttled
				// passes do not land on the same frames as the other team's.
				m_PhysicsWaitFrames = m_UpdateControl.FixedUpdateFrameInterval;
				m_GameWaitFrames = m_UpdateControl.UpdateFrameInterval;
				m_TeamWaitFrames = m_UpdateControl.LateUpdateFrameInterval;
			}

			/* ******************** 
            * * Notifications * * 
            * ********************/

			m_NotifierManager = Singleton<JalbeVio.NotifierManager>.Instance;
			//Reception
			m_NotifierManager.RegisterDelegate ( OnStartEndGame, EEvent.StartEndGame );
			// Action_Restart is registered for both Action_Restart and KickOff_Restart; one
			// handler serves both restart kinds.
			m_NotifierManager.RegisterDelegate ( OnKickOff, EEvent.KickOff);	
			m_NotifierManager.RegisterDelegate ( OnGoal, EEvent.Goal_Validated);
			m_NotifierManager.RegisterDelegate ( OnOutOfField, EEvent.OutOfField_Validated);
			m_NotifierManager.RegisterDelegate ( OnFoul, EEvent.Foul);
			m_NotifierManager.RegisterDelegate ( OnFoulValidated, EEvent.Foul_Validated);
			m_NotifierManager.RegisterDelegate ( Action_Restart, EEvent.Action_Restart);
			m_NotifierManager.RegisterDelegate ( Action_Restart, EEvent.KickOff_Restart);
		}
		// Destructor
		public override void Shutdown()
		{
			// Each registration made in the constructor must be undone here with the same delegate
			// and event pair, or events keep reaching an AI that has shut down.
			m_NotifierManager.UnregisterDelegate ( OnStartEndGame, EEvent.StartEndGame );
			m_NotifierManager.UnregisterDelegate ( OnKickOff, EEvent.KickOff);	
			m_NotifierManager.UnregisterDelegate ( OnGoal, EEvent.Goal_Validated);
			m_NotifierManager.UnregisterDelegate ( OnOutOfField, EEvent.OutOfField_Validated);
			m_NotifierManager.UnregisterDelegate ( OnFoul, EEvent.Foul);
			m_NotifierManager.UnregisterDelegate ( OnFoulValidated, EEvent.Foul_Validated);
			m_NotifierManager.UnregisterDelegate ( Action_Restart, EEvent.Action_Restart);
			m_NotifierManager.UnregisterDelegate ( Action_Restart, EEvent.KickOff_Restart);
		}

		/// <summary>
		/// Waiting is entered only when no state exists yet, so toggling the AI while a state is
		/// running keeps that state.
		/// </summary>
		public override void WakeUp ()
		{
			base.WakeUp ();
			// The AI have been enabled in the hierarchy
			if( CurrentState == null )//avoid resetting state if configuration is changing
				Waiting();
		}
		
		// Update the AiTeam
		public override void Update ()
		{
			// After the base update, every avatar is refreshed with the frame time, then the three
			// throttled passes run. Field usage is credited to the current side only when this
			// team holds the ball, the ball lies on that side, and the phase is not KickOff.
			base.Update();

			// Update avatars information
			for( int i = 0; i < AvatarsAi.Count; ++i )
			{
				// Runs every frame, unlike the three passes below.
				AvatarsAi[i].UpdateAvatarsinformations( Time.deltaTime ); 
			}

			// Clock
			if (m_PhysicsWaitFrames > 0)
				m_PhysicsWaitFrames--;
			else
			    if( m_UpdateControl.CanFixedUpdate() )
					UpdatePhysicsInformations ();

			// The skip counter is used up first; CanUpdate is not consulted until it reaches zero.
			if (m_GameWaitFrames > 0)
					m_GameWaitFrames--;
			else
			    if( m_UpdateControl.CanUpdate() )
					UpdateGameInformations();

			if (m_TeamWaitFrames > 0)
				m_TeamWaitFrames--;
			else
			    if( m_UpdateControl.CanLateUpdate() )
					UpdateTeamInformations ();

			// When the team has the ball, update the field usage
			if( this.Team.HasTheBall() && DataTable.Field.GetLSideOfPosition ( DataTable.Ball.Position ) == m_CurrentSide && CurrentPhase != EGamePhase.KickOff )
				this.Team.Stats.UpdateFieldUsage( m_CurrentSide );
		}

		// Team can place the agents
		public override void AddAgent(AiAvatar aiAgent)
		{
			// Each agent gets a back-reference to this AI team; if more than one agent reports
			// IsGoal, the last one added becomes the goalkeeper.
			base.AddAgent (aiAgent);
			aiAgent.AiTeam = this;
			if(aiAgent.IsGoal)
				m_GoalKeeper = aiAgent;

		}
		
		/// <summary>
		/// Debug panel in the bottom quarter of the screen: the left-side team uses the left half
		/// and the other team the right half.
		/// </summary>
		public override void OnGUI ()
		{	
			if( DebugComponent_AI.DisplayAiTeam )
			{
				GUI.color = Color.white;
				if (Team.IsLeftSide)
				{
					// On a 1920-pixel-wide screen each panel is (1920 - 20) / 2 = 950 wide; the
					// left panel starts at x 10 and the right at 970.
					GUILayout.BeginArea(new Rect(10f, Screen.height * 0.75f , (Screen.width - 20f)/2f, Screen.height * 0.25f));
				}
				else
				{
					GUILayout.BeginArea(new Rect(Screen.width / 2f + 10f , Screen.height * 0.75f , (Screen.width - 20f)/2f, Screen.height * 0.25f ));
				}
				if( CurrentState != null )
					GUILayout.Label(CurrentState.TypeNameClean);
				GUILayout.Label(m_CurrentPhase.ToString());
				GUILayout.Toggle ( m_ActionInProgress, "Action In Progress" );
				GUILayout.BeginHorizontal ();
				GUILayout.Toggle ( CenterCalled,		"Center Called");
				GUILayout.Toggle ( m_BallCatcher != null, "Has Catcher");
				GUILayout.Toggle ( m_Presser != null, "Has Presser");
				GUILayout.Toggle ( m_Marker != null, "Has Marker");
				GUILayout.Toggle ( m_Tackler != null, "Has Tackler");
				GUILayout.Toggle ( m_Blocker != null, "Has Blocker" );
				GUILayout.EndHorizontal ();
				GUILayout.BeginHorizontal ();
				GUILayoutTools.VectorField("Field usage : ",  Team.Stats.GetFieldUsage() );
				GUILayoutTools.VectorField("Field times : ",  Team.Stats.BallSideTimes );
				GUILayout.Label( m_CurrentSide.ToString() );
				GUILayout.EndHorizontal ();
				GUILayout.EndArea();
			}
		}

		public override void OnDrawGizmos()
		{
			// The cast assumes every team state derives from Foosball.Ai.Team.TeamState.
			if( DebugComponent_AI.DisplayAiTeam && CurrentState != null )
			{
				((Foosball.Ai.Team.TeamState)CurrentState).OnDrawGizmos();
			}
		}

		#endregion
		#region Update Method

		// Update the informations that not quickly gets out of date
		private void UpdatePhysicsInformations ()
		{
			// Each outer pass refreshes avatar i's field sides, then clears and rebuilds all
			// enemy-distance lists for both rosters, so the lists in the end hold what the last
			// pass built.
			for( int i = 0;i < AvatarsAi.Count; ++i )
			{
				AvatarsAi[i].CurrentLSide = DataTable.Field.GetLSideOfPosition ( AvatarsAi[i].AvatarControlled.Position );
				AvatarsAi[i].CurrentVSide = DataTable.Field.GetVSideOfPosition ( AvatarsAi[i].AvatarControlled.Position );
				
				for( int j = 0; j < AvatarsAi.Count; ++j )
				{	// Empty the list of ennemies
					AvatarsAi[j].ClosestEnnemies.Clear();
					// The opponent's lists are written here too, so this team's pass also
					// refreshes what the other team's avatars see.
					OpponentTeam.AiBrain.AvatarsAi[j].ClosestEnnemies.Clear();
				}
				
				for( int j = 0; j < AvatarsAi.Count; ++j )
				{
					for( int k = 0;k < OpponentTeam.AiBrain.AvatarsAi.Count; ++k )
					{
						// Keys are rounded squared distances: a gap of 2.3 units gives 5.29,
						// stored under key 5.
						int sqrDist = Mathf.RoundToInt ((AvatarsAi[j].Position - OpponentTeam.AiBrain.AvatarsAi[k].Position).sqrMagnitude);

						// One distance is stored in both directions, in the own avatar's list and
						// in the opponent's list.
						if (!AddToList ( AvatarsAi[j].ClosestEnnemies, OpponentTeam.AiBrain.AvatarsAi[k], sqrDist ))
						{
							Log ("Error : can'at add avatar to ClosestEnnemies");
						}
						if (!AddToList( OpponentTeam.AiBrain.AvatarsAi[k].ClosestEnnemies, AvatarsAi[j], sqrDist) )
						{
							Log("Error : can'at add avatar to ClosestEnnemies");
						}
					}
				}
			}

		}

		// Update the informations that just gets out of date 
		private void UpdateGameInformations ()
		{
			// Friend lists are cleared once and then filled from scratch in this pass.
			for( int i = 0; i < AvatarsAi.Count; ++i )
			{	// Empty the list of friends
				AvatarsAi[i].ClosestFriends.Clear();
			}

			for (int i = 0; i < AvatarsAi.Count; ++i)
			{			
				// Starting j at i + 1 visits each pair once; the shared distance is added to both
				// avatars' lists.
				for (int j = i+1; j < AvatarsAi.Count; ++j)
				{
					int sqrDist = Mathf.RoundToInt((AvatarsAi[i].Position - AvatarsAi[j].Position).sqrMagnitude);

					if (!AddToList(AvatarsAi[i].ClosestFriends, AvatarsAi[j], sqrDist))
					{
						Log ("Error : can'at add avatar to ClosestFriends");
					}
					if (!AddToList(AvatarsAi[j].ClosestFriends, AvatarsAi[i], sqrDist))
					{
						Log("Error : can'at add avatar to ClosestFriends"); 
					}

				}
			}
		}

		// Update the informations that almost never gets out of date 
		private void UpdateTeamInformations ()
		{
			// Rebuilt from scratch, so an avatar that leaves the opponent's center-receive zone
			// drops out on the next pass.
			m_CenterRecievers.Clear ();
			for( int i = 0; i < AvatarsAi.Count; ++i )
			{
				// Membership depends only on whether the avatar's position lies in the opponent
				// goal's center-receive zone.
				if( this.Team.OpponentGoal.IsInCenterReceiveZone ( AvatarsAi[i].Position ) )
				{
					m_CenterRecievers.Add ( AvatarsAi[i] );
				}
			}
		}

		// Utility to add an avatar in a sorted list 
		bool AddToList(SortedList<int, AiAvatar> list, AiAvatar addedAvatar, int distanceOfAddedAvatar)
		{
			// if the keys is already used
			if (list.ContainsKey (distanceOfAddedAvatar)) { 
				// Position of the added avatar from the agent
				for (int i = 1; i <= list.Count; ++i) { 
					// find the closest unused index
					if (!list.ContainsKey (distanceOfAddedAvatar + i)) { 
						// On a key clash the avatar goes to the first free key above it. With keys
						// {25, 26} and a new distance 25, keys 26 and 27 are probed and 27 is
						// used. The clashing key itself is taken, so at most Count - 1 of the
						// Count probed keys can be taken, and one of them is free.
						list.Add (distanceOfAddedAvatar + i, addedAvatar); 
						return true;
					}
				}
			} else {
				// The key was free, so the true rounded distance is used.
				list.Add (distanceOfAddedAvatar, addedAvatar);
				return true;
			}
			// Reached only if every probed key is already taken.
			return false;
		}

		// Transofrm the config file into the constants
		private void CreateConstants ()
		{
			// Only the clock rates and the formation constants are loaded here; Difficulty and the
			// strategy, tactic and tackle clocks are added later by ModulateDifficulty.
			ConfigAi config = Singleton<JalbeVio.ConfigManager>.Instance.GetConfigFile( EConfigFile.Ai ) as ConfigAi;
			// Clocks
			SetConstant( "PhysicsInformationsUpdateRate", config.TryGetvalue ( "PhysicsInformationsUpdateRate" ) );
			SetConstant( "GameInformationsUpdateRate", config.TryGetvalue ( "GameInformationsUpdateRate" ) );
			SetConstant( "TeamInformationsUpdateRate", config.TryGetvalue ( "TeamInformationsUpdateRate" ) );

			// Spatial constants
			SetConstant( "FieldFormationChangeStep", config.TryGetvalue ( "FieldFormationChangeStep" ) );
			SetConstant( "FieldFormationPredictionTime" , config.TryGetvalue ( "FieldFormationPredictionTime" ) );

		}

		// Put clocks values in the constants
		private void CreateClocks ()
		{
			// Reads StrategyClock, TacticClock and TeamTackleClock, which exist only once
			// ModulateDifficulty has set them, so this runs at the end of that method.
			AddClock ( "Strategy", Constants["StrategyClock"] );
			AddClock ( "Tactic", Constants["TacticClock"] );
			AddClock ( "TeamTackleClock", Constants["TeamTackleClock"] );
		}

		#endregion
		#region Event

		/// <summary>
		/// The args are forwarded unchanged to the EndGame state.
		/// </summary>
		private void OnStartEndGame( object[] args ) {
			EndGame( args );
		}
		
		private void OnGoal ( object[] args )
		{
			// When GoldGoal is set, a validated goal changes neither the stats nor the formation
			// here.
			if (!((DataTable)m_DataTable).GoldGoal)
			{
				// args[0] holds the identifier of the scoring team; the scorer lines up as
				// KickOffVersus and the conceding team as KickOff.
				int teamThatHasScored = (int)args [0];
				if (Team.TeamIdentifier == teamThatHasScored)
				{//a goal is marked
					OnGoalMarked ();
				} 
				else
				{//a goal is taken
					OnGoalTaken ();
				}
			}
		}
		
		private void OnKickOff ( object[] args )
		{
			// args[0] names the team taking the kick-off; that team uses the KickOff formation and
			// the other team uses KickOffVersus.
			int teamIdentifier = (int)args [0];
			if (Team.TeamIdentifier == teamIdentifier)
				MatchToFormation ( EGamePhase.KickOff );
			else
				MatchToFormation ( EGamePhase.KickOffVersus );
		}
		
		private void OnOutOfField ( object[] args )
		{			
			// Slot 0 carries the event kind as an int, slot 2 the team that caused it and slot 3
			// the restart position; slot 1 is not read.
			EGameEvent evt		= (EGameEvent)(int)args [0];
			int teamWhoGeneratedEvt = (int)args [2];
			Vector3 position = (Vector3)args [3];
			switch (evt)
			{
			// On a throw-in, the team that did not send the ball out wins it.
			case EGameEvent.Touch:
				if (teamWhoGeneratedEvt != Team.TeamIdentifier)
				{//touch is ours
					OnTouchWon ( position );
				} 
				else
				{//touch is theirs
					OnTouchGiven ( position );
				}
				break;
			// A ball out over the left end line as a 6 m gives the goal kick to the left-side
			// team, and Right6m gives it to the right-side team.
			case EGameEvent.Left6m: 
				if( Team.IsLeftSide )
				{
					On6MetersWon ();
				}
				else
				{
					On6MetersGiven();
				}
				break;
			// LeftCorner goes to the team that is not on the left side, and RightCorner goes to
			// the left-side team.
			case EGameEvent.LeftCorner:
				if( !Team.IsLeftSide )
				{
					OnCornerWon ( position );
				}
				else
				{
					OnCornerGiven ( position );
				}
				break;
			case EGameEvent.Right6m:
				if( !Team.IsLeftSide )
				{
					On6MetersWon ();
				}
				else
				{
					On6MetersGiven();
				}
				break;
			case EGameEvent.RightCorner:
				if( Team.IsLeftSide )
				{
					OnCornerWon ( position );
				}
				else
				{
					OnCornerGiven ( position );
				}
				break;
			default:
				break;
			}			
		}
		
		private void OnFoul ( object[] args )
		{
			// args[0] is the hitter; DoesMarkFoul decides from the hitter's team whether this team
			// responds.
			IAvatar hitter = args[0] as IAvatar;
			int teamWhoCaughtFoul = hitter.Team.TeamIdentifier;
			if (Team.DoesMarkFoul (teamWhoCaughtFoul))
			{
				// Works on a copy because GetClosestAvatar removes its pick from the list it is
				// given; removing the hitter's brain keeps the hitter from being picked.
				List<AiAvatar> AvatarsList = new List<AiAvatar> ( m_AvatarsAi );
				// remove the one who hits
				AvatarsList.Remove ( hitter.AiBrain ); 
				
				// Look for closest who's not the one who hit
				AiAvatar closestAvatar = GetClosestAvatar ( ref AvatarsList, (Vector3)args[2] );
				// The avatar nearest to the foul position in args[2] receives the whole args
				// array.
				closestAvatar.MarkFoul ( args );
			}		
		}


		private void OnFoulValidated( object[] args)
		{
			// Here the hitter is in args[1], not args[0] as in OnFoul; args[2] holds the foul
			// position.
			IAvatar hitter = args[1] as IAvatar;
			if( hitter.Team.TeamIdentifier == Team.TeamIdentifier )
			{ //our hitter hit hard
				OnFoulWon ( (Vector3)args[2] );
			}
			else
			{ //other hitter hit hard
				OnFoulGiven ( (Vector3)args[2] );
			}		
		}

		private void Action_Restart ( object[] args )
		{
			// A disabled AI ignores restart events.
			if( Enable == false )
				return;

			// Each placement phase maps to its phase state, with true for the side taking the
			// restart; Attack and Defense become a TouchPhase. Any phase not listed, including the
			// initial Count, leaves the state unchanged.
			switch( CurrentPhase )
			{
			case EGamePhase.KickOff :
				KickOffPhase ( true );
				break;
			case EGamePhase.KickOffVersus :
				KickOffPhase ( false );
				break;
			case EGamePhase.GoalKick :
				GoalKickPhase ( true );
				break;
			case EGamePhase.GoalKickVersus :
				GoalKickPhase ( false );
				break;
			case EGamePhase.Attack :
				TouchPhase ( true );
				break;
			case EGamePhase.Defense :
				TouchPhase ( false );
				break;
			case EGamePhase.LeftCornerAttack:
			case EGamePhase.RightCornerAttack:
				CornerPhase ( true );
				break;
			case EGamePhase.LeftCornerDefense:
			case EGamePhase.RightCornerDefense:
				CornerPhase ( false );
				break;
			}

		}
		#endregion
		#region Event Handler
		
		// Event Response Methods
		
		private void OnGoalMarked ()
		{
			// Stats are updated for every team avatar before this team lines up to receive the
			// next kick-off.
			foreach( IAvatar avatar in this.Team.Avatars )
			{
				avatar.Stats.GoalMarked();
			}
			
			MatchToFormation ( EGamePhase.KickOffVersus );
		}
		
		private void OnGoalTaken ()
		{
			foreach( IAvatar avatar in this.Team.Avatars )
			{
				avatar.Stats.GoalTaken();
			}

			// The team that conceded takes the next kick-off.
			MatchToFormation ( EGamePhase.KickOff );
		}
		
		/// <summary>
		/// The ball position becomes the restart point of the formation; formations set from an
		/// event with no position receive Vector3.zero.
		/// </summary>
		private void OnTouchWon ( Vector3 ballPosition )
		{
			MatchToFormation ( EGamePhase.Attack, ballPosition );
		}
		
		private void OnTouchGiven ( Vector3 ballPosition )
		{
			MatchToFormation ( EGamePhase.Defense, ballPosition );
		}
		
		private void On6MetersWon()
		{
			MatchToFormation ( EGamePhase.GoalKick );
		}
		
		private void On6MetersGiven()
		{
			MatchToFormation ( EGamePhase.GoalKickVersus );
		}
		
		private void OnCornerWon ( Vector3 ballPosition )
		{
			// A positive z is treated as the bottom of the field, and the corner chosen is
			// mirrored by the team's side: the left team attacks RightCorner for z greater than 0
			// and LeftCorner otherwise.
			if ( ballPosition.z > 0.0f )
			{ 	//we're bottom of the field, ally players go to left corner in table
				if ( Team.IsLeftSide )
				{	
					MatchToFormation ( EGamePhase.RightCornerAttack );
				}
				else
				{
					MatchToFormation ( EGamePhase.LeftCornerAttack );
				}
			}
			else
			{//we're top, ally players go to right corner in table
				if ( Team.IsLeftSide )
				{
					MatchToFormation ( EGamePhase.LeftCornerAttack );
				}
				else
				{	
					MatchToFormation ( EGamePhase.RightCornerAttack );
				}
			}
		}
		
		private void OnCornerGiven ( Vector3 ballPosition )
		{
			// Mirror of OnCornerWon for the defending team: the left team defends LeftCorner for z
			// greater than 0 and RightCorner otherwise.
			if ( ballPosition.z > 0.0f )
			{	
				//we're bottom of the field, opponent players go to our left corner
				if ( Team.IsLeftSide )
				{
					MatchToFormation ( EGamePhase.LeftCornerDefense );
				}
				else
				{
					MatchToFormation ( EGamePhase.RightCornerDefense );
				}
			}
			else
			{//we're top, opponent players go to our right corner
				if ( Team.IsLeftSide )
				{
					MatchToFormation ( EGamePhase.RightCornerDefense );
				}
				else
				{
					MatchToFormation ( EGamePhase.LeftCornerDefense );
				}
			}
		}
		
		private void OnFoulWon ( Vector3 foulPosition )
		{
			
			// A foul won inside the opponent goalkeeper zone is taken as a corner; anywhere else
			// it restarts as an attack at the foul spot.
			if (Team.OpponentGoal.IsInGoalKeeperZone (  foulPosition ))
			{//we'll do a corner
				// The same z rule as OnCornerWon, with the foul flag set to true.
				if ( foulPosition.z > 0.0f )//remember the reversd convention
				{ 	//we're bottom of the field, ally players go to left corner in table
					if ( Team.IsLeftSide )
					{	
						MatchToFormation ( EGamePhase.RightCornerAttack, true );
					}
					else
					{
						MatchToFormation ( EGamePhase.LeftCornerAttack, true );
					}
				}
				else
				{//we're top, ally players go to right corner in table
					if ( Team.IsLeftSide )
					{
						MatchToFormation ( EGamePhase.LeftCornerAttack, true );
					}
					else
					{	
						MatchToFormation ( EGamePhase.RightCornerAttack, true );
					}				
				}
			}
			else
			{
				MatchToFormation ( EGamePhase.Attack, foulPosition, true );
			}			
		}
		
		private void OnFoulGiven ( Vector3 foulPosition )
		{
			// A foul given away inside the own goalkeeper zone lines the team up for a defended
			// corner; otherwise it defends from the foul spot.
			if( Team.OwnGoal.IsInGoalKeeperZone ( foulPosition ) )
			{//called in defense : 6 meter sort of
					if ( foulPosition.z > 0.0f )
					{	//we're bottom of the field, opponent players go to our left corner
						if ( Team.IsLeftSide )
						{
							MatchToFormation ( EGamePhase.LeftCornerDefense, true );
						}
						else
						{
							MatchToFormation ( EGamePhase.RightCornerDefense, true );
						}
					}
					else
					{//we're top, opponent players go to our right corner
						if ( Team.IsLeftSide )
						{
							MatchToFormation ( EGamePhase.RightCornerDefense, true );
						}
						else
						{
							MatchToFormation ( EGamePhase.LeftCornerDefense, true );
						}
					}
			}
			else
			{
				MatchToFormation ( EGamePhase.Defense, foulPosition, true );
			}
		}

		private void TryInterceptPass( AvatarActionEvent evt )
		{
			// Only a pass with both a passer and a target is handled, and only when the opponent
			// made it.
			if (evt.m_AvatarParam != null && evt.m_AvatarCaller != null)
			{ //avatar launched a pass
				if( evt.m_AvatarCaller.Team.TeamIdentifier != this.Team.TeamIdentifier )
				{ //opponent launched a pass
					// AskedForPass fills curvature, fromPosition, toPosition and passType through
					// its ref arguments; only curvature and toPosition are used afterwards.
					float curvature = -1f;

					UnityEngine.Vector3 fromPosition = evt.m_AvatarCaller.Position;
					UnityEngine.Vector3 toPosition = Vector3.zero;
					EPassType passType = evt.m_PassType;
					evt.m_AvatarParam.AskedForPass( evt.m_AvatarCaller, evt.m_FloatParam1, ref curvature, ref fromPosition, ref toPosition, ref passType );

					// No interception is tried when the ball is already within 4 units of the pass
					// target.
					if( (this.Ball.Position - toPosition).sqrMagnitude < 4f * 4f )
						return;
					float fCoef;
					Vector3 vCrossPosition = new Vector3();
					
					foreach ( AiAvatar aiAvatar in m_AvatarsAi )
					{
						bool bIsSeg ;
						// The threshold grows with Difficulty: 0.5 at Difficulty 0 and 0.5 + 3.5 =
						// 4 at Difficulty 1. The first avatar in roster order that passes the test
						// is chosen, not the nearest one, and fCoef must lie strictly between 0.10
						// and 0.90. Difficulty comes from ModulateDifficulty, and the indexer
						// throws if it has never run.
						if ( Matht.GetSqrDistance ( Ball.Position, toPosition, aiAvatar.Position, out bIsSeg, out fCoef, out vCrossPosition)
						    < 0.5f + 3.5f * Constants["Difficulty"] && bIsSeg && fCoef > 0.10f && fCoef < 0.90f )
						
						{
							// The target point stays within 0.5 units of the crossing point, on
							// the side the avatar is coming from.
							Vector3 securedFuturPosition = vCrossPosition + Vector3.ClampMagnitude( aiAvatar.Position - vCrossPosition, 0.5f);
							// The curvature is scaled by fCoef before it is handed on.
							aiAvatar.ReceivePass( curvature * fCoef, securedFuturPosition, vCrossPosition );
							return;
						}
					}
				}
			}
		}
		
		private void TryInterceptCenter( AvatarActionEvent evt )
		{
			// Same filter as TryInterceptPass, but with no 4-unit check on the ball.
			if (evt.m_AvatarParam != null && evt.m_AvatarCaller != null)
			{ //avatar launched a center
				if( evt.m_AvatarCaller.Team.TeamIdentifier != this.Team.TeamIdentifier )
				{ //opponent launched a center
					float curvature = - 1f;

					UnityEngine.Vector3 fromPosition = evt.m_AvatarCaller.Position;
					UnityEngine.Vector3 toPosition = Vector3.zero;
					EPassType passType = evt.m_PassType;
					evt.m_AvatarParam.AskedForPass( evt.m_AvatarCaller, evt.m_FloatParam1, ref curvature, ref fromPosition, ref toPosition, ref passType );

					float fCoef;
					Vector3 vCrossPosition = new Vector3();
					
					foreach ( AiAvatar aiAvatar in m_AvatarsAi )
					{
						bool bIsSeg ;
						// A smaller window than for passes: 0.25 at Difficulty 0 and 3.0 at
						// Difficulty 1.
						if ( Matht.GetSqrDistance ( Ball.Position, toPosition, aiAvatar.Position, out bIsSeg, out fCoef, out vCrossPosition) 
						    < 0.25f + 2.75f * Constants["Difficulty"] && bIsSeg )
						{
							// Crossing points in the middle band, fCoef from 0.4 to 0.6, are
							// skipped; an avatar that fails here does not end the loop, so a later
							// avatar can still match.
							if ( fCoef < 0.4f || fCoef > 0.6f )//don't activate if he's in front of us  
							{
								Vector3 securedFuturPosition = vCrossPosition + Vector3.ClampMagnitude( aiAvatar.Position - vCrossPosition, 0.5f);
								// The height is set after the secured position is computed, so
								// only the crossing point handed to ReceiveCenter is raised to
								// 0.8.
								vCrossPosition.y = 0.8f;
								aiAvatar.ReceiveCenter( curvature * fCoef, securedFuturPosition, vCrossPosition );
								return;
							}
						}
					}
				}	
			}
		}

		#endregion
		#region Logic Methods

		public void Push()
		{
			// Each state method below follows the same pattern: it does nothing if the current
			// state's TypeName already contains the given text, so calling it again keeps the
			// running state instead of restarting it.
			if ( CurrentState == null || !CurrentState.TypeName.Contains("Push") )
			{
				Log ("Push");
				ChangeState ( new Push () );
			}
		}
		 
		public void AttackCenter()
		{
			if (CurrentState == null || !CurrentState.TypeName.Contains("AttackCenter"))
			{
				Log ("AttackCenter");
				ChangeState (new AttackCenter ());
			}
		}
		
		public void AttackSideLeft()
		{
			if (CurrentState == null || !CurrentState.TypeName.Contains("AttackSideLeft"))
			{
				Log("AttackSideLeft");
				ChangeState(new AttackSideLeft() );
			}
		}
		
		public void AttackSideRight()
		{
			if (CurrentState == null || !CurrentState.TypeName.Contains("AttackSideRight"))
			{
				Log ("AttackSideRight");
				ChangeState(new AttackSideRight ());
			}
		}
		
		public void Retreat()
		{
			if (CurrentState == null || !CurrentState.TypeName.Contains("Retreat"))
			{
				Log ("Retreat");
				ChangeState( new Retreat ());
			}
		}
		
		public void DefendCenter()
		{
			if (CurrentState == null || !CurrentState.TypeName.Contains("DefendCenter"))
			{
				Log ("DefendCenter");
				ChangeState(new DefendCenter ());
			}
		}
		
		public void DefendSide()
		{
			if (CurrentState == null || !CurrentState.TypeName.Contains("DefendSide"))
			{
				Log ("DefendSide");
				ChangeState(new DefendSide ());
			}
		}
		
		/// <summary>
		/// The overloads without a position pass Vector3.zero, and those without the foul flag pass
		/// false.
		/// </summary>
		public void MatchToFormation ( EGamePhase phase )
		{
			MatchToFormation( phase, Vector3.zero, false );
		}
		
		public void MatchToFormation ( EGamePhase phase, bool isFool )
		{
			MatchToFormation( phase, Vector3.zero, isFool );
		}
		
		public void MatchToFormation ( EGamePhase phase, Vector3 ballPosition )
		{
			MatchToFormation ( phase, ballPosition, false );
		}
		
		public void MatchToFormation ( EGamePhase phase, Vector3 ballPosition, bool isFool )
		{
			// Unlike the other state methods, a repeated call is not ignored: a running
			// MatchToFormation is aborted and replaced, so a new event during placement restarts
			// placement with the new phase.
			if (CurrentState == null || !CurrentState.TypeName.Contains("MatchToFormation"))
			{
				Log ("MatchToFormation");
				ChangeState ( new MatchToFormation ( phase, ballPosition, isFool ) );
			} 
			else
			{
				Log ("MatchToFormation Update");
				((Foosball.Ai.Team.MatchToFormation)CurrentState).Abort();
				ChangeState ( new MatchToFormation ( phase, ballPosition, isFool ) );

			}
		}
		
		/// <summary>
		/// args is the payload of the StartEndGame event, passed through unchanged.
		/// </summary>
		public void EndGame ( object[] args )
		{
			if (CurrentState == null || !CurrentState.TypeName.Contains("EndGame"))	
			{
				Log ("EndGame");
				ChangeState ( new EndGame( args ) );
			}
		}
		
		public void Waiting ()
		{
			if (CurrentState == null || !CurrentState.TypeName.Contains("Waiting"))
			{
				Log ("Waiting");
				ChangeState ( new Waiting() );
			}
		}
		
		public void KickOffPhase ( bool offensive )
		{
			if (CurrentState == null || !CurrentState.TypeName.Contains("KickOffPhase"))
			{
				Log ("KickOffPhase");
				ChangeState ( new KickOffPhase( offensive ) );
			}			
		}
		
		public void TouchPhase ( bool offensive )
		{
			if (CurrentState == null || !CurrentState.TypeName.Contains("TouchPhase"))
			{
				Log ("TouchPhase");
				ChangeState ( new Team.TouchPhase ( offensive ) );
			}	
		}
		
		public void CornerPhase ( bool offensive )
		{
			if (CurrentState == null || !CurrentState.TypeName.Contains("CornerPhase"))		
			{
				Log ("CornerPhase");
				ChangeState (  new CornerPhase ( offensive ) );
			}	
		}
		
		public void GoalKickPhase ( bool offensive )
		{
			if (CurrentState == null || !CurrentState.TypeName.Contains("GoalKickPhase"))
			{
				Log ("GoalKickPhase");
				ChangeState ( new GoalKickPhase ( offensive ) );
			}	
		}
				/// <summary>
				/// True for any state derived from PhaseTeamState, whatever its concrete type.
				/// </summary>
				public bool IsInPhase(){
			return CurrentState != null && CurrentState is PhaseTeamState;
		}
		
		/// <summary>
		/// A substring test on TypeNameClean: a state name containing Defend or Retreat counts as
		/// defending.
		/// </summary>
		public bool IsDefending()
		{
			if (CurrentState != null)
			{
				if (CurrentState.TypeNameClean.Contains ("Defend"))
				{
					return true;
				}
				if (CurrentState.TypeNameClean.Contains ("Retreat"))
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// A substring test on TypeNameClean: a state name containing Attack or Push counts as
		/// attacking.
		/// </summary>
		public bool IsAttacking()
		{
			if (CurrentState != null)
			{
				if (CurrentState.TypeNameClean.Contains ("Attack"))
				{
					return true;
				}
				if (CurrentState.TypeNameClean.Contains ("Push"))
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Messages go to the AiTeam log channel with the team name as prefix.
		/// </summary>
		public void Log ( string outMessage )
		{
			JalbeVio.Logger.Log ( "AiTeam" , Team.TeamName + " : " + outMessage );
		}

		public enum EDefenseZone
		{
			EnnemySide,
			Center,
			Left,
			Right
		}

		public enum EAttackZone
		{ 	
			OurSide,
			PreLeft,
			Left,
			PreCenter,
			Center,
			Right,
			PreRight,
		}

		/// <summary>
		/// The side of x = 0 decides first: for the left team, positive x is EnnemySide; otherwise
		/// the field side of the position picks Left, Right or Center.
		/// </summary>
		public EDefenseZone GetDefenseZone ( Vector3 position )
		{
			if (Team.IsLeftSide && position.x > 0 || !Team.IsLeftSide && position.x < 0)
				return EDefenseZone.EnnemySide;
			ESide side = DataTable.Field.GetLSideOfPosition(position);
			if (side == ESide.Left)
			{
				return EDefenseZone.Left;
			}
			else if (side == ESide.Right)
			{
				return EDefenseZone.Right;
			}
			else
			{
				return EDefenseZone.Center;
			}
		}

		/// <summary>
		/// The field is split on x: positions on the team's own half are OurSide, and the opponent
		/// half is cut at half of the far corner's x into a near Pre band and a deep band, then by
		/// field side.
		/// </summary>
		public EAttackZone GetAttackZone ( Vector3 position )
		{
			if (Team.IsLeftSide)
			{
				if (position.x < 0)
					return EAttackZone.OurSide;

				ESide side = DataTable.Field.GetLSideOfPosition(position);
				// Example: if TopRightCorner is at x 50, the cut is at 25, so x 10 falls in a Pre
				// zone and x 30 in a deep zone.
				if ( position.x < DataTable.Field.TopRightCorner.transform.position.x / 2 )
				{
					if (side == ESide.Left)
					{
						return EAttackZone.PreLeft;
					}
					else if (side == ESide.Right)
					{
						return EAttackZone.PreRight;
					}
					else
					{
						return EAttackZone.PreCenter;
					}
				}
				else
				{
					if (side == ESide.Left)
					{
						return EAttackZone.Left;
					}
					else if (side == ESide.Right)
					{
						return EAttackZone.Right;
					}
					else
					{
						return EAttackZone.Center;
					}
				}
			}
			else
			{
				if (position.x > 0)
					return EAttackZone.OurSide;

				ESide side = DataTable.Field.GetLSideOfPosition(position);
				// Mirror for the right-side team: the cut uses half of BottomLeftCorner's x, and
				// values above it, nearer the centre, are Pre zones.
				if ( position.x > DataTable.Field.BottomLeftCorner.transform.position.x / 2 )
				{
					if (side == ESide.Left)
					{
						return EAttackZone.PreLeft;
					}
					else if (side == ESide.Right)
					{
						return EAttackZone.PreRight;
					}
					else
					{
						return EAttackZone.PreCenter;
					}
				}
				else
				{
					if (side == ESide.Left)
					{
						return EAttackZone.Left;
					}
					else if (side == ESide.Right)
					{
						return EAttackZone.Right;
					}
					else
					{
						return EAttackZone.Center;
					}
				}
			}
		}

		public void OnFormationMatched ( bool teamHasBall )
		{
			// The team returns to Waiting before placement is reported.
			Waiting ();

			switch ( m_CurrentPhase )
			{
			case EGamePhase.KickOff:
			case EGamePhase.KickOffVersus:
				// Kick-off placement is reported without a payload; the placements below report
				// whether the team has the ball.
				m_NotifierManager.SendEvent ( EEvent.KickOff_PlacementDone, null );
				break;
			case EGamePhase.Attack:
			case EGamePhase.Defense:
			case EGamePhase.GoalKick:
			case EGamePhase.GoalKickVersus:
			case EGamePhase.LeftCornerAttack:
			case EGamePhase.LeftCornerDefense:
			case EGamePhase.RightCornerAttack:
			case EGamePhase.RightCornerDefense:
				// Phases not listed here, such as the initial Count, send no placement event.
				m_NotifierManager.SendEvent ( EEvent.Action_PlacementDone, teamHasBall );
				break;
			}
		}
		
		public void ModulateDifficulty( float difficultySlider )
		{	
			ConfigAi config = Singleton<JalbeVio.ConfigManager>.Instance.GetConfigFile( EConfigFile.Ai ) as ConfigAi;

			// Difficulty is stored as given and is then used as the level in the scaled clocks
			// below.
			SetConstant( "Difficulty", difficultySlider );
			// Each clock is scaled by 1 + modulate × slider: with a base of 10 and slider 1,
			// StrategyClock becomes 10 × (1 − 0.66) = 3.4; with slider 0 it stays at 10.
			SetConstant( "StrategyClock" , config.TryGetvalue ( "StrategyClock" ), -0.66f, difficultySlider);
			// A defensive team starts from 75 % of the configured TacticClock before scaling.
			if ( Team.TeamSpirit == ESpirit.Defensive ) 
				SetConstant( "TacticClock" , config.TryGetvalue ( "TacticClock" ) * 0.75f , -0.84f, difficultySlider);
			else
				SetConstant( "TacticClock" , config.TryGetvalue ( "TacticClock" ), -0.84f, difficultySlider);
			SetConstant( "TeamTackleClock" , config.TryGetvalue ( "TeamTackleClock" ), -0.66f, difficultySlider);

			// Clocks are registered only after all three clock constants exist, because
			// CreateClocks reads them with the indexer.
			CreateClocks ();
		}
		
		// if there is no constant, create it
		public void SetConstant ( string key, float baseValue, float modulate, float level )
		{
			// Creates the key or overwrites it with baseValue × (1 + modulate × level); the result
			// is negative if modulate × level is below −1.
			if ( m_Constants.ContainsKey ( key ) )
				m_Constants [key] = baseValue * ( 1 + modulate * level );
			else
				m_Constants.Add(key, baseValue * ( 1 + modulate * level ) );
		}
		
		/// <summary>
		/// Creates the key or overwrites it with the unscaled value.
		/// </summary>
		public void SetConstant ( string key, float baseValue )
		{
			if ( m_Constants.ContainsKey ( key ) )
				m_Constants [key] = baseValue;
			else
				m_Constants.Add(key, baseValue );
		}
		
		public void EvaluateStrategy()
		{
			// Possession by the opponent takes priority: the team retreats and the current side is
			// left as it was.
			if( OpponentTeam.HasTheBall() )
			{
				Retreat();
				return;
			}
			
			// The side suggested by the team stats replaces the current side and picks the attack
			// state.
			m_CurrentSide = Team.Stats.GetSuggestedSide ();
			
			if ( m_CurrentSide == ESide.Left)
			{
				AttackSideLeft();
			}
			else if (m_CurrentSide == ESide.Right)
			{
				AttackSideRight();
			}
			else
			{
				AttackCenter();
			}
		}
		
		public void ChangeStrategy()
		{
			// Always moves to a different side, choosing between the other two with equal odds:
			// from Left to Middle or Right, from Right to Middle or Left, from Middle to Left or
			// Right.
			if (m_CurrentSide == ESide.Left)
			{//50-50
				if (Random.value > 0.50f)
				{
					m_CurrentSide = ESide.Middle;
					AttackCenter();
				} 
				else
				{
					m_CurrentSide = ESide.Right;
					AttackSideRight();
				}
			}
			else if (m_CurrentSide == ESide.Right)
			{//50-50
				if (Random.value > 0.50f)
				{
					m_CurrentSide = ESide.Middle;
					AttackCenter();
				} 
				else
				{
					m_CurrentSide = ESide.Left;
					AttackSideLeft();
				}
			}
			else
			{//50-50
				if (Random.value > 0.50f)
				{
					m_CurrentSide = ESide.Left;
					AttackSideLeft();
				} 
				else
				{
					m_CurrentSide = ESide.Right;
					AttackSideRight();
				}
			}
		}

		// Get the Closest avatar used in a list of avatars
		public AiAvatar GetClosestAvatar ( ref List<AiAvatar> avatars, Vector3 position )
		{
			// Squared distances are compared, which gives the same ranking as true distances.
			float minDistance = float.MaxValue;
			AiAvatar closest = null;
			
			// An empty list gives null.
			if(avatars.Count == 0 )
				return null;
			
			// With a single entry it is returned without computing a distance.
			if (avatars.Count == 1)
			{
				closest = avatars[0];
			}
			else
			{
				foreach (AiAvatar p in avatars)
				{
					float distanceFromX = (p.Position - position).sqrMagnitude;
					if (distanceFromX < minDistance)
					{
						minDistance = distanceFromX;
						closest = p;
					}
				}
			}
			// The pick is removed from the caller's list, so repeated calls return avatars in
			// order of nearness.
			avatars.Remove ( closest );
			
			return closest;
		}

		/// <summary>
		/// The avatar itself is skipped, so this returns its nearest teammate, or null when it is
		/// alone.
		/// </summary>
		public AiAvatar GetClosestAvatar ( AiAvatar player  )
		{
			return GetClosestAvatar ( player.Position, player );
		}

		/// <summary>
		/// The avatar itself is skipped; the keys are horizontal squared distances.
		/// </summary>
		public SortedList<float, AiAvatar> GetClosestAvatars ( AiAvatar player  )
		{
			return GetClosestAvatars ( player.Position, player );
		}
		
		public AiAvatar GetClosestAvatar ( Vector3 position, AiAvatar ignoredAvatar )
		{
			AiAvatar closest = null;
			float minDistance = float.MaxValue;
			
			foreach (AiAvatar p in m_AvatarsAi)
			{
				// The ignored avatar is matched by reference.
				if ( p == ignoredAvatar)
					continue;
				
				Vector3 localPosition = p.Position - position;
				
				// Zeroing y first limits the distance to the ground plane (x and z); y is then
				// reused to hold the squared length.
				localPosition.y = 0;
				// The right-hand side is evaluated before the assignment, so y receives x² + z²
				// computed with y at zero.
				localPosition.y = localPosition.sqrMagnitude;
				
				if (localPosition.y < minDistance)
				{
					minDistance = localPosition.y;
					closest = p;
				}
			}
			
			return closest;
		}
		
		public SortedList<float, AiAvatar> GetClosestAvatars ( Vector3 position, AiAvatar ignoredAvatar )
		{
			SortedList<float,AiAvatar> avatars = new SortedList<float, AiAvatar>();
			
			foreach ( AiAvatar p in m_AvatarsAi )
			{
				if ( p == ignoredAvatar)
					continue;
				
				Vector3 localPosition = p.Position - position;
				
				localPosition.y = 0;
				localPosition.y = localPosition.sqrMagnitude;
				
				// The step grows with the key, so it is never lost to float rounding on a large
				// key.
				while (avatars.ContainsKey (localPosition.y))
				{
					localPosition.y += 0.0001f + localPosition.y * 0.000001f;
				}
				// Keys stay unique, so every avatar except the ignored one appears once, in
				// ascending order of distance; a clash at 4.0 moves the newcomer to 4.000104.
				avatars.Add (localPosition.y, p);
			}
			
			return avatars;
		}
		
		/// <summary>
		/// The search runs over the opponent roster through the opponent team's AI.
		/// </summary>
		public AiAvatar GetClosestEnnemy ( AiAvatar player )
		{
			return OpponentTeam.AiBrain.GetClosestAvatar ( player );
		}
		
		public SortedList<float, AiAvatar> GetClosestEnnemies ( AiAvatar player )
		{
			return OpponentTeam.AiBrain.GetClosestAvatars ( player );
		}
		
		public void GiveBallToAvatar ( AiAvatar avatar )
		{
			// The drop point is one ball radius above the avatar's position and 0.5 units ahead of
			// where it faces.
			Vector3 newPosition = new Vector3 (0,Ball.Radius * 1, 0);
			newPosition += avatar.Position;
			newPosition += avatar.AvatarControlled.Forward * 0.5f;
			// Velocity is cleared only on a non-kinematic body; a kinematic body is not driven by
			// its velocity.
			if ( !Ball.RigidBody.isKinematic )
				Ball.RigidBody.velocity = new Vector3 (0, 0, 0);
			// The ball is moved by sending TeleportTo with the target point and the receiving
			// avatar, not by setting its position here.
			m_NotifierManager.SendEvent( EBallEvent.TeleportTo , newPosition, avatar.AvatarControlled);
			// The receiver's home position is moved to the opponent goal and applied at once.
			avatar.HomePosition = OpponentGoal.Position;
			avatar.SetInstantHomePosition();
		}

		#endregion
		#region Properties

		// Generic variables
		public Dictionary<string, float> Constants
		{
			// Holds both the loaded config values and the values set by ModulateDifficulty; the
			// indexer throws for any key not set yet.
			get { return m_Constants; }
		}
		
		/// <summary>
		/// Starts at Count, for which Action_Restart and OnFormationMatched do nothing.
		/// </summary>
		public EGamePhase CurrentPhase
		{
			get { return m_CurrentPhase; }
			set { m_CurrentPhase = value; }
			
		}
		
		public ESide CurrentSide
		{
			get { return m_CurrentSide; }
			set { m_CurrentSide = value; }
		}

		public AiAvatar GoalKeeper 
		{ 
			get {return m_GoalKeeper;}
			set {m_GoalKeeper = value;}
		}

		// Inter updates variable
		public AiAvatar FuturBallHolder
		{	//for action inprogress
			get { return m_FuturBallHolder; }
			set { m_FuturBallHolder = value; }
		}

		public AiAvatar BallCatcher
		{
			get { return m_BallCatcher; }
			set { m_BallCatcher = value; }
		}

		public AiAvatar Presser
		{
			get { return m_Presser  ; }
			set { m_Presser = value; }
		}

		public AiAvatar Blocker
		{
			get { return m_Blocker; }
			set { m_Blocker = value; }
		}

		public AiAvatar Marker
		{
			get { return m_Marker;  }
			set { m_Marker = value; }
		}

		public AiAvatar Tackler
		{
			get { return m_Tackler; }
			set { m_Tackler = value; }
		}
		
		public AiAvatar CenterCaller
		{	//for action inprogress
			get { return m_CenterCaller; }
			set { m_CenterCaller = value; }
		}
		
		public List<AiAvatar> CenterRecievers
		{
			get { return m_CenterRecievers; }
			// Replacing the list means the next UpdateTeamInformations clears and fills the list
			// that was assigned here.
			set { m_CenterRecievers = value; }
		}
		
		public bool ActionInProgress
		{
			get { return m_ActionInProgress; }
			set { m_ActionInProgress = value; }
		}

		public bool CenterCalled
		{
			// Derived from the receiver list, so it changes only when UpdateTeamInformations runs
			// or the list is replaced.
			get { return m_CenterRecievers.Count != 0; }
		}

		// Alias
		public DataTable DataTable
		{
			// Casts the base data table on each access.
			get { return (DataTable)m_DataTable; }
		}
		
		public IBall Ball
		{
			get { return DataTable.Ball; }
		}
		
		public GoalFB Goal
		{ //to keep ownGoal for all state. For Defense Side - Right, you just have to replace Goal with DataTable.Field.RightGoal
			get { return Team.OwnGoal; }
		}

		public ITeam OpponentTeam
		{
			get { return Team.OpponentTeam; }
		}

		public GoalFB OpponentGoal
		{	//don't move with field changes
			get { return Team.OpponentGoal; }
		}

		/// <summary>
		/// Adding or removing observers needs no action here; only the register and unregister
		/// notifications below do work.
		/// </summary>
		public void NotifyObserverAdded (IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{

		}
		public void NotifyObserverRemoved (IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{

		}
		
		public void NotifyEventRegisterNeeded (AObservableObject<AvatarActionEvent> observableObject)
		{
			// Subscribing to the observable is what routes its avatar actions to OnAction.
			observableObject.RegisterToEvent( this, OnAction );
		}
		
		public void NotifyEventUnregisterNeeded (AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.UnregisterFromEvent( this, OnAction );
		}

		protected virtual void OnAction ( AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt )
		{	//observe behavior
			// Only events marking the end of an action are handled.
			if (evt.m_Time == AvatarActionEvent.ETime.End)
			{
				switch ( evt.m_Action )
				{
				case AvatarActionEvent.EValue.CatchBall :
					// A finished ball catch restarts the team tackle clock.
					ResetClock ( "TeamTackleClock" );
					break;
				case AvatarActionEvent.EValue.Pass :
					// Centers and ordinary passes use different interception tests with different
					// windows.
					if ( evt.m_PassType == EPassType.Center )
					{
						TryInterceptCenter( evt );
					}
					else
					{
						TryInterceptPass ( evt );
					}
					break;
				default:
					break;
				}
			}
		}

		#endregion
	}
}
