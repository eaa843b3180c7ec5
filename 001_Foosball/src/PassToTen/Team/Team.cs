/*
 * Runs one side of a match. It builds its avatars from configuration and prefabs, tracks which
 * avatar holds the ball, and drives the team's special-skill gauge, which is kept in TeamStats.
 * SetDatas and SetCompositions have to be called before any avatar is generated, because
 * generation reads both arrays. Start registers the team with the pause manager and subscribes to
 * notifier events that mark the ball in or out of play. Update then fills or drains the gauge each
 * frame, but only while the ball is in play and the team is not paused. Action results from
 * observed objects arrive through ProceedActionResult, which updates avatar stats and adds gauge
 * gains for successful actions.
 */
using System;
using System.Collections.Generic;
using PassToTen.Ai;
using PassToTen.Avatar;
using PassToTen.Observation;
using MelvoNia.Config;
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;
using MelvoNia.HumanPlayer;
using Sports.Observation;
using Sports.Team;
using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;
using JalbeVio.Pause;

namespace PassToTen.Team {
    public class Team : ATeam<Team, ITeam, ITeamComponent, IAvatar>, ITeam, IPausable, IObjectObserver<ActionResultEvent> {
        /// <summary>
        /// Count marks the value as unset until TeamEnum is assigned. The enum name also forms the
        /// localized team-name key and the prefab and material folders.
        /// </summary>
        protected ETeam m_TeamEnum = ETeam.Count;
        protected ESpirit m_TeamSpirit = ESpirit.Count;
        protected EVest m_VestEnum = EVest.Home;
        protected int m_TeamId;
        protected ITeam m_OpponentTeam;
        protected bool m_IsLeftSide;
        /// <summary>
        /// Chooses which captain entry of m_Datas applies: index 1 when at home, index 2 when away.
        /// </summary>
        protected bool m_IsAtHome = true;
        protected EAvatar[][] m_Compositions;
        /// <summary>
        /// Index 0 holds the team's stat rates, and indices 1 and 2 hold the home and away captain.
        /// </summary>
        protected ConfigTeams.STeamDatas[] m_Datas;
        protected HumanPlayer<IAvatar, ITeam>[] m_HumanPlayer;
        protected AiTeam m_AiBrain;
        /// <summary>
        /// Non-null exactly when the team has the ball. It is assigned from outside through
        /// AvatarWithBall.
        /// </summary>
        protected IAvatar m_AvatarWithBall;
        protected Material m_TeamColor;
        protected Material m_GoalKeeperColor;
        [SerializeField]
        protected TeamStats m_Stats = new TeamStats();
        /// <summary>
        /// m_SpecialSkillEnabled is true while the skill runs and the gauge drains.
        /// m_SpecialSkillAvailable is a switch set from outside, and it blocks both gauge gains
        /// from actions and activation.
        /// </summary>
        protected bool m_SpecialSkillEnabled;
        protected bool m_SpecialSkillAvailable = true;
        [SerializeField]
        protected float m_OffensiveCoeff;
        [SerializeField]
        protected float m_DefensiveCoeff;
        [SerializeField]
        protected int m_AchievedRounds;
        private PauseManager m_PauseManager;
        private NotifierManager m_NotifierManager;
        /// <summary>
        /// Set by notifier events. While it is false the gauge neither fills nor drains.
        /// </summary>
        protected bool m_BallInPlay;

        public Team() {
        }

        /// <summary>
        /// teamDatas[0] feeds TeamStats, and the whole array is kept for the captain lookup in
        /// GenerateAvatarFromId. TeamEnum should be set first, because the localized name key is
        /// "Team" followed by its enum name.
        /// </summary>
        public void SetDatas(ConfigTeams.STeamDatas[] teamDatas) {
            m_Datas = teamDatas;
            TeamName = JalbeVio.Localization.GetLocalizedText("Team" + m_TeamEnum.ToString());
            m_Stats.SetStats(teamDatas[0]);
            m_Stats.SetOwner(this);
        }

        public void SetCompositions(EAvatar[][] compositions) {
            m_Compositions = compositions;
        }

        public void SetDebugSpecialSkillValue(float value) {
            m_Stats.SetDebugSpecialSkillValue(value);
        }

        #region MonoBehaviour Scripts

