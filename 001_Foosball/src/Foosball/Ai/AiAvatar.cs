/*
 * Runs the decision-making for one AI-controlled foosball player. It drives the avatar through a
 * state machine of avatar states. DefaultState picks Idle, BallHolder, Defend or Attack from the
 * team state and who holds the ball, while outside callers push request methods such as Passing,
 * Tackling or GoHome. UpdateAvatarsinformations advances signed "sense" timers that the
 * Could/Is/Will predicates, the pass-target lists and the special-skill checks read. Tunables come
 * from the Ai config into a string-keyed dictionary; ModulateDifficulty rescales part of them and
 * builds the clocks. The constructor adds steering components that states toggle, and two lock
 * flags decide which requests are refused.
 */
using System.Collections.Generic;
using UnityEngine;

using JalbeVio;
using JalbeVio.FSM;
using JalbeVio.Pause;
using JalbeVio.Steering;
using JalbeVio.Performance;

using static MelvoNia.Constants.Game;
using MelvoNia.Ai;
using MelvoNia.Config;

using Sports.Observation;

using Foosball.Avatar;
using Foosball.Ball;
using Foosball.Field;
using Foosball.Observation;
using Foosball.Team;

using Foosball.Steering;
using Foosball.Ai.Avatar;

namespace Foosball.Ai
{
	using Camera = UnityEngine.Camera;
	/// <summary>
	/// One instance is created per controlled avatar and becomes that avatar's AiBrain. It also
	/// takes part in pausing and in avatar action events, whose End notifications are forwarded to
	/// the current state.
	/// </summary>
	public class AiAvatar : AAiAvatar<IAvatar>, IPausable, IObjectObserver<AvatarActionEvent>
	{
		//##############################################################################
		//Type & Const
		//##############################################################################

		#region Class EClockName
		public enum EClockName
		{
			/// <summary>
			/// These names are turned into strings with ToString and used as clock keys in the base
			/// class. CreateClocks registers Tackle through Intercept; InterceptBall and
			/// InterceptPlayer are not registered by it.
			/// </summary>
			Tackle,
			Dribble,
			Shoot,
			Sprint,
			Pass,
			Clear,
			Overflow,
			Demark,		
			Intercept,
			InterceptBall,
			InterceptPlayer,
		};
		#endregion
		
		#region Class EPassType
		/// <summary>
		/// Selects a scoring rule in WhoToPass and WhoToCenter. WhoToGiveTheBall has no case for
		/// Goal, so it returns null for that value; WhoToPass handles it.
		/// </summary>
		public enum EPassType
		{
			Decisive,
			Tactical,
			Retreat,
			Pressing,
			Goal,
			ByDefault
		};
		#endregion

		#region Class ETeamMask
		/// <summary>
		/// Holds one bit per player, with each team's goalkeeper on its lowest bit. The grouped
		/// values are unions of those bits: TeamMates is 0x2|0x4|0x8|0x10 = 0x1e, and
		/// AllPlayerExceptGoals is 0x1e|0x3c0 = 0x3de. Count (0x400) is one past the highest player
		/// bit.
		/// </summary>
		public enum ETeamMask : int
		{
			NoBody					 = 0x0,

			TeamMateGoal			 = 0x1,
			TeamMate2				 = 0x2,
			TeamMate3				 = 0x4,
			TeamMate4				 = 0x8,
			TeamMate5				 = 0x10,
			TeamMates				 = 0x1e,

			EnnemyGoal				 = 0x20,
			Ennemy2					 = 0x40,
			Ennemy3					 = 0x80,
			Ennemy4					 = 0x100,
			Ennemy5					 = 0x200,
			EnnemyTeamExceptGoal	 = 0x3c0,
			EnnemyTeam				 = 0x3e0,
			
			AllPlayerExceptGoals	 = 0x3de,
			AllPlayer				 = 0x3ff,

			Count                    = 0x400,
		};
		#endregion

		/// <summary>
		/// Minimum pass length for EPassType.Goal in WhoToPass: a target 3.0 units away or closer
		/// is never picked for that pass type.
		/// </summary>
		private const float c_GoalPassRefDistance = 3.0f;
		//##############################################################################
		//Field
		//##############################################################################

		#region Property Fields

		protected bool m_LockedByEvent = false;//Tack, kickoff
		/// <summary>
		/// Locked is the OR of this flag and m_LockedByEvent, and most state requests return early
		/// while it is true. GoHome and EndAction set this flag, and StopGoHome clears it.
		/// ReceivePass, ReceiveCenter and TakeBall set the event flag instead, and AbortTakeBall
		/// clears it.
		/// </summary>
		protected bool m_LockedByTeam = false;//gohome/endgame
		
		#endregion

		#region OLD
		/// <summary>
		/// Stays null until the AiTeam property is assigned. While it is null, DoesIdle returns
		/// true, so DefaultState keeps the avatar idle.
		/// </summary>
		private AiTeam m_AiTeam = null; 
		
		//Ai
		protected bool m_IsGoal = false;
		
		/// <summary>
		/// A scene Transform created in CreateAllSteers, which the home-position seek steer
		/// follows. Update eases it toward m_TargetHomePosition, so it lags behind newly assigned
		/// home positions.
		/// </summary>
		private Transform m_HomePosition = null;
		
		//Steer
		private SteerForSeek	m_HomePositionSteer = null;
		/// <summary>
		/// Each steer is added to the avatar's GameObject in CreateAllSteers and is read by states
		/// through the properties below. SteersOff deactivates most of them, but not the obstacle
		/// steer or the home seek steer field directly.
		/// </summary>
		private SteerForDirection	m_DirectionSteer = null;
		private SteerForSeek	m_SeekSteer = null;
		private SteerForFlee	m_FleeSteer = null;
		private SteerForArrival	m_ArrivalSteer = null;
		private SteerForPursuit	m_PursuitSteer = null;
		private SteerForEvasion	m_EvasionSteer = null;
		private SteerForUnalignment m_UnalignmentSteer = null;
		protected SteerForContainment m_ContainmentSteer = null;
		private SteerForSphericalObstacleAvoidance m_ObstacleSteer = null;
		private SteerForCollisionAvoidance m_AvoidanceSteer = null;
		/// <summary>
		/// Its FilterMask is exposed as AvoidMask.
		/// </summary>
		private RadarFB	m_Radar = null;
		
		//Determined by Team/enemies
		private AiAvatar	m_OverFlowTarget = null;
		/// <summary>
		/// UpdateTackled sets this together with a non-zero m_TackledTime.
		/// DisplayAvatarInformations relies on that pairing when it dereferences it.
		/// </summary>
		private AiAvatar	m_Tackler = null;		
		
		//Garbage	
		private ESide m_CurrentVSide = ESide.Count;
		/// <summary>
		/// Both side fields start at ESide.Count and in this class are only read and written
		/// through CurrentLSide and CurrentVSide.
		/// </summary>
		private ESide m_CurrentLSide = ESide.Count;
		
		/// <summary>
		/// The keys are compared against squared-distance constants (SqrMarkingDistance,
		/// SqrInterceptionDistance, StartTacklingDist). UpdateMarking reads Keys[0] as the nearest
		/// distance, so entries are ordered nearest first by SortedList's ascending key order. The
		/// list is filled from outside through the ClosestEnnemies setter.
		/// </summary>
		private SortedList<int, AiAvatar>	m_ClosestEnnemies = new SortedList<int, AiAvatar>();
		private SortedList<int, AiAvatar>	m_ClosestFriends = new SortedList<int, AiAvatar>();

		/// <summary>
		/// Written only by the HomePosition setter, with y removed. Update smooths m_HomePosition
		/// toward it, and SetInstantHomePosition jumps straight to it.
		/// </summary>
		private Vector3 m_TargetHomePosition = Vector3.zero;
		
		/// <summary>
		/// SmoothDamp's ref velocity. It must persist between Update calls, otherwise the easing
		/// restarts from rest every frame.
		/// </summary>
		private Vector3 m_HomePositionVelocity = Vector3.zero;
		/// <summary>
		/// UpdatePassAndCenterTarget rebuilds this list and the one below in place, with no
		/// duplicates. The first entry is what ByDefault and Retreat lookups see first, so list
		/// order affects target choice.
		/// </summary>
		private List<AiAvatar> m_PassTargets = new List<AiAvatar>();
		private List<AiAvatar> m_CenterTargets = new List<AiAvatar>();

		//Sense
		private Vector3 m_SenseFuturePosition = Vector3.zero;
		/// <summary>
		/// Set in UpdatePredictions to whether the predicted position lies in the opponent goal's
		/// center receive zone. It decides whether teammates file this avatar as a center target or
		/// a pass target.
		/// </summary>
		private bool m_SenseIsCenter = false;
		/// <summary>
		/// Each timer is signed. It grows above zero while an opportunity or threat persists, drops
		/// below zero while the action is under way, and is reset to 0 otherwise. For example, with
		/// SenseTime 0.45 and 0.1 s updates, CouldPass turns true on the fifth update (0.5) and not
		/// on the fourth (0.4).
		/// </summary>
		private float m_CenterTime = 0f;
		private float m_PassTime = 0f;
		private float m_ShootTime = 0f;
		private float m_ClearTime = 0f;
		private float m_BlockedTime = 0f;
		private float m_InterceptedTime = 0f;
		private float m_TackledTime = 0f;
		private float m_DemarkedTime = 0f;
		private float m_MarkedTime = 0f;
		private float m_BallHolderTime = 0f;
		private float m_IdleTime = 0f;
		
		//Tweaks
		protected Dictionary<string, float>	m_Constants = new Dictionary<string, float>();

		#endregion
		
		//##############################################################################
		//Methods
		//##############################################################################

		#region Method public

		public AiAvatar(IAvatar avatar, DataTable dataTable) : base(avatar, dataTable)
		{
			// Links the avatar back to this brain, which CanShootToGoal then reads through
			// avatar.AiBrain. Defender is the post set here.
			m_AvatarControlled.Post = EPost.Defender;
			m_AvatarControlled.AiBrain = this;
			
			// Constants must exist before CreateAllSteers, which reads ForceBaseWeight for every
			// steer weight. A missing key would give weight 0 and a logged error.
			CreateConstants();
			CreateAllSteers();
			
			// SteersOff dereferences every steer field, so it can only run after CreateAllSteers.
			// It leaves containment active and disables looking.
			SteersOff();
			// Sleep does something only if m_Enabled is already true. In that case it stops the
			// vehicle, clears the steers, turns containment off and asks DefaultState for a state.
			Sleep();
			// Registers with the pause manager on the Game layer, so Pause and Resume below get
			// called for that layer.
			Register(PauseManager.ELayer.Game);
			Register(PauseManager.ELayer.Game);
		}
		
		/// <summary>
		/// Leaves the pause manager before base shutdown, so Pause or Resume are not called on a
		/// shut-down brain.
		/// </summary>
		public override void Shutdown()
		{
			Unregister();
			base.Shutdown();
		}
		
		/// <summary>
		/// The m_Enabled guard makes repeated calls no-ops. Containment is switched off after
		/// SteersOff because SteersOff turns it on. DefaultState is asked last; it returns without
		/// change while Enable is false or the brain is Locked.
		/// </summary>
		public override void Sleep()
		{
			if (m_Enabled)
			{
				base.Sleep();
				AvatarControlled.Vehicle.CanMove = false;

				SteersOff();
				Containment = false;
				
				DefaultState();
			}
		}
		
		/// <summary>
		/// Acts only when disabled. It lets the vehicle move again but does not reactivate any
		/// steer; the steers stay as Sleep left them.
		/// </summary>
		public override void WakeUp()
		{
			if (!m_Enabled)
			{
				base.WakeUp();
				AvatarControlled.Vehicle.CanMove = true;
			}
		}
		
        /// <summary>
        /// Ensures a state exists before base.Update runs the state machine. It then eases the home
        /// transform and may fire the team's special skill.
        /// </summary>
        public override void Update()
        {
			if (CurrentState == null)
			{
				DefaultState();
			}
            base.Update();
			// The exact inequality stops SmoothDamp once the transform has reached the target.
			// HomePositionSmoothTime is roughly the time to get there.
			if (m_HomePosition.position != m_TargetHomePosition) {
				m_HomePosition.position = Vector3.SmoothDamp(m_HomePosition.position, m_TargetHomePosition, ref m_HomePositionVelocity, GetConstant("HomePositionSmoothTime"));
			}
			// MustActiveSpecialSkill already requires this avatar to be the AI ball holder. The
			// extra test only blocks the skill when the recorded ball holder is a goalkeeper.
			if (MustActiveSpecialSkill())
			{
				bool condition = true;
				if ( (DataTable.BallHolder != null) && (DataTable.BallHolder.IsGoalKeeper()) ) {
					condition = false;
				}
				if (condition) {
					// Order: teammates are decorated for the skill first, then the team marks it
					// as active, then this avatar prepares its skill action.
					// SpecialSkillShootRequest repeats the same sequence.
					InflateAvatarBehaviour(AvatarControlled.SpecialSkillAvailable());
					Team.ActiveSpecialSkill();
					AvatarControlled.PrepareSpecialSkillAction();
				}
			}
        }
		
