/*
 * Builds a Jokgu match from the menu choices held in an exchange table, with all built objects
 * collected in one shared DataTable. CanFactoryCreateGame accepts only the Jokgu mode, and
 * PrepareDataTableFromExchangeTable creates or refreshes the DataTable. ConfigureGame then builds
 * the field, the ball, two teams and three avatars per team, each avatar with its own target
 * system. ConfigureAi gives every avatar an AI agent and links it to its teammates.
 * ConfigurePlayers creates the human players, puts them on team slots and colours their avatars.
 * It reads AiAgents entries that only ConfigureAi adds, so ConfigureAi has to run first.
 */
#region using
using System.Collections.Generic;
using MelvoNia.Ai ;

using Jokgu.Ai;
using Jokgu.Avatar;
using Jokgu.Team;
using Jokgu.Field;
using Jokgu.Ball;
using Jokgu.TargetSystem;

using MelvoNia.Constants;
using MelvoNia.Constants.ExchangeTable;
using static MelvoNia.Constants.Game;
using MelvoNia.Config;
using MelvoNia.HumanPlayer;
using MelvoNia.Game;

using Jokgu.Rules;
using Jokgu.HumanPlayer;

using Sports;
using Sports.View;
using UnityEngine;
using JalbeVio;
#endregion
namespace Jokgu.Game
{
	/// <summary>
	/// Jokgu implementation of AGameFactory.
	/// </summary>
	public class GameFactory : AGameFactory<GameFactory, DataTable>
	{
		private GameFactory() {}
		/// <summary>
		/// <see cref="BaseFactory{FactoryType, TableType}"/>
		/// </summary>
		public static TalreVia CreateInstance()
		{
			// An instance that is already registered is returned as is. Otherwise, if no creator
			// is registered, the method logs a warning and registers itself as the creator before
			// building a new factory.
			if (SingletonConstructor.ContainsInstance(typeof(GameFactory))) return SingletonConstructor.GetInstanceTable(typeof(GameFactory));
			if (!SingletonConstructor.ContainsConstructor(typeof(GameFactory)))
			{
				JalbeVio.Logger.Log("Warning", "GameFactory.CreateInstance() was called without being " +
					"defined in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable(typeof(GameFactory), GameFactory.CreateInstance);
			}
			return new GameFactory();
		}

		#region AFactory methods
		/// <summary>
		/// <see cref="IFactory.CanFactoryCreateGame"/>
		/// </summary>
		public override bool CanFactoryCreateGame(ExchangeTable exchangeTable)
		{
			EGameMode mode = EGameMode.Jokgu;
			object retrievedValue = null;
			// The result is true only when the GameMode key exists and holds Jokgu. The preset
			// default of Jokgu never decides the answer, because elementExists is also required.
			bool elementExists = exchangeTable.GetElement(EMenu_Key.GameMode, ref retrievedValue);
			if (elementExists)
			{
				mode = (EGameMode)retrievedValue;
			}
			return elementExists && mode == EGameMode.Jokgu;
		}
		/// <summary>
		/// <see cref="IFactory.PrepareDataTableFromExchangeTable"/>
		/// </summary>
		public override ADataTable PrepareDataTableFromExchangeTable(ExchangeTable exchangeTable)
		{
			// The first call builds the DataTable from the exchange table. Later calls reuse the
			// same table through PrepareDataTable and return null when that fails.
			if (m_DataTable == null)
			{
				DataTable = new DataTable(exchangeTable);
				return m_DataTable;
			}
			// else, DataTable is already initialized
			if (m_DataTable.PrepareDataTable(exchangeTable))
			{
				return m_DataTable;
			}
			return null;
		}
		/// <summary>
		/// <see cref="IFactory.ConfigureGame"/>
		/// </summary>
		public override Sports.Game.GameFSM ConfigureGame(View gameMaster)
		{
			// && short-circuits, so a step runs only while every earlier one has succeeded; only
			// the combined result decides whether base.ConfigureGame runs. Order matters: the ball
			// reads the field, and avatars read the teams, field and ball.
			bool configured = true;
			configured = configured && ConfigureField();
			configured = configured && ConfigureBall();
			configured = configured && ConfigureTeams();
			configured = configured && ConfigureAvatars();
			configured = configured && ConfigureRules();
			if (configured)
			{
				return base.ConfigureGame(gameMaster);
			}
			return null;
		}
		/// <summary>
		/// <see cref="IFactory.ConfigurePlayers"/>
		/// </summary>
		public override bool ConfigurePlayers<AvatarInterface>(List<Sports.HumanPlayer.IHumanPlayer<AvatarInterface>> humanPlayers)
		{
			bool createdHumanPlayers = true;
			int i, j;
			ITeam[] teams = m_DataTable.Teams;
			
			for (i = 0; i < m_DataTable.PlayersMaxCount; ++i)
			{
				// &= does not short-circuit, so every player index is configured even after an
				// earlier one fails. The combined result still blocks the colouring step below.
				createdHumanPlayers &= ConfigurePlayer(i);
			}

			if (createdHumanPlayers)
			{
				// Add players list to the human players list (to return)
				if (m_DataTable.Players != null)
				{
					foreach (Sports.HumanPlayer.IHumanPlayer<AvatarInterface> player in m_DataTable.Players)
					{
						humanPlayers.Add(player);
					}
				}
				// Configure controller color according to player config
				for (j = 0; j < teams.Length; ++j)
				{
					// Three avatars per team are assumed here, which matches the three that
					// ConfigureAvatars creates for each team.
					for (i = 0; i < 3; ++i)
					{
						AvatarController a = teams[j].Avatars[i];
						int humanCount = 0;
						// The loop counts the leading filled HumanPlayer slots and stops at the
						// first null slot or at the end of the array.
						while (humanCount < teams[j].HumanPlayer.Length && teams[j].HumanPlayer[humanCount] != null)
						{
							humanCount++;
						}
						if (humanCount > 0)
						{
							// With one human, all three avatars take that player's colour. With
							// more, avatar i takes player i's colour, and avatars past humanCount
							// keep the colour set in ConfigureAvatars. For example, with 2 humans
							// avatars 0 and 1 take the player colours and avatar 2 keeps its own,
							// but all three refresh the cube and target colour.
							if (humanCount == 1)
							{
								a.GGIColor = teams[j].HumanPlayer[0].PlayerColor;
							}
							else if (i < humanCount)
							{
								a.GGIColor = teams[j].HumanPlayer[i].PlayerColor;
							}
							a.SetHumanControllerCubeColor(a.GGIColor);
							a.TargetSystem.SetTargetColor();
						}
					}
				}
			}
			return createdHumanPlayers;
		}
		/// <summary>
		/// <see cref="IFactory.ConfigureAi"/>
		/// </summary>
		public override bool ConfigureAi(Sports.Ai.AiManager aiManager)
		{
			int i = 0;
			for (; i < m_DataTable.AvatarControllers.Length ; ++i)
			{
				Jokgu.Avatar.Avatar avatar = m_DataTable.Avatars[i];
				AvatarController controller = m_DataTable.AvatarControllers[i];
				AiAvatar ai;
				// Difficulty is looked up by the controller's team identifier, so all avatars on a
				// team share one AI level. Any value other than Easy, Medium or Hard falls back to
				// MediumAI.
				switch (m_DataTable.AiDifficulty[controller.Team.TeamIdentifier])
				{
				case EDifficulty.Easy:
					ai = avatar.gameObject.AddComponent<EasyAI>();
					break;
				case EDifficulty.Medium:
					ai = avatar.gameObject.AddComponent<MediumAI>();
					break;
				case EDifficulty.Hard:
					ai = avatar.gameObject.AddComponent<HardAI>();
					break;
				default:
					ai = avatar.gameObject.AddComponent<MediumAI>();
					break;
				}
				// The AI identifier is the avatar's index in the DataTable, and the debug flag
				// decides whether the agent starts enabled.
				ai.AiIdentifier = i;
				ai.Init(controller, m_DataTable);
				m_DataTable.AddAgent(controller, ai);
				ai.Enabled = DebugComponent_AI.AiEnabled;
				avatar.SelectPlayer(false);
			}
			// This second pass runs only after every agent exists, because each agent's TeamMate
			// array looks up the agents of the other avatars. For a three-avatar team, each agent
			// gets the two agents that are not its own.
			for (i = 0; i < m_DataTable.AiAgents.Count ; ++i)
			{	
				AvatarController controller = m_DataTable.AvatarControllers[i];
				AvatarController [] teamAvatars = controller.Team.Avatars;
				List <AiAvatar> teamAi = new List<AiAvatar>();
				for (int j=0; j < teamAvatars.Length; j++)
				{
					if (teamAvatars[j] != controller)
						teamAi.Add(m_DataTable.AiAgents[teamAvatars[j]]);
				}
				m_DataTable.AiAgents[controller].TeamMate = teamAi.ToArray();
			}
			return true;
		}
		/// <summary>
		/// <see cref="IFactory.StartGame"/>
		/// </summary>
		public override Sports.Game.GameState StartGame()
		{
			return new InGame();
		}
		#endregion
		
		#region Configure Main Entities
		private bool ConfigureTeams()
		{
			int i = 0;

			object retrievedValue = null;
			
			// Jokgu is fixed to two teams. Teams[0] and Teams[1] are indexed directly further
			// down.
			int teamCount = 2;
			if (teamCount < 2)
			{
				JalbeVio.Logger.Log("Error", "Error when configuring game : teamCount < 2.");
				return false;
			}

			ETeam[] teamsEnum = new ETeam[teamCount];
			for (i = 0; i < teamCount; ++i)
			{
				teamsEnum[i] = ETeam.Count;
				// Team i is read from consecutive selection keys: Team0 for team 0, Team0 + 1 for
				// team 1, as the team page writes them.
				bool elementExists = m_DataTable.ExchangeTableReference.GetElement((ESelection_Key)(((int)(ESelection_Key.Team0)) + i), ref retrievedValue);
				if (!elementExists)
				{
					JalbeVio.Logger.Log("Error", "Cannot find TeamId in ExchangeTable.");
					return false;
				}
				teamsEnum[i] = (ETeam)retrievedValue;
			}

			EVest[] vestsEnum = new EVest[teamCount];
			ConfigVests vestsConfig = ConfigManager.Instance.GetConfigFile(EConfigFile.Vests) as ConfigVests;
			// The vest config fills one vest per team from the chosen team enums. vestsEnum[i]
			// therefore lines up with teamsEnum[i].
			vestsConfig.ConfigureMatchVests(teamsEnum, ref vestsEnum);

			for (i = 0; i < teamCount; ++i)
			{
				Jokgu.Team.Team team = new GameObject().AddComponent<Jokgu.Team.Team>();
				if (team == null)
				{
					JalbeVio.Logger.Log("Error", "Cannot add Team.Team Component.");
					return false;
				}
				team.name = "Team " + i;
				team.AvatarsMaxCount = 3;
				team.TeamName = team.name;
				team.TeamIdentifier = i;
				// The HumanPlayer array is sized from TeamPlayerMaxCount for this team.
				// ConfigurePlayer later fills it slot by slot.
				team.HumanPlayer = new MelvoNia.HumanPlayer.HumanPlayer <AvatarController, ITeam> [m_DataTable.TeamPlayerMaxCount[i]];
				team.TeamEnum = teamsEnum[i];
				team.VestEnum = vestsEnum[i];

				// Team 0 always plays on the left side and team 1 on the right. Avatar start
				// positions, rotations and service limits all follow IsLeftSide.
				if (i == 0)
				{
					team.IsLeftSide = true;
				}
				else
				{
					team.IsLeftSide = false;
				}
				// temporarily overridden
				team.IsAtHome = team.IsLeftSide;

				JalbeVio.Scene.SetParent(team.transform, JalbeVio.Finder.FindRoot("Game"), false);
				m_DataTable.AddTeam(team);
			}

			// The two teams are linked to each other as opponents once both have been added.
			m_DataTable.Teams[0].OpponentTeam = m_DataTable.Teams[1];
			m_DataTable.Teams[1].OpponentTeam = m_DataTable.Teams[0];
			return true;
		}
		private bool ConfigureAvatars()
		{
			int i, j;
			ITeam[] teams = m_DataTable.Teams;
			IField field = m_DataTable.Field;
            GameObject assetInstance;

            GameObject targetSystemRoot = new GameObject();
            targetSystemRoot.name = "TargetSystem";
            JalbeVio.Scene.SetParent(targetSystemRoot.transform, JalbeVio.Finder.FindRoot("Game"), false);

            // Only Ultimate teams use this list, and it is shared across both teams. Each Ultimate
            // avatar draws a random entry and removes it, so no two Ultimate avatars in a match
            // load the same team's prefab.
            List<ETeam> teamList = new List<ETeam>();
            teamList.Add(ETeam.EasternIceCubes);
            teamList.Add(ETeam.Granates);
            teamList.Add(ETeam.IntentionalFoolers);
            teamList.Add(ETeam.PinkGang);
            teamList.Add(ETeam.RollingPlayers);
            teamList.Add(ETeam.Tanneds);
            teamList.Add(ETeam.Unibrownies);
            

            for (i = 0; i < teams.Length ; ++i)
			{
				for (j=0; j < 3; ++j)
				{
					EAvatar avType = EAvatar.Man;
					// The prefab path is built as Prefabs/Gameplay/Avatar/Jokgu/<TeamEnum>/<role>.
					// For example, Granates at j = 1 resolves to the FullBack prefab instead of
					// GoalKeeper.
					string prefabPath = "Prefabs/Gameplay/Avatar/Jokgu/" + teams[i].TeamEnum + "/";
					if (teams[i].TeamEnum == ETeam.Ultimate)
					{
						int tmpIdx = UnityEngine.Random.Range(0, teamList.Count);
						prefabPath += teamList[tmpIdx].ToString();
						teamList.RemoveAt(tmpIdx);
					}
					else
					{
						// By default, index 0 is Captain, index 1 is GoalKeeper and index 2 is
						// Man. A few teams override a single index.
						EAvatar[] avPosition = { EAvatar.Captain, EAvatar.GoalKeeper, EAvatar.Man };
						avType = avPosition[j];
						if (j == 0 && teams[i].TeamEnum == ETeam.Stripped)
						{
							avType = EAvatar.Lechuga;
						}
						else if (j == 0 && teams[i].TeamEnum == ETeam.EasternIceCubes)
						{
							avType = EAvatar.Man;
						}
						else if (j == 1 && teams[i].TeamEnum == ETeam.Granates)
						{
							avType = EAvatar.FullBack;
						}
						prefabPath += avType.ToString();
					}
					// Prefab
					assetInstance = m_AssetManager.InstantiatePrefab(prefabPath);
					// Any failure while building an avatar returns false at once. Objects created
					// earlier in the loop stay in the scene.
					if (!assetInstance.IsValid(prefabPath))
					{
						return false;
					}
					
					// Avatar Component
					Jokgu.Avatar.Avatar avatarCompo = assetInstance.AddComponent<Jokgu.Avatar.Avatar>();
					if (avatarCompo == null)
					{	JalbeVio.Logger.Log("Error", "Cannot add Avatar.Avatar Component.");
						return false;
					}
					avatarCompo.name = "Avatar" + (j + 1);
					avatarCompo.AvatarName = avatarCompo.name;
					// The ID is unique across both teams: team 1, avatar 2 gets 2 + 1*3 = 5.
					avatarCompo.AvatarID = j + (i*3);
					AvatarController controller = new AvatarController(avatarCompo);
					controller.NoAction();
					Vector3 pos = (teams[i].IsLeftSide ?
						field.StartPosLeft[j]: field.StartPosRight[j]);
					// The start position comes from the field's start point for this avatar index
					// on the team's side, lifted to a height of 0.05.
					pos.y = 0.05f;
					avatarCompo.transform.position = pos;
					if (teams[i].IsLeftSide)
					{
						avatarCompo.ServiceLimits = new Rect(	field.ServiceLimits[0].x, 
							field.BottomLeftBound.x, 
							field.BottomLeftBound.y, 
							field.TopRightBound.y);
						// Left-side avatars are rotated 90 degrees and right-side avatars 270
						// degrees, so each team faces the other.
						avatarCompo.transform.rotation = Quaternion.Euler(new Vector3(0,90,0));
					}
					else
					{
						avatarCompo.ServiceLimits = new Rect(field.TopRightBound.x, 
							field.ServiceLimits[1].x, 
							field.BottomLeftBound.y, 
							field.TopRightBound.y);
						avatarCompo.transform.rotation = Quaternion.Euler(new Vector3(0,270,0));
					}

					avatarCompo.FreeZoneLimits = new Rect(
						field.BottomLeftFreeZone.x,
						field.TopRightFreeZone.x,
						field.BottomLeftFreeZone.y,
						field.TopRightFreeZone.y);
					
					// Velocity is reset only on non-kinematic bodies, since a kinematic body is
					// moved by its transform rather than by physics.
					if (!avatarCompo.rigidbody.isKinematic)
					{		
						avatarCompo.rigidbody.velocity = new Vector3(0,0,0);
					}
					teams[i].RegisterAvatarToTeam(controller);
					avatarCompo.Ball = m_DataTable.Ball;
					m_DataTable.AddAvatar(avatarCompo);
					m_DataTable.AddAvatarControllers(controller);
					// The body material is loaded from <TeamEnum>/<VestEnum>/ManBody, so each
					// team's vest choice changes the body texture.
					string avatarMaterialPath = avatarCompo.Team.TeamEnum + "/" + avatarCompo.Team.VestEnum + "/ManBody";
					Material materialInstance = m_AssetManager.InstantiateResource<Material>("Material", avatarMaterialPath);
					materialInstance.IsValid(avatarMaterialPath);
					avatarCompo.BodyRenderer.material = materialInstance;

					// On PinkGang, every avatar except the Captain gets its Man_Hair child
					// recoloured with the vest's ManHair material.
					if (avatarCompo.Team.TeamEnum == ETeam.PinkGang && avType != EAvatar.Captain)
					{
						var findHair = JalbeVio.Finder.FindGameObject(assetInstance, ("Man_Hair"), false);
						if (findHair != null)
						{
							findHair.renderer.sharedMaterial = m_AssetManager.LoadResource<Material>("Material", avatarCompo.Team.TeamEnum + "/" + avatarCompo.Team.VestEnum + "/ManHair");
						}
					}



					ConfigAvatars configAvatars = (m_ConfigManager.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.Avatars) as ConfigAvatars);
					ConfigAvatars.SAvatarDatas datas = configAvatars.GetStats(avatarCompo.Team.TeamEnum, avType);
					// When the avatar config names a props material, that material is applied to
					// every child found under "_Accessory".
					if (datas.PropsMaterial != string.Empty)
					{
						var hairsPath = JalbeVio.Finder.FindGameObjectsC(assetInstance, "_Accessory", false);
						if (hairsPath != null && hairsPath.Length > 0)
						{
							var matInstance = m_AssetManager.LoadResource<Material>("Material", avatarCompo.Team.TeamEnum + "/" + avatarCompo.Team.VestEnum + "/" + datas.PropsMaterial);
							foreach (var it in hairsPath)
							{
								it.renderer.sharedMaterial = matInstance;
							}
						}
					}

					// The colour is taken from the controller whose index equals the team index,
					// so all three avatars of a team start with the same colour. ConfigurePlayers
					// may later override it with player colours.
					controller.GGIColor = MelvoNia.Constants.Game.GetControllerColor((EController)i);
					avatarCompo.SetHumanControllerCubeColor(controller.GGIColor);

					// Each avatar gets its own target system under the shared TargetSystem root,
					// and a failure there aborts the whole avatar setup.
					if (!ConfigureTargetSystem(controller, m_DataTable, j, targetSystemRoot.transform))
					{
						return false;
					}
				}
			}

			return true;
		}
		private bool ConfigureField()
		{
			ETeam fieldEnum = DebugComponent_Game.Field;
			object retrievedValue = null;
			// If the Field key is missing, the assertion fails and the method returns false. The
			// debug default is therefore replaced by the selected field whenever configuration
			// goes on.
			bool elementExists = m_DataTable.ExchangeTableReference.GetElement(ESelection_Key.Field, ref retrievedValue);
			if (!JalbeVio.Scene.CheckAssertion(elementExists, "Field key not found in exchange table"))
			{
				return false;
			}
			fieldEnum = (ETeam)retrievedValue;

			// The field prefab is loaded by the field enum's name, and it must carry a Field
			// component.
			GameObject fieldInstance = m_AssetManager.InstantiatePrefab("Prefabs/Gameplay/Field/Jokgu/" + fieldEnum);
			if (!fieldInstance.IsValid(fieldEnum.ToString()))
			{
				return false;
			}
			Jokgu.Field.Field field = fieldInstance.GetComponent<Jokgu.Field.Field>();
			if (field == null)
			{
				JalbeVio.Logger.Log("Error", "Cannot get Field.Field Component.");
				return false;
			}

			QualityManager qm = fieldInstance.GetOrAddComponent<QualityManager>();
			if (qm != null)
			{
				qm.ConfigureQualityManager(fieldEnum, EGameMode.Jokgu);
			}

			// The field is initialized before it is added to the DataTable. ConfigureBall and
			// ConfigureAvatars read its service limits, bounds and start positions from there.
			field.Initialize();			
			field.name = "Field";
			field.FieldName = fieldEnum.ToString();

			JalbeVio.Scene.SetParent(field.transform, JalbeVio.Finder.FindRoot("Game"), false);

			field.RemoveCumbersomeObjects(fieldEnum);

			m_DataTable.AddField(field);
			return true;
		}
		private bool ConfigureBall()
		{
			// Select which ball we want to have based on fields
			ConfigFieldBallTable configFieldBall = (m_ConfigManager.GetConfigFile(EConfigFile.FieldBallTable) as ConfigFieldBallTable);
			// The ball model is chosen from the field through the field-ball config table. This is
			// why the field must be configured first.
			EBall ballEnum = configFieldBall.GetBallFromField(m_DataTable.Field.FieldEnum);

			// Prefab
			Jokgu.Ball.Ball ball = m_AssetManager.InstantiatePrefab("Ball", "Jokgu/" + ballEnum).AddComponent<Jokgu.Ball.Ball>();
			if (ball == null)
			{
				JalbeVio.Logger.Log("Error", "Cannot add Ball.Ball Component.");
				return false;
			}
			ball.name = "Ball";

			JalbeVio.Scene.SetParent(ball.transform, JalbeVio.Finder.FindRoot("Game"), false);

			ball.BallRoot = JalbeVio.Finder.FindRoot("Game");
			IField field = m_DataTable.Field;

			// The ball waits above the first service limit at height 1. It is stopped and
			// kinematic, so physics does not move it until play starts.
			Vector3 ballPosition = field.ServiceLimits[0];
			ballPosition.y = 1;
			ball.transform.position = ballPosition;
			ball.rigidbody.velocity = new Vector3(0, 0, 0);
			ball.rigidbody.isKinematic = true;

			// Both particle effects are optional: if a prefab is invalid, that effect is skipped
			// and the ball is still added. Each effect starts inactive and is parented to the Game
			// root.
			GameObject hitParticlesInstance = m_AssetManager.InstantiatePrefab("Prefabs/Gameplay/Fx/Particle_Smoke");
			if (hitParticlesInstance.IsValid("Prefabs/Gameplay/Fx/Particle_Smoke"))
			{
				hitParticlesInstance.name = "HitGroundParticles";
				hitParticlesInstance.SetActive(false);
				ball.HitGroundParticles = hitParticlesInstance;
				ball.HitGroundParticles.transform.parent = ball.BallRoot;
			}

			hitParticlesInstance = m_AssetManager.InstantiatePrefab("Prefabs/Gameplay/Fx/Particle_Hit");
			if (hitParticlesInstance.IsValid("Prefabs/Gameplay/Fx/Particle_Hit"))
			{
				hitParticlesInstance.name = "HitAvatarParticles";
				hitParticlesInstance.SetActive(false);
				ball.HitAvatarParticles = hitParticlesInstance;
				ball.HitAvatarParticles.transform.parent = ball.BallRoot;
			}

			m_DataTable.AddBall(ball);
			return true;
		}
		private bool ConfigureRules()
		{
			return true;
		}
		#endregion

