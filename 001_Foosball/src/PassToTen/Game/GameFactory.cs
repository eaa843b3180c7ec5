/*
 * Builds a PassToTen match from the menu's exchange table. CanFactoryCreateGame checks the
 * game-mode key, and PrepareDataTableFromExchangeTable creates or refreshes the DataTable that
 * every later step reads from and writes into. ConfigureGame then builds field, ball, teams,
 * avatars, actor proxies and rules in that order. Later steps read objects that earlier steps
 * stored in the DataTable: the ball prefab depends on the field, and avatars depend on teams and
 * the ball. ConfigurePlayers and ConfigureAi are separate overrides that attach human controllers
 * and AI agents to the teams and avatars already in the DataTable. Each step reports failure by
 * returning false, and ConfigureGame turns any false into a null state machine.
 */
#region Includes
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JalbeVio;
// Classes needed
using PassToTen;
using PassToTen.Ai;
using PassToTen.Ball;
using PassToTen.Field;
using PassToTen.Proxy;
using PassToTen.Rules;
using PassToTen.HumanPlayer;
using PassToTen.Team;
using Sports;
using Sports.Actor;
using Sports.Ai;
using Sports.Game;
using Sports.HumanPlayer;
using Sports.View;
using MelvoNia;
using MelvoNia.Config;
using static MelvoNia.Constants.Game;
#endregion

