/*
 * Runs the in-game HUD for a footvolley match: team names and icons, scores, round chevrons, and
 * for each team two action prompts (a text and a button sprite, each with a glow overlay). The
 * constructor finds the GameRule among the current view state's rulers, and scores are always read
 * from it. Enter builds the screen once through InitGUI and registers five notifier events, which
 * then drive score text, prompt visibility and glows. DisplayHideGui slides the HUD in, holds it,
 * and slides it out. EndRound updates the chevrons and, after a delay, hands over to a
 * GuiEndOfRound state and resets score, stats and HUD.
 */
using System.Collections;
using UnityEngine;

using JalbeVio;

using MelvoNia.Constants;

using Futvolley;
using Futvolley.Rules;
using Futvolley.Team;
using Futvolley.Game;

namespace Gui
{
    public class GuiInGameHUD_FootVolley : BaseGuiInGame
	{
		/// <summary>
		/// Both are in seconds: c_PopTime is the length of each slide in DisplayHideGui, and
		/// c_StayDisplayedTime is the shortest hold between the two slides.
		/// </summary>
		private const float c_PopTime = 1f;
		private const float c_StayDisplayedTime = 2f;

		private DataTable			m_DataTable			= null;
		private GameRule			m_GameRule			= null;
		private Vector3				m_BasePosition		= Vector3.zero;
		/// <summary>
		/// Each of these arrays is indexed by team id and has room for two teams.
		/// </summary>
		private tk2dTextMesh[]		m_Action1Text		= new tk2dTextMesh[2];
		private tk2dTextMesh[]		m_Action2Text		= new tk2dTextMesh[2];
		private tk2dTextMesh[]		m_Action1TextGlow	= new tk2dTextMesh[2];
		private tk2dTextMesh[]		m_Action2TextGlow	= new tk2dTextMesh[2];
		private tk2dSprite[]		m_Action1Button		= new tk2dSprite[2];
		private tk2dSprite[]		m_Action2Button		= new tk2dSprite[2];
		private tk2dSprite[]		m_Action1ButtonGlow	= new tk2dSprite[2];
		private tk2dSprite[]		m_Action2ButtonGlow	= new tk2dSprite[2];
		/// <summary>
		/// Set only by the "PassShoot" action; InPlaceForAction reads it to decide whether the
		/// second prompt's glows may light.
		/// </summary>
		private bool[]				m_IsPassShotAction	= new bool[2];
		/// <summary>
		/// While true, DisplayHideGui keeps the HUD on screen past its hold. Goal, Enter and a
		/// "Service" action set it, and any other ActionTime for a team with players clears it.
		/// </summary>
		private bool				m_ServeTime			= true;

		public GuiInGameHUD_FootVolley(Sports.Game.GameFSM gameFSM) : base("GuiInGameHUD_FootVolley", gameFSM)
		{
			m_DataTable = (DataTable)m_GameFSM.DataTable;

			// The match uses the exact type, so a subclass of GameRule is not picked, and the last
			// match wins. If none matches, m_GameRule stays null, and GetScores and WaitBeforeEoR
			// dereference it.
			foreach(Sports.ARuler r in ((MelvoNia.View.Game)m_GuiFSM.ViewFSM.CurrentState).Rulers)
			{
				if(r.GetType() == typeof(GameRule))
					m_GameRule = (GameRule)r;
			}
		}

		protected override void InitGUI()
		{
			// m_DontLoadAgain makes the screen build and event registration happen once, even if
			// Enter runs again, while LoadEventPrefabAndVars runs on every call.
			if(m_ScreenPrefab != null && !m_DontLoadAgain)
			{
				InitializeEvents();
				InitializeActions();
				InitializeTeamsName();
				InitializeScores();
				InitializeTeamIcons();
				InitializeRounds(m_DataTable.RoundCount);
				
				m_DontLoadAgain = true;
			}

			LoadEventPrefabAndVars();
		}