		#region Misc
		private bool ConfigurePlayer(int index)
		{
			// Player IDs start at one above the index, so index 0 becomes the player ID with value
			// 1.
			EPlayerId playerId = (EPlayerId)(index + 1);
			MelvoNia.HumanPlayer.HumanPlayer <AvatarController, ITeam> p = null;

			// The controller starts as the index cast to EController. A PlayersControllerIdx entry
			// replaces it. Without that array, types 1, 2 and 3 map to Keyboard1, Keyboard2 and
			// Keyboard1Only, and any other type keeps the index-based controller.
			EController eController = (EController)index;
			if (m_DataTable.PlayersControllerIdx != null) {
				eController = (EController)m_DataTable.PlayersControllerIdx[index];
			} else {
				int ctlrType = m_DataTable.PlayersControllerType[index];
				if (ctlrType == 1)
				{
					eController = EController.Keyboard1;
				}
				if (ctlrType == 2)
				{
					eController = EController.Keyboard2;
				}
				if (ctlrType == 3)
				{
					eController = EController.Keyboard1Only;
				}
				JalbeVio.Logger.Log("Error", "GameFactory.ConfigurePlayer failed m_DataTable.PlayersControllerIdx is null");
			}


			// The player loads its profile and registers its controls, then gets a JokguController
			// in the Offensive slot, which is activated further down.
			p = new MelvoNia.HumanPlayer.HumanPlayer <AvatarController, ITeam> (playerId, m_DataTable, eController);

			p.LoadProfile();
			p.RegisterControls();

			JokguController jokguController = new JokguController (p);
			p.AddController((int)EPlayerController.Offensive, jokguController);

			m_DataTable.AddPlayer(p);

			// The slot on the team comes from TeamPlayersCount for the player's side. The player
			// takes that HumanPlayer slot and controls the avatar at the same index.
			int teamIndex = m_DataTable.PlayersSide[index];
			int teamAvatarIdx = m_DataTable.TeamPlayersCount(teamIndex);

			p.Enabled = true;

			p.Team = m_DataTable.Teams[teamIndex];
			p.Team.HumanPlayer[teamAvatarIdx] = p;
			int iP = 0;
			// Each earlier player in slots 0 to teamAvatarIdx - 1 is linked to the new one in both
			// directions. For example, a second human on a team is linked with the slot-0 player
			// and controls avatar 1.
			for (iP = 0; iP < teamAvatarIdx; ++iP)
			{
				p.Team.HumanPlayer[iP].AddPlayerInTeam(p);
				p.AddPlayerInTeam(p.Team.HumanPlayer[iP]);
			}
			p.SetControllable(p.Team.Avatars[teamAvatarIdx]);
			p.ActivateController((int)EPlayerController.Offensive);

			// Every AI agent on the player's team is flagged as not CPU, including agents for
			// avatars no human controls.
			foreach (AvatarController it in p.Team.Avatars)
			{
				m_DataTable.AiAgents[it].CPUPlayer = false;
			}
			return true;
		}
		private bool ConfigureTargetSystem(AvatarController controller, DataTable dataTable, int avatarID, Transform targetSystemRoot)
		{
			// One TargetPlacement prefab is created per avatar and gets a TargetSystem component.
			UnityEngine.GameObject targetInstance = m_AssetManager.InstantiatePrefab("Prefabs/Gameplay/Target/TargetPlacement");
			if (!targetInstance.IsValid("Prefabs/Gameplay/Target/Target.prefab"))
			{
				return false;
			}

			Jokgu.TargetSystem.TargetSystem target = targetInstance.AddComponent<Jokgu.TargetSystem.TargetSystem>();

			if (target == null)
			{
				JalbeVio.Logger.Log("Error", "Cannot add TargetSystem.TargetSystem Component.");
				return false;
			}
			// The name combines the team and avatar index, for example Target_Team1_Avatar2.
			target.name = "Target_Team" + controller.Team.TeamIdentifier + "_Avatar" + avatarID;

			// The controller and the target reference each other, and the target also gets the
			// shared DataTable.
			controller.TargetSystem = target;
			target.DataTable = dataTable;
			target.AvatarController = controller;

			target.transform.parent = targetSystemRoot;

			return true;
		}
		#endregion

		#region properties
		/// <summary>
		/// See <see cref="IFactory.DataTable"/>
		/// </summary>
		public DataTable DataTable
		{
			// The property wraps m_DataTable. PrepareDataTableFromExchangeTable assigns the table
			// through the setter on its first call.
			get { return m_DataTable; }
			set { m_DataTable = value; }
		}
		#endregion
	}
}