        /// <summary>
        /// The notifier subscriptions drive m_BallInPlay: goal, out-of-field and foul validations
        /// stop the gauge, and the ball-in-play event restarts it. m_PauseManager is assigned here
        /// and must be set before UpdateSpecialSkillGauge runs, since that method queries it.
        /// </summary>
        protected override void Start() {
            base.Start();
            Register(PauseManager.ELayer.Default);
            Register(PauseManager.ELayer.Game);
            m_PauseManager = JalbeVio.Singleton<JalbeVio.Pause.PauseManager>.Instance;
            JalbeVio.Singleton<JalbeVio.NotifierManager>.GetInstance(ref m_NotifierManager);
            m_NotifierManager.RegisterDelegate(BallOutOfPlay, EEvent.Goal_Validated);
            m_NotifierManager.RegisterDelegate(BallOutOfPlay, EEvent.OutOfField_Validated);
            m_NotifierManager.RegisterDelegate(BallOutOfPlay, EEvent.Foul_Validated);
            m_NotifierManager.RegisterDelegate(BallInPlay, EEvent.BallInPlay);
        }

        protected override void ShutDown() {
            base.ShutDown();
            Unregister();
        }

        protected override void Update() {
            base.Update();
            UpdateSpecialSkillGauge();
        }

        #endregion MonoBehaviour Scripts

        #region IGame Primitives

        /// <summary>
        /// The avatar type comes from the first composition, indexed by the numeric value of the
        /// id, so that array needs an entry at every id used. Prefabs load from
        /// PassToTen/&lt;team&gt;/&lt;prefab&gt; and materials from
        /// &lt;team&gt;/&lt;vest&gt;/&lt;name&gt;, so a vest change picks a different material set.
        /// </summary>
        public virtual AvatarBehaviour GenerateAvatarFromId<AvatarBehaviour>(AssetManager assetManager, ConfigManager configManager, EAvatarId id) where AvatarBehaviour : Component, IAvatar {
            EAvatar avatar = m_Compositions[0][(int)id];
            ConfigAvatars configAvatars = configManager.GetConfigFile(EConfigFile.Avatars) as ConfigAvatars;
            ConfigAvatars.SAvatarDatas avatarDatas = configAvatars.GetStats(m_TeamEnum, avatar);
            GameObject go = assetManager.InstantiatePrefab("Avatar", "PassToTen/" + m_TeamEnum.ToString() + "/" + avatarDatas.Prefab);

            // remove existing ball
            Transform ball = Finder.FindTransform(go.transform, "Ball", true);
            if (ball != null) {
                // DestroyImmediate removes the prefab's ball at once, before components are added
                // below.
                GameObject.DestroyImmediate(ball.gameObject);
            }

            go.name = "Avatar" + ((int)id).ToString("d");
            GameObject manBody = Finder.FindGameObject(go, "Man_Body", false);
            if (manBody != null) {
                manBody.renderer.sharedMaterial = assetManager.LoadResource<Material>("Material", m_TeamEnum + "/" + m_VestEnum + "/" + avatarDatas.BodyMaterial);
            }
            // Only this team gets a hair material that depends on the vest.
            if (m_TeamEnum == ETeam.PinkGang) {
                GameObject manHair = Finder.FindGameObject(go, "Man_Hair", false);
                if (manHair != null) {
                    manHair.renderer.sharedMaterial = assetManager.LoadResource<Material>("Material", m_TeamEnum + "/" + m_VestEnum + "/" + "ManHair");
                }
            }
            // Every child found by the _Accessory search shares the one material loaded here.
            if (avatarDatas.PropsMaterial != string.Empty) {
                GameObject[] goAccessories = Finder.FindGameObjectsC(go, "_Accessory", false);
                if (goAccessories != null && goAccessories.Length > 0) {
                    Material useMaterial = assetManager.LoadResource<Material>("Material", m_TeamEnum + "/" + m_VestEnum + "/" + avatarDatas.PropsMaterial);
                    foreach (GameObject goAccessory in goAccessories) {
                        goAccessory.renderer.sharedMaterial = useMaterial;
                    }
                }
            }
            AvatarBehaviour avatarBehaviour = go.AddComponent<AvatarBehaviour>();
            // A failed component add is logged and yields null, and GenerateAvatars stores that
            // null in its slot.
            if (!avatarBehaviour.IsValid("avatar")) {
                Logger.Log("Error", "Cannot add Avatar.Avatar Component.");
                return null;
            }
            avatarBehaviour.Stats.SetStats(avatarDatas);
            avatarBehaviour.Stats.SetOwner(avatarBehaviour);
            avatarBehaviour.AvatarEnum = avatarDatas.Avatar;

            // Is Team Captain
            EAvatarId captainId = EAvatarId.Generic1;
            // The Generic1 default is always overwritten: a home team reads its captain from
            // m_Datas[1], an away team from m_Datas[2].
            if (m_IsAtHome) {
                captainId = m_Datas[1].Captain;
            }
            else {
                captainId = m_Datas[2].Captain;
            }
            ConfigAvatars.SAvatarDatas referenceAvatarDatas;
            // The captain is first modulated by the Captain reference stats, if the config holds
            // them. The team-wide modulation below applies to every avatar, captain included.
            if (captainId == id) {
                if (configAvatars.GetReferenceStats("Captain", out referenceAvatarDatas)) {
                    avatarBehaviour.Stats.Modulate(referenceAvatarDatas);
                }
            }

            // The team modulation reads index 0 fresh from ConfigTeams, not from the array stored
            // by SetDatas.
            ConfigTeams configTeams = configManager.GetConfigFile(EConfigFile.Teams) as ConfigTeams;
            ConfigTeams.STeamDatas[] datas = configTeams.GetDatas(m_TeamEnum);
            avatarBehaviour.Stats.Modulate(datas[0]);
            return avatarBehaviour;
        }