		/// <summary>
		/// Draws the debug overlay. It shows an FSM panel for the avatar selected by
		/// DisplayAvatarFSM, a state label over each enabled avatar, and optionally its post and
		/// five stat values.
		/// </summary>
		public override void OnGUI()
		{
			GUI.color = Color.white;
			
			// A selector value of 0 or one not below Avatars.Length shows no panel. Only the
			// avatar at that index draws it.
			if ( (DebugComponent_AI.DisplayAvatarFSM > 0) && (DebugComponent_AI.DisplayAvatarFSM < DataTable.Avatars.Length) )
			{
				if (DataTable.Avatars[DebugComponent_AI.DisplayAvatarFSM] == AvatarControlled)
				{
					GUILayout.BeginArea(new Rect(10, Screen.height * 0.25f, 250, Screen.height * 0.5f));
					GUILayout.BeginVertical();
					GUILayout.Label("Team" + AvatarControlled.Team.TeamIdentifier + " " + AvatarControlled.Name);
					GUILayout.Label("First is the current state");
					
					foreach (AvatarState state in States)
					{
						state.OnGUI();
					}
					GUILayout.EndVertical();
					
					GUILayout.EndArea();
				}
			}

			// Disabled brains skip the head labels and stats; only the FSM panel above can appear
			// for them.
			if (!Enable)
			{
				Gizmos.color = Color.white;//Reset color
				return;
			}
			
			//##GUI##
			GUI.color = Color.red;
			
			// WorldToScreenPoint measures y from the bottom of the screen while GUI rects measure
			// from the top, hence Screen.height - screenPoint.y in each label rect.
			Vector3 screenPoint = Camera.main.WorldToScreenPoint(Position + Vector3.up * 1.5f);
			if (CurrentState != null)
			{
				GUI.color = ((AvatarState)CurrentState).GetStateColor();
				GUI.Label(new Rect(screenPoint.x, Screen.height - screenPoint.y, 250, 30), CurrentState.TypeNameClean);
			}
			GUI.color = Color.yellow;
			if (DebugComponent_AI.DisplayAiPost)
			{
				GUI.Label(new Rect(screenPoint.x, Screen.height - screenPoint.y + 20, 250, 30), AvatarControlled.Post.ToString().ClassNameClean());
			}
			
			if (DebugComponent_AI.DisplayAvatarStats)
			{
				GUI.color = Color.yellow;
				// The five stats are stacked 0.2 world units apart, starting 1.5 units to the left
				// of the avatar. One rect is reused, with only its y updated per stat.
				screenPoint = Camera.main.WorldToScreenPoint(Position + Vector3.left * 1.5f + Vector3.up * 0.2f);
				Rect labelRect = new Rect(screenPoint.x, Screen.height - screenPoint.y - 10, 200, 20);
				GUI.Label(labelRect, AvatarControlled.Stats.GetTiredNess().ToString());

				GUI.color = Color.cyan;
				screenPoint = Camera.main.WorldToScreenPoint(Position + Vector3.left * 1.5f + Vector3.up * 0.4f);
				labelRect.y = Screen.height - screenPoint.y - 10;
				GUI.Label(labelRect, AvatarControlled.Stats.GetTeamPlay().ToString());

				GUI.color = Color.magenta;
				screenPoint = Camera.main.WorldToScreenPoint(Position + Vector3.left * 1.5f + Vector3.up * 0.6f);
				labelRect.y = Screen.height - screenPoint.y - 10;
				GUI.Label(labelRect, AvatarControlled.Stats.GetMoral().ToString());

				GUI.color = Color.green;
				screenPoint = Camera.main.WorldToScreenPoint(Position + Vector3.left * 1.5f + Vector3.up * 0.8f);
				labelRect.y = Screen.height - screenPoint.y - 10;
				GUI.Label(labelRect, AvatarControlled.Stats.GetEfficienty().ToString());

				GUI.color = Color.red;
				screenPoint = Camera.main.WorldToScreenPoint(Position + Vector3.left * 1.5f + Vector3.up * 1f);
				labelRect.y = Screen.height - screenPoint.y - 10;
				GUI.Label(labelRect, AvatarControlled.Stats.GetAggressivity().ToString());
			}
			Gizmos.color = Color.white;//Reset color
		}
		
		public override void OnDrawGizmos()
		{
			// Outside play mode the home transform and runtime state read below are not set up, so
			// nothing is drawn.
			if (!Application.isPlaying)
			{
				return ;
			}
			
			if (DebugComponent_AI.DisplayHomePosition)
			{
				DisplayHomePosition();
			}
			
			if (DebugComponent_AI.DisplayAvatarStats)
			{
				DisplayAvatarStats();
			}
			
			if (DebugComponent_Actor.AvatarShowHasTheBall)
			{
				AvatarShowHasTheBall();
			}
			if (DebugComponent_AI.DisplayAvatarStateGizmos)
			{
				DisplayAvatarStateGizmos();
			}
			
			if (DebugComponent_AI.DisplayAvatarInformations)
			{
				DisplayAvatarInformations();
			}
			
			Gizmos.color = Color.white;//Reset color
			
			// Uses the same selector bounds as OnGUI, so the highlighted sphere and the FSM panel
			// refer to the same avatar.
			if ( (DebugComponent_AI.DisplayAvatarFSM > 0) && (DebugComponent_AI.DisplayAvatarFSM < DataTable.Avatars.Length) )
			{
				DisplayAvatarFSM();
			}
		}

		#endregion

		#region Method virtual


		/// <summary>
		/// Each call rereads base values from the Ai config, so repeated calls do not compound. A
		/// value becomes base × (1 + modulate × slider). For example, a SprintClock base of 2 gives
		/// 2 at slider 0 and 0.2 at slider 1 (modulate -0.9), and SensePredictionTime with modulate
		/// 5 becomes six times its base at slider 1. "Difficulty" is set only here, so PrepareShoot
		/// reads 0 (with an error log) until this has run.
		/// </summary>
		public virtual void ModulateDifficulty(float difficultySlider)
		{
			ConfigAi configAi = ConfigManager.Instance.GetConfigFile(EConfigFile.Ai) as ConfigAi;
			SetConstant("Difficulty", difficultySlider);
			SetConstant("SprintClock", configAi.TryGetvalue("SprintClock"), -0.9f, difficultySlider);
			SetConstant("TackleClock", configAi.TryGetvalue("TackleClock"), -0.6f, difficultySlider);
			SetConstant("PassOverShootChoice", configAi.TryGetvalue("PassOverShootChoice"), 0, difficultySlider);
			SetConstant("PassOverDribbleChoice", configAi.TryGetvalue("PassOverDribbleChoice"), 0, difficultySlider);
			SetConstant("MoralPassOverDribbleInfluence", configAi.TryGetvalue("MoralPassOverDribbleInfluence"), 0, difficultySlider);
			SetConstant("TeamplayPassOverShootInfluence", configAi.TryGetvalue("TeamplayPassOverShootInfluence"), 0, difficultySlider);
			SetConstant("AggressivityTackleInfluence", configAi.TryGetvalue("AggressivityTackleInfluence"), 0, difficultySlider);
			SetConstant("SenseTime", configAi.TryGetvalue("SenseTime"), (-1f/2f), difficultySlider);
			SetConstant("BlockSenseTime", configAi.TryGetvalue("BlockSenseTime"), (-1f/2f), difficultySlider);
			SetConstant("TackleSenseTime", configAi.TryGetvalue("TackleSenseTime"), (-1f/2f), difficultySlider);
			SetConstant("WillMarkedSenseTime", configAi.TryGetvalue("WillMarkedSenseTime"), (-1f/2f), difficultySlider);
			SetConstant("SensePredictionTime", configAi.TryGetvalue("SensePredictionTime"), 5, difficultySlider);
			SetConstant("ShootConeMin", configAi.TryGetvalue("ShootConeMin"), -0.5f, difficultySlider);
			SetConstant("AlwaysShootMinCone", configAi.TryGetvalue("AlwaysShootMinCone"), -0.3f, difficultySlider);
			SetConstant("ActionWaitTime", configAi.TryGetvalue("ActionWaitTime"), -0.8f, difficultySlider);
			SetConstant("TacklePredictionRefreshClock", configAi.TryGetvalue("TacklePredictionRefreshClock"), -3/4f, difficultySlider);
			SetConstant("PressingPredictionRefreshClock", configAi.TryGetvalue("PressingPredictionRefreshClock"), -1/2f, difficultySlider);
			SetConstant("BlockingPredictionRefreshClock", configAi.TryGetvalue("BlockingPredictionRefreshClock"), -3/4f, difficultySlider);
			SetConstant("FeintProbability", configAi.TryGetvalue("FeintProbability"), 0.5f, difficultySlider);
			SetConstant("TackleChoice", configAi.TryGetvalue("TackleChoice"), 2, difficultySlider);
			SetConstant("OverflowChoice", configAi.TryGetvalue("OverflowChoice"), 2, difficultySlider);
			SetConstant("DodgeChoice", configAi.TryGetvalue("DodgeChoice"), 2, difficultySlider);
			SetConstant("PassChoice", configAi.TryGetvalue("PassChoice"), 2, difficultySlider);
			SetConstant("CenterChoice", configAi.TryGetvalue("CenterChoice"), 2, difficultySlider);
			SetConstant("BallHolderMaxDuration", configAi.TryGetvalue("BallHolderMaxDuration"), -3/10f, difficultySlider);
			SetConstant("StrategyTimeOut", configAi.TryGetvalue("StrategyTimeOut"), -1/2f, difficultySlider);
			SetConstant("InterceptingDuration", configAi.TryGetvalue("InterceptingDuration"), 1/2f, difficultySlider);
			SetConstant("DemarkingDuration", configAi.TryGetvalue("DemarkingDuration"), 1/2f, difficultySlider);
			SetConstant("UnaligningWaitDuration", configAi.TryGetvalue("UnaligningWaitDuration"), -1/2f, difficultySlider);
			SetConstant("RecieveTouchWaitDuration", configAi.TryGetvalue("RecieveTouchWaitDuration"), -1/2f, difficultySlider);
			SetConstant("MarkFoulMinWaitTime", configAi.TryGetvalue("MarkFoulMinWaitTime"), -3/4f, difficultySlider);
			SetConstant("MarkFoulMaxWaitTime", configAi.TryGetvalue("MarkFoulMaxWaitTime"), -1/4f, difficultySlider);


			// CreateClocks is called only from here in this class, so clocks such as Sprint and
			// Tackle exist only after a first call. Later calls register them again with the new
			// values.
			CreateClocks();
		}
		
		/// <summary>
		/// Loads the constants that difficulty does not scale. Entries named Sqr... are squared
		/// distances compared against sqrMagnitude. Their plain versions are derived with
		/// Mathf.Sqrt; for example, a SqrGoalRangeDistance of 16 gives a GoalRangeDistance of 4.
		/// </summary>
		protected virtual void CreateConstants()
		{
			//ClockName
			ConfigAi configAi = ConfigManager.Instance.GetConfigFile(EConfigFile.Ai) as ConfigAi;
			SetConstant("DribbleClock", configAi.TryGetvalue("DribbleClock"));
			SetConstant("ShootClock", configAi.TryGetvalue("ShootClock"));
			SetConstant("PassClock", configAi.TryGetvalue("PassClock"));
			SetConstant("ClearClock", configAi.TryGetvalue("ClearClock"));
			SetConstant("OverflowClock", configAi.TryGetvalue("OverflowClock"));
			SetConstant("DemarkClock", configAi.TryGetvalue("DemarkClock"));
			SetConstant("InterceptClock", configAi.TryGetvalue("InterceptClock"));
			
			//SteerForce
			SetConstant("ForceBaseWeight", configAi.TryGetvalue("ForceBaseWeight"));
			SetConstant("HomePositionSmoothTime", configAi.TryGetvalue("HomePositionSmoothTime"));

			SetConstant("SqrGoalRangeDistance", configAi.TryGetvalue("SqrGoalRangeDistance"));
			SetConstant("WalkSpeed", configAi.TryGetvalue("WalkSpeed"));
			SetConstant("TrotsSpeed", configAi.TryGetvalue("TrotsSpeed"));
            SetConstant("PushStopDist", configAi.TryGetvalue("PushStopDist"));
			
			SetConstant("CenterMinDistance", configAi.TryGetvalue("CenterMinDistance"));
			SetConstant("SqrPassMargin", configAi.TryGetvalue("SqrPassMargin"));
			SetConstant("SqrMarkingDistance", configAi.TryGetvalue("SqrMarkingDistance"));
			SetConstant("ClearMaxDuration", configAi.TryGetvalue("ClearMaxDuration"));
			SetConstant("OverflowStopDist", configAi.TryGetvalue("OverflowStopDist"));
			SetConstant("OverflowDist", configAi.TryGetvalue("OverflowDist"));
			SetConstant("OverFlowSafeDist", configAi.TryGetvalue("OverFlowSafeDist"));
			SetConstant("OverflowInTeamSide", configAi.TryGetvalue("OverflowInTeamSide"));
			SetConstant("FeintDuration", configAi.TryGetvalue("FeintDuration"));			
			
			//TACKLE Constants
			SetConstant("TackleWithHandLaunchDistance", configAi.TryGetvalue("TackleWithHandLaunchDistance"));
			SetConstant("TackleLaunchDistance", configAi.TryGetvalue("TackleLaunchDistance"));
			SetConstant("TackleSlidedLaunchDistance", configAi.TryGetvalue("TackleSlidedLaunchDistance"));
			SetConstant("TackleDistTolerance", configAi.TryGetvalue("TackleDistTolerance"));
			SetConstant("TackleExclusionCone", configAi.TryGetvalue("TackleExclusionCone"));
			SetConstant("TacklePredictionTime", configAi.TryGetvalue("TacklePredictionTime"));
			SetConstant("PressingPredictionTime", configAi.TryGetvalue("PressingPredictionTime"));
			SetConstant("BlockingPredictionTime", configAi.TryGetvalue("BlockingPredictionTime"));

			SetConstant("SqrGoalRangeDistance", configAi.TryGetvalue("SqrGoalRangeDistance"));
			SetConstant("GoalRangeDistance", Mathf.Sqrt(configAi.TryGetvalue("SqrGoalRangeDistance")));
			
			SetConstant("SqrInterceptionDistance", configAi.TryGetvalue("SqrInterceptionDistance"));
			
			SetConstant("SlowDistance", configAi.TryGetvalue("SlowDistance"));
			
			SetConstant("PassMinDistance", configAi.TryGetvalue("PassMinDistance"));
			SetConstant("PassMaxDistance", configAi.TryGetvalue("PassMaxDistance"));

			SetConstant("StartTacklingDist", configAi.TryGetvalue("StartTacklingDist"));
			
			SetConstant("SqrHomeBaseReachDistance", configAi.TryGetvalue("SqrHomeBaseReachDistance"));
			SetConstant("HomeBaseReachDistance", Mathf.Sqrt(configAi.TryGetvalue("SqrHomeBaseReachDistance")));
			SetConstant("GoHomeBlockedTimeOut", configAi.TryGetvalue("GoHomeBlockedTimeOut"));
			SetConstant("DribbleSafeDistance", configAi.TryGetvalue("DribbleSafeDistance"));
            SetConstant("PeacefullSqrGoalDist", configAi.TryGetvalue("PeacefullSqrGoalDist"));
			
			SetConstant("MakeCornerWaitDuration", configAi.TryGetvalue("MakeCornerWaitDuration"));
			SetConstant("MakeTouchWaitDuration", configAi.TryGetvalue("MakeTouchWaitDuration"));
		}
		
