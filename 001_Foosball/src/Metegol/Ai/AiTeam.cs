/*
 * Runs one team's AI in the match: the constructor stores itself as the team's AiBrain, reads
 * refresh rates from the Ai config and subscribes to match events through the NotifierManager
 * singleton. Each Update refreshes per-avatar data, then, on separate frame intervals, recomputes
 * neighbour lists sorted by rounded squared distance and the list of avatars in the goal's
 * center-receive zone. Match events and observed avatar actions choose team states through
 * ChangeState, and OnFormationMatched reports finished placement back through the notifier.
 * ModulateDifficulty must run before pass interception or clock creation, because only it fills
 * the "Difficulty" and clock constants they read.
 */
namespace Metegol.Ai
{
    using static MelvoNia.Constants.Game;
    using UnityEngine;
    using JalbeVio;
    using JalbeVio.Performance;
    using System.Collections.Generic;
    using Metegol.Observation;
    using Sports.Observation;
    using MelvoNia.Constants.Event;

    //! The Ai of a team
    
    public class AiTeam : MelvoNia.Ai.AAiTeam<Metegol.Avatar.IAvatar, Metegol.Team.ITeam, AiAvatar>, 
        IObjectObserver<AvatarActionEvent>
    {
        //!The different side of the field
        public enum EAttackZone
        {
            OurSide = 0,
            PreLeft = 1,
            Left = 2,
            PreCenter = 3,
            Center = 4,
            Right = 5,
            PreRight = 6
        }

        //! The different side of the field
        public enum EDefenseZone
        {
            EnnemySide = 0,
            Center = 1,
            Left = 2,
            Right = 3
        }

        #region Members
        /// <summary>
        /// Taken from the singleton in the constructor; the same instance is used to unregister in
        /// Shutdown and to send placement events in OnFormationMatched.
        /// </summary>
        protected NotifierManager m_NotifierManager;

        /// <summary>
        /// Countdowns of Update calls, one per refresh kind; while one is positive its refresh is
        /// skipped and its throttle counter is not consulted. Only the team with identifier 1
        /// starts them above zero.
        /// </summary>
        protected int m_PhysicsWaitFrames;
        protected int m_GameWaitFrames;
        protected int m_TeamWaitFrames;

        /// <summary>
        /// Starts at EGamePhase.Count, which OnFormationMatched's switch sends to its default
        /// branch, so no placement event goes out until a real phase is set through CurrentPhase.
        /// </summary>
        protected EGamePhase m_CurrentPhase = EGamePhase.Count;
        /// <summary>
        /// Compared in Update with the ball's side to decide when field usage is recorded; shown in
        /// OnGUI.
        /// </summary>
        protected ESide m_CurrentSide = ESide.Middle;

        /// <summary>
        /// Set in AddAgent to the last added agent whose IsGoal is true; stays null if no such
        /// agent is added.
        /// </summary>
        protected AiAvatar m_GoalKeeper;

        /// <summary>
        /// Only stored here, read and written through ActionInProgress and shown in OnGUI.
        /// </summary>
        protected bool m_ActionInProgress = false;

        /// <summary>
        /// Throttles the physics, game and team refreshes in Update; its three intervals come from
        /// the config rates set in the constructor.
        /// </summary>
        protected CountedUpdate m_UpdateControl = new CountedUpdate();

        //! The players who can catch the ball
        protected AiAvatar m_BallCatcher;

        //! The players who can press the ball
        protected AiAvatar m_Presser;

        //! The players who can block
        protected AiAvatar m_Blocker;

        //! The players who can mark
        protected AiAvatar m_Marker;

        //! The players who can tackle the ball
        protected AiAvatar m_Tackler;

        //! The players who can call center
        protected AiAvatar m_CenterCaller;

        //! The players how can recieve a center
        protected List<AiAvatar> m_CenterRecievers = new List<AiAvatar>();
        #endregion //Members

        /// <summary>
        /// Holds the unscaled config rates from CreateConstants and the difficulty-scaled values
        /// from ModulateDifficulty; Constants returns this same dictionary, and reading a key
        /// neither has set throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, float> m_Constants = new Dictionary<string,float>();
        #region Constructors
        public AiTeam(Metegol.Team.ITeam team, DataTable dataTable)
            : base (team, dataTable)
        {
            // This back-reference lets code reach a team's brain from the team, as
            // UpdatePhysicsInformations and GetClosestEnnemy do through OpponentTeam.AiBrain.
            team.AiBrain = this;

            //Constants
            CreateConstants();

            //Update control
            m_UpdateControl.FixedUpdateFrameInterval = (int)Constants["PhysicsInformationsUpdateRate"];
            // These reads need CreateConstants to have filled the rates first; the int cast
            // truncates each float rate, so a configured 2.9 gives an interval of 2.
            m_UpdateControl.UpdateFrameInterval = (int)Constants["GameInformationsUpdateRate"];
            m_UpdateControl.LateUpdateFrameInterval = (int)Constants["TeamInformationsUpdateRate"];

            //Intentional offset for the first team
            if (team.TeamIdentifier == 1)
            {
                // Team 1 lets a full interval of Updates pass before each refresh starts; with an
                // interval of 3, the first three Updates only count down. Other teams start at
                // zero and refresh as soon as the throttle allows.
                m_PhysicsWaitFrames = m_UpdateControl.FixedUpdateFrameInterval;
                m_GameWaitFrames = m_UpdateControl.UpdateFrameInterval;
                m_TeamWaitFrames = m_UpdateControl.LateUpdateFrameInterval;
            }

            // Every delegate added here is removed in Shutdown under the same FoulActive test, so
            // the two lists must be changed together.
            m_NotifierManager = JalbeVio.Singleton<NotifierManager>.Instance;
            m_NotifierManager.RegisterDelegate(OnStartEndGame, EEvent.StartEndGame);
            m_NotifierManager.RegisterDelegate(OnKickOff, EEvent.KickOff);
            m_NotifierManager.RegisterDelegate(OnGoal, EEvent.Goal_Validated);
            m_NotifierManager.RegisterDelegate(OnOutOfField, EEvent.OutOfField_Validated);
            // Foul handlers are only subscribed when the debug foul switch is on.
            if (DebugComponent_Metegol.FoulActive)
            {
                m_NotifierManager.RegisterDelegate(OnFoul, EEvent.Foul);
                m_NotifierManager.RegisterDelegate(OnFoulValidated, EEvent.Foul_Validated);
            }
            // A normal restart and a kick-off restart run the same handler.
            m_NotifierManager.RegisterDelegate(Action_Restart, EEvent.Action_Restart);
            m_NotifierManager.RegisterDelegate(Action_Restart, EEvent.KickOff_Restart);
        }

        /// <summary>
        /// Mirrors the constructor's registrations one for one, including the FoulActive condition.
        /// </summary>
        public override void Shutdown()
        {
            m_NotifierManager.UnregisterDelegate(OnStartEndGame, EEvent.StartEndGame);
            m_NotifierManager.UnregisterDelegate(OnKickOff, EEvent.KickOff);
            m_NotifierManager.UnregisterDelegate(OnGoal, EEvent.Goal_Validated);
            m_NotifierManager.UnregisterDelegate(OnOutOfField, EEvent.OutOfField_Validated);
            if (DebugComponent_Metegol.FoulActive)
            {
                m_NotifierManager.UnregisterDelegate(OnFoul, EEvent.Foul);
                m_NotifierManager.UnregisterDelegate(OnFoulValidated, EEvent.Foul_Validated);
            }
            m_NotifierManager.UnregisterDelegate(Action_Restart, EEvent.Action_Restart);
            m_NotifierManager.UnregisterDelegate(Action_Restart, EEvent.KickOff_Restart);
        }

        public override void WakeUp()
        {

            // The base wake-up runs before a state is chosen, and Waiting is only entered when no
            // state exists yet, so a state set earlier is kept.
            base.WakeUp();

            //Initialize the first state
            if(CurrentState == null)
            {
                Waiting();
            }
        }
        #endregion //Constructors

        #region JalbeVio.HActor implementation
        public override void Update()
        {
            base.Update();
            // Per-avatar data is refreshed every frame with that frame's delta time, unlike the
            // throttled refreshes below.
            for (int i = 0; i < AvatarsAi.Count; i++)
            {
                AvatarsAi[i].UpdateAvatarsinformations(Time.deltaTime);
            }

            // The three refreshes have independent countdowns and throttles, so in one frame any
            // mix of them can run.
            if (m_PhysicsWaitFrames > 0)
            {
                m_PhysicsWaitFrames--;
            }
            else if(m_UpdateControl.CanFixedUpdate())
            {
                UpdatePhysicsInformations();
            }

            if (m_GameWaitFrames > 0)
            {
                m_GameWaitFrames--;
            }
            else if(m_UpdateControl.CanUpdate())
            {
                UpdateGameInformations();
            }

            if (m_TeamWaitFrames > 0)
            {
                m_TeamWaitFrames--;
            }
            else if(m_UpdateControl.CanLateUpdate())
            {
                UpdateTeamInformations();
            }

            //Update the fieldAttack if needed
            if (Team.HasTheBall() && DataTable.Field.GetLSideOfPosition(DataTable.Ball.Position) == m_CurrentSide &&
                CurrentPhase != EGamePhase.KickOff)
            {
                // Field usage is counted only while this team has the ball, the ball lies in the
                // side stored in m_CurrentSide and the phase is not KickOff.
                Team.Stats.UpdateFieldUsage(m_CurrentSide); 
            }
        }

        public override void AddAgent(AiAvatar aiAgent)
        {
            base.AddAgent(aiAgent);
            // Each agent gets a back-reference to this brain as it is added.
            aiAgent.AiTeam = this;

            // If several agents report IsGoal, the last one added becomes the goalkeeper.
            if (aiAgent.IsGoal)
            {
                m_GoalKeeper = aiAgent;
            }
        }

        public override void OnGUI()
        {
            if (DebugComponent_AI.DisplayAiTeam)
            {
                GUI.color = Color.white;

                // Team 0 draws in the bottom-left band and any other team in the bottom-right; on
                // a 1920x1080 screen each area is 950 wide and 270 high at y 810, starting at x 10
                // or 970.
                if (Team.TeamIdentifier == 0)
                {
                    GUILayout.BeginArea(new Rect(10, Screen.height * 0.75f, (Screen.width - 20f) / 2f, Screen.height * 0.25f));
                }
                else
                {
                    GUILayout.BeginArea(new Rect(Screen.width / 2f + 10, Screen.height * 0.75f, (Screen.width - 20f) / 2f, Screen.height * 0.25f));
                }

                if (CurrentState != null)
                {
                    GUILayout.Label(CurrentState.TypeNameClean);
                }

                GUILayout.Label(m_CurrentPhase.ToString());
                GUILayout.Toggle(m_ActionInProgress, "Action In Progress");

                GUILayout.BeginHorizontal();
                GUILayout.Toggle(CenterCalled, "Center Called");
                GUILayout.Toggle(m_BallCatcher != null, "Has Catcher");
                GUILayout.Toggle(m_Presser != null, "Has Presser");
                GUILayout.Toggle(m_Marker != null, "Has Marker");
                GUILayout.Toggle(m_Tackler != null, "Has Tackler");
                GUILayout.Toggle(m_Blocker != null, "Has Blocker");
                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();
                GUILayoutTools.VectorField("Field usage : ", Team.Stats.GetFieldUsage());
                GUILayoutTools.VectorField("Field times : ", Team.Stats.BallSideTimes);
                GUILayout.Label(m_CurrentSide.ToString());
                GUILayout.EndHorizontal();

                GUILayout.EndArea();
            }
        }

        public override void OnDrawGizmos()
        {
            // The cast requires the current state to derive from Team.TeamState whenever the debug
            // display is on.
            if (DebugComponent_AI.DisplayAiTeam && CurrentState != null)
            {
                ((Team.TeamState)CurrentState).OnDrawGizmos();
            }
        }
        #endregion

        #region UpdateInformations
        private void UpdatePhysicsInformations()
        {
            // For each of this team's avatars, the field's lateral and vertical sides are stored
            // first.
            for (int i = 0; i < AvatarsAi.Count; i++)
            {
                //Fill sides
                AvatarsAi[i].CurrentLSide = DataTable.Field.GetLSideOfPosition(AvatarsAi[i].AvatarControlled.Position);
                AvatarsAi[i].CurrentVSide = DataTable.Field.GetVSideOfPosition(AvatarsAi[i].AvatarControlled.Position);

                //Clear ennemies
                for (int j = 0; j < AvatarsAi.Count; j++)
                {
                    // The opponent's AvatarsAi is indexed with this team's count, so it must hold
                    // at least as many entries; the shared AiGoalKeeper list is cleared as well.
                    AvatarsAi[j].ClosestEnnemies.Clear();
                    OpponentTeam.AiBrain.AvatarsAi[j].ClosestEnnemies.Clear();
                    DataTable.AiGoalKeeper.ClosestEnnemies.Clear();

                }

                //Get closest avatars
                for (int j = 0; j < DataTable.Avatars.Length; j++)
                {
                    // Each unordered pair in DataTable.Avatars is visited once and entered into
                    // both avatars' lists, so every list receives all other avatars in the table,
                    // whatever their team, keyed by rounded squared distance: 2.3 units apart
                    // gives 5.29 and key 5.
                    for (int k = j + 1; k < DataTable.Avatars.Length; k++)
                    {
                        if (j == k)
                        {
                            continue;
                        }
                        int squareDistance = Mathf.RoundToInt((DataTable.Avatars[j].Position - DataTable.Avatars[k].Position).sqrMagnitude);
                        if (!AddToList(DataTable.Avatars[j].AiBrain.ClosestEnnemies, DataTable.Avatars[k].AiBrain, squareDistance))
                        {
                            Log("Error : can'at add avatar to ClosestEnnemies");
                        }
                        if (!AddToList(DataTable.Avatars[k].AiBrain.ClosestEnnemies, DataTable.Avatars[j].AiBrain, squareDistance))
                        {
                            Log("Error : can'at add avatar to ClosestEnnemies");
                        }
                    }
                }
            }
        }

        private void UpdateGameInformations()
        {
            //Clear 
            for (int i = 0; i < AvatarsAi.Count; i++)
            {
                // Friend lists are emptied before the rebuild so no stale entries remain.
                AvatarsAi[i].ClosestFriends.Clear();
            }

            //Get closest avatars
            for (int i = 0; i < AvatarsAi.Count; i++)
            {
                // Same pair scheme as the physics refresh, limited to this team's avatars, so each
                // avatar's list ends up with every teammate except itself.
                for (int j = i + 1; j < AvatarsAi.Count; j++)
                {
                    int squareDistance = Mathf.RoundToInt((AvatarsAi[i].Position - AvatarsAi[j].Position).sqrMagnitude);
                    if (!AddToList(AvatarsAi[i].ClosestFriends, AvatarsAi[j], squareDistance))
                    {
                        Log("Error : can'at add avatar to ClosestFriends");
                    }
                    if (!AddToList(AvatarsAi[j].ClosestFriends, AvatarsAi[i], squareDistance))
                    {
                        Log("Error : can'at add avatar to ClosestFriends");
                    }
                }
            }
        }

        private void UpdateTeamInformations()
        {
            // The receiver list is rebuilt from scratch on each team refresh; CenterCalled is true
            // whenever it ends non-empty.
            m_CenterRecievers.Clear();
            for (int i = 0; i < AvatarsAi.Count; i++)
            {
                if (Goal.IsInCenterReceiveZone(AvatarsAi[i].Position))
                {
                    m_CenterRecievers.Add(AvatarsAi[i]);
                }
            }
        }

        /// <summary>
        /// A SortedList needs unique keys, so a clashing distance is moved to the first free key
        /// above it, probing up to Count steps: with keys 5 and 6 present, a new 5 lands at 7.
        /// Returns false only when every probed key is taken; shifted entries stay after earlier
        /// ones, but their key no longer equals their distance.
        /// </summary>
        private bool AddToList(SortedList<int, AiAvatar> list, AiAvatar addedAvatar, int distanceOfAddedAvatar)
        {
            if (list.ContainsKey(distanceOfAddedAvatar))
            {
                for (int i = 1; i <= list.Count; i++)
                {
                    if (!list.ContainsKey(distanceOfAddedAvatar + i))
                    {
                        list.Add(distanceOfAddedAvatar + i, addedAvatar);
                        return true;
                    }
                }
            }
            else
            {
                list.Add(distanceOfAddedAvatar, addedAvatar);
                return true;
            }

            return false;
        }
        #endregion //UpdateInformations

        #region Difficulty
        private void CreateConstants()
        {
            // The as cast yields null when the Ai config file is not a ConfigAi, so that file must
            // be one.
            JalbeVio.ConfigFileBase brut = Singleton<ConfigManager>.Instance.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.Ai);
            MelvoNia.Config.ConfigAi config = brut as MelvoNia.Config.ConfigAi;

            // The three rates and the two field-formation values are stored unscaled, with no
            // difficulty applied.
            SetConstant("PhysicsInformationsUpdateRate", config.TryGetvalue("PhysicsInformationsUpdateRate"));
            SetConstant("GameInformationsUpdateRate", config.TryGetvalue("GameInformationsUpdateRate"));
            SetConstant("TeamInformationsUpdateRate", config.TryGetvalue("TeamInformationsUpdateRate"));
            SetConstant("FieldFormationChangeStep", config.TryGetvalue("FieldFormationChangeStep"));
            SetConstant("FieldFormationPredictionTime", config.TryGetvalue("FieldFormationPredictionTime"));
        }