        /// <summary>
        /// Ids start at 1: a count of 3 generates ids 1, 2 and 3, reading composition slots 1 to 3.
        /// </summary>
        public virtual AvatarBehaviour[] GenerateAvatars<AvatarBehaviour>(AssetManager assetManager, ConfigManager configManager, int avatarsCount) where AvatarBehaviour : Component, IAvatar {
            AvatarBehaviour[] avatars = new AvatarBehaviour[avatarsCount];
            for (int i = 0; i < avatarsCount; ++i) {
                avatars[i] = GenerateAvatarFromId<AvatarBehaviour>(assetManager, configManager, (EAvatarId)(i + 1));
            }
            return avatars;
        }

        /// <summary>
        /// Avatars that fail the validity check are ignored. Valid ones are registered with the
        /// base, then take this team, its side and a facing along world forward.
        /// </summary>
        public override void RegisterAvatarToTeam(IAvatar avatar) {
            if (avatar.IsValid("RegisterAvatarToTeam.Avatar")) {
                base.RegisterAvatarToTeam(avatar);
                avatar.Team = this;
                avatar.IsLeftSide = m_IsLeftSide;
                avatar.Transform.forward = Vector3.forward;
            }
        }

        public virtual void InflateAvatarBehaviour(IAvatar avatar) {
        }

        public virtual void InitTeamSpirit() {
        }

        #endregion IGame Primitives

        #region Team Mechanics

        public bool HasTheBall() {
            return m_AvatarWithBall != null;
        }

        #endregion Team Mechanics

        #region Special Skill Mechanics

        public void ActiveSpecialSkill() {
            m_SpecialSkillEnabled = true;
        }

        /// <summary>
        /// Called every frame from Update. While the skill runs, the gauge drains, and the skill
        /// stays on as long as any avatar still has its own skill active. Once none do, the skill
        /// stays on only until the gauge reaches 0, then every field player is reset. While the
        /// skill is off, the gauge fills, using the ball-keeping rate when this team holds the
        /// ball.
        /// </summary>
        public void UpdateSpecialSkillGauge() {
            if (!m_PauseManager.IsPaused(this) && m_BallInPlay) {
                if (m_SpecialSkillEnabled) {
                    Stats.UpdateDecreaseSpecialSkill();
                    foreach (IAvatar avatar in Avatars) {
                        // One active avatar keeps the team skill on even after the gauge has
                        // reached 0.
                        if (avatar.SpecialSkillActive()) {
                            return;
                        }
                    }
                    // NO MORE TEAM MEMBER HAS SPECIAL SKILL ACTIVE
                    m_SpecialSkillEnabled = !Stats.SpecialSkillDisabled();
                    if (!m_SpecialSkillEnabled) {
                        ResetSpecialSkill();
                    }
                }
                else {
                    if (HasTheBall()) {
                        Stats.KeepTheBallIncreaseSpecialSkill();
                    }
                    else {
                        Stats.UpdateIncreaseSpecialSkill();
                    }
                }
            }
        }

