/*
 * Represents one side of a foosball match: it builds its avatars from team and avatar config,
 * tracks formation and ball possession, and runs a team special-skill gauge. GenerateAvatars walks
 * the avatar slots and calls GenerateAvatarFromId, which reloads team datas, instantiates a
 * prefab, swaps materials by team, vest and side, then modulates stats by captain and team data.
 * The gauge lives in a TeamStats instance; Update steps it each frame, but it only moves while
 * notifier events report the ball in play and the team is not paused. Action results arrive
 * through the observer interface and feed both avatar stats and the gauge.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;
using MelvoNia.Config;
using MelvoNia.HumanPlayer;
using MelvoNia.Formation;
using Sports.Team;
using Sports.Observation;
using Foosball.Field;
using Foosball.Avatar;
using Foosball.Observation;
using Foosball.Ai;
using JalbeVio;
using JalbeVio.Asset;
using JalbeVio.Pause;

namespace Foosball.Team
{
	/// <summary>
	/// One object both owns the avatars and receives pause and action-result callbacks, so it must
	/// be registered with the pause manager and observable objects before those callbacks reach it.
	/// </summary>
	public class Team : ATeam<Team, ITeam, ITeamComponent, IAvatar>, ITeam<IAvatar>, IPausable, ITeam, IObjectObserver<ActionResultEvent>
	{

		// Serialized fields
		[SerializeField] protected float m_OffensiveCoeff;
		[SerializeField] protected float m_DefensiveCoeff;
		/// <summary>
		/// Reset replaces this instance with a new one, so any reference to Stats taken earlier
		/// points to the old object afterwards.
		/// </summary>
		[SerializeField] protected TeamStats m_Stats = new TeamStats();
		[SerializeField] protected int m_AchievedRounds;

		// Protected fields
		protected int m_TeamId;
		/// <summary>
		/// Picks the captain row GenerateAvatarFromId reads: row 1 when at home, row 2 otherwise.
		/// </summary>
		protected bool m_IsAtHome = true;
		protected ITeam m_OpponentTeam;
		/// <summary>
		/// Written only by the OwnGoal setter; it chooses the left or right body material folder
		/// and is copied onto each registered avatar.
		/// </summary>
		protected bool m_IsLeftSide;
		protected Formation m_CurrentFormation;
		/// <summary>
		/// Indexed as [formation row][avatar id]; only row 0 is read in this class.
		/// </summary>
		protected EAvatar[][] m_Compositions;
		/// <summary>
		/// Row 0 feeds team stats and avatar modulation; rows 1 and 2 hold the home and away
		/// captain ids.
		/// </summary>
		protected ConfigTeams.STeamDatas[] m_Datas;
		/// <summary>
		/// Starts at the Count sentinel; it builds the localisation key, resource paths and config
		/// lookups, so it must be set before SetDatas or avatar generation.
		/// </summary>
		protected ETeam m_TeamEnum = ETeam.Count;
		/// <summary>
		/// A FairPlay spirit makes TeamStats.FairPlay return 0.9 instead of the configured value.
		/// </summary>
		protected ESpirit m_TeamSpirit = ESpirit.Count;
		protected bool m_HasPanYQuesoBody;
		/// <summary>
		/// Semicolon-separated "team:avatarId" entries read by GenerateAvatars, one per avatar
		/// slot.
		/// </summary>
		protected string m_PanYQuesoTeamValues;
		protected EVest m_VestEnum = EVest.Home;
		protected HumanPlayer<IAvatar, ITeam>[] m_HumanPlayer;
		protected AiTeam m_AiBrain;
		/// <summary>
		/// Non-null means this team has the ball, which selects the faster gauge fill in
		/// UpdateSpecialSkillGauge.
		/// </summary>
		protected IAvatar m_AvatarWithBall;
		protected GoalFB m_OwnGoal;
		protected GoalFB m_OpponentGoal;
		protected Material m_TeamColor;
		protected Material m_GoalKeeperColor;
		/// <summary>
		/// True while the skill runs; the gauge then drains instead of filling and event gains are
		/// ignored.
		/// </summary>
		protected bool m_SpecialSkillEnabled;
		/// <summary>
		/// Extra gate on gauge gains and activation, checked alongside a full gauge.
		/// </summary>
		protected bool m_SpecialSkillAvailable = true;
		/// <summary>
		/// Set by the BallInPlay event and cleared by goal, out-of-field and foul validations; the
		/// gauge is frozen while false.
		/// </summary>
		protected bool m_BallInPlay;

		// Private fields
		private PauseManager m_PauseManager;
		private NotifierManager m_NotifierManager;

		// API
		public void SetDatas(ConfigTeams.STeamDatas[] teamDatas)
		{
			// Row 0 must exist or indexing throws; the name key is "Team" plus the enum name.
			m_Datas = teamDatas;

			TeamName = Localization.GetLocalizedText("Team" + m_TeamEnum.ToString());

			m_Stats.SetStats(teamDatas[0]);

			// The owner is needed because TeamStats.FairPlay reads the owner's spirit.
			m_Stats.SetOwner(this);
		}

		public void SetCompositions(EAvatar[][] compositions)
		{
			m_Compositions = compositions;
		}

		public void SetDebugSpecialSkillValue(float value)
		{
			m_Stats.SetDebugSpecialSkillValue(value);
		}

		public void SetPanYQuesoBody(bool value)
		{
			m_HasPanYQuesoBody = value;
		}

		public void SetPanYQuesoTeamValues(string values)
		{
			m_PanYQuesoTeamValues = values;
		}

		#region IGameobject related
		protected override void Start()
		{
			base.Start();

			// The team pauses on both the GUI and Game layers.
			Register(PauseManager.ELayer.GUI);
			Register(PauseManager.ELayer.Game);

			// Cached so UpdateSpecialSkillGauge can ask whether this team is paused.
			m_PauseManager = Singleton<PauseManager>.Instance;

			Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);
			// Any validated stoppage freezes the gauge until the next BallInPlay event.
			m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(BallOutOfPlay), EEvent.Goal_Validated);
			m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(BallOutOfPlay), EEvent.OutOfField_Validated);
			m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(BallOutOfPlay), EEvent.Foul_Validated);
			m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(BallInPlay), EEvent.BallInPlay);
		}

		protected override void ShutDown()
		{
			base.ShutDown();

			Unregister();
		}

		protected override void Update()
		{
			base.Update();

			// The gauge step checks pause and ball state itself.
			UpdateSpecialSkillGauge();
		}

		/// <summary>
		/// Builds one avatar for slot id and returns its behaviour, or default when the component
		/// cannot be added.
		/// </summary>
		public virtual AvatarBehaviour GenerateAvatarFromId<AvatarBehaviour>(AssetManager assetManager, ConfigManager configManager, EAvatarId id) where AvatarBehaviour : Component, IAvatar
		{
			// Update datas
			ConfigTeams configTeams = configManager.GetConfigFile(EConfigFile.Teams) as ConfigTeams;
			// Datas and compositions are reloaded on every call, so a team enum changed by
			// GenerateAvatars is used for the lookups below; without the config the earlier values
			// remain.
			if (configTeams != null)
			{
				SetDatas(configTeams.GetDatas(m_TeamEnum));
				SetCompositions(configTeams.GetComposition(m_TeamEnum));
			}

			// Get datas
			EAvatar avatar = m_Compositions[0][(int)id];  // 0 is EFormation.PlayerVsAi (lame but...)

			// Get Datas
			ConfigAvatars configAvatars = configManager.GetConfigFile(EConfigFile.Avatars) as ConfigAvatars;
			var stats = configAvatars.GetStats(m_TeamEnum, avatar);

			// Create gameobject from prefab
			GameObject avatarGameObject = assetManager.InstantiatePrefab("Avatar", "Foosball/" + m_TeamEnum.ToString() + "/" + stats.Prefab);

			// Avatar ball attached material
			Transform avatarBallAttached = Finder.FindTransform(avatarGameObject.transform, "Ball", true);
			// Any child named Ball is removed immediately, before materials are searched.
			if (avatarBallAttached != null)
			{
				UnityEngine.Object.DestroyImmediate(avatarBallAttached.gameObject);
			}

			// Name
			avatarGameObject.name = "Avatar" + Enum.Format(typeof(EAvatarId), id, "d");

			// Change avatar's materials

			// body
			string bodyPath = String.Empty;
			// With the PanYQueso body, body materials come from a side-specific subfolder and the
			// vest is forced to Home; that vest change also applies to hair and props below and
			// stays on the team for later avatars.
			if (m_HasPanYQuesoBody == true)
			{
				if (m_IsLeftSide == true)
				{
					bodyPath = "PYQ_LeftTeam/";
				}
				else
				{
					bodyPath = "PYQ_RightTeam/";
				}

				// Force at home
				m_VestEnum = EVest.Home;
			}

			GameObject avatarBodyGameObject = avatarGameObject.FindGameObject("Man_Body");
			if (avatarBodyGameObject != null)
			{
				// Path is team/vest/bodyPath plus the body material name, so with a PanYQueso body
				// on the left the folder PYQ_LeftTeam/ sits between vest and file name.
				avatarBodyGameObject.renderer.sharedMaterial = assetManager.LoadResource<Material>("Material", m_TeamEnum + "/" + m_VestEnum + "/" + bodyPath + stats.BodyMaterial);
			}

			// Special pink gang (all head are blonde except captain)
			if (m_TeamEnum == ETeam.PinkGang && avatar != EAvatar.Captain)
			{
				// Non-captain PinkGang avatars all receive the shared ManHair material.
				GameObject avatarHairGameObject = avatarGameObject.FindGameObject("Man_Hair");
				if (avatarHairGameObject != null)
				{
					avatarHairGameObject.renderer.sharedMaterial = assetManager.LoadResource<Material>("Material", m_TeamEnum + "/" + m_VestEnum + "/" + "ManHair");
				}
			}

			// props
			if (stats.PropsMaterial != String.Empty)
			{
				// The props material is loaded once and only when at least one _Accessory object
				// exists, then shared by all of them.
				GameObject[] avatarPropsGameObject = avatarGameObject.FindGameObjectsC("_Accessory");
				if (avatarPropsGameObject != null && avatarPropsGameObject.Length > 0)
				{
					// Fill datas
					Material propsMaterial = assetManager.LoadResource<Material>("Material", m_TeamEnum + "/" + m_VestEnum + "/" + stats.PropsMaterial);

					// exec
					foreach (GameObject propsGameObject in avatarPropsGameObject)
					{
						propsGameObject.renderer.sharedMaterial = propsMaterial;
					}
				}
			}

			// Add Avatar Behaviour
			AvatarBehaviour avatarBehaviour = avatarGameObject.AddComponent<AvatarBehaviour>();
			// On failure the method returns default right away, leaving the instantiated game
			// object as it is.
			if (avatarBehaviour.IsValid("avatar") == false)
			{
				Logger.Log("Error", "Cannot add Avatar.Avatar Component.");
				return default(AvatarBehaviour);
			}

			// Set avatar datas
			avatarBehaviour.Stats.SetStats(stats);
			avatarBehaviour.Stats.SetOwner(avatarBehaviour);
			avatarBehaviour.AvatarEnum = stats.Avatar;

			// Captain
			EAvatarId captainAvatarId = EAvatarId.Generic1;
			// The Generic1 initial value is always replaced by the home or away captain id.
			if (m_IsAtHome == true)
			{
				captainAvatarId = m_Datas[1].Captain;
			}
			else
			{
				captainAvatarId = m_Datas[2].Captain;
			}

			ConfigAvatars.SAvatarDatas captainStats;
			// Captain modulation applies only to the captain slot and only if the Captain
			// reference stats exist.
			if (captainAvatarId == id && configAvatars.GetReferenceStats("Captain", out captainStats) == true)
			{
				avatarBehaviour.Stats.Modulate(captainStats);
			}

			// modulate stats with team stats
			ConfigTeams configTeamStats = configManager.GetConfigFile(EConfigFile.Teams) as ConfigTeams;
			// Team modulation from row 0 runs after any captain modulation.
			ConfigTeams.STeamDatas[] datas = configTeamStats.GetDatas(m_TeamEnum);
			avatarBehaviour.Stats.Modulate(datas[0]);

			return avatarBehaviour;
		}

		/// <summary>
		/// Slot i gets id Generic1 + i, e.g. i = 2 gives the id two after Generic1, unless a
		/// PanYQueso entry overrides it.
		/// </summary>
		public virtual AvatarBehaviour[] GenerateAvatars<AvatarBehaviour>(AssetManager assetManager, ConfigManager configManager, int avatarsCount) where AvatarBehaviour : Component, IAvatar
		{
			AvatarBehaviour[] avatarsList = new AvatarBehaviour[avatarsCount];

			// Parse Pany Queso Values
			char[] charSplitterTeams = { ';' };
			char[] charSplitterTeam = { ':' };
			string[] teams = null;

			if (String.IsNullOrEmpty(m_PanYQuesoTeamValues) == false)
			{
				teams = m_PanYQuesoTeamValues.Split(charSplitterTeams);
			}

			for (int i = 0; i < avatarsCount; ++i)
			{
				EAvatarId id = (EAvatarId)((int)EAvatarId.Generic1 + i);

				// Save team's enum and update avatard id (pany queso hookup)
				if (teams != null && i < teams.Length)
				{
					string[] team = teams[i].Split(charSplitterTeam);

					id = (EAvatarId)Enum.Parse(typeof(EAvatarId), team[1]);
					m_TeamEnum = (ETeam)Enum.Parse(typeof(ETeam), team[0]);
				}

				// Get Avatars
				avatarsList[i] = GenerateAvatarFromId<AvatarBehaviour>(assetManager, configManager, id);
			}

			return avatarsList;
		}

		public override void RegisterAvatarToTeam(IAvatar avatar)
		{
			// Invalid avatars are skipped silently.
			if (avatar.IsValid("RegisterAvatarToTeam.Avatar") == false)
				return;

			base.RegisterAvatarToTeam(avatar);

			avatar.Team = this;
			avatar.IsLeftSide = m_IsLeftSide;
			// OpponentGoal must be set before registration because it is read here to face the
			// avatar toward it.
			avatar.Transform.forward = (OpponentGoal.Position - avatar.Position).NormalizedSafe();
		}

		public virtual void InflateAvatarBehaviour(IAvatar avatar)
		{
		}

		public virtual void InitTeamSpirit()	
		{
		}

		public void SetFormation(EGamePhase phase)
		{
			m_CurrentFormation = FormationTable.FindMatchingFormation(EGameMode.Foosball, phase, TeamEnum);
		}

		/// <summary>
		/// Returns true only when the matching formation differs from the current one, so callers
		/// can react to a change.
		/// </summary>
		public bool SetFormation(EGamePhase phase, Vector2 ballPosition)
		{
			Formation newFormation = FormationTable.FindMatchingFormation(EGameMode.Foosball, phase, TeamEnum, ballPosition, m_IsLeftSide);
			if (m_CurrentFormation != newFormation)
			{
				m_CurrentFormation = newFormation;
				return true;
			}

			return false;
		}

		public Formation.SPlayer GetAvatarFormation(int playerIndex)
		{
			// Throws when no formation has been set or the index is outside its players.
			return m_CurrentFormation.Players[playerIndex];
		}

		/// <summary>
		/// True if any slot starts with the ball; false for a formation without players.
		/// </summary>
		public bool HasFormationBallHolderAtStart()
		{
			foreach (Formation.SPlayer playerFormation in m_CurrentFormation.Players)
			{
				if (playerFormation.IsBallHolderAtStart == true)
				{
					return true;
				}
			}

			return false;
		}

		public bool HasTheBall()
		{
			return (m_AvatarWithBall != null);
		}
		#endregion

		#region Special Skill Handling
		public void ActiveSpecialSkill()
		{
			m_SpecialSkillEnabled = true;
		}

		/// <summary>
		/// While the skill runs the gauge drains first; if any avatar still has its skill active
		/// the step ends there, otherwise an empty gauge disables the skill and resets the avatars.
		/// While idle the gauge fills, using the ball-holding rate when this team has the ball.
		/// </summary>
		public void UpdateSpecialSkillGauge()
		{
			if (m_PauseManager.IsPaused(this) == true || m_BallInPlay == false)
				return;

			if (m_SpecialSkillEnabled == true)
			{
				Stats.UpdateDecreaseSpecialSkill();

				// Parse avatars
				foreach (IAvatar avatar in Avatars)
				{
					if (avatar.SpecialSkillActive() == true)
					{
						return;
					}
				}

				m_SpecialSkillEnabled = !Stats.SpecialSkillDisabled();

				if (m_SpecialSkillEnabled == false)
				{
					ResetSpecialSkill();
				}
			}
			else
			{
				if (HasTheBall() == true)
				{
					Stats.KeepTheBallIncreaseSpecialSkill();
				}
				else
				{
					Stats.UpdateIncreaseSpecialSkill();
				}
			}
		}

		/// <summary>
		/// Sends the SpecialSkill end event, then resets every avatar except goalkeepers.
		/// </summary>
		private void ResetSpecialSkill()
		{
			m_NotifierManager.SendEvent(AvatarActionEvent.EValue.SpecialSkill, AvatarActionEvent.ETime.End);

			// Parse avatars
			foreach (IAvatar avatar in Avatars)
			{
				if (avatar.IsGoalKeeper() == true)
					continue;

				avatar.ResetSpecialSkill();
			}
		}

		/// <summary>
		/// Same goalkeeper exclusion as ResetSpecialSkill, but sends no event.
		/// </summary>
		public void ResetSpecialSkillComponent()
		{
			// Parse avatars
			foreach (IAvatar avatar in Avatars)
			{
				if (avatar.IsGoalKeeper() == true)
					continue;

				avatar.ResetSpecialSkillComponent();
			}
		}

		public bool IsSpecialSkillEnabled()
		{
			return m_SpecialSkillEnabled;
		}

		/// <summary>
		/// Empties the gauge, clears the flag, then resets the avatars.
		/// </summary>
		public void ResetSpecialSkillGauge()
		{
			m_Stats.ResetSpecialSkill();

			m_SpecialSkillEnabled = false;

			// Parse avatars
			ResetSpecialSkill();
		}
		#endregion

		#region Result Score Interface
		/// <summary>
		/// Gauge gains are skipped while the skill runs or is unavailable. For Shoot, an own avatar
		/// with result None adds the Shoot value and an opposing avatar with result Fail adds the
		/// MakeArrest value; other actions add their own value on result None.
		/// </summary>
		public virtual void ProceedActionResult(ActionResultEvent evt)
		{
			// My events - increasing(decrease in shoot) coeff
			switch (evt.Action)
			{
				case EAction.Shoot:
					// Team must not have special skill
					if (m_SpecialSkillEnabled == false && m_SpecialSkillAvailable == true)
					{
						if (evt.Avatar.Team.TeamIdentifier == TeamIdentifier)
						{
							if (evt.Value == ActionResultEvent.EValue.None)
							{
								m_Stats.IncreaseSpecialSkill(evt.Action);
							}
						}
						else
						{
							if (evt.Value == ActionResultEvent.EValue.Fail)
							{
								m_Stats.IncreaseSpecialSkill(EAction.MakeArrest);
							}
						}
					}
					break;

				// Count and None carry no action and give no gain.
				case EAction.Count:	// No action : default value
				case EAction.None:
					break;

				default:
					// Team must not have special skill
					if (m_SpecialSkillEnabled == false && m_SpecialSkillAvailable == true && evt.Value == ActionResultEvent.EValue.None)
					{
						m_Stats.IncreaseSpecialSkill(evt.Action);
					}
					break;
			}
		}

		/// <summary>
		/// Needs an uncontrolled team, a full gauge, the availability flag and the skill not
		/// already running.
		/// </summary>
		public bool CanActiveSpecialSkill()
		{
			// A controlled team cannot activate it
			if (IsControlled == true)
				return false;

			if (m_Stats.SpecialSkillAvailable() == true &&
				m_SpecialSkillAvailable == true &&
				m_SpecialSkillEnabled == false)
			{
				return true;
			}

			return false;
		}
		#endregion

		#region Transition
		/// <summary>
		/// The fresh TeamStats starts with default values and no owner, so data from SetDatas and
		/// SetOwner is not carried over.
		/// </summary>
		public void Reset()
		{
			m_AchievedRounds = 0;

			m_SpecialSkillEnabled = false;

			// Reset team stats
			m_Stats = new TeamStats();
		}
		#endregion

		#region Mark Handling
		/// <summary>
		/// Rolls a random value in [0,1]: own fouls are marked when it is below FairPlay, opposing
		/// fouls when above, so FairPlay 0.25 marks about 25% of own fouls and 75% of opposing
		/// ones. Controlled teams never mark.
		/// </summary>
		public virtual bool DoesMarkFoul(int foulerTeam)
		{
			if (IsControlled == true)
				return false;

			float value = UnityEngine.Random.value;
			if (foulerTeam == TeamIdentifier)
			{
				// Mark
				if (value < m_Stats.FairPlay)
				{
					return true;
				}
			}
			else
			{
				// No mark
				if (value > m_Stats.FairPlay)
				{
					return true;
				}
			}

			return false;
		}
		#endregion

		#region Event Receiver
		private void BallInPlay(object[] args)
		{
			m_BallInPlay = true;
		}
		private void BallOutOfPlay(object[] args)
		{
			m_BallInPlay = false;
		}
		#endregion

		#region IObjectObserver
		public void NotifyObserverAdded(IObjectObserver<ActionResultEvent> objectObserver, AObservableObject<ActionResultEvent> observableObject)
		{
		}

		public void NotifyObserverRemoved(IObjectObserver<ActionResultEvent> objectObserver, AObservableObject<ActionResultEvent> observableObject)
		{
		}

		/// <summary>
		/// Hooks the two-argument handler below, which routes into the gauge logic.
		/// </summary>
		public void NotifyEventRegisterNeeded(AObservableObject<ActionResultEvent> observableObject)
		{
			observableObject.RegisterToEvent(this, ProceedActionResult);
		}

		public void NotifyEventUnregisterNeeded(AObservableObject<ActionResultEvent> observableObject)
		{
			observableObject.UnregisterFromEvent(this, ProceedActionResult);
		}

		/// <summary>
		/// Own actions update the acting avatar's stats and then the gauge; for the opponent only
		/// failed shoots reach the gauge.
		/// </summary>
		private void ProceedActionResult(AObservableObject<ActionResultEvent> owner, ActionResultEvent evt)
		{
			// Owner is our team ! so avatar causes action
			if (evt.Avatar.Team.TeamIdentifier == TeamIdentifier)
			{
				switch (evt.Action)
				{
					case EAction.Pass:
						if (evt.Value == ActionResultEvent.EValue.None)
						{
							evt.Avatar.Stats.PassSuccess();
						}
						else
						{
							evt.Avatar.Stats.PassFailed();
						}
						break;

					case EAction.Tackle:
						if (evt.Value == ActionResultEvent.EValue.None)
						{
							evt.Avatar.Stats.TackleSuccess();
							
							// A tackle may have no target, in which case only the tackler's stats
							// change.
							if (evt.Target != null)
							{
								evt.Target.Stats.TackledSuccessfully();
							}
						}
						else
						{
							evt.Avatar.Stats.TackleFailed();

							if (evt.Target != null)
							{
								evt.Target.Stats.TackleAvoided();
							}
						}
						break;

					case EAction.Dribble:
						if (evt.Value == ActionResultEvent.EValue.None)
						{
							evt.Avatar.Stats.DribbleSuccess();
						}
						else
						{
							evt.Avatar.Stats.DribbleFailed();
						}
						break;

					case EAction.Shoot:
						// Shoot results other than None and Fail change no avatar stat.
						if (evt.Value == ActionResultEvent.EValue.None)
						{
							evt.Avatar.Stats.ShootSuccess();
						}
						else if (evt.Value == ActionResultEvent.EValue.Fail)
						{
							evt.Avatar.Stats.ShootFailed();
						}
						break;
				}

				// Increase special skill coeff
				ProceedActionResult(evt);
			}
			else // My opponent
			{
				switch (evt.Action)
				{
					case EAction.Shoot:
						if (evt.Value == ActionResultEvent.EValue.Fail)
						{
							ProceedActionResult(evt);
						}
						break;
				}
			}
		}
		#endregion

		#region IPausable members
		/// <summary>
		/// No state is saved, so the returned array is empty.
		/// </summary>
		public virtual object[] Pause(object layer)
		{
			// store values in the returned array of object
			var parameters = new List<object>();

			return parameters.ToArray();
		}
		/// <summary>
		/// Nothing is restored; a null array just returns.
		/// </summary>
		public virtual void Resume(object[] param, object layer)
		{
			// retrieve values from the param array of object
			if (param == null)
			{
				return;
			}
		}
		public virtual void Register(object layer)
		{
			Singleton<PauseManager>.Instance.RegisterObject(this, layer);
		}
		public virtual void Unregister()
		{
			Singleton<PauseManager>.Instance.UnregisterObject(this);
		}
		#endregion


		#region Properties
		public ETeam TeamEnum
		{
			get { return m_TeamEnum; }
			set { m_TeamEnum = value; }
		}
		public ESpirit TeamSpirit
		{
			get { return m_TeamSpirit; }
			set { m_TeamSpirit = value; }
		}
		public EVest VestEnum
		{
			get { return m_VestEnum; }
			set { m_VestEnum = value; }
		}
		public int TeamIdentifier
		{
			get { return m_TeamId; }
			set { m_TeamId = value; }
		}
		public Material TeamColor
		{
			get { return m_TeamColor; }
			set { m_TeamColor = value; }
		}
		public Material GoalKeeperColor
		{
			get { return m_GoalKeeperColor; }
			set { m_GoalKeeperColor = value; }
		}
		public TeamStats Stats
		{
			get { return m_Stats; }
		}
		public ITeam OpponentTeam
		{
			get { return m_OpponentTeam; }
			set { m_OpponentTeam = value; }
		}
		public HumanPlayer<IAvatar, ITeam>[] HumanPlayers
		{
			get { return m_HumanPlayer; }
			set { m_HumanPlayer = value; }
		}
		public IAvatar AvatarWithBall
		{
			get { return m_AvatarWithBall; }
			set { m_AvatarWithBall = value; }
		}
		public GoalFB OwnGoal
		{
			get { return m_OwnGoal; }
			// A null goal leaves the side unchanged.
			set { m_OwnGoal = value; if (m_OwnGoal != null) m_IsLeftSide = m_OwnGoal.IsLeftSide; }
		}
		public GoalFB OpponentGoal
		{
			get { return m_OpponentGoal; }
			set { m_OpponentGoal = value; }
		}
		public bool IsLeftSide
		{
			get { return m_IsLeftSide; }
		}
		public bool IsAtHome
		{
			get { return m_IsAtHome; }
			set { m_IsAtHome = value; }
		}
		public Formation CurrentFormation
		{
			get { return m_CurrentFormation; }
		}
		public AiTeam AiBrain
		{
			get { return m_AiBrain; }
			set { m_AiBrain = value; }
		}

		public float OffensiveCoefficient
		{
			get { return m_OffensiveCoeff; }
			set { m_OffensiveCoeff = value; }
		}
		public float DefensiveCoefficient
		{
			get { return m_DefensiveCoeff; }
			set { m_DefensiveCoeff = value; }
		}
		public bool SpecialSkillEnabled
		{
			get { return m_SpecialSkillEnabled; }
		}
		public bool SpecialSkillAvailable
		{
			// True only when the gauge is full and the flag is set; the setter changes only the
			// flag.
			get { return m_Stats.SpecialSkillAvailable() && m_SpecialSkillAvailable; }
			set { m_SpecialSkillAvailable = value; }
		}
		public float SpecialSkillGauge
		{
			// Kept in [0,1] by TeamStats.
			get { return m_Stats.SpecialSkill;  }
		}
		public int AchievedRounds
		{
			get { return m_AchievedRounds; }
			set { m_AchievedRounds = value; }
		}
		#endregion
	}
}