		protected override void InitializeEvents()
		{
			base.InitializeEvents();

			if(m_NotifierManager != null)
			{
				m_NotifierManager.RegisterDelegate(Goal,				MelvoNia.Constants.Event.EEvent.Goal);
				m_NotifierManager.RegisterDelegate(Outfield,			MelvoNia.Constants.Event.EEvent.OutOfField);
				// The EndGame event is routed to EndRound; UnregisterEvents removes these same
				// five pairs.
				m_NotifierManager.RegisterDelegate(EndRound,			MelvoNia.Constants.Event.EEvent.EndGame);
				m_NotifierManager.RegisterDelegate(ActionTime,			MelvoNia.Constants.Event.EEvent.ActionTime);
				m_NotifierManager.RegisterDelegate(InPlaceForAction,	MelvoNia.Constants.Event.EEvent.InPlaceForAction);
			}
		}

		protected void InitializeActions()
		{
			// For each team, looks up the 1-based child "TeamN", then its "Action1Text" and
			// "Action2Text", and under each of those the children "TextGlow", "ActionButton" and
			// "ActionButtonGlow". Action2 gets the fixed "ButtonAAttack" text and the A legend
			// sprite. Action1 gets the B legend sprite, and its text is set later by ActionTime.
			for(int i = (int)MelvoNia.Constants.Team.ETeam.Team1; i < (int)MelvoNia.Constants.Team.ETeam.Count; i++)
			{
				GameObject		label			= Finder.FindGameObject(m_ScreenPrefab, "Team" + (i + 1).ToString(), false);
				GameObject		label2			= null;

				if(label.IsValid("Team" + (i + 1).ToString()))
				{
					label2 = Finder.FindGameObject(label, "Action2Text", false);
					label = Finder.FindGameObject(label, "Action1Text", false);
					if(label.IsValid("Team" + (i + 1).ToString() + " -Action1Text") && label2.IsValid("Team" + (i + 1).ToString() + " -Action2Text"))
					{
						m_Action1Text[i] = label.GetComponent<tk2dTextMesh>();
						m_Action2Text[i] = label2.GetComponent<tk2dTextMesh>();
						if(m_Action1Text[i].IsValid("T" + (i + 1) + "- Action1 TextMesh")
							&& m_Action2Text[i].IsValid("T" + (i + 1) + "- Action2 TextMesh"))
						{
							SetText(m_Action2Text[i], JalbeVio.Localization.GetLocalizedText("ButtonAAttack"));

							Transform	labelGlow1	= m_Action1Text[i].transform.FindChild("TextGlow");
							Transform	labelGlow2	= m_Action2Text[i].transform.FindChild("TextGlow");

							if(labelGlow1.IsValid("T" + (i + 1) + "- TextGlow1 transform") && labelGlow2.IsValid("T" + (i + 1) + "- TextGlow2 transform"))
							{
								m_Action1TextGlow[i] = labelGlow1.GetComponent<tk2dTextMesh>();
								if(m_Action1TextGlow[i].IsValid("T" + (i + 1) + "- TextGlow1 TextMesh"))
								{
									m_Action1TextGlow[i].gameObject.SetActive(false);
								}

								m_Action2TextGlow[i] = labelGlow2.GetComponent<tk2dTextMesh>();
								if(m_Action2TextGlow[i].IsValid("T" + (i + 1) + "- TextGlow2 TextMesh"))
								{
									SetText(m_Action2TextGlow[i], JalbeVio.Localization.GetLocalizedText("ButtonAAttack"));
									m_Action2TextGlow[i].gameObject.SetActive(false);
								}
							}

							labelGlow1	= m_Action1Text[i].transform.FindChild("ActionButton");
							labelGlow2	= m_Action2Text[i].transform.FindChild("ActionButton");

							if(labelGlow1.IsValid("T" + (i + 1) + "- ActionButton1 transform") && labelGlow2.IsValid("T" + (i + 1) + "- ActionButton2 transform"))
							{
								m_Action1Button[i] = labelGlow1.GetComponent<tk2dSprite>();
								if(m_Action1Button[i].IsValid("T" + (i + 1) + "- ActionButton1 Sprite"))
									m_Action1Button[i].spriteId = m_Action1Button[i].GetSpriteIdByName("Footer_Legend_B");

								m_Action2Button[i] = labelGlow2.GetComponent<tk2dSprite>();
								if(m_Action2Button[i].IsValid("T" + (i + 1) + "- ActionButton2 Sprite"))
									m_Action2Button[i].spriteId = m_Action2Button[i].GetSpriteIdByName("Footer_Legend_A");
							}

							labelGlow1	= m_Action1Text[i].transform.FindChild("ActionButtonGlow");
							labelGlow2	= m_Action2Text[i].transform.FindChild("ActionButtonGlow");
							if(labelGlow1.IsValid("T" + (i + 1) + "- ActionButtonGlow1 transform") && labelGlow2.IsValid("T" + (i + 1) + "- ActionButtonGlow2 transform"))
							{
								m_Action1ButtonGlow[i] = labelGlow1.GetComponent<tk2dSprite>();
								m_Action1ButtonGlow[i].IsValid("T" + (i + 1) + "- ActionButtonGlow1 Sprite");

								m_Action2ButtonGlow[i] = labelGlow2.GetComponent<tk2dSprite>();
								m_Action2ButtonGlow[i].IsValid("T" + (i + 1) + "- ActionButtonGlow2 Sprite");
							}
						}

						// Runs whenever both action text objects were found, so all eight
						// renderers start hidden until an ActionTime event shows them.
						m_Action1Text[i].renderer.enabled			=
						m_Action1Button[i].renderer.enabled			=
						m_Action1TextGlow[i].renderer.enabled		=
						m_Action1ButtonGlow[i].renderer.enabled		=
						m_Action2TextGlow[i].renderer.enabled		=
						m_Action2ButtonGlow[i].renderer.enabled		=
						m_Action2Text[i].renderer.enabled			=
						m_Action2Button[i].renderer.enabled			= false;
					}
				}
			}
		}