        private void ResetSpecialSkill() {
            // Sends the end event, then resets each field player. Goalkeepers are skipped.
            m_NotifierManager.SendEvent(AvatarActionEvent.EValue.SpecialSkill, AvatarActionEvent.ETime.End);
            foreach(IAvatar avatar in Avatars) {
                if(avatar.IsGoalKeeper()) {
                    continue;
                }
                avatar.ResetSpecialSkill();
            }
        }

        public void ResetSpecialSkillComponent() {
            // Uses the same goalkeeper exclusion as ResetSpecialSkill but sends no end event.
            foreach(IAvatar avatar in Avatars) {
                if (avatar.IsGoalKeeper()) {
                    continue;
                }
                avatar.ResetSpecialSkillComponent();
            }
        }

        public bool IsSpecialSkillEnabled() {
            return m_SpecialSkillEnabled;
        }

        public void ResetSpecialSkillGauge() {
            // Empties the gauge, turns the skill off, then sends the end event and resets the
            // players.
            m_Stats.ResetSpecialSkill();
            m_SpecialSkillEnabled = false;
            ResetSpecialSkill();
        }

        /// <summary>
        /// A Value of 0 counts as success. Failed actions, None and Count add nothing, and no gains
        /// accrue while the skill runs or while the outside switch is off. For example, a
        /// successful Pass adds the Pass rate loaded by SetStats, unless the gauge is already full.
        /// </summary>
        public virtual void ProceedActionResult(ActionResultEvent evt) {
            switch (evt.Action) {
                case EAction.Count:
                case EAction.None: {
                        break;
                    }
                default: {
                        if (!m_SpecialSkillEnabled && m_SpecialSkillAvailable && evt.Value == 0) {
                            m_Stats.IncreaseSpecialSkill(evt.Action);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns true only when the gauge is full (1 or more), the outside switch is on and the
        /// skill is not already running.
        /// </summary>
        public bool CanActiveSpecialSkill() {
            // Avoid enemy automatic activation of special skill while team has control
            if (IsControlled) {
                return false;
            }
            // Verifies Team Stats before enabling
            if (m_Stats.SpecialSkillAvailable() && m_SpecialSkillAvailable && !m_SpecialSkillEnabled) {
                return true;
            }
            return false;
        }

        #endregion Special Skill Mechanics

        /// <summary>
        /// The new TeamStats has default rates, no owner, an empty gauge and zeroed side times.
        /// SetDatas has to run again before FairPlay or the gauge gains are used.
        /// </summary>
        public void Reset() {
            m_AchievedRounds = 0;
            m_SpecialSkillEnabled = false;
            m_Stats = new TeamStats();
        }

        #region Properties

        public ETeam TeamEnum {
            get { return m_TeamEnum; }
            set { m_TeamEnum = value; }
        }

        public ESpirit TeamSpirit {
            get { return m_TeamSpirit; }
            set { m_TeamSpirit = value; }
        }

        public EVest VestEnum {
            get { return m_VestEnum; }
            set { m_VestEnum = value; }
        }

        /// <summary>
        /// Id 0 puts the team on the left side and any other id does not. Avatars that are already
        /// registered keep the side they were given.
        /// </summary>
        public int TeamIdentifier {
            get { return m_TeamId; }
            set {
                m_TeamId = value;
                m_IsLeftSide = (m_TeamId == 0);
            }
        }

        public Material TeamColor {
            get { return m_TeamColor; }
            set { m_TeamColor = value; }
        }

        public Material GoalKeeperColor {
            get { return m_GoalKeeperColor; }
            set { m_GoalKeeperColor = value; }
        }

        public TeamStats Stats {
            get { return m_Stats; }
        }

        public ITeam OpponentTeam {
            get { return m_OpponentTeam; }
            set { m_OpponentTeam = value; }
        }

        public HumanPlayer<IAvatar, ITeam>[] HumanPlayers {
            get { return m_HumanPlayer; }
            set { m_HumanPlayer = value; }
        }

        public IAvatar AvatarWithBall {
            get { return m_AvatarWithBall; }
            set { m_AvatarWithBall = value; }
        }

        public Boolean IsLeftSide {
            get { return m_IsLeftSide; }
        }

        public Boolean IsAtHome {
            get { return m_IsAtHome; }
            set { m_IsAtHome = value; }
        }

        public AiTeam AiBrain {
            get { return m_AiBrain; }
            set { m_AiBrain = value; }
        }

        public float OffensiveCoefficient {
            get { return m_OffensiveCoeff; }
            set { m_OffensiveCoeff = value; }
        }

        public float DefensiveCoefficient {
            get { return m_DefensiveCoeff; }
            set { m_DefensiveCoeff = value; }
        }

        public Boolean SpecialSkillEnabled {
            get { return m_SpecialSkillEnabled; }
        }

        public Boolean SpecialSkillAvailable {
            // Reading combines the gauge check with the switch, while writing sets only the
            // switch.
            get { return m_Stats.SpecialSkillAvailable() && m_SpecialSkillAvailable; }
            set { m_SpecialSkillAvailable = value; }
        }

        public float SpecialSkillGauge {
            get { return m_Stats.SpecialSkill; }
        }

        public int AchievedRounds {
            get { return m_AchievedRounds; }
            set { m_AchievedRounds = value; }
        }

        #endregion Properties

        #region IObjectObserver Scripts

        public void NotifyObserverAdded(IObjectObserver<ActionResultEvent> objectObserver, AObservableObject<ActionResultEvent> observableObject) {
        }

        public void NotifyObserverRemoved(IObjectObserver<ActionResultEvent> objectObserver, AObservableObject<ActionResultEvent> observableObject) {
        }

        public void NotifyEventRegisterNeeded(AObservableObject<ActionResultEvent> observableObject) {
            // Register and unregister both use the private two-argument ProceedActionResult, the
            // overload that matches the observer delegate.
            observableObject.RegisterToEvent(this, ProceedActionResult);
        }

        public void NotifyEventUnregisterNeeded(AObservableObject<ActionResultEvent> observableObject) {
            observableObject.UnregisterFromEvent(this, ProceedActionResult);
        }

        /// <summary>
        /// Events from the other team's avatars are dropped by comparing team ids. Pass and dribble
        /// outcomes update the acting avatar's stats, with a Value of 0 meaning success. Every
        /// event from this team, whatever its action, then goes on to the gauge logic.
        /// </summary>
        private void ProceedActionResult(AObservableObject<ActionResultEvent> owner, ActionResultEvent evt) {
            if (evt.Avatar.Team.TeamIdentifier == TeamIdentifier) {
                switch (evt.Action) {
                    case EAction.Pass: {
                            if (evt.Value == 0) {
                                evt.Avatar.Stats.PassSuccess();
                            }
                            else {
                                evt.Avatar.Stats.PassFailed();
                            }
                            break;
                        }
                    case EAction.Dribble: {
                            if (evt.Value == 0) {
                                evt.Avatar.Stats.DribbleSuccess();
                            }
                            else {
                                evt.Avatar.Stats.DribbleFailed();
                            }
                            break;
                        }
                }
                ProceedActionResult(evt);
            }
        }

        private void BallInPlay(object[] args) {
            m_BallInPlay = true;
        }

        private void BallOutOfPlay(object[] args) {
            m_BallInPlay = false;
        }

        #endregion IObjectObserver Scripts

        #region IPausable Scripts

        /// <summary>
        /// No state is saved on pause, so Resume gets an empty array and has nothing to restore.
        /// </summary>
        public virtual object[] Pause(object layer) {
            List<object> args = new List<object>();

            return args.ToArray();
        }

        public virtual void Resume(object[] param, object layer) {
            if (param == null) {
                return;
            }
        }

        /// <summary>
        /// Start calls this for both the Default and the Game layers. Unregister takes no layer.
        /// </summary>
        public virtual void Register(object layer) {
            JalbeVio.Singleton<JalbeVio.Pause.PauseManager>.Instance.RegisterObject(this, layer);
        }

        public virtual void Unregister() {
            JalbeVio.Singleton<JalbeVio.Pause.PauseManager>.Instance.UnregisterObject(this);
        }

        #endregion IPausable Scripts
    }
}