        //Uses the current difficultySlider to setup difficulty
        private void CreateClocks()
        {
            //The strategy clock is the automatic shifting between formations
            AddClock("Strategy", Constants["StrategyClock"]);

            //The tactic clock is the raw tactic pushing
            AddClock("Tactic", Constants["TacticClock"]);

            //The tackle clock is the clock that controls the tackle, the team
            // clock can reset tackle clock, but can't tickle by itself
            AddClock("TeamTackleClock", Constants["TeamTackleClock"]);
        }
        #endregion //Difficulty

        #region Events Recieving in a buffer
        private void OnStartEndGame(object[] args)
        {
            EndGame(args);
        }

        private void OnGoal(object[] args)
        {
            // During a gold goal this handler does nothing: no stats and no kick-off formation.
            if (!DataTable.GoldGoal)
            {
                // args[0] is a team identifier; the matching team records GoalMarked and lines up
                // as KickOffVersus, while the other records GoalTaken and lines up as KickOff.
                int teamId = (int)args[0];
                if (Team.TeamIdentifier == teamId)
                {
                    OnGoalMarked();
                }
                else
                {
                    OnGoalTaken();
                }
            }
        }

        private void OnKickOff(object[] args)
        {
            // The team whose identifier matches args[0] takes the KickOff formation; the other
            // takes KickOffVersus.
            int teamId = (int)args[0];
            if (Team.TeamIdentifier == teamId)
            {
                MatchToFormation(EGamePhase.KickOff);
            }
            else
            {
                MatchToFormation(EGamePhase.KickOffVersus);
            }
        }