        protected override void InitializeTeamsName()
        {
            base.InitializeTeamsName();
            SetText(m_TeamNameTextMesh[(int)MelvoNia.Constants.Team.ETeam.Team1], m_DataTable.Teams[(int)MelvoNia.Constants.Team.ETeam.Team1].TeamName);
            SetText(m_TeamNameTextMesh[(int)MelvoNia.Constants.Team.ETeam.Team2], m_DataTable.Teams[(int)MelvoNia.Constants.Team.ETeam.Team2].TeamName);

            GameObject label = Finder.FindGameObject(m_ScreenPrefab, "TeamHead1", false);
            if(label != null)
            {
                tk2dSprite getIconSprite = label.GetComponent<tk2dSprite>();
                // The icon sprite name is "Circle_" followed by the team's TeamEnum name, so a
                // TeamEnum named X selects "Circle_X".
                getIconSprite.spriteId = getIconSprite.GetSpriteIdByName("Circle_" + m_DataTable.Teams[(int)MelvoNia.Constants.Team.ETeam.Team1].TeamEnum.ToString());
            }

            label = Finder.FindGameObject(m_ScreenPrefab, "TeamHead2", false);
            if(label != null)
            {
                tk2dSprite getIconSprite2 = label.GetComponent<tk2dSprite>();
                getIconSprite2.spriteId = getIconSprite2.GetSpriteIdByName("Circle_" + m_DataTable.Teams[(int)MelvoNia.Constants.Team.ETeam.Team2].TeamEnum.ToString());
            }
        }

		protected override void InitializeScores()
		{
			base.InitializeScores();
			// Both scores start as "0"; Goal and Outfield later rewrite them from GameRule.Score.
			SetText(m_ScoreTextMesh[(int)MelvoNia.Constants.Team.ETeam.Team1], "0");
			SetText(m_ScoreTextMesh[(int)MelvoNia.Constants.Team.ETeam.Team2], "0");
		}