namespace PassToTen.Game
{
    /// <summary>
    /// Pass To Ten game factory.
    /// </summary>
    public class GameFactory : MelvoNia.Game.AGameFactory<GameFactory, DataTable>
    {
        #region Variables
        /// <summary>
        /// Shared RulesManager instance, filled in by the constructor; ConfigureRules registers
        /// every match rule into it under a string key.
        /// </summary>
        private RulesManager m_RulesManager;
        // Strory Mode Cinematic
        private ECutscene m_Cutscene;
        /// <summary>
        /// Handed with m_Cutscene to the InGame state in StartGame and exposed read-only through
        /// StoryMode.
        /// </summary>
        private bool m_StoryMode;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        private GameFactory()
        {
            // ECutscene.Count serves as the "no cutscene" value that StartGame passes to InGame.
            m_Cutscene = ECutscene.Count; // No cutscene on PassToTen
			// GetInstance writes the shared RulesManager into the field by ref, so rules added
			// later land in that shared manager rather than a private copy.
			Singleton<RulesManager>.GetInstance(ref m_RulesManager);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// The constructor is private, so this is the construction path used through the
        /// SingletonConstructor tables. When an instance is already registered, it returns that
        /// table. Otherwise it may register itself as creator and then builds a new factory.
        /// </summary>
        public static TalreVia CreateInstance()
        {
            // An existing registered instance wins, so repeated calls do not build a second
            // factory.
            if (SingletonConstructor.ContainsInstance(typeof(GameFactory)))
            {
                return SingletonConstructor.GetInstanceTable(typeof(GameFactory));
            }
            // Reaching here without a registered creator means the method was called directly. It
            // logs a warning and registers itself, so later lookups go through the table.
            if (!SingletonConstructor.ContainsConstructor(typeof(GameFactory)))
            {
                Logger.Log("Warning", "GameFactory.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(GameFactory), CreateInstance);
            }
            return new GameFactory();
        }

        /// <summary>
        /// Determines if this factory can create this particular game based on the contents of the exchange table.
        /// </summary>
        /// <param name="exchangeTable">Exchange table. Generalized data for configuring the game.</param>
        /// <returns>True if the game can be created.</returns>
        public override bool CanFactoryCreateGame(ExchangeTable exchangeTable)
        {
            // This default never decides the result by itself: the return also requires that the
            // key was found.
            EGameMode gameMode = EGameMode.PassToTen;
            object gameModeAsObject = null;
            // GetElement reports whether the key exists and writes the stored value into
            // gameModeAsObject by ref.
            bool exchangeTableContainsGameMode = exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.EMenu_Key.GameMode, ref gameModeAsObject);
            if (exchangeTableContainsGameMode)
            {
                // Unboxing cast; a stored value that is not an EGameMode throws
                // InvalidCastException here.
                gameMode = (EGameMode)gameModeAsObject;
            }
            // With the key missing, the result is false even though gameMode still holds its
            // PassToTen default.
            return exchangeTableContainsGameMode && gameMode == EGameMode.PassToTen;
        }

       /// <summary>
        /// Creates a game specific datatable.
        /// </summary>
        /// <param name="exchangeTable">Exchange table. Generalized data for configuring the game.</param>
        public override ADataTable PrepareDataTableFromExchangeTable(ExchangeTable exchangeTable)
        {
            // The first call builds the DataTable from the exchange table. Later calls reuse the
            // same instance and re-prepare it. The result is null only when re-preparing reports
            // failure.
            if (m_DataTable == null)
            {
                this.DataTable = new DataTable(exchangeTable);
                return DataTable;
            }
            else if (DataTable.PrepareDataTable(exchangeTable))
            {
                return DataTable;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Configures the things left to configure after the datatable should have been set.
        /// </summary>
        /// <param name="gameMaster">View when the factory is set
        /// as browser would return the last view.</param>
        public override GameFSM ConfigureGame(View gameMaster)
        {
            // The `&=` on bools is not short-circuit, so every Configure step below runs even
            // after an earlier one returned false.
            bool correctlyConfigured = true;
            // The field comes first because ConfigureBall picks its prefab from
            // DataTable.Field.FieldEnum. ConfigureAvatars also reads the field to decide on blob
            // shadows.
            correctlyConfigured &= ConfigureField();
            // The ball must exist before ConfigureAvatars, which registers every avatar as a
            // catch-ball observer on DataTable.Ball.
            correctlyConfigured &= ConfigureBall();
            // teams must be configured before avatars
            correctlyConfigured &= ConfigureTeams();
            correctlyConfigured &= ConfigureAvatars();
            correctlyConfigured &= ConfigureProxys();
			correctlyConfigured &= ConfigureRules();

            // The base game state machine is built only when every step succeeded; otherwise the
            // caller gets null.
            return correctlyConfigured ? base.ConfigureGame(gameMaster) : null;
        }

        /// <summary>
        /// Configures the players.
        /// </summary>
        /// <returns>True if there are no errors.</returns>
        /// <param name="humanPlayers">Human players generated by the factory.</param>
        public override bool ConfigurePlayers<AvatarInterface>(List<IHumanPlayer<AvatarInterface>> humanPlayers)
        {
            bool correctlyConfigured = true;
            // One human player is built per slot up to PlayersMaxCount. Each ConfigurePlayer call
            // also adds its player to DataTable.Players.
            for (int playerId = 0; playerId < DataTable.PlayersMaxCount; playerId++)
            {
                correctlyConfigured &= ConfigurePlayer(playerId);
            }
            // Players are copied into the caller's list only if all slots succeeded; a null
            // Players collection adds nothing.
            if (correctlyConfigured && DataTable.Players != null)
            {
                // foreach casts each stored player to IHumanPlayer<AvatarInterface> and throws if
                // an element does not match that type.
                foreach (IHumanPlayer<AvatarInterface> player in DataTable.Players)
                {
                    humanPlayers.Add(player);
                }
            }
            return correctlyConfigured;
        }

        /// <summary>
        /// Configures the Ai objects.
        /// </summary>
        /// <returns>True if there are no errors.</returns>
        /// <param name="aiManager">Current ia manager.</param>
        public override bool ConfigureAi(AiManager aiManager)
        {
            // the team argument is for team ia difficulty confifguration
            // difficulty is a percentage of the total ia difficulty, can be different for each team
            float[] teamDifficulty = new float[] { 1.0f, 1.0f };

            // Checked before the delegate, level or any agent is touched, so a null manager leaves
            // no partial AI setup.
            if(aiManager == null)
            {
                Logger.Log("Error", "Cannot find Manager. IA Initialization aborted.");
                return false;
            }

            // The typed delegate lets the manager work with PassToTen.Avatar.IAvatar agents added
            // below.
            aiManager.SetDelegate(new AiManagerDelegateTyped<PassToTen.Avatar.IAvatar>());
            
            // set level of difficulty
            aiManager.ConfigureLevel(2); // deberia ser uno con el resto de los totales
            // enable the manager
            aiManager.Enabled = true;
            // creamos las ia de los jugadores
            for (int numTeam = 0; numTeam < DataTable.Teams.Length; numTeam++)
            {
                // Every avatar of every team gets its own AiAvatar. That agent is registered with
                // the manager in the ESelectPlayer.AI slot, stored in the DataTable, and
                // subscribed to the avatar's actions.
                for (int numPlayer = 0; numPlayer < DataTable.Teams[numTeam].Avatars.Length; numPlayer++)
                {
                    PassToTen.Avatar.IAvatar avatar = DataTable.Teams[numTeam].Avatars[numPlayer];
                    // options => initial state, difficulty and team
                    AiAvatar  ia = new AiAvatar(avatar, DataTable);
                    // teamDifficulty is indexed by team number, so it holds one factor per team;
                    // 1.0 keeps the full configured difficulty.
                    ia.ModulateDifficulty(teamDifficulty[numTeam]);
					// enable this
                    aiManager.AddAgent<PassToTen.Avatar.IAvatar>(ia, (int)ESelectPlayer.AI);
                    DataTable.AddAgent(ia);
                    avatar.AddAvatarActionObserver(ia);

                    // MOMENTARY LINE: we enable for debug, it is to simulate the complete ia
                    ia.Enable = DebugComponent_AI.AiEnabled;
                    // Each avatar starts deselected and marked with a black controller color.
                    avatar.SelectPlayer(false);
                    avatar.SetControllerColor(Color.black);
                }
            }
            // creamos las ia de los equipos
            for (int i = 0; i < DataTable.Teams.Length; i++)
            {
                // options => initial state, difficulty and team
                AiTeam iaTeam = new AiTeam(DataTable.Teams[i], DataTable);
                iaTeam.ModulateDifficulty(teamDifficulty[i]);
                // The team AI listens to the opposing team's avatars. It relies on the
                // OpponentTeam links set at the end of ConfigureTeams.
                foreach (PassToTen.Avatar.IAvatar avatar in DataTable.Teams[i].OpponentTeam.Avatars)
                {
                    avatar.AddAvatarActionObserver(iaTeam);
                }
                // Team agents use the slot one above ESelectPlayer.AI, which keeps them apart from
                // the per-avatar agents.
                aiManager.AddAgent<PassToTen.Avatar.IAvatar>(iaTeam, (int)ESelectPlayer.AI + 1);
                // igual que se hizo con los avatares, pero por ahora en los equipos sin utilizar
                foreach (PassToTen.Avatar.IAvatar avatar in DataTable.Teams[i].Avatars)
                {
                    // Each own avatar's AiBrain becomes a sub-agent of the team AI.
                    iaTeam.AddAgent(avatar.AiBrain);
                }

                // the team is created from beginning with all the agents are waiting
                iaTeam.Waiting();
            }

            return true;
        }
		
        /// <summary>
        /// Starts the in game views.
        /// </summary>
        /// <returns>The first state after starting the game.</returns>
        public override GameState StartGame()
        {
            // Builds the first in-game state from the cutscene and story-mode fields.
            return new InGame(m_Cutscene, m_StoryMode);
        }
		#endregion
		
        #region Private Methods
        /// <summary>
        /// Reads two team picks, resolves vest colors, creates one GameObject with a team component
        /// per pick, and links the two teams as opponents. It returns false if either pick is
        /// missing or maps to no component.
        /// </summary>
        private bool ConfigureTeams()
        {
            int i;
            object teamAsObject = null;
            
            // configuramos lo elegido en el exchange table en cuanto a los equipos
            ETeam[] teams = new ETeam[2];
            // Keys Team0 and Team0 + 1 must be consecutive enum values; a missing pick aborts
            // before any GameObject is created.
            for (i = 0; i < 2; ++i)
            {
                teams[i] = ETeam.Count;
                if (!DataTable.ExchangeTableReference.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.Team0 + i, ref teamAsObject))
                {
                    Logger.Log("Error", "Cannot find TeamId in ExchangeTable.");
                    return false;
                }
                teams[i] = (ETeam)teamAsObject;
            }
            
            // resolve vests colors
            EVest[] vestColor = new EVest[2];
            // Vest colors are resolved for both picks together and written into vestColor by ref.
            ConfigVests vests = Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Vests) as ConfigVests;
            vests.ConfigureMatchVests(teams, ref vestColor);
            
            // creamos las instancias
            for (i = 0; i < 2; i++)
            {
                GameObject teamGo = new GameObject();

                // crea la instancia del equipo en base al elegido en el exchange table
                ITeam team = null;
                // Each ETeam maps to its component type. Any value without a case, such as the
                // Count placeholder, leaves team null and triggers the error below.
                switch (teams[i])
                {
                case ETeam.Stripped:
                    team = teamGo.AddComponent<Stripped>();
                    break;
                case ETeam.RollingPlayers:
                    team = teamGo.AddComponent<RollingPlayers>();
                    break;
                case ETeam.EasternIceCubes:
                    team = teamGo.AddComponent<IceCubes>();
                    break;
                case ETeam.Unibrownies:
                    team = teamGo.AddComponent<Unibrownies>();
                    break;
                case ETeam.IntentionalFoolers:
                    team = teamGo.AddComponent<IntentionalFoulers>();
                    break;
                case ETeam.PinkGang:
                    team = teamGo.AddComponent<PinkGang>();
                    break;
                case ETeam.Tanneds:
                    team = teamGo.AddComponent<Tanneds>();
                    break;
                case ETeam.Granates:
                    team = teamGo.AddComponent<Granates>();
                    break;
                case ETeam.Ultimate:
                    team = teamGo.AddComponent<Ultimates>();
                    break;
                }
                
                if (team == null)
                {
                    Logger.Log("Error", "Cannot add Team.Team Component.");
                    return false;
                }
                
                teamGo.name = "Team " + i;
                // ------------------------------------
                team.TeamIdentifier = i;
                team.TeamEnum = teams[i];
                // Three field avatars per team; ConfigureAvatars generates and loops over the same
                // count.
                team.AvatarsMaxCount = 3; // without goalkeeper
                // Sized by this team's human maximum; ConfigurePlayer writes each human into the
                // slot given by TeamPlayersCount.
                team.HumanPlayers = new MelvoNia.HumanPlayer.HumanPlayer<PassToTen.Avatar.IAvatar, ITeam>[m_DataTable.TeamPlayerMaxCount[i]];
                team.VestEnum = vestColor[i]; // luego, cuando se lean los perfiles, sabremos si quieren jugar de otro color que el estandar
                // ------------------------------------

                // the team on the left is the team at home, team on the right is the team away
                // change this to change side
                // dependiendo el lado que estemos, uds. tienen que orientar el campo de nuevo
                
                // check if team are the oponent ones
                int teamAtHomeId = -1;
                // The TeamAtHome key is optional. When present, its int picks the home team: a
                // value of 1 makes team 1 home and team 0 away. Without it, team 0 is home.
                if (DataTable.ExchangeTableReference.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.TeamAtHome, ref teamAsObject))
                {
                    teamAtHomeId = (int)teamAsObject;
                    
                    team.IsAtHome = (teamAtHomeId == i);
                }
                else
                {
                    team.IsAtHome = (i == 0);
                }
                
                // Team data and avatar compositions are looked up in the teams config by the
                // picked enum.
                ConfigTeams configTeams = Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Teams) as ConfigTeams;
                team.SetDatas(configTeams.GetDatas(teams[i]));
                team.SetCompositions(configTeams.GetComposition(teams[i]));
                // Parented under the "Game" root like the field and ball.
                Scene.SetParent(teamGo.transform, Finder.FindRoot("Game"), false);
                
                DataTable.AddTeam(team);
            }

