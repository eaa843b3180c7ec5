/*
 * Runs the in-game heads-up display for a two-team foosball match. Setup finds tk2d sprites and
 * text meshes in the screen prefab. Each Update then refreshes the countdown timer, the round
 * chevrons, the special-skill energy bars, the off-screen arrows for human players and the foul
 * markers. Game events from the notifier manager (goal, golden goal, fouls, kick-off, end of game)
 * start coroutines for the goal banner, the gauge slides and the full-bar glow. Enter must run
 * before Update because it looks up the timer and energy sprites, scales the screen prefab and
 * then calls InitGUI. Per-team arrays use index 0 and 1, matching m_DataTable.Teams and
 * TeamsScore.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using JalbeVio;
using JalbeVio.Pause;
using Foosball;
using Foosball.Game;
using Foosball.Avatar;
using Sports;
using Sports.Game;
using Foosball.Team;
using Foosball.HumanPlayer;
using Foosball.Rules;
using MelvoNia;
using MelvoNia.Constants;
using MelvoNia.HumanPlayer;
using Constants = MelvoNia.Constants;
using Event = MelvoNia.Constants.Event;
using ETeam = MelvoNia.Constants.Game.ETeam;
using EAction = MelvoNia.Constants.Game.EAction;
using EGameEvent = MelvoNia.Constants.Game.EGameEvent;
using EController = MelvoNia.Constants.Game.EController;

namespace Gui
{
	/// <summary>
	/// A GUI state built on BaseGuiInGame. Almost every method reads the match DataTable taken from
	/// the game FSM in the constructor, for scores, teams, gauges and elapsed time.
	/// </summary>
	public class GuiInGameHUD : BaseGuiInGame
	{
		// -----------
		// Graphisms
		// -----------
		
		private const float c_LastSecondsTime = 10.0f;
		/// <summary>
		/// Seconds SmoothGauge takes to slide an energy bar from its old gauge position to the
		/// current one.
		/// </summary>
		private const float c_SmoothTime = 0.35f;
		
		/// <summary>
		/// Local distance an energy sprite travels between an empty and a full gauge. Enter adds it
		/// for team 0 and subtracts it for team 1, so the two bars fill in opposite x directions.
		/// </summary>
		private const float	c_EnergyWidth = 12.0f;
		
		/// <summary>
		/// UpdateTextGlow moves alpha by this much per second, bouncing between the two bounds
		/// below. One sweep from 0.25 to 1.0 takes about 0.75 / 1.7 ≈ 0.44 s.
		/// </summary>
		private const float c_GlowAnimationSpeed = 1.7f;
		private const float c_GlowAlphaMin = 0.25f;
		private const float c_GlowAlphaMax = 1.0f;
		
		/// <summary>
		/// Index 0 is the resting bar color, restored by SmoothGauge and at the end of
		/// AnimateEnergyBarMinimal. Indices 1 and 2 are the pair UpdateBarColorFading alternates
		/// between while a bar is full.
		/// </summary>
		private readonly Color[] c_BarColor		= new Color[]{new Color(0.000f, 0.6431f, 0.901f, 1.0f), // blue
															  new Color(1.000f, 0.150f, 0.000f, 1.0f), // red
															  new Color(1.000f, 0.811f, 0.000f, 1.0f)}; // yellow
		
		private const float c_LightningSpeed = 8.0f;
		
		/// <summary>
		/// Full length of BlinkGlowForUpGauge: the first half fades the glow in and the second half
		/// fades it out.
		/// </summary>
		private const float c_BlinkTime = 1.0f;
		
		private enum EBarState
		{
			NotInUse = 0,
			InUseA,
			InUseB
		}
		
		/// <summary>
		/// Keys passed as the second argument to m_CoroutineManager.StartCoroutine for the per-team
		/// gauge, glow and progress coroutines.
		/// </summary>
		private enum ECoroutines
		{
			GaugeTeam1 = 0,
			GaugeTeam2,
			GlowTeam1,
			GlowTeam2,
			GlowProgress1,
			GlowProgress2,
			Event,
			Count
		}
		
		// prefab's specific variables
		private tk2dTextMesh[] m_SpecialSkillText				= new tk2dTextMesh[2];
		/// <summary>
		/// Per-team special-skill widgets, all filled by InitializeSpecials from children of the
		/// SpecialSkill1 and SpecialSkill2 objects.
		/// </summary>
		private tk2dTextMesh[] m_SpecialSkillGlowText			= new tk2dTextMesh[2];
		private tk2dSprite[] m_SpecialSkillButton				= new tk2dSprite[2];
		private GameObject[] m_SpecialSkillMask					= new GameObject[2];
		private tk2dSprite[] m_SpecialSkillButtonGlow			= new tk2dSprite[2];
		
		// Parameters
		private float[] m_Gauge 			= new float[2];
		
		/// <summary>
		/// Moving bar sprite per team; its local x is m_Origin plus m_EnergyWidth times the gauge.
		/// </summary>
		private tk2dSprite[] m_Energy		= new tk2dSprite[2];
		private tk2dSprite[] m_Glow			= new tk2dSprite[2];
		private tk2dSprite[] m_Lightning	= new tk2dSprite[2];
		
		/// <summary>
		/// Signed travel distance per team, +12 for team 0 and -12 for team 1, so the same
		/// origin-plus-width-times-gauge formula works for both bars.
		/// </summary>
		private float[] m_EnergyWidth		= new float[2];
		
		private tk2dSprite[] m_GaugeBackground		= new tk2dSprite[2];
		private tk2dSprite[] m_LightningProgress	= new tk2dSprite[2];
		private tk2dSprite[] m_GlowProgress			= new tk2dSprite[2];
		
		private GameObject[] m_Particles				= new GameObject[2];
		private tk2dSprite[] m_ActivationEffet			= new tk2dSprite[2];
		
		
		/// <summary>
		/// Countdown text. HightlightLastSeconds scales and recolors it, and GoldGoal and KickOff
		/// hide and show its renderers.
		/// </summary>
		private tk2dTextMesh m_TimerTextMesh;
		/// <summary>
		/// First child of the Time object. Enter moves it up to the timer's parent, so the timer's
		/// pulsing scale does not apply to it.
		/// </summary>
		private Transform m_TimerBackground;
		private string m_CurrentTimeText;
		
		/// <summary>
		/// True while AnimateEnergyBarMinimal runs for that team. CheckForGlows reads it so it
		/// never starts a second glow coroutine for the same bar.
		/// </summary>
		private bool[] m_AnimatingBar		= new bool[2];
		
		/// <summary>
		/// Bar position at gauge 0, captured in Enter; m_FinalPos is the position at gauge 1.
		/// </summary>
		private Vector3[] m_Origin	 		= new Vector3[2];
		private Vector3[] m_FinalPos	 	= new Vector3[2];
		private Vector3[] m_ParticleOrigin	= new Vector3[2];
		
		/// <summary>
		/// One flag shared by both teams. While any SmoothGauge runs, UpdateGauge starts no new
		/// slide for either team.
		/// </summary>
		private bool m_IsSmoothingGauge = false;
		/// <summary>
		/// At the start of UpdateTimer this still holds the previous frame's value, which is how
		/// the crossing below c_LastSecondsTime is detected. It starts at 0, so no highlight starts
		/// on the very first update.
		/// </summary>
		private float m_RemainingTime = 0.0f;
		
		// Goal
		private tk2dTextMesh[]	m_GoalScore				= new tk2dTextMesh[2];
		/// <summary>
		/// The separator between the two banner scores; it fades together with them in EventGoal.
		/// </summary>
		private tk2dTextMesh	m_GoalSeparationText;
		
		/// <summary>
		/// Seconds for each of the grow and shrink phases of the scorer's digit in EventGoal.
		/// </summary>
		private float			m_GoalGrowTime			= 0.2f;
		/// <summary>
		/// Peak scale of the scorer's digit, reached at the end of the grow phase.
		/// </summary>
		Vector3 				m_GoalGrowScaleMax 		= new Vector3(1.2f, 1.2f, 1.2f);
		
		private tk2dSprite		m_GoalBackground;
		
		/// <summary>
		/// False while EventGoal plays and exposed through GoalAnimationEnded.
		/// </summary>
		private bool			m_GoalAnimationEnded  	= true;
		
		/// <summary>
		/// Goal banner instantiated in LoadGoalPrefabAndVars and destroyed in Exit.
		/// </summary>
		private GameObject		m_GoalPrefab;
		/// <summary>
		/// Golden-goal animation object, created hidden in Enter, shown by GoldGoalEvent and hidden
		/// again by Goal.
		/// </summary>
		private GameObject		m_GoldGoalPrefab;
		
		private const float 	m_GoldGoalAnimDuration	= 0.25f;
		/// <summary>
		/// Besides its name, this value also serves as the pre-grow delay in EventGoal, the pulse
		/// amplitude in HightlightLastSeconds and an alpha offset in SmoothGauge.
		/// </summary>
		private const float 	m_GoldGoalAnimFirstDuration	= 0.2f;
		
		// MarkFoul
		private GameObject[] 		m_CanMarkFoul			= new GameObject[2];
		/// <summary>
		/// Taken from the rules manager in InitializeMarkFoul. Its ValidTime decides when
		/// UpdateCanMarkFoul hides the foul markers.
		/// </summary>
		private FreeKickRule 		m_FreeKickRule			= null;
		
		// Out of screen arrows
		
		private Foosball.DataTable	m_DataTable				= null;
		
		/// <summary>
		/// In SetIntersectionPoint this multiplies the player's centred screen position to build a
		/// long ray from the centre for the edge tests.
		/// </summary>
		private const float			m_GoldGoalRotationSpeed	= 1000.0f;
		
		/// <summary>
		/// Pixels past the screen edge over which an arrow's alpha rises from 0 to 1; it is also
		/// written as the arrow's z.
		/// </summary>
		private const float			c_ArrowFadeLimit		= 180.0f;
		/// <summary>
		/// One entry per EController value 0 to 7, filled by InitializeArrows. UpdatePlayersArrow
		/// indexes these arrays directly by the player's controller.
		/// </summary>
		private tk2dSprite[] 		m_OutOfScreenArrow		= new tk2dSprite[8];
		private tk2dSprite[] 		m_ArrowStroke			= new tk2dSprite[8];
		/// <summary>
		/// Read from Screen.height when the object is built. It is the upper y limit for the
		/// vertical on-screen test, leaving 75 pixels at the top.
		/// </summary>
		private float				m_ScreenHeightForArrow 	= Screen.height - 75;
		/// <summary>
		/// Inset in pixels of the rectangle edges used for the arrow intersections. LoadPrefab
		/// multiplies it by m_ScaleModifier.
		/// </summary>
		private float				m_ScreenRectOffset		= 70.0f;
		
		private Camera				m_Camera3D 				= null;
		
		// Pause
		private PauseManager 		m_PauseManager 			= null;
		
		/// <summary>
		/// Gates the progress glow and lightning updates in BlinkGlowForUpGauge and SmoothGauge.
		/// </summary>
		private bool 				m_PlayGlowOnEnergyBar	= false;
		
		public bool GoalAnimationEnded
		{
			get { return m_GoalAnimationEnded; }
		}
		
		// Properties
		
		public DataTable GetDataTable
		{
			get { return m_DataTable; }
		}
		
		
		// Constructor
		public GuiInGameHUD(GameFSM gameFSM) : base("GuiInGameHUD", gameFSM)
		{
			// Cast once here; every HUD read of teams, scores and time goes through this
			// reference.
			m_DataTable = (DataTable)m_GameFSM.DataTable;
		}
		
		// Methods
		protected override void InitGUI()
		{
			// Base setup runs first; the methods below look up children of m_ScreenPrefab, which
			// must already be loaded.
			base.InitGUI();
			
			InitializeLightning();
			InitializingGaugeBackground();
			InitializingLightningProgress();
			InitializingGlowProgress();
			
			InitializeArrows();
			// InitializeSpecials already reads m_DataTable avatars to pick the initial button
			// icon, so the data table must hold its teams by this point.
			InitializeSpecials();
			InitializeMarkFoul();
			
			// The goal banner is created here, and InitializeScores writes into m_GoalScore, so
			// the banner must exist before scores are set.
			LoadGoalPrefabAndVars();
			LoadEventPrefabAndVars();//from BaseGui
			
			// pause
			m_PauseManager = Singleton<PauseManager>.Instance;
			
			// arrows
			m_Camera3D = m_CameraManager.Camera3D;
		}
		
		/// <summary>
		/// Looks up "Arrow_" followed by each controller enum name for values 0 to 7. A missing
		/// arrow leaves its slot null.
		/// </summary>
		protected void InitializeArrows()
		{
			for(int i = 0; i < 8; ++i)
			{
				GameObject arrowGo = Finder.FindGameObject(m_ScreenPrefab, "Arrow_" + (EController)i, false);
				if(arrowGo != null)
				{
					m_ArrowStroke[i] = arrowGo.GetComponent<tk2dSprite>();
					// The stroke is the found object and the colored fill is its child "Sprite";
					// UpdatePlayersArrow colors them separately.
					m_OutOfScreenArrow[i] = m_ArrowStroke[i].transform.FindChild("Sprite").GetComponent<tk2dSprite>();
				}
			}
		}
		
		/// <summary>
		/// Each delegate registered here has a matching UnregisterDelegate in UnregisterEvents;
		/// keep the two lists in step when adding events.
		/// </summary>
		protected override void InitializeEvents()
		{
			base.InitializeEvents();
			
			// Events
			if (m_NotifierManager != null)
			{
				//warning: game event inside melvoNia.Event enum:
				m_NotifierManager.RegisterDelegate(Goal, Event.EEvent.Goal_Validated);
				m_NotifierManager.RegisterDelegate(GoldGoal, Event.EEvent.GoldGoal);
				m_NotifierManager.RegisterDelegate(EndRound, Event.EEvent.EndGame);
				
				m_NotifierManager.RegisterDelegate(OutOfField, Event.EEvent.OutOfField_Validated);
				
				m_NotifierManager.RegisterDelegate(Foul, 		Event.EEvent.Foul);
				m_NotifierManager.RegisterDelegate(FoulValidated, Event.EEvent.Foul_Validated);
				m_NotifierManager.RegisterDelegate(FoulAdvantage, Event.EEvent.Foul_Advantage);
				
				m_NotifierManager.RegisterDelegate(KickOff_Restart, Event.EEvent.KickOff_Restart);
				
				m_NotifierManager.RegisterDelegate(KickOff, Event.EEvent.KickOff);
				m_NotifierManager.RegisterDelegate(StatsFeedback, Event.EEvent.Stats_Feedback);
				
			}
		}
		
		/// <summary>
		/// Finds the text, glow text, button and button glow for each team. The texts start hidden
		/// until AnimateEnergyBarMinimal shows them when a bar fills.
		/// </summary>
		protected void InitializeSpecials()
		{
			GameObject screenSkill = Finder.FindGameObject(m_ScreenPrefab, "SpecialSkill1", false);
			if (screenSkill != null)
			{
				m_SpecialSkillText[0] = screenSkill.GetComponent<tk2dTextMesh>();
				
				Transform skillTextGlow = m_SpecialSkillText[0].transform.FindChild("TextGlow");
				if (skillTextGlow != null)
				{
					m_SpecialSkillGlowText[0] = skillTextGlow.GetComponent<tk2dTextMesh>();
					m_SpecialSkillGlowText[0].gameObject.SetActive(false);
				}
					
				skillTextGlow = m_SpecialSkillText[0].transform.FindChild("SpecialSkillButton");
				if (skillTextGlow != null)
				{
					m_SpecialSkillButton[0] = skillTextGlow.GetComponent<tk2dSprite>();
					// The initial icon comes from the skill of whichever avatar holds the ball.
					// When nobody holds it, the DefaultTeam skill is used.
					m_SpecialSkillButton[0].spriteId = m_SpecialSkillButton[0].GetSpriteIdByName(GetSpecialSkillButtonName(0));
				}
				
				skillTextGlow = m_SpecialSkillText[0].transform.FindChild("SpecialSkillButtonGlow");
				if (skillTextGlow != null)
				{
					m_SpecialSkillButtonGlow[0] = skillTextGlow.GetComponent<tk2dSprite>();
				}
			}
			
			screenSkill = Finder.FindGameObject(m_ScreenPrefab, "SpecialSkill2", false);
			if (screenSkill != null)
			{
				m_SpecialSkillText[1] = screenSkill.GetComponent<tk2dTextMesh>();
				
				Transform skillTextGlow = m_SpecialSkillText[1].transform.FindChild("TextGlow");
				if (skillTextGlow != null)
				{
					m_SpecialSkillGlowText[1] = skillTextGlow.GetComponent<tk2dTextMesh>();
					m_SpecialSkillGlowText[1].gameObject.SetActive(false);
				}
				
				skillTextGlow = m_SpecialSkillText[1].transform.FindChild("SpecialSkillButton");
				if (skillTextGlow != null)
				{
					m_SpecialSkillButton[1] = skillTextGlow.GetComponent<tk2dSprite>();
					m_SpecialSkillButton[1].spriteId = m_SpecialSkillButton[1].GetSpriteIdByName(GetSpecialSkillButtonName(1));
				}
				
				skillTextGlow = m_SpecialSkillText[1].transform.FindChild("SpecialSkillButtonGlow");
				if (skillTextGlow != null)
				{
					m_SpecialSkillButtonGlow[1] = skillTextGlow.GetComponent<tk2dSprite>();
				}
				
			}
			
			// Mask objects looked up by name; they may be null if the prefab lacks them.
			m_SpecialSkillMask[0] = Finder.FindGameObject(m_ScreenPrefab, "FakeMask1", false);
			m_SpecialSkillMask[1] = Finder.FindGameObject(m_ScreenPrefab, "FakeMask2", false);			
			
			// These lines dereference the text meshes with no null check, so the prefab must
			// contain both SpecialSkill1 and SpecialSkill2.
			m_SpecialSkillText[0].gameObject.SetActive(false);
			m_SpecialSkillText[1].gameObject.SetActive(false);			
			
		}
		
		/// <summary>
		/// Picks the rule whose runtime type is exactly FreeKickRule, so subclasses do not match
		/// and the last match wins. It then finds and hides each team's CanMarkFoul marker.
		/// </summary>
		protected void InitializeMarkFoul()
		{
			RulesManager rulesManager = null;
			Singleton<RulesManager>.GetInstance(ref rulesManager);

			foreach(ARuler rule in rulesManager.RulesList())
			{
				if(rule.GetType() == typeof(FreeKickRule))
				{
					m_FreeKickRule = (FreeKickRule)rule;
				}
			}		
			
			GameObject teamGo = Finder.FindGameObject(m_ScreenPrefab, "Team1", false);
			if(teamGo != null)
			{
				m_CanMarkFoul[0] = Finder.FindGameObject(teamGo, "CanMarkFoul", false);
			}
			
			teamGo = Finder.FindGameObject(m_ScreenPrefab, "Team2", false);
			if(teamGo != null)
			{
				m_CanMarkFoul[1] = Finder.FindGameObject(teamGo, "CanMarkFoul", false);
			}	
			
			// Markers start hidden; Foul shows them for controlled teams and UpdateCanMarkFoul
			// hides them again.
			if(m_CanMarkFoul[0].IsValid("Team1-CanMarkFoul"))
			{
				m_CanMarkFoul[0].gameObject.SetActive(false);
			}
			
			if(m_CanMarkFoul[1].IsValid("Team2-CanMarkFoul"))
			{
				m_CanMarkFoul[1].gameObject.SetActive(false);
			}
			
		}
		
		/// <summary>
		/// Team icons use the sprite named "Circle_" plus the team enum name, so each team value
		/// needs a matching sprite in the atlas.
		/// </summary>
		protected override void InitializeTeamsName()
		{
			base.InitializeTeamsName();
			
			SetText(m_TeamNameTextMesh[0], m_DataTable.Teams[0].TeamName);
			SetText(m_TeamNameTextMesh[1], m_DataTable.Teams[1].TeamName);
			
			GameObject screenSkill = Finder.FindGameObject(m_ScreenPrefab, "TeamHead1", false);
			if (screenSkill != null)
			{
				tk2dSprite teamHead = screenSkill.GetComponent<tk2dSprite>();
				teamHead.spriteId	= teamHead.GetSpriteIdByName("Circle_" + m_DataTable.Teams[0].TeamEnum.ToString());
			}
			
			screenSkill = Finder.FindGameObject(m_ScreenPrefab, "TeamHead2", false);
			if (screenSkill != null)
			{
				tk2dSprite teamHead = screenSkill.GetComponent<tk2dSprite>();
				teamHead.spriteId	= teamHead.GetSpriteIdByName("Circle_" + m_DataTable.Teams[1].TeamEnum.ToString());
			}	
		}
		
		/// <summary>
		/// The same scores go to the HUD and to the banner. EventGoal later works out which team
		/// scored by comparing the two texts, so they must match before a goal.
		/// </summary>
		protected override void InitializeScores()
		{
			base.InitializeScores();
			
			SetText(m_ScoreTextMesh[0], m_DataTable.TeamsScore[0].ToString());
			SetText(m_ScoreTextMesh[1], m_DataTable.TeamsScore[1].ToString());
			
			SetText(m_GoalScore[0], m_DataTable.TeamsScore[0].ToString());
			SetText(m_GoalScore[1], m_DataTable.TeamsScore[1].ToString());
		}
		
		/// <summary>
		/// Mirror of InitializeEvents; every delegate registered there is removed here.
		/// </summary>
		protected override void UnregisterEvents()
		{
			base.UnregisterEvents();
			
			// Events
			if (m_NotifierManager != null)
			{
				//warning: game event inside melvoNia.Event enum:
				
				m_NotifierManager.UnregisterDelegate(Goal, Event.EEvent.Goal_Validated);
				m_NotifierManager.UnregisterDelegate(GoldGoal, Event.EEvent.GoldGoal);
				m_NotifierManager.UnregisterDelegate(EndRound, Event.EEvent.EndGame);
				
				m_NotifierManager.UnregisterDelegate(OutOfField, Event.EEvent.OutOfField_Validated);
				
				m_NotifierManager.UnregisterDelegate(Foul, Event.EEvent.Foul);
				m_NotifierManager.UnregisterDelegate(FoulValidated, Event.EEvent.Foul_Validated);
				m_NotifierManager.UnregisterDelegate(FoulAdvantage, Event.EEvent.Foul_Advantage);
				
				m_NotifierManager.UnregisterDelegate(KickOff_Restart, Event.EEvent.KickOff_Restart);
				
				m_NotifierManager.UnregisterDelegate(KickOff, Event.EEvent.KickOff);
				m_NotifierManager.UnregisterDelegate(StatsFeedback, Event.EEvent.Stats_Feedback);
			}
		}
		
		/// <summary>
		/// The argument is ignored; the round count always comes from the data table.
		/// </summary>
		protected override void InitializeRounds(int rounds)
		{
			base.InitializeRounds(m_DataTable.RoundCount);
		}

		/// <summary>
		/// Scans the team's avatars for the ball holder; if several report the ball, the last one
		/// wins, and with none the skill stays DefaultTeam. The text is only rewritten when the
		/// "SpecialSkill_" key has a non-empty localization, otherwise the previous text stays. It
		/// returns the skill found.
		/// </summary>
		private ETeam SetSpecialSkillNameFromCurrentPlayer(int teamId)
		{
			var foundSkill = ETeam.DefaultTeam;
			
			IAvatar[] avatars = m_DataTable.Teams[teamId].Avatars;
			foreach (IAvatar avatar in avatars)
			{
				if(avatar.HasTheBall())
				{
					foundSkill = avatar.SpecialSkillAvailable();
				}
			}
			
			string localizedSkill = JalbeVio.Localization.GetLocalizedText("SpecialSkill_" + foundSkill);
			if (!string.IsNullOrEmpty(localizedSkill))
			{
				SetText(m_SpecialSkillText[teamId], localizedSkill);
				SetText(m_SpecialSkillGlowText[teamId], localizedSkill);
			}
			
			return foundSkill;
				  
		}
		
		/// <summary>
		/// Maps the ball holder's skill action to a button sprite: Shoot to B, Pass to A, Dribble
		/// to X and Action to Y. Other actions give an empty name. It also refreshes the skill text
		/// as a side effect.
		/// </summary>
		private string GetSpecialSkillButtonName(int teamId)
		{
			string ret = string.Empty;
			ETeam skill = SetSpecialSkillNameFromCurrentPlayer(teamId);
			
			EAction action = Constants.Game.ConvertTeamToSpecialSkill(skill);
			
			switch (action)
			{
			case EAction.Shoot:
				ret = "Footer_Legend_B";
				break;	
			case EAction.Pass:
				ret = "Footer_Legend_A";
				break;
			case EAction.Dribble:
				ret = "Footer_Legend_X";
				break;			
			case EAction.Action:
				ret = "Footer_Legend_Y";
				break;
			default:
				ret = string.Empty;
				break;
			}	
			
			return ret;
		}
				
		private void InitializeCoroutines()
		{
		}
		
		/// <summary>
		/// Also requires both EnergyBar_Sparke objects, since they are hidden and their start
		/// positions stored with no null check.
		/// </summary>
		private void InitializeLightning()
		{
			GameObject go = null;
			
			go = Finder.FindGameObject(m_ScreenPrefab, "Lightning1", false); 
			if (go != null) { m_Lightning[0] = go.GetComponent<tk2dSprite>(); }
			go = Finder.FindGameObject(m_ScreenPrefab, "Lightning2", false);
			if (go != null) { m_Lightning[1] = go.GetComponent<tk2dSprite>(); }
			
			m_Particles[0] = Finder.FindGameObject(m_ScreenPrefab, "EnergyBar_Sparke_1", false);
			m_Particles[1] = Finder.FindGameObject(m_ScreenPrefab, "EnergyBar_Sparke_2", false);
			
			m_Particles[0].SetActive(false);
			m_Particles[1].SetActive(false);
			
			// Particle start positions, recorded while the particles are still at their prefab
			// positions.
			m_ParticleOrigin[0] = m_Particles[0].transform.localPosition;
			m_ParticleOrigin[1] = m_Particles[1].transform.localPosition;
			
			go = Finder.FindGameObject(m_ScreenPrefab, "Activation1", false);
			if (go != null) { m_ActivationEffet[0] = go.GetComponent<tk2dSprite>(); }
			
			go = Finder.FindGameObject(m_ScreenPrefab, "Activation2", false);
			if (go != null) { m_ActivationEffet[1] = go.GetComponent<tk2dSprite>(); }
		}
		
		/// <summary>
		/// Optional per-team background sprites; a missing object leaves the slot null.
		/// </summary>
		private void InitializingGaugeBackground()
		{
			GameObject go = null;
			
			go = Finder.FindGameObject(m_ScreenPrefab, "GaugeBackground1", false); 
			if (go != null) { m_GaugeBackground[0] = go.GetComponent<tk2dSprite>(); }
			
			go = Finder.FindGameObject(m_ScreenPrefab, "GaugeBackground2", false);
			if (go != null) { m_GaugeBackground[1] = go.GetComponent<tk2dSprite>(); }
		}
		
		/// <summary>
		/// Progress lightning sprites that SmoothGauge moves along with the bar when
		/// m_PlayGlowOnEnergyBar is set.
		/// </summary>
		private void InitializingLightningProgress()
		{
			GameObject go = null;
			
			go = Finder.FindGameObject(m_ScreenPrefab, "LightningProgress1", false); 
			if (go != null) { m_LightningProgress[0] = go.GetComponent<tk2dSprite>(); }
			
			go = Finder.FindGameObject(m_ScreenPrefab, "LightningProgress2", false);
			if (go != null) { m_LightningProgress[1] = go.GetComponent<tk2dSprite>(); }
		}
		
		/// <summary>
		/// Progress glow sprites; BlinkGlowForUpGauge fades them and SmoothGauge moves them.
		/// </summary>
		private void InitializingGlowProgress()
		{
			GameObject go = null;
			
			go = Finder.FindGameObject(m_ScreenPrefab, "GlowProgress1", false); 
			if (go != null) { m_GlowProgress[0] = go.GetComponent<tk2dSprite>(); }
			
			go = Finder.FindGameObject(m_ScreenPrefab, "GlowProgress2", false);
			if (go != null) { m_GlowProgress[1] = go.GetComponent<tk2dSprite>(); }
		}
		
		/// <summary>
		/// Instantiates the goal banner under the GUI root and caches its two score digits, the
		/// separator and the background. WaitBeforeEoR polls the background's alpha to know when
		/// the banner has faded.
		/// </summary>
		private void LoadGoalPrefabAndVars()
		{
			GameObject goalPrefab = m_AssetManager.InstantiatePrefab("Screen", "InGame/NewGoal");
			goalPrefab.transform.parent = m_GuiManager.GuiGoRoot.transform;
			m_GoalPrefab = goalPrefab;
			
			// Found Goal Left Score
			GameObject goalLSore = Finder.FindGameObject(goalPrefab, "LeftScore", false);
			if(goalLSore != null)
			{
				m_GoalScore[0] = goalLSore.GetComponent<tk2dTextMesh>();
			}
			
			// Found Goal Right Score
			GameObject goalRSore = Finder.FindGameObject(goalPrefab, "RightScore", false);
			if(goalRSore != null)
			{
				m_GoalScore[1] = goalRSore.GetComponent<tk2dTextMesh>();
			}
			
			// Found Goal Separation Textmesh
			GameObject goalsep = Finder.FindGameObject(goalPrefab, "-", false);
			if(goalsep != null)
			{
				m_GoalSeparationText = goalsep.GetComponent<tk2dTextMesh>();
			}
			
			// Found Background sprite
			GameObject goalbg = Finder.FindGameObject(goalPrefab, "Background", false);
			if(goalbg != null)
			{
				m_GoalBackground = goalbg.GetComponent<tk2dSprite>();
							
			}
			
		}
		
		/// <summary>
		/// Hides the timer for the golden-goal phase and plays its animation; KickOff shows the
		/// timer again.
		/// </summary>
		private void GoldGoal(params object[] args)
		{
			Scene.ActivateRendererRecursively(m_TimerTextMesh.transform, false);
			Scene.ActivateRendererRecursively(m_TimerBackground, false);
			AddHudEvent(Event.EEvent.GoldGoal.ToString());
			
			m_CoroutineManager.StartCoroutine(GoldGoalEvent());
		}
		
		/// <summary>
		/// args[0] must be the scoring team's index as a boxed int. The HUD score updates at once,
		/// while the banner copy is only changed mid-animation by EventGoal, which relies on that
		/// difference.
		/// </summary>
		private void Goal(params object[] args)
		{
			if (args == null) return;

			m_GoldGoalPrefab.SetActive(false);
			int team = (int)args[0];

			SetText(m_ScoreTextMesh[team], m_DataTable.TeamsScore[team].ToString());
			m_CoroutineManager.StartCoroutine(EventGoal());
		}
		
		private void OutOfField(params object[] args)
		{
			if (args == null) return;
			
			// The argument is unboxed as int and then cast to EGameEvent, whose name becomes the
			// HUD event key.
			EGameEvent outOfFieldType = (EGameEvent)((int)args[0]);
			AddHudEvent(outOfFieldType.ToString());
		}
		
		/// <summary>
		/// Shows the mark-foul prompt only for teams with IsControlled set; UpdateCanMarkFoul hides
		/// it once the free-kick rule's ValidTime runs out.
		/// </summary>
		private void Foul(params object[] args)
		{
			m_CanMarkFoul[0].gameObject.SetActive(m_DataTable.Teams[0].IsControlled);
			m_CanMarkFoul[1].gameObject.SetActive(m_DataTable.Teams[1].IsControlled);
			
			AddHudEvent(EGameEvent.Foul.ToString());
		}
		
		private void FoulValidated(params object[] args)
		{
			AddHudEvent(EGameEvent.FreeKick.ToString());
		}
		
		private void FoulAdvantage(params object[] args)
		{			
			AddHudEvent(EGameEvent.Advantage.ToString());
		}
		
		private void KickOff_Restart(params object[] args)
		{
			AddHudEvent(EGameEvent.KickOff.ToString());
		}
		
		
		/// <summary>
		/// Restores the timer renderers that GoldGoal hid.
		/// </summary>
		private void KickOff(params object[] args)
		{
			Scene.ActivateRendererRecursively(m_TimerTextMesh.transform, true);
			Scene.ActivateRendererRecursively(m_TimerBackground, true);
		}
		
		/// <summary>
		/// Handles the EndGame event through the singleton coroutine manager rather than
		/// m_CoroutineManager.
		/// </summary>
		private void EndRound(params object[] args)
		{
			Singleton<CoroutineManager>.Instance.StartCoroutine(WaitBeforeEoR());
		}
		
		private void StatsFeedback(params object[] args)
		{
			// Needs at least one argument; its ToString becomes the HUD event name.
			if (args.Length < 1) return;
			
			AddHudEvent(args[0].ToString());
		}
		
		
		/// <summary>
		/// Waits 0.5 s, then every frame until the goal banner background has faded, so the round
		/// ends only after EventGoal's fade. It then clears the notifier's authorized list and
		/// credits a round to the higher score; a tie credits nobody. Finally it switches to
		/// GuiEndOfRound and resets the HUD and banner.
		/// </summary>
		private IEnumerator WaitBeforeEoR()
		{
			yield return new WaitForSeconds(0.5f);
			
			while (m_GoalBackground.color.a > float.Epsilon)
			{
				yield return new WaitForEndOfFrame();
			}
			
			Singleton<NotifierManager>.Instance.ClearAuthorizedList();
			
			if (m_DataTable.TeamsScore[0] > m_DataTable.TeamsScore[1])
				m_DataTable.Teams[0].AchievedRounds++;
			
			else if (m_DataTable.TeamsScore[1] > m_DataTable.TeamsScore[0])
				m_DataTable.Teams[1].AchievedRounds++;
			
			
			// GuiEndOfRound receives the data table's score array and teams directly.
			m_GuiFSM.ActivateState(new GuiEndOfRound( m_GameFSM, m_DataTable.TeamsScore, m_DataTable.Teams ));
			
			m_EventHUDCurrentState.Clear();
			m_EventHUDName.Clear();
			
			// The new state is found by name after activation and pointed back at this HUD as its
			// previous state.
			m_GuiFSM.GetState("GuiEndOfRound").PreviousState = this;
			
			ResetHUD(true);
			
			// The banner digits go back to "0" so the text comparison in EventGoal is correct in
			// the next round.
			SetText(m_GoalScore[0], "0");
			SetText(m_GoalScore[1], "0");
			
			yield return new WaitForEndOfFrame();
		}
		
		/// <summary>
		/// Pulses the timer until a golden goal or game over. With t = sin(4·time), scale = 1.2 +
		/// 0.2·t², ranging 1.2 to 1.4. Green and blue equal 0.5 + 0.5·t, so t = 1 is white, t = -1
		/// is pure red and time 0 gives scale 1.2 with half green and blue. One sine period is 2π/4
		/// ≈ 1.57 s. Scale and color are restored afterwards.
		/// </summary>
		private IEnumerator HightlightLastSeconds()
		{
			float amplitude = m_GoldGoalAnimFirstDuration;
			float speed = 4.0f;
			float time = 0.0f;
			float scale = 1.0f;
			float t = 1.0f;
			Color c = Color.white;
			
			while (!m_DataTable.GoldGoal
				   && !m_DataTable.IsGameOver())
			{
				time += Time.smoothDeltaTime;
				t = Mathf.Sin(time * speed);
				scale = t * t;
				scale = 1.0f + amplitude + scale * amplitude;
				c.b = c.g = 0.5f + t * 0.5f;
				
				m_TimerTextMesh.transform.localScale = new Vector3(scale, scale, scale);
				m_TimerTextMesh.color = c;
				m_TimerTextMesh.Commit();
				
				yield return new WaitForEndOfFrame();
			}
			
			// Let's old times rest
			m_TimerTextMesh.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			m_TimerTextMesh.color = Color.white;
			m_TimerTextMesh.Commit();
		}
	
		private void UpdateTimer()
		{
			// Taken before the new value is computed, so the highlight starts only on the frame
			// the time drops from at least 10 s to under 10 s.
			bool waitForLastSeconds = m_RemainingTime >= c_LastSecondsTime;
			
			// elapsed time
			m_RemainingTime = m_DataTable.ValuesToReach[0] * 60.0f - m_DataTable.ElapsedTime;
			
			// should never be negative, but just in case !
			m_RemainingTime = Mathf.Max(m_RemainingTime, 0.0f);
			
			// ValuesToReach[0] is read as minutes: with 3 and ElapsedTime 170.4 the remaining time
			// is 9.6 s, shown as "00:09". Only TimeSpan.Minutes and Seconds are formatted, so any
			// hours are not shown.
			TimeSpan span = TimeSpan.FromSeconds(m_RemainingTime);
			m_CurrentTimeText = string.Format("{0:00}:{1:00}", span.Minutes, span.Seconds);
			
			SetText(m_TimerTextMesh, m_CurrentTimeText);
			
			if (waitForLastSeconds
			    && m_RemainingTime < c_LastSecondsTime)
			{
				m_CoroutineManager.StartCoroutine(HightlightLastSeconds(), false);
			}
		}

		/// <summary>
		/// A rise of 0.05 or more over the stored value blinks the progress glow; for example 0.40
		/// to 0.47 blinks. Any change starts a bar slide, unless the skill is enabled or any slide
		/// is already running. The stored value is updated either way, so changes during a slide
		/// get no separate slide; SmoothGauge follows the live gauge itself.
		/// </summary>
		private void UpdateGauge(int teamId)
		{
			float gauge = m_DataTable.Teams[teamId].SpecialSkillGauge;
			
			if (gauge - m_Gauge[teamId] >= 0.05f)
			{
				m_CoroutineManager.StartCoroutine(BlinkGlowForUpGauge(teamId), teamId == 0 ? ECoroutines.GlowProgress1 : ECoroutines.GlowProgress2);
			}
			
			if (gauge != m_Gauge[teamId])
			{
				// smoothin gauge display
				if (!m_DataTable.Teams[teamId].SpecialSkillEnabled && !m_IsSmoothingGauge)
				{
					m_CoroutineManager.StartCoroutine(SmoothGauge(m_Energy[teamId], gauge, teamId), teamId == 0 ? ECoroutines.GaugeTeam1 : ECoroutines.GaugeTeam2);
				}
				
				m_Gauge[teamId] = gauge;
			}			
		}
		
		/// <summary>
		/// Only drawn when there is more than one round. The first roundsWon chevrons are on: with
		/// 3 rounds and 1 won the sprites are On, Off, Off.
		/// </summary>
		private void UpdateRounds(int teamId)
		{
			int roundsWon = m_DataTable.Teams[teamId].AchievedRounds;
			
			if (m_DataTable.RoundCount > 1)
			{
				string ballName = "";
				for (int i = 0; i < m_DataTable.RoundCount; ++i)
				{
					if (i < roundsWon)
						ballName = "Chevron_On";
					else
						ballName = "Chevron_Off";
					
					m_RoundsSprite[teamId][i].spriteId = m_RoundsSprite[teamId][i].GetSpriteIdByName(ballName);
				}
			}
		}		
		
		/// <summary>
		/// Starts the full-bar glow once the live gauge reaches 1.0, at most once per team at a
		/// time thanks to m_AnimatingBar.
		/// </summary>
		private void CheckForGlows()
		{
			for (int teamId = 0; teamId < 2; ++teamId)
			{
				// is starting glowin ?
				float gauge = m_DataTable.Teams[teamId].SpecialSkillGauge;
				
				if (gauge >= 1.0f && !m_AnimatingBar[teamId])
				{
					m_CoroutineManager.StartCoroutine(AnimateEnergyBarMinimal(teamId), teamId == 0 ? ECoroutines.GlowTeam1 : ECoroutines.GlowTeam2);		
				}
			}
		}
		
		private void SetTextMeshColor(tk2dTextMesh t, Color c)
		{
			t.color = c;
			t.Commit();
		}
		
		/// <summary>
		/// Hides any visible mark-foul prompt once the free-kick rule's ValidTime is at or below
		/// float.Epsilon.
		/// </summary>
		private void UpdateCanMarkFoul()
		{
			if(m_FreeKickRule.IsValid("freeKickRule"))
			{
				for(int i = 0; i < m_CanMarkFoul.Length; ++i)
				{
					if(m_CanMarkFoul[i].activeInHierarchy && m_FreeKickRule.ValidTime <= float.Epsilon)
					{
						m_CanMarkFoul[i].SetActive(false);
					}
				}
			}
		}
		
		// Steps
		public override void Enter()
		{
			base.Enter();
			
			
			// Sets up the timer and energy bars, places each bar at the current gauge, then scales
			// and shifts the whole screen by m_ScaleModifier. After that it creates the hidden
			// gold-goal object and runs InitGUI. Nothing happens when there is no screen prefab.
			GameObject go = null;
			
			if (m_ScreenPrefab != null)
			{
				
				go = Finder.FindGameObject(m_ScreenPrefab, "Time", false);
				if (go != null) 
				{
					m_TimerTextMesh = go.GetComponent<tk2dTextMesh>();
					m_TimerBackground = go.transform.GetChild(0);
					
					if (m_TimerBackground  != null)
					{
						// Moving the background out from under the timer keeps it at its own scale
						// while HightlightLastSeconds scales the timer transform.
						m_TimerBackground .parent = go.transform.parent;
					}
				}
				
				go = Finder.FindGameObject(m_ScreenPrefab, "CurrentEnergy1", false);
				if (go != null)
				{
					m_Energy[0] = go.GetComponent<tk2dSprite>();
					
					m_Origin[0]  = m_Energy[0].transform.localPosition;
					m_FinalPos[0] = m_Origin[0];
					m_FinalPos[0].x += c_EnergyWidth;
				}
				
				go = Finder.FindGameObject(m_ScreenPrefab, "CurrentEnergy2", false);
				if (go != null)
				{
					m_Energy[1] = go.GetComponent<tk2dSprite>();
					
					m_Origin[1]  = m_Energy[1].transform.localPosition;
					m_FinalPos[1] = m_Origin[1];
					m_FinalPos[1].x -= c_EnergyWidth;
				}
				
				// These give +12 and -12; if a CurrentEnergy object is missing, its origin and
				// final position stay at zero.
				m_EnergyWidth[0] = m_FinalPos[0].x-m_Origin[0].x; 
				m_EnergyWidth[1] = m_FinalPos[1].x-m_Origin[1].x; 
	
				go = Finder.FindGameObject(m_ScreenPrefab, "Glow1", false);
				if (go != null)
				{ m_Glow[0] = go.GetComponent<tk2dSprite>(); }
			
				go = Finder.FindGameObject(m_ScreenPrefab, "Glow2", false);
				if (go != null)
				{ m_Glow[1] = go.GetComponent<tk2dSprite>(); }
				
				// A gauge of 0.5 places team 0's bar 6 units right of its origin and team 1's 6
				// units left. These lines require both CurrentEnergy sprites.
				m_Energy[0].transform.localPosition = m_Origin[0] + new Vector3(m_EnergyWidth[0] * m_DataTable.Teams[0].SpecialSkillGauge,0.0f, 0.0f);
				m_Energy[1].transform.localPosition = m_Origin[1] + new Vector3(m_EnergyWidth[1] * m_DataTable.Teams[1].SpecialSkillGauge,0.0f, 0.0f);
				
				float initialY = m_ScreenPrefab.transform.position.y;
				
				// A third of the vertical shift the scaling causes. For example, y = 3 with
				// modifier 0.5 gives (3 - 1.5) / 3 = 0.5 upward.
				float translationAdjustment = (initialY - initialY * m_ScaleModifier) / 3;
				
				m_ScreenPrefab.gameObject.transform.localScale *= m_ScaleModifier;
				m_ScreenPrefab.transform.Translate(new Vector3(0.0f, translationAdjustment, 0.0f));
				
				m_GoldGoalPrefab = m_AssetManager.InstantiatePrefab("Screen", "InGame/Goldball");
				m_GoldGoalPrefab.SetActive(false);
				m_GoldGoalPrefab.transform.parent = m_ScreenPrefab.transform;
	
				// Runs only after the prefab is scaled and the gold-goal object exists, since
				// InitGUI depends on both.
				InitGUI();
				InitializeCoroutines();
			}
		}
		
		protected override void OnFirstUpdate()
		{
			base.OnFirstUpdate();
		}
		
		/// <summary>
		/// Destroys the three prefabs this state instantiated: the event prefab from the base
		/// class, the goal banner and the gold-goal object.
		/// </summary>
		public override void Exit()
		{
			base.Exit();
			
			GameObject.DestroyObject(m_EventPrefab);
			GameObject.DestroyObject(m_GoalPrefab);			
			GameObject.DestroyObject(m_GoldGoalPrefab);
			
		}
		
		public override void OnDelete()
		{
			base.OnDelete();
		}
		
		/// <summary>
		/// Intersects the ray from the centre to p times 1000 with one rectangle edge, tolerance
		/// 0.01. A hit becomes an arrow position: x = ix / width · 10 · aspect, y = iy / height ·
		/// 10, z = 180. With a 1920 by 1080 screen, a hit at (1850, 500) gives x ≈ 17.13 and y ≈
		/// 4.63.
		/// </summary>
		private void SetIntersectionPoint(Vector3 p, Vector2 segmentBegin, Vector2 segmentEnd, ref Vector3 arrowPos)
		{
			Vector2 intersectionPoint = Vector2.zero;
			JalbeVio.Matht.SegmentsIntersect(new Vector2(0.0f, 0.0f), new Vector2(p.x * m_GoldGoalRotationSpeed, p.y * m_GoldGoalRotationSpeed), 
			                                segmentBegin, segmentEnd, 0.01f, out intersectionPoint);
			
			// A zero result counts as no hit and leaves arrowPos as it was, so among the four
			// calls the last edge hit wins.
			if(intersectionPoint != Vector2.zero)
			{
				arrowPos.x = intersectionPoint.x / Screen.width * c_LastSecondsTime * ((float)Screen.width / (float)Screen.height);
				arrowPos.y = intersectionPoint.y / Screen.height * c_LastSecondsTime;
				arrowPos.z = c_ArrowFadeLimit;
			}
			
		}
		
		
		/// <summary>
		/// Maps each human player's screen point to a centred space with x from -width to width and
		/// y from -height to height: on a 1920-wide screen, x = 2100 becomes 2280. It then finds
		/// the edge crossing and the rotation, and fades the arrow in with the distance past the
		/// edge.
		/// </summary>
		private void UpdatePlayersArrow()
		{
			foreach(HumanPlayer humanPlayer in m_DataTable.HumanPlayers.Values)
			{
				if(humanPlayer != null)
				{
					int humanPlayerController = (int)humanPlayer.Controller;
					
					if(m_Camera3D != null)
					{
						// Screen positions for humanPlayer in world space
						Vector3 screenPosition = m_Camera3D.WorldToScreenPoint(humanPlayer.Controllable.Transform.position);
						
						// humanPlayer position in screen space
						Vector3 humanPlayerScreenPosition = screenPosition;
						humanPlayerScreenPosition.y = humanPlayerScreenPosition.y * 2.0f - Screen.height;
						humanPlayerScreenPosition.x = humanPlayerScreenPosition.x * 2.0f - Screen.width;
						
						// surface vectors for angle
						Vector3 right = new Vector3(1.0f, 0.0f, 0.0f);
						Vector3 humanPlayerPosVec = new Vector3(humanPlayerScreenPosition.x, humanPlayerScreenPosition.y, 0.0f);
						
						right = right.NormalizedSafe();
						humanPlayerPosVec = humanPlayerPosVec.NormalizedSafe();
						
						// checking againts the right vector for rotation angle
						float baseAngle = Vector3.Angle(right, humanPlayerPosVec);
						
						// Vector3.Angle is unsigned, 0 to 180, so the sign comes from whether the
						// player is above or below the centre.
						Vector3 arrowRotation = new Vector3(0.0f, 0.0f, humanPlayerScreenPosition.y > 0.0f ? baseAngle : -baseAngle);
						
						Vector3 arrowPos = Vector3.zero;
						
						// set point of intersection if human player is off screen:
						SetIntersectionPoint(humanPlayerScreenPosition, new Vector2(Screen.width - m_ScreenRectOffset, Screen.height - m_ScreenRectOffset), new Vector2(Screen.width - m_ScreenRectOffset, -Screen.height + m_ScreenRectOffset), 
						                     ref arrowPos);
						SetIntersectionPoint(humanPlayerScreenPosition, new Vector2(-Screen.width + m_ScreenRectOffset, Screen.height - m_ScreenRectOffset), new Vector2(-Screen.width + m_ScreenRectOffset, -Screen.height + m_ScreenRectOffset),
						                     ref arrowPos);
						
						SetIntersectionPoint(humanPlayerScreenPosition, new Vector2(-Screen.width + m_ScreenRectOffset, Screen.height - m_ScreenRectOffset), new Vector2(Screen.width - m_ScreenRectOffset, Screen.height - m_ScreenRectOffset),
						                     ref arrowPos);
						
						SetIntersectionPoint(humanPlayerScreenPosition, new Vector2(-Screen.width + m_ScreenRectOffset, -Screen.height + m_ScreenRectOffset), new Vector2(Screen.width - m_ScreenRectOffset, -Screen.height + m_ScreenRectOffset), 
						                     ref arrowPos);
						
						// Indexed by controller value; that controller's arrow must have been
						// found in InitializeArrows.
						m_ArrowStroke[humanPlayerController].transform.position = arrowPos; // warning: it's a tk2dSprite !
						m_ArrowStroke[humanPlayerController].transform.rotation = Quaternion.Euler(arrowRotation.x, arrowRotation.y, arrowRotation.z); // warning: it's a tk2dSprite !
						
						// Both sprites are mirrored in x every frame.
						m_ArrowStroke[humanPlayerController].scale = new Vector3(-1.0f, 1.0f, 1.0f);
						m_OutOfScreenArrow[humanPlayerController].scale = new Vector3(-1.0f, 1.0f, 1.0f);
						
						// Zero while on screen. Past an edge it grows by distance / 180, so 90
						// pixels past the right edge gives 0.5. The horizontal checks take
						// priority over the vertical ones, and the top test uses
						// m_ScreenHeightForArrow.
						float alpha = 0.0f;
						if(screenPosition.x < 0.0f || screenPosition.x > Screen.width)
						{
							alpha = (screenPosition.x < 0.0f ? -screenPosition.x / c_ArrowFadeLimit : (screenPosition.x > Screen.width ? (screenPosition.x - Screen.width) / c_ArrowFadeLimit : 0.0f));
						}
						else if(screenPosition.y < 0.0f || screenPosition.y > m_ScreenHeightForArrow)
						{
							alpha = (screenPosition.y < 0.0f ? -screenPosition.y / c_ArrowFadeLimit : (screenPosition.y > m_ScreenHeightForArrow ? (screenPosition.y - m_ScreenHeightForArrow) / c_ArrowFadeLimit : 0.0f));
						}
						
						// Colors
						m_OutOfScreenArrow[humanPlayerController].color = new Color(humanPlayer.PlayerColor.r, humanPlayer.PlayerColor.g, humanPlayer.PlayerColor.b, alpha); // warning : tk2dsprite !
						m_ArrowStroke[humanPlayerController].color = new Color(1.0f, 1.0f, 1.0f, alpha); // warning : tk2dsprite !
					}
				}
			}
		}
		
		public override void Update()
		{
			base.Update();
			
			// Order matters: UpdateGauge refreshes m_Gauge, which the glow coroutine started by
			// CheckForGlows reads in its loop.
			UpdateTimer();
			
			UpdateRounds(0);
			UpdateRounds(1);
			
			UpdateGauge(0);
			UpdateGauge(1);
			
			CheckForGlows();
			
			UpdatePlayersArrow();
			UpdateCanMarkFoul();
			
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
		
		/// <summary>
		/// Shifts the loaded screen down and back, and scales the arrow inset by m_ScaleModifier
		/// each time this runs.
		/// </summary>
		protected override void LoadPrefab()
		{
			base.LoadPrefab();
			
			if (m_ScreenPrefab != null)
			{
				m_ScreenPrefab.transform.position += new Vector3(0.0f, -2.2f, 5.0f);
			}

			m_ScreenRectOffset *= m_ScaleModifier;
		}
		
		/// <summary>
		/// Shows the gold-goal object and plays its "Take 001" clip on the legacy Animation
		/// component.
		/// </summary>
		private IEnumerator GoldGoalEvent()
		{
			m_GoldGoalPrefab.SetActive(true);
			Animation anim = m_GoldGoalPrefab.animation;
			anim.Play("Take 001");
			
			yield return new WaitForEndOfFrame();
		}
		
		/// <summary>
		/// When m_PlayGlowOnEnergyBar is set, it fades the glow in over 0.5 s and out until
		/// c_BlinkTime, then disables its renderer. At 0.75 s the alpha is 1 - 0.25 / 0.5 = 0.5.
		/// When the flag is off it only waits one frame.
		/// </summary>
		private IEnumerator BlinkGlowForUpGauge(int teamId)
		{
			if (m_PlayGlowOnEnergyBar)
			{
				m_GlowProgress[teamId].renderer.enabled = true;
	
				float currTime = 0.0f;
				
				const float halfBlinkTime = 0.5f;
				
				while (currTime < halfBlinkTime)
				{
					currTime += Time.deltaTime;
					float alpha = currTime / halfBlinkTime;
					m_GlowProgress[teamId].color = new Color(1.0f, 1.0f, 1.0f, alpha);
					
					yield return new WaitForEndOfFrame();
				}
				
				while (currTime < c_BlinkTime)
				{
					currTime += Time.deltaTime;
					float alpha = 1.0f - (currTime - halfBlinkTime ) / halfBlinkTime;
					m_GlowProgress[teamId].color = new Color(1.0f, 1.0f, 1.0f, alpha);
					
					yield return new WaitForEndOfFrame();
				}
				
				m_GlowProgress[teamId].renderer.enabled = false;
			}
			else
			{
				yield return new WaitForEndOfFrame();
			}
		}
		
		
		/// <summary>
		/// Resets the bar to its resting color and slides it over 0.35 s. The start is the position
		/// for the old stored gauge; the target follows the live gauge each frame. With old 0.4,
		/// live 0.6 and width 12, the bar moves from origin + 4.8 to origin + 7.2.
		/// </summary>
		private IEnumerator SmoothGauge(tk2dSprite sprite, float final, int teamId)
		{
			m_IsSmoothingGauge = true;
			
			float currTime = 0.0f;
			float GaugeTeamId = m_Gauge[teamId];
		 	Vector3 lightningPos = m_LightningProgress[teamId].transform.localPosition;
			Vector3 beginPos = m_Origin[teamId] + new Vector3(m_EnergyWidth[teamId] * GaugeTeamId, 0.0f, 0.0f);
			Vector3 finalPos = beginPos + new Vector3(m_EnergyWidth[teamId] * (final - GaugeTeamId), 0.0f, 0.0f);
			
			if (sprite != null)
			{
				sprite.color = c_BarColor[0];
				
				while (currTime < c_SmoothTime)
				{
					currTime += Time.deltaTime;
					
					float currentGauge = m_DataTable.Teams[teamId].SpecialSkillGauge;
					finalPos = beginPos + new Vector3(m_EnergyWidth[teamId] * (currentGauge- GaugeTeamId), 0.0f, 0.0f);
					
					// Vector3.Slerp blends direction and length, so the path bends around the
					// local origin unless both points lie on a line through it.
					Vector3 p = Vector3.Slerp(beginPos, finalPos, currTime / c_SmoothTime);
					
					sprite.transform.localPosition = p;
					
					if (m_PlayGlowOnEnergyBar)
					{
						Vector3 glowPos = m_GlowProgress[teamId].transform.localPosition;
						m_GlowProgress[teamId].transform.localPosition = new Vector3(p.x, glowPos.y, glowPos.z);
						
						m_LightningProgress[teamId].transform.localPosition = new Vector3(p.x, lightningPos.y, lightningPos.z);
						// The lightning alpha is the stored gauge plus 0.2.
						m_LightningProgress[teamId].color = new Color(1.0f, 1.0f, 1.0f, m_Gauge[teamId] + m_GoldGoalAnimFirstDuration);
					}
					
					yield return new WaitForEndOfFrame();
				}
				
			}
			
			// Cleared even when the sprite was null, so UpdateGauge can start later slides.
			m_IsSmoothingGauge = false;
			
			
		}
		
		
		/// <summary>
		/// Finds the scorer by comparing team 0's banner text with its HUD text: banner "1" and HUD
		/// "2" gives index 0, equal texts give team 1. After 0.2 s the digit grows to 1.2, switches
		/// to the new score at the peak and shrinks back. The banner then holds 1.5 s and fades
		/// over 1 s before EndAction starts.
		/// </summary>
		private IEnumerator EventGoal()
		{
			m_GoalAnimationEnded  = false;
			
			float time = 0.0f;
			int index = m_GoalScore[0].text != m_ScoreTextMesh[0].text ? 0 : 1;
			int goalReceiverIndex = (index == 0 ? 1 : 0);
			SetText(m_GoalScore[goalReceiverIndex], m_DataTable.TeamsScore[goalReceiverIndex].ToString());	
			Vector3 originalScale = m_GoalScore[index].scale;
			
			SetTextMeshColor(m_GoalScore[0], new Color(1.0f, 1.0f, 1.0f, 1.0f));
			SetTextMeshColor(m_GoalScore[1], new Color(1.0f, 1.0f, 1.0f, 1.0f));
			SetTextMeshColor(m_GoalSeparationText, new Color(1.0f, 1.0f, 1.0f, 1.0f));
			
			m_GoalBackground.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			
			yield return new WaitForSeconds(m_GoldGoalAnimFirstDuration);
			
			while (time < m_GoalGrowTime)
			{
				// The grow, shrink and fade timers only advance while the Game pause layer is not
				// paused; the fixed waits use WaitForSeconds instead.
				if(!m_PauseManager.IsLayerPaused(JalbeVio.Pause.PauseManager.ELayer.Game))
				{
					time += Time.deltaTime;
				}
				
				Vector3 v = Vector3.Slerp(originalScale, m_GoalGrowScaleMax, time / m_GoalGrowTime);
				m_GoalScore[index].scale = v;
					
				m_GoalScore[index].Commit();
				
				yield return new WaitForEndOfFrame();
			}
			
			m_GoalScore[index].text = m_ScoreTextMesh[index].text;
			// maxChars is resized to the new text so a longer score such as "10" fits when
			// committed.
			m_GoalScore[index].maxChars = m_GoalScore[index].text.Length;
			m_GoalScore[index].Commit();

			time = 0.0f;
			
			while (time < m_GoalGrowTime)
			{
				if(!m_PauseManager.IsLayerPaused(JalbeVio.Pause.PauseManager.ELayer.Game))
				{
					time += Time.deltaTime;
				}
				
				Vector3 v = Vector3.Slerp(m_GoalGrowScaleMax, originalScale, time / m_GoalGrowTime);
				m_GoalScore[index].scale = v;
				
				m_GoalScore[index].Commit();
				
				yield return new WaitForEndOfFrame();
			}
			
			yield return new WaitForSeconds(1.5f);
			
			time = 0.0f;
			float end = 1.0f;
			while (time < end)
			{
				if(!m_PauseManager.IsLayerPaused(JalbeVio.Pause.PauseManager.ELayer.Game))
				{
					time += Time.deltaTime;
				}
				
				Color c = new Color(1.0f, 1.0f, 1.0f, 1.0f - time / end);
				
				SetTextMeshColor(m_GoalScore[0], c);
				SetTextMeshColor(m_GoalScore[1], c);
				SetTextMeshColor(m_GoalSeparationText, c);
				
				m_GoalBackground.color = c;
				
				yield return new WaitForEndOfFrame();
			}
			
			m_GoalAnimationEnded = true;
			
			if (m_GameFSM.CurrentState != null)
			{
				// Hands control back to the current game state by starting its EndAction once the
				// banner has faded.
				m_CoroutineManager.StartCoroutine( (m_GameFSM.CurrentState as InGame).EndAction(), (bool)this);
			}
			
			yield return new WaitForEndOfFrame();
		}
		
		
		/// <summary>
		/// Glows the special-skill text and alternates the bar colors while the stored gauge is
		/// above 0. While the gauge is full the bar stays put; once it drops below 1 the bar
		/// follows the live gauge every frame. At the end it restores the bar position and resting
		/// color, hides the text and clears m_AnimatingBar.
		/// </summary>
		private IEnumerator AnimateEnergyBarMinimal(int teamId)
		{
			// variables for fading the bar
			float t = 0.0f;
			bool fromAToB = false;
			Color a = c_BarColor[0];
			Color b = c_BarColor[1];
			
			
			// variables for fading the special skill glow
			float alpha = c_GlowAlphaMin;
			// Direction of the alpha sweep in UpdateTextGlow, flipped at each bound.
			int glowSens = 1; // 1 or -1
			// for a first pass and always if special skill activated
			bool firstPass = true;
			
			ActivateSpecialSkillTextForGlow(teamId);
			
			m_AnimatingBar[teamId] = true;
			
			while (m_Gauge[teamId] > 0.0f)
			{
				// fade alpha color/position text
				UpdateTextGlow(teamId, ref alpha, ref glowSens, ref firstPass);
				
				UpdateBarColorFading(teamId, ref t, ref fromAToB, ref a, ref b);
				
				// SmoothGauge is skipped while the skill is enabled, so during consumption the bar
				// position is set here instead.
				if (m_Gauge[teamId] < 1.0f)
				{
					UpdateBarPosition(teamId);
				}
				
				yield return new WaitForEndOfFrame();
			}
			
			// reset position and color
			UpdateBarPosition(teamId);
			m_Energy[teamId].color = c_BarColor[0];
			
			DeactivateSpecialSkillText(teamId);
			
			m_AnimatingBar[teamId] = false;
			
			yield return null;
		}

		/// <summary>
		/// Shows the skill text with the Y button. The button is hidden when the team has no human
		/// player, and the button glow renderer is turned off.
		/// </summary>
		private void ActivateSpecialSkillTextForGlow(int teamId)
		{
			m_SpecialSkillButton[teamId].spriteId = m_SpecialSkillButton[teamId].GetSpriteIdByName("Footer_Legend_Y");
			
			SetSpecialSkillNameFromCurrentPlayer(teamId);
			
			m_SpecialSkillText[teamId].gameObject.SetActive(true);
			m_SpecialSkillButton[teamId].gameObject.SetActive(true);
			
			if(!m_GuiManager.IsAnyPlayerInTeam(teamId))
			{
				m_SpecialSkillButton[teamId].gameObject.SetActive(false);
			}
			
			m_SpecialSkillButtonGlow[teamId].renderer.enabled = false;
		}
		
		private void DeactivateSpecialSkillText(int teamId)
		{
			m_SpecialSkillText[teamId].gameObject.SetActive(false);
		}
		
		/// <summary>
		/// t rises by smoothDeltaTime × 2.78, so one cycle lasts about 0.36 s. The first cycle goes
		/// blue to red. After that a and b are always set to red and yellow, and the swap on every
		/// other wrap gives red to yellow, then yellow to red, in turn.
		/// </summary>
		private void UpdateBarColorFading(int teamId, ref float t, ref bool fromAToB, ref Color a, ref Color b)
		{
			if(!m_PauseManager.IsLayerPaused(JalbeVio.Pause.PauseManager.ELayer.Game))
			{
				t += Time.smoothDeltaTime * 2.78f;
			}
			
			if (t >= 1.0f)
			{
				t = 0.0f;
				a = c_BarColor[1];
				b = c_BarColor[2];
				fromAToB = !fromAToB;
				
				if (!fromAToB)
				{
					Color c = a;
					a = b;
					b = c;
				}
			}
			
			m_Energy[teamId].color = Color.Lerp(a, b, t);
		}
		
		/// <summary>
		/// Bounces alpha between 0.25 and 1. While the skill is enabled, on its first pass it sets
		/// the button to the skill's sprite and hides it when that sprite is the Y legend.
		/// Otherwise the skill text follows the current ball holder every frame.
		/// </summary>
		private void UpdateTextGlow(int teamId, ref float alpha, ref int glowSens, ref bool firstPass)
		{
			// glow text on gui
			alpha += Time.deltaTime * c_GlowAnimationSpeed * glowSens;
			alpha = Mathf.Clamp(alpha, c_GlowAlphaMin, c_GlowAlphaMax);
			
			if (glowSens == 1 && alpha >= c_GlowAlphaMax)
			{
				glowSens = -1;
			}
			else if (glowSens == -1 && alpha <= c_GlowAlphaMin)
			{
				glowSens = 1;
			}
			
			if (m_DataTable.Teams[teamId].SpecialSkillEnabled)
			{
				if (firstPass)
				{
					firstPass = false;
					
					

					string skillName = GetSpecialSkillButtonName(teamId);
					
					if (!string.IsNullOrEmpty(skillName))
					{
						m_SpecialSkillButton[teamId].spriteId = m_SpecialSkillButton[teamId].GetSpriteIdByName(skillName);
						
						if(skillName == "Footer_Legend_Y")
							m_SpecialSkillButton[teamId].gameObject.SetActive(false);
					}
				}
			}
			else
			{
				SetSpecialSkillNameFromCurrentPlayer(teamId);
			}
		}
		
		/// <summary>
		/// Places the bar directly at origin + width × live gauge, with no smoothing.
		/// </summary>
		private void UpdateBarPosition(int teamId)
		{
			float currentGauge = m_DataTable.Teams[teamId].SpecialSkillGauge;
			Vector3 p = m_Origin[teamId] + new Vector3(m_EnergyWidth[teamId] * currentGauge, 0.0f, 0.0f);
			
			m_Energy[teamId].transform.localPosition = p;
		}
		
		/// <summary>
		/// Returns the data table's own array, so callers see and change the live scores.
		/// </summary>
		public override int[] GetScores()
		{
			return m_DataTable.TeamsScore;
		}
		
		public override int SetRounds(int team, int val)
		{
			// Returns the value just assigned to the team's achieved rounds.
			return m_DataTable.Teams[team].AchievedRounds = val;
		}
		
		public override void SetScores(int[] scores)
		{
			// Stores the caller's array itself as the team scores, so later changes to it show in
			// the data table.
			m_DataTable.TeamsScore = scores;
		}
	}
}
