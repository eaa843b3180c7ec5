/*
 * Holds the state of a Foosball team-selection round: the human player count, sides and
 * controllers read from the exchange table, the avatars still waiting to be picked, and two
 * five-slot teams. PrepareDataTable must run first, because it creates the avatar list and the
 * team arrays that the other methods write into. Players are then added with AddPlayer,
 * OrderControllersSide splits them by side, and avatars move from the waiting list into team
 * slots. SavePanYQuesoTeamKeys ends the round: it writes each team back to the exchange table,
 * sets the game mode, switches the GUI to menu and destroys the Game root. Clear empties the
 * table.
 */
using PanYQueso.Avatar;
using Gui;
using PanYQueso.HumanPlayer;
using Sports;
using Sports.Game;
using Sports.View;
using System;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;

namespace PanYQueso
{
    public class DataTable : ADataTable
    {
        #region Members

        /// <summary>
        /// Avatars still waiting to be picked: AddAvatarWaitingForSelection adds to it and
        /// PrepareAvatarForPlacement removes from it. It is null until PrepareDataTable runs and
        /// again after Clear.
        /// </summary>
        private List<Avatar.Avatar> m_Avatars;
        private HumanPlayer.HumanPlayer[] m_Players;
        /// <summary>
        /// Number of m_Players slots filled so far by AddPlayer; it never goes above
        /// m_PlayersMaxCount.
        /// </summary>
        private int m_PlayersCount = 0;
        private int m_PlayersMaxCount = 0;
        private int[] m_PlayersSide;
        /// <summary>
        /// Controller indices per side, built by OrderControllersSide: entry 0 holds side 0 and
        /// entry 1 holds side 1.
        /// </summary>
        private int[][] m_PlayersSideOrdered = new int[2][];
        private GuiFSM m_GuiFSM;
        private GameFSM m_GameFSM;
        private int[] m_PlayersControllerType;
        private int[] m_PlayersControllerIdx;
        /// <summary>
        /// Count of filled slots per team; only AddAvatarInTeam raises it, and SetCaptainPosInTeam
        /// leaves it unchanged.
        /// </summary>
        private int[] m_AvatarsInTeam = new int[2];
        /// <summary>
        /// Two teams of five avatar slots each; PrepareDataTable creates the inner arrays.
        /// </summary>
        private Avatar.Avatar[][] m_Team = new Avatar.Avatar[2][];
        private GameObject[] m_FinalTeamRoot;
        private Vector3[] m_Waypoints;

        #endregion Members

        #region Constructor

        public DataTable()
        {
        }

        /// <summary>
        /// Constructor
        /// Inicializa la tabla con la referencia a la tabla de "Intercambio de datos"
        /// </summary>
        /// <param name="exchangeTable">Tabla de intercambio de datos</param>
        public DataTable(ExchangeTable exchangeTable)
            : base(exchangeTable) { }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Prepara la tabla de datos con los datos de intercambio de datos para el modo Foosball
        /// </summary>
        /// <param name="exchangeTable">Tabla de intercambio</param>
        /// <returns>Devuelve true si ha conseguido preparar la tabla o false en caso contrario</returns>
        public override bool PrepareDataTable(ExchangeTable exchangeTable)
        {
            // Stored in the base-class field; SavePanYQuesoTeamKeys later overwrites it with
            // View.GetExchangeTable before writing.
            this.m_ExchangeTableReference = exchangeTable;

            bool result = true;

            object element = null;

            // The &= keeps result false once any lookup fails. Later GetElement calls still run,
            // but their values are not stored, so the matching fields keep their previous values.
            result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.HumanPlayersCount, ref element);
            if (result)
            {
                this.m_PlayersMaxCount = (int)element;
            }            

            // If the count is zero or its lookup failed, the player, side and controller arrays
            // are not created here and keep whatever they held before.
            if (this.m_PlayersMaxCount > 0)
            {
                m_Players = new HumanPlayer.HumanPlayer[this.m_PlayersMaxCount];
            
                // This zero-filled array is only a fallback. A successful lookup replaces it with
                // the exchange table's own array, whose length is not checked against
                // m_PlayersMaxCount.
                m_PlayersSide = new int[this.m_PlayersMaxCount];
                result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.PlayersSide, ref element);
                if (result)
                {
                    // The as operator gives null when the stored object is not an int[], even
                    // though result stays true.
                    this.m_PlayersSide = element as int[];
                }