        private void OnOutOfField(object[] args)
        {
            // args[0] holds a boxed int that is unboxed and then converted to EGameEvent.
            EGameEvent gameEvent = (EGameEvent)(int)args[0];

            switch (gameEvent)
            {
                // Left6m is the only value that changes state, moving this team to the
                // GoalKickVersus formation.
                case EGameEvent.Left6m:
                    On6MetersGiven();
                    break;

                // These values only log a warning; any other value is ignored.
                case EGameEvent.Touch:
                case EGameEvent.Right6m:
                case EGameEvent.LeftCorner:
                case EGameEvent.RightCorner:
                    this.LogWarning("Bad GameEvent : " + gameEvent.ToString());
                    break;
                default:
                    break;
            }
        }

        private void OnFoul(object[] args)
        {
            // args[0] is the fouling avatar and args[2] a Vector3 position; fouls by a goalkeeper
            // are ignored.
            Metegol.Avatar.IAvatar throwing = args[0] as Metegol.Avatar.IAvatar;
            if (throwing.IsGoalKeeper())
            {
                return;
            }

            if (Team.DoesMarkFoul(throwing.Team.TeamIdentifier))
            {
                // A copy is taken because GetClosestAvatar removes its pick from the list passed
                // in; the fouling avatar's brain is excluded so another avatar marks the foul.
                List<AiAvatar> candidates = new List<AiAvatar>(m_AvatarsAi);
                candidates.Remove(throwing.AiBrain);
                AiAvatar closest = GetClosestAvatar(ref candidates, (Vector3)args[2]);
                closest.MarkFoul(args);
            }
        }