		protected override void UnregisterEvents()
		{
			base.UnregisterEvents();

			if(m_NotifierManager != null)
			{
				m_NotifierManager.UnregisterDelegate(Goal,				MelvoNia.Constants.Event.EEvent.Goal);
				m_NotifierManager.UnregisterDelegate(Outfield,			MelvoNia.Constants.Event.EEvent.OutOfField);
				m_NotifierManager.UnregisterDelegate(EndRound,			MelvoNia.Constants.Event.EEvent.EndGame);
				m_NotifierManager.UnregisterDelegate(ActionTime,		MelvoNia.Constants.Event.EEvent.ActionTime);
				m_NotifierManager.UnregisterDelegate(InPlaceForAction,	MelvoNia.Constants.Event.EEvent.InPlaceForAction);
			}
		}

		protected override void InitializeRounds(int rounds)
		{
			base.InitializeRounds(rounds);
		}

		/// <summary>
		/// Reads the won-set counts from the GameRule among the current rulers and lights the first
		/// that-many chevrons. For example, RoundCount 3 with sets[teamId] = 2 gives On, On, Off.
		/// With a single round the chevrons are left untouched.
		/// </summary>
		private void UpdateRounds(int teamId)
		{
			int[] sets = null;
			foreach(Sports.ARuler r in ((MelvoNia.View.Game)m_GuiFSM.ViewFSM.CurrentState).Rulers)
			{
				if(r.GetType() == typeof(GameRule))
					sets = ((GameRule)r).Sets;
			}

			int roundWonsCount = sets[teamId];
				
			if(m_DataTable.RoundCount > 1)
			{
				for(int i = 0; i < m_DataTable.RoundCount; i++)
				{
					string spriteName = (i < roundWonsCount) ? "Chevron_On" : "Chevron_Off";
					m_RoundsSprite[teamId][i].spriteId = m_RoundsSprite[teamId][i].GetSpriteIdByName(spriteName);
				}
			}
		}

		/// <summary>
		/// Hides only the glow overlays of every team; the base texts and buttons keep their state.
		/// </summary>
		private void DisableGlows()
		{
			for(int i = 0; i < (int)MelvoNia.Constants.Team.ETeam.Count; i++)
			{
				m_Action1TextGlow[i].renderer.enabled		=
				m_Action1ButtonGlow[i].renderer.enabled		=
				m_Action2TextGlow[i].renderer.enabled		=
				m_Action2ButtonGlow[i].renderer.enabled		= false;
			}
		}

		/// <summary>
		/// Hides every prompt element of a single team, base and glow alike.
		/// </summary>
		private void DisableTeamInfos(int teamId)
		{
			m_Action1Text[teamId].renderer.enabled			=
			m_Action1Button[teamId].renderer.enabled		=
			m_Action2Text[teamId].renderer.enabled			=
			m_Action2Button[teamId].renderer.enabled		=
			m_Action1TextGlow[teamId].renderer.enabled		=
			m_Action1ButtonGlow[teamId].renderer.enabled	=
			m_Action2TextGlow[teamId].renderer.enabled		=
			m_Action2ButtonGlow[teamId].renderer.enabled	= false;
		}

		#region Event Receiver
		private void Goal(object[] args)
		{
			// Which team goaled.
			int goalingTeamID = ((bool)args[0] == false) ? 0 : 1;
			SetText(m_ScoreTextMesh[goalingTeamID], GetScores()[goalingTeamID].ToString());
	
			// Serving follows a point, so the HUD pops in and stays until the next non-Service
			// ActionTime clears m_ServeTime.
			m_ServeTime = true;
			m_CoroutineManager.StartCoroutine(DisplayHideGui(), this);

			AddHudEvent("Point");
		}

		private void Outfield(object[] args)
		{
			// NOTE: Here, we're using the last person who touch the ball to determined if the hit was out because it can be considered as a fault

			// Which team win a point.
			int touchingTeamID = 1 - m_DataTable.Ball.LastTouchingTeam;
			SetText(m_ScoreTextMesh[touchingTeamID], GetScores()[touchingTeamID].ToString());

			if(args != null && args.Length > 0)
			{
				// WARNING: Here, we only support only one parameter argument
				MelvoNia.Constants.Game.EGameEvent	gameEvent	= (MelvoNia.Constants.Game.EGameEvent)((int)args[0]);
				AddHudEvent(gameEvent.ToString());
			}
		}

