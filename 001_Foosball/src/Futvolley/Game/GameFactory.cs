/*
 * Builds a futvolley match from the menu selections held in an exchange table. The factory checks
 * the chosen game mode and fills one shared DataTable. ConfigureGame then creates the field, ball,
 * two teams and four avatars with their target markers, in a fixed order, and passes control to
 * the base factory only if every step succeeds. ConfigurePlayers and ConfigureAi are separate
 * overrides that read the teams and avatars those steps registered in the DataTable. Created
 * objects are parented under the "Game" root, and failed steps report back by returning false or
 * null.
 */
#region __NAMESPACES_____________________________________________________________

using System;
using System.Collections.Generic;

using UnityEngine;

using JalbeVio;
using MelvoNia;
using MelvoNia.HumanPlayer;
using MelvoNia.Constants;
using MelvoNia.Config;
using MelvoNia.Game;
using static MelvoNia.Constants.Game;

using Sports;
using Sports.Ai;
using Sports.Game;
using Sports.View;
using Sports.HumanPlayer;

using Futvolley.Field;
using Futvolley.Avatar;
using Futvolley.Team;
using Futvolley.TargetSystem;
using Futvolley.Ball;
using Futvolley.Ai;
using Futvolley.Rules;
using Futvolley.HumanPlayer;


#endregion

namespace Futvolley.Game {
	/// <summary>
	/// Game factory. Creates and configures a futvolley match.
	/// </summary>
	public class GameFactory:AGameFactory<GameFactory,DataTable> {

		#region _METHODS_________________________________________________________________

		/// <summary>
		/// Hide contructor.
		/// </summary>
		private GameFactory() {
		}

		/// <summary>
		/// Creates an instance of this factory.
		/// </summary>
		public static TalreVia CreateInstance() {
			// If a singleton instance is already registered, its table is returned and no new
			// factory is built.
			if( SingletonConstructor.ContainsInstance(typeof(GameFactory)) ) {
                return SingletonConstructor.GetInstanceTable(typeof(GameFactory));
			}

			// When no creator is registered, a warning is logged and CreateInstance registers
			// itself as the constructor. A new factory is still returned in that case.
			if( !SingletonConstructor.ContainsConstructor(typeof(GameFactory)) ) {
				Logger.Log("Warning","GameFactory.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable(typeof(GameFactory),new SingletonConstructor.Construct(GameFactory.CreateInstance));
			}

			return new GameFactory();
		}

		/// <summary>
		/// Determines if the factory instance can create the game with the given data table.
		/// </summary>
		public override bool CanFactoryCreateGame(ExchangeTable exchangeTable) {
			// The Futvolley default only matters when the key is found. A missing GameMode key
			// makes the result false whatever the default is, so a table without a mode is never
			// claimed by this factory.
			EGameMode gameMode = EGameMode.Futvolley;
			object data = null;
			bool result = exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.EMenu_Key.GameMode, ref data);
			if( result ) {
				gameMode = (EGameMode)(int)data;
			}
			return result && ( gameMode == EGameMode.Futvolley );
		}

		/// <summary>
		/// Prepares the data table from the given exchange table.
		/// </summary>
		public override ADataTable PrepareDataTableFromExchangeTable(ExchangeTable exchangeTable) {
			// The first call builds the DataTable from the exchange table. Later calls reuse that
			// table and re-prepare it, and return null if preparation fails. The m_DataTable field
			// and the DataTable property refer to the same storage.
			if ( m_DataTable == null ) {
				DataTable = new DataTable(exchangeTable);
			}else{
				if ( !DataTable.PrepareDataTable(exchangeTable) ) {
					return null;
				}
			}
			return DataTable;
		}