        private void OnFoulValidated(object[] args)
        {
            // args[1] is an avatar on the team that receives the foul; its team decides won or
            // given, and args[2] gives the position.
            Metegol.Avatar.IAvatar recievingTeam = args[1] as Metegol.Avatar.IAvatar;
            if (recievingTeam.Team.TeamIdentifier == Team.TeamIdentifier)
            {
                OnFoulWon((Vector3)args[2]);
            }
            else
            {
                OnFoulGiven((Vector3)args[2]);
            }
        }

        private void Action_Restart(object[] args)
        {
            // A disabled brain ignores restarts.
            if (!Enable) 
            {
                return;
            }

            // Only a restart during a kick-off or goal-kick phase moves the team into a
            // non-offensive GoalKickPhase; other phases keep their state.
            switch (CurrentPhase)
            {
                case EGamePhase.KickOff: 
                case EGamePhase.KickOffVersus:
                case EGamePhase.GoalKick: 
                case EGamePhase.GoalKickVersus:
                    GoalKickPhase(false);
                    break;
                default:
                    break;
            }
        }

        private void OnGoalMarked()
        {
            foreach (Metegol.Avatar.IAvatar avatar in Team.Avatars)
            {
                avatar.Stats.GoalMarked();
            }
            // After scoring, this team lines up as KickOffVersus, the opposite of OnGoalTaken.
            MatchToFormation( EGamePhase.KickOffVersus );
        }