		private void EndRound(object[] args)
		{
			// Cloning keeps the scores passed to GuiEndOfRound fixed, even if the sender's array
			// changes before WaitBeforeEoR runs.
			m_Score = ((int[])args[0]).Clone() as int[];
			int[] rounds = (int[])args[1];
			JalbeVio.Singleton<CoroutineManager>.Instance.StartCoroutine(WaitBeforeEoR(rounds));

			// The chevrons update at once, while the switch to the end-of-round screen waits 1.5
			// seconds in WaitBeforeEoR.
			UpdateRounds((int)MelvoNia.Constants.Team.ETeam.Team1);
			UpdateRounds((int)MelvoNia.Constants.Team.ETeam.Team2);
		}

		private void ActionTime(object[] args)
		{
			// Arguments are the action name and then the team id; teams without players in the GUI
			// manager are ignored.
			string			action	= (string)args[0];
			int				teamID	= (int)args[1];

			// Only teams in team mode can have actions available.
			if(m_GuiManager.IsAnyPlayerInTeam(teamID) == true)
			{
				// These resets happen before the switch, so every action clears both teams' glows,
				// the pass flag and the serve hold; only "Service" sets the hold again.
				DisableGlows();
				m_IsPassShotAction[teamID] = false;
				m_ServeTime = false;
				switch(action)
				{
				case "None":
					DisableTeamInfos(teamID);
					break;

				// Pops the HUD again and shows only the first prompt as "Serve", with its glows
				// lit at once.
				case "Service":
					m_ServeTime = true;
					m_CoroutineManager.StartCoroutine(DisplayHideGui(), this);

					SetText(m_Action1Text[teamID], JalbeVio.Localization.GetLocalizedText("Serve"));
					SetText(m_Action1TextGlow[teamID], JalbeVio.Localization.GetLocalizedText("Serve"));
					m_Action1Text[teamID].renderer.enabled		=
					m_Action1Button[teamID].renderer.enabled	=
					m_Action1TextGlow[teamID].renderer.enabled	=
					m_Action1ButtonGlow[teamID].renderer.enabled= true;

					m_Action2Text[teamID].renderer.enabled		=
					m_Action2Button[teamID].renderer.enabled	= false;
					break;

				// Shows both prompts; their glows stay off until InPlaceForAction turns them on.
				case "PassShoot":
					m_IsPassShotAction[teamID] = true;
					SetText(m_Action1Text[teamID], JalbeVio.Localization.GetLocalizedText("ButtonBAttack"));
					SetText(m_Action1TextGlow[teamID], JalbeVio.Localization.GetLocalizedText("ButtonBAttack"));
					m_Action1Text[teamID].renderer.enabled		=
					m_Action1Button[teamID].renderer.enabled	=
					m_Action2Text[teamID].renderer.enabled		=
					m_Action2Button[teamID].renderer.enabled	= true;
					break;

				// Shows only the first prompt; the second is hidden without touching its glows,
				// which were already cleared above.
				case "Shoot":
					SetText(m_Action1Text[teamID], JalbeVio.Localization.GetLocalizedText("ButtonBAttack"));
					SetText(m_Action1TextGlow[teamID], JalbeVio.Localization.GetLocalizedText("ButtonBAttack"));
					m_Action1Text[teamID].renderer.enabled		=
					m_Action1Button[teamID].renderer.enabled	= true;

					m_Action2Text[teamID].renderer.enabled		=
					m_Action2Button[teamID].renderer.enabled	= false;
					break;

				default:
					// An unknown action name is only logged, after the glow and flag resets above
					// have already run.
					JalbeVio.Logger.Log("Error", "ActionTime received unManaged args:" + action);
					break;
				}
			}
		}

