/*
 * Builds a foosball match from the menu's exchange table. CanFactoryCreateGame accepts only the
 * MetegolEntra game mode, and PrepareDataTableFromExchangeTable creates or refreshes the shared
 * DataTable. ConfigureGame then creates the field, ball, teams, avatars, proxies and rules, in
 * that order, before handing off to the base class. Each step writes its objects into the one
 * DataTable, and later steps read earlier results from it: the ball needs the field, and the
 * avatars need the teams and the ball. ConfigurePlayers and ConfigureAi then attach human
 * controllers and AI agents to the teams and avatars already stored there.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


using Sports.Game;
using JalbeVio;

using Sports.Ai;
using MelvoNia;
using MelvoNia.Config;
using MelvoNia.HumanPlayer;

using static MelvoNia.Constants.Game;
using MelvoNia.Constants.ExchangeTable;

using Sports.View;
using Sports.Team;
using Sports.Actor;
using Metegol.Rules;
using Metegol.Field;
using Metegol.Team;
using Metegol.Ball;
using Metegol.Proxy;
using Metegol.Avatar;
using Metegol.Ai;
using Metegol.HumanPlayer;

using Sports.HumanPlayer;

using JalbeVio.DecoratableBehaviour;


namespace Metegol.Game
{
    public class GameFactory : MelvoNia.Game.AGameFactory<GameFactory, DataTable>
    {
        /// <summary>
        /// The constructor is private, so instances are meant to come from CreateInstance. It sets
        /// the cutscene that StartGame passes to InGame to ECutscene.Count, and it fetches the
        /// shared RulesManager that ConfigureRules fills later.
        /// </summary>
        private GameFactory()
        {
            m_Cutscene = ECutscene.Count;
            Singleton<RulesManager>.GetInstance(ref m_RulesManager);

        }

        /// <summary>
        /// If an instance is already registered with SingletonConstructor, its instance table is
        /// returned and no new factory is built. If no creator is registered, a warning is logged
        /// and this method registers itself as the creator. In both that case and the case where a
        /// creator exists but no instance does, a new GameFactory is constructed and returned.
        /// </summary>
        public new static JalbeVio.TalreVia CreateInstance()
        {
            if (SingletonConstructor.ContainsInstance(typeof(GameFactory)) == true)
            {
                return SingletonConstructor.GetInstanceTable(typeof(GameFactory));
            }
            else if (SingletonConstructor.ContainsConstructor(typeof(GameFactory)) == false)
            {
                Logger.Log("Warning", "GameFactory.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(GameFactory), CreateInstance);
            }

            return new GameFactory();
        }

        // based on exchange table date
        public override bool CanFactoryCreateGame(ExchangeTable exchangeTable)
        {
            // The MetegolEntra default only gives the cast a starting value. The final check also
            // needs resultStatus, so a missing GameMode key returns false even though the default
            // would match.
            EGameMode gameMode = EGameMode.MetegolEntra;
            object result = null;
            bool resultStatus = exchangeTable.GetElement(EMenu_Key.GameMode, ref result);
            if (resultStatus)
            {
                gameMode = (EGameMode)((int)result);
            }
            return (resultStatus && EGameMode.MetegolEntra == gameMode);
        }

        /// <summary>
        /// The first call builds the DataTable straight from the exchange table and returns it
        /// without calling PrepareDataTable. Later calls reuse the same table, refresh it, and
        /// return null if PrepareDataTable reports failure.
        /// </summary>
        public override Sports.ADataTable PrepareDataTableFromExchangeTable(Sports.View.ExchangeTable exchangeTable)
        {
            if (m_DataTable == null)
            {
                DataTable = new DataTable(exchangeTable);
                return DataTable;
            }

            bool status = DataTable.PrepareDataTable(exchangeTable);
            if (status == true)
            {
                return DataTable;
            }

            return null;
        }

        public override GameFSM ConfigureGame(Sports.View.View gameMaster)
        {
            // The &= operator still evaluates each call after a false, so all six steps always
            // run. Any single false makes the method return null instead of the base FSM. The
            // order matters: ConfigureBall reads the field's enum and its respawn point, and
            // ConfigureAvatars needs the teams, the field's enum and the ball for catch observers.
            bool retValue = true;

            retValue &= ConfigureField();
            retValue &= ConfigureBall();
            retValue &= ConfigureTeams();
            retValue &= ConfigureAvatars();
            retValue &= ConfigureProxys();
            retValue &= ConfigureRules();

            if (retValue)
            {
                return base.ConfigureGame(gameMaster);
            }

            return null;
        }

        public override bool ConfigurePlayers<AvatarInterface>(List<IHumanPlayer<AvatarInterface>> humanPlayers)
        {
            // Every index up to PlayersMaxCount is configured. ConfigurePlayer returns true on
            // every path, so retValue stays true unless an exception escapes.
            bool retValue = true;
            int i = 0;

            for (i = 0 ; i < DataTable.PlayersMaxCount ; ++i)
            {
                retValue &= ConfigurePlayer(i);
            }

            if (retValue && DataTable.Players != null)
            {
                // Each stored player is cast to IHumanPlayer<AvatarInterface> as it is copied into
                // the caller's list, which must not be null.
                foreach (IHumanPlayer<AvatarInterface> humanPlayer in DataTable.Players)
                {
                    humanPlayers.Add(humanPlayer);
                }
            }

            return retValue;
        }

        #region Configure Player

        public override bool ConfigureAi(AiManager aiManager)
        {
            if (aiManager == null)
            {
                Logger.Log("Error", "Cannot find Manager. IA Initialization aborted.");
                return false;
            }

            // The array holds one slot per team, indexed by team number, so it assumes exactly two
            // teams.
            float[] difValues = new float[] { 1f, 1f };
            float difficulty = 0f;

            //ExchangeTable Game Difficulty takes priority over Debug Difficulty (that can be overriden via GUI)
            object ogDif = null;
            // Difficulty is chosen in this order. The exchange table's DifficultyValue comes
            // first. If that is absent and the debug difficulty is Count, the debug override value
            // is used. Otherwise the Game config is read under "Difficulty_" followed by the debug
            // enum's name.
            bool localDifBool = DataTable.ExchangeTableReference.GetElement(ESelection_Key.DifficultyValue, ref ogDif);
            if (localDifBool == false)
            {
                if (DebugComponent_AI.Difficulty == EDifficulty.Count)
                {
                    difficulty = DebugComponent_AI.OverrideDifficultyTeam;
                }
                else
                {
                    ConfigFile configAI = (ConfigFile)ConfigManager.Instance.GetConfigFile(EConfigFile.Game);
                    difficulty = configAI.GetPropertyAsFloat("Difficulty_" + DebugComponent_AI.Difficulty.ToString());
                }
            }
            else
            {
                // This unboxes the stored value, so it must hold a boxed float.
                difficulty = (float)ogDif;
            }

            // A team whose index appears anywhere in PlayersSide has a human on it and gets
            // difficulty 1. Every other team gets the chosen difficulty. For example, PlayersSide
            // {0} with a difficulty of 0.5 gives difValues {1, 0.5}.
            for (int j = 0; j < DataTable.Teams.Length; ++j)
            {
                bool isManual = false;
                if (DataTable.PlayersSide != null)
                {
                    for (int x = 0; x < DataTable.PlayersSide.Length; ++x)
                    {
                        if (DataTable.PlayersSide[x] == j)
                        {
                            isManual = true;
                            break;
                        }
                    }
                }

                if (isManual == true)
                {
                    difValues[j] = 1f;
                }
                else
                {
                    difValues[j] = difficulty;
                }
            }

            //AiManager
            aiManager.SetDelegate(new AiManagerDelegateTyped<IAvatar>());
            // Agents are added below at two levels: individual avatars and the goalkeeper at level
            // 0, team agents at level 1.
            aiManager.ConfigureLevel(2);
            aiManager.Enabled = true;

            for (int i = 0; i < DataTable.Teams.Length; i++)
            {
                for (int j = 0; j < DataTable.Teams[i].Avatars.Length; j++)
                {
                    // Each field avatar gets its own AiAvatar. It is registered with both the
                    // AiManager and the DataTable and observes that avatar's actions. The avatar
                    // is then deselected and its controller colour set to black. Whether the bot
                    // is active follows the debug AI flag.
                    IAvatar avatar = DataTable.Teams[i].Avatars[j];
                    AiAvatar bot = new AiAvatar(avatar, DataTable);
                    bot.ModulateDifficulty(difValues[i]);
                    aiManager.AddAgent(bot, 0);
                    DataTable.AddAgent(bot);

                    avatar.AddAvatarActionObserver(bot);
                    bot.Enable = DebugComponent_AI.AiEnabled;

                    avatar.SelectPlayer(false);
                    avatar.SetControllerColor(Color.black);

                }
            }

            // There is a single goalkeeper agent for the whole match. Its difficulty is fixed at
            // 1, whatever sides the humans are on.
            AiGoalKeeper agk = new AiGoalKeeper(DataTable.GoalKeeper, DataTable);
            agk.ModulateDifficulty(1f);
            aiManager.AddAgent(agk, 0);
            DataTable.AddGoalKeeperAgent(agk);
            DataTable.GoalKeeper.AddAvatarActionObserver(agk);

            // Add All avatar observers (for goalkeeper from opposite teams)
            foreach (IAvatar avatar in DataTable.Avatars)
            {
                // The goalkeeper is skipped here because its observer was already added above;
                // registering it again would add the agent twice.
                if (avatar != DataTable.GoalKeeper)
                {
                    avatar.AddAvatarActionObserver(agk);
                }
            }

            // The goalkeeper agent runs if either the general AI flag or the goalkeeper-only debug
            // flag is set.
            agk.Enable = DebugComponent_AI.AiEnabled || DebugComponent_AI.AiEnabledGoalkeeper;

            DataTable.GoalKeeper.SelectPlayer(false);
            DataTable.GoalKeeper.SetControllerColor(Color.black);


            //AiTeams
            for (int i = 0; i < DataTable.Teams.Length; i++)
            {
                // The team agent reuses its team's difficulty and observes every avatar on the
                // opposing team, which relies on the OpponentTeam links set in ConfigureTeams.
                AiTeam team = new AiTeam(DataTable.Teams[i], DataTable);
                team.ModulateDifficulty(difValues[i]);

                foreach (IAvatar avatar in DataTable.Teams[i].OpponentTeam.Avatars)
                {
                    avatar.AddAvatarActionObserver(team);
                }
                aiManager.AddAgent(team, 1);

                // Each avatar's AiBrain is read here, after the per-avatar agents above have been
                // built.
                foreach (IAvatar avatar in DataTable.Teams[i].Avatars)
                {
                    team.AddAgent(avatar.AiBrain);
                }
                team.Waiting();
            }


            return true;
        }
        #endregion

        #region Start game
        public override GameState StartGame()
        {
            // The cutscene value comes from the constructor, and the story-mode flag is the same
            // one passed to vest selection in ConfigureTeams.
            return new InGame(m_Cutscene, m_StoryMode);
        }
        #endregion

        #region Configure Subsystems

        #region Configure Team Stuff
        /// <summary>
        /// Creates all the game teams
        /// </summary>
        /// <returns></returns>
        private bool ConfigureTeams()
        {
            int i;
            object result = null;
            // ETeam.Count fills each slot until its key has been read.
            ETeam[] teamEnums = new ETeam[2];

            // Get Team IDs from exchange table

            for (i = 0; i < 2; i++)
            {
                teamEnums[i] = ETeam.Count;
                // Team keys are consecutive enum values, so Team0 + 1 reads the second team. A
                // missing key aborts before any team object is created.
                bool status = DataTable.ExchangeTableReference.GetElement((ESelection_Key)((int)ESelection_Key.Team0 + i), ref result);

                if (!status)
                {
                    Logger.Log("Error", "Cannot find TeamId in ExchangeTable.");
                    return false;
                }

                // The stored value is unboxed as an int and then cast to the team enum.
                teamEnums[i] = (ETeam)((int)result);
            }

            //Get Vests
            EVest[] vestEnums = new EVest[2];
            ConfigVests configVests = (ConfigVests)ConfigManager.Instance.GetConfigFile(EConfigFile.Vests);
            // ConfigureMatchVests fills vestEnums in place from both team choices together, plus
            // story mode.
            configVests.ConfigureMatchVests(teamEnums, ref vestEnums, m_StoryMode);

            // Set the teams and their properties
            for (i = 0; i < 2; i++)
            {
                // Each team gets a new GameObject. The component added to it depends on the team
                // enum: EasternIceCubes maps to IceCubes, IntentionalFoolers to
                // IntentionalFoulers, and Ultimate to Ultimates. A value not listed in the switch
                // leaves team null.
                GameObject newTeam = new GameObject();


                ITeam team = null;
                switch (teamEnums[i])
                {
                    case ETeam.Stripped:
                        team = newTeam.AddComponent<Metegol.Team.Stripped>();
                        break;
                    case ETeam.RollingPlayers:
                        team = newTeam.AddComponent<Metegol.Team.RollingPlayers>();
                        break;
                    case ETeam.EasternIceCubes:
                        team = newTeam.AddComponent<Metegol.Team.IceCubes>();
                        break;
                    case ETeam.Unibrownies:
                        team = newTeam.AddComponent<Metegol.Team.Unibrownies>();
                        break;
                    case ETeam.IntentionalFoolers:
                        team = newTeam.AddComponent<Metegol.Team.IntentionalFoulers>();
                        break;
                    case ETeam.PinkGang:
                        team = newTeam.AddComponent<Metegol.Team.PinkGang>();
                        break;
                    case ETeam.Tanneds:
                        team = newTeam.AddComponent<Metegol.Team.Tanneds>();
                        break;
                    case ETeam.Granates:
                        team = newTeam.AddComponent<Metegol.Team.Granates>();
                        break;
                    case ETeam.Ultimate:
                        team = newTeam.AddComponent<Metegol.Team.Ultimates>();
                        break;
                }


                if (team == null)
                {
                    Logger.Log("Error", "Cannot add Team.Team Component.");
                    return false;
                }

                // Objects are named "Team 0" and "Team 1", and TeamIdentifier is that same loop
                // index.
                newTeam.name = "Team " + i;

                team.TeamIdentifier = i;
                team.TeamEnum = teamEnums[i];
                team.AvatarsMaxCount = 2;
                team.FormationTable = DataTable.FormationTable;
                // The HumanPlayers array is sized from the per-team maximum. ConfigurePlayer later
                // fills it slot by slot.
                team.HumanPlayers = new HumanPlayer<IAvatar, ITeam>[m_DataTable.TeamPlayerMaxCount[i]];
                team.VestEnum = vestEnums[i];

                // Team data and compositions both come from the Teams config, looked up by the
                // team enum.
                ConfigTeams configTeams = (ConfigTeams)ConfigManager.Instance.GetConfigFile(EConfigFile.Teams);
                team.SetDatas(configTeams.GetDatas(teamEnums[i]));
                team.SetCompositions(configTeams.GetComposition(teamEnums[i]));
                JalbeVio.Scene.SetParent(newTeam.transform, JalbeVio.Finder.FindRoot("Game"), false);
                DataTable.AddTeam(team);
            }

            //The teams now that they are the opponents of each other
            DataTable.Teams[0].OpponentTeam = DataTable.Teams[1];
            // Both teams are linked to each other. ConfigureAi reads these links when it makes
            // team agents observe opponents.
            DataTable.Teams[1].OpponentTeam = DataTable.Teams[0];

            return true;
        }
        #endregion

        #region Configure Avatar
        private bool ConfigureAvatars()
        {
            int i, j;
            object result = null;

            ITeam[] teams = DataTable.Teams;

            for (j = 0; j < teams.Length; j++)
            {
                // Two avatars per team, matching the AvatarsMaxCount set in ConfigureTeams.
                int n = 2;
                Metegol.Avatar.Avatar[] avatars = teams[j].GenerateAvatars<Metegol.Avatar.Avatar>(m_AssetManager, m_ConfigManager, n);
                object[] avatarStatsAux = null;
                // Stats keys follow Team1Stats in enum order, so team 0 reads Team1Stats and team
                // 1 reads the next key.
                int elem = (int)ESelection_Key.Team1Stats + j;
                DataTable.ExchangeTableReference.GetElement((ESelection_Key)elem, ref result);
                // The as-cast yields null when the stored value is not an object array. In that
                // case the team's own InflateAvatarBehaviour is used below.
                avatarStatsAux = result as object[];

                // The Ultimate team ignores the exchange-table stats. It builds an array of three
                // items: ESpirit.Ultimate, then the same partner-team list twice. The second item
                // supplies each avatar's dribble team and the third its special-skill team.
                if (teams[j].TeamEnum == ETeam.Ultimate)
                {
                    List<object> partners = new List<object>();
                    ConfigTeams configTeams = (ConfigTeams)ConfigManager.Instance.GetConfigFile(EConfigFile.Teams);
                    EAvatar[][] comp = configTeams.GetComposition(teams[j].TeamEnum);
                    if (comp.IsValid("GameFactory.ConfigureAvatar - TeamComposition"))
                    {

                        EAvatar[] compOrdered = comp[0];
                        foreach (EAvatar s in compOrdered)
                        {
                            // Each avatar enum name in composition row 0 is parsed as an ETeam.
                            // Enum.Parse throws if a name has no matching ETeam member.
                            ETeam eTeam = (ETeam)System.Enum.Parse(typeof(ETeam), s.ToString());
                            partners.Add(eTeam);
                        }
                    }
                    else
                    {
                        // When the composition is not valid, this fixed list is used. Avatar 0
                        // then gets EasternIceCubes for both dribble and special skill, and avatar
                        // 1 gets IntentionalFoolers for both.
                        partners.Add(ETeam.EasternIceCubes);
                        partners.Add(ETeam.IntentionalFoolers);
                        partners.Add(ETeam.Granates);
                        partners.Add(ETeam.Unibrownies);
                        partners.Add(ETeam.Tanneds);
                    }

                    avatarStatsAux = new object[] 
                        { 
                            ESpirit.Ultimate, 
                            partners.ToArray(),
                            partners.ToArray()
                        };


                }

                for (i = 0; i < n; i++)
                {
                    avatars[i].Initialize();
                    AvatarDirector director = new AvatarDirector(avatars[i]);
                    avatars[i].Director = director;
                    avatars[i].DataTable = m_DataTable;
                    // A blob shadow is added only at quality levels 0 and 1, and not on the
                    // EasternIceCubes or IntentionalFoolers fields. The goalkeeper and the ball
                    // use the same condition.
                    if (QualitySettings.GetQualityLevel() <= 1 && m_DataTable.Field.FieldEnum != ETeam.EasternIceCubes && m_DataTable.Field.FieldEnum != ETeam.IntentionalFoolers)
                    {
                        avatars[i].InitBlobShadow();
                    }

                    teams[j].RegisterAvatarToTeam(director);
                    if (!avatars[i].rigidbody.isKinematic)
                    {
                        avatars[i].rigidbody.velocity = new Vector3(0, 0, 0);
                    }

                    // The standard behaviour is installed first and decorators are stacked on it:
                    // first the dribble decorator, then head-look on top.
                    director.SetDefaultBehaviour<AvatarComponentStandard>(new AvatarComponentStandard.Builder());

                    if (avatarStatsAux == null)
                    {
                        teams[j].InflateAvatarBehaviour(director);
                    }
                    else
                    {
                        // Avatar i picks its own entry from the dribble list and the special-skill
                        // list, so the lists need at least two entries.
                        ETeam dribble = (ETeam)(int)(avatarStatsAux[1] as object[])[i];
                        ETeam ss = (ETeam)(int)(avatarStatsAux[2] as object[])[i];
                        InflateAvatarBehaviour(director, dribble, ss);
                    }

                    director.DecorateBehaviour<AvatarDecoratorHeadLook, AvatarDecoratorHeadLook.Builder>(Singleton<AvatarDecoratorHeadLook.Builder>.Instance);
                    DataTable.AddAvatar(director);

                    // Teams start on opposite sides of the table. Team 0 is at x = -10 and team 1
                    // at x = 10 (-10 + 20 * j). The two avatars of each team sit at z = 0 and z =
                    // 6.
                    director.Transform.position = new Vector3(-10 + 20 * j, (0 * 3.0f), 6f * i);
                    director.Move(Vector3.zero, EMoveType.Normal);

                }
            }

            // Generate GoalKeeper
            ETeam goalkeeperTeam = ETeam.Stripped;
            // The goalkeeper uses the first team enum, starting from Stripped, that neither side
            // picked. If every value is taken, it stays Stripped.
            for (ETeam team = ETeam.Stripped; team < ETeam.Count; team++)
            {
                if (team != teams[0].TeamEnum && team != teams[1].TeamEnum)
                {
                    goalkeeperTeam = team;
                    break;
                }
            }
            Metegol.Avatar.Avatar goalkeeper = Metegol.Team.Team.GenerateGoal<Metegol.Avatar.Avatar>(m_AssetManager, m_ConfigManager, goalkeeperTeam);
            // If the goalkeeper prefab is invalid, no goalkeeper is added, but the method still
            // returns true.
            if (goalkeeper.IsValid("GoalKeeper Avatar"))
            {
                goalkeeper.Initialize();
                AvatarDirector director = new AvatarDirector(goalkeeper);
                goalkeeper.Director = director;
                goalkeeper.DataTable = m_DataTable;
                if (QualitySettings.GetQualityLevel() <= 1 && m_DataTable.Field.FieldEnum != ETeam.EasternIceCubes && m_DataTable.Field.FieldEnum != ETeam.IntentionalFoolers)
                {
                    goalkeeper.InitBlobShadow();
                }
                if (!goalkeeper.rigidbody.isKinematic)
                {
                    goalkeeper.rigidbody.velocity = new Vector3(0, 0, 0);
                }

                director.SetDefaultBehaviour<AvatarComponentStandard>(new AvatarComponentStandard.Builder());
                director.DecorateBehaviour<AvatarDecoratorGoalkeeper, AvatarDecoratorGoalkeeper.Builder>(Singleton<AvatarDecoratorGoalkeeper.Builder>.Instance);

                director.DecorateBehaviour<AvatarDecoratorHeadLook, AvatarDecoratorHeadLook.Builder>(Singleton<AvatarDecoratorHeadLook.Builder>.Instance);

                DataTable.AddGoalKeeper(director);

                // The goalkeeper is placed at (0, 0, 8), centred between the two team columns.
                goalkeeper.Transform.position = new Vector3(0, 0, 8f);
                goalkeeper.Move(Vector3.zero, EMoveType.Normal);

            }

            // Every ordered pair of distinct, non-null avatars is linked as change-owner
            // observers. With four avatars that makes twelve links. Each avatar also observes ball
            // catches, which requires ConfigureBall to have run.
            foreach (AvatarDirector avatar in DataTable.Avatars)
            {
                if (avatar == null)
                {
                    continue;
                }

                foreach (AvatarDirector otherAvatar in DataTable.Avatars)
                {
                    if (otherAvatar == null)
                    {
                        continue;
                    }

                    if (avatar == otherAvatar)
                    {
                        continue;
                    }
                    avatar.AddChangeOwnerObserver(otherAvatar);
                }

                DataTable.Ball.AddCatchBallObserver(avatar);
            }

            return true;
        }
        #endregion

        #region Configure Field
        private bool ConfigureField()
        {
            ETeam fieldEnum = ETeam.Ultimate;
            object result = null;

            //Get the field from the exchange table.
            bool status = DataTable.ExchangeTableReference.GetElement(ESelection_Key.Field, ref result);
            // A missing Field key stops the method here, before anything is instantiated.
            if (!JalbeVio.Scene.CheckAssertion(status, "Field key not found in exchange table"))
                return false;

            // Fields are identified by team enum values, and the field's enum is later read by the
            // ball, the avatars and the blob-shadow checks.
            fieldEnum = (ETeam)((int)result);


            //Then creates the field
            string fieldPath = fieldEnum.ToString();
            // The prefab path is MetegolEntra followed by a slash and the field enum's name.
            fieldPath = EGameMode.MetegolEntra.ToString() + "/" + fieldPath;
            GameObject fieldGO = m_AssetManager.InstantiatePrefab(EActorType.Field.ToString(), fieldPath);
            if (fieldGO.IsValid(fieldPath) == false)
            {
                return false;
            }
            Field.Field field = fieldGO.GetOrAddComponent<Field.Field>();
            if (field == null)
            {
                Logger.Log("Error", "Cannot add Field.Field Component.");
                return false;
            }
            QualityManager qualitymanager = fieldGO.GetOrAddComponent<QualityManager>();
            // The QualityManager is set up only if the component could be obtained. A null result
            // does not stop the field from being built.
            if(qualitymanager != null)
            {
                qualitymanager.ConfigureQualityManager(fieldEnum, EGameMode.Foosball);
            }
            field.Initialize(m_DataTable, EActorType.Field.ToString(), fieldEnum, 1);
            JalbeVio.Scene.SetParent(field.transform, JalbeVio.Finder.FindRoot("Game"), false);
            DataTable.AddField(field);

            return true;
        }
        #endregion

        #region Configure Ball
        private bool ConfigureBall()
        {
            //Get Ball 
            ConfigFieldBallTable configFieldBall = (ConfigFieldBallTable)ConfigManager.Instance.GetConfigFile(EConfigFile.FieldBallTable);
            // The ball prefab depends on the field, so m_DataTable.Field must already be set by
            // ConfigureField.
            EBall ballEnum = configFieldBall.GetBallFromField(m_DataTable.Field.FieldEnum);

            GameObject ball = m_AssetManager.InstantiatePrefab(EActorType.Ball.ToString(), "MetegolEntra/" + ballEnum.ToString());

            if (ball.IsValid("MetegolEntra/" + ballEnum.ToString()) == false)
            {
                return false;
            }

            //HACK: THiS WILL LOAD SOMEHOW THE TRAIL OBJECT
            GameObject trail = m_AssetManager.InstantiatePrefab(EActorType.Ball.ToString(), "TrailFader");
            // The trail is optional. If it loads, it is parented to the ball at local origin so it
            // follows the ball.
            if (trail.IsValid("TrailFader"))
            {
                trail.transform.parent = ball.transform;
                trail.transform.localPosition = new Vector3(0, 0, 0);
            }

            //Add Ball Component
            Ball.Ball xkball = ball.AddComponent<Ball.Ball>();
            if (xkball == null)
            {
                Logger.Log("Error", "Cannot add Ball.Ball Component.");
                return false;
            }

            //Fix blob shadow to size
            if (QualitySettings.GetQualityLevel() <= 1 && m_DataTable.Field.FieldEnum != ETeam.EasternIceCubes && m_DataTable.Field.FieldEnum != ETeam.IntentionalFoolers)
            {
                BlobShadow bs = xkball.GameObject.AddComponent<BlobShadow>();
                // The shadow radius is reduced to 40% of its default to fit the ball.
                bs.m_Radius *= 0.40f;
            }

            xkball.name = "Ball";
            xkball.Datatable = m_DataTable;
            ConfigBalls configBalls = (ConfigBalls)ConfigManager.Instance.GetConfigFile(EConfigFile.Balls);
            // Stats are always read for EBall.Default, whichever ball prefab was chosen above.
            xkball.SetStats(configBalls.GetStats(EBall.Default));

            xkball.InternalBehaviourComponent = new BallComponentStandard(xkball);

            if (DebugComponent_Actor.DebugBall)
            {
                // In debug mode, the debug decorator wraps the standard behaviour rather than
                // replacing it.
                xkball.InternalBehaviourComponent = new BallDecoratorDebug(xkball.InternalBehaviourComponent);
            }
            xkball.FreeMove();
            JalbeVio.Scene.SetParent(xkball.transform, JalbeVio.Finder.FindRoot("Game"), false);

            IField field = DataTable.Field;

            // The respawn point is a child named MERespawnBall under the field. If it is missing,
            // the method returns false.
            Transform respawnTransform = JalbeVio.Finder.FindTransform(field.GameObject.transform, "MERespawnBall", false);
            if (respawnTransform == null)
            {
                Logger.Log("Error", "Cannot find respawn position for ball.");
                return false;
            }
            // The ball is raised by its radius so it rests on the respawn point instead of sinking
            // into it.
            xkball.transform.position = respawnTransform.position + Vector3.up * xkball.Radius;
            xkball.rigidbody.velocity = new Vector3(0, 0, 0);

            DataTable.AddBall(xkball);

            // The ball is stored in the DataTable but left inactive, so it does not appear until
            // something reactivates it.
            xkball.GameObject.SetActive(false);

            return true;
        }
        #endregion

        #region Configure Rules
        private bool ConfigureRules()
        {
            // Rules are registered under string keys in the shared RulesManager. This set is added
            // in every build.
            m_RulesManager.AddRule("CatchBall", new CatchBallRule(m_DataTable));
            m_RulesManager.AddRule("BallHolderRule", new BallHolderRule(m_DataTable));
            m_RulesManager.AddRule("GameRule", new GameRule(m_DataTable));
            m_RulesManager.AddRule("Contact", new ContactRule(m_DataTable));
            m_RulesManager.AddRule("ControllerRule", new ControllerRule(m_DataTable));
            m_RulesManager.AddRule("PassSuccessRule", new PassSuccessRule(m_DataTable));
            m_RulesManager.AddRule("ShootSuccessRule", new ShootSuccessRule(m_DataTable));
            m_RulesManager.AddRule("TackleSuccessRule", new TackleSuccessRule(m_DataTable));
            m_RulesManager.AddRule("DribbleSuccessRule", new DribbleSuccessRule(m_DataTable));
            m_RulesManager.AddRule("FreeKickRule", new FreeKickRule(m_DataTable));


            // The team-specific dribble and special-skill rules are added only when
            // LockTableManager reports that this is not the demo version.
            if (!Singleton<MelvoNia.LockTableManager>.Instance.IsDemoVersion)
            {
                //Team Dribble Rules
                m_RulesManager.AddRule("IceCubesDribbleRule", new IceCubesDribbleRule(m_DataTable));

                //Team Special Skill Rules
                m_RulesManager.AddRule("IceCubesSpecialSkillRule", new IceCubesSpecialSkillRule(m_DataTable));
                m_RulesManager.AddRule("IntentionalFoolersSpecialSkillRule", new IntentionalFoolersSpecialSkillRule(m_DataTable));

                m_RulesManager.AddRule("PinkGangDribbleRule", new PinkGangDribbleRule(m_DataTable));
                m_RulesManager.AddRule("PinkGangSpecialSkillRule", new PinkGangSpecialSkillRule(m_DataTable));
            }

            return true;
        }
        #endregion

        #region Configure Actor Event Proxys
        private bool ConfigureProxys()
        {
            //Avatar -> Ball
            ActorProxyFactory<AvatarToBallProxy, IAvatarPrivate, IBall> avatarToBallProxyFactory = null;

            // The proxy factory's creator is registered first, so that the GetInstance call below
            // can build the singleton.
            if (SingletonConstructor.ContainsConstructor(typeof(ActorProxyFactory<AvatarToBallProxy, IAvatarPrivate, IBall>)) == false)
            {
                SingletonConstructor.PushCreatorTable(typeof(ActorProxyFactory<AvatarToBallProxy, IAvatarPrivate, IBall>), ActorProxyFactory<AvatarToBallProxy, IAvatarPrivate, IBall>.CreateInstance);
            }
            Singleton<ActorProxyFactory<AvatarToBallProxy, IAvatarPrivate, IBall>>.GetInstance(ref avatarToBallProxyFactory);
            // The factory is then added to the global proxy set, linking avatar events to the
            // ball.
            ActorProxyFactorySet.AddActorControllerProxyToSet(avatarToBallProxyFactory);

            return true;
        }
        #endregion

        #region Configure Players
        /// <summary>
        /// Configure human player instans
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private bool ConfigurePlayer(int index)
        {
            // Player ids start at 1, so index 0 becomes EPlayerId value 1.
            EPlayerId playerId = (EPlayerId)(index + 1);
            HumanPlayer<IAvatar, ITeam> player = null;

            // The default controller is the index itself. It is replaced by PlayersControllerIdx
            // when that array exists.
            EController controller = (EController)index;

            if (m_DataTable.PlayersControllerIdx != null)
            {
                controller = (EController)m_DataTable.PlayersControllerIdx[index];
            }
            else
            { // fallback use 0..n

                // In the fallback, types 1, 2 and 3 map to Keyboard1, Keyboard2 and Keyboard1Only.
                // Any other type keeps the index-based controller, and the error is logged on
                // every fallback.
                int type = m_DataTable.PlayersControllerType[index];

                if (type == 1)
                {
                    controller = EController.Keyboard1;
                }
                if (type == 2)
                {
                    controller = EController.Keyboard2;
                }
                if (type == 3)
                {
                    controller = EController.Keyboard1Only;
                }
                Logger.Log("Error", "GameFactory.ConfigurePlayer failed m_DataTable.PlayersControllerIdx is null");
            }

            player = new Metegol.HumanPlayer.HumanPlayer(
                                                playerId,
                                                DataTable,
                                                controller);



            // The profile is loaded and the controls registered before the controllers are added.
            player.LoadProfile();
            player.RegisterControls();


            DefensiveController defensiveController = new DefensiveController(player);
            OffensiveController offensiveController = new OffensiveController(player);

            // Key 1 holds the defensive controller and key 2 the offensive one.
            // ActivateController(1) at the end starts the player on defence.
            player.AddController(1, defensiveController);
            player.AddController(2, offensiveController);

            DataTable.AddPlayer(player);

            int sideIndex = DataTable.PlayersSide[index];
            // The count for that side becomes the player's slot in the team's HumanPlayers array.
            int playerIndexInTeam = DataTable.TeamPlayersCount(sideIndex);
            player.Enabled = true;

            player.Team = DataTable.Teams[sideIndex];
            player.Team.HumanPlayers[playerIndexInTeam] = player;


            // The new player is linked in both directions with each teammate in a lower slot. For
            // example, the player in slot 1 is linked with slot 0.
            for (int i = 0; i < playerIndexInTeam; ++i)
            {
                player.Team.HumanPlayers[i].AddPlayerInTeam(player);
                player.AddPlayerInTeam(player.Team.HumanPlayers[i]);
            }
            // Avatars are picked from the end of the team's array using the global player index,
            // not the slot within the team. With two avatars, index 0 controls avatar 1 and index
            // 1 controls avatar 0.
            player.SetControllable(player.Team.Avatars[player.Team.Avatars.Length - 1 - index]);
            player.ActivateController(1);

            return true;
        }

        /// <summary>
        /// Inflate Avatar with the corresponding dribble and special skill
        /// </summary>
        /// <param name="dribble"></param>
        /// <param name="ss"></param>
        private void InflateAvatarBehaviour(IAvatar avatar, ETeam dribble, ETeam ss)
        {
            // The builder type name is built from the dribble team. For PinkGang it is
            // "Metegol.Avatar.AvatarDecoratorPinkGangDribble+Builder", where the plus sign is how
            // reflection names a nested Builder type. Type.GetType returns null if no such type
            // exists.
            string specialSkill = "Metegol.Avatar.AvatarDecorator" + dribble.ToString() + "Dribble+Builder";

            avatar.DecorateBehaviour(Type.GetType(specialSkill));
            // The special skill is registered separately from the dribble decorator and can come
            // from a different team.
            avatar.RegisterSpecialSkill(ss);
        }

        #endregion

        #endregion

        #region Accessors
        /// <summary>
        /// This property wraps m_DataTable. PrepareDataTableFromExchangeTable sets it on first use.
        /// </summary>
        public DataTable DataTable
        {
            get { return m_DataTable; }
            set { m_DataTable = value; }
        }

        /// <summary>
        /// The story-mode flag is read-only here. It is passed to vest selection and to InGame.
        /// </summary>
        public bool StoryMode
        {
            get { return m_StoryMode; }
        }
        #endregion

        #region Data members
        /// <summary>
        /// This is obtained in the constructor and filled by ConfigureRules.
        /// </summary>
        private RulesManager m_RulesManager;
        private bool m_StoryMode;
        /// <summary>
        /// This starts as ECutscene.Count and is passed unchanged to InGame by StartGame.
        /// </summary>
        private ECutscene m_Cutscene;
        #endregion

    }
}