		/// <summary>
		/// Each clock is stored under its enum name as a string. GetClock and ResetClock convert
		/// the same enum the same way, so renaming an enum member renames its clock key.
		/// </summary>
		protected virtual void CreateClocks()
		{
			AddClock(EClockName.Sprint, GetConstant("SprintClock"));
			AddClock(EClockName.Tackle, GetConstant("TackleClock"));
			AddClock(EClockName.Dribble, GetConstant("DribbleClock"));
			AddClock(EClockName.Shoot, GetConstant("ShootClock"));
			AddClock(EClockName.Pass, GetConstant("PassClock"));
			AddClock(EClockName.Clear, GetConstant("ClearClock"));
			AddClock(EClockName.Overflow, GetConstant("OverflowClock"));
			AddClock(EClockName.Demark, GetConstant("DemarkClock"));
			AddClock(EClockName.Intercept, GetConstant("InterceptClock"));
		}
		
		#endregion

		#region Behaviour

		#region StateProxy
		
		/// <summary>
		/// Priority order: idle while the team is in a formation, waiting or phase state; otherwise
		/// hold the ball if this avatar has it; otherwise defend when the team lacks the ball;
		/// otherwise attack. It returns without change when the brain is disabled or locked.
		/// </summary>
		public virtual void DefaultState()
		{			
			if (!Enable || Locked)
			{
				return;
			}

			if (DoesIdle())
			{
				Idle();
			}
			else if (AvatarControlled.HasTheBall() || BallHolder == this)
			{
				BallHolderState();
			}
			else if (!Team.HasTheBall())
			{
				Defend();
			}
			else
			{
				Attack();
			}
		}
		
		#region Normal State
		
		private void Attack()
		{
			if (Locked)
			{
				return;
			}
			
			Log("Attack");
			// Matching the current state's type name by substring makes repeated calls cheap: an
			// Attack state already running is kept rather than restarted every time DefaultState
			// runs.
			if (CurrentState == null || 
				!CurrentState.TypeName.Contains("Attack"))
			{
				ChangeState(new Attack());
			}
		}
		
		private void Defend()
		{
			if (Locked)
			{
				return;
			}

			Log("Defend");
			if (CurrentState == null
				|| !CurrentState.TypeName.Contains("Defend"))
			{
				ChangeState(new Defend());
			}
		}
		
		/// <summary>
		/// Unlike the other requests, Idle does not check Locked. DefaultState checks the lock
		/// before calling it, but a direct call can idle a locked brain.
		/// </summary>
		public void Idle()
		{
			Log("Idle");
			if (CurrentState == null
				|| !CurrentState.TypeName.Contains("Idle"))
			{
				ChangeState(new Idle());
			}
		}
		
		public void BallHolderState()
		{
			if (Locked)
			{
				return;
			}
			
			Log("BallHolder");
			if (CurrentState == null || 
				!CurrentState.TypeName.Contains("BallHolder"))
			{
				ChangeState(new BallHolder());
			}
		}
		
		#endregion
		
		#region Be Asked For

		#region Call
		
		/// <summary>
		/// Logs only when it actually switches, so frequent calls while already calling for a
		/// center produce no log spam.
		/// </summary>
		public void CallCenter()
		{
			if (Locked)
			{
				return;
			}
			
			if (!IsCallingCenter())
			{
				Log("CallCenter");
				ChangeState(new CallCenter());
			}
		}
		
		public bool IsCallingCenter()
		{
			if (CurrentState == null || 
				!CurrentState.TypeName.Contains("CallCenter"))
			{
				return false;
			}
			
			return true;
		}
		#endregion
		
		public void CatchBall()
		{
			if (Locked)
			{
				return;
			}
			
			if (CurrentState == null || 
				!CurrentState.TypeName.Contains("CatchBall"))
			{
				ChangeState(new CatchBall());
			}
		}
		
		#region MakeCorner
		
		public void MakeCorner()
		{
			if (Locked)
			{
				return;
			}
			
			if (CurrentState == null || 
				!CurrentState.TypeName.Contains("MakeCorner"))
			{
				ChangeState(new MakeCorner());
			}
		}
		#endregion
		
		#region MakeTouch
		public void MakeTouch()
		{
			if (Locked)
			{
				return;
			}
			
			if (CurrentState == null || 
				!CurrentState.TypeName.Contains("MakeTouch"))
			{
				ChangeState(new MakeTouch());
			}
		}
		#endregion
		
		#region MarkPlayer
		/// <summary>
		/// When already marking, the running MarkPlayer state only receives the new target. Its
		/// progress is kept instead of starting a fresh state. typeof(...).ToString() gives the
		/// full type name that FindFirstStateOfType searches for.
		/// </summary>
		public void MarkPlayer(AiAvatar playerTarget)
		{
			if (Locked)
			{
				return;
			}
			
			if (CurrentState == null || 
				!CurrentState.TypeName.Contains("MarkPlayer"))
			{
				Log("MarkPlayer");			
				ChangeState(new MarkPlayer(playerTarget));
			}
			else
			{
				Log("MarkPlayer update");
				MarkPlayer state = (FindFirstStateOfType(typeof(MarkPlayer).ToString()) as MarkPlayer);
				state.MarkedPlayer = playerTarget;
			}
		}
		#endregion
		
		#region MarkFoul
		/// <summary>
		/// If a MarkFoul state is already current, the new args are ignored rather than passed on.
		/// </summary>
		public void MarkFoul(object[] args)
		{
			if (Locked)
			{
				return;
			}
			
			if (CurrentState == null || 
				!CurrentState.TypeName.Contains("MarkFoul"))
			{
				Log("MarkFoul");			
				ChangeState(new MarkFoul(args));
			}
		}
		#endregion
		
		#region PressPlayer
		public void PressPlayer()
		{
			if (Locked)
			{
				return;
			}
			
			if (CurrentState == null || 
				!CurrentState.TypeName.Contains("PressPlayer"))
			{
				Log("PressurePlayer");
				ChangeState(new PressPlayer());
			}
		}
		#endregion

		#region RecieveTouch
		public void RecieveTouch()
		{
			if (Locked)
			{
				return;
			}
			
			if (CurrentState == null || 
				!CurrentState.TypeName.Contains("RecieveTouch"))
			{
				Log("RecieveTouch");
				ChangeState(new RecieveTouch());
			}
		}
		#endregion 
		
		#endregion

		#region EndGame

		#region GoHome

		/// <summary>
		/// Bypasses the lock checks entirely: it enables the brain, sets the team lock and replaces
		/// whatever state was running. StopGoHome is the matching call that clears the lock and
		/// fires the state's event.
		/// </summary>
		public void GoHome(JalbeVio.Event.Event inPlaceEvent, bool isFool)
		{
			Enable = true;
			LockedByTeam = true;
			ChangeState(new GoHome(inPlaceEvent, isFool));
		}

		/// <summary>
		/// Same forcing pattern as GoHome. IsGoingHome and StopGoHome treat EndAction as a way of
		/// going home too.
		/// </summary>
		public void EndAction(JalbeVio.Event.Event stoppedEvent, bool isEndGame = false, bool isFool = false)
		{
			Enable = true;
			LockedByTeam = true;
			ChangeState(new EndAction(stoppedEvent, isEndGame, isFool));
		}
		
