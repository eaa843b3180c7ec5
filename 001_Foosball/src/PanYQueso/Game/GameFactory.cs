/*
 * Builds this game mode's scene and players from the menu's exchange table. ConfigureGame runs
 * ConfigureField, ConfigureTeams and ConfigureAvatars in that order. ConfigureTeams must come
 * before ConfigureAvatars, because it sizes and fills m_TeamsToLoad, m_TeamRoot, m_Avatars,
 * m_Teams and m_Vests, which avatar generation indexes with one shared team index. Each unlocked
 * team gets a root object and spawned avatars. The goalkeeper-id avatar of each of the two
 * selected teams becomes a captain near the origin, and every other avatar is placed on an arc and
 * waits for selection. Human players are built separately through ConfigurePlayers, with one per
 * data-table slot.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;

using MelvoNia;
using MelvoNia.Game;
using static MelvoNia.Constants.Game;
using MelvoNia.Config;
using EControllerType = PassToTen.Game.EHumanSource;

using Sports;
using Sports.HumanPlayer;
using Sports.Game;
using Sports.View;
using Sports.Team;
using Sports.Field;

///<summary>
/// Class GameFactory
///</summary>
/// 
namespace PanYQueso.Game
{
	public class GameFactory :
		AGameFactory<GameFactory, DataTable>
	{
		/// <summary>
		/// Must equal the length of the eight-entry team list in ConfigureTeams, since that loop
		/// indexes the list with m_TeamLocked's length.
		/// </summary>
		private const int c_TeamCount = 8;
		/// <summary>
		/// Captains stand at half this distance plus a random 0 to 1 from the origin, so |x| falls
		/// between 0.75 and 1.75.
		/// </summary>
		private const float c_CaptainsDistance = 1.5f;
		private const int c_MaxTotalAvatars = 20;
		private const int c_AvatarPositioningAngle = 130;
		/// <summary>
		/// Radius of the arc on which non-captain avatars are placed.
		/// </summary>
		private const float c_AvatarDistance = 7.5f;
		private ETeam[]			m_Teams				= null;
		private ETeam[]			m_TeamsToLoad		= null;
		private EVest[]			m_Vests				= null;
		private bool[]			m_TeamLocked		= new bool[c_TeamCount];
		private GameObject[]	m_TeamRoot			= null;
		private GameObject[]	m_FinalTeamRoot		= new GameObject[2];
		private Avatar.Avatar[][]		m_Avatars			= null;
		private int				m_AvatarLoadedLeft	= 0;
		private int				m_AvatarLoadedRight	= 0;

		/// <summary>
		/// Degrees between neighbouring slots on an avatar arc.
		/// </summary>
		private float			m_DecreaseAngle		= 6.0f;
		
		// Singleton support
		private GameFactory()	{}

		/// <summary>
		/// Returns the registered instance table if one already exists. Otherwise it makes sure
		/// this method is registered as the creator, logging a warning if it was not, and builds a
		/// new factory.
		/// </summary>
		public static TalreVia CreateInstance()
		{
			if (SingletonConstructor.ContainsInstance(typeof(GameFactory)) == true)
			{
				return SingletonConstructor.GetInstanceTable(typeof(GameFactory));
			}

			if (SingletonConstructor.ContainsConstructor(typeof(GameFactory)) == false)
			{
				Logger.Log("Warning", "GameFactory.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable(typeof(GameFactory), CreateInstance);
			}
			return new GameFactory();
		}
		#region < AGameFactory >
		/// <summary>
		/// Defines which InGame Instance to create
		/// </summary>
		public override GameState StartGame()
		{
			return new InGame();
		}

		/// <summary>
		/// [AGameFactory] Check the AI manager
		/// </summary>
		public override bool ConfigureAi(Sports.Ai.AiManager aiManager)
		{
			if (aiManager == null)
			{
				Logger.Log("Error", "Cannot find Manager. IA Initialization aborted.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// True only when the GameMode key is present and its value, a boxed int, equals this mode;
		/// a missing key yields false whatever the default.
		/// </summary>
		public override bool CanFactoryCreateGame(Sports.View.ExchangeTable exchangeTable)
		{
			EGameMode	gameMode	= EGameMode.PanYQueso;
			object		value		= null;

			bool retVal = exchangeTable.GetElement	(	MelvoNia.Constants.ExchangeTable.EMenu_Key.GameMode,
														ref value
													);
			if (retVal == true)
			{
				gameMode = (EGameMode)(int)value;
			}
			return (retVal && gameMode == EGameMode.PanYQueso);
		}

		/// <summary>
		/// [AGameFactory] Create or prepare the datatable from the exchange table
		/// </summary>
		public override ADataTable PrepareDataTableFromExchangeTable(ExchangeTable exchangeTable)
		{
			// The first call builds the table from the exchange table. Later calls re-prepare the
			// same table and return null if that fails.
			if (m_DataTable == null)
			{
				this.DataTable = new DataTable(exchangeTable);
				return this.DataTable;
			}
			if (this.DataTable.PrepareDataTable(exchangeTable) == true)
			{
				return this.DataTable;
			}
			return null;
		}

		/// <summary>
		/// [AGameFactory] Configure the game for the InGame state
		/// </summary>
		public override GameFSM ConfigureGame(View gameMaster)
		{
			// `&=` does not short-circuit, so all three steps run even after a failure, and the
			// exchange-table flag below is written before the result is checked.
			bool retVal = true;

			retVal &=	ConfigureField	();
			retVal &=	ConfigureTeams	();
			retVal &=	ConfigureAvatars();

			// mark the teams as set by this game mode
			this.DataTable.ExchangeTableReference.SetElement(	MelvoNia.Constants.ExchangeTable.ESelection_Key.TeamsFromPanYQueso,
															true
															);

			if (retVal == false)
			{
				return null;
			}
			return base.ConfigureGame(gameMaster);
		}

		/// <summary>
		/// Configure the player in datatable
		/// </summary>
		public override bool ConfigurePlayers<AvatarInterface>(List<IHumanPlayer<AvatarInterface>> humanPlayers)
		{
			bool retVal = true;
			// One player per data-table slot. ConfigurePlayer always returns true, so retVal stays
			// true here.
			for (int index = 0;
					index < this.DataTable.PlayersMaxCount;
					index++
				)
			{
				retVal &= ConfigurePlayer(index);
			}
			if (retVal == true)
			{
				if (this.DataTable.Players != null)
				{
					// Hands every player the data table now holds to the caller's list, including
					// any added before this call.
					foreach (IHumanPlayer<AvatarInterface> player in this.DataTable.Players)
					{
						humanPlayers.Add(player);
					}
				}
			}
			return retVal;
		}
		#endregion

		public DataTable DataTable
		{
			get { return m_DataTable; }
			set { m_DataTable = value; }
		}

		#region < Players >
		/// <summary>
		/// configure the player n
		/// </summary>
		private bool ConfigurePlayer(int index)
		{
			// Ids are offset by one, so slot 0 becomes player id 1.
			EPlayerId		id			= (EPlayerId)(index + 1);	
			HumanPlayer.HumanPlayer humanPlayer	= null;
			// The default controller is the slot index itself. It is kept when no explicit index
			// is given and the controller type matches none of the three keyboard cases.
			EController		controller	= (EController)index;
	
			if (m_DataTable.PlayersControllerIdx != null)
			{
				controller = (EController)m_DataTable.PlayersControllerIdx[index];
			}
			else
			{
				int ctrType = m_DataTable.PlayersControllerType[index];

				if (ctrType == (int)EControllerType.Keyboard1)
				{
					controller = EController.Keyboard1;
				}

				if (ctrType == (int)EControllerType.Keyboard2)
				{
					controller = EController.Keyboard2;
				}

				if (ctrType == (int)EControllerType.Keyboard1Only)
				{
					controller = EController.Keyboard1Only;
				}
				// Logged every time this fallback path runs, even when a keyboard type was
				// matched.
				Logger.Log("Error", "GameFactory.ConfigurePlayer failed m_DataTable.PlayersControllerIdx is null");
			}

			humanPlayer = new HumanPlayer.HumanPlayer(id, this.DataTable, controller);
			humanPlayer.LoadProfile();
			humanPlayer.RegisterControls();

			// The controller is registered in slot 1, and that slot is activated only after the
			// player has been added to the data table.
			HumanPlayer.BaseController playerController = new HumanPlayer.BaseController();
			playerController.HumanPlayer = humanPlayer;
			humanPlayer.AddController(1, playerController);
			this.DataTable.AddPlayer(humanPlayer);
			humanPlayer.ActivateController(1);

			return true;
		}
		#endregion

		private bool ConfigureTeams()
		{
			int			index	= 0;
			int			index2	= 0;
			LockTableManager lockManager	= null;

			Singleton<LockTableManager>.GetInstance(ref lockManager);

			m_TeamsToLoad = new ETeam[] {
										ETeam.Stripped,
										ETeam.Granates,
										ETeam.Tanneds,
										ETeam.IntentionalFoolers,
										ETeam.PinkGang,
										ETeam.Unibrownies,
										ETeam.RollingPlayers,
										ETeam.EasternIceCubes
										};
			int teamToLoadCount = 0;
			// First pass: records each team's lock flag and counts the unlocked teams. For
			// example, two locked teams give a count of 6.
			for (index = 0;
					index < m_TeamLocked.Length;
					index++
				)
			{
				bool locked = false;
				// The returned flag is stored, and the out value is not used.
				m_TeamLocked[index] = lockManager.IsTeamLocked(m_TeamsToLoad[index], out locked);
				
				if (m_TeamLocked[index] == false)
				{
					teamToLoadCount++;
				}
			}
			// Only the outer array is sized here; ConfigureAvatars fills each team's entry.
			m_Avatars = new Avatar.Avatar[teamToLoadCount][];

			List<ETeam> teamsToLoad = new List<ETeam>();

			m_TeamRoot = new GameObject[teamToLoadCount];
			// Second pass: compacts the unlocked teams in their original order, so position i in
			// m_TeamsToLoad, m_TeamRoot, m_Avatars and m_Vests refers to the same team.
			for (index = 0, index2 = 0;
					index < m_TeamLocked.Length;
					index++
				)
			{
				if (m_TeamLocked[index] == false)
				{
					m_TeamRoot[index2] = new GameObject();
					m_TeamRoot[index2].name = "Team " + m_TeamsToLoad[index];
					teamsToLoad.Add(m_TeamsToLoad[index]);
					Scene.SetParent(m_TeamRoot[index2].transform, Finder.FindRoot("Game"), false);
					index2++;
				}
			}
			m_TeamsToLoad = teamsToLoad.ToArray();

			object value = null;
			m_Teams = new ETeam[2];
			// Reads the keys Team0 and the one after it, which are the left and right selected
			// teams. A team stays at the Count sentinel until its key is read, and a missing key
			// aborts before the rest is built.
			for (index = 0; index < 2; index++)
			{
				m_Teams[index] = ETeam.Count;
				bool retVal2 = DataTable.ExchangeTableReference.GetElement
												(
													MelvoNia.Constants.ExchangeTable.ESelection_Key.Team0 + index,
													ref value
												);
				if (retVal2 == false)
				{
					Logger.Log("Error", "Cannot find TeamId in ExchangeTable.");
					return false;
				}
				m_Teams[index] = (ETeam)(int)value;

				// These two roots, named "Team 0" and "Team 1", receive the captains, while the
				// per-team roots above hold the waiting avatars.
				m_FinalTeamRoot[index] = new GameObject("Team " + index);
				Scene.SetParent(m_FinalTeamRoot[index].transform, Finder.FindRoot("Game"), false);
			}
			DataTable.FinalTeamRoot = m_FinalTeamRoot;

			// One vest per loaded team, filled by the vest config and read by avatar material
			// paths through teamIndex.
			m_Vests = new EVest[m_TeamsToLoad.Length];

			ConfigVests configVest = Singleton<ConfigManager>.Instance.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.Vests) as ConfigVests;
			configVest.ConfigureMatchVests(m_TeamsToLoad, ref m_Vests, false);
			
			return true;
		}

		private bool ConfigureAvatars()
		{
			int					index			= 0;
			
			Transform			gameTf			= Finder.FindRoot("Game");
			GameObject			teamsDummy		= Finder.FindGameObject(gameTf, "TeamsDummy");

			teamsDummy.IsValid("PanYQueso.GameFactory.TeamsDummy");

			// Five avatars are requested per team, but GenerateAvatars fills all five only for
			// Stripped and Granates. Other teams get two, and the last three entries stay null.
			for (index = 0; index < m_TeamsToLoad.Length; index++)
			{	
				int avatarsCount = 5;
				m_Avatars[index] = GenerateAvatars<Avatar.Avatar>(	m_AssetManager,
																	m_ConfigManager,
																	m_TeamsToLoad[index],
																	avatarsCount,
																	index);
				// Each team root copies the local pose of the TeamsDummy child named after the
				// team, so that child must exist for every loaded team.
				Transform teamTf = Finder.FindTransform(teamsDummy.transform, m_TeamsToLoad[index].ToString()); 
				m_TeamRoot[index].transform.localPosition = teamTf.localPosition;
				m_TeamRoot[index].transform.localRotation = teamTf.localRotation;
			}
			// The side counters are reset after generation, so the next run starts each arc at
			// slot 0 again.
			m_AvatarLoadedLeft	= 0;
			m_AvatarLoadedRight	= 0;

			return true;
		}

		private bool ConfigureField()
		{
			// grab current team
			object value = null;
			ETeam fieldTeam = ETeam.Ultimate;
			// The Field value is a team id used to pick the field variant.
			bool retVal = DataTable.ExchangeTableReference.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.Field, ref value);
			if (Scene.CheckAssertion(retVal, "Field key not found in exchange table") == false)
			{
				return false;
			}
			else fieldTeam = (ETeam)(int)value;
			
			string teamName = fieldTeam.ToString();
			// For example, the Ultimate field gives the prefab path "PanYQueso/Ultimate".
			teamName = EGameMode.PanYQueso.ToString() + "/" + teamName;

			GameObject fieldObj = m_AssetManager.InstantiatePrefab("Field", teamName);
			if (fieldObj.IsValid(teamName) == false)
			{
				return false;
			}
			
			PanYQueso.Field.Field field = fieldObj.GetOrAddComponent<PanYQueso.Field.Field>();
			if (field == null)
			{
				Logger.Log("Error", "Cannot add Field.Field Component.");
				return false;
			}
			
			QualityManager qualityManager = fieldObj.GetOrAddComponent<QualityManager>();
			if (qualityManager != null)
			{
				qualityManager.ConfigureQualityManager(fieldTeam, EGameMode.PanYQueso);
			}
			
			field.Initialize(m_DataTable, "Field", fieldTeam, (int)ESortingOrders.FIELD);

			Transform waypointTfs = Finder.FindTransform(fieldObj.transform, "Waypoints", false);
			Vector3[] waypoints = null;
			if (waypointTfs.IsValid("Waypoints"))
			{
				// Waypoint children must be named "0", "1" and so on up to childCount - 1, and
				// their world positions are taken in that order.
				int count = waypointTfs.childCount;
				waypoints = new Vector3[count];
				for (int index= 0; index < count; index++)
				{
					waypoints[index] = waypointTfs.FindChild(index.ToString()).position;
				}
			}
			// Called even when there is no Waypoints child, in which case it passes null.
			DataTable.AddWaypoints(waypoints);
			
			Scene.SetParent(field.transform, Finder.FindRoot("Game"), false);
			
			return true;
		}
		
		public virtual AvatarBehaviour[] GenerateAvatars<AvatarBehaviour>(	AssetManager	assetManager,
																			ConfigManager	configManager,
																			ETeam			teamId,
																			int				avatarsCount,
																			int				teamIndex
																	) where AvatarBehaviour : Avatar.Avatar
		{
			AvatarBehaviour[] newAvatars = new AvatarBehaviour[avatarsCount];
			// Stripped and Granates get consecutive ids starting at GoalKeeper. Every other team
			// gets only index 0, its goalkeeper id, and index 1, Generic2.
			if (teamId == ETeam.Stripped ||
				teamId == ETeam.Granates)
			{
				for (int index = 0;
						index < avatarsCount;
						index++)
				{
					newAvatars[index] = GenerateAvatarFromId<AvatarBehaviour>(assetManager, configManager, teamId, (EAvatarId)(EAvatarId.GoalKeeper + index), teamIndex);
				}
			}
			else
			{
				EAvatarId goalKeeper = EAvatarId.Generic1;
				if (teamId == ETeam.EasternIceCubes)
				{
					goalKeeper = EAvatarId.GoalKeeper;
				}

				newAvatars[0] = GenerateAvatarFromId<AvatarBehaviour>(assetManager, configManager, teamId, goalKeeper, teamIndex);
				newAvatars[1] = GenerateAvatarFromId<AvatarBehaviour>(assetManager, configManager, teamId, EAvatarId.Generic2, teamIndex);
			}
			return newAvatars;
		}
		
		public virtual AvatarBehaviour GenerateAvatarFromId<AvatarBehaviour>(	AssetManager	assetManager,
																				ConfigManager	configManager,
																				ETeam			teamId,
																				EAvatarId		id,
																				int				teamIndex
																		)
		where AvatarBehaviour : Avatar.Avatar
		{
			// The avatar type is taken from row 0 of the team composition, at the column given by
			// the numeric id.
			ConfigTeams		configTeams		= Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Teams ) as ConfigTeams;
			EAvatar[][]		unlockMatrix	= configTeams.GetComposition(teamId);
			EAvatar			avaterType		= unlockMatrix[0][(int)id];

			ConfigAvatars	configAvatars	= Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Avatars) as ConfigAvatars;
			ConfigAvatars.SAvatarDatas infos= configAvatars.GetStats(teamId, avaterType);

			// For example, team Tanneds with prefab name X gives "PanYQueso/Tanneds/X".
			string			prefabPath		= EGameMode.PanYQueso.ToString() + "/" + teamId.ToString() + "/" + infos.Prefab;
			GameObject		avatarObj		= assetManager.InstantiatePrefab("Avatar", prefabPath);

			// destroy the ball as it serves no purpose in QS
			Transform		ballTf			= Finder.FindTransform(avatarObj.transform, "Ball", true);
			if (ballTf != null)
			{
				GameObject.DestroyImmediate(ballTf.gameObject);
			}

			// The "d" format writes the id's numeric value, so the name is "Avatar" followed by a
			// number.
			avatarObj.name		= "Avatar" + System.Enum.Format(typeof(EAvatarId), id, "d");
			
			// set body material (based on team and id)

			GameObject body		= Finder.FindGameObject(avatarObj, "Man_Body");
			if (body != null)
			{
				// Material paths combine team, vest and material name, so m_Vests must already be
				// filled by ConfigureTeams.
				body.renderer.sharedMaterial		= assetManager.LoadResource<Material>("Material", teamId + "/" + m_Vests[teamIndex] + "/" + infos.BodyMaterial);
			}

			// set hair material ( if team is PinkGang )
			if (teamId == ETeam.PinkGang)
			{
				GameObject hair		= Finder.FindGameObject(avatarObj, "Man_Hair");
				if (hair != null)
				{
					hair.renderer.sharedMaterial	= assetManager.LoadResource<Material>("Material", teamId + "/" + m_Vests[teamIndex] + "/ManHair");
				}
			}

			// The accessory material is applied only when the stats name one, and all accessory
			// objects share that single loaded material.
			if (infos.PropsMaterial != string.Empty)
			{
				GameObject[] props	= Finder.FindGameObjectsC(avatarObj, "_Accessory");
				if (props != null && props.Length > 0)
				{
					Material material	= assetManager.LoadResource<Material>("Material", teamId + "/" + m_Vests[teamIndex] + "/" + infos.PropsMaterial);
					foreach (GameObject prop in props)
					{
						prop.renderer.sharedMaterial		= material;
					}
				}
			}

			// On failure this returns null, and GenerateAvatars stores that null in its array.
			AvatarBehaviour retval = avatarObj.AddComponent<AvatarBehaviour>();
			if (retval.IsValid("avatar") == false)
			{
				Logger.Log("Error", "Cannot add Avatar.Avatar Component.");
				return null;
			}

			// Same goalkeeper choice as GenerateAvatars, so the captain is the avatar generated at
			// index 0 for most teams. For Stripped and Granates, it is whichever generated id
			// equals Generic1.
			EAvatarId goalKeeper = EAvatarId.Generic1;
			if (teamId == ETeam.EasternIceCubes)
			{
				goalKeeper = EAvatarId.GoalKeeper;
			}

			ETeam captainLeftTeam	= m_Teams[0];
			ETeam captainRightTeam	= m_Teams[1];

			// If both selected teams are the same, only this left branch is taken.
			if (captainLeftTeam == teamId	&&
				goalKeeper		== id		)
			{				
				// Negative x puts the left captain between -1.75 and -0.75. The 90° turn about Y
				// faces it toward the right side, and it is registered in team 0, slot 0.
				float posX = -(c_CaptainsDistance * 0.5f + Random.Range(0.0f, 1.0f));
				retval.transform.position		= new Vector3(posX, 0.0f, 0.0f);
				retval.transform.Rotate			(new Vector3( 0.0f, 90.0f, 0.0f));
				retval.SetAnimatorState			(Avatar.Avatar.EAnimatorState.IdleLeft);
				retval.name						= "CaptainLeft";
				retval.transform.parent			= m_FinalTeamRoot[0].transform;
				this.DataTable.AddAvatarInTeam	(0, retval, 0);
			}
			else if	(	captainRightTeam	== teamId	&&
						goalKeeper			== id		)
			{
				// Mirror of the left captain: positive x, a -90° turn, team 1, slot 0.
				float posX = c_CaptainsDistance * 0.5f + Random.Range(0.0f, 1.0f);
				retval.transform.position		= new Vector3(posX, 0.0f, 0.0f);
				retval.transform.Rotate			(new Vector3( 0.0f, -90.0f, 0.0f));
				retval.SetAnimatorState			(Avatar.Avatar.EAnimatorState.IdleLeft);
				retval.name						= "CaptainRight";
				retval.transform.parent			= m_FinalTeamRoot[1].transform;
				this.DataTable.AddAvatarInTeam	(1, retval, 0);
			}
			else
			{	
				int slotIndex		= 0;
				int sideSign		= 0;
				// These four teams fan out with a rising angle and the others with a falling one.
				// The sign does not follow the counters' names (+1 counts on m_AvatarLoadedLeft), so
				// go by the branch.
				if (teamId == ETeam.Stripped		||
					teamId == ETeam.Tanneds			||
					teamId == ETeam.PinkGang		||
					teamId == ETeam.RollingPlayers	)
				{
					sideSign		= 1;
					slotIndex		= m_AvatarLoadedLeft;
					m_AvatarLoadedLeft++;
				}
				else
				{
					sideSign		= -1;
					slotIndex		= m_AvatarLoadedRight;
					m_AvatarLoadedRight++;
				}
				// Each side shares one running counter across all its teams, so the arc continues
				// from team to team. For example, slot 0 sits at 90° (x = -0.4 * sideSign, z =
				// 7.5), and slot 2 on the sideSign = 1 side sits at 102° (x ≈ -1.96, z ≈ 7.34).
				float angle		= 90.0f + ((slotIndex) * m_DecreaseAngle * sideSign);

				// For example, on the sideSign = -1 side slot 1 lies at 84°, giving x ≈ 0.78 + 0.4
				// ≈ 1.18 and z ≈ 7.46.
				retval.transform.localPosition = new Vector3(	Mathf.Cos(angle * Mathf.Deg2Rad) * c_AvatarDistance - 0.4f * sideSign,
																0.0f,
																Mathf.Sin(angle * Mathf.Deg2Rad) * c_AvatarDistance
															);
				retval.Orient(Vector3.zero);
				Scene.SetParent(retval.transform, m_TeamRoot[teamIndex].transform, false);
				// Non-captain avatars stay under their team root until a selection moves them.
				this.DataTable.AddAvatarWaitingForSelection(retval);
			}
			// Both captains and waiting avatars get their team and id here and start unselected.
			retval.Team = teamId;
			retval.AvatarId = id;
			retval.SelectPlayer(false);

			return retval;
		}

	}
}