            // Each team points to the other. ConfigureAi uses this to attach team AI to the
            // opposing avatars.
            DataTable.Teams[0].OpponentTeam = DataTable.Teams[1];
            DataTable.Teams[1].OpponentTeam = DataTable.Teams[0];

            return true;
        }
        
        /// <summary>
        /// For each team in order, it generates three avatars and wraps each in an AvatarDirector.
        /// It applies default behaviour, dribble and special-skill decorators, then places the
        /// avatar. Finally it makes every director observe every other director's ownership changes
        /// and the ball's catches.
        /// </summary>
        private bool ConfigureAvatars()
        {
            // j counts teams. It selects the composition key and the x offset of that team's
            // avatars.
            int i, j = 0;
            object configTableAsObject = null;
            // traemos los equipos
            foreach (PassToTen.Team.ITeam team in DataTable.Teams)
            {
                // podriamos traernos la cantidad de avatares de algun lado
                int avatarsMaxCount = 3;
                // generamos el arreglo de avatares a utilizar
                PassToTen.Avatar.Avatar[] avatars = team.GenerateAvatars<PassToTen.Avatar.Avatar>(m_AssetManager, m_ConfigManager, avatarsMaxCount);

                object[] configTable = null;
                // Team 0 reads UltimateComposition1 and team 1 reads the next key. A value that is
                // not an object[] leaves configTable null, which falls back to the team's own
                // behaviour inflation.
                int compositionKey = (int)MelvoNia.Constants.ExchangeTable.ESelection_Key.UltimateComposition1 + j;
                DataTable.ExchangeTableReference.GetElement((MelvoNia.Constants.ExchangeTable.ESelection_Key)compositionKey, ref configTableAsObject);
                configTable = configTableAsObject as object[];

                // With the special-skills debug flag on, the Ultimate team's config table is
                // rebuilt from the teams config instead of the exchange table.
                if(DebugComponent_PassToTen.SpecialSkills && team.TeamEnum == ETeam.Ultimate)
                {
                    // mini hack to override the composition
                    List<object> compositionTeams = new List<object>();

                    ConfigTeams configTeams = Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Teams) as ConfigTeams;
                    EAvatar[][] composition = configTeams.GetComposition(team.TeamEnum);

                    if(composition.IsValid("GameFactory.ConfigureAvatar - TeamComposition"))
                    {
                        EAvatar[] values = composition[0];
                        foreach(EAvatar avatarId in values)
                        {
                            // Each EAvatar is converted by name; Enum.Parse throws
                            // ArgumentException when ETeam has no member with that name.
                            ETeam value = (ETeam)System.Enum.Parse(typeof(ETeam), avatarId.ToString());
                            compositionTeams.Add(value);
                        }
                    }
                    else
                    {
                        // Fallback used when composition row 0 is not valid: five fixed team
                        // styles.
                        compositionTeams.Add(ETeam.EasternIceCubes);
                        compositionTeams.Add(ETeam.IntentionalFoolers);
                        compositionTeams.Add(ETeam.Granates);
                        compositionTeams.Add(ETeam.Unibrownies);
                        compositionTeams.Add(ETeam.Tanneds);
                    }

                    // Layout read by the loop below: index 0 is the spirit, index 1 is per-avatar
                    // dribble teams, and index 2 is per-avatar special-skill teams. Both lists
                    // must hold at least three entries.
                    configTable = new object[] 
                    {
                        ESpirit.Ultimate,
                        compositionTeams.ToArray(),
                        compositionTeams.ToArray()
                    };
                }

                for (i = 0; i < avatarsMaxCount; i++)
                {
                    // Order matters: the avatar is initialized, wrapped by its director, and then
                    // given the director and the DataTable before registration and behaviours.
                    avatars[i].Initialize();
                    // creamos el avatar director
                    PassToTen.Avatar.AvatarDirector director = new PassToTen.Avatar.AvatarDirector(avatars[i]);
                    avatars[i].Director = director;
                    avatars[i].DataTable = m_DataTable;
                    // set the avatar shadow material to simple blob shadow
                    if (QualitySettings.GetQualityLevel() <= 1 && m_DataTable.Field.FieldEnum != ETeam.EasternIceCubes)
                    {
                        avatars[i].InitBlobShadow();
                    }

                    team.RegisterAvatarToTeam(director);
                    // Velocity is reset only on non-kinematic bodies.
                    if(!avatars[i].rigidbody.isKinematic) avatars[i].rigidbody.velocity = new Vector3(0.0f, 0.0f, 0.0f);
                    // The standard behaviour is the base layer; dribble, debug and head-look
                    // decorators wrap it afterwards.
                    director.SetDefaultBehaviour<PassToTen.Avatar.AvatarComponentStandard>(new PassToTen.Avatar.AvatarComponentStandard.Builder());

                    if(configTable == null)
                    {
                        // Without a config table, the team decides the avatar's behaviour itself.
                        team.InflateAvatarBehaviour(director);
                    }
                    else
                    {
                        // The boxed values are unboxed to int and then converted to ETeam, giving
                        // avatar i its dribble and special-skill style.
                        MelvoNia.Constants.Game.ETeam dribble = (MelvoNia.Constants.Game.ETeam)(int)((object[])configTable[1])[i];
                        MelvoNia.Constants.Game.ETeam sps = (MelvoNia.Constants.Game.ETeam)(int)((object[])configTable[2])[i];
                        
                        // dribbles
                        this.InflateAvatarBehaviour(director, dribble, sps);
                    }
                    // doing the debug setting after the register is going to always override the dribble type
                    if (DebugComponent_Actor.DebugAvatar)
                    {
                        director.DecorateBehaviour<PassToTen.Avatar.AvatarDecoratorDebug, PassToTen.Avatar.AvatarDecoratorDebug.Builder>(Singleton<PassToTen.Avatar.AvatarDecoratorDebug.Builder>.Instance);
                    }
                    // Head-look decoration is added to every avatar, after any debug decorator.
                    director.DecorateBehaviour<PassToTen.Avatar.AvatarDecoratorHeadLook, PassToTen.Avatar.AvatarDecoratorHeadLook.Builder>(Singleton<PassToTen.Avatar.AvatarDecoratorHeadLook.Builder>.Instance);
                    DataTable.AddAvatar(director);
                    // Team 0 sits at x = -15 and team 1 at x = 15. Avatars step along z: i = 0
                    // gives z = -6, i = 1 gives 0, and i = 2 gives 6.
                    director.Transform.position = new Vector3(-15.0f + 30.0f * j, 0.0f, -6.0f + 6.0f * i);
                    director.Move(Vector3.zero, EMoveType.Normal);
                }

                j++;
            }