        private void OnGoalTaken()
        {
            foreach (Metegol.Avatar.IAvatar avatar in Team.Avatars)
            {
                avatar.Stats.GoalTaken();
            }
            MatchToFormation( EGamePhase.KickOff );
        }
	
	    private void On6MetersGiven()
	    {
            MatchToFormation(EGamePhase.GoalKickVersus);
	    }

        private void OnFoulWon(Vector3 foulPosition)
        {
            // The foul position and the true flag go into the formation state, so the team lines
            // up around the foul.
            MatchToFormation(EGamePhase.Attack, foulPosition, true);
        }

        private void OnFoulGiven(Vector3 foulPosition)
        {
            // The side that gave the foul lines up in Defense around the same position.
            MatchToFormation(EGamePhase.Defense, foulPosition, true);
        }
        #endregion //Events Recieving

        #region Observation
        private void TryInterceptPass(AvatarActionEvent evt)
        {
            // Only passes made by the other team are considered, and only when both the passer and
            // the intended receiver are set.
            if (evt.m_AvatarParam != null && evt.m_AvatarCaller != null &&
                            evt.m_AvatarCaller.Team.TeamIdentifier != Team.TeamIdentifier)
            {
                float vz = -1;
                Vector3 start = evt.m_AvatarCaller.Position;
                Vector3 target = Vector3.zero;
                EPassType passType = evt.m_PassType;
                // The receiver's AskedForPass fills vz and target through ref parameters; vz
                // starts at -1 before the call.
                evt.m_AvatarParam.AskedForPass(evt.m_AvatarCaller, evt.m_FloatParam1, ref vz, ref start, ref target, ref passType);
                //Wont care if the target is on goal line
                if ((Ball.Position - target).sqrMagnitude < 16)
                {
                    // Passes whose target lies within 4 units of the ball (squared distance under
                    // 16) are not intercepted.
                    return;
                }
                foreach (AiAvatar aiPlayer in m_AvatarsAi)
                {
                    bool isShadowed = false;
                    float scale = 0;
                    Vector3 pitargett = Vector3.zero;
                    // An avatar qualifies when GetSqrDistance returns less than 0.5 + 3.5 ×
                    // Difficulty (0.5 at 0, 4.0 at 1), isShadowed is set and scale lies strictly
                    // between 0.1 and 0.9. The first qualifying avatar in list order takes the
                    // ball and the method returns.
                    if (Matht.GetSqrDistance(Ball.Position, target, aiPlayer.Position, out isShadowed, out scale, out pitargett) < 0.5f + 3.5f * Constants["Difficulty"] &&
                        isShadowed && scale > 0.1f && scale < 0.9f)
                    {
                        // The avatar runs from pitargett toward its own position by at most 0.5
                        // units, and the pass's vz is scaled by the same scale value.
                        Vector3 finalTarget = pitargett + Vector3.ClampMagnitude(aiPlayer.Position - pitargett, 0.5f);
                        aiPlayer.ReceivePass(vz * scale, finalTarget, pitargett, true);
                        return;
                    }

                }
            }

        }

        private void TryInterceptCenter(AvatarActionEvent evt)
        {
            if (evt.m_AvatarParam != null && evt.m_AvatarCaller != null &&
                            evt.m_AvatarCaller.Team.TeamIdentifier != Team.TeamIdentifier)
            {
                float vz = -1;
                Vector3 start = evt.m_AvatarCaller.Position;
                Vector3 target = Vector3.zero;
                EPassType passType = evt.m_PassType;
                evt.m_AvatarParam.AskedForPass(evt.m_AvatarCaller, evt.m_FloatParam1, ref vz, ref start, ref target, ref passType);

                foreach (AiAvatar aiPlayer in m_AvatarsAi)
                {
                    bool isShadowed = false;
                    float scale = 0;
                    Vector3 pitargett = Vector3.zero;
                    // Centers use a tighter threshold than passes: 0.25 + 2.75 × Difficulty, so
                    // 0.25 at 0 and 3.0 at 1.
                    if (Matht.GetSqrDistance(Ball.Position, target, aiPlayer.Position, out isShadowed, out scale, out pitargett) < 0.25f + 2.75f * Constants["Difficulty"] &&
                        isShadowed)
                    {
                        // Only scale below 0.4 or above 0.6 allows the interception; a close
                        // avatar in the middle band does not end the loop, and the next avatar is
                        // checked.
                        if (scale < 0.4f || scale > 0.6f)
                        {
                            Vector3 finalTarget = pitargett + Vector3.ClampMagnitude(aiPlayer.Position - pitargett, 0.5f);
                            // The height is set after finalTarget is computed, so only pitargett
                            // is lifted to 0.8.
                            pitargett.y = 0.8f;
                            aiPlayer.ReceiveCenter(vz * scale, finalTarget, pitargett, true);
                            return;
                        }
                    }
                }
            }
        }
        #endregion //Observation

