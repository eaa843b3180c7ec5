/*
 * Builds a foosball match from the menu selections held in an exchange table. CanFactoryCreateGame
 * accepts only the foosball game mode, and PrepareDataTableFromExchangeTable fills the shared
 * DataTable. ConfigureGame then creates the field, ball, teams, avatars, actor proxies and rules
 * in that order, because each step reads what the earlier ones stored in the DataTable.
 * ConfigurePlayers and ConfigureAi later attach human players and AI agents to the teams and
 * avatars already built. ConfigureField sets m_StoryMode and m_Cutscene, which ConfigureTeams and
 * StartGame read afterwards.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using JalbeVio;
using Sports;
using Sports.Actor;
using Sports.Ai;
using Sports.View;
using Sports.Game;
using Foosball.Avatar;
using Foosball.Ball;
using Foosball.Field;
using Foosball.HumanPlayer;
using Foosball.Proxy;
using Foosball.Rules;
using Foosball.Team;
using MelvoNia;

using Foosball.Ai;

using static MelvoNia.Constants.Game;
using MelvoNia.Constants.ExchangeTable;
using MelvoNia.Config;
using MelvoNia.Formation;
using MelvoNia.Cinema;

namespace Foosball.Game
{
	/// <summary>
	/// Match factory built on the generic AGameFactory base and keyed to its own DataTable type;
	/// every configurator reads and writes the DataTable that PrepareDataTableFromExchangeTable
	/// created.
	/// </summary>
	public class GameFactory : MelvoNia.Game.AGameFactory<GameFactory, DataTable>
	{
		/// <summary>
		/// Returns the instance already held by the singleton table for this type if there is one.
		/// Otherwise it registers itself as this type's constructor when none is registered,
		/// logging a warning first, and returns a newly built factory.
		/// </summary>
		static public new TalreVia CreateInstance()
		{
			if (SingletonConstructor.ContainsInstance(typeof(GameFactory))) {
				return SingletonConstructor.GetInstanceTable(typeof(GameFactory));
			}
			
			if (!SingletonConstructor.ContainsConstructor(typeof(GameFactory))) {
				Logger.Log("Warning", "GameFactory.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable(typeof(GameFactory), new SingletonConstructor.Construct(GameFactory.CreateInstance));
			}
			
			return new GameFactory();
		}
		
		/// <summary>
		/// The result is true only when the GameMode key exists and equals Foosball, so a missing
		/// key gives false. The stored value must be a boxed int, because it is unboxed to int
		/// before the enum cast.
		/// </summary>
		public override bool CanFactoryCreateGame(ExchangeTable exchangeTable) {
			EGameMode mode = EGameMode.Foosball;
			object temp = null;
			bool exists = exchangeTable.GetElement(EMenu_Key.GameMode, ref temp);
			if (exists) {
				mode = (EGameMode) ((int) temp);
			}
			
			return exists && mode == EGameMode.Foosball;
		}
		
		/// <summary>
		/// The first call builds the DataTable straight from the exchange table. Later calls reuse
		/// that table, refill it through PrepareDataTable, and return null if the refill fails.
		/// </summary>
		public override ADataTable PrepareDataTableFromExchangeTable(ExchangeTable exchangeTable)
		{
			if (m_DataTable == null) {
				DataTable = new DataTable(exchangeTable);
				return DataTable;
			} else {
				if (DataTable.PrepareDataTable(exchangeTable))
					return DataTable;
				else
					return null;
			}
		}

		/// <summary>
		/// Compound &amp;= on bool does not short-circuit, so every configurator still runs after
		/// an earlier one fails. The base GameFSM is built only when all of them succeed; otherwise
		/// the result is null. Field comes first because the ball reads Field.FieldEnum and the
		/// teams read Field.Goals, and avatars come after teams and ball because they register with
		/// both.
		/// </summary>
		public override GameFSM ConfigureGame(Sports.View.View gameMaster)
		{
			bool result = true;
			result &= ConfigureField();
			result &= ConfigureBall();
			result &= ConfigureTeams();
			result &= ConfigureAvatars();
			result &= ConfigureProxys();
			result &= ConfigureRules();
			
			if (result)
				return base.ConfigureGame(gameMaster);
			
			return null;
		}

		/// <summary>
		/// Creates one human player for each index below PlayersMaxCount. The players gathered in
		/// DataTable.Players are copied into the caller's list only when every ConfigurePlayer call
		/// succeeded.
		/// </summary>
		public override bool ConfigurePlayers<AvatarInterface>(List<Sports.HumanPlayer.IHumanPlayer<AvatarInterface>> humanPlayers)
		{
			bool result = true;
			int index = 0;
			for (index = 0; index < DataTable.PlayersMaxCount; index++) {
				result &= ConfigurePlayer(index);
			}
			
			if (result && DataTable.Players != null)
			foreach (Sports.HumanPlayer.IHumanPlayer<AvatarInterface> player in DataTable.Players)
			{
				humanPlayers.Add(player);
			}
			
			return result;
		}

		/// <summary>
		/// Resolves a single difficulty value and spreads it over the teams. It then adds one agent
		/// per avatar at agent level 0 and one agent per team at level 1.
		/// </summary>
		public override bool ConfigureAi(AiManager aiManager)
		{
			if (aiManager == null) {
				Logger.Log("Error", "Cannot find Manager. IA Initialization aborted.");
				return false;
			}
			
			// Two entries, one for each of the two teams that ConfigureTeams creates.
			float[] modulation = new float[] {1, 1};
			
			float difficultyValue = 0;
			object valueObj = null;
			bool exists = DataTable.ExchangeTableReference.GetElement(ESelection_Key.DifficultyValue, ref valueObj);
			// Without a menu value, the debug override applies when the debug difficulty is Count.
			// Otherwise the value is read from the game config property "Difficulty_" plus the
			// difficulty name, and it stays 0 if that config file is not found.
			if (!exists) {
				if (DebugComponent_AI.Difficulty == EDifficulty.Count) {
					difficultyValue = DebugComponent_AI.OverrideDifficultyTeam;
				} else {
					ConfigFile configGame = ConfigManager.Instance.GetConfigFile(EConfigFile.Game) as ConfigFile;
					if (configGame != null) {
						difficultyValue = configGame.GetPropertyAsFloat("Difficulty_" + DebugComponent_AI.Difficulty);
					}
				}
			}
			else
				difficultyValue = (float) valueObj;
			
			// Any team that holds at least one human player keeps a modulation of 1.0, and the
			// other team gets the resolved difficulty. For example, with PlayersSide {1} and a
			// difficulty of 0.7, modulation becomes {0.7, 1.0}.
			for (int teamIndex = 0; teamIndex < DataTable.Teams.Length; teamIndex++)
			{			
				// Foreach team
				// If user's team
				// Apply easiest difficulty modifier
				// else apply default difficulty modifier
				
				bool isUserTeam = false;
				if (DataTable.PlayersSide != null) {
					for (int playerIndex = 0; playerIndex < DataTable.PlayersSide.Length; playerIndex++)
					{	
						if (DataTable.PlayersSide[playerIndex] == teamIndex) {
							isUserTeam = true;
							break;
						}
					}
				}
				
				if (isUserTeam)
					modulation[teamIndex] = 1.0f;
				else
					modulation[teamIndex] = difficultyValue;
				
			}
			
			aiManager.SetDelegate(new AiManagerDelegateTyped<IAvatar>());
			aiManager.ConfigureLevel(2); // Level 2 = Avatar only
			
			aiManager.Enabled = true;

			// Avatar 0 of each team gets a goalkeeper agent, which observes its own avatar and
			// every opposing avatar. The other avatars get AiAvatar agents that observe only their
			// own avatar. Each agent is enabled from the debug flags.
			for (int i = 0; i < DataTable.Teams.Length; i++)
			{
				for (int j = 0; j < DataTable.Teams[i].Avatars.Length; j++)
				{
					IAvatar avatar = DataTable.Teams[i].Avatars[j];
					
					if (j == 0)
					{
						AiGoalKeeper ai = new AiGoalKeeper(avatar, DataTable);
						ai.ModulateDifficulty(modulation[i]);
						aiManager.AddAgent(ai, 0);
						DataTable.AddAgent(ai);
						
						avatar.AddAvatarActionObserver(ai);
						foreach (IAvatar avatarFromOpponent in avatar.Team.OpponentTeam.Avatars) {
							avatarFromOpponent.AddAvatarActionObserver(ai);
						}
						
						ai.Enable = (DebugComponent_AI.AiEnabled || DebugComponent_AI.AiEnabledGoalkeeper);
					}
					else
					{
						AiAvatar ai = new AiAvatar(avatar, DataTable);
						ai.ModulateDifficulty(modulation[i]);
						aiManager.AddAgent(ai, 0);
						DataTable.AddAgent(ai);
						
						avatar.AddAvatarActionObserver(ai);
						ai.Enable = DebugComponent_AI.AiEnabled;
					}
					
					// Every avatar starts unselected, with a black controller colour.
					avatar.SelectPlayer(false);
					avatar.SetControllerColor(Color.black);
				}
			}
			
			// One team agent per team observes every opposing avatar and collects the AiBrain of
			// each of its own avatars as sub-agents, then is put into its waiting state.
			for (int i = 0; i < DataTable.Teams.Length; i++)
			{
				AiTeam ai = new AiTeam(DataTable.Teams[i], DataTable);
				ai.ModulateDifficulty(modulation[i]);
				foreach (IAvatar avatar in DataTable.Teams[i].OpponentTeam.Avatars) {
					avatar.AddAvatarActionObserver(ai);
				}
				aiManager.AddAgent(ai, 1);
				
				foreach (IAvatar avatar in DataTable.Teams[i].Avatars) {
					ai.AddAgent(avatar.AiBrain);
				}
				
				ai.Waiting();
			}
			
			return true;
		}
		
		/// <summary>
		/// Hands the cutscene and story-mode choices made in ConfigureField to the in-game state. A
		/// cutscene value of Count means no opening cutscene was set up.
		/// </summary>
		public override GameState StartGame()
		{
			return new InGame(m_Cutscene, m_StoryMode);
		}
		
		#region CONFIGURATORS
		
		/// <summary>
		/// Reads the two team selections from consecutive keys, picks the vests for both teams,
		/// then creates one GameObject per team with the component for that team. It fails on a
		/// missing key or on an enum with no matching case.
		/// </summary>
		bool ConfigureTeams()
		{
			int i;
			object obj = null;
			ETeam [] teamEnums = new ETeam[2]; 
			for (i = 0; i < 2; i++)
			{
				teamEnums[i] = ETeam.Count;
				
				// The team selections are read from consecutive keys starting at Team0.
				bool entryFound = DataTable.ExchangeTableReference.GetElement((ESelection_Key) ESelection_Key.Team0 + i, ref obj);
				if (!entryFound) {
					Logger.Log("Error", "Cannot find TeamId in ExchangeTable.");
					return false;
				}
				
				// The stored selection must be a boxed int.
				teamEnums[i] = (ETeam) (int) obj;
			}
			
			EVest [] vests = new EVest [2];	
			// Vests are chosen for the pair together, and story mode, which ConfigureField set
			// earlier, is passed in.
			ConfigVests configVests = ConfigManager.Instance.GetConfigFile(EConfigFile.Vests) as ConfigVests;
			configVests.ConfigureMatchVests(teamEnums, ref vests, m_StoryMode);
			
			for (i = 0; i < 2; i++)	
			{
				GameObject teamGO = new GameObject();
				
				ITeam team = null;
				switch(teamEnums[i])	
				{
				case ETeam.Stripped: 				team = teamGO.AddComponent<Stripped>(); break;
				case ETeam.RollingPlayers:			team = teamGO.AddComponent<RollingPlayers>(); break;
				case ETeam.EasternIceCubes: 		team = teamGO.AddComponent<IceCubes>();	break;
				case ETeam.Unibrownies: 			team = teamGO.AddComponent<Unibrownies>(); break;
				case ETeam.IntentionalFoolers: 		team = teamGO.AddComponent<IntentionalFoulers>(); break;
				case ETeam.PinkGang: 				team = teamGO.AddComponent<PinkGang>(); break;
				case ETeam.Tanneds: 				team = teamGO.AddComponent<Tanneds>(); break;
				case ETeam.Granates: 				team = teamGO.AddComponent<Granates>(); break;
				case ETeam.Ultimate: 				team = teamGO.AddComponent<Ultimates>(); break;
				}
				
				// An enum with no case, such as Count, leaves team null and aborts the whole
				// configuration.
				if (team == null) {
					Logger.Log("Error", "Cannot add Team.Team Component.");
					return false;
				}
				
				teamGO.name = "Team " + i;
				
				team.TeamIdentifier = i;
				team.TeamEnum = teamEnums[i];
				
				// Five avatars per team, the same count that ConfigureAvatars generates and
				// places.
				team.AvatarsMaxCount = 5;
				team.FormationTable = DataTable.FormationTable;
				
				// The array is sized by this team's maximum human player count; ConfigurePlayer
				// fills its slots in order.
				team.HumanPlayers = new MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam>[m_DataTable.TeamPlayerMaxCount[i]];
				team.VestEnum = vests[i];
				
				// Without a TeamAtHome key, team 0 is at home. The home team owns Goals[0] and
				// attacks Goals[1]. For example, TeamAtHome = 1 gives team 0 Goals[1] as its own
				// goal and team 1 Goals[0].
				int teamAtHome = -1;
				bool exists = DataTable.ExchangeTableReference.GetElement(ESelection_Key.TeamAtHome, ref obj);
				if (exists) {
					teamAtHome = (int) obj;
					team.IsAtHome = (teamAtHome == i);
					DataTable.TeamAtHome = teamAtHome;
				} else {
					team.IsAtHome = (i == 0);
					DataTable.TeamAtHome = 0;
				}
				
				if (team.IsAtHome) {
					team.OwnGoal = DataTable.Field.Goals[0];
					DataTable.Field.Goals[0].GoalOwner = team;
					team.OpponentGoal = DataTable.Field.Goals[1];
				} else 	{
					team.OwnGoal = DataTable.Field.Goals[1];
					DataTable.Field.Goals[1].GoalOwner = team;
					team.OpponentGoal = DataTable.Field.Goals[0];
				}
				
				Transform rootTransform = Finder.FindRoot("Game");
				Scene.SetParent(teamGO.transform, rootTransform, false);
				
				DataTable.AddTeam(team);
			}
			
			// Configure Oposite Teams
			DataTable.Teams[0].OpponentTeam = DataTable.Teams[1];
			// Linked only after the loop, since both teams must exist in DataTable.Teams first.
			DataTable.Teams[1].OpponentTeam = DataTable.Teams[0];
			
			return true;
		}
		
		/// <summary>
		/// For each team, applies the PanYQueso body flag and stats string, generates five avatars,
		/// and decides their dribble and special-skill behaviours. It then places the avatars in
		/// spawn formation. Afterwards it cross-links all directors and registers them with the
		/// ball.
		/// </summary>
		bool ConfigureAvatars()
		{
			int i;
			object obj = null;
			ITeam[] teams = DataTable.Teams;
			for (int teamIndex = 0; teamIndex < teams.Length; teamIndex++)
			{
				ITeam _team = teams[teamIndex];
				int avatarsMaxCount = 5;
				
				// The flag is unboxed as bool from whatever obj holds after this lookup.
				DataTable.ExchangeTableReference.GetElement(ESelection_Key.TeamsFromPanYQueso, ref obj);
				((Foosball.Team.Team) _team).SetPanYQuesoBody((bool) obj);
				
				string panyquesoStats = null;	
				// The stats string key for team n is Team0Keys + n. A value that is not a string
				// leaves panyquesoStats null.
				DataTable.ExchangeTableReference.GetElement(ESelection_Key.Team0Keys + teamIndex, ref obj);
				panyquesoStats = obj as string;	
				((Foosball.Team.Team) _team).SetPanYQuesoTeamValues(panyquesoStats);
				
				Foosball.Avatar.Avatar[] avatars = _team.GenerateAvatars<Foosball.Avatar.Avatar>(m_AssetManager, m_ConfigManager, avatarsMaxCount);
				
				object[] Ultimate_Composition = null;
				DataTable.ExchangeTableReference.GetElement(ESelection_Key.Team1Composition + teamIndex, ref obj);
				Ultimate_Composition = obj as object[];
				// An Ultimate team replaces any composition read from the table. The new
				// composition is built from the first row of the configured composition, with each
				// avatar enum mapped to the ETeam that has the same member name; a fixed list of
				// five teams is used when the config is not valid.
				if (_team.TeamEnum == ETeam.Ultimate) {
					
					System.Collections.Generic.List<object> teamList = new System.Collections.Generic.List<object>();
					
					ConfigTeams teamConfig = (ConfigTeams) m_ConfigManager.GetConfigFile(EConfigFile.Teams) as ConfigTeams;
					EAvatar[][] composition = teamConfig.GetComposition(_team.TeamEnum);
	
					if (composition.IsValid("GameFactory.ConfigureAvatar - TeamComposition")) {
						
						EAvatar[] avatarList = composition[0];
						foreach (EAvatar t in avatarList)
						{
							// Enum.Parse throws when no ETeam member has the avatar enum's name.
							ETeam temp = (ETeam) ((int) System.Enum.Parse(typeof(ETeam), t.ToString()));
							teamList.Add(temp);
						}
						
					} else {
						teamList.Add(ETeam.EasternIceCubes);
						teamList.Add(ETeam.IntentionalFoolers);
						teamList.Add(ETeam.Granates);
						teamList.Add(ETeam.Unibrownies);
						teamList.Add(ETeam.Tanneds);
					}
					
					// Layout: [0] is the spirit, [1] holds the dribble team for each avatar index,
					// and [2] holds the special-skill team for each avatar index; both arrays are
					// read by avatar index further down.
					Ultimate_Composition = new object [] {ESpirit.Ultimate, teamList.ToArray(), teamList.ToArray()};
				}
				
				char [] splitChars = {';'};
				string [] panyquesoStrings = null;	
				// The stats string holds entries separated by ';', and the part before ':' in each
				// entry names a team. For example, "Granates:x;Tanneds:y" sets entries 0 and 1 to
				// Granates and Tanneds, and the remaining entries keep the enum's default value.
				if (!String.IsNullOrEmpty(panyquesoStats))
					panyquesoStrings = panyquesoStats.Split(splitChars);
					
				ETeam[] fromPanYQueso = new ETeam[avatarsMaxCount];
				if (panyquesoStrings != null) {
					for (i=0; i < avatarsMaxCount; i++) {
						if (i < panyquesoStrings.Length ) {	
							splitChars = new char [] {':'};
							string[] temp = panyquesoStrings[i].Split(splitChars);
							fromPanYQueso[i] = (ETeam) ((int) System.Enum.Parse(typeof(ETeam), temp[0], false));
						}
					}
				}
				
				for (i = 0; i < avatarsMaxCount; i++) {
				
					avatars[i].Initialize();
					
					AvatarDirector director = new AvatarDirector(avatars[i]);
					avatars[i].Director = director;
					
					avatars[i].DataTable = m_DataTable;
					
					// Blob shadows are added only at quality levels 0 and 1, and never on the
					// EasternIceCubes or IntentionalFoolers fields; ConfigureBall applies the same
					// test.
					if (QualitySettings.GetQualityLevel() <= 1 && (m_DataTable.Field.FieldEnum != ETeam.EasternIceCubes && m_DataTable.Field.FieldEnum != ETeam.IntentionalFoolers) ) {
						avatars[i].InitBlobShadow();
					}
					
					_team.RegisterAvatarToTeam(director);
					
					// DANGER!
					// Never assume kinematicness or an attempt to change velocity will assert!
					
					if (!avatars[i].rigidbody.isKinematic)
						avatars[i].rigidbody.velocity = new Vector3(0,0,0);
	
					// With neither stats nor composition, the team inflates its own behaviour.
					// Otherwise, stats take priority over the composition in choosing each
					// avatar's dribble and special skill.
					director.SetDefaultBehaviour<AvatarComponentStandard>(new AvatarComponentStandard.Builder());
					if (Ultimate_Composition == null && panyquesoStats == null) {
						_team.InflateAvatarBehaviour(director);
					} else {
						
						ETeam dribble = ETeam.Stripped;
						ETeam specialSkill = ETeam.Stripped;
						
						if (panyquesoStats != null) {
							dribble = fromPanYQueso[i];
							specialSkill = fromPanYQueso[i];
						} else {
							dribble = (ETeam) ((int) ((object[]) Ultimate_Composition[1])[i]);
							specialSkill = (ETeam) ((int) ((object[]) Ultimate_Composition[2])[i]);
						}
						
						InflateAvatarBehaviour(director, dribble, specialSkill);
					}
	
					// Decorators stack in this order: goalkeeper only on avatar 0, debug only when
					// enabled, then head look on every avatar.
					if (i == 0)
						director.DecorateBehaviour<AvatarDecoratorGoalkeeper, AvatarDecoratorGoalkeeper.Builder>(AvatarDecoratorGoalkeeper.Builder.Instance);
				
					if (DebugComponent_Actor.DebugAvatar)
						director.DecorateBehaviour<AvatarDecoratorDebug, AvatarDecoratorDebug.Builder>(AvatarDecoratorDebug.Builder.Instance);

					director.DecorateBehaviour<AvatarDecoratorHeadLook, AvatarDecoratorHeadLook.Builder>(AvatarDecoratorHeadLook.Builder.Instance);
					
					// Add avatar to Datatable
					DataTable.AddAvatar(director);
					director.Move(Vector3.zero, EMoveType.Normal);
				}

				// The first team uses the Spawn formation and the second uses SpawnVersus.
				if (teamIndex == 0) {
					_team.SetFormation(EGamePhase.Spawn);
				} else {
					_team.SetFormation(EGamePhase.SpawnVersus);
				}
				
				Formation currentFormation = _team.CurrentFormation;
				// The goalkeeper stands 2 units from its own goal toward the field origin. For
				// example, a goal at (10,0,0) puts it at (8,0,0).
				if (currentFormation.IsValid("Spawn Formation")) {
					
					avatars[0].Post = EPost.Goalkeeper;
					Vector3 finalPosition = _team.OwnGoal.Position;
					finalPosition += (((Vector3.zero - _team.OwnGoal.Position).NormalizedSafe()) * 2.0f);
					avatars[0].Transform.position = finalPosition;
					
					List<Foosball.Avatar.Avatar> avatarsInTeam = new List<Foosball.Avatar.Avatar>();
					avatarsInTeam.Add(avatars[1]);
					avatarsInTeam.Add(avatars[2]);
					avatarsInTeam.Add(avatars[3]);
					avatarsInTeam.Add(avatars[4]);
					
					// Each of the four formation slots takes the first remaining avatar whose
					// stats match the slot's post. If none matches, it takes the last avatar
					// scanned. The chosen avatar leaves the pool, so no avatar fills two slots.
					for (int forPlayerIndex = 0; forPlayerIndex < 4; forPlayerIndex++) {
						Formation.SPlayer player = currentFormation.Players[forPlayerIndex];
						
						Foosball.Avatar.Avatar candidate = null;
						foreach (Foosball.Avatar.Avatar avatarInTeam in avatarsInTeam)
						{
							candidate = avatarInTeam;
							if (avatarInTeam.Stats.IsMatchingPost(player.Post)) {
								break;
							}
						}
						
						// candidate is null only when the pool is already empty, and then nothing
						// is removed or moved.
						avatarsInTeam.Remove(candidate);
						if (candidate != null) {
							candidate.Post = player.Post;
							candidate.Transform.position = player.GetFieldPosition(_team.IsLeftSide, 0.0f);	
						}
					}
				}
			}
			
			// Every pair of distinct directors observes each other's ownership changes. With 10
			// avatars that is 90 registrations. Each director also observes ball catches, so the
			// ball must already exist.
			foreach (AvatarDirector director in DataTable.Avatars)
			{
				if (director == null)
					continue;
				
				foreach (AvatarDirector avatarDirector in DataTable.Avatars)
				{
					if (avatarDirector == null || (director == avatarDirector))
						continue;
					
					// Seems quite inefficient !!!
					director.AddChangeOwnerObserver(avatarDirector);
				}
				
				m_DataTable.Ball.AddCatchBallObserver(director);
			}

			
			return true;
		}
		
		/// <summary>
		/// Requires the Field key. It loads the prefab at "Foosball/" plus the field name, so
		/// Granates loads "Foosball/Granates". It then maps formation positions onto the field
		/// bounds and decides story mode and the opening cutscene.
		/// </summary>
		bool ConfigureField()
		{
			ETeam fieldEnum = ETeam.Ultimate;
			
			bool exists = false;
			object obj = null;
			exists = DataTable.ExchangeTableReference.GetElement(ESelection_Key.Field, ref obj);
			if (exists) {
				fieldEnum = (ETeam) ((int) obj);
			} 
			
			if (!Scene.CheckAssertion(exists, "Field key not found in exchange table"))
				return false;
			
			FormationTable formationTable = DataTable.FormationTable;
			
			string field = fieldEnum.ToString();
			field = EGameMode.Foosball.ToString() + "/" + field;
			
			GameObject fieldGO = m_AssetManager.InstantiatePrefab("Field", field);
			if (!fieldGO.IsValid(field))
				return false;
						
			Foosball.Field.Field fieldField = fieldGO.GetOrAddComponent<Foosball.Field.Field> ();

			if (fieldField == null) {
				Logger.Log("Error", "Cannot add Field.Field Component.");
				return false;
			}

			QualityManager q = fieldGO.GetOrAddComponent<QualityManager> ();
			if (q != null) {
				q.ConfigureQualityManager (fieldEnum, EGameMode.Foosball);
			}

			fieldField.Initialize(m_DataTable, "Field", fieldEnum, 2);
			formationTable.TransformPositions(EGameMode.Foosball, fieldField.BottomLeftBound, fieldField.FieldSize);
			
			Transform rootTransform = Finder.FindRoot("Game");
			
			Scene.SetParent(fieldField.transform, rootTransform, false);
			DataTable.AddField(fieldField);
			
			// Story mode is reset here so that a missing IsStoryMode key means false.
			m_StoryMode = false;
			
			exists = DataTable.ExchangeTableReference.GetElement(ESelection_Key.IsStoryMode, ref obj);
			m_StoryMode = exists && (bool) obj;
			// The loader is created in story mode unless a debug flag disables it, or at any time
			// when ForceCutscene is set. m_Cutscene becomes Opening only if the loader component
			// is found; otherwise it keeps its previous value.
			if ((exists && m_StoryMode && !DebugComponent_Game.NoCutsceneInStoryMode) || DebugComponent_Game.ForceCutscene) {
				
				GameObject o = m_AssetManager.InstantiatePrefab ("Cutscene", "Cutscene_Loader");
				if (o.IsValid ("Cutscene_Loader")) {
					
					CutsceneLoader cutsceneLoader = o.GetComponent<CutsceneLoader> ();
					if (cutsceneLoader.IsValid ("CutsceneLoader")) {
						cutsceneLoader.RegisterEvents (m_DataTable);
						cutsceneLoader.FieldEnum = fieldEnum;
						m_Cutscene = ECutscene.Opening;
					}
					
					o.transform.parent = fieldField.Transform;
				}
			} else {
				m_Cutscene = ECutscene.Count;
			}
			
			return true;
		}
		
		/// <summary>
		/// The ball model comes from the field-to-ball table, but stats always use the Default ball
		/// entry. The ball is placed on the field's RespawnBall marker, raised by its radius so it
		/// rests on the surface, and left inactive.
		/// </summary>
		bool ConfigureBall()
		{
			ConfigFieldBallTable configTable = m_ConfigManager.GetConfigFile(EConfigFile.FieldBallTable) as ConfigFieldBallTable;
			EBall ballEnum = configTable.GetBallFromField(m_DataTable.Field.FieldEnum);
			
			GameObject ballGO = m_AssetManager.InstantiatePrefab("Ball", "Foosball/" + ballEnum.ToString());
			if (!ballGO.IsValid("Foosball/" + ballEnum.ToString()))
				return false;

			GameObject trailFader = m_AssetManager.InstantiatePrefab("Ball", "TrailFader");
			if (trailFader.IsValid("TrailFader")) {
				trailFader.transform.parent = ballGO.transform;
				trailFader.transform.localPosition = Vector3.zero;
			}
			
			Foosball.Ball.Ball ball = ballGO.AddComponent<Foosball.Ball.Ball>();
			if (ball == null) {
				Logger.Log("Error", "Cannot add Ball.Ball Component.");
				return false;
			}
			
			if (QualitySettings.GetQualityLevel() <= 1 && (m_DataTable.Field.FieldEnum != ETeam.EasternIceCubes && m_DataTable.Field.FieldEnum != ETeam.IntentionalFoolers) ) {
				BlobShadow ballShadow = ball.GameObject.AddComponent<BlobShadow>();
				// The shadow is shrunk to 40% of its default radius.
				ballShadow.m_Radius *= 0.4f;
			}
			
			ball.name = "Ball";
			ball.Datatable = m_DataTable;
			
			// Set Stats
			ConfigBalls configBalls = m_ConfigManager.GetConfigFile(EConfigFile.Balls) as ConfigBalls;
			if (configBalls != null) {
				ball.SetStats(configBalls.GetStats(EBall.Default));
			}
			
			// Put behaviour
			ball.InternalBehaviourComponent = new BallComponentStandard(ball);
			// The debug decorator wraps the standard behaviour rather than replacing it.
			if (DebugComponent_Actor.DebugBall) {
				ball.InternalBehaviourComponent = new BallDecoratorDebug(ball.InternalBehaviourComponent);
			}
			ball.FreeMove();
			
			Transform rootTransform = Finder.FindRoot("Game");
			
			Scene.SetParent(ball.transform, rootTransform, false);
			
			// Set State
			IField field = DataTable.Field;
			Transform respawnTransform = Finder.FindTransform(field.GameObject.transform, "RespawnBall");
			if (respawnTransform == null) {
				Logger.Log("Error", "Cannot find respawn position for ball."); 
				return false;
			}
			
			ball.transform.position = respawnTransform.position + Vector3.up * ball.Radius;
			
			ball.rigidbody.velocity = new Vector3(0,0,0); // DANGER!
			
			DataTable.AddBall(ball);
			ball.GameObject.SetActive(false);
			
			return true;
		}
		
		/// <summary>
		/// Registers the rules under name keys. Team-specific dribble and skill rules are added
		/// only outside the demo version. This method always returns true.
		/// </summary>
		bool ConfigureRules()
		{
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
			m_RulesManager.AddRule("DebugRule", new DebugRule(m_DataTable));
			
			if (!LockTableManager.Instance.IsDemoVersion) {
				m_RulesManager.AddRule("IceCubesDribbleRule", new IceCubesDribbleRule(m_DataTable));
				m_RulesManager.AddRule("IceCubesSpecialSkillRule", new IceCubesSpecialSkillRule(m_DataTable));
				m_RulesManager.AddRule("IntentionalFoolersSpecialSkillRule", new IntentionalFoolersSpecialSkillRule(m_DataTable));
				
				m_RulesManager.AddRule("PinkGangDribbleRule", new PinkGangDribbleRule(m_DataTable));
				m_RulesManager.AddRule("PinkGangSpecialSkillRule", new PinkGangSpecialSkillRule(m_DataTable));
			}
			
			return true;
		}
		
		/// <summary>
		/// Registers a constructor for the avatar-to-ball proxy factory singleton when none exists
		/// yet, fetches that instance, and adds it to the shared proxy factory set.
		/// </summary>
		bool ConfigureProxys()
		{		
			// Actor Avatar to Ball
			ActorProxyFactory<AvatarToBallProxy, IAvatarPrivate, IBall> actorProxie_Avatar_Ball = null;
			System.Type type = typeof(ActorProxyFactory<AvatarToBallProxy, IAvatarPrivate, IBall>);
			if (!SingletonConstructor.ContainsConstructor(type)) {
				SingletonConstructor.PushCreatorTable(type, new SingletonConstructor.Construct(ActorProxyFactory<AvatarToBallProxy, IAvatarPrivate, IBall>.CreateInstance));
			}
			Singleton<ActorProxyFactory<AvatarToBallProxy, IAvatarPrivate, IBall>>.GetInstance (ref actorProxie_Avatar_Ball);
			ActorProxyFactorySet.AddActorControllerProxyToSet(actorProxie_Avatar_Ball);
		
			return true;
		}
		
		/// <summary>
		/// Player ids start at 1, so index 0 becomes player id 1. Each player loads a profile,
		/// registers controls, gets defensive and offensive controllers, and joins its team.
		/// </summary>
		bool ConfigurePlayer(int index)
		{
			EPlayerId playerId = (EPlayerId) (index + 1);
			MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam> player = null;
			
			// Without per-player controller indices, controller types 1, 2 and 3 map to keyboard
			// layouts; any other type keeps the controller at (EController) index. The error is
			// logged in this branch either way.
			EController controllerEnum = (EController) index;
			if (m_DataTable.PlayersControllerIdx != null) {
				controllerEnum = (EController) m_DataTable.PlayersControllerIdx[index];
			}
			else  {
				int controllerType = m_DataTable.PlayersControllerType[index];
				if (controllerType == 1) 
				{
					controllerEnum = EController.Keyboard1;
				}
				if (controllerType == 2)
				{
					controllerEnum = EController.Keyboard2;
				}
				if (controllerType == 3)
				{
					controllerEnum = EController.Keyboard1Only;
				}
				Logger.Log("Error", "GameFactory.ConfigurePlayer failed m_DataTable.PlayersControllerIdx is null");
			}
			
			player = new Foosball.HumanPlayer.HumanPlayer(
			playerId, 
			DataTable, 
			controllerEnum
			);
			
			player.LoadProfile();
			
			player.RegisterControls();
			
			Foosball.HumanPlayer.DefensiveController controlador_Defensivo = new Foosball.HumanPlayer.DefensiveController(player);
			Foosball.HumanPlayer.OffensiveController controlador_Ofensivo = new Foosball.HumanPlayer.OffensiveController(player);
			player.AddController((int) MelvoNia.Constants.Game.EPlayerController.Defensive,	controlador_Defensivo);
			player.AddController((int) MelvoNia.Constants.Game.EPlayerController.Offensive,	controlador_Ofensivo);
			
			DataTable.AddPlayer(player);
			
			// Depends on ConfigureTeams having filled DataTable.Teams.
			int teamIdx = DataTable.PlayersSide[index];
			int humanPlayersCount = DataTable.TeamPlayersCount(teamIdx);

			player.Enabled = true;
			player.Team = DataTable.Teams[teamIdx];
			// The new player takes slot humanPlayersCount, and it is linked both ways with every
			// teammate in the lower slots.
			player.Team.HumanPlayers[humanPlayersCount] = player;
				for (int i = 0; i < humanPlayersCount; ++i)
				{
					player.Team.HumanPlayers[i].AddPlayerInTeam(player);
					player.AddPlayerInTeam(player.Team.HumanPlayers[i]);
				}
			// Players take avatars counting back from the last one. With five avatars, index 0
			// controls avatar 4 and index 1 controls avatar 3, so player indices 0 to 3 never
			// start on goalkeeper slot 0.
			player.SetControllable(player.Team.Avatars[player.Team.Avatars.Length - 1 - index]);	
			
			player.ActivateController((int) MelvoNia.Constants.Game.EPlayerController.Defensive);
	
			return true;
		}
		
		/// <summary>
		/// Builds the assembly-qualified-less name of the Builder type nested inside the team's
		/// dribble decorator, because '+' separates nested types in CLR names. For example,
		/// Granates gives "Foosball.Avatar.AvatarDecoratorGranatesDribble+Builder". Type.GetType
		/// returns null when no loaded type has that name.
		/// </summary>
		void InflateAvatarBehaviour(IAvatar avatar, ETeam dribble, ETeam ss)
		{
			// Inflate dribble behaviour
			string typename = "Foosball.Avatar.AvatarDecorator" + dribble.ToString() + "Dribble+Builder";
			avatar.DecorateBehaviour(Type.GetType(typename));
			
			avatar.RegisterSpecialSkill(ss);
		}
		#endregion
		
		
		#region Accesors
		/// <summary>
		/// Reads and writes m_DataTable; the configurators reach the same table both directly and
		/// through this property.
		/// </summary>
		public DataTable DataTable {
		    get {
		        return m_DataTable;
		    }
	    	set {
		        m_DataTable = value;
		    }
		}
		
		/// <summary>
		/// Set by ConfigureField from the IsStoryMode key.
		/// </summary>
		public bool StoryMode {
		    get {
		        return m_StoryMode;
		    }
		}		
		#endregion
		
		
		/// <summary>
		/// Obtained from the RulesManager singleton in the constructor; ConfigureRules adds to it.
		/// </summary>
		RulesManager m_RulesManager;
		bool m_StoryMode;
		
		ECutscene m_Cutscene;
		
		/// <summary>
		/// Private, so instances come from CreateInstance. The cutscene starts at Count, meaning
		/// none, until ConfigureField decides.
		/// </summary>
		private GameFactory()
		{
			m_Cutscene = ECutscene.Count;
			Singleton<RulesManager>.GetInstance (ref m_RulesManager);
		}
	}
	
}