		/// <summary>
		/// Configures the game. Called by each game instance.
		/// </summary>
		public override GameFSM ConfigureGame(View gameMaster) {
			// Each step depends on the ones before it: the ball reads the field's enum and service
			// position, and the avatars read the teams, vests, field start positions and ball. The
			// && operator short-circuits, so a step runs only while every earlier one has
			// succeeded.
			bool result = true;
			result = result && ConfigureField();
			result = result && ConfigureBall();
			result = result && ConfigureTeams();
			result = result && ConfigureAvatars();
			result = result && ConfigureRules();
			return result ? base.ConfigureGame(gameMaster) : null;
		}

		/// <summary>
		/// Configures the players. Called by each game instance.
		/// </summary>
		public override bool ConfigurePlayers<AvatarInterface>(List<IHumanPlayer<AvatarInterface>> humanPlayers) {
			bool result = true;

			ITeam[] teams = m_DataTable.Teams;
			int i = 0;
			// The &= operator does not short-circuit, so every player slot up to PlayersMaxCount
			// is configured even after one of them reports false.
			for( ;i < DataTable.PlayersMaxCount; i++ ) {
				result &= ConfigurePlayer(i);
			}

			if( result ) {
				// The players registered by ConfigurePlayer are handed to the caller's list only
				// when all slots succeeded.
				if ( DataTable.Players != null ) {
					foreach (IHumanPlayer<AvatarInterface> player in DataTable.Players) {
						humanPlayers.Add(player);
					}
				}

				// Configure controller colors
				for (int j = 0; j < teams.Length; j++) {
					// Each team has exactly two avatars. The outer index i is reused here as the
					// avatar index.
					for (i = 0; i < 2; i++) {
						AvatarController avatarController = teams[j].Avatars[i];
						int humanCount = 0;
						// Counts the leading non-null entries of the team's human slots and stops
						// at the first empty one. For example, [p0, null] gives 1 and [p0, p1]
						// gives 2.
						while ( humanCount < teams[j].HumanPlayer.Length && teams[j].HumanPlayer[humanCount] != null ) {
							humanCount++;
						}
						if ( humanCount > 0 ) {
							// With one human, both avatars take that player's color. With two,
							// avatar i takes player i's color, so avatar 1 gets player 1's color.
							// Teams with no humans keep the controller color set in
							// ConfigureAvatars.
							if ( humanCount == 1 ) {
								avatarController.GGIColor = teams[j].HumanPlayer[0].PlayerColor;
							}else if( i < humanCount ) {
								avatarController.GGIColor = teams[j].HumanPlayer[i].PlayerColor;
							}

							avatarController.SetHumanControllerColor(avatarController.GGIColor);
							avatarController.TargetSystem.SetTargetColor();
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Configures the autonomous avatars (agents).
		/// </summary>
		public override bool ConfigureAi(AiManager aiManager) {
			// Avatars and AvatarControllers are indexed in parallel because ConfigureAvatars adds
			// them in the same order. The AI component is chosen by the difficulty of the avatar's
			// team, looked up by TeamIdentifier. Any value outside the three listed cases falls
			// back to MediumAI.
			for( int i = 0; i < DataTable.AvatarControllers.Length; i++ ) {
				Avatar.Avatar avatar = DataTable.Avatars[i];
				AvatarController avatarController = DataTable.AvatarControllers[i];

				AiAvatar newAiBrain;
				switch(m_DataTable.AiDifficulty[avatarController.Team.TeamIdentifier]) {
					case EDifficulty.Easy	: newAiBrain = avatar.gameObject.AddComponent<EasyAI>(); break;
					case EDifficulty.Medium	: newAiBrain = avatar.gameObject.AddComponent<MediumAI>(); break;
					case EDifficulty.Hard	: newAiBrain = avatar.gameObject.AddComponent<HardAI>(); break;
					default					: newAiBrain = avatar.gameObject.AddComponent<MediumAI>(); break;
				}
				newAiBrain.Init(avatarController, DataTable);
				DataTable.AddAgent(avatarController, newAiBrain);
				// Brains are created for every avatar, but whether they run follows the debug
				// flag.
				newAiBrain.Enabled = DebugComponent_AI.AiEnabled;
				
				avatar.SelectPlayer(false);
			}

			// Set teammates:
			for( int i = 0; i < DataTable.AiAgents.Count; i++ ) {
				AvatarController avatarController = DataTable.AvatarControllers[i];
				AvatarController[] controllers = avatarController.Team.Avatars;
				AvatarController teamMateController = controllers[1];
				if (controllers[0] != avatarController) {
					teamMateController = controllers[0];
				}
				DataTable.AiAgents[avatarController].TeamMate = DataTable.AiAgents[teamMateController];
			}

			return true;
		}

		/// <summary>
		/// Starts the game. Called by each game instance.
		/// </summary>
		public override GameState StartGame() {
			// The match begins in the InGame state.
			return new InGame();
		}

		/// <summary>
		/// Configures the teams.
		/// </summary>
		private bool ConfigureTeams() {
			int index = 0;
			object data = null;

			// Determine count of teams:
			int teamCount = 2;

			if( teamCount < 2 ) {
				Logger.Log("Error","Error when configuring game : teamCount < 2.");
				return false;
			}

			// prepare ETeam
			ETeam[] teamsEnum = new ETeam[teamCount];
			// Each slot holds ETeam.Count until it is read. The selection value is stored as an
			// int and cast back to ETeam.
			for( index = 0; index < teamCount; ++index ) {
				teamsEnum[index] = ETeam.Count;
				// The selection key for team index n is Team0 + n, as the team page writes it.
				bool result = DataTable.ExchangeTableReference.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.Team0 + index, ref data);
				if( !result ) {
					Logger.Log("Error","Cannot find TeamId in ExchangeTable.");
					return false;
				}
				teamsEnum[index] = (ETeam)(int)data;
			}

			EVest[] vests = new EVest[teamCount];
			ConfigVests vestConfig = JalbeVio.ConfigManager.Instance.GetConfigFile(EConfigFile.Vests) as ConfigVests;
			// The vest config receives both team selections at once and writes one vest per team
			// into the vests array, by index.
			vestConfig.ConfigureMatchVests(teamsEnum, ref vests);

			for ( index = 0; index < teamCount; ++index ) {

				// create team
				Team.Team team = new GameObject().AddComponent<Team.Team>();
				if (team == null) {
					Logger.Log("Error", "Cannot add Team.Team Component.");
					return false;
				}
				team.name = "Team " + index;
				team.AvatarsMaxCount = 2;
				team.TeamName = team.name;
				team.TeamIdentifier = index;
				// The human slot array is sized from this team's TeamPlayerMaxCount.
				// ConfigurePlayer fills it in order, and ConfigurePlayers counts its leading
				// non-null entries.
				team.HumanPlayer = new MelvoNia.HumanPlayer.HumanPlayer<AvatarController, ITeam>[m_DataTable.TeamPlayerMaxCount[index]];
				team.TeamEnum = teamsEnum[index];
				team.VestEnum = vests[index];
				// Team 0 plays on the left and at home, and team 1 on the right and away.
				// IsLeftSide later picks the avatars' start positions and facing.
				if ( index == 0 ) {
					team.IsLeftSide = true;
				}else{
					team.IsLeftSide = false;
				}
				team.IsAtHome = team.IsLeftSide;

				Scene.SetParent(team.transform, Finder.FindRoot("Game"), false);

				DataTable.AddTeam(team);
			}

			// The opponent links need both teams in DataTable.Teams, so they are set after the
			// loop.
			DataTable.Teams[0].OpponentTeam = DataTable.Teams[1];
			DataTable.Teams[1].OpponentTeam = DataTable.Teams[0];
			return true;
		}

		/// <summary>
		/// Configures the avatars.
		/// </summary>
		private bool ConfigureAvatars() {
			int j = 0, i = 0;
			ITeam[] teams = DataTable.Teams;
			IField field = m_DataTable.Field;

			GameObject avatarInstantiated;

			// Target System container for all:
			GameObject targetSystemContainer = new GameObject();
			targetSystemContainer.name = "TargetSystem";
			Scene.SetParent(targetSystemContainer.transform, Finder.FindRoot("Game"), false);

			// One pool is shared across both teams. Each Ultimate avatar draws a random entry and
			// removes it, so no two Ultimate avatars in a match get the same folder. Seven entries
			// cover the at most four avatars. For example, the path becomes
			// "Prefabs/Gameplay/Avatar/Futvolley/Ultimate/Granates".
			List<ETeam> ultimateTeams = new List<ETeam>();
			ultimateTeams.Add(ETeam.EasternIceCubes);
			ultimateTeams.Add(ETeam.Granates);
			ultimateTeams.Add(ETeam.IntentionalFoolers);
			ultimateTeams.Add(ETeam.PinkGang);
			ultimateTeams.Add(ETeam.RollingPlayers);
			ultimateTeams.Add(ETeam.Tanneds);
			ultimateTeams.Add(ETeam.Unibrownies);

			for (j = 0; j < teams.Length; j++) {
				for (i = 0; i < 2; i++) {
					// Avatar types are stored flat as i + 2j, so the second avatar of team 1 reads
					// index 3.
					EAvatar avatarType = m_DataTable.AvatarTypes[i + (2 * j)];

					string avatarName = "Prefabs/Gameplay/Avatar/Futvolley/" + teams[j].TeamEnum + "/";
					if( teams[j].TeamEnum == ETeam.Ultimate ) {
						int index = UnityEngine.Random.Range(0,ultimateTeams.Count);
						avatarName += (ultimateTeams[index].ToString());
						ultimateTeams.RemoveAt(index);
					}else{
						// These team-specific substitutions change the type used for the prefab
						// name. The same changed type also feeds the stats lookup and the PinkGang
						// hair check further down.
						if (avatarType == EAvatar.Captain && teams[j].TeamEnum == ETeam.Stripped) {
							avatarType = EAvatar.Lechuga;
						}else if (avatarType == EAvatar.GoalKeeper && teams[j].TeamEnum == ETeam.Granates) {
							avatarType = EAvatar.FullBack;
						}else if (i == 0 && teams[j].TeamEnum == ETeam.EasternIceCubes) {
							avatarType = EAvatar.Man;
						}else if (i == 1 && teams[j].TeamEnum == ETeam.EasternIceCubes) {
							avatarType = EAvatar.GoalKeeper;
						}
						avatarName += (avatarType.ToString());
					}

					avatarInstantiated = m_AssetManager.InstantiatePrefab(avatarName);
					if (!avatarInstantiated.IsValid(avatarName)) {
						return false;
					}
					Avatar.Avatar avatar = avatarInstantiated.AddComponent<Avatar.Avatar>();
					if (avatar == null) {
						Logger.Log("Error", "Cannot add Avatar.Avatar Component.");
						return false;
					}
					avatar.name = "Avatar" + (i + 1);
					avatar.AvatarName = avatar.name;
					// AvatarID uses the same flat numbering as AvatarTypes, from 0 to 3.
					avatar.AvatarID = i + (j * 2);

					AvatarController avatarController = new AvatarController(avatar);
					avatarController.NoAction();

					// The start point comes from the field's left or right array for avatar i, and
					// its height is forced to 0.2. Left-side avatars get yaw 90 and right-side
					// avatars get the opposite yaw, 270.
					Vector3 startPos = teams[j].IsLeftSide ? field.StartPosLeft[i] : field.StartPosRight[i];
					startPos.y = 0.2f;
 
					avatar.transform.position = startPos;
					if (teams[j].IsLeftSide) {
						avatar.transform.rotation = Quaternion.Euler(new Vector3(0,90,0));
					} else {
						avatar.transform.rotation = Quaternion.Euler(new Vector3(0, 270, 0));
					}

					// Velocity is only cleared on bodies that physics moves.
					if (!avatar.rigidbody.isKinematic) {
						avatar.rigidbody.velocity = new Vector3(0, 0, 0);
					}

					DataTable.Teams[j].RegisterAvatarToTeam(avatarController);

					// DataTable.Ball exists here because ConfigureBall runs before
					// ConfigureAvatars.
					avatar.Ball = DataTable.Ball;

					DataTable.AddAvatar(avatar);
					DataTable.AddAvatarControllers(avatarController);

					// The material and stats lookups below read avatar.Team and run after the
					// avatar is registered with its team. The body material path has the form
					// "<TeamEnum>/<VestEnum>/ManBody" under "Material".
					string materialPath = (avatar.Team.TeamEnum) + "/" + (avatar.Team.VestEnum) + "/ManBody";
					Material mat = m_AssetManager.InstantiateResource<Material>("Material",materialPath);
					mat.IsValid(materialPath);
					avatar.BodyRenderer.material = mat;

					// PinkGang avatars other than the captain also get a vest-specific hair
					// material, when a "Man_Hair" object is found.
					if( avatar.Team.TeamEnum == ETeam.PinkGang && avatarType != EAvatar.Captain ) {
						GameObject hair = Finder.FindGameObject(avatarInstantiated, "Man_Hair", false);
						if ( hair != null ) {
							hair.renderer.sharedMaterial = m_AssetManager.LoadResource<Material>("Material",(avatar.Team.TeamEnum) + "/" + (avatar.Team.VestEnum) + "/ManHair");
						}
					}

					ConfigAvatars avatarConfig = m_ConfigManager.GetConfigFile(EConfigFile.Avatars) as ConfigAvatars;
					ConfigAvatars.SAvatarDatas avatarStats = avatarConfig.GetStats(avatar.Team.TeamEnum,avatarType);
					// If the stats name a props material, every object found with "_Accessory"
					// gets it. An empty name leaves the accessories unchanged.
					if ( avatarStats.PropsMaterial != String.Empty ) {
						GameObject[] accessories = Finder.FindGameObjectsC(avatarInstantiated, "_Accessory",false);
						if ( accessories != null && accessories.Length > 0 ) {
							Material accessoryMat = m_AssetManager.LoadResource<Material>("Material",avatar.Team.TeamEnum + "/" + avatar.Team.VestEnum + "/" + avatarStats.PropsMaterial);
							foreach( GameObject obj in accessories ) {
								obj.renderer.sharedMaterial = accessoryMat;
							}
						}
					}

					// TargetSystem:
					avatarController.GGIColor = MelvoNia.Constants.Game.GetControllerColor((EController)j);
					avatar.SetHumanControllerCubeColor(avatarController.GGIColor);

					// Each avatar gets its own target system, and a failure to create one aborts
					// the whole avatar setup.
					if ( !ConfigureTargetSystem(avatarController,DataTable, i, targetSystemContainer.transform) ) {
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Configures the field.
		/// </summary>
		private bool ConfigureField() {
			// The debug default is always overwritten by the exchange table value. A missing Field
			// key fails the assertion and stops configuration.
			ETeam fieldEnum = DebugComponent_Game.Field;
			object data = null;
			bool result = m_DataTable.ExchangeTableReference.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.Field, ref data);
			if( !Scene.CheckAssertion(result,"Field key not found in exchange table") ) {
				return false;
			}

			fieldEnum = (ETeam)(int)data;

			// The field prefab is found by an ETeam value, and the same value drives the quality
			// settings and the field name.
			GameObject fieldModel = m_AssetManager.InstantiatePrefab("Prefabs/Gameplay/Field/Futvolley/" + fieldEnum);
			if( !fieldModel.IsValid(""+fieldEnum) ) {
				return false;
			}
			Futvolley.Field.Field field = fieldModel.GetComponent<Futvolley.Field.Field>();
			if (field == null) {
				Logger.Log("Error","Cannot get Field.Field Component.");
				return false;
			}
			QualityManager qualityManager = fieldModel.GetOrAddComponent<QualityManager>();
			if ( qualityManager != null ) {
				qualityManager.ConfigureQualityManager(fieldEnum,EGameMode.Futvolley);
			}
			// The field is initialized before it is registered, so later steps read an initialized
			// field.
			field.Initialize();
			field.name = "Field";
			field.FieldName = "" + fieldEnum;

			Scene.SetParent(field.transform, Finder.FindRoot("Game"), false);

			DataTable.AddField(field);
			return true;
		}

		/// <summary>
		/// Configures the ball.
		/// </summary>
		private bool ConfigureBall() {
			ConfigFieldBallTable ballByFieldTable = m_ConfigManager.GetConfigFile(EConfigFile.FieldBallTable) as ConfigFieldBallTable;
			// The ball type is looked up from the registered field's enum through the field-ball
			// config table.
			EBall ballEnum = ballByFieldTable.GetBallFromField(m_DataTable.Field.FieldEnum);
			GameObject ball = m_AssetManager.InstantiatePrefab("Ball","Futvolley/"+ballEnum);
			Futvolley.Ball.Ball futvolleyBall = ball.AddComponent<Futvolley.Ball.Ball>();
			if (futvolleyBall == null) {
				Logger.Log("Error","Cannot add Ball.Ball Component.");
				return false;
			}
			futvolleyBall.name = "Ball";
			Scene.SetParent(futvolleyBall.transform, Finder.FindRoot("Game"), false);

			futvolleyBall.BallRoot = Finder.FindRoot("Game");

			IField field = DataTable.Field;
			// The ball starts at the field's first service position, raised to height 1. It is
			// made kinematic so physics does not move it until play changes that.
			Vector3 ballStartPos = field.ServicePos[0];
			ballStartPos.y = 1f;

			futvolleyBall.transform.position = ballStartPos;
			futvolleyBall.rigidbody.velocity = new Vector3(0, 0, 0);
			futvolleyBall.rigidbody.isKinematic = true;

			// The particle effects are optional. An invalid prefab is skipped and does not fail
			// the ball setup. Both effects start inactive under the ball root.
			GameObject hitGroundParticles = m_AssetManager.InstantiatePrefab("Prefabs/Gameplay/Fx/Particle_Smoke");
			if (hitGroundParticles.IsValid("Prefabs/Gameplay/Fx/Particle_Smoke")) {
				hitGroundParticles.name = "HitGroundParticles";
				hitGroundParticles.SetActive(false);
				futvolleyBall.HitGroundParticles = hitGroundParticles;
				futvolleyBall.HitGroundParticles.transform.parent = futvolleyBall.BallRoot;
			}

			GameObject hitAvatarParticles = m_AssetManager.InstantiatePrefab("Prefabs/Gameplay/Fx/Particle_Hit");
			if (hitAvatarParticles.IsValid("Prefabs/Gameplay/Fx/Particle_Hit")) {
				hitAvatarParticles.name = "HitAvatarParticles";
				hitAvatarParticles.SetActive(false);
				futvolleyBall.HitAvatarParticles = hitAvatarParticles;
				futvolleyBall.HitAvatarParticles.transform.parent = futvolleyBall.BallRoot;
			}

			DataTable.AddBall(futvolleyBall);
			return true;
		}

		/// <summary>
		/// Configures the rules.
		/// </summary>
		private bool ConfigureRules() {
			// No rules need setting up, so this step always succeeds.
			return true;
		}

		/// <summary>
		/// Configures the player.
		/// </summary>
		private bool ConfigurePlayer(int index) {
			// Player IDs are one-based, so slot 0 becomes EPlayerId value 1. The controller
			// defaults to the slot index.
			EPlayerId playerID = (EPlayerId)(index+1);
			MelvoNia.HumanPlayer.HumanPlayer<AvatarController, ITeam> player = null;
			EController controllerEnum = (EController)index;

			// In the fallback path, controller types 1, 2 and 3 map to keyboard controllers, and
			// any other value keeps the slot-index default. The error is logged whichever mapping
			// applies.
			if ( m_DataTable.PlayersControllerIdx != null ) {
				controllerEnum = (EController)m_DataTable.PlayersControllerIdx[index];
			} else {
				// Legacy:
				int controllerAsInt = m_DataTable.PlayersControllerType[index];
				if (controllerAsInt == 1) {
					controllerEnum = EController.Keyboard1;
				}
				if (controllerAsInt == 2) {
					controllerEnum = EController.Keyboard2;
				}
				if (controllerAsInt == 3) {
					controllerEnum = EController.Keyboard1Only;
				}
				Logger.Log("Error", "GameFactory.ConfigurePlayer failed m_DataTable.PlayersControllerIdx is null");
			}

			player = new MelvoNia.HumanPlayer.HumanPlayer<AvatarController, ITeam>(playerID,m_DataTable,controllerEnum);
			player.LoadProfile();
			player.RegisterControls();

			FutvolleyController controller = new FutvolleyController(player);
			// The futvolley controller is stored in slot 2, and that same slot is activated once
			// the avatar is assigned.
			player.AddController(2, controller);

			this.DataTable.AddPlayer(player);

			// PlayersSide picks the team. teamPlayerIndex becomes both this player's human slot
			// and the index of the avatar it drives, so a team's first human takes avatar 0 and
			// its second takes avatar 1.
			int teamIndex = DataTable.PlayersSide[index];
			int teamPlayerIndex = DataTable.TeamPlayersCount(teamIndex);

			player.Enabled = true;
			player.Team = DataTable.Teams[teamIndex];
			player.Team.HumanPlayer[teamPlayerIndex] = player;

			// Link the new player with the team mates already registered.
			for (int i = 0; i < teamPlayerIndex; i++) {
				player.Team.HumanPlayer[i].AddPlayerInTeam(player);
				player.AddPlayerInTeam(player.Team.HumanPlayer[i]);
			}

			player.SetControllable(player.Team.Avatars[teamPlayerIndex]);
			player.ActivateController(2);

			// Avatars of a human team are not driven by the CPU.
			AvatarController[] teamAvatars = player.Team.Avatars;
			for (int i = 0; i < teamAvatars.Length; i++) {
				// This indexes AiAgents by each of the team's avatars, so it relies on ConfigureAi
				// having registered an agent for every avatar first.
				m_DataTable.AiAgents[teamAvatars[i]].CPUPlayer = false;
			}

			return true;
		}

		/// <summary>
		/// Configures the target system.
		/// </summary>
		private bool ConfigureTargetSystem(AvatarController controller, DataTable dataTable, int avatarID, Transform targetSystemRoot) {
			// A failed target prefab makes the caller abort avatar configuration.
			GameObject targetSystem = m_AssetManager.InstantiatePrefab("Prefabs/Gameplay/Target/Target");
			if( !targetSystem.IsValid("Prefabs/Gameplay/Target/Target.prefab") ) {
				return false;
			}
			TargetSystem.TargetSystem targetSystemComponent = targetSystem.AddComponent<TargetSystem.TargetSystem>();
			if (targetSystemComponent == null) {
				Logger.Log("Error","Cannot add TargetSystem.TargetSystem Component.");
				return false;
			}
			targetSystemComponent.name = "TargetSystem_Team" + (controller.Team.TeamIdentifier) + "_Avatar" + avatarID;

			// links between Avatar and target system
			controller.TargetSystem = targetSystemComponent;
			targetSystemComponent.DataTable = dataTable;
			targetSystemComponent.AvatarController = controller;
			targetSystemComponent.transform.parent = targetSystemRoot;
			targetSystemComponent.Root = targetSystemRoot;

			return true;
		}
		#endregion

		#region _PROPERTIES______________________________________________________________

		/// <summary>
		/// Gets or sets the data table.
		/// </summary>
		public DataTable DataTable {
			// This wraps the m_DataTable field that the factory's methods use interchangeably with
			// the property.
			get { return m_DataTable; }
			set { m_DataTable = value; }
		}
		#endregion
	}
}