        #region States
        public void Attack()
        {
            // The guard is a substring test on TypeName, so a new Attack state is created only
            // when the current state's name lacks "Attack".
            if (CurrentState == null || !CurrentState.TypeName.Contains("Attack"))
            {
                Log("AttackCenter");
                ChangeState(new Team.Attack());
            }
        }

        public void Defend()
        {
            if (CurrentState == null || !CurrentState.TypeName.Contains("Defend"))
            {
                Log("Defend");
                ChangeState(new Team.Defend());
            }
        }

        /// <summary>
        /// Any state whose TypeName contains "GoalKick" blocks this change, GoalKickPhase states
        /// included.
        /// </summary>
        public void GoalKick()
        {
            if (CurrentState == null || !CurrentState.TypeName.Contains("GoalKick"))
            {
                Log("GoalKick");
                ChangeState(new Team.GoalKick());
            }
        }

        /// <summary>
        /// The shorter overloads fill in Vector3.zero for the position and false for isFool.
        /// </summary>
        public void MatchToFormation(EGamePhase phase)
        {
            MatchToFormation(phase, Vector3.zero, false);
        }

        public void MatchToFormation(EGamePhase phase, bool isFool)
        {
            MatchToFormation(phase, Vector3.zero, isFool);
        }

        public void MatchToFormation(EGamePhase phase, Vector3 ballPosition)
        {
            MatchToFormation(phase, ballPosition, false);
        }

        public void MatchToFormation(EGamePhase phase, Vector3 ballPosition, bool isFool)
        {
            // Unlike the other state setters, this always installs a fresh state; a running
            // formation state is aborted first, so a new phase or position takes effect at once.
            if (!IsMatchToFormation())
            {
                Log("MatchToFormation");
                ChangeState(new Team.MatchToFormation(phase, ballPosition, isFool));
            }
            else
            {
                Log("MatchToFormation Update");
                ((Team.MatchToFormation)CurrentState).Abort();
                ChangeState(new Team.MatchToFormation(phase, ballPosition, isFool));
            }
        }

        public bool IsMatchToFormation()
        {
            // The cast in MatchToFormation relies on this substring test meaning the state is a
            // Team.MatchToFormation.
            return (CurrentState != null && CurrentState.TypeName.Contains("MatchToFormation"));
        }

        public void EndGame(object[] args)
        {
            // The event arguments are passed on unchanged to the EndGame state.
            if (CurrentState == null || !CurrentState.TypeName.Contains("EndGame"))
            {
                Log("EndGame");
                ChangeState(new Team.EndGame(args));
            }           
        }

        public void Waiting()
        {
            if (CurrentState == null || !CurrentState.TypeName.Contains("Waiting"))
            {
                Log("Waiting");
                ChangeState(new Team.Waiting());
            }
        }

        public void GoalKickPhase(bool offensive)
        {
            // A team already in a GoalKickPhase state keeps it, whatever offensive flag is passed
            // now.
            if (CurrentState == null || !CurrentState.TypeName.Contains("GoalKickPhase"))
            {
                Log("GoalKickPhase");
                ChangeState(new Team.GoalKickPhase(offensive));
            }
        }

        public bool IsInPhase()
        {
            // True for any state whose TypeName contains "GoalKick", so both GoalKick and
            // GoalKickPhase states count.
            return (CurrentState != null && CurrentState.TypeName.Contains("GoalKick"));
        }

