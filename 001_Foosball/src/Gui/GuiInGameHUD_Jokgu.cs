/*
 * Drives the in-game HUD for the Jokgu mode. It shows team names with coloured head sprites,
 * scores read from the game's rule, round chevrons, and per-team action prompts made of a button
 * sprite, a text and glow overlays. The constructor takes the data table and finds the GameRule
 * among the current game state's rulers. Enter runs InitGUI, which wires the prompt widgets under
 * Team1/Team2, then starts the slide-in/slide-out coroutine. After that, notifier events drive
 * everything, and m_ServeTime is shared state: while it is true, DisplayHideGui keeps the HUD on
 * screen.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using Sports.Game;
using JalbeVio;

using MelvoNia;
using MelvoNia.View;
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;

using Futvolley;

using Jokgu;

namespace Gui
{
	/// <summary>
	/// Gui that manages the display of the game during the player's play.
	/// This screen displays the player's score on the upper left and the opponent's to the top right, with the score horizontally centered.
	/// Its is stylized "Desc.." (See documentation/mockups)
	/// </summary>
	public class GuiInGameHUD_Jokgu : BaseGuiInGame
	{	
		/// <summary>
		/// Seconds each slide (in and out) of DisplayHideGui lasts.
		/// </summary>
		private const float c_PopTime = 1f;
		/// <summary>
		/// Minimum seconds the HUD rests on screen between slides; the rest lasts longer while
		/// m_ServeTime stays true.
		/// </summary>
		private const float c_StayDisplayedTime = 2f;
		
		/// <summary>
		/// Supplies team names and enums, RoundCount and the ball whose last touching team decides
		/// out-of-field scoring.
		/// </summary>
		private Jokgu.DataTable m_DataTable;
		/// <summary>
		/// Holds the score returned by GetScores; it stays null if no ruler of exactly this type is
		/// found.
		/// </summary>
		private Jokgu.Rules.GameRule m_GameRule;
		/// <summary>
		/// Resting local position of the screen prefab, captured in LoadPrefab after its offset;
		/// the hidden position is 2 units above it.
		/// </summary>
		private Vector3 m_BasePosition;
		
		/// <summary>
		/// These eight arrays are indexed by team id 0 or 1. Slot 1 uses the B button and changes
		/// text per action, slot 2 uses the A button with fixed text, and the glow variants show
		/// once InPlaceForAction reports the player in place.
		/// </summary>
		private tk2dTextMesh[] m_Action1Text;
		private tk2dTextMesh[] m_Action2Text;
		private tk2dTextMesh[] m_Action1TextGlow;
		private tk2dTextMesh[] m_Action2TextGlow;
		private tk2dSprite[] m_Action1Button;
		private tk2dSprite[] m_Action2Button;
		private tk2dSprite[] m_Action1ButtonGlow;
		private tk2dSprite[] m_Action2ButtonGlow;
			
		public GuiInGameHUD_Jokgu (GameFSM gameFSM) : base("GuiInGameHUD_Jokgu", gameFSM)
		{
			m_BasePosition = Vector3.zero;
			// Casts the FSM's table, so a data table of another type throws InvalidCastException
			// here.
			m_DataTable = (Jokgu.DataTable)m_GameFSM.DataTable;
			
			m_Action1Text  = new tk2dTextMesh[2];
			m_Action2Text  = new tk2dTextMesh[2];
			m_Action1TextGlow  = new tk2dTextMesh[2];
			m_Action2TextGlow  = new tk2dTextMesh[2];
			m_Action1Button = new tk2dSprite[2];
			m_Action2Button = new tk2dSprite[2];
			m_Action1ButtonGlow = new tk2dSprite[2];
			m_Action2ButtonGlow = new tk2dSprite[2];

			// Starts true so the first DisplayHideGui pause holds until an action other than
			// Service arrives.
			m_ServeTime = true;
			
			// Only the PassShoot action sets an entry true; InPlaceForAction reads it to decide
			// whether the second glow may show.
			m_IsPassShotAction = new bool[2];
			
			// Will need to collect data from the GameRules to update the transfered scores
			foreach (Sports.ARuler ruler in (m_GuiFSM.ViewFSM.CurrentState as Game).Rulers)
			{
				// Compares exact types, so a subclass of GameRule is not picked; if several rulers
				// match, the last one wins.
				if (ruler.GetType() == typeof(Jokgu.Rules.GameRule))
				{
					m_GameRule = (Jokgu.Rules.GameRule)ruler;
				}
			}
		}
		protected override void InitializeEvents()
		{
			base.InitializeEvents();
			
			// With no notifier manager, no handlers are registered; UnregisterEvents removes the
			// same five pairs under the same check.
			if (m_NotifierManager != null)
			{
				m_NotifierManager.RegisterDelegate(Goal, EEvent.Goal_Validated);
				m_NotifierManager.RegisterDelegate(Outfield, EEvent.OutOfField);
				m_NotifierManager.RegisterDelegate(EndRound, EEvent.EndGame);
				m_NotifierManager.RegisterDelegate(ActionTime, EEvent.ActionTime);
				m_NotifierManager.RegisterDelegate(InPlaceForAction, EEvent.InPlaceForAction);
			}
		}
		
		/// <summary>
		/// Lookups are nested, and each failed IsValid check skips the rest of that team's wiring,
		/// so the team's slots stay null.
		/// </summary>
		protected void InitializeActions()
		{
			for (int iTeam = 0; iTeam < 2; ++iTeam)
			{
				// Team index 0 maps to the object "Team1" and index 1 to "Team2".
				GameObject go = Finder.FindGameObject(m_ScreenPrefab, "Team" + (iTeam+1), false);
				GameObject goA2 = null;
			
				if (go.IsValid("Team" + (iTeam+1)))
				{
					// The Action2Text child is looked up before go is reassigned, because both
					// texts are children of the team object.
					goA2 = Finder.FindGameObject(go, "Action2Text", false);
					go 	 = Finder.FindGameObject(go, "Action1Text", false);
					
					if (go.IsValid("Team" + (iTeam+1) + " -Action1Text"))
					{
						if (goA2.IsValid("Team" + (iTeam+1) + " -Action2Text"))
						{
							m_Action1Text[iTeam]  = go.GetComponent<tk2dTextMesh>();
							m_Action2Text[iTeam]  = goA2.GetComponent<tk2dTextMesh>();
							
							if (m_Action1Text[iTeam].IsValid("T" + (iTeam+1) + "- Action1 TextMesh") && m_Action2Text[iTeam].IsValid("T" + (iTeam+1) + "- Action2 TextMesh"))
							{
								// Slot 2 text is set once here; ActionTime only rewrites slot 1's
								// text.
								SetText(m_Action2Text[iTeam], Localization.GetLocalizedText("ButtonAAttack"));
								
								// Text glows
								Transform trans1 = m_Action1Text[iTeam].transform.FindChild("TextGlow");
								Transform trans2 = m_Action2Text[iTeam].transform.FindChild("TextGlow");
								
								if (trans1.IsValid("T" + (iTeam+1) + "- TextGlow1 transform") && trans2.IsValid("T" + (iTeam+1) + "- TextGlow2 transform"))
								{
									m_Action1TextGlow[iTeam] = trans1.GetComponent<tk2dTextMesh>();
									if (m_Action1TextGlow[iTeam].IsValid("T" + (iTeam+1) + "- TextGlow1 TextMesh"))
									{
										m_Action1TextGlow[iTeam].gameObject.SetActive(false);
									}
									
									m_Action2TextGlow[iTeam] = trans2.GetComponent<tk2dTextMesh>();
									if (m_Action2TextGlow[iTeam].IsValid("T" + (iTeam+1) + "- TextGlow2 TextMesh"))
									{
										SetText(m_Action2TextGlow[iTeam], Localization.GetLocalizedText("ButtonAAttack"));
										m_Action2TextGlow[iTeam].gameObject.SetActive(false);
									}
								}
								
								// Action buttons
								trans1 = m_Action1Text[iTeam].transform.FindChild("ActionButton");
								trans2 = m_Action2Text[iTeam].transform.FindChild("ActionButton");
								
								if (trans1.IsValid("T" + (iTeam+1) + "- ActionButton1 transform") && trans2.IsValid("T" + (iTeam+1) + "- ActionButton2 transform"))
								{
									m_Action1Button[iTeam] = trans1.GetComponent<tk2dSprite>();
									if (m_Action1Button[iTeam].IsValid("T" + (iTeam+1) + "- ActionButton1 Sprite"))
									{
										// Slot 1 shows the B button sprite and slot 2 the A button
										// sprite.
										m_Action1Button[iTeam].spriteId = m_Action1Button[iTeam].GetSpriteIdByName("Footer_Legend_B");
									}
									
									m_Action2Button[iTeam] = trans2.GetComponent<tk2dSprite>();
									if (m_Action2Button[iTeam].IsValid("T" + (iTeam+1) + "- ActionButton2 Sprite"))
									{
										m_Action2Button[iTeam].spriteId = m_Action2Button[iTeam].GetSpriteIdByName("Footer_Legend_A");
									}
								}
								
								// Action glows
								trans1 = m_Action1Text[iTeam].transform.FindChild("ActionButtonGlow");
								trans2 = m_Action2Text[iTeam].transform.FindChild("ActionButtonGlow");
								
								if (trans1.IsValid("T" + (iTeam+1) + "- ActionButtonGlow1 transform") && trans2.IsValid("T" + (iTeam+1) + "- ActionButtonGlow2 transform"))
								{
									m_Action1ButtonGlow[iTeam] = trans1.GetComponent<tk2dSprite>();
									if (m_Action1ButtonGlow[iTeam].IsValid("T" + (iTeam+1) + "- ActionButtonGlow1 Sprite"))
									{
									}
									
									m_Action2ButtonGlow[iTeam] = trans2.GetComponent<tk2dSprite>();
									if (m_Action2ButtonGlow[iTeam].IsValid("T" + (iTeam+1) + "- ActionButtonGlow2 Sprite"))
									{
									}
								}
							}
							
							// Every prompt renderer starts hidden; ActionTime reveals them per
							// action.
							m_Action1Text[iTeam].renderer.enabled   = false; // Disable text and display only when action
							m_Action1Button[iTeam].renderer.enabled = false;
							
							m_Action1TextGlow[iTeam].renderer.enabled   = false; 
							m_Action1ButtonGlow[iTeam].renderer.enabled = false;
							
							m_Action2TextGlow[iTeam].renderer.enabled   = false; 
							m_Action2ButtonGlow[iTeam].renderer.enabled = false;

							m_Action2Text[iTeam].renderer.enabled   = false; // Disable text and display only when action
							m_Action2Button[iTeam].renderer.enabled = false;
						}
					}
				}
			}
		}
		
		protected override void InitializeTeamsName()
		{
			base.InitializeTeamsName();
			
			// Only two teams are handled, at indexes 0 and 1.
			SetText(m_TeamNameTextMesh[0], m_DataTable.Teams[0].TeamName);
			SetText(m_TeamNameTextMesh[1], m_DataTable.Teams[1].TeamName);
			
			GameObject goTeamHead1 = Finder.FindGameObject(m_ScreenPrefab, "TeamHead1", false);
			if (goTeamHead1 != null)
			{
				// Change the sprite to the team's color
				tk2dSprite teamHeadSprite1 = goTeamHead1.GetComponent<tk2dSprite>();
				// The sprite name joins "Circle_" with the team enum's name, so the sprite
				// collection needs a matching entry for each team.
				teamHeadSprite1.spriteId = teamHeadSprite1.GetSpriteIdByName("Circle_" + m_DataTable.Teams[0].TeamEnum);
			}
			
			GameObject goTeamHead2 = Finder.FindGameObject(m_ScreenPrefab, "TeamHead2", false);
			if (goTeamHead2 != null)
			{
				// Change the sprite to the team's color
				tk2dSprite teamHeadSprite2 = goTeamHead2.GetComponent<tk2dSprite>();
				teamHeadSprite2.spriteId = teamHeadSprite2.GetSpriteIdByName("Circle_" + m_DataTable.Teams[1].TeamEnum);
			}
		}
		
		protected override void InitializeScores()
		{
			base.InitializeScores();
			
			// Both scores show "0" at setup, whatever the rule's score holds.
			SetText(m_ScoreTextMesh[0], "0");
			SetText(m_ScoreTextMesh[1], "0");
		}
		
		protected override void UnregisterEvents()
		{
			base.UnregisterEvents();
			
			if (m_NotifierManager != null)
			{
				m_NotifierManager.UnregisterDelegate(Goal, EEvent.Goal_Validated);
				m_NotifierManager.UnregisterDelegate(Outfield, EEvent.OutOfField);
				m_NotifierManager.UnregisterDelegate(EndRound, EEvent.EndGame);
				m_NotifierManager.UnregisterDelegate(ActionTime, EEvent.ActionTime);
				m_NotifierManager.UnregisterDelegate(InPlaceForAction, EEvent.InPlaceForAction);
			}
		}
		
		protected override void InitializeRounds(int rounds)
		{
			base.InitializeRounds(rounds);
		}
		
		/// <summary>
		/// Initializes the GUI, the action displays and the event prefab
		/// </summary>
		protected override void InitGUI()
		{
			// Default society GUI
			base.InitGUI();
			
			// Searches m_ScreenPrefab for the prompt widgets, so it runs after the base setup.
			InitializeActions();
			
			LoadEventPrefabAndVars();
		}
		
		/// <summary>
		/// Updates the rounds.
		/// </summary>
		/// <param name='teamId'>
		/// Team identifier.
		/// </param>
		/// <param name='rounds'>
		/// Rounds.
		/// </param>
		private void UpdateRounds(int teamId, int[] rounds)
		{
			// Example: with RoundCount 3 and a team that won 1 round, the chevrons read On, Off,
			// Off. With a single round, the chevrons are left untouched.
			int nbRounds = rounds[teamId];
			
			if (m_DataTable.RoundCount > 1)
			{
				for (int i = 0; i < m_DataTable.RoundCount; ++i)
				{
					string sprite = (i<nbRounds) ? "Chevron_On" : "Chevron_Off";
					m_RoundsSprite[teamId][i].spriteId = m_RoundsSprite[teamId][i].GetSpriteIdByName(sprite);
				}
			}
		}
		
		/// <summary>
		/// Dsiables all glows
		/// </summary>
		private void DisableGlows()
		{
			// Covers both teams, because a new action resets readiness everywhere.
			for (int iTeam = 0; iTeam < 2; ++iTeam)
			{
				m_Action1TextGlow[iTeam].renderer.enabled   = false;
				m_Action1ButtonGlow[iTeam].renderer.enabled = false;
				
				m_Action2TextGlow[iTeam].renderer.enabled   = false;
				m_Action2ButtonGlow[iTeam].renderer.enabled = false;
			}
		}
		
		/// <summary>
		/// Disables informations for a team
		/// </summary>
		/// <param name='teamId'>
		/// Id of the team (0 or 1)
		/// </param>
		private void DisableTeamInfos(int teamId)
		{
			// Hides every prompt and glow of one team, used when the action is "None".
			m_Action1Text[teamId].renderer.enabled   = false; // Disable text and display only when action
			m_Action1Button[teamId].renderer.enabled = false;
			
			m_Action2Text[teamId].renderer.enabled   = false; // Disable text and display only when action
			m_Action2Button[teamId].renderer.enabled = false;
				
			m_Action1TextGlow[teamId].renderer.enabled   = false; 
			m_Action1ButtonGlow[teamId].renderer.enabled = false;
				
			m_Action2TextGlow[teamId].renderer.enabled   = false; 
			m_Action2ButtonGlow[teamId].renderer.enabled = false;
		}
		
		//
		// Events
		//
		private void Goal(object[] args)
		{
			// Null args are ignored; both scores are re-read from the game rule.
			if (args == null)
			{
				return;
			}
				
			SetText(m_ScoreTextMesh[0], GetScores()[0].ToString());
			SetText(m_ScoreTextMesh[1], GetScores()[1].ToString());
			
			// Holds the HUD on screen after it slides in until the next non-Service action.
			m_ServeTime = true;
			
			m_CoroutineManager.StartCoroutine(DisplayHideGui(), this);
			
			AddHudEvent("Point");
		}
		
		private void Outfield(object[] args)
		{
			// Update Score
			int team = 1 - m_DataTable.Ball.LastTouchingTeam;
			SetText(m_ScoreTextMesh[team], GetScores()[team].ToString());
			
			if (args.Length > 0)
			{
				// The first argument is a boxed int turned into EGameEvent, and the enum name
				// becomes the HUD event key.
				EGameEvent gameEvent = (EGameEvent)(int)args[0];
				AddHudEvent(gameEvent.ToString());
			}
		}
		
		private void EndRound(object[] args)
		{
			if (args == null)
			{
				return;
			}
			
			// Cloned so later changes to the event's array do not alter the score passed to the
			// end-of-round screen.
			m_Score = (int[])((int[])args[0]).Clone();
			int[] rounds = (int[])args[1];
			
			// The chevrons update at once below, while the switch to the end-of-round screen waits
			// two seconds in this coroutine.
			JalbeVio.Singleton<CoroutineManager>.Instance.StartCoroutine(WaitBeforeEoR(rounds));
			
			UpdateRounds(0, rounds);
			UpdateRounds(1, rounds);
		}
		
		private bool[] m_IsPassShotAction;
		/// <summary>
		/// Shared with DisplayHideGui: while true, its pause loop never ends. Goal, Enter and the
		/// Service action set it; any other handled action for a team with a player clears it.
		/// </summary>
		private bool m_ServeTime;
		/// <summary>
		/// Actions the time.
		/// </summary>
		/// <param name='args'>
		/// DoAction param (0: action, 1:team)
		/// </param>
		private void ActionTime(object[] args)
		{
			// Expects a string and a boxed int; other types throw InvalidCastException.
			string action = (string)args[0];
			int teamId = (int)args[1];
			
			// Teams without a player get no prompt changes, and m_ServeTime is left as it was.
			if (m_GuiManager.IsAnyPlayerInTeam(teamId))
			{
				DisableGlows();
				
				m_IsPassShotAction[teamId] = false;
				
				// Clearing it here releases any DisplayHideGui pause unless the case below is
				// Service.
				m_ServeTime = false;
				
				switch(action)
				{
					case "None": // No possible action : hide both
					{
						DisableTeamInfos(teamId);
						break;
					}
					case "Service": // Action to serve (one button)
					{
						m_ServeTime = true;
						// Starts a new slide-in; earlier DisplayHideGui runs are not stopped here.
						m_CoroutineManager.StartCoroutine(DisplayHideGui(), this);
						
						SetText(m_Action1Text[teamId], Localization.GetLocalizedText("Serve"));
						SetText(m_Action1TextGlow[teamId], Localization.GetLocalizedText("Serve"));
						
						m_Action1Text[teamId].renderer.enabled   = true;
						m_Action1Button[teamId].renderer.enabled = true;
						
						// Service shows its glow at once, while PassShoot and Shoot wait for
						// InPlaceForAction.
						m_Action1TextGlow[teamId].renderer.enabled   = true; 
						m_Action1ButtonGlow[teamId].renderer.enabled = true;
						
						m_Action2Text[teamId].renderer.enabled   = false;
						m_Action2Button[teamId].renderer.enabled = false;
						break;
					}
					case "PassShoot": // Pass or Shoot Action (two buttons)
					{
						// Lets InPlaceForAction light the slot 2 glow as well.
						m_IsPassShotAction[teamId] = true;
						
						SetText(m_Action1Text[teamId], Localization.GetLocalizedText("ButtonBAttack"));
						SetText(m_Action1TextGlow[teamId], Localization.GetLocalizedText("ButtonBAttack"));
						
						m_Action1Text[teamId].renderer.enabled   = true;
						m_Action1Button[teamId].renderer.enabled = true;

						m_Action2Text[teamId].renderer.enabled   = true;
						m_Action2Button[teamId].renderer.enabled = true;
						break;
					}
					case "Shoot": // Shoot action (one button)
					{
						// A single shot uses slot 1 with the B button, and slot 2 is hidden.
						SetText(m_Action1Text[teamId], Localization.GetLocalizedText("ButtonBAttack"));
						SetText(m_Action1TextGlow[teamId], Localization.GetLocalizedText("ButtonBAttack"));
						
						m_Action1Text[teamId].renderer.enabled   = true;
						m_Action1Button[teamId].renderer.enabled = true;
						
						m_Action2Text[teamId].renderer.enabled   = false;
						m_Action2Button[teamId].renderer.enabled = false;
						break;
					}
					default:
					{
						// For an unknown action, glows are already off and m_ServeTime is false,
						// so the prompts keep their previous visibility.
						Logger.Log("Error", "ActionTime received unManaged args:" + action);
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Inplaces for action.
		/// </summary>
		/// <param name='args'>
		/// Event args (bool : inplace, int : teamId)
		/// </param>
		private void InPlaceForAction(object[] args)
		{
			// Expects a boxed bool then a boxed int.
			bool bInPlace = (bool)args[0];
			int teamId = (int)args[1];
			
			if (m_GuiManager.IsAnyPlayerInTeam(teamId))
			{
				m_Action1TextGlow[teamId].renderer.enabled   = bInPlace;
				m_Action1ButtonGlow[teamId].renderer.enabled = bInPlace;
				
				// Example: PassShoot and in place lights all four glows; Shoot and in place lights
				// only the slot 1 glows.
				m_Action2TextGlow[teamId].renderer.enabled   = m_IsPassShotAction[teamId] ? bInPlace : false;
				m_Action2ButtonGlow[teamId].renderer.enabled = m_IsPassShotAction[teamId] ? bInPlace : false;
			}
		}
	
		#region BaseGUCrowd implementation
		public override void Enter()
		{
			base.Enter();
			
			// InitGUI runs on every Enter, so the widgets are looked up again each time.
			InitGUI();
			
			if (m_ScreenPrefab != null)
			{
				// Multiplies the prefab's current scale by m_ScaleModifier.
				m_ScreenPrefab.gameObject.transform.localScale *= m_ScaleModifier;
			}
			
			// The HUD slides in on entry and holds until the first non-Service action.
			m_ServeTime = true;
			m_CoroutineManager.StartCoroutine(DisplayHideGui(), this);
		}
		
		public override void Exit()
		{
			base.Exit();
			
			// Destroys the event prefab set up by LoadEventPrefabAndVars in InitGUI.
			Object.DestroyObject(m_EventPrefab);
		}
		
		public override void OnDelete()
		{
			base.OnDelete();
		}
		
		public override void Update()
		{
			base.Update();
			
			UpdateInGameHUD();
		}
		
		public override void FixedUpdate()
		{
			base.FixedUpdate();
		}
		
		public override void LateUpdate()
		{
			base.LateUpdate();
		}
		#endregion
		
		protected override void LoadPrefab()
		{
			base.LoadPrefab();
			
			if (m_ScreenPrefab != null)
			{
				// Change GUi position
				m_ScreenPrefab.transform.position += new Vector3(0, -1.5f, 5);
			}
			
			// Read outside the null check, after the offset, so DisplayHideGui returns the HUD to
			// the shifted spot.
			m_BasePosition = m_ScreenPrefab.transform.localPosition;
		}
		
		public override int[] GetScores ()
		{
			// Returns the rule's own array, so callers see later changes, including ResetScore.
			return m_GameRule.Score;
		}
		
		/// <summary>
		/// Displays and Hides the GUi
		/// </summary>
		private IEnumerator DisplayHideGui()
		{
			float timer = 0f;
			
			// The hidden position sits 2 units above the rest position along local y.
			Vector3 endPosition = m_BasePosition + new Vector3(0f, 2f, 0f);
			
			//
			// Display Gui
			//
			while (timer < c_PopTime)
			{
				timer += Time.deltaTime;
				
				// Vector3.Slerp clamps t to [0,1]. At 60 fps the slide takes about 60 frames, and
				// the last frame lands exactly on the base position.
				Vector3 p = Vector3.Slerp(endPosition, m_BasePosition, timer / c_PopTime);
				
				m_ScreenPrefab.transform.localPosition = p;
				
				yield return new WaitForEndOfFrame();
			}
			
			//
			// Pause
			//
			timer = 0;
			// The loop lasts at least c_StayDisplayedTime and then as long as m_ServeTime is true;
			// it is rechecked every frame.
			while (timer < c_StayDisplayedTime || m_ServeTime)
			{
				timer += Time.deltaTime;
				
				yield return new WaitForEndOfFrame();
			}
			
			//
			// Hide gui
			//
			timer = 0f;
			
			while (timer < c_PopTime)
			{
				timer += Time.deltaTime;
				
				// Mirrors the slide-in, from rest back to the hidden position.
				Vector3 p = Vector3.Slerp(m_BasePosition, endPosition, timer / c_PopTime);
				
				m_ScreenPrefab.transform.localPosition = p;
				
				yield return new WaitForEndOfFrame();
			}
		}
		
		private IEnumerator WaitBeforeEoR(int[] rounds)
		{
			// Gives the HUD two seconds before the end-of-round screen replaces it.
			yield return new WaitForSeconds(2.0f);
			
			// Passes the score copy stored by EndRound, so the reset further below does not change
			// what the screen shows.
			m_GuiFSM.ActivateState(new GuiEndOfRound(m_GameFSM, m_Score, rounds, m_DataTable.Teams));
			
			m_EventHUDCurrentState.Clear(); // Clear list of hud event
			m_EventHUDName.Clear();
			
			// reset previous state
			m_GuiFSM.GetState("GuiEndOfRound").PreviousState = this;
			
			// Runs after the end-of-round screen got its own copy, so the zeroed score only
			// affects the next round.
			m_GameRule.ResetScore(); // Reset the GameRule's score
			
			// Stats come from the game factory singleton's table, not from m_DataTable.
			Futvolley.StatsTable statTable = Singleton<Jokgu.Game.GameFactory>.Instance.DataTable.StatsTable;
			statTable.ResetStats();
			
			// Make notation go away if still displayed
			ResetHUD(true);
			
			yield return new WaitForEndOfFrame();
		}
	}
}
