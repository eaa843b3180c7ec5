/*
 * Runs the in-match state of a pass-to-ten ball game. Enter wires managers, actors, camera, AI,
 * human controllers, rules and event handlers in that order, then either plays a cutscene or fades
 * in and kicks off. Each stoppage (goal, out of field, foul) disables the catch and game rules,
 * clears the ball and stops the clock. A two-step placement count, a screen fade and a half-second
 * timer in Update then send a restart event, whose handler turns the rules back on until
 * Action_Restarted restarts the clock. Actors are ticked here only while no controller owns them,
 * and every update is skipped while the Game pause layer has the state paused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;
using PassToTen.Ai.Avatar;
using PassToTen.Avatar;
using PassToTen.Observation;
using PassToTen.Rules;
using PassToTen.Team;
using JalbeVio;
using JalbeVio.Pause;
using JalbeVio.Sound;
using MelvoNia;
using PassToTen.Ai;
using Sports;
using Sports.Actor;
using Sports.Game;
using Sports.HumanPlayer;
using Sports.Observation;
using Sports.Ai;
using Sports.Camera;

using ConfigNames = MelvoNia.Constants.Game.EConfigFile;
using Event       = MelvoNia.Constants.Event.EEvent;
using BallEvent   = MelvoNia.Constants.Game.EBallEvent;
using CameraManager = Sports.Camera.CameraManager;

namespace PassToTen.Game
{
	using Camera = UnityEngine.Camera;
	/// <summary>
	/// Game FSM state for a running match; it is also a pause target and watches every avatar for
	/// changes of controller ownership.
	/// </summary>
	public class InGame : GameState, IPausable, IObjectObserver<ActorChangeOwnerEvent>
	{
		/// <summary>
		/// Shared singletons cached once in InitializeManagers; most other methods assume Enter has
		/// already filled them.
		/// </summary>
		private PauseManager	m_PauseManager;
		private NotifierManager m_NotifierManager;
		private CoroutineManager m_CoroutineManager;
		private SoundManager	m_SoundManager;

		// Handle ActionRestart
		private int						m_ActionRestartSemaphore;
		/// <summary>
		/// View-side game object that holds the HUD instance and the list of rulers.
		/// </summary>
		private MelvoNia.View.Game	m_Master;
		// DataTable
		private DataTable				m_DataTable;

		// Camera
		private CameraManager			m_CameraManager;

		// AI
		private AiManager				m_AiManager;

		// Rules
		private RulesManager			m_RulesManager;

		// Factory
		private IGameFactory			m_GameFactory;

		// Actor Update
		private HashSet<IActorBase>		m_ActCtrlsToUpdate;
		/// <summary>
		/// Pending additions and removals for m_ActCtrlsToUpdate, filled by ProceedOwnerChange and
		/// applied at the end of LateUpdate so that the set is never changed while it is being
		/// looped over.
		/// </summary>
		private HashSet<IActorBase>		m_ActCtrlsAddingToUpdate;
		private HashSet<IActorBase>		m_ActCtrlsRemingFrUpdate;

		// HumanPlayer
		private List<IHumanPlayer<IAvatar>>	m_HumanPlayers;

		// Pause
		private bool					m_IsPaused;

		// Time
		private bool					m_IncreaseTime;

		/// <summary>
		/// True while a DebugMode event has asked for the controller debug banner and that mode is
		/// available.
		/// </summary>
		private bool					m_DisplayDebugAlert;
		private bool					m_StoryMode;

		//- Fade
		private ECutscene				m_CutsceneToStart = ECutscene.Count;
		/// <summary>
		/// Cleared by the first call to TweakKickingOffTeam.
		/// </summary>
		private bool					m_FirstKickOff = true;
		/// <summary>
		/// Team index kept by FadeNextRound for TeleportThemAll to use; -1 when no round change is
		/// pending.
		/// </summary>
		private int						m_KickingOffTeam = -1;
		/// <summary>
		/// m_FadedIn is true from the start of an EndAction fade-in until EndFadeOut; m_FadedOut
		/// starts the half-second timer in Update that sends the restart event.
		/// </summary>
		private ScreenFader				m_ScreenFader;
		private bool					m_FadedIn;
		private bool					m_FadedOut;
		/// <summary>
		/// Chooses which restart event the fade-out timer sends: KickOff_Restart after a kick-off
		/// placement, Action_Restart otherwise.
		/// </summary>
		private bool					m_IsKickOff;
		private float					m_FadeOutTimer;

		/// <summary>
		/// ECutscene.Count means no cutscene; any other value is played on Enter before the game
		/// starts.
		/// </summary>
		public InGame(ECutscene cutscene, bool storyMode)
		{
			m_CutsceneToStart	= cutscene;
			m_StoryMode			= storyMode;
		}

		/// <summary>
		/// The order of the Initialize calls matters: managers provide m_DataTable and the factory
		/// that the rest use, and the camera must exist before InitializeControllers asks it for
		/// the projected forward vector.
		/// </summary>
		public override void Enter()
		{
			base.Enter();
			// Init
			InitializeManagers();
			InitializeActors();
			InitializeCamera();
			InitializeAI();
			InitializeControllers();
			InitializeRules();
			InitializeEvents();

			// Registers with the Game pause layer so that Pause and Resume toggle m_IsPaused.
			Register(PauseManager.ELayer.Game);
			// Launch Game
			LaunchGame();

			// The HUD is created once and kept on m_Master, so a later Enter reuses the same
			// instance.
			if (m_Master.m_PassToTenInGameHUD == null) m_Master.m_PassToTenInGameHUD = new Gui.GuiInGameHUD_PassToTen(m_GameFSM);

			m_GuiManager.GetGuiFSM.ActivateState(m_Master.m_PassToTenInGameHUD);

			// With a cutscene, the Cutscene event carries EEvent.StartGame as the event to send
			// afterwards, which reaches StartGame through its registered delegate; without one,
			// the screen fades out and LaunchGameAfterFade starts the game directly.
			if (m_CutsceneToStart != ECutscene.Count) m_NotifierManager.SendEvent(EEvent.Cutscene, new object[] {m_CutsceneToStart, true, EEvent.StartGame}); else MonoBehaviourPersistantSingleton<ScreenFader>.Instance.StartFade(ScreenFader.EFade.FadeOut, LaunchGameAfterFade);
		}

		/// <summary>
		/// Callback for the fade at the end of Enter; starts the kick-off and turns on human input
		/// that InitializeControllers had switched off.
		/// </summary>
		private void LaunchGameAfterFade()
		{
			StartGame(null);
			foreach (var humans in m_HumanPlayers) {
				humans.Enabled = true;
			}
		}

		/// <summary>
		/// Leaves the pause layer first so that no Pause or Resume arrives while the state is being
		/// torn down.
		/// </summary>
		public override void Exit()
		{
			Unregister();
			// Shutdown
			ShutdownCamera();
			ShutdownEvents();
			// Need to put rule shutdown after event because rules own events
			ShutdownRules();

			base.Exit();
		}

		/// <summary>
		/// Order per frame: human players, then actors, then the match clock, then the fade-out
		/// timer.
		/// </summary>
		public override void Update()
		{
			// GAME PAUSED
			if (m_IsPaused == true) return;

			// GAME NOT PAUSED
			// BASIC ACTIONS
			base.Update();

			// UPDATE PLAYERS
			UpdatePlayers();

			if (m_IsPaused == false)
			{
				// UPDATE ACTORS
				UpdateActors();

				// The clock and possession stats run only between Action_Restarted and the next
				// stoppage; possession is credited to the team of the current ball holder, one
				// frame of time at a time.
				if (m_IncreaseTime == true)
				{
					m_DataTable.ElapsedTime += Time.deltaTime;
					if (m_DataTable.BallHolder != null)
					{
						m_DataTable.StatsTable.AddPossession(m_DataTable.BallHolder.Team.TeamIdentifier, Time.deltaTime);
					}
				}
			}

			// Half a second after EndFadeOut, sends exactly one restart event, chosen by
			// m_IsKickOff, and clears m_FadedOut so it does not fire again.
			if (m_FadedOut == true)
			{
				m_FadeOutTimer += Time.deltaTime;
				if (m_FadeOutTimer > 0.5f)
				{
					m_FadedOut = false;
					if (m_IsKickOff == true) m_NotifierManager.SendEvent(EEvent.KickOff_Restart, null); else m_NotifierManager.SendEvent(EEvent.Action_Restart, null);
				}
			}
		}

		/// <summary>
		/// Physics step for actors that no controller currently owns.
		/// </summary>
		public override void FixedUpdate()
		{
			// GAME PAUSED
			if (m_IsPaused == true) return;

			// GAME NOT PAUSED
			// BASIC ACTIONS
			base.FixedUpdate();

			// UPDATE ACTORS
			foreach (IActorBase actorBase in m_ActCtrlsToUpdate)
			{
				actorBase.ActorFixedUpdate();
			}
		}

		/// <summary>
		/// Ticks actors, then applies the ownership changes queued during this frame; removals go
		/// before additions, so an actor queued in both sets stays in the update set.
		/// </summary>
		public override void LateUpdate()
		{
			// GAME PAUSED
			if (m_IsPaused == true) return;

			// GAME NOT PAUSED
			// BASIC ACTIONS
			base.LateUpdate();

			// UPDATE ACTORS
			foreach (IActorBase actorBase in m_ActCtrlsToUpdate)
			{
				actorBase.ActorLateUpdate();
			}

			// REMOVE/ADD ACTORS
			foreach (IActorBase actorBase in m_ActCtrlsRemingFrUpdate)
			{
				m_ActCtrlsToUpdate.Remove(actorBase);
			}
			m_ActCtrlsRemingFrUpdate.Clear();
			foreach (IActorBase actorBase in m_ActCtrlsAddingToUpdate)
			{
				m_ActCtrlsToUpdate.Add(actorBase);
			}
			m_ActCtrlsAddingToUpdate.Clear();
		}

		public override void OnDelete()
		{
			base.OnDelete();
		}

		/// <summary>
		/// Debug overlay; each panel is shown only while its debug switch is on, and the reset and
		/// KickGUI rows are always drawn.
		/// </summary>
		public override void OnGUI()
		{
			GUILayout.BeginVertical(GUILayout.Width(Screen.width));
			if (DebugComponent_PassToTen.ControllerDebugModeAvailable == true)
			{
				DisplayControllerDebugMode();
			}
			if (DebugComponent_AI.DisplayAiInterface == true)
			{
				DisplayAiEnabler();
			}
			if (DebugComponent_AI.DisplayAiDebug)
			{
				DisplayAiDebug();
			}
			if (DebugComponent_Rules.DisplayDebugRules == true)
			{
				DisplayDebugRules();
			}
			if (DebugComponent_Actor.DisplayAvatarDebug == true)
			{
				DisplayAvatarDebug();
			}
			if (DebugComponent_Camera.DisplayCameraDebug)
			{
				DisplayCameraDebug();
			}
			DisplayReset();
			DisplayKickGUI();
			GUILayout.EndVertical();
		}

		/// <summary>
		/// Gizmos are drawn only in play mode, because the camera and AI managers are set up in
		/// Enter.
		/// </summary>
		public override void OnDrawGizmos()
		{
			if (Application.isPlaying == false) return;

			if (DebugComponent_Camera.DisplayCameraDebug)
			{
				DrawCameraDebug();
			}
			if (DebugComponent_AI.DisplayAiDebug)
			{
				DrawAiDebug();
			}
		}
		#region Launch Game
		/// <summary>
		/// Prepares the first kick-off: rules stay off and the clock stays stopped until a restart
		/// event turns them on again.
		/// </summary>
		private void LaunchGame()
		{
			// Disable CatchBallRule
			m_RulesManager.DisableRule("CatchBall");
			m_RulesManager.DisableRule("GameRule");
			ClearBall(Vector3.zero);
			ResetTeamsSpecialSkillGauge();
			m_DataTable.ElapsedTime	= 0;
			m_ActionRestartSemaphore= 0;
			m_IncreaseTime			= false;
		}
		#endregion // Launch Game

		/// <summary>
		/// Starts another round from the same state: resets data and HUD, clears the ball, then
		/// runs FadeNextRound, which teleports everyone and sends KickOff for kickingOffTeam.
		/// </summary>
		public void LaunchNextRound(int kickingOffTeam)
		{
			m_RulesManager.DisableRule("CatchBall");
			m_RulesManager.DisableRule("GameRule");

			m_DataTable.ResetDataTableValues();
			Gui.GuiInGameHUD_PassToTen guiHud = (Gui.GuiInGameHUD_PassToTen) m_GuiManager.GetGuiFSM.GetState("GuiInGameHUD_PassToTen");
			if (guiHud != null) guiHud.ResetHUD(true);

			ClearBall(Vector3.zero);
			ResetTeamsSpecialSkillGauge();
			m_DataTable.ElapsedTime	= 0;
			m_ActionRestartSemaphore= 0;
			m_IncreaseTime			= false;

			Main.ShowCursor(false);
			m_CoroutineManager.StartCoroutine(FadeNextRound(kickingOffTeam), this, false);
		}

		#region Clear Ball
		/// <summary>
		/// Drops the ball from whoever holds it and resets every avatar. Only Vector3.zero moves
		/// the ball, to the origin with zero speed; any other position leaves the ball where it is.
		/// </summary>
		private void ClearBall(Vector3 ballPosition)
		{
			// Ball Held, Take Off
			if (m_DataTable.BallHolder != null)
			{
				m_DataTable.BallHolder.CancelAllActions();
				m_DataTable.BallHolder.GiveBallSound();
				// Force-sent so that the drop is delivered even while most events are blocked
				// after a stoppage.
				m_NotifierManager.ForceSendEvent(BallEvent.DropFromEvent, m_DataTable.BallHolder);
			}

			// Ball Desired Position, Take Off
			if (ballPosition == Vector3.zero)
			{
				m_DataTable.Ball.Transform.position	= Vector3.zero;
				m_DataTable.Ball.ResetSpeed();
			}

			ResetAvatars();
		}
		private void ResetAvatars()
		{
			foreach (IAvatar avatar in m_DataTable.Avatars)
			{
				avatar.Reset();
			}
		}
		#endregion // Clear Ball

		#region Reset Special Skill Gauges
		/// <summary>
		/// Teams with special skills disabled keep their gauge untouched.
		/// </summary>
		private void ResetTeamsSpecialSkillGauge()
		{
			foreach (ITeam team in m_DataTable.Teams)
			{
				if (team.IsSpecialSkillEnabled() == false) continue;

				team.ResetSpecialSkillGauge();
			}
		}
		#endregion // Reset Special Skill

		#region Notifications
		/// <summary>
		/// The home team (index 0 if team 0 plays at home, else 1) kicks off, after story-mode side
		/// tweaking; the ball is shown and human input is enabled.
		/// </summary>
		private void StartGame(object[] args)
		{
			int stadiumHomeTeamId	= m_DataTable.Teams[0].IsAtHome ? 0 : 1;

			m_DataTable.Ball.GameObject.SetActive(true);
			Main.ShowCursor(false);
			m_NotifierManager.SendEvent(EEvent.KickOff, TweakKickingOffTeam(stadiumHomeTeamId));
			foreach (var humans in m_HumanPlayers) {
				humans.Enabled = true;
			}
		}
		/// <summary>
		/// Stops the game rule and the clock once the end of the game begins.
		/// </summary>
		private void StartEndGame(object[] args)
		{
			m_RulesManager.DisableRule("GameRule");
			m_IncreaseTime = false;
		}
		/// <summary>
		/// After a goal: stop rules and clock, reset the ball and gauges, add the kick-off restart,
		/// end-game, music, camera zoom and teleport events to the notifier's authorized list, and
		/// zoom the camera on the ball for 2 seconds at distance 0.70.
		/// </summary>
		private void Goal_Validated(object[] args)
		{
			// Disable Rules
			m_RulesManager.DisableRule("CatchBall");
			m_RulesManager.DisableRule("GameRule");

			// Clear BallHolder
			ClearBall(Vector3.zero);
			ResetTeamsSpecialSkillGauge();

			// Enable OwnerEvent
			m_NotifierManager.AddEventToAuthorizedList(EEvent.KickOff_PlacementDone);
			m_NotifierManager.AddEventToAuthorizedList(EEvent.KickOff_Restart);
			m_NotifierManager.AddEventToAuthorizedList(EEvent.StartEndGame);
			m_NotifierManager.AddEventToAuthorizedList(EEvent.EndGame);
			m_NotifierManager.AddEventToAuthorizedList(EEvent.Music_Intensify);
			m_NotifierManager.AddEventToAuthorizedList(EEvent.Camera_ZoomAt);
			m_NotifierManager.AddEventToAuthorizedList(BallEvent.TeleportTo);
			// Camera Zoom
			SendZoomAtEvent(EZoomAction.Goal, 2.0f, 0.70f, Vector3.zero);
			m_ActionRestartSemaphore= 0;
			m_IncreaseTime			= false;
		}
		/// <summary>
		/// args[0] holds the ball position; null args leave the state unchanged. Same stoppage
		/// steps as a goal, but the authorized list gets the action placement and restart events
		/// instead of the kick-off ones, and there is no camera zoom.
		/// </summary>
		private void OutOfField_Validated(object[] args)
		{
			if (args == null) return;

			// Disable Rules

			m_RulesManager.DisableRule("CatchBall");
			m_RulesManager.DisableRule("GameRule");

			// Clear BallHolder

			ClearBall((Vector3)args[0]);

			// Enable OwnerEvent
			m_NotifierManager.AddEventToAuthorizedList(EEvent.Action_PlacementDone);
			m_NotifierManager.AddEventToAuthorizedList(EEvent.Action_Restart);
			m_NotifierManager.AddEventToAuthorizedList(EEvent.StartEndGame);
			m_NotifierManager.AddEventToAuthorizedList(EEvent.EndGame);
			m_NotifierManager.AddEventToAuthorizedList(EEvent.Music_Intensify);
	 		m_NotifierManager.AddEventToAuthorizedList(BallEvent.TeleportTo);
			m_ActionRestartSemaphore= 0;
			m_IncreaseTime			= false;
		}
		/// <summary>
		/// Like OutOfField_Validated, but the ball position is read from args[2].
		/// </summary>
		private void Foul_Validated(object[] args)
		{
			if (args == null) return;

			// Disable Rules
			m_RulesManager.DisableRule("CatchBall");
			m_RulesManager.DisableRule("GameRule");

			// Clear BallHolder
			ClearBall((Vector3)args[2]);

			// Enable OwnerEvent
			m_NotifierManager.AddEventToAuthorizedList(EEvent.Action_PlacementDone);
			m_NotifierManager.AddEventToAuthorizedList(EEvent.Action_Restart);
			m_NotifierManager.AddEventToAuthorizedList(EEvent.StartEndGame);
			m_NotifierManager.AddEventToAuthorizedList(EEvent.EndGame);
	 		m_NotifierManager.AddEventToAuthorizedList(EEvent.Music_Intensify);
			m_NotifierManager.AddEventToAuthorizedList(BallEvent.TeleportTo);

			m_ActionRestartSemaphore= 0;
			m_IncreaseTime			= false;
		}
		/// <summary>
		/// Acts only on the second placement report: the first call raises the count to 1 and
		/// returns, the second reaches 2, resets it and continues. If an EndAction fade-in is
		/// showing, the restart waits for fade-out plus the half-second timer; otherwise
		/// KickOff_Restart is sent at once.
		/// </summary>
		private void KickOff_PlacementDone(object[] args)
		{
			m_ActionRestartSemaphore++;
			if (m_ActionRestartSemaphore < 2) return;

			m_ActionRestartSemaphore = 0;

			m_IsKickOff = true;

			ClearBall(Vector3.zero);

			// Picks one of the start whistle variants at random, numbered from 1: with 3 variants,
			// Range(0, 3) gives 0 to 2, so the index is 1 to 3.
			int soundNumber = SoundConfig.GetMatchSoundCount(SoundConfig.EMatchSound.StartWhistle);
			int selectedIndex = UnityEngine.Random.Range(0, soundNumber) + 1;	// second parameter is exclusive. To get all sounds, have to add 1

			var ret = SoundConfig.EMatchSound.StartWhistle + "_" + selectedIndex;

			m_SoundManager.Play(ret, SoundConfig.EAudioGroup.SFX, PauseManager.ELayer.Game, 0, 0, 1, 64, false, false, true);

			if (m_FadedIn == true) m_ScreenFader.StartFade(ScreenFader.EFade.FadeOut, 0.5f, EndFadeOut); else m_NotifierManager.SendEvent(EEvent.KickOff_Restart, args);
		}
		/// <summary>
		/// args[0] marks a kick-off placement, which counts twice, so one such report is enough;
		/// other reports need two calls. Example: count 0, bKickOff true, count becomes 2 and
		/// restart proceeds at once.
		/// </summary>
		private void Action_PlacementDone(object[] args)
		{
			bool bKickOff = (bool)args[0];

			if (bKickOff == true)
			{
				m_ActionRestartSemaphore++;
			}

			m_ActionRestartSemaphore++;
			if (m_ActionRestartSemaphore < 2) return;

			m_ActionRestartSemaphore = 0;

			m_IsKickOff = false;

			// Without a fade-in, EndFadeOut is called directly, so the restart event still goes
			// out half a second later through Update.
			if (m_FadedIn == true) m_ScreenFader.StartFade(ScreenFader.EFade.FadeOut, 0.5f, this.EndFadeOut); else this.EndFadeOut();
		}
		/// <summary>
		/// Handler for both Action_Restart and KickOff_Restart: turns the catch and game rules back
		/// on and authorizes the events needed to resume play.
		/// </summary>
		private void Action_Restart(object[] args)
		{
			// Rule.Game
			m_RulesManager.EnableRule("CatchBall");
			m_RulesManager.EnableRule("GameRule");

			// Rule.Catch
			m_NotifierManager.AddEventToAuthorizedList(EEvent.Action_Restarted);
			m_NotifierManager.AddEventToAuthorizedList(BallEvent.DropFromPass);
		}
		/// <summary>
		/// Play has resumed: the authorized list is emptied and the match clock starts again.
		/// </summary>
		private void Action_Restarted(object[] args)
		{
			m_NotifierManager.ClearAuthorizedList();
			m_IncreaseTime = true;
		}

		/// <summary>
		/// In story mode the field's StoryStartSide entry decides the side; "Right", in any case,
		/// swaps the team (0 becomes 1, 1 becomes 0). Outside story mode the index is returned
		/// unchanged.
		/// </summary>
		private int TweakKickingOffTeam(int kickingOffTeam)
		{
			if (m_StoryMode == true)
			{
				ConfigFile storyStartSideCfg = ConfigManager.Instance.GetConfigFile(ConfigNames.StoryStartSide) as ConfigFile;
				string strSide = storyStartSideCfg.GetProperty(m_DataTable.Field.FieldEnum.ToString());
				if (strSide.ToUpperInvariant() == "Right".ToUpperInvariant())
				{
					kickingOffTeam = 1 - kickingOffTeam;
				}
			}
			if (m_FirstKickOff == true) {
				m_FirstKickOff = false;
			}

			return kickingOffTeam;
		}

		private void DebugMode(object[] args)
		{
			// Shows the debug banner only when args[0] is true and controller debug mode is
			// available.
			m_DisplayDebugAlert = ((bool)args[0] == true && DebugComponent_PassToTen.ControllerDebugModeAvailable == true);
		}
		#endregion // Notifications

		#region GUI
		/// <summary>
		/// Draws a red banner in the bottom tenth of the screen while m_DisplayDebugAlert is set;
		/// the GUI colour is put back to white afterwards.
		/// </summary>
		private void DisplayControllerDebugMode()
		{
			GUI.color = Color.red;
			GUILayout.BeginArea(new Rect(0, Screen.height * 0.9f, Screen.width, Screen.height * 0.1f));
			if (m_DisplayDebugAlert == true)
			{
				GUILayout.BeginHorizontal(GUILayout.Height(15), GUILayout.Width(Screen.width));
				GUILayout.Button("Controller DebugMode enabled");
				GUILayout.EndHorizontal();
			}
			GUILayout.EndArea();
			GUI.color = Color.white;
		}
		#region Debug
		/// <summary>
		/// Left panel: a button per ruler; clicking one turns that ruler's debug display on and
		/// every other ruler's off. Right panel: each ruler draws its own debug output.
		/// </summary>
		private void DisplayDebugRules()
		{
			GUI.color = Color.white;
			GUILayout.BeginArea(new Rect(10, Screen.height * 0.75f, (Screen.width - 20f) / 2f, Screen.height * 0.25f));
			var dicRulers = RulesManager.Instance.RulesListWithName();
			{
				foreach (var rulerName in dicRulers.Keys)
				{
					if (GUILayout.Button(rulerName))
					{
						Ruler rulerForDebug = dicRulers[rulerName] as Ruler;
						rulerForDebug.ToggleDisplayDebug(true);

						foreach (string otherRulerName in dicRulers.Keys)
						{
							if (otherRulerName != rulerName)
							{
								Ruler otherRuler = dicRulers[otherRulerName] as Ruler;

								otherRuler.ToggleDisplayDebug(false);
							}
						}
					}
				}
			}
			GUILayout.EndArea();

			GUILayout.BeginArea(new Rect(Screen.width / 2f + 10f, Screen.height * 0.75f, (Screen.width - 20f) / 2f, Screen.height * 0.25f));
			{
				foreach (Ruler ruler in dicRulers.Values)
				{
					ruler.DisplayDebug();
				}
			}
			GUILayout.EndArea();
		}
		/// <summary>
		/// AI toggles: the third SendEvent argument is the team index, and the middle buttons send
		/// -1 while also flipping the global DebugComponent_AI.AiEnabled switch. Team state names
		/// are drawn in blue while that team holds the ball.
		/// </summary>
		private void DisplayAiEnabler()
		{
			GUILayout.BeginHorizontal(GUILayout.Height(20), GUILayout.Width(Screen.width));
			{
				if (m_DataTable.Teams[0].AiBrain.Enable == true)
				{
					if (GUILayout.Button("IA TEAM 0 ON->OFF") == true)
					{
						m_NotifierManager.SendEvent(EEvent.AI_Activate, false, 0);
					}
				}
				else
				{
					if (GUILayout.Button("IA TEAM 0 OFF->ON") == true)
					{
						m_NotifierManager.SendEvent(EEvent.AI_Activate, true, 0);
					}
				}
				if (m_DataTable.Teams[0].HasTheBall() == true)
				{
					GUI.color = Color.blue;
				}
				if (m_DataTable.Teams[0].AiBrain.CurrentState != null)
				{
					GUILayout.Label(m_DataTable.Teams[0].AiBrain.CurrentState.TypeNameClean);
				}
				GUI.color = Color.white;
				if (DebugComponent_AI.AiEnabled == true)
				{
					if (GUILayout.Button("IA ON->OFF") == true)
					{
						DebugComponent_AI.AiEnabled = false;
						if (m_NotifierManager.SendEvent(EEvent.AI_Activate, false, -1) == false)
						{
							JalbeVio.Logger.Log("Error", "InGame.AIEnabler failed - Unable to send EEvent.AI_Activate");
							UnityEngine.Debug.Break();
						}
					}
				}
				else
				{
					if (GUILayout.Button("IA OFF->ON") == true)
					{
						DebugComponent_AI.AiEnabled = true;
						if (m_NotifierManager.SendEvent(EEvent.AI_Activate, true, -1) == false)
						{
							JalbeVio.Logger.Log("Error", "InGame.AIEnabler failed - Unable to send EEvent.AI_Activate");
							UnityEngine.Debug.Break();
						}
					}
				}
				if (m_DataTable.Teams[1].HasTheBall() == true)
				{
					GUI.color = Color.blue;
				}
				if (m_DataTable.Teams[1].AiBrain.CurrentState != null)
				{
					GUILayout.Label(m_DataTable.Teams[1].AiBrain.CurrentState.TypeNameClean);
				}
				GUI.color = Color.white;
				if (m_DataTable.Teams[1].AiBrain.Enable == true)
				{
					if (GUILayout.Button("IA TEAM 1 ON->OFF") == true)
					{
						if (m_NotifierManager.SendEvent(EEvent.AI_Activate, false, 1) == false)
						{
							JalbeVio.Logger.Log("Error", "InGame.AIEnabler failed - Unable to send EEvent.AI_Activate");
							UnityEngine.Debug.Break();
						}
					}
				}
				else
				{
					if (GUILayout.Button("IA TEAM 1 OFF->ON") == true)
					{
						if (m_NotifierManager.SendEvent(EEvent.AI_Activate, true, 1) == false)
						{
							JalbeVio.Logger.Log("Error", "InGame.AIEnabler failed - Unable to send EEvent.AI_Activate");
							UnityEngine.Debug.Break();
						}
					}
				}
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(GUILayout.Height(20), GUILayout.Width(Screen.width));
			{
				// Debug moves that send avatars to y = -75, out of the play area; these two
				// buttons move only the first three avatars of a team that are not
				// human-controlled.
				if (GUILayout.Button("AVATARS T0 KICKER") == true)
				{
					for (int i = 0; i < 3; i++)
					{
						if (m_DataTable.Teams[0].Avatars[i].IsControlled == false)
						{
							m_DataTable.Teams[0].Avatars[i].Transform.position = new Vector3(0, -75, 0);
						}
					}
				}
				if (GUILayout.Button("AVATARS T1 KICKER") == true)
				{
					for (int i = 0; i < 3; i++)
					{
						if (m_DataTable.Teams[1].Avatars[i].IsControlled == false)
						{
							m_DataTable.Teams[1].Avatars[i].Transform.position = new Vector3(0, -75, 0);
						}
					}
				}
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal(GUILayout.Height(20), GUILayout.Width(Screen.width));
			{
				// Loops starting at index 1 leave avatar 0 of each team in place, whether or not
				// it is controlled.
				if (GUILayout.Button("Default AVATARS KICKER") == true)
				{
					for (int i = 1; i < 3; i++)
					{
						m_DataTable.Teams[0].Avatars[i].Transform.position = new Vector3(0, -75, 0);
					}
					for (int i = 1; i < 3; i++)
					{
						m_DataTable.Teams[1].Avatars[i].Transform.position = new Vector3(0, -75, 0);
					}
				}
				if (GUILayout.Button("Kick Avatars without Controller") == true)
				{
					for (int j = 0; j < 2; j++)
					{
						for (int i = 0; i < 3; i++)
						{
							if (m_DataTable.Teams[j].Avatars[i].IsControlled == false)
							{
								m_DataTable.Teams[j].Avatars[i].Transform.position = new Vector3(0, -75, 0);
							}
						}
					}
				}
				// Moves uncontrolled avatars 1 and 2 of both teams to (150, -75, 150).
				if (GUILayout.Button("Goal Test") == true)
				{
					for (int j = 0; j < 2; j++)
					{
						for (int i = 1; i < 3; i++)
						{
							if (m_DataTable.Teams[j].Avatars[i].IsControlled == false)
							{
								m_DataTable.Teams[j].Avatars[i].Transform.position = new Vector3(150, -75, 150);
							}
						}
					}
				}
				if (GUILayout.Button("AVATARS KICK T0 (KEEP GK)") == true)
				{
					for (int i = 1; i < 3; i++)
					{
						m_DataTable.Teams[0].Avatars[i].Transform.position = new Vector3(0, -75, 0);
					}
				}
				if (GUILayout.Button("AVATARS KICK T1 (KEEP GK)") == true)
				{
					for (int i = 1; i < 3; i++)
					{
						m_DataTable.Teams[1].Avatars[i].Transform.position = new Vector3(0, -75, 0);
					}
				}
			}
			GUILayout.EndHorizontal();
		}
		private void DisplayCameraDebug()
		{
			if (m_CameraManager != null)
			{
				m_CameraManager.OnGUI();
			}
		}
		private void DrawCameraDebug()
		{
			if (m_CameraManager != null)
			{
				m_CameraManager.OnDrawGizmos();
			}
		}
		/// <summary>
		/// The steering toggle sets DrawForce on every avatar's vehicle, but only when the first
		/// avatar's flag differs from the switch, so the loop runs just once per change.
		/// </summary>
		private void DisplayAiDebug()
		{
			GUILayout.BeginHorizontal(GUILayout.Height(20));
			if (DebugComponent_AI.DisplayAiSteering == false)
			{
				if (GUILayout.Button("Draw Steerings"))
				{
					DebugComponent_AI.DisplayAiSteering = true;
				}
			}
			else
			{
				if (GUILayout.Button("Don't Draw Steerings"))
				{
					DebugComponent_AI.DisplayAiSteering = false;
				}
			}
			if (m_DataTable.Avatars[0].Vehicle.DrawForce != DebugComponent_AI.DisplayAiSteering)
			{
				foreach (var avatar in m_DataTable.Avatars)
				{
					avatar.Vehicle.DrawForce = DebugComponent_AI.DisplayAiSteering;// we need to set flags needed in actor
				}
			}
			GUILayout.EndHorizontal();
			if (m_AiManager != null)
			{
				m_AiManager.OnGUI();
			}
		}
		private void DrawAiDebug()
		{
			if (m_AiManager != null)
			{
				m_AiManager.OnDrawGizmos();
			}
		}
		/// <summary>
		/// Debug button that makes the ball holder pass at once with no chosen receiver; does
		/// nothing while the ball is free.
		/// </summary>
		private void DisplayReset()
		{
			GUILayout.BeginHorizontal(GUILayout.Height(20));
			{
				if (GUILayout.Button("Force BallHolder to pass the ball") == true)
				{
					if (m_DataTable.BallHolder != null)
					{
						IAvatar receiver = null;
						m_DataTable.BallHolder.PreparePass(ref receiver, 0.1f, EPassType.Normal);
						m_DataTable.BallHolder.Pass();
					}
				}
				if (DebugComponent_Actor.AvatarShowHasTheBall == true)
				{
					if (m_DataTable.BallHolder == null)
					{
						GUI.color = Color.red;
						GUILayout.Label("Ball Free");
					}
					else
					{
						GUI.color = Color.green;
						GUILayout.Label("Ball Taken");
					}
					GUI.color = Color.white;
				}
			}
			GUILayout.EndHorizontal();
		}
		/// <summary>
		/// Turns the debug GUI off through DebugComponent_GUI.DebugGUI.
		/// </summary>
		private void DisplayKickGUI()
		{
			GUILayout.BeginHorizontal(GUILayout.Height(20));
			{
				if (GUILayout.Button("KickGUI"))
				{
					DebugComponent_GUI.DebugGUI = false;
				}
			}
			GUILayout.EndHorizontal();
		}
		/// <summary>
		/// Labels each avatar with its name, team and current state, then its next state and, when
		/// enabled, whether it has the ball. The screen y is flipped because WorldToScreenPoint
		/// counts from the bottom while GUI rects count from the top; the offsets 40, 60 and 80
		/// stack the labels.
		/// </summary>
		private void DisplayAvatarDebug()
		{
			if (m_DataTable.Avatars != null)
			{
				foreach (var avatar in m_DataTable.Avatars)
				{
					GUI.color = Color.Lerp(Color.red, Color.yellow, 0.5f);
					Vector3 pointOut = Camera.main.WorldToScreenPoint(avatar.Position + new Vector3(0, 2, 0));
					GUI.Label(new Rect(pointOut.x, Screen.height - pointOut.y + 40, 250, 30), avatar.Name + ".Team" + avatar.Team.TeamIdentifier + " " + (avatar as AvatarDirector).CurrentStateName);
					GUI.color = Color.white;
					GUI.color = Color.Lerp(Color.green, Color.yellow, 0.5f);
					pointOut = Camera.main.WorldToScreenPoint(avatar.Position + new Vector3(0, 2, 0));
					GUI.Label(new Rect(pointOut.x, Screen.height - pointOut.y + 60, 250, 30), (avatar as AvatarDirector).NextStateName);
					GUI.color = Color.white;
					if (DebugComponent_Actor.AvatarShowHasTheBall == true)
					{
						GUI.Label(new Rect(pointOut.x, Screen.height - pointOut.y + 80, 250, 30), avatar.HasTheBall().ToString());
					}
				}
			}
		}
		#endregion // Debug
		#endregion // GUI

		#region Update
		/// <summary>
		/// Null entries in the players list are skipped.
		/// </summary>
		private void UpdatePlayers()
		{
			if (m_DataTable.Players != null)
			{
				foreach (MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam> humanPlayer in m_DataTable.Players)
				{
					if (humanPlayer != null)
					{
						humanPlayer.Update();
					}
				}
			}
		}
		private void UpdateActors()
		{
			// UPDATE ACTORS
			foreach (IActorBase actorBase in m_ActCtrlsToUpdate)
			{
				actorBase.ActorUpdate();
			}
		}
		#endregion // Update
		#region Fade

		/// <summary>
		/// Exposes the fade-in flag so that other code can read whether an action-end fade is in
		/// progress, or reset it.
		/// </summary>
		public bool	IsFading
		{
			get { return m_FadedIn; }
			set { m_FadedIn = value; }
		}

		/// <summary>
		/// Fades the screen in at the end of an action and teleports AI players when the fade-in
		/// completes; nothing happens if a fade-in is already in progress or the game is over.
		/// </summary>
		public IEnumerator EndAction()
		{
			if (m_FadedIn == false && m_DataTable.IsGameOver() == false)
			{
				m_FadedIn = true;
				m_ScreenFader.StartFade(ScreenFader.EFade.FadeIn, 0.5f, TeleportPlayers);
			}

			yield return new WaitForEndOfFrame();
		}

		/// <summary>
		/// Keeps the kicking-off team for TeleportThemAll, which the fader calls during its
		/// combined fade, and waits for that fade coroutine to finish.
		/// </summary>
		private IEnumerator FadeNextRound(int kickingOffTeam)
		{
			m_KickingOffTeam = kickingOffTeam;
			yield return m_CoroutineManager.StartCoroutine(m_ScreenFader.coFader(ScreenFader.EFade.FadeBoth, 0.5f, TeleportThemAll), this, false);
			yield return new WaitForEndOfFrame();
		}

		/// <summary>
		/// Ends the fade-in phase and starts the half-second countdown that Update checks before
		/// sending the restart event.
		/// </summary>
		private void EndFadeOut()
		{
			m_FadedIn = false;
			m_FadedOut = true;
			m_FadeOutTimer = 0;
		}

		/// <summary>
		/// Only AI avatars whose current state is GoHome or EndAction are teleported; all others
		/// keep their position.
		/// </summary>
		private void TeleportPlayers()
		{
			foreach (AiAvatar player in m_DataTable.AiAgents)
			{
				if (player.CurrentState is GoHome) {
					GoHome state = player.CurrentState as GoHome;
					state.Teleport();
				} else if (player.CurrentState is PassToTen.Ai.Avatar.EndAction) {
					PassToTen.Ai.Avatar.EndAction state = player.CurrentState as PassToTen.Ai.Avatar.EndAction;
					state.Teleport();
				}
			}
		}

		/// <summary>
		/// Fader callback for a new round: clears the ball, sends KickOff for the stored team after
		/// side tweaking, teleports AI players, then places the ball at the centre raised by its
		/// radius.
		/// </summary>
		private void TeleportThemAll()
		{
			ClearBall(Vector3.zero);
			// Rule.Game
			m_RulesManager.DisableRule("CatchBall");

			// Clear BallHolder
			if (m_DataTable.BallHolder != null)
			{
				m_DataTable.BallHolder.CancelAllActions();
				m_NotifierManager.SendEvent(BallEvent.DropFromEvent, m_DataTable.BallHolder);
			}

			m_NotifierManager.SendEvent(EEvent.KickOff, TweakKickingOffTeam(m_KickingOffTeam));
			TeleportPlayers();
			m_KickingOffTeam = -1;
			m_DataTable.Ball.Transform.position = new Vector3(0, m_DataTable.Ball.Radius, 0);
		}
		#endregion // Fade
		#region Initialize
		/// <summary>
		/// Must run first in Enter: every other Initialize step reads m_DataTable, m_GameFactory or
		/// a manager cached here.
		/// </summary>
		private void InitializeManagers()
		{
			m_PauseManager		= Singleton<PauseManager>.Instance;
			m_NotifierManager	= Singleton<NotifierManager>.Instance;
			m_CoroutineManager	= Singleton<CoroutineManager>.Instance;
			Singleton<SoundManager>.GetInstance(ref m_SoundManager);
			m_Master			= m_GameMaster as MelvoNia.View.Game;
			MonoBehaviourPersistantSingleton<ScreenFader>.GetInstance(ref m_ScreenFader);
			m_DataTable			= (DataTable) GameFSM.DataTable;
			m_GameFactory		= (GameFSM.GameMaster as MelvoNia.View.Game).GameFactory;
		}
		/// <summary>
		/// The ball and every non-null avatar start in the update set, and this state observes each
		/// avatar so that it hears about changes of controller.
		/// </summary>
		private void InitializeActors()
		{
			m_ActCtrlsToUpdate			= new HashSet<IActorBase>();
			m_ActCtrlsAddingToUpdate	= new HashSet<IActorBase>();
			m_ActCtrlsRemingFrUpdate	= new HashSet<IActorBase>();

			m_ActCtrlsToUpdate.Add(m_DataTable.Ball);
			foreach (IAvatar avatar in m_DataTable.Avatars)
			{
				if (avatar == null) continue;

				m_ActCtrlsToUpdate.Add(avatar);
			}
			foreach (IAvatar avatar in m_DataTable.Avatars)
			{
				if (avatar == null) continue;

				avatar.AddChangeOwnerObserver(this);
			}
		}
		/// <summary>
		/// The game factory fills the list of human players; each gets directions from the camera's
		/// projected forward vector, the axis perpendicular to it and up, and stays disabled until
		/// the game starts.
		/// </summary>
		private void InitializeControllers()
		{
			m_HumanPlayers = new List<IHumanPlayer<IAvatar>>();

			m_GameFactory.ConfigurePlayers(m_HumanPlayers);

			foreach (IHumanPlayer<IAvatar> humanPlayer in m_HumanPlayers)
			{
				Vector3 forward = m_CameraManager.ComputeCameraForwardProjected();
				humanPlayer.SetDirections(forward, Vector3.Cross(forward, Vector3.up), Vector3.up);
				// Disable Humans not to Get Input before launching the game
				humanPlayer.Enabled = false;
			}
		}
		/// <summary>
		/// Adds the rules manager's rulers to m_Master.Rulers and makes this state the GameMaster
		/// of every ruler in that list.
		/// </summary>
		private void InitializeRules()
		{
			Singleton<RulesManager>.GetInstance(ref m_RulesManager);

			m_Master.Rulers.AddRange(m_RulesManager.RulesList());

			foreach (ARuler ruler in m_Master.Rulers)
			{
				ruler.GameMaster = this;
			}
		}
		/// <summary>
		/// The camera follows the ball on the current field.
		/// </summary>
		private void InitializeCamera()
		{
			Singleton<CameraManager>.GetInstance(ref m_CameraManager);
			m_CameraManager.Target = m_DataTable.Ball.Transform;
			m_CameraManager.Field = m_DataTable.Field;
			m_CameraManager.PassToTenMainState(m_DataTable);
		}
		private void InitializeAI()
		{
			Singleton<AiManager>.GetInstance(ref m_AiManager);
			m_GameFactory.ConfigureAi(m_AiManager);
		}
		/// <summary>
		/// Action_Restart is registered for both Action_Restart and KickOff_Restart; ShutdownEvents
		/// must unregister the same pairs.
		/// </summary>
		private void InitializeEvents()
		{
			#region Notifications
			// Register Event for Game
			m_NotifierManager.RegisterDelegate(StartGame, Event.StartGame);
			m_NotifierManager.RegisterDelegate(StartEndGame, Event.StartEndGame);
			m_NotifierManager.RegisterDelegate(Goal_Validated, Event.Goal_Validated);
			// Register Event for ActionRestart
			m_NotifierManager.RegisterDelegate(KickOff_PlacementDone, Event.KickOff_PlacementDone);
			m_NotifierManager.RegisterDelegate(OutOfField_Validated, Event.OutOfField_Validated);
			m_NotifierManager.RegisterDelegate(Action_PlacementDone, Event.Action_PlacementDone);
			m_NotifierManager.RegisterDelegate(Action_Restart, Event.Action_Restart);
			// Register Event for Goal Restart
			m_NotifierManager.RegisterDelegate(Action_Restart, Event.KickOff_Restart);
			// Restart
			m_NotifierManager.RegisterDelegate(Action_Restarted, Event.Action_Restarted);
			m_NotifierManager.RegisterDelegate(Foul_Validated, Event.Foul_Validated);

			// Debug
			m_NotifierManager.RegisterDelegate(DebugMode, Event.DebugMode);
			#endregion // Notifications
		}
		#endregion Initialize

		#region Shutdown
		/// <summary>
		/// Drops every camera state so that no camera logic runs after the match.
		/// </summary>
		private void ShutdownCamera()
		{
			m_CameraManager.CameraFSM.DropAll();
		}
		private void ShutdownEvents()
		{
			#region Notifications
			// Register Event for Game
			m_NotifierManager.UnregisterDelegate(StartGame, Event.StartGame);
			m_NotifierManager.UnregisterDelegate(StartEndGame, Event.StartEndGame);
			m_NotifierManager.UnregisterDelegate(Goal_Validated, Event.Goal_Validated);
			// Register Event for ActionRestart
			m_NotifierManager.UnregisterDelegate(KickOff_PlacementDone, Event.KickOff_PlacementDone);
			m_NotifierManager.UnregisterDelegate(OutOfField_Validated, Event.OutOfField_Validated);
			m_NotifierManager.UnregisterDelegate(Action_PlacementDone, Event.Action_PlacementDone);
			m_NotifierManager.UnregisterDelegate(Action_Restart, Event.Action_Restart);
			// Register Event for Goal Restart
			m_NotifierManager.UnregisterDelegate(Action_Restart, Event.KickOff_Restart);
			// Restart
			m_NotifierManager.UnregisterDelegate(Action_Restarted, Event.Action_Restarted);
			m_NotifierManager.UnregisterDelegate(Foul_Validated, Event.Foul_Validated);
			// Debug
			m_NotifierManager.UnregisterDelegate(DebugMode, Event.DebugMode);
			#endregion // Notifications
		}
		private void ShutdownRules()
		{
			// Clear Rules
			m_RulesManager.ClearRules();
		}
		/// <summary>
		/// A time of zero or less sends nothing. Parameter order: action, ball transform, target
		/// offset, time, distance.
		/// </summary>
		private void SendZoomAtEvent(EZoomAction action, float time, float distance, Vector3 targetOffset)
		{
			if (time > 0.0f)
			{
				List<object>	param = new List<object>();
				param.Add(action);
				param.Add(m_DataTable.Ball.Transform);
				param.Add(targetOffset);
				param.Add(time);
				param.Add(distance);
				m_NotifierManager.SendEvent(EEvent.Camera_ZoomAt, param.ToArray());
			}
		}
		#endregion // Shutdown

		#region Actor Notification Observer
		public void NotifyObserverAdded(IObjectObserver<ActorChangeOwnerEvent> objectObserver, AObservableObject<ActorChangeOwnerEvent> observableObject)
		{
		}
		public void NotifyObserverRemoved(IObjectObserver<ActorChangeOwnerEvent> objectObserver, AObservableObject<ActorChangeOwnerEvent> observableObject)
		{
		}
		/// <summary>
		/// Called by each observed avatar; hooks ProceedOwnerChange to its ownership events.
		/// </summary>
		public void NotifyEventRegisterNeeded(AObservableObject<ActorChangeOwnerEvent> observableObject)
		{
			observableObject.RegisterToEvent(this, ProceedOwnerChange);
		}
		public void NotifyEventUnregisterNeeded(AObservableObject<ActorChangeOwnerEvent> observableObject)
		{
			observableObject.UnregisterFromEvent(this, ProceedOwnerChange);
		}
		#endregion // Actor Notification Observer
		#region Actor Notifications
		/// <summary>
		/// Ownership changes only queue the actor; LateUpdate applies the queues, so the update
		/// sets stay untouched while they are being looped over.
		/// </summary>
		private void ProceedOwnerChange(AObservableObject<ActorChangeOwnerEvent> owner, ActorChangeOwnerEvent evt)
		{
			switch (evt.Value)
			{
				// Ownership taken => No longer updated here
				case ActorChangeOwnerEvent.EValue.AddedToController:

					// AddRange modifies map sometimes though we still loop through => use temp map
					m_ActCtrlsRemingFrUpdate.Add(evt.TargetActor);

					break;
				// Ownership lost => Updated here again
				case ActorChangeOwnerEvent.EValue.RemovedFromController:

					// AddRange modifies map sometimes though we still loop through => use temp map
					m_ActCtrlsAddingToUpdate.Add(evt.TargetActor);

					break;
			}
		}
		#endregion // Actor Notifications
		#region IPausable
		public void Register(object layer)
		{
			m_PauseManager.RegisterObject(this, layer);
		}
		public void Unregister()
		{
			m_PauseManager.UnregisterObject(this);
		}
		/// <summary>
		/// Pausing needs no saved data, so null is returned and Resume ignores its parameters.
		/// </summary>
		public object[] Pause(object layer)
		{
			m_IsPaused = true;
			return null;
		}
		public void Resume(object[] param, object layer)
		{
			m_IsPaused = false;
		}
		#endregion // IPausable
	}
}