		private void InPlaceForAction(object[] args)
		{
			// Arguments are the on/off flag and then the team id. After "Shoot" with true, only
			// the first prompt glows; after "PassShoot", both do.
			bool			enabled	= (bool)args[0];
			int				teamID	= (int)args[1];

			if(m_GuiManager.IsAnyPlayerInTeam(teamID) == true)
			{
				m_Action1TextGlow[teamID].renderer.enabled = enabled;
				m_Action1ButtonGlow[teamID].renderer.enabled = enabled;

				m_Action2TextGlow[teamID].renderer.enabled = m_IsPassShotAction[teamID] ? enabled : false;
				m_Action2ButtonGlow[teamID].renderer.enabled = m_IsPassShotAction[teamID] ? enabled : false;
			}
		}
		#endregion
		
        #region IState Methods
        public override void Enter()
        {
            base.Enter();
            // InitGUI must run first so the screen prefab exists before it is scaled.
            InitGUI();

            if(m_ScreenPrefab != null)
				m_ScreenPrefab.gameObject.transform.localScale *= m_ScaleModifier;
                          
            // Show the GUI, then hide it.
            m_ServeTime = true;
			m_CoroutineManager.StartCoroutine(DisplayHideGui(), this);
        }

        public override void Exit()
        {
			base.Exit();

			// Removes the event prefab; LoadEventPrefabAndVars loads it again on the next InitGUI.
			UnityEngine.Object.DestroyObject(m_EventPrefab);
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
			
			// Read position.
			if(m_ScreenPrefab != null)
				m_ScreenPrefab.transform.position += new Vector3(0, -1.5f, 5);
			m_BasePosition = m_ScreenPrefab.transform.localPosition;
		}

		public override int[] GetScores()
		{
			// Returns GameRule's own array, so callers see its live values.
			return m_GameRule.Score;
		} 

		/// <summary>
		/// Three phases: slide down from two units above the base to the base over c_PopTime, hold,
		/// then slide back up. The ratio timer/c_PopTime runs from 0 toward 1, and Vector3.Slerp
		/// clamps it, so each slide ends exactly on its target.
		/// </summary>
		private IEnumerator DisplayHideGui()
		{
			float timer = 0;
			Vector3 endPosition = m_BasePosition + new Vector3(0, 2f, 0);

			while(timer < c_PopTime)
			{
				timer += Time.deltaTime;
				Vector3 p = Vector3.Slerp(endPosition, m_BasePosition, timer/c_PopTime);
				m_ScreenPrefab.transform.localPosition = p;
				yield return new WaitForEndOfFrame();
			}

			timer = 0;
			// The hold lasts at least c_StayDisplayedTime and goes on for as long as m_ServeTime
			// is true.
			while(timer < c_StayDisplayedTime || m_ServeTime)
			{
				timer += Time.deltaTime;		
				yield return new WaitForEndOfFrame();
			}

			timer = 0;
			while(timer < c_PopTime)
			{
				timer += Time.deltaTime;
				Vector3 p = Vector3.Slerp(m_BasePosition, endPosition, timer/c_PopTime);
				m_ScreenPrefab.transform.localPosition = p;
				yield return new WaitForEndOfFrame();
			}
		}
		
		/// <summary>
		/// After 1.5 seconds, opens GuiEndOfRound with the copied scores and the round array,
		/// clears the HUD event lists, resets the rule score, the stats table and the HUD, and sets
		/// this state as the end-of-round screen's previous state.
		/// </summary>
		private IEnumerator WaitBeforeEoR(int[] rounds)
		{
			yield return new WaitForSeconds(1.5f); // Time to read something
			m_GuiFSM.ActivateState(new GuiEndOfRound(m_GameFSM, m_Score, rounds, m_DataTable.Teams));
			m_EventHUDCurrentState.Clear();
			m_EventHUDName.Clear();

			// The state is looked up by the name "GuiEndOfRound" right after being activated.
			m_GuiFSM.GetState("GuiEndOfRound").PreviousState = this;
			m_GameRule.ResetScore();

			Futvolley.StatsTable statTable = Singleton<GameFactory>.Instance.DataTable.StatsTable;
            statTable.ResetStats();

			ResetHUD(true);
			yield return new WaitForEndOfFrame();
		}
	}
}