		public bool IsGoingHome()
		{
			if (CurrentState is GoHome)
			{
				return true;
			}
			
			if (CurrentState is EndAction)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns false and changes nothing when not going home. The team lock is already cleared
		/// when SendEvent runs; the event lock is left as it was.
		/// </summary>
		public bool StopGoHome()
		{
			if (IsGoingHome())
			{
				LockedByTeam = false;
				if (CurrentState is GoHome)
				{
					(CurrentState as GoHome).SendEvent();
				}
				else if (CurrentState is EndAction)
				{
					(CurrentState as EndAction).SendEvent();
				}
				return true;
			}
			return false;
		}
		#endregion
		#endregion
		
		#region Receiving
		
		/// <summary>
		/// While locked, a new pass is accepted only if the brain is already receiving a normal
		/// pass, so a new pass can replace it. A brain that is intercepting, or locked for any
		/// other reason, refuses and logs both lock flags. On acceptance it takes the event lock
		/// and is enabled.
		/// </summary>
		public void ReceivePass(float passTime, Vector3 position, Vector3 ballPosition, bool interception = false)
		{
			if (Locked && !IsReceivingPass())
			{
				Logger.LogYellow("ReceivePass Locked " + CurrentState + " " + m_LockedByEvent + " " + m_LockedByTeam);
				return;
			}
			LockedByEvent = true;
			Enable = true;
			Log("ReceivePass");
			
			ChangeState(new ReceivePass(passTime, position, ballPosition, interception));
		}

		public void ReceiveCenter(float passTime, Vector3 position, Vector3 ballPosition, bool interception = false)
		{
			if (Locked && !IsReceivingPass())
			{
				Logger.LogYellow("ReceiveCenter Locked " + CurrentState + " " + m_LockedByEvent + " " + m_LockedByTeam);
				return;
			}
			LockedByEvent = true;
			Enable = true;
			Log("ReceiveCenter");

			ChangeState(new ReceiveCenter(passTime, position, ballPosition, interception));
		}

		/// <summary>
		/// States whose type name contains ReceivePass or ReceiveCenter are cast to those types. A
		/// receive that is an interception does not count as receiving here; IsInterceptingPass
		/// reports it instead.
		/// </summary>
		public bool IsReceivingPass()
		{
			if (CurrentState == null)
			{
				return false;
			}

			if (CurrentState.TypeName.Contains("ReceivePass"))
			{
				return !(CurrentState as ReceivePass).IsIntercepting();
			}
			else if (CurrentState.TypeName.Contains("ReceiveCenter"))
			{
				return !(CurrentState as ReceiveCenter).IsIntercepting();
			}
			return false;
		}

		public bool IsInterceptingPass()
		{
			if (CurrentState == null)
			{
				return false;
			}

			if (CurrentState.TypeName.Contains("ReceivePass"))
			{
				return (CurrentState as ReceivePass).IsIntercepting();
			}
			else if (CurrentState.TypeName.Contains("ReceiveCenter"))
			{
				return (CurrentState as ReceiveCenter).IsIntercepting();
			}
			return false;
		}

		/// <summary>
		/// Ends either kind of receive, normal or interception. This method itself leaves
		/// LockedByEvent unchanged.
		/// </summary>
		public bool StopReceivingPass()
		{
			if (IsReceivingPass() || IsInterceptingPass())
			{
				if (CurrentState is ReceivePass)
				{
					(CurrentState as ReceivePass).EndRecievePass();
				}
				else if (CurrentState is ReceiveCenter)
				{
					(CurrentState as ReceiveCenter).EndRecieveCenter();
				}
				return true;
			}
			return false;
		}
		#endregion
		
		#region TakeBall
		/// <summary>
		/// Starts only from a brain that is disabled, unlocked and not already taking the ball. It
		/// then takes the event lock and enables the brain, like the receive methods.
		/// </summary>
		public void TakeBall()
		{
			if (IsTakingBall())
			{
				return;
			}
			
			if (Locked)
			{
				return;
			}
			
			if (Enable)
			{
				return;
			}
			LockedByEvent = true;
			Enable = true;
			ChangeState(new TakeBall());
		}
		
		public bool IsTakingBall()
		{
			if (CurrentState == null)
			{
				return false;
			}
			
			if (!CurrentState.TypeName.Contains("TakeBall"))
			{
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Clears the event lock through the field, then lets DefaultState pick a new state.
		/// DefaultState will still refuse if the team lock is set or the brain is disabled.
		/// </summary>
		public bool AbortTakeBall()
		{
			if (IsTakingBall())
			{
				m_LockedByEvent = false;
				
				DefaultState();
				return true;
			}
			return false;
		}
		
		#endregion
		
		#region Team Fork State
		
		public void Clearing()
		{
			if (Locked)
			{
				return;
			}
			
			if (CurrentState == null || 
				!CurrentState.TypeName.Contains("Clearing"))
			{
				Log("Clearing");
				ChangeState(new Clearing());
			}
		}
		
		/// <summary>
		/// threat must be non-null, since its vehicle is handed to the new state.
		/// </summary>
		public void Dodging(AiAvatar threat)
		{
			if (Locked)
			{
				return;
			}
			
			if (CurrentState == null || 
				!CurrentState.TypeName.Contains("Dodging"))
			{
				Log("Dodging");
				ChangeState(new Dodging(threat.AvatarControlled.Vehicle));
			}
		}
		
		public void Dribbling()
		{
			if (Locked)
			{
				return;
			}
			
			if (CurrentState == null || 
				!CurrentState.TypeName.Contains("Dribbling"))
			{
				Log("Dribbling");
				ChangeState(new Dribbling());
			}
		}
		
		public void Overflowing(AiAvatar threat)
		{
			if (Locked)
			{
				return;
			}
			
			if (CurrentState == null || 
				!CurrentState.TypeName.Contains("Overflowing"))
			{
				Log("Overflowing");
				ChangeState(new Overflowing(threat.AvatarControlled.Vehicle));
			}
		}
		
		public void Passing(AiAvatar player, bool isCenter = false)
		{
			if (Locked)
			{
				return;
			}
			
			if (CurrentState == null || 
				!CurrentState.TypeName.Contains("Passing"))
			{
				Log("Passing");
				ChangeState(new Passing(player, isCenter));
			}
		}
		
		/// <summary>
		/// The special-skill roll runs on every unlocked call, including calls made while a
		/// Shooting state is already current.
		/// </summary>
		public void Shooting(bool instant)
		{
			if (Locked)
			{
				return;
			}
			
			SpecialSkillShootRequest();
			
			if (CurrentState == null || 
				!CurrentState.TypeName.Contains("Shooting"))
			{
				Log("Shooting");
				ChangeState(new Shooting(instant));
			}
		}
		
		/// <summary>
		/// Like MarkPlayer: an already running Tackling state only gets its target replaced.
		/// </summary>
		public virtual void Tackling(AiAvatar target)
		{
			if (Locked)
			{
				return;
			}
			
			if (CurrentState == null || 
				!CurrentState.TypeName.Contains("Tackling"))
			{
				Log("Tackling");
				ChangeState(new Tackling(target.AvatarControlled));
			}
			else
			{
				Log("Tackling update");
				Tackling state = (FindFirstStateOfType(typeof(Tackling).ToString()) as Tackling);
				state.Target = target.AvatarControlled;
			}
		}
		
		public void Blocking()
		{
			if (Locked)
			{
				return;
			}
			
			if (CurrentState == null || 
				!CurrentState.TypeName.Contains("Blocking"))
			{
				Log("Blocking");
				ChangeState(new Blocking());
			}
		}
		
		/// <summary>
		/// ClosestEnnemy is dereferenced, so at least one entry must be in ClosestEnnemies when a
		/// new Demarking state is created.
		/// </summary>
		public void Demarking(IAvatar playerToHelp)
		{
			if (Locked)
			{
				return;
			}
			
			if (CurrentState == null || 
				!CurrentState.TypeName.Contains("Demarking"))
			{
				Log("Demarking");
				ChangeState(new Demarking(playerToHelp, ClosestEnnemy.AvatarControlled.Vehicle));
			}
		}
		
		public void Unaligning(Transform target, Vehicle threat)
		{
			if (Locked)
			{
				return;
			}
			
			if (CurrentState == null ||
				!CurrentState.TypeName.Contains("Unaligning"))
			{
				Log("Unaligning");
				ChangeState(new Unaligning(target, threat));
			}
		}
		
		public void Pushing()
		{
			if (Locked)
			{
				return;
			}
			
			if (CurrentState == null || 
				!CurrentState.TypeName.Contains("Pushing"))
			{
				Log("Pushing");
				ChangeState(new Pushing());
			}
		}
		#endregion

		#region Teamtwork

		#region WhoTo

		/// <summary>
		/// Returns the enemy recorded by UpdateBlocking, but only once the blocked timer has
		/// exceeded BlockSenseTime; before that it returns null.
		/// </summary>
		public AiAvatar WhoToOverflow()
		{
			if (CouldBeBlocked())
			{
				return OverFlowTarget;
			}
			return null;
		}
		
		public AiAvatar WhoToGiveTheBall(EPassType passType)
		{
			bool isCenter;
			return WhoToGiveTheBall(passType, out isCenter);
		}
		
		/// <summary>
		/// Retreat and ByDefault try a ground pass first and fall back to a center. Decisive,
		/// Tactical and Pressing try a center first. isCenter reports which list the returned
		/// target came from, even when both lookups return null.
		/// </summary>
		public AiAvatar WhoToGiveTheBall(EPassType passType, out bool isCenter)
		{
			AiAvatar target = null;

			switch (passType)
			{
				case EPassType.Retreat:
				case EPassType.ByDefault:
					target = WhoToPass(passType);
					if (target == null)
					{
						isCenter = true;
						return WhoToCenter(passType);
					}
					else
					{
						isCenter = false;
						return target;
					}

				case EPassType.Decisive:
				case EPassType.Tactical:
				case EPassType.Pressing:
					target = WhoToCenter(passType);
					if (target == null)
					{
						isCenter = false;
						return WhoToPass(passType);
					}
					else
					{
						isCenter = true;
						return target;
					}

				default:
					isCenter = false;
					return null;
			}

		}
		
		/// <summary>
		/// Returns null unless the pass timer has passed SenseTime, that is, unless pass targets
		/// have existed for a while. Every rule below picks only from m_PassTargets.
		/// </summary>
		public AiAvatar WhoToPass(EPassType passType)
		{
			if (!CouldPass())
			{
				return null;
			}
			
			switch (passType)
			{
				case EPassType.ByDefault:
					if (m_PassTargets.Count > 0)
					{
						return m_PassTargets[0];
					}
					return null;

				case EPassType.Decisive:
					float bestDecissivePoint = 0;
					AiAvatar decisiv = null;
					foreach (AiAvatar avatar in m_PassTargets)
					{
						// Decisive keeps the target with the widest shoot window, i.e. the largest
						// maxAngle - minAngle from ComputeShootDirection. It must be wider than 0.
						// The window contains a random choice, so two calls can rank targets
						// differently.
						if (!avatar.CouldShoot())
						{
							continue;
						}
						Vector2 angles = avatar.ComputeShootDirection();
						float shootWindow = angles.y - angles.x;
						if (shootWindow > bestDecissivePoint)
						{
							bestDecissivePoint = shootWindow;
							decisiv = avatar;
						}
					}
					
					return decisiv;
				
				case EPassType.Tactical:
					
					// Tactical starts from this avatar's own squared distance to its home
					// position, so only a teammate closer to that home than the passer can win.
					// For example, with the passer at 25, A at 9 and B at 16, A is picked.
					float bestHpd = (HomePosition - Position).sqrMagnitude;
					AiAvatar tactical = null;
					foreach (AiAvatar avatar in m_PassTargets)
					{
						float hpd = (HomePosition - avatar.Position).sqrMagnitude;
						if (hpd < bestHpd)
						{
							bestHpd = hpd;
							tactical = avatar;
						}
					}
					return tactical;
					
				case EPassType.Pressing:
					// Pressing keeps the target most in line with the passer's facing. Starting at
					// -1 lets any target win except one exactly behind.
					float avatarDot = -1;
					AiAvatar pressing = null;
					foreach (AiAvatar avatar in m_PassTargets)
					{
						float dot = Vector3.Dot((avatar.Position - Position).NormalizedSafe(), this.AvatarControlled.Forward);
						if (dot > avatarDot)
						{
							avatarDot = dot;
							pressing = avatar;
						}
					}
					return pressing;
					
				case EPassType.Goal:
					// Goal considers targets whose x lies within 0.4 × field width of the own
					// goal's x. A ray starting one unit up and one unit toward the target, of
					// length max(1, distance - 2), must hit nothing on layers 20 and 14.
					float maxY = DataTable.Field.FieldSize.x * 0.4f;
					float maxDist = -1;
					AiAvatar longPass = null;
					foreach (AiAvatar avatar in m_PassTargets)
					{
						if (Mathf.Abs(avatar.Position.x - Goal.Position.x) < maxY)
						{
							Vector3 direction = avatar.Position - Position;
							float distance = direction.magnitude;
							direction = direction.NormalizedSafe();
							Ray ray = new Ray(Vector3.up + Position + direction, direction);
							float length = Mathf.Max(1f, distance - 2f);
							int layerMask = 1 << 20;
							layerMask |= 1 << 14;
							// Later targets win when their distance is over c_GoalPassRefDistance
							// and exceeds the stored ray length of the current pick.
							if (!Physics.Raycast(ray, length, layerMask) && distance > c_GoalPassRefDistance && distance > maxDist)
							{
								maxDist = length;
								longPass = avatar;
							}
						}
					}
					return longPass;
				case EPassType.Retreat:
					// Retreat takes the first target in list order behind the passer along x:
					// smaller x for a left-side team, larger x otherwise.
					if (Team.IsLeftSide)
					{
						return m_PassTargets.Find(T => T.Position.x < Position.x);
					}
					else
					{
						return m_PassTargets.Find(T => T.Position.x > Position.x);
					}
				default:
					return null;
			}
		}

		/// <summary>
		/// Mirrors WhoToPass over m_CenterTargets, gated by CouldCenter. It has no Goal rule, so
		/// EPassType.Goal yields null here.
		/// </summary>
		public AiAvatar WhoToCenter(EPassType passType)
		{
			if (!CouldCenter())
			{
				return null;
			}

			switch (passType)
			{
				case EPassType.ByDefault:
					if (m_CenterTargets.Count > 0)
					{
						return m_CenterTargets[0];
					}
					return null;

				case EPassType.Decisive:
					float bestDecissivePoint = 0;
					AiAvatar decisiv = null;
					foreach (AiAvatar avatar in m_CenterTargets)
					{
						if (!avatar.CouldShoot())
						{
							continue;
						}
						Vector2 angles = avatar.ComputeShootDirection();
						float shootWindow = angles.y - angles.x;
						if (shootWindow > bestDecissivePoint)
						{
							bestDecissivePoint = shootWindow;
							decisiv = avatar;
						}
					}

					return decisiv;

				case EPassType.Tactical:

					float bestHpd = (HomePosition - Position).sqrMagnitude;
					AiAvatar tactical = null;
					foreach (AiAvatar avatar in m_CenterTargets)
					{
						float hpd = (HomePosition - avatar.Position).sqrMagnitude;
						if (hpd < bestHpd)
						{
							bestHpd = hpd;
							tactical = avatar;
						}
					}
					return tactical;

				case EPassType.Pressing:
					float avatarDot = -1;
					AiAvatar pressing = null;
					foreach (AiAvatar avatar in m_CenterTargets)
					{
						float dot = Vector3.Dot((avatar.Position - Position).NormalizedSafe(), this.AvatarControlled.Forward);
						if (dot > avatarDot)
						{
							avatarDot = dot;
							pressing = avatar;
						}
					}
					return pressing;

				case EPassType.Retreat:
					if (Team.IsLeftSide)
					{
						return m_CenterTargets.Find(T => T.Position.x < Position.x);
					}
					else
					{
						return m_CenterTargets.Find(T => T.Position.x > Position.x);
					}
				default:
					return null;
			}
		}

		#endregion

		#region CouldOtherApply

		/// <summary>
		/// A tackle counts both as blocking and as pressing a player (see IsPressingPlayer).
		/// </summary>
		public bool IsBlocking()
		{
			if (CurrentState != null)
			{
				if (CurrentState.TypeNameClean.Contains("Blocking"))
				{
					return true;
				}
				else if (CurrentState.TypeNameClean.Contains("Tackling"))
				{
					return true;
				}
			}
			return false;
		}

		public bool IsPressingPlayer()
		{
			if (CurrentState != null)
			{
				if (CurrentState.TypeNameClean.Contains("PressPlayer"))
				{
					return true;
				}
				else if (CurrentState.TypeNameClean.Contains("Tackling"))
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// True while the team brain is missing or has no state, or while it sits in a formation,
		/// waiting or phase state. DefaultState gives this check top priority.
		/// </summary>
		public bool DoesIdle()
		{
			if (AiTeam == null)
			{
				return true;
			}
			
			if (AiTeam.CurrentState == null)
			{
				return true;
			}
			
			if (AiTeam.CurrentState is Team.MatchToFormation)
			{
				return true;
			}
			
			if (AiTeam.CurrentState is Team.Waiting)
			{
				return true;
			}
			
			if (AiTeam.CurrentState is Team.PhaseTeamState)
			{
				return true;
			}
			return false;
		}
		
		public IAvatar HaveNothingBetweenMeAnd(Vector3 target)
		{
			bool	inSegment = false;
			float	ratio = 0;
			Vector3	dummy = new Vector3();
			// Index 0 is skipped; elsewhere Avatars[0] is read as the goalkeeper. An opponent
			// flagged by inSegment and within two vehicle radii (radius squared times 4) is
			// returned.
			for (int i = 1 ; i < OpponentTeam.Avatars.Length ; ++i) {
				// GetSqrDistance is used here for the squared distance from the opponent to the
				// segment between this avatar and target. inSegment is also required to be set.
				// With a vehicle radius of 0.5, the limit is 0.25 × 4 = 1, so an opponent within 1
				// unit of the lane is returned.
				float	dst = Matht.GetSqrDistance(AvatarControlled.Position, target, OpponentTeam.Avatars[i].Position, out inSegment, out ratio, out dummy);
				if (inSegment && dst < AvatarControlled.Vehicle.Radius * AvatarControlled.Vehicle.Radius * 4) {
					return AvatarControlled.Team.OpponentTeam.Avatars[i];
				}
			}
			return null;
		}
		
		/// <summary>
		/// A non-null result is the field player in the way. Null means the lane is clear, or that
		/// the only opponent found there is one whose brain reports IsGoal.
		/// </summary>
		public IAvatar CanShootToGoal()
		{
			IAvatar avatar = HaveNothingBetweenMeAnd(OpponentGoal.Position);
			if (avatar == null || avatar.AiBrain.IsGoal) {
				return null;
			}
			return avatar;
		}

		/// <summary>
		/// Returns the first opponent (from index 1) obstructing the lane to avatar, or null when
		/// it is clear.
		/// </summary>
		public IAvatar CanShareBallWith(IAvatar avatar)
		{
			IAvatar avatarInThreat = HaveNothingBetweenMeAnd(avatar.Position);
			return avatarInThreat;
		}
		
		public bool CanPassTo(AiAvatar otherAvatar)
		{
			// Every opponent is checked, index 0 included, with SqrPassMargin as the clearance.
			// The out-of-field test sits inside the loop, so with no opponents it never runs and
			// the result is true.
			for (int i = 0 ; i < OpponentTeam.Avatars.Length ; ++i) {
				if (!IsPassPossibleBetWeen(AvatarControlled.Position, otherAvatar.Position, OpponentTeam.Avatars[i].Position)) {
					return false;
				}
				if (Field.IsOutOfField(otherAvatar.Position)) {
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// when the actual state of Avatars is over
		/// </summary>
		public bool WillBeThePassPossibleBetween(AiAvatar otherAvatar)
		{
			// Uses sensed future positions from UpdatePredictions for all three points. The result
			// is only as fresh as each avatar's last prediction update.
			for (int i = 0 ; i < OpponentTeam.AiBrain.AvatarsAi.Count ; ++i) {
				if (!IsPassPossibleBetWeen(SenseFuturePosition, otherAvatar.SenseFuturePosition, OpponentTeam.AiBrain.AvatarsAi[i].SenseFuturePosition))
				{
					return false;
				}

				if (Field.IsOutOfField(otherAvatar.SenseFuturePosition))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Obstacles outside the segment (inSegment false) never block, however close they are to
		/// an endpoint.
		/// </summary>
		public bool IsPassPossibleBetWeen(Vector3 positionA, Vector3 positionB, Vector3 possibleObstacle) {
			bool	inSegment = false;
			float	ratio = 0;
			Vector3	dummy = new Vector3();
			float	distSqr = Matht.GetSqrDistance(positionA, positionB, possibleObstacle, out inSegment, out ratio, out dummy);
			
			// An obstacle blocks only when GetSqrDistance sets inSegment and its squared distance
			// is below SqrPassMargin.
			if (inSegment && distSqr < GetConstant("SqrPassMargin")) {
				return false;
			}
			return true;
		}
		#endregion

		/// <summary>
		/// Returns a (min, max) window in degrees around the goal direction, within which a shot
		/// avoids the opponent goalkeeper (Avatars[0]). Angles are measured on the ground plane.
		/// </summary>
		public Vector2 ComputeShootDirection()
		{
			Vector3 front = Vector3.zero;
			Vector3 frontLeft = Vector3.zero;
			Vector3 frontRight = Vector3.zero;
			float stepCone = 1f;
			
			float cone = AvatarControlled.ComputeShootCone(out front, out frontLeft, out frontRight, out stepCone);

			Vector3 playerToGoal = AvatarControlled.Team.OpponentGoal.Position - AvatarControlled.Position;
			playerToGoal.y = 0f;
			Vector3 playerToGoalKeeper = AvatarControlled.Team.OpponentTeam.Avatars[0].Position - AvatarControlled.Position;
			playerToGoalKeeper.y = 0f;

			float angle = Mathf.Acos(Vector3.Dot(playerToGoal.NormalizedSafe(), playerToGoalKeeper.NormalizedSafe())) * Mathf.Rad2Deg;
			float side = Vector3.Cross(playerToGoal.NormalizedSafe(), playerToGoalKeeper.NormalizedSafe()).y;
			// side becomes +1 or -1. If the keeper is exactly on the goal line of sight, the cross
			// product's y is 0, 0/0 gives NaN, and the code falls through to the non-negative
			// branches.
			side /= Mathf.Abs(side);

			float toleranceAngle = cone * 0.25f;
			float minAngle = 0f;
			float maxAngle = 0f;

			// Example with a cone of 40 (tolerance 10, half-cone 20): a keeper 25° away with side
			// < 0 gives (-25, 20). A keeper 5° away on that side gives, at random, (0, 20) or
			// (-20, -5). With side > 0 and 25°, the result is (-20, 25).
			if (side < 0f)
			{
				if (angle <= toleranceAngle)
				{
					float choice = UnityEngine.Random.Range(0f, 2f);
					if (choice <= 1f)
					{
						minAngle = 0f;
						maxAngle = cone * 0.5f;
					}
					else
					{
						minAngle = -cone * 0.5f;
						maxAngle = -angle;
					}
				}
				else
				{
					minAngle = -angle;
					maxAngle = cone * 0.5f;
				}
			}
			else if (angle <= toleranceAngle)
			{
				float choice = UnityEngine.Random.Range(0f, 2f);
				if (choice <= 1f)
				{
					minAngle = -cone * 0.5f;
					maxAngle = 0f;
				}
				else
				{
					minAngle = angle;
					maxAngle = cone * 0.5f;
				}
			}
			else
			{
				minAngle = -cone * 0.5f;
				maxAngle = angle;
			}
			
			return new Vector2(minAngle, maxAngle);
		}
		
		#endregion
		#endregion

		#region OLD ACTION
		/// <summary>
		/// Only an unlocked brain can be disabled here; the return value says whether it was.
		/// </summary>
		public bool TryDisable()
		{
			if (!Locked)
			{
				Enable = false;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// A missing key is logged and read as 0, which silently turns thresholds off or weights to
		/// zero. Keys must match the spelling used in CreateConstants and ModulateDifficulty
		/// exactly.
		/// </summary>
		public float GetConstant(string key)
		{
			if (m_Constants.ContainsKey(key))
			{
				return m_Constants[key];
			}
			
			Logger.LogRed("Error", "MissingAI Tweak Value : " + key);
			return 0;
		}
		
		/// <summary>
		/// For example, a base of 0.5 with modulate -0.5 at level 1 stores 0.25. The same key
		/// overwrites, so the last call wins.
		/// </summary>
		public void SetConstant(string key, float baseValue, float modulate, float level)
		{
			if (m_Constants.ContainsKey(key))
			{
				m_Constants[key] = baseValue * (1f + (modulate * level));
			}
			else
			{
				m_Constants.Add(key, baseValue * (1f + (modulate * level)));
			}
		}
		
		public void SetConstant(string key, float value)
		{
			if (m_Constants.ContainsKey(key))
			{
				m_Constants[key] = value;
			}
			else
			{
				m_Constants.Add(key, value);
			}
		}
		
		/// <summary>
		/// Messages go to the BallHolder channel while this avatar has the ball, otherwise to the
		/// AiAvatar channel with the team name, avatar name and post.
		/// </summary>
		public void Log(string outMessage)
		{
			if (AvatarControlled.HasTheBall())
			{
				Logger.Log("BallHolder", AvatarControlled.Team.TeamIdentifier + " " + AvatarControlled.Name + " " + outMessage);
			}
			else
			{
				Logger.Log("AiAvatar", AvatarControlled.Team.TeamName + " " + AvatarControlled.AvatarName + " " + m_AvatarControlled.Post.ToString() + " : " + outMessage);
			}
		}
		
		/// <summary>
		/// Writes the state list to the warning log, current state first, as the OnGUI panel also
		/// shows.
		/// </summary>
		public void Dump()
		{
			if (States != null)
			{
				Logger.LogYellow("WarnAI", AvatarControlled.Team.TeamName + " " + AvatarControlled.AvatarName + " " + m_AvatarControlled.Post.ToString());
				foreach (AvatarState state in States)
				{
					Logger.LogYellow("WarnAI", state.TypeNameClean);
				}
			}
		}
		
		#region SteerMethod
		
		/// <summary>
		/// The home seek steer is turned off through Replacment. Containment is left on, and the
		/// obstacle steer is not touched here.
		/// </summary>
		public void SteersOff()
		{
			m_DirectionSteer.Active = false;
			Replacment = false;
			m_SeekSteer.Active = false;
			m_FleeSteer.Active = false;
			m_ArrivalSteer.Active = false;
			m_PursuitSteer.Active = false;
			m_EvasionSteer.Active = false;
			m_AvoidanceSteer.Active = false;
			m_UnalignmentSteer.Active = false;
			Containment = true;
			
			AvatarControlled.Vehicle.LookEnabled = false;
		}
		
		#endregion
		
		#region Clocks
		public bool GetClock(EClockName key)
		{
			return GetClock(key.ToString());
		}
		
		public void ResetClock(EClockName key)
		{
			ResetClock(key.ToString());
		}
		#endregion
		
		/// <summary>
		/// Skips the SmoothDamp easing. m_HomePositionVelocity keeps its value for the next
		/// smoothing.
		/// </summary>
		public void SetInstantHomePosition()
		{
			m_HomePosition.position = m_TargetHomePosition;
		}
		
		/// <summary>
		/// Order matters. Targets are refreshed first, so UpdateCentering and UpdatePassing see the
		/// new list counts. UpdateClearing reads m_MarkedTime from the previous call because
		/// UpdateMarking runs later. UpdatePredictions runs last, so the sensed future positions
		/// used by targets, blocking and marking are one update old.
		/// </summary>
		public void UpdateAvatarsinformations(float deltaTime)
		{
			UpdatePassAndCenterTarget();
			UpdateCentering(deltaTime);
			UpdatePassing(deltaTime);
			UpdateShooting(deltaTime);
			UpdateClearing(deltaTime);
			UpdateBlocking(deltaTime);
			UpdateIntercepted(deltaTime);
			UpdateTackled(deltaTime);
			UpdateMarking(deltaTime);
			UpdatePredictions(deltaTime);
		}

		#region Special Skill
		/// <summary>
		/// True only while the team's special skill is enabled and this avatar is the AI ball
		/// holder. Each skill maps to one action kind; values not listed return false.
		/// </summary>
		public bool IsMySpecialSkill(EAction action)
		{
			if ( (Team.IsSpecialSkillEnabled()) && (AiBallHolder == this) )
			{
				switch (AvatarControlled.SpecialSkillAvailable())
				{
					case ETeam.IntentionalFoolers:
					case ETeam.PinkGang:
					case ETeam.Granates:
						return (action == EAction.Dribble);
					case ETeam.Tanneds:
					case ETeam.RollingPlayers:
					case ETeam.Stripped:
						return (action == EAction.Shoot);
					case ETeam.Unibrownies:
						return (action == EAction.Pass);
					
					case ETeam.Ultimate:
					case ETeam.Count:
					case ETeam.Common:
					case ETeam.Unibrownies_Test:
						Logger.LogYellow("Error", "It seems there is a problem with special skill : " + AvatarControlled.SpecialSkillAvailable().ToString());
						return false;
					default:
						return false;
				}
			}
			
			return false;
		}
		#endregion
		#region Actions

		#region Sprint

		/// <summary>
		/// Uses a speed factor of 1.5, above Run's 1, and restarts the Sprint clock.
		/// </summary>
		public void Sprint()
		{
			ResetClock(EClockName.Sprint.ToString());
			Log("Sprint");
			AvatarControlled.Vehicle.SetSpeed(1.5f);
		}
		#endregion

		#region Dribble 
		public void DontMove()
		{
			AvatarControlled.Vehicle.SetSpeed(0);
		}
		
		/// <summary>
		/// 0.05 keeps a small non-zero speed, so the vehicle can still turn. DontMove uses 0.
		/// </summary>
		public void JustTurnYourself()
		{
			AvatarControlled.Vehicle.SetSpeed(0.05f);
		}
		
		/// <summary>
		/// With atLeast, only a lower bound is set through SetMinSpeed; otherwise the speed is
		/// fixed. Walk, Trots and Run follow the same pattern.
		/// </summary>
		public void JustTurnYourself(bool atLeast)
		{
			if (atLeast)
			{
				AvatarControlled.Vehicle.SetMinSpeed(0.05f);
				return;
			}
			AvatarControlled.Vehicle.SetSpeed(0.05f);
		}
		
		public void Walk()
		{
			AvatarControlled.Vehicle.SetSpeed(GetConstant("WalkSpeed"));
		}
		
		public void Walk(bool atLeast)
		{
			if (atLeast)
			{
				AvatarControlled.Vehicle.SetMinSpeed(GetConstant("WalkSpeed"));
				return;
			}
			AvatarControlled.Vehicle.SetSpeed(GetConstant("WalkSpeed"));
		}
		
		public void Trots()
		{
			AvatarControlled.Vehicle.SetSpeed(GetConstant("TrotsSpeed"));
		}
		
		public void Trots(bool atLeast)
		{
			if (atLeast)
			{
				AvatarControlled.Vehicle.SetMinSpeed(GetConstant("TrotsSpeed"));
				return;
			}
			AvatarControlled.Vehicle.SetSpeed(GetConstant("TrotsSpeed"));
		}
		
		public void Run()
		{
			AvatarControlled.Vehicle.SetSpeed(1f);
		}
		
		public void Run(bool atLeast)
		{
			if (atLeast)
			{
				AvatarControlled.Vehicle.SetMinSpeed(1f);
				return;
			}
			AvatarControlled.Vehicle.SetSpeed(1f);
		}
		
		public void Dribble(Vector3 direction)
		{
			ResetClock(EClockName.Dribble);
			Log("Dribble");
			
			AvatarControlled.Dribble(direction);
		}
		#endregion

		#region Shoot

		/// <returns>cone</returns>
		public float PrepareShoot()
		{
			// Returns the random aim offset passed to the avatar, not the full cone.
			Log("PrepareShoot");
			
			Vector3 front; 
			Vector3 frontLeft; 
			Vector3 frontRight;
			float stepCone;
			
			float cone = AvatarControlled.ComputeShootCone(out front, out frontLeft, out frontRight, out stepCone);
			//AVATARS_Cone shoot offset between -cone/2 an cone/2
			cone = UnityEngine.Random.Range((-cone / (2 + GetConstant("Difficulty"))), (cone / (2 + GetConstant("Difficulty"))));

			//AVATARS_Shoot Power dependeant of surface
			float power = (OpponentGoal.Position - Position).magnitude * 2 / Field.FieldSize.x;
			// Power is the distance to the goal × 2 / field width, jittered by ±0.25 and clamped
			// to 0..1. For example, 10 units on a 40-wide field gives 0.5, then a value from 0.25
			// to 0.75.
			power = UnityEngine.Random.Range(power - 0.25f, power + 0.25f);
			power = Mathf.Clamp01(power);

			AvatarControlled.PrepareShoot(cone, power);
			
			return cone;
		}
		
		public void Shoot()
		{
			ResetClock(EClockName.Shoot.ToString());
			Log("Shoot");
			
			AvatarControlled.Shoot();
		}
		#endregion

		#region Tackle
		/// <summary>
		/// The direction is flattened to the ground and normalized before being passed on, so
		/// callers may pass any world vector.
		/// </summary>
		public void Tackle(Vector3 direction)
		{
			ResetClock(EClockName.Tackle.ToString());
			Log("Tackle");
			
			direction.y = 0;
			direction = direction.NormalizedSafe();
			AvatarControlled.Tackle(direction);
		}
		#endregion

		#region Pass
		/// <summary>
		/// Same power formula as PrepareShoot. The ±0.1 jitter and the clamp apply only outside a
		/// team phase. Inside a phase the power is exact and unclamped: 30 units on a 40-wide field
		/// gives 1.5.
		/// </summary>
		public virtual void PreparePass(AiAvatar target, bool isCenter)
		{
			float power = (target.Position - Position).magnitude * 2 / Field.FieldSize.x;
			
			if (!AiTeam.IsInPhase())
			{
				power = UnityEngine.Random.Range(power - 0.1f, power + 0.1f);
				power = Mathf.Clamp(power, 0f, 1f);
			}
			
			AvatarControlled.PreparePass(target.AvatarControlled, power, isCenter);
		}

		public void Pass()
		{
			ResetClock(EClockName.Pass.ToString());
			Log("Pass");
			AvatarControlled.Pass();
		}
		#endregion

		#region Clear
		/// <summary>
		/// A clear has no target: fixed power 0.9 with the center flag set. Clear then fires it
		/// through the same Pass call.
		/// </summary>
		public void PrepareClear()
		{
			AvatarControlled.PreparePass(null, 0.9f, true);
		}
		
		public void Clear()
		{
			ResetClock(EClockName.Clear.ToString());
			Log("Clear");
			AvatarControlled.Pass();
		}
		#endregion

		/// <summary>
		/// Distinct from MarkFoul(object[]): this overload makes the avatar perform the foul
		/// action, while the other requests the MarkFoul state.
		/// </summary>
		public void MarkFoul()
		{
			AvatarControlled.MarkTheFoul();
		}
		#endregion
		#region Predictions
		
		public float TimeSinceHasTheBall()	{ return m_BallHolderTime; }
		
		/// <summary>
		/// Could/Will predicates compare the signed timer with +threshold, Is predicates with
		/// -threshold. The thresholds differ: blocking uses BlockSenseTime for Could and SenseTime
		/// for Is, tackling uses TackleSenseTime, and WillBeMarked uses WillMarkedSenseTime.
		/// </summary>
		public bool CouldCenter()
		{
			return m_CenterTime > GetConstant("SenseTime");
		}
		
		public bool IsCentering()
		{
			return m_CenterTime < -GetConstant("SenseTime");
		}
		
		public bool CouldPass()
		{
			return m_PassTime > GetConstant("SenseTime");
		}
		
		public bool IsPassing()
		{
			return m_PassTime < -GetConstant("SenseTime");
		}
		
		public bool CouldShoot()
		{
			return m_ShootTime > GetConstant("SenseTime");
		}
		
		public bool IsShooting()
		{
			return m_ShootTime < -GetConstant("SenseTime");
		}
		
		public bool CouldClear()
		{
			return m_ClearTime > GetConstant("SenseTime");
		}
		
		public bool IsClearing()
		{
			return m_ClearTime < -GetConstant("SenseTime");
		}
		
		public bool CouldBeBlocked()
		{
			return m_BlockedTime > GetConstant("BlockSenseTime");
		}
		
		public bool IsBlocked()
		{
			return m_BlockedTime < -GetConstant("SenseTime");
		}
		
		public bool CouldBeIntercepted()
		{
			return m_InterceptedTime > GetConstant("SenseTime");
		}
		
		public bool IsIntercepted()
		{
			return m_InterceptedTime < -GetConstant("SenseTime");
		}
		
		public bool CouldBeTackled()
		{
			return m_TackledTime > GetConstant("TackleSenseTime");
		}
		
		public bool IsTackled()
		{
			return m_TackledTime < -GetConstant("TackleSenseTime");
		}
		
		public bool WillBeDemarked()
		{
			return m_DemarkedTime > GetConstant("SenseTime");
		}
		
		public bool IsDemarked()
		{
			return m_DemarkedTime < -GetConstant("SenseTime");
		}
		
		public bool WillBeMarked()
		{
			return m_MarkedTime > GetConstant("WillMarkedSenseTime");
		}
		
		public bool IsMarked()
		{
			return m_MarkedTime < -GetConstant("SenseTime");
		}
		
		public bool IsInIdle()
		{
			return m_IdleTime > GetConstant("SenseTime");
		}
		
		#endregion
		
		#endregion

		#region Method drivate
		/// <summary>
		/// Duplicates are skipped, so an avatar appears at most once per list.
		/// </summary>
		private void AddAvatarToTargetList(AiAvatar avatar, bool inCenterList)
		{
			if (inCenterList)
			{
				if (!m_CenterTargets.Contains(avatar))
				{
					m_CenterTargets.Add(avatar);
				}
			}
			else
			{
				if (!m_PassTargets.Contains(avatar))
				{
					m_PassTargets.Add(avatar);
				}
			}
		}
		
		/// <summary>
		/// Removing an avatar not in the list does nothing.
		/// </summary>
		private void RemoveAvatarToTargetList(AiAvatar avatar, bool inCenterList)
		{
			if (inCenterList)
			{
				m_CenterTargets.Remove(avatar);
			}
			else
			{
				m_PassTargets.Remove(avatar);
			}
		}

		private void UpdatePassAndCenterTarget()
		{
			float dt, dft;
			foreach(AiAvatar avatarAi in AiTeam.AvatarsAi)
			{
				// Skips itself by reference and also any avatar with the same name.
				if ((avatarAi.Equals(this)) || (AvatarControlled.Name == avatarAi.AvatarControlled.Name))
				{
					continue;
				}
                
				// Stunned or vanished teammates are removed from both lists, whatever their center
				// flag.
				if ((avatarAi.AvatarControlled.IsStunned()) || (avatarAi.AvatarControlled.IsVanished()))
				{
					RemoveAvatarToTargetList(avatarAi, avatarAi.SenseIsCenter);
					RemoveAvatarToTargetList(avatarAi, !avatarAi.SenseIsCenter);
					continue;
				}
				
				// Drops the teammate from the list opposite to its current center flag. The
				// branches below then decide membership in the matching list.
				RemoveAvatarToTargetList(avatarAi, !avatarAi.SenseIsCenter);
				
				// Both values are squared. PassMinDistance, PassMaxDistance and CenterMinDistance
				// are compared against them directly, so those constants must be given as squared
				// distances.
				dt = (avatarAi.Position - Position).sqrMagnitude;
				dft = (avatarAi.SenseFuturePosition - m_SenseFuturePosition).sqrMagnitude;
			
				// A teammate free now is kept only if it is not about to be marked and the lane is
				// clear now. For a center-sensed mate with PassMin 4, CenterMin 25 and PassMax
				// 100: dt 36 files it as a center target, dt 9 as a pass target, and dt 2 removes
				// it.
				if (avatarAi.IsDemarked())
				{
					if ((!avatarAi.WillBeMarked()) && (CanPassTo(avatarAi)))
					{
						if (avatarAi.SenseIsCenter)
						{
							if (dt < GetConstant("PassMaxDistance"))
							{
								if (dt > GetConstant("CenterMinDistance"))
								{
									AddAvatarToTargetList(avatarAi, true);
									continue;
								}
								if (dt > GetConstant("PassMinDistance"))
								{
									AddAvatarToTargetList(avatarAi, false);
									continue;
								}
							}
						}
						else if (dt.IsBetween(GetConstant("PassMinDistance"), GetConstant("PassMaxDistance")))
						{
							AddAvatarToTargetList(avatarAi, avatarAi.SenseIsCenter);
							continue;
						}
					}
					RemoveAvatarToTargetList(avatarAi, avatarAi.SenseIsCenter);
				}
				else if (avatarAi.WillBeDemarked())
				{
					// A teammate about to get free is judged on predicted positions and the future
					// lane. This branch only adds; it never removes.
					if (WillBeThePassPossibleBetween(avatarAi))
					{
						if (avatarAi.SenseIsCenter)
						{
							if (dft < GetConstant("PassMaxDistance"))
							{
								if (dft > GetConstant("CenterMinDistance"))
								{
									AddAvatarToTargetList(avatarAi, true);
								}
								else if (dft > GetConstant("PassMinDistance"))
								{
									AddAvatarToTargetList(avatarAi, false);
								}
							}
						}
						else if (dft.IsBetween(GetConstant("PassMinDistance"), GetConstant("PassMaxDistance")))
						{
							AddAvatarToTargetList(avatarAi, avatarAi.SenseIsCenter);
						}
					}
				}
				else if (avatarAi.IsMarked())
				{
					// A marked teammate is removed unless it will soon be free, its predicted
					// distance is in range and the future lane is clear. Teammates in none of
					// these three states keep their current membership.
					if (!avatarAi.WillBeDemarked())
					{
						RemoveAvatarToTargetList(avatarAi, avatarAi.SenseIsCenter);
					}
					else if (!dft.IsBetween(GetConstant("PassMinDistance"), GetConstant("PassMaxDistance")))
					{
						RemoveAvatarToTargetList(avatarAi, avatarAi.SenseIsCenter);
					}
					else if (!WillBeThePassPossibleBetween(avatarAi))
					{
						RemoveAvatarToTargetList(avatarAi, avatarAi.SenseIsCenter);
					}
				}
			}
		}

		private void UpdateCentering(float time)
		{
			// Runs only while holding the ball outside the opponent's center receive zone.
			// Elsewhere the timer is 0.
			if ((AvatarControlled.HasTheBall()) && (!OpponentGoal.IsInCenterReceiveZone(Position)))
			{
				if (AvatarControlled.IsCentering())
				{
					// Min(t - dt, 0) drops straight to the negative side: from 0.3 with dt 0.1 it
					// gives 0, then -0.1 on the next update.
					m_CenterTime = Mathf.Min(m_CenterTime - time, 0.0f);
				}
				else if (m_CenterTargets.Count != 0)
				{
					m_CenterTime = Mathf.Max(0.0f, m_CenterTime + time);
				}
				else
				{
					m_CenterTime = 0.0f;
				}
			}
			else
			{
				m_CenterTime = 0.0f;
			}
		}
		
		private void UpdatePassing(float time)
		{
			if (AvatarControlled.HasTheBall())
			{
				if (AvatarControlled.IsPassing())
				{
					m_PassTime = Mathf.Min(m_PassTime - time, 0.0f);
				}
				else if (m_PassTargets.Count != 0)
				{
					m_PassTime = Mathf.Max(0.0f, m_PassTime + time);
				}
				else
				{
					m_PassTime = 0.0f;
				}
			}
			else
			{
				m_PassTime = 0.0f;
			}
		}
		
		private void UpdateShooting(float time)
		{
			// Kickoff zeroes the timer, but the branches below still run in the same call and can
			// move it again. Unlike passing, this timer does not require the ball.
			if ((AiTeam.CurrentPhase == EGamePhase.KickOff) || (AiTeam.CurrentPhase == EGamePhase.KickOffVersus))
			{
				m_ShootTime = 0;
			}
			
			if (AvatarControlled.IsShooting())
			{
				m_ShootTime = Mathf.Min(m_ShootTime - time, 0.0f);
			}
			else if (Team.IsLeftSide)
			{
				// Shots are considered only past a quarter-width line toward the opponent: x > -10
				// for a left-side team on a 40-wide field, x < 10 for the other side. The window
				// width must also exceed ShootConeMin.
				if (Position.x > -Field.FieldSize.x / 4f)
				{
					Vector2 angle = ComputeShootDirection();
					
					if (angle.y - angle.x > GetConstant("ShootConeMin"))
					{
						m_ShootTime = Mathf.Max(0.0f, m_ShootTime + time);
					}
					else
					{
						m_ShootTime = 0.0f;
					}
				}
				else
				{
					m_ShootTime = 0.0f;
				}
			}
			else if (Position.x < Field.FieldSize.x / 4f)
			{
				Vector2 angle = ComputeShootDirection();
				
				
				if (angle.y - angle.x > GetConstant("ShootConeMin"))
				{
					m_ShootTime = Mathf.Max(0.0f, m_ShootTime + time);
				}
				else
				{
					m_ShootTime = 0.0f;
				}
			}
			else
			{
				m_ShootTime = 0.0f;
			}
		}
		
		private void UpdateClearing(float time)
		{
			if (AvatarControlled.HasTheBall())
			{
				if (AvatarControlled.IsClearing())
				{
					m_ClearTime = Mathf.Min(m_ClearTime - time, 0.0f);
				}
				else if ((m_MarkedTime > 0) && (m_ShootTime + m_PassTime + m_CenterTime == 0))
				{
					// Grows only while marking is approaching (m_MarkedTime > 0) and the shoot,
					// pass and center timers are all exactly 0.
					m_ClearTime = Mathf.Max(0.0f, m_ClearTime + time);
				}
				else
				{
					m_ClearTime = 0.0f;
				}
			}
			else
			{
				m_ClearTime = 0.0f;
			}
		}
		
		private void UpdateBlocking(float time)
		{
			// Checked only with the ball and farther than OverFlowSafeDist along x from the
			// opponent goal. Enemies are scanned nearest first, and the first match decides the
			// result.
			if ((AvatarControlled.HasTheBall()) && (Mathf.Abs(OpponentGoal.Position.x - Position.x) > GetConstant("OverFlowSafeDist")))
			{
				foreach (KeyValuePair<int, AiAvatar> pair in ClosestEnnemies)
				{
					// An enemy already within marking distance and ahead counts as blocking now:
					// the timer goes negative and that enemy becomes the overflow target.
					if ((pair.Key < GetConstant("SqrMarkingDistance")) && (AvatarControlled.Vehicle.isAhead(pair.Value.Position)))
					{
						m_OverFlowTarget = pair.Value;
						m_BlockedTime = Mathf.Min(m_BlockedTime - time, 0.0f);
						return;
					}
					
					// Otherwise an enemy blocks soon if its predicted position is near this
					// avatar's predicted position and lies within about 45° of its predicted
					// motion (dot of unit vectors > 0.707 ≈ cos 45°).
					float dt = (pair.Value.SenseFuturePosition - m_SenseFuturePosition).sqrMagnitude;
					if ((dt < GetConstant("SqrMarkingDistance"))
						&& (Vector3.Dot((m_SenseFuturePosition - AvatarControlled.Position).NormalizedSafe(),
						               (pair.Value.SenseFuturePosition - m_SenseFuturePosition).NormalizedSafe()) > 0.707f))
					{
						m_OverFlowTarget = pair.Value;
						m_BlockedTime = Mathf.Max(0.0f, m_BlockedTime + time);
						return;
					}
				}
			}
			
			m_OverFlowTarget = null;
			m_BlockedTime = 0.0f;
		}
		
		/// <summary>
		/// Sert au ball holder !
		/// </summary>
		/// <param name="time">Time.</param>
		private void UpdateIntercepted(float time)
		{
			// ballPosition is this holder's own predicted position, standing in for where the ball
			// will be.
			Vector3 ballPosition = AvatarControlled.Vehicle.PredictFuturePosition(GetConstant("SensePredictionTime"));
			if (AvatarControlled.HasTheBall())
			{
				foreach (KeyValuePair<int, AiAvatar> pair in ClosestEnnemies)
				{
					// A near enemy counts as intercepting now only if it sits toward the attacking
					// direction: larger x for a left-side team, smaller x otherwise. A near enemy
					// behind falls through to the predicted check.
					if (pair.Key < GetConstant("SqrInterceptionDistance"))
					{
						if (Team.IsLeftSide)
						{
							if (pair.Value.Position.x > Position.x)
							{
								m_InterceptedTime = Mathf.Min(m_InterceptedTime - time, 0.0f);
								return;
							}
						}
						else if (pair.Value.Position.x < Position.x)
						{
							m_InterceptedTime = Mathf.Min(m_InterceptedTime - time, 0.0f);
							return;
						}
					}
					
					Vector3 playerPosition = pair.Value.SenseFuturePosition;
					float dt = (ballPosition - playerPosition).sqrMagnitude;
					if (dt < GetConstant("SqrInterceptionDistance"))
					{
						if (Team.IsLeftSide)
						{
							if (playerPosition.x > ballPosition.x)
							{
								m_InterceptedTime = Mathf.Max(0.0f, m_InterceptedTime + time);
								return;
							}
						}
						else if (playerPosition.x < ballPosition.x)
						{
							m_InterceptedTime = Mathf.Max(0.0f, m_InterceptedTime + time);
							return;
						}
					}
				}
			}
			m_InterceptedTime = 0.0f;
		}
		
		private void UpdateTackled(float time)
		{
			if (AvatarControlled.HasTheBall())
			{
				foreach (KeyValuePair<int, AiAvatar> pair in ClosestEnnemies)
				{
					// Only enemies whose vehicle reports this avatar as ahead are considered. An
					// active tackle sets the timer negative; otherwise being within
					// StartTacklingDist (a squared key) sets it positive.
					if (pair.Value.AvatarControlled.Vehicle.isAhead(Position))
					{
						if (pair.Value.AvatarControlled.IsTackling())
						{
							m_TackledTime = Mathf.Min(m_TackledTime - time, 0.0f);
							m_Tackler = pair.Value;
							return;
						}
						if (pair.Key < GetConstant("StartTacklingDist"))
						{
							m_TackledTime = Mathf.Max(0.0f, m_TackledTime + time);
							m_Tackler = pair.Value;
							return;
						}
					}
				}
			}
			m_TackledTime = 0.0f;
		}

		private void UpdateMarking(float time)
		{
			// With no enemies both marking timers keep their previous values.
			if (ClosestEnnemies == null || ClosestEnnemies.Count == 0)
			{
				return;
			}

			// Keys[0] and ClosestEnnemy come from the same first entry, the nearest enemy. Both
			// timers use SqrMarkingDistance as the threshold.
			float sqrDistance = ClosestEnnemies.Keys[0];
			float predictedSqrDistance = (AvatarControlled.Vehicle.PredictFuturePosition(GetConstant("SensePredictionTime")) - ClosestEnnemy.AvatarControlled.Vehicle.PredictFuturePosition(GetConstant("SensePredictionTime"))).sqrMagnitude;
			
			// Beyond the threshold the avatar is free, so m_DemarkedTime goes negative. For
			// example, with a threshold of 9, a nearest key of 16 and a predicted 4, it is free
			// now and WillBeMarked starts counting up.
			if (sqrDistance > GetConstant("SqrMarkingDistance"))
			{
				m_DemarkedTime = Mathf.Min(m_DemarkedTime - time, 0.0f);
				if (predictedSqrDistance < GetConstant("SqrMarkingDistance"))
				{
					m_MarkedTime = Mathf.Max(0.0f, m_MarkedTime + time);
				}
				else
				{
					m_MarkedTime = 0.0f;
				}
			}
			else
			{
				// Within the threshold the avatar is marked now. m_DemarkedTime rises only if the
				// predicted distance opens past the threshold.
				m_MarkedTime = Mathf.Min(m_MarkedTime - time, 0.0f);
				if (predictedSqrDistance > GetConstant("SqrMarkingDistance"))
				{
					m_DemarkedTime = Mathf.Max(0.0f, m_DemarkedTime + time);
				}
				else
				{
					m_DemarkedTime = 0.0f;
				}
			}
		}
		
		private void UpdatePredictions(float time)
		{
			if (AiBallHolder == this)
			{
				// Accumulates only while this brain is the AI ball holder. MustActiveSpecialSkill
				// needs more than 1 s of it, and DribbleSpecialSkillCondition cycles on it.
				m_BallHolderTime += time;
			}
			else
			{
				m_BallHolderTime = 0;
			}
			
			m_SenseFuturePosition = AvatarControlled.Vehicle.PredictFuturePosition(GetConstant("SensePredictionTime"));
			
			// Both branches of the outer test give the same result: the flag equals whether the
			// predicted position lies in the center receive zone.
			if (OpponentGoal.IsInCenterReceiveZone(Position))
			{
				if (OpponentGoal.IsInCenterReceiveZone(m_SenseFuturePosition))
				{
					m_SenseIsCenter = true;
				}
				else
				{
					m_SenseIsCenter = false;
				}
			}
			else
			{
				if (OpponentGoal.IsInCenterReceiveZone(m_SenseFuturePosition))
				{
					m_SenseIsCenter = true;
				}
				else
				{
					m_SenseIsCenter = false;
				}
			}

			// Idle time grows while speed is approximately zero and resets on any movement.
			// IsInIdle compares it with SenseTime.
			if (Matht.MoreOrLessEquals(AvatarControlled.Vehicle.Speed, 0))
			{
				m_IdleTime += time;
			}
			else
			{
				m_IdleTime = 0;
			}
		}
		#endregion

		#region Gizmos drivate
		private void DisplayHomePosition()
		{
			// Green while the home seek steer is active, red otherwise, with a line from the
			// smoothed home position to the avatar.
			if (Replacment)
			{
				Gizmos.color = Color.green;	
			}
			else
			{
				Gizmos.color = Color.red;	
			}
			Gizmos.DrawCube(HomePosition, new Vector3(0.1f, 3.5f, 0.1f));
			Gizmos.DrawLine(HomePosition, Position);
		}
		
		/// <summary>
		/// Each stat is drawn as a horizontal bar whose length is the stat value, stacked at the
		/// same heights as the OnGUI labels.
		/// </summary>
		private void DisplayAvatarStats()
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(Position + Vector3.up * 0.2f, Position + Vector3.up * 0.2f + Vector3.right * AvatarControlled.Stats.Tiredness);
			Gizmos.color = Color.cyan;
			Gizmos.DrawLine(Position + Vector3.up * 0.4f, Position + Vector3.up * 0.4f + Vector3.right * AvatarControlled.Stats.Teamplay);
			Gizmos.color = Color.magenta;
			Gizmos.DrawLine(Position + Vector3.up * 0.6f, Position + Vector3.up * 0.6f + Vector3.right * AvatarControlled.Stats.Moral);
			Gizmos.color = Color.green;
			Gizmos.DrawLine(Position + Vector3.up * 0.8f, Position + Vector3.up * 0.8f + Vector3.right * AvatarControlled.Stats.Efficienty);
			Gizmos.color = Color.red;
			Gizmos.DrawLine(Position + Vector3.up, Position + Vector3.up + Vector3.right * AvatarControlled.Stats.Aggressivity);
		}
		
		/// <summary>
		/// Sphere radius tells which fact holds: 0.5 when the team has the ball, 1 when this avatar
		/// has it, 1.5 when it is the AI ball holder. Colour shows whether anyone holds it.
		/// </summary>
		private void AvatarShowHasTheBall()
		{
			if (BallHolder == null)
			{
				Gizmos.color = Color.red;	
			}
			else
			{
				Gizmos.color = Color.green;	
			}
			
			if (AvatarControlled.Team.HasTheBall())
			{
				Gizmos.DrawWireSphere(Position, 0.5f);
			}
			
			if (AvatarControlled.HasTheBall())
			{
				Gizmos.DrawWireSphere(Position, 1f);
			}
			
			if (AiBallHolder == this)
			{
				Gizmos.DrawWireSphere(Position, 1.5f);
			}
		}
		
		private void DisplayAvatarStateGizmos()
		{
			if (CurrentState != null)
			{
				((AvatarState)CurrentState).OnDrawGizmos();
			}
		}
		
		private void DisplayAvatarInformations()
		{
			Vector3 height = new Vector3(0f, 0.5f, 0f);
			if (Team.HasTheBall() || AiTeam.ActionInProgress)
			{
				if (m_MarkedTime < 0)
				{
					Gizmos.color = Color.yellow;
					// Cube size is the timer's fraction of SenseTime, clamped to 0..1, so it
					// reaches full size exactly when the matching predicate would turn true.
					Gizmos.DrawWireCube(Position + height, Vector3.one * Mathf.Clamp01(-m_MarkedTime / GetConstant("SenseTime")));
				}
				else if (m_MarkedTime > 0)
				{
					Gizmos.color = Color.red;
					Gizmos.DrawWireCube(Position + height, Vector3.one * Mathf.Clamp01(m_MarkedTime / GetConstant("SenseTime")));
				}
				
				if (m_DemarkedTime < 0)
				{
					Gizmos.color = Color.yellow;
					Gizmos.DrawWireSphere(Position + height, 0.5f * Mathf.Clamp01(-m_DemarkedTime / GetConstant("SenseTime")));
				}
				else if (m_DemarkedTime > 0)
				{
					Gizmos.color = Color.green;
					Gizmos.DrawWireSphere(Position + height, 0.5f * Mathf.Clamp01(m_DemarkedTime / GetConstant("SenseTime")));
				}
			}
			
			if (m_ShootTime < 0)
			{
				Gizmos.color = Color.Lerp(Color.yellow, Color.red, - m_ShootTime / GetConstant("SenseTime"));
				GizmosTools.DrawArrow(Position + height, OpponentGoal.Position + height);
			}
			else if (m_ShootTime > 0)
			{
				Gizmos.color = Color.yellow;
				GizmosTools.DrawArrow(Position + height, Vector3.Lerp(Position + height, OpponentGoal.Position + height, m_ShootTime / GetConstant("SenseTime")));
			}
			
			if (AvatarControlled == BallHolder)
			{
				if (m_PassTime > 0)
				{
					foreach (AiAvatar target in m_PassTargets)
					{
						Gizmos.color = Color.blue;
						GizmosTools.DrawArrow(1, Position + height, Vector3.Lerp(Position + height, target.Position + height, m_PassTime / GetConstant("SenseTime")), 0.2f);
					}
				}
				
				if (m_CenterTime > 0)
				{
					foreach (AiAvatar target in m_CenterTargets)
					{
						Gizmos.color = Color.cyan;
						GizmosTools.DrawArrow(1, Position + height, Vector3.Lerp(Position + height, target.Position + height, m_CenterTime / GetConstant("SenseTime")), 0.2f);
					}
				}
				
				// A non-zero m_BlockedTime is only ever set together with m_OverFlowTarget, so the
				// dereference holds whenever this branch runs.
				if (m_BlockedTime < 0)
				{
					Gizmos.color = Color.Lerp(Color.red, Color.yellow, 0.5f);
					GizmosTools.DrawArrow(1, Position + height, Vector3.Lerp(Position + height, m_OverFlowTarget.Position + height, - m_BlockedTime / GetConstant("BlockSenseTime")), 0.2f);
				}
				else if (m_BlockedTime > 0)
				{
					Gizmos.color = Color.yellow;
					GizmosTools.DrawArrow(1, Position + height, Vector3.Lerp(Position + height, m_OverFlowTarget.Position + height, m_BlockedTime / GetConstant("SenseTime")), 0.2f);
				}
				
				// m_TackledTime is made non-zero only in the same step that assigns m_Tackler.
				if (m_TackledTime < 0)
				{
					Gizmos.color = Color.red;
					GizmosTools.DrawArrow(1, Vector3.Lerp(m_Tackler.Position + height, Position + height, -m_TackledTime / GetConstant("SenseTime")), Position + height, 0.2f);
				}
				else if (m_TackledTime > 0)
				{
					Gizmos.color = Color.Lerp(Color.red, Color.yellow, 0.5f);
					GizmosTools.DrawArrow(1, Vector3.Lerp(m_Tackler.Position + height, Position + height, m_TackledTime / GetConstant("SenseTime")), Position + height, 0.2f);
				}
			}
		}
		
		private void DisplayAvatarFSM()
		{
			if (DataTable.Avatars[DebugComponent_AI.DisplayAvatarFSM] == AvatarControlled)
			{
				Gizmos.DrawWireSphere(Position, 1f);
			}
		}
		#endregion
		
		#region Special Skill
		protected void InflateAvatarBehaviour(ETeam specialSkill)
		{
			IAvatar[] avatars = AvatarControlled.Team.Avatars;
			// Every non-goalkeeper of this avatar's team gets the decorator, this avatar included.
			foreach (IAvatar avatar in avatars)
			{
				if (avatar.IsGoalKeeper())
				{
					continue;
				}
				
				switch (specialSkill)
				{
					case ETeam.EasternIceCubes:
						avatar.DecorateBehaviour(AvatarDecoratorEasternIceCubesSS.Builder.Instance);
						break;
					case ETeam.Granates:
						avatar.DecorateBehaviour(AvatarDecoratorGranatesSS.Builder.Instance);
						break;
					case ETeam.IntentionalFoolers:
						avatar.DecorateBehaviour(AvatarDecoratorIntentionalFoolersSS.Builder.Instance);
						break;
					case ETeam.PinkGang:
						avatar.DecorateBehaviour(AvatarDecoratorPinkGangSS.Builder.Instance);
						break;
					case ETeam.RollingPlayers:
						avatar.DecorateBehaviour(AvatarDecoratorRollingPlayersSS.Builder.Instance);
						break;
					case ETeam.Stripped:
						avatar.DecorateBehaviour(AvatarDecoratorStrippedSS.Builder.Instance);
						break;
					case ETeam.Tanneds:
						avatar.DecorateBehaviour(AvatarDecoratorTannedsSS.Builder.Instance);
						break;
					case ETeam.Unibrownies:
						avatar.DecorateBehaviour(AvatarDecoratorUnibrowniesSS.Builder.Instance);
						break;
					
					case ETeam.Ultimate:
					case ETeam.Count:
					case ETeam.Common:
					case ETeam.Unibrownies_Test:
						Logger.LogYellow("Error", "It seems there is a problem with special skill : " + specialSkill.ToString());
						break;
				}
			}
		}
		
		private void SpecialSkillShootRequest()
		{
			if (Team.CanActiveSpecialSkill())
			{
				switch (AvatarControlled.SpecialSkillAvailable())
				{
					case ETeam.Stripped:
					case ETeam.RollingPlayers:
					case ETeam.Tanneds:
						// Gives a 75% chance per call to fire the shot skill, with the same
						// goalkeeper-holder exclusion as Update.
						if (UnityEngine.Random.value < 0.75f)
						{
							bool condition = true;
							if ( (DataTable.BallHolder != null) && (DataTable.BallHolder.IsGoalKeeper()) )
							{
								condition = false;
							}
							if (condition)
							{
								InflateAvatarBehaviour(AvatarControlled.SpecialSkillAvailable());
								Team.ActiveSpecialSkill();
								AvatarControlled.PrepareSpecialSkillAction();
							}
						}
						break;
				}
			}
		}
		
		private bool MustActiveSpecialSkill()
		{
			// Requires a team that can activate the skill, this brain holding the ball as a
			// non-goalkeeper, and more than 1 s of possession.
			if ( (Team.CanActiveSpecialSkill()) && (AiBallHolder == this) && (!IsGoal) && (m_BallHolderTime > 1f) )
			{
				switch (AvatarControlled.SpecialSkillAvailable())
				{
					case ETeam.Granates:
						return GranatesSpecialSkillCondition();
					case ETeam.EasternIceCubes:
					case ETeam.IntentionalFoolers:
					case ETeam.PinkGang:
						return DribbleSpecialSkillCondition();
					case ETeam.Stripped:
					case ETeam.RollingPlayers:
					case ETeam.Tanneds:
						return ShootSpecialSkillCondition();
					case ETeam.Unibrownies:
						return PassSpecialSkillCondition();
						
					case ETeam.Ultimate:
					case ETeam.Count:
					case ETeam.Common:
					case ETeam.Unibrownies_Test:
						Logger.LogYellow("Error", "It seems there is a problem with special skill : " + AvatarControlled.SpecialSkillAvailable().ToString());
						return false;
					// Any skill value not listed above returns true.
					default:
						return true;
				}
			}
			return false;
		}
		
		private bool GranatesSpecialSkillCondition()
		{
			// Compares only the signs of the ball's x and the own goal's x, i.e. whether both lie
			// on the same side of x = 0.
			bool inTheBackOfGoalKeeper = (Mathf.Sign(Ball.Position.x) == Mathf.Sign(Goal.Position.x) );
			
			//ball in the back of goal keeper
			if ( (DribbleSpecialSkillCondition()) && (inTheBackOfGoalKeeper) )
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		
		private bool DribbleSpecialSkillCondition()
		{
			//bh already done something with ball ( need a time over bhHolder)
			if ( (IsIntercepted() || IsBlocked())
				|| (CouldBeIntercepted() || CouldBeBlocked()) )
			{
				// True during the last third of each 1.5 s cycle of possession: 1.2 s gives true,
				// 1.6 s gives 0.1 and false, 2.7 s gives 1.2 and true.
				if (TimeSinceHasTheBall() % 1.5f > 1f) {
					return true;
				}
			}
			return false;
		}
		
		private bool ShootSpecialSkillCondition()
		{
			// Fires when the holder is outside goal range, has no shot opportunity, and the ball
			// is on the opposite side of x = 0 from the own goal.
			bool inTheBackOfGoalKeeper = (Mathf.Sign(Ball.Position.x) == Mathf.Sign(Goal.Position.x) );
			//le joueur ne peut pas tirer dans le but
			//le joueur a la balle dans le dos de la goalkeeper
			if ( (!IsInGoalRange())  && (!CouldShoot()) && (!inTheBackOfGoalKeeper))
			{
				return true;
			}
			return false;
		}
		
		private bool PassSpecialSkillCondition()
		{
			// Fires when the holder is marked or about to be, and a pass opportunity has persisted
			// past SenseTime.
			if (IsMarked() || WillBeMarked())
			{
				if (CouldPass())
				{
					return true;
				}
			}
			return false;
		}
		#endregion
		
		private void CreateAllSteers()
		{
			// The home marker is a separate GameObject under the avatar's parent.
			// worldPositionStays false keeps its local transform.
			GameObject homeObject = new GameObject(AvatarControlled.AvatarName + " Home");
			m_HomePosition = homeObject.transform;
			m_HomePosition.SetParent(AvatarControlled.Transform.parent, false);
			
			// The home seek stops within a squared distance of 0.5 (about 0.71 units), deactivates
			// itself on arrival and pulls at half the base weight.
			m_HomePositionSteer = AvatarControlled.GameObject.AddComponent<SteerForSeek>();
			m_HomePositionSteer.TargetTransform = m_HomePosition;
			m_HomePositionSteer.SqrCatchDistance = 0.5f;
			m_HomePositionSteer.DoesDeactive = true;
			m_HomePositionSteer.Weight = 0.5f * GetConstant("ForceBaseWeight");
			
			m_DirectionSteer = AvatarControlled.GameObject.AddComponent<SteerForDirection>();
			m_DirectionSteer.Weight = GetConstant("ForceBaseWeight");

			m_SeekSteer = AvatarControlled.GameObject.AddComponent<SteerForSeek>();
			m_SeekSteer.Weight = GetConstant("ForceBaseWeight");

			m_FleeSteer = AvatarControlled.GameObject.AddComponent<SteerForFlee>();
			m_FleeSteer.Weight = GetConstant("ForceBaseWeight");

			m_PursuitSteer = AvatarControlled.GameObject.AddComponent<SteerForPursuit>();
			m_PursuitSteer.Weight = GetConstant("ForceBaseWeight");

			m_EvasionSteer = AvatarControlled.GameObject.AddComponent<SteerForEvasion>();
			m_EvasionSteer.Weight = GetConstant("ForceBaseWeight");

			// Collision avoidance pulls at half weight and looks 0.25 s ahead.
			m_AvoidanceSteer = AvatarControlled.GameObject.AddComponent<SteerForCollisionAvoidance>();
			m_AvoidanceSteer.Weight = GetConstant("ForceBaseWeight") * 0.5f;
			m_AvoidanceSteer.PredictionTime = 0.25f;
			m_AvoidanceSteer.SafeDistance = 1.0f;

			m_UnalignmentSteer = AvatarControlled.GameObject.AddComponent<SteerForUnalignment>();
			m_UnalignmentSteer.PredictionTime = 0.5f;
			m_UnalignmentSteer.Weight = GetConstant("ForceBaseWeight");

			m_ArrivalSteer = AvatarControlled.GameObject.AddComponent<SteerForArrival>();
			m_ArrivalSteer.Weight = GetConstant("ForceBaseWeight");

			// Containment and obstacle avoidance get three times the base weight, so they win over
			// the other steers when they conflict. Containment keeps the avatar inside the field
			// bounds with a 0.05 margin.
			m_ContainmentSteer = AvatarControlled.GameObject.AddComponent<SteerForContainment>();
			m_ContainmentSteer.MinBounds = Field.BottomLeftBound;
			m_ContainmentSteer.MaxBounds = Field.TopRightBound;
			m_ContainmentSteer.Margin = .05f;
			m_ContainmentSteer.Weight = GetConstant("ForceBaseWeight") * 3;
			m_ContainmentSteer.Active = true;

			m_ObstacleSteer = AvatarControlled.GameObject.AddComponent<SteerForSphericalObstacleAvoidance>();
			m_ObstacleSteer.Weight = GetConstant("ForceBaseWeight") * 3;
			m_ObstacleSteer.PredictionTime = 0.25f;
			m_ObstacleSteer.Active = true;
			m_ObstacleSteer.Tick.Mode = UpdateController.EControllerMode.Framerate;
			// Obstacle avoidance ticks 15 times a second.
			m_ObstacleSteer.Tick.Parameter = 15;
			m_ObstacleSteer.TestedLayers = 1 << 20;//wall
			
			// GetOrAddComponent reuses an existing radar on the GameObject instead of adding a
			// second one.
			m_Radar = AvatarControlled.GameObject.GetOrAddComponent<RadarFB>();
			m_Radar.Avatar = AvatarControlled;
		}
		
		protected void AddClock(EClockName name, float clock)
		{
			AddClock(name.ToString(), clock);
		}
		
		/// <summary>
		/// Compares squared distances, so no square root is needed.
		/// </summary>
		protected bool IsInGoalRange()
		{
			if ((Position - OpponentGoal.Position).sqrMagnitude < GetConstant("SqrGoalRangeDistance"))
			{
				return true;
			}
			return false;
		}
		#endregion

		#region Property

		#region Property ControlledStates
				
		public AiTeam AiTeam
		{
			get { return m_AiTeam; }
			set { m_AiTeam = value; }
		}
		
		/// <summary>
		/// Casts the base class's data table to this game's DataTable type.
		/// </summary>
		public new DataTable DataTable
		{
			get { return (DataTable)m_DataTable; }
		}
		
		public Foosball.Field.IField Field
		{
			get { return DataTable.Field; }
		}

		public Foosball.Ball.IBall Ball
		{
			get { return DataTable.Ball; }
		}

		/// <summary>
		/// The avatar's own team goal, as opposed to OpponentGoal.
		/// </summary>
		public Foosball.Field.GoalFB Goal
		{
			get { return Team.OwnGoal; }
		}
		
		public ITeam Team
		{
			get { return m_AvatarControlled.Team; }
		}

		public ITeam OpponentTeam
		{
			get { return Team.OpponentTeam; }
		}

		public Foosball.Field.GoalFB OpponentGoal
		{
			get { return Team.OpponentGoal; }
		}

		public IAvatar BallHolder
		{
			get { return DataTable.BallHolder; }
		}

		public AiAvatar AiBallHolder
		{
			get { return DataTable.AiBallHolder; }
		}
		
		/// <summary>
		/// Turning on activates the home seek only if the avatar is farther than its catch distance
		/// (squared 0.5). Turning off always deactivates it.
		/// </summary>
		public bool Replacment {
			get { return m_HomePositionSteer.Active; }
			set {
				if (value) {
					if ((m_HomePosition.position - Position).sqrMagnitude > m_HomePositionSteer.SqrCatchDistance) {
						m_HomePositionSteer.Active = true;
					}
				} else {
					m_HomePositionSteer.Active = false;
				}
			}
		}
		
		public bool Containment
		{
			get { return m_ContainmentSteer.Active; }
			set { m_ContainmentSteer.Active = value;}
		}

		public bool Avoidance
		{
			get { return m_AvoidanceSteer.Active; }
			set { m_AvoidanceSteer.Active = value; }
		}

		public RadarFB.EFilterMask AvoidMask
		{
			get { return m_Radar.FilterMask; }
			set { m_Radar.FilterMask = value; }
		}

		public SteerForDirection DirectionSteer
		{
			get { return m_DirectionSteer; }
		}

		public SteerForSeek SeekSteer
		{
			get { return m_SeekSteer;}
		}

		public SteerForFlee FleeSteer
		{
			get { return m_FleeSteer; }
		}

		public SteerForArrival ArrivalSteer
		{
			get { return m_ArrivalSteer; }
		}
		
		public SteerForPursuit PursuitSteer
		{
			get { return m_PursuitSteer; }
		}
		
		public SteerForEvasion EvasionSteer
		{
			get { return m_EvasionSteer; }
		}
		
		public SteerForUnalignment UnalignmentSteer
		{
			get { return m_UnalignmentSteer; }
		}
		
		public SteerForSphericalObstacleAvoidance ObstacleSteer
		{
			get { return m_ObstacleSteer; }
		}
		#endregion

		#region new Ai Architecture
		public bool LockedByEvent
		{
			get { return m_LockedByEvent; }
			set { m_LockedByEvent = value; }
		}

		public bool LockedByTeam
		{
			get { return m_LockedByTeam; }
			set { m_LockedByTeam = value; }
		}
		
		/// <summary>
		/// True while either lock is held.
		/// </summary>
		public bool Locked
		{
			get { return (m_LockedByEvent || m_LockedByTeam); }
		}

		public bool IsGoal
		{
			get { return m_IsGoal; }
		}
		#endregion
		public Vector3 Position
		{
			get { return AvatarControlled.Position; }
		}

		public ESide CurrentLSide
		{
			get { return m_CurrentLSide; }
			set { m_CurrentLSide = value; }
		}
		
		public ESide CurrentVSide
		{
			get { return m_CurrentVSide; }
			set { m_CurrentVSide = value; }
		}
		
		/// <summary>
		/// It's a watch out. Use HomePositionObj.position for SmoothTime.
		/// </summary>
		public Vector3 TargetHomePosition
		{
			get { return m_TargetHomePosition.NoY(); }
		}
		
		public Vector3 HomePosition
		{
			// Get and set are asymmetric: the getter returns the smoothed transform position, the
			// setter stores the target. A read straight after a write returns the old position
			// until Update moves it or SetInstantHomePosition is called.
			get { return m_HomePosition.position.NoY(); }
			set { m_TargetHomePosition = value.NoY(); }
		}
		
		public Transform HomePositionObj
		{
			get { return m_HomePosition; }
		}

		public AiAvatar ClosestEnnemy
		{
			get
			{
				// Null when the list is null or empty. Callers that dereference it, such as
				// Demarking, need at least one enemy.
				if ((m_ClosestEnnemies != null) && (m_ClosestEnnemies.Count > 0))
				{
					return m_ClosestEnnemies.Values[0];
				}
				return null;
			}
		}
		
		public SortedList<int, AiAvatar> ClosestEnnemies
		{
			// Replacing the list swaps the whole collection that the blocking, interception,
			// tackle and marking scans read.
			get { return m_ClosestEnnemies; }
			set { m_ClosestEnnemies = value; }
		}

		public AiAvatar ClosestFriend
		{
			get
			{
				if ((m_ClosestFriends != null) && (m_ClosestFriends.Count > 0))
				{
					return m_ClosestFriends.Values[0];
				}
				return null;
			}
		}
		
		public SortedList<int, AiAvatar> ClosestFriends
		{
			get { return m_ClosestFriends; }
			set { m_ClosestFriends = value; }
		}
		
		public List<AiAvatar> PassTargets
		{
			get { return m_PassTargets; }
		}
		
		
		public List<AiAvatar> CenterTargets
		{
			get { return m_CenterTargets; }
		}

		public AiAvatar OverFlowTarget
		{
			get { return m_OverFlowTarget; }
		}
		
		public AiAvatar Tackler
		{
			get { return m_Tackler; }
		}
		#endregion

		#region Sense properties

		public Vector3 SenseFuturePosition
		{
			get { return m_SenseFuturePosition; }
		}

		public bool SenseIsCenter
		{
			get { return m_SenseIsCenter; }
		}

		#endregion

		#region Observer
		public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{
		}

		public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{
		}

		public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
		{
			// OnAction is what gets registered, so action events reach the current state through
			// it.
			observableObject.RegisterToEvent(this, OnAction);
		}

		public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.UnregisterFromEvent(this, OnAction);
		}

		protected virtual void OnAction(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
		{
			// Only End notifications are handled; start and other phases are dropped.
			if (evt.m_Time != AvatarActionEvent.ETime.End)
			{
				return;
			}

			switch (evt.m_Action)
			{
				case AvatarActionEvent.EValue.Pass:
					break;
				case AvatarActionEvent.EValue.Shoot:
					break;
				case AvatarActionEvent.EValue.Tackle:
					break;
				case AvatarActionEvent.EValue.Dribble:
					break;
					
				// Catching the ball restarts the Pass clock and dropping it restarts the Tackle
				// clock. The other listed actions change no clock.
				case AvatarActionEvent.EValue.CatchBall:
					ResetClock(EClockName.Pass);
					break;
				case AvatarActionEvent.EValue.DropBall:
					ResetClock(EClockName.Tackle);
					break;
			}

			// The event is then forwarded to the current state when it implements
			// IFinishableState.
			if (CurrentState != null && CurrentState is IFinishableState)
			{
				(CurrentState as IFinishableState).OnActionFinished(owner, evt);
			}
		}
		#endregion
		
		#region Pausable
		public void Register(object layer)
		{
			PauseManager.Instance.RegisterObject(this, layer);
		}
		
		public void Unregister()
		{
			PauseManager.Instance.UnregisterObject(this);
		}
		
		public object[] Pause(object layer)
		{
			List<object> param = new List<object>();
			// Saves the enabled flag as the single element of the returned array, then disables
			// the brain. Resume expects that same array back.
			param.Add(m_Enabled);
			
			if(!m_Enabled && DebugComponent_AI.DisplayBritetix) {
				Logger.LogRed("Pause " + Team.TeamIdentifier + " " + AvatarControlled.Name);
			}
			m_Enabled = false;
			
			return param.ToArray();
		}
		
		public void Resume(object[] param, object layer)
		{
			// A null parameter array leaves the brain as it is.
			if (param == null)
			{
				return;
			}
			
			// Restores the flag saved by Pause, so a brain that was disabled before the pause
			// stays disabled.
			m_Enabled = (bool)param[0];
			if(!m_Enabled && DebugComponent_AI.DisplayBritetix) {
				Logger.LogRed("Resume " + Team.TeamIdentifier + " " + AvatarControlled.Name);
			}
		}

		#endregion
	}
}