        public bool IsDefending()
        {
            // Checks TypeNameClean rather than TypeName; a Retreat state also counts as defending.
            if (CurrentState != null)
            {
                if (CurrentState.TypeNameClean.Contains("Defend"))
                {
                    return true;
                }
                if (CurrentState.TypeNameClean.Contains("Retreat"))
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsAttacking()
        {
            if (CurrentState != null)
            {
                // A Push state also counts as attacking.
                if (CurrentState.TypeNameClean.Contains("Attack"))
                {
                    return true;
                }
                if (CurrentState.TypeNameClean.Contains("Push"))
                {
                    return true;
                }
            }
            return false;
        }

        public void Log(string outMessage)
        {
            // Every message is prefixed with the team name so the two brains can be told apart in
            // the "AiTeam" log.
            JalbeVio.Logger.Log("AiTeam", Team.TeamName + " : " + outMessage);
        }

        //Called by the low level Ai when a formation is matched
        public void OnFormationMatched(bool teamHasBall)
        {
            // The team returns to Waiting first, then reports which kind of placement has
            // finished.
            Waiting();
            // Kick-off phases send KickOff_PlacementDone with no arguments, action phases send
            // Action_PlacementDone with teamHasBall, and any other phase, Count included, sends
            // nothing.
            switch (m_CurrentPhase)
            {
                case EGamePhase.KickOff: 
                case EGamePhase.KickOffVersus:
                    m_NotifierManager.SendEvent(EEvent.KickOff_PlacementDone);
                    break;
                case EGamePhase.Attack:
                case EGamePhase.Defense:
                case EGamePhase.GoalKick: 
                case EGamePhase.GoalKickVersus:
                case EGamePhase.LeftCornerAttack:
                case EGamePhase.LeftCornerDefense:
                case EGamePhase.RightCornerAttack:
                case EGamePhase.RightCornerDefense:
                    m_NotifierManager.SendEvent(EEvent.Action_PlacementDone, teamHasBall);
                    break;
                default:
                    break;
            }
        }
        #endregion //State

        #region Accessors

        //Evaluates the sliderValue from the difficulty manager, and applys it on every different values
        public void ModulateDifficulty(float difficultySlider)
        {
            JalbeVio.ConfigFileBase brut = Singleton<ConfigManager>.Instance.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.Ai);
            MelvoNia.Config.ConfigAi config = brut as MelvoNia.Config.ConfigAi;

            // The raw slider is kept as Difficulty, which the interception thresholds read
            // directly.
            SetConstant("Difficulty", difficultySlider);
            // A scaled constant is base × (1 + modulate × level); a StrategyClock of 10 gives 10
            // at slider 0 and 3.4 at slider 1.
            SetConstant("StrategyClock", config.TryGetvalue("StrategyClock"), -.66f, difficultySlider);
            if ( Team.TeamSpirit == ESpirit.Defensive )
            {
                // Defensive teams start from three quarters of the configured TacticClock before
                // scaling, so at slider 0 a base of 8 becomes 6.
                SetConstant("TacticClock", config.TryGetvalue("TacticClock") * 0.75f, -.84f, difficultySlider);
            }
            else
            {
                SetConstant("TacticClock", config.TryGetvalue("TacticClock"), -.84f, difficultySlider);
            }
            SetConstant("TeamTackleClock", config.TryGetvalue("TeamTackleClock"), -.66f, difficultySlider);
            // CreateClocks reads the three clock constants just set, so it must come after them.
            CreateClocks();
        }

        public void SetConstant(string key, float baseValue, float modulate, float level)
        {
            if (m_Constants.ContainsKey(key))
            {
                // Writes through the indexer when the key exists and adds it otherwise, so
                // repeated calls overwrite without throwing.
                m_Constants[key] = baseValue * (1 + modulate * level);
            }
            else
            {
                m_Constants.Add(key, baseValue * (1 + modulate * level));
            }
        }

        public void SetConstant(string key, float baseValue)
        {
            if (m_Constants.ContainsKey(key))
            {
                // Same insert-or-overwrite rule, storing the value unscaled.
                m_Constants[key] = baseValue;
            }
            else
            {
                m_Constants.Add(key, baseValue);
            }
        }

        public void EvaluateStrategy()
        {
            // Having the ball selects Attack and otherwise Defend; each setter leaves a matching
            // state in place.
            if (Team.HasTheBall())
            {
                Attack();
            }
            else
            {
                Defend();
            }
        }

        public AiAvatar GetClosestAvatar(ref List<AiAvatar> avatars, Vector3 position)
        {
            float dist = float.MaxValue;
            AiAvatar closestAvatar = null;

            // An empty list gives null, and one entry is returned without measuring. Otherwise the
            // full 3D squared distance is used, and on a tie the earlier entry wins.
            if (avatars.Count == 0)
            {
                return null;
            }
            else if (avatars.Count == 1)
            {
                closestAvatar = avatars[0];
            }
            else
            {
                foreach (AiAvatar avatar in avatars)
                {
                    float newdist = (avatar.Position - position).sqrMagnitude;
                    if (newdist < dist)
                    {
                        dist = newdist;
                        closestAvatar = avatar;
                    }
                }
            }

            // The pick is removed from the caller's list, so repeated calls return the next
            // closest each time.
            avatars.Remove(closestAvatar);
            return closestAvatar;
        }

        public AiAvatar GetClosestAvatar(AiAvatar player)
        {
            // The player itself is passed as the ignored avatar so it is never returned as its own
            // nearest teammate.
            return GetClosestAvatar(player.Position, player);
        }

        public SortedList<float, AiAvatar> GetClosestAvatars(AiAvatar player)
        {
            return GetClosestAvatars(player.Position, player);
        }

        public AiAvatar GetClosestAvatar(Vector3 position, AiAvatar ignoredAvatar)
        {
            AiAvatar closest = null;
            float sqrclosest = float.MaxValue;

            foreach (AiAvatar avatar in m_AvatarsAi)
            {
                if (avatar == ignoredAvatar)
                {
                    continue;
                }

                // Height is dropped, so only distance on the ground plane counts; on a tie the
                // earlier avatar in m_AvatarsAi wins.
                Vector3 distvec = avatar.Position - position;
                distvec.y = 0;
                float dist = distvec.sqrMagnitude;
                if (dist < sqrclosest)
                {
                    sqrclosest = dist;
                    closest = avatar;
                }
            }

            return closest;
        }

        public SortedList<float, AiAvatar> GetClosestAvatars(Vector3 position, AiAvatar ignoredAvatar)
        {
            SortedList<float, AiAvatar> times = new SortedList<float, AiAvatar>();

            foreach (AiAvatar avatar in m_AvatarsAi)
            {
                if (avatar == ignoredAvatar)
                {
                    continue;
                }
                Vector3 distvec = avatar.Position - position;
                distvec.y = 0;
                float dist = distvec.sqrMagnitude;
                // A clashing distance is nudged once by 0.0001; if that key is also taken the
                // avatar is left out. Three avatars at 4.0 give keys 4.0 and 4.0001, and the third
                // is dropped.
                if (times.ContainsKey(dist))
                {
                    dist += 0.0001f;//To distinguish nearly the same values
                }
                if (!times.ContainsKey(dist))
                {
                    times.Add(dist, avatar);
                }
            }

            return times;
        }

        public AiAvatar GetClosestEnnemy(AiAvatar player)
        {
            // The opponent's brain does the search, so the result comes from the other team's
            // avatars.
            return OpponentTeam.AiBrain.GetClosestAvatar(player);
        }

        public SortedList<float, AiAvatar> GetClosestEnnemies(AiAvatar player)
        {
            return OpponentTeam.AiBrain.GetClosestAvatars(player);
        }

        public void GiveBallToAvatar(AiAvatar avatar)
        {
            // The ball is placed at ball-radius height, half a unit in front of the avatar.
            Vector3 position = new Vector3(0, Ball.Radius, 0);
            position += avatar.Position;
            position += avatar.AvatarControlled.Forward * 0.5f;

            // Velocity is only cleared on a non-kinematic body.
            if (!Ball.RigidBody.isKinematic)
            {
                Ball.RigidBody.velocity = Vector3.zero;
            }
            // The move is requested through the notifier as a TeleportTo event rather than by
            // setting the ball's position here.
            m_NotifierManager.SendEvent(EBallEvent.TeleportTo, position, avatar.AvatarControlled);

            // The avatar's home position becomes the goal position and is applied at once.
            avatar.HomePosition = Goal.Position;
            avatar.SetInstantHomePosition();
        }
        #endregion //Accessors

        #region Properties

        public Dictionary<string, float> Constants
        {
            get { return m_Constants; }
        }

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

        public AiAvatar BallCatcher
        {
            get
            {
                return m_BallCatcher;
            }
            set
            {
                m_BallCatcher = value;
            }
        }

        public AiAvatar Presser
        {
            get
            {
                return m_Presser;
            }
            set
            {
                m_Presser = value;
            }
        }

        public AiAvatar Blocker
        {
            get
            {
                return m_Blocker;
            }
            set
            {
                m_Blocker = value;
            }
        }

        public AiAvatar Marker
        {
            get
            {
                return m_Marker;
            }
            set
            {
                m_Marker = value;
            }
        }

        public AiAvatar Tackler
        {
            get
            {
                return m_Tackler;
            }
            set
            {
                m_Tackler = value;
            }
        }

        public AiAvatar CenterCaller
        {
            get
            {
                return m_CenterCaller;
            }
            set
            {
                m_CenterCaller = value;
            }
        }

        public List<AiAvatar> CenterRecievers
        {
            get
            {
                return m_CenterRecievers;
            }
            set
            {
                m_CenterRecievers = value;
            }
        }

        public bool ActionInProgress
        {
            get
            {
                return m_ActionInProgress;
            }
            set
            {
                m_ActionInProgress = value;
            }
        }

        public bool CenterCalled
        {
            get
            {
                // Derived from the receiver list that UpdateTeamInformations rebuilds; it has no
                // setter.
                return (m_CenterRecievers.Count != 0);
            }
        }
        #endregion //Accessors

        #region Convenience accessors
        public DataTable DataTable
        {
            // m_DataTable is cast on each access, so it must hold a Metegol DataTable.
            get { return (DataTable)m_DataTable; }
        }

        public Metegol.Ball.IBall Ball
        {
            get { return DataTable.Ball; }
        }

        public Metegol.Field.GoalME Goal
        {
            get { return DataTable.Goal; }
        }

        public Metegol.Team.ITeam OpponentTeam
        {
            get { return Team.OpponentTeam; }
        }
        #endregion //Convenience accessors
        #region IObject Observer implementation

        public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {
        }

        public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {
        }

        public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            // Registering with an observable routes all its action events to OnAction.
            observableObject.RegisterToEvent(this, OnAction);
        }

        public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, OnAction);
        }
        protected virtual void OnAction(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            // Only events at their End time are handled. Passes are split by type into center and
            // pass interception, and a CatchBall from any observed avatar resets TeamTackleClock.
            if (evt.m_Time == AvatarActionEvent.ETime.End)
            {
                switch (evt.m_Action)
                {
                    case AvatarActionEvent.EValue.Pass:
                        if (evt.m_PassType == EPassType.Center)
                        {
                            TryInterceptCenter(evt);
                        }
                        else
                        {
                            TryInterceptPass(evt);
                        }
                        break;
                    case AvatarActionEvent.EValue.CatchBall:
                        ResetClock("TeamTackleClock");
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion
    }
}