            // Every ordered pair of distinct non-null directors is linked: six avatars give 30
            // owner-change subscriptions. Each director also subscribes to ball catches.
            foreach (PassToTen.Avatar.AvatarDirector avatarA in DataTable.Avatars)
            {
                if (avatarA == null)
                {
                    continue;
                }
                foreach (PassToTen.Avatar.AvatarDirector avatarB in DataTable.Avatars)
                {
                    if (avatarB == null || avatarA == avatarB)
                    {
                        continue;
                    }
                    avatarA.AddChangeOwnerObserver(avatarB);
                }
                m_DataTable.Ball.AddCatchBallObserver(avatarA);
            }
            return true;
        }

        /// <summary>
        /// Instantiates the field prefab chosen in the exchange table, adds Field and
        /// QualityManager components, initializes the field and stores it in the DataTable. A
        /// missing key, prefab or component returns false.
        /// </summary>
        private bool ConfigureField()
        {
            object fieldAsObject = null;

            // campo
            // los datos del campo estan en el exchange table, lo elegido por el usuario
            ETeam fieldId = DebugComponent_Game.Field; // DEFAULT FIELD
            // A missing Field key fails the assertion and returns before anything is instantiated.
            bool fieldFound = DataTable.ExchangeTableReference.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.Field, ref fieldAsObject);
            if (!Scene.CheckAssertion(fieldFound, "Field key not found in exchange table"))
            {
                return false;
            }
            
            fieldId = (ETeam)fieldAsObject;
            // creo la instancia del campo en base a esos datos del exchange table
            string fieldPath = EGameMode.PassToTen.ToString() + "/" + fieldId.ToString();
            GameObject fieldGo = m_AssetManager.InstantiatePrefab("Field", fieldPath);
            if (!fieldGo.IsValid(fieldPath))
            {
                return false;
            }
            
            // GetOrAddComponent reuses a Field component that is already on the prefab.
            PassToTen.Field.Field field = fieldGo.GetOrAddComponent<PassToTen.Field.Field>();
            if (field == null)
            {
                Logger.Log("Error", "Cannot add Field.Field Component.");
                return false;
            }

            // configure the quality manager
            QualityManager qualityManager = fieldGo.GetOrAddComponent<QualityManager>();
            // Quality settings are configured for this field when the component is available.
            if (qualityManager != null)
            {
                qualityManager.ConfigureQualityManager(fieldId, EGameMode.PassToTen);
            }
            
            field.Initialize(m_DataTable, "Field", fieldId, 2);
            Scene.SetParent(field.transform, Finder.FindRoot("Game"), false);
            
            // Stored for ConfigureBall, which needs the field's enum and its respawn point.
            DataTable.AddField(field);
            
            return true;
        }

        /// <summary>
        /// Picks the ball prefab from the field, attaches a trail and a Ball component with stats
        /// and behaviour, moves it to the field's respawn point, and stores it inactive in the
        /// DataTable.
        /// </summary>
        private bool ConfigureBall()
        {
            // The ball type depends on DataTable.Field, so this must run after ConfigureField.
            ConfigFieldBallTable ballField = Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.FieldBallTable) as ConfigFieldBallTable;
            EBall ballEnum = ballField.GetBallFromField(m_DataTable.Field.FieldEnum);
            string ballPath = "PassToTen/" + ballEnum.ToString();
            GameObject ballGo = m_AssetManager.InstantiatePrefab("Ball", ballPath);

            if (!ballGo.IsValid(ballPath))
            {
                return false;
            }

            // crea fade
            GameObject trail = m_AssetManager.InstantiatePrefab("Ball", "TrailFader");
            if (trail.IsValid("TrailFader"))
            {
                trail.transform.parent = ballGo.transform;
                trail.transform.localPosition = Vector3.zero;
            }

            // creo el componente ball
            Ball.Ball ball = ballGo.AddComponent<Ball.Ball>();
            if (ball == null)
            {
                Logger.Log("Error", "Cannot add Ball.Ball Component.");
                return false;
            }
            
            ball.name = "Ball";
            
            ball.Datatable = m_DataTable;
            ConfigBalls configBalls = Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Balls) as ConfigBalls;
            // Stats come from the EBall.Default entry, while the prefab came from the
            // field-specific ballEnum.
            ball.SetStats(configBalls.GetStats(EBall.Default));
            ball.InternalBehaviourComponent = new BallComponentStandard(ball);
            
            if (DebugComponent_Actor.DebugBall)
            {
                // The debug decorator wraps the standard component created just above.
                ball.InternalBehaviourComponent = new BallDecoratorDebug(ball.InternalBehaviourComponent);
            }
            
            ball.FreeMove();
            Scene.SetParent(ball.transform, Finder.FindRoot("Game"), false);
            
            // posiciona la pelota donde corresponde
            IField field = DataTable.Field;
            
            // busca pelotas (en el campo) y dice donde hay que ponerlas
            Transform fieldRespawn = Finder.FindTransform(field.GameObject.transform, "RespawnBallPTT", false);
            if (fieldRespawn == null)
            {
                Logger.Log("Error", "Cannot find respawn position for ball.");
                return false;
            }
            ball.transform.position = fieldRespawn.position;
            ball.rigidbody.velocity = new Vector3(0.0f, 0.0f, 0.0f);
            
            DataTable.AddBall(ball);
            // The ball is deactivated after registration, so it is in the DataTable but inactive
            // when the game starts.
            ball.GameObject.SetActive(false);

            return true;
        }

        /// <summary>
        /// Adds seven core rules keyed by name, plus five dribble and special-skill rules outside
        /// the demo version. It always returns true.
        /// </summary>
        private bool ConfigureRules()
        {
            m_RulesManager.AddRule("CatchBall", new CatchBallRule(m_DataTable));
            m_RulesManager.AddRule("BallHolderRule", new BallHolderRule(m_DataTable));
            m_RulesManager.AddRule("GameRule", new GameRule(m_DataTable));
            m_RulesManager.AddRule("Contact", new ContactRule(m_DataTable));
            m_RulesManager.AddRule("ControllerRule", new ControllerRule(m_DataTable));
            m_RulesManager.AddRule("PassSuccessRule", new PassSuccessRule(m_DataTable));
            m_RulesManager.AddRule("PassToTenRule", new PassToTenRule(m_DataTable));

            // movidas posta
            if(!Singleton<LockTableManager>.Instance.IsDemoVersion)
            {
                // dribble rules
                m_RulesManager.AddRule("IceCubesDribbleRule", new IceCubesDribbleRule(m_DataTable));
                m_RulesManager.AddRule("IceCubesSpecialSkillRule", new IceCubesSpecialSkillRule(m_DataTable));
                
                m_RulesManager.AddRule("IntentionalFoolersSpecialSkillRule", new IntentionalFoolersSpecialSkillRule(m_DataTable));
                
                m_RulesManager.AddRule("PinkGangDribbleRule", new PinkGangDribbleRule(m_DataTable));
                m_RulesManager.AddRule("PinkGangSpecialSkillRule", new PinkGangSpecialSkillRule(m_DataTable));
            }
            
            return true;
        }
        
        /// <summary>
        /// Registers a creator for the avatar-to-ball proxy factory if none exists, fetches that
        /// singleton, and adds it to the proxy factory set. The creator must be registered before
        /// GetInstance so the singleton can be built.
        /// </summary>
        private bool ConfigureProxys()
        {
			ActorProxyFactory<AvatarToBallProxy, Avatar.IAvatarPrivate, Ball.IBall> actorProxyFactory = null;
            if (!SingletonConstructor.ContainsConstructor(typeof(ActorProxyFactory<AvatarToBallProxy, Avatar.IAvatarPrivate, Ball.IBall>)))
            {
                SingletonConstructor.PushCreatorTable(typeof(ActorProxyFactory<AvatarToBallProxy, Avatar.IAvatarPrivate, Ball.IBall>),
                    ActorProxyFactory<AvatarToBallProxy, Avatar.IAvatarPrivate, Ball.IBall>.CreateInstance);
            }
			Singleton<ActorProxyFactory<AvatarToBallProxy, Avatar.IAvatarPrivate, Ball.IBall>>.GetInstance(ref actorProxyFactory);
			ActorProxyFactorySet.AddActorControllerProxyToSet(actorProxyFactory);
			
			return true;
		}
		
		/// <summary>
		/// Builds one human player for slot index, picks its controller, attaches defensive and
		/// offensive controllers, and adds the player to its team. It links the player with earlier
		/// teammates and gives it a starting avatar. It always returns true.
		/// </summary>
		private bool ConfigurePlayer(int index)
        {
            // configura un jugador
            MelvoNia.Constants.Game.EPlayerId playerId = (MelvoNia.Constants.Game.EPlayerId)(index + 1);  // en la posicion 0 no hay ninguno
            MelvoNia.HumanPlayer.HumanPlayer<PassToTen.Avatar.IAvatar, ITeam> player = null;
            // traemos la configuracion de commandos
            EController controllerId = (EController)index;
            if (m_DataTable.PlayersControllerIdx != null)
            {
                controllerId = (EController)m_DataTable.PlayersControllerIdx[index];
            }
            else
            {
                int controllerType = m_DataTable.PlayersControllerType[index];
                if (controllerType == (int)EHumanSource.Keyboard1)
                {
                    controllerId = EController.Keyboard1;
                }
                if (controllerType == (int)EHumanSource.Keyboard2)
                {
                    controllerId = EController.Keyboard2;
                }
                if (controllerType == (int)EHumanSource.Keyboard1Only)
                {
                    controllerId = EController.Keyboard1Only;
                }
                Logger.Log("Error", "GameFactory.ConfigurePlayer failed m_DataTable.PlayersControllerIdx is null");
            }

            // actualmente crea del tipo HumanPlayer y ponele
            player = new PassToTen.HumanPlayer.HumanPlayer(playerId, m_DataTable, controllerId);
            // The profile is loaded before controls are registered.
            player.LoadProfile();
            player.RegisterControls();

            // sets the device controller type by the controller id
            DefensiveController defensiveController = new DefensiveController(player);
            OffensiveController offensiveController = new OffensiveController(player);

            // Both controllers are keyed by ESelectPlayer values; the defensive one is activated
            // at the end.
            player.AddController((int)ESelectPlayer.Defensive, defensiveController);
            player.AddController((int)ESelectPlayer.Offensive, offensiveController);

            DataTable.AddPlayer(player);
            
            int side = DataTable.PlayersSide[index];
            // playerCount is this player's slot in the team's HumanPlayers array and the number of
            // earlier slots linked to it. With playerCount 1, the player takes slot 1 and is
            // linked both ways with slot 0.
            int playerCount = DataTable.TeamPlayersCount(side);
            player.Enabled = true;
            player.Team = DataTable.Teams[side];
            player.Team.HumanPlayers[playerCount] = player;
            // para saberlos de cada player del team que es cada uno de los humanos
            // hay que hacer esto despues de crear el jugador humano
            for (int i = 0; i < playerCount; i++)
            {
                player.Team.HumanPlayers[i].AddPlayerInTeam(player);
                player.AddPlayerInTeam(player.Team.HumanPlayers[i]); 
            }
            
            // hardcodeamos el setear de un avatar inicial para cada jugador
            player.SetControllable(player.Team.Avatars[player.Team.Avatars.Length - 1 - index]);
            player.ActivateController((int)ESelectPlayer.Defensive);
            
            return true;
        }
        
        /// <summary>
        /// Decorates the avatar with the dribble style named by dribble and registers special skill
        /// ss, each only under its debug flag.
        /// </summary>
        private void InflateAvatarBehaviour(PassToTen.Avatar.IAvatar avatar, ETeam dribble, ETeam ss)
        {
            // The '+' is the runtime name syntax for a nested type. A dribble of PinkGang gives
            // "PassToTen.Avatar.AvatarDecoratorPinkGangDribble+Builder", the Builder nested in
            // that decorator class.
            string dribbleType = "PassToTen.Avatar.AvatarDecorator" + dribble.ToString() + "Dribble+Builder";
            
            if(DebugComponent_PassToTen.DribbleActive)
            {
                // Type.GetType returns null when no type of that name is found.
                avatar.DecorateBehaviour(System.Type.GetType(dribbleType));
            }

            if(DebugComponent_PassToTen.SpecialSkills)
            {
                avatar.RegisterSpecialSkill(ss);
            }

        }
        #endregion

        #region Public variables
        /// <summary>
        /// Typed wrapper over the base class's m_DataTable; PrepareDataTableFromExchangeTable
        /// assigns through it.
        /// </summary>
        public DataTable DataTable
        {
            set
            {
                m_DataTable = value;
            }
            get
            {
                return m_DataTable;
            }
        }

        /// <summary>
        /// Read-only view of the story-mode flag that StartGame passes to InGame.
        /// </summary>
        public bool StoryMode
        {
            get
            {
                return m_StoryMode;
            }
        }
        #endregion
    }
}