                // Controllers
                result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.PlayersController, ref element);
                if (result)
                {
                    this.m_PlayersControllerType = element as int[];
                }
                result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.PlayersControllerIdx, ref element);
                if (result)
                {
                    this.m_PlayersControllerIdx = element as int[];
                }
            }

            // Each prepare starts with a new empty waiting list and fresh five-slot teams;
            // m_AvatarsInTeam is not reset here, only by Clear.
            m_Avatars = new List<Avatar.Avatar>();

            m_Team[0] = new Avatar.Avatar[5];
            m_Team[1] = new Avatar.Avatar[5];

            m_GuiFSM = Singleton<GuiManager>.Instance.GetGuiFSM;
            return result;
        }

        public void AddPlayer(HumanPlayer.HumanPlayer player)
        {
            // Players beyond m_PlayersMaxCount are ignored without notice; m_Players must already
            // exist from PrepareDataTable.
            if (m_PlayersCount < m_PlayersMaxCount)
            {
                m_Players[this.m_PlayersCount] = player;
                m_PlayersCount++;
            }
        }

        public void PrepareAvatarForPlacement(int teamId, Avatar.Avatar avatar)
        {
            // Moves the avatar under its team's root object in the scene and drops it from the
            // waiting list; teamId must index FinalTeamRoot, so that property must be set first.
            avatar.transform.parent = m_FinalTeamRoot[teamId].transform;
            m_Avatars.Remove(avatar);
        }

        public bool AddAvatarInTeam(int teamId, Avatar.Avatar avatar, int index)
        {
            // Writes the avatar into a slot only when the team has fewer than five members, the
            // slot is empty and the avatar is not already in the team; otherwise it returns false.
            // An index outside 0..4 throws. Example: if slot 2 already holds the avatar, adding it
            // at slot 4 returns false and the count stays the same.
            if (m_AvatarsInTeam[teamId] < 5 &&
                m_Team[teamId][index] == null)
            {
                // Check not to add the same avatar twice
                for (int i = 0; i < 5; i++)
                {
                    if (m_Team[teamId][i] == avatar)
                        return false;
                }

                m_Team[teamId][index] = avatar;
                m_AvatarsInTeam[teamId]++;

                return true;
            }

            return false;
        }

        public void SetCaptainPosInTeam(int teamId, Avatar.Avatar avatar, int index)
        {
            // Moves the captain out of slot 0. Slot 0 is cleared first, so an index of 0 puts the
            // avatar back there. Any avatar already at index is overwritten, and the team count
            // does not change.
            m_Team[teamId][0] = null;
            m_Team[teamId][index] = avatar;
        }

        public void AddWaypoints(Vector3[] waypoints)
        {
            // A null array is ignored and the previous waypoints are kept; the array is stored by
            // reference.
            if (waypoints != null)
            {
                m_Waypoints = waypoints;
            }
        }

        public void AddAvatarWaitingForSelection(Avatar.Avatar avatar)
        {
            // Does nothing before PrepareDataTable or after Clear, because the list is null then.
            if (this.m_Avatars != null)
            {
                this.m_Avatars.Add(avatar);
            }
        }

        public Avatar.Avatar GetAvatarFromTeam(int teamId, int avatarId)
        {
            return m_Team[teamId][avatarId];
        }

        /// <summary>
        /// Splits player indices by the side read from the exchange table: 0 goes to side 0 and any
        /// other value to side 1. Each player's Side is set to match. m_PlayersSide and every
        /// m_Players entry up to m_PlayersMaxCount must be present. Example: sides [1, 0, 1] give
        /// side 0 = [1] and side 1 = [0, 2].
        /// </summary>
        public void OrderControllersSide()
        {
            List<int> side0Controllers = new List<int>();
            List<int> side1Controllers = new List<int>();

            for (int i = 0; i < this.m_PlayersMaxCount; i++)
            {
                if (this.m_PlayersSide[i] == 0)
                {
                    side0Controllers.Add(i);
                    this.m_Players[i].Side = 0;
                }
                else
                {
                    side1Controllers.Add(i);
                    this.m_Players[i].Side = 1;
                }
            }

            this.m_PlayersSideOrdered[0] = side0Controllers.ToArray();
            this.m_PlayersSideOrdered[1] = side1Controllers.ToArray();
        }

        /// <summary>
        /// Reseta la tabla de datos
        /// </summary>
        public override void Clear()
        {
            // m_Waypoints, m_GuiFSM and m_GameFSM are left as they are. The new m_Team has null
            // inner arrays, so the team methods need PrepareDataTable again.
            m_Avatars = null;
            m_Players = null;
            m_PlayersCount = 0;
            m_PlayersMaxCount = 0;
            m_PlayersSide = null;
            m_PlayersSideOrdered = new int[2][];
            m_AvatarsInTeam = new int[2];
            m_PlayersControllerType = null;
            m_PlayersControllerIdx = null;
            m_Team = new Avatar.Avatar[2][];
            m_FinalTeamRoot = null;
        }

        /// <summary>
        /// Encodes each team, in slot order, as Team:AvatarId; for every slot and stores the text
        /// under Team0Keys plus the team number. Every slot of both teams must hold an avatar,
        /// since each one is read. Example: slots holding avatars 3 and 7 of team T give a string
        /// starting T:3;T:7;. Each key is removed before it is added, which replaces any earlier
        /// value.
        /// </summary>
        public void SavePanYQuesoTeamKeys()
        {
            // Save "Keys of players in each side"
            m_ExchangeTableReference = Sports.View.View.GetExchangeTable;
            string[] keys = new string[2];
            for (int i = 0; i < 2; i++)
            {
                keys[i] = String.Empty;
                Avatar.Avatar[] team = m_Team[i];

                for (int j = 0; j < team.Length; j++)
                {
                    Avatar.Avatar avatar = team[j];
                    keys[i] += avatar.Team + ":" + avatar.AvatarId + ";";
                }

                m_ExchangeTableReference.RemoveElement((MelvoNia.Constants.ExchangeTable.ESelection_Key.Team0Keys + i));
                m_ExchangeTableReference.AddElement((MelvoNia.Constants.ExchangeTable.ESelection_Key.Team0Keys + i), keys[i]);

                // These steps are inside the team loop, so they run once per team and the second
                // pass writes the same values again.
                m_ExchangeTableReference.RemoveElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.TeamsFromPanYQueso);
                m_ExchangeTableReference.AddElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.TeamsFromPanYQueso, true);

                // Add game mode
                Transform coreSystems = Finder.FindRoot("CoreSystems");
                if (coreSystems != null)
                {
                    // The cast expects CoreSystems to carry a DebugComponent_Game; the mode set on
                    // it is also copied into the exchange table.
                    DebugComponent_Game debugComponent_Game = (DebugComponent_Game)coreSystems.GetComponent("DebugComponent_Game");
                    debugComponent_Game.m_GameMode = MelvoNia.Constants.Game.EGameMode.Foosball;
                    m_ExchangeTableReference.SetElement(MelvoNia.Constants.ExchangeTable.EMenu_Key.GameMode, debugComponent_Game.m_GameMode);
                }

                // Move to results phase
                Gui.GuiManager guiManager = Singleton<Gui.GuiManager>.Instance;
                guiManager.IsMenu = true;
            }

            // The GUI's view FSM receives the updated table, and View.GetExchangeTable is then
            // pointed at the same object.
            m_GuiFSM.ViewFSM.SaveExchangeTable(m_ExchangeTableReference);

            Sports.View.View.GetExchangeTable = m_ExchangeTableReference;

            // Destroy myself
            Transform pyq = Finder.FindRoot("Game");
            if (pyq != null)
            {
                // Unity destroys the Game root at the end of the current frame, not immediately.
                UnityEngine.Object.Destroy(pyq.gameObject);
            }
        }

        #endregion Methods

        #region Properties

        public int[] PlayersControllerIdx
        {
            get
            {
                return this.m_PlayersControllerIdx;
            }
        }

        public int[] PlayersControllerType
        {
            get
            {
                return this.m_PlayersControllerType;
            }
        }

        public int PlayersMaxCount
        {
            get
            {
                return this.m_PlayersMaxCount;
            }
        }

        public HumanPlayer.HumanPlayer[] Players
        {
            get
            {
                return this.m_Players;
            }
        }

        public int[] PlayersSide
        {
            get
            {
                return this.m_PlayersSide;
            }
        }

        /// <summary>
        /// Returns null for a side until OrderControllersSide has run; side must be 0 or 1.
        /// </summary>
        public int[] SideControllers(int side)
        {
            return this.m_PlayersSideOrdered[side];
        }

        public GuiFSM GuiFSM
        {
            get
            {
                return this.m_GuiFSM;
            }
        }

        public GameFSM GameFSM
        {
            get
            {
                return this.m_GameFSM;
            }
            set
            {
                m_GameFSM = value;
            }
        }

        public Avatar.Avatar[] AvatarsToSelect()
        {
            // Returns a copy, so callers can loop over it while avatars are being removed from the
            // list; it throws if the list is null.
            return m_Avatars.ToArray();
        }

        public GameObject[] FinalTeamRoot
        {
            get
            {
                return m_FinalTeamRoot;
            }
            set
            {
                m_FinalTeamRoot = value;
            }
        }

        /// <summary>
        /// These properties return the table's own arrays, so changes made by callers change the
        /// table.
        /// </summary>
        public int[] AvatarsInTeams
        {
            get
            {
                return m_AvatarsInTeam;
            }
        }

        public Avatar.Avatar[][] Teams
        {
            get
            {
                return m_Team;
            }
        }

        public Vector3[] Waypoints
        {
            get
            {
                return m_Waypoints;
            }
        }

        #endregion Properties
    }
}
