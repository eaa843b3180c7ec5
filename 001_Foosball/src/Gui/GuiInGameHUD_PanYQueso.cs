/*
 * Drives the in-game HUD for a two-team mode. Each frame, Update reads the cached InGame state and
 * picks one of three views: per-side energy gauges, a captain-position selector, or team selectors
 * showing which of five slots hold an avatar. LoadPrefab finds the HUD roots, event panels and
 * selector sprites by name in the screen prefab, scales their x positions by m_ScaleModifier, and
 * starts an endless cursor-blink coroutine. Enter is the only place that sets m_InGame and the two
 * captains, and Update and UpdatePanYQuesoGUI read them. ShowEventText slides a panel in and holds
 * it until SetPlayerPlaced releases it.
 */
using System.Collections;
using UnityEngine;
using JalbeVio;
using PanYQueso;
using PanYQueso.Avatar;
using PanYQueso.Game;
using PanYQueso.HumanPlayer;
using Sports.Game;

namespace Gui
{
    public class GuiInGameHUD_PanYQueso : BaseGuiInGame
    {
        /// <summary>
        /// Game data cast from the FSM in the constructor; it supplies players, their sides, the
        /// captains and the avatars in each team slot.
        /// </summary>
        private DataTable m_DataTable;

        /// <summary>
        /// Icon that SetAvatarAButton moves over a world position and DisableAvatarAButton hides;
        /// found as AvatarIcon_A in LoadPrefab.
        /// </summary>
        private tk2dSprite m_AvatarIconA;

        //ingame
        private tk2dSprite[] m_EnergyBar = new tk2dSprite[2];

        //panyqueso
        private tk2dSprite[][] m_Selectors = new tk2dSprite[2][];
        /// <summary>
        /// Root sprite of each team's selector panel, indexed by eTeam; toggling its renderers
        /// recursively shows or hides the whole panel.
        /// </summary>
        private tk2dSprite[] m_SelectorsBackground = new tk2dSprite[2];
        /// <summary>
        /// Avatar in slot 0 of each team, cached in Enter; its GaugeProgress sets the x scale of
        /// that side's energy bar.
        /// </summary>
        private PanYQueso.Avatar.Avatar[] m_Captains = new PanYQueso.Avatar.Avatar[2];
        /// <summary>
        /// Highlight over the chosen slot; its RGB follows the selecting player's colour while
        /// BlinkCursor animates only its alpha.
        /// </summary>
        private tk2dSprite[] m_Cursor = new tk2dSprite[2];

        /// <summary>
        /// Frame around each team's selector panel, tinted with the selecting player's full colour,
        /// alpha included.
        /// </summary>
        private tk2dSprite[] m_Borders = new tk2dSprite[2];

        /// <summary>
        /// Per-side HUD roots (LeftHUD, RightHUD), indexed by eTeam, holding the energy bars.
        /// </summary>
        private GameObject[] m_HUD = new GameObject[2];
        /// <summary>
        /// Sliding event panels per side; ShowEventText moves their local x and uses the loaded
        /// position as the resting point.
        /// </summary>
        private GameObject[] m_EventPanel = new GameObject[2];

        //event
        private tk2dTextMesh[] m_EventTexts = new tk2dTextMesh[2];

        /// <summary>
        /// Handshake flag per team: SetPlayerPlaced sets it, and ShowEventText waits for it and
        /// then clears it, so each event needs its own signal.
        /// </summary>
        private bool[] m_PlayerPlaced = new bool[2];

        /// <summary>
        /// Current game state, assigned only in Enter; Update reads its selection flags every
        /// frame.
        /// </summary>
        private InGame m_InGame;

        /// <summary>
        /// Initializes a new instance of the <see cref="GuiInGameHUD_PanYQueso"/> class.
        /// </summary>
        public GuiInGameHUD_PanYQueso(GameFSM gameFSM)
            : base("GuiInGameHUD_PanYQueso", gameFSM)
        {
            // The cast requires the FSM's data table to be this mode's DataTable.
            m_DataTable = (DataTable)m_GameFSM.DataTable;
        }

        /// <summary>
        /// Init the BaseGui GameObject
        /// </summary>
        protected override void InitGUI()
        {
            // Only marks the prefab as loaded; the components are looked up in LoadPrefab instead.
            if (m_ScreenPrefab != null && !m_DontLoadAgain)
            {
                m_DontLoadAgain = true;
            }
        }

        protected override void InitializeEvents()
        {
            base.InitializeEvents();

            if (m_NotifierManager != null)
            {
            }
        }

        protected override void UnregisterEvents()
        {
            base.UnregisterEvents();

            if (m_NotifierManager != null)
            {
            }
        }

        protected override void InitializeRounds(int rounds)
        {
            base.InitializeRounds(rounds);
        }

        protected override void UpdateInGameHUD()
        {
        }

        public void SetAvatarAButton(Vector3 pos)
        {
            
            // The renderer is switched on each call, so a call after DisableAvatarAButton shows
            // the icon again.
            m_AvatarIconA.renderer.enabled = true;

            Vector3 pointOnScreen = m_CameraManager.Camera3D.WorldToScreenPoint(pos);

            Vector3 originalPointInGuiCoordinates = Vector3.zero;
            // Maps screen pixels to a centred 2D space spanning ±10 vertically and ±10×aspect
            // horizontally. Example at 1920×1080 with x=1440: (2880−1920)/1920 = 0.5, times
            // 10×1.778 = 8.89.
            originalPointInGuiCoordinates.x = ((pointOnScreen.x * 2f) - Screen.width) / Screen.width * (10f * ((float)Screen.width / Screen.height));
            originalPointInGuiCoordinates.y = ((pointOnScreen.y * 2f) - Screen.height) / Screen.height * 10f;
            // Shifts the icon one unit below the projected point.
            originalPointInGuiCoordinates.y--;

            // Makes the offset relative to the 2D camera, then places the icon 100 units past that
            // camera on z.
            originalPointInGuiCoordinates = m_CameraManager.Camera2D.transform.position + originalPointInGuiCoordinates;
            originalPointInGuiCoordinates.z = m_CameraManager.Camera2D.transform.position.z + 100f;

            m_AvatarIconA.transform.position = originalPointInGuiCoordinates;
        }

        public void DisableAvatarAButton()
        {
            m_AvatarIconA.renderer.enabled = false;
        }

        public override void Enter()
        {
            base.Enter();
            InitGUI();

            // If any link is null, m_InGame keeps its previous value. The cast requires the
            // current state to be InGame.
            if (m_DataTable != null && m_DataTable.GameFSM != null && m_DataTable.GameFSM.CurrentState != null)
            {
                m_InGame = (InGame)m_DataTable.GameFSM.CurrentState;
            }

            // Slot 0 of each team is treated as the captain, whose gauge UpdatePanYQuesoGUI shows.
            m_Captains[0] = m_DataTable.GetAvatarFromTeam(0,0);
            m_Captains[1] = m_DataTable.GetAvatarFromTeam(1,0);
            
        }

        public override void Exit()
        {
            base.Exit();
        }


        public override void OnDelete()
        {
            base.OnDelete();
        }

        public override void Update()
        {
            base.Update();

            // Outside player selection the energy gauges are shown. During selection the
            // captain-position flag chooses between the captain view and the slot-lock view.
            if(m_InGame.IsSelectingPlayers == false){

                UpdatePanYQuesoGUI();
            }
            else{

                if(m_InGame.IsSelectingCaptainPos){

                    UpdateCaptainSelectionGUI();
                }
                else{

                    UpdateTeamSelectors();
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
        }

        public override void LateUpdate()
        {
            base.LateUpdate();
        }

        private void UpdatePanYQuesoGUI(){

            bool displayTeam_left = true;
            bool[] panYQuesoActive = new bool[2];

            // A side's HUD is shown only if at least one enabled player on it has
            // IsSelectingPlayer set. displayTeam_left is always true, so the OR just marks the
            // side. Example: captain gauge 0.4 gives an energy bar at 40% of its x scale.
            foreach (HumanPlayer player in m_DataTable.Players){

                int team = player.Side;
                if(player.Enabled && player.IsSelectingPlayer){
                    
                    m_EnergyBar[player.Side].transform.localScale = new Vector3(m_Captains[team].GaugeProgress, 1f, 1f);
                    

                    panYQuesoActive[team] |= displayTeam_left;
                }
            }

            // Renderers are toggled rather than GameObjects, so the HUD objects stay active.
            Scene.ActivateRendererRecursively(m_HUD[0].transform, panYQuesoActive[0]);
            Scene.ActivateRendererRecursively(m_HUD[1].transform, panYQuesoActive[1]);
        }

        private void UpdateCaptainSelectionGUI(){

            //Activate Captain Selection HUD
            for (int i = 0; i < 2; i++)
            {
                // Sides with no controllers are skipped, so their selectors are left as they were.
                int[] countrollers =  m_DataTable.SideControllers(i);
                if(countrollers == null || countrollers.Length == 0) continue;
                // Hides the energy HUD once the root's own renderer is on, before the selector is
                // drawn.
                if(m_HUD[i].renderer.enabled){
                    Scene.ActivateRendererRecursively(m_HUD[i].transform, false);
                }


                // Only the side's first controller drives the cursor and border.
                int PID = countrollers[0];
                HumanPlayer player = m_DataTable.Players[PID];
                for (int j = 0; j < 5; j++){

                    // In the captain view every slot shows Unlocked, whatever avatar occupies it.
                    m_Selectors[i][j].SetSprite(m_Selectors[i][j].GetSpriteIdByName("Unlocked"));
                    if(player.SelectorIndex == j){

                        // Keeps the cursor's current alpha so BlinkCursor's fade is not reset each
                        // frame.
                        Color newcolor = new Color(  player.CurrentColor.r,
                                                    player.CurrentColor.g,
                                                    player.CurrentColor.b,
                                                    m_Cursor[i].color.a);
                        
                        m_Cursor[i].color = newcolor;
                        m_Borders[i].color = player.CurrentColor;

                        // Moves the cursor exactly onto the chosen slot; the slot-lock view
                        // instead offsets it on z.
                        m_Cursor[i].transform.position = m_Selectors[i][j].transform.position;
                    }
                }
            }
        }    

        /// <summary>
        /// Shows selectors only for sides with an enabled player not flagged IsSelectingPlayer. It
        /// behaves like ActivateTeamSelectors(true).
        /// </summary>
        public void ActivateTeamSelectors()
        {
            bool displayTeam_left = true;
            bool[] teamActive = new bool[2];
            foreach (HumanPlayer player in m_DataTable.Players)
            {
                int team = player.Side;
                if (player.Enabled && !player.IsSelectingPlayer)
                {
                    teamActive[team] |= displayTeam_left;
                }
            }

            for (int i = 0; i < 2; i++)
            {
                Scene.ActivateRendererRecursively(m_SelectorsBackground[i].transform, teamActive[i]);
                m_Cursor[i].renderer.enabled = teamActive[i];
                for (int j = 0; j < 5; j++)
                {
                    m_Selectors[i][j].renderer.enabled = teamActive[i];
                }
            }
        }

        /// <summary>
        /// Same side test as the parameterless overload, but false hides both sides' panels,
        /// cursors and slots.
        /// </summary>
        public void ActivateTeamSelectors(bool active)
        {
            bool[] teamActive = new bool[2];
            foreach (HumanPlayer player in m_DataTable.Players)
            {
                int team = player.Side;
                if (player.Enabled && !player.IsSelectingPlayer)
                {
                    teamActive[team] |= active;
                }
            }

            for (int i = 0; i < 2; i++)
            {
                Scene.ActivateRendererRecursively(m_SelectorsBackground[i].transform, teamActive[i]);
                m_Cursor[i].renderer.enabled = teamActive[i];
                for (int j = 0; j < 5; j++)
                {
                    m_Selectors[i][j].renderer.enabled = teamActive[i];
                }
            }
        }

        /// <summary>
        /// If a side has several qualifying players, the last one in Players drives that side's
        /// cursor.
        /// </summary>
        private void UpdateTeamSelectors()
        {
            HumanPlayer[] selectPlayers = new HumanPlayer[2];
            foreach (HumanPlayer player in m_DataTable.Players)
            {
                int team = player.Side;
                if (player.Enabled && !player.IsSelectingPlayer)
                {
                    selectPlayers[team] = player;
                }
            }

            for (int teamId = 0; teamId < 2; teamId++)
            {
                for (int i = 0; i < 5; i++)
                {
                    // A slot that already has an avatar shows Locked, an empty one Unlocked.
                    if (m_DataTable.GetAvatarFromTeam(teamId, i) != null)
                    {
                        m_Selectors[teamId][i].SetSprite(m_Selectors[teamId][i].GetSpriteIdByName("Locked"));
                    }
                    else
                    {
                        m_Selectors[teamId][i].SetSprite(m_Selectors[teamId][i].GetSpriteIdByName("Unlocked"));
                    }

                    if (selectPlayers[teamId] != null && selectPlayers[teamId].SelectorIndex == i)
                    {

                        Color newcolor = new Color(
                            selectPlayers[teamId].CurrentColor.r,
                            selectPlayers[teamId].CurrentColor.g,
                            selectPlayers[teamId].CurrentColor.b,
                            m_Cursor[teamId].color.a);


                        m_Cursor[teamId].color = newcolor;
                        m_Borders[teamId].color = selectPlayers[teamId].CurrentColor;
                        // Puts the cursor on the slot, shifted 0.1 along −z.
                        m_Cursor[teamId].transform.position = m_Selectors[teamId][i].transform.position + new Vector3(0f, 0f, -0.1f);
                    }
                }
            }
        }

        #region Gui PanYQueso 

        /// <summary>
        /// Reads SelectorLeft and SelectorRight with their children selector0–selector4, Cursor and
        /// Border. A slot that is not found stays null in its five-entry array.
        /// </summary>
        private void LoadSelectors()
        {
            //PanYqueso Selectors
            GameObject gameObject = Finder.FindGameObject(m_ScreenPrefab, "SelectorLeft");
            if (gameObject != null)
            {
                m_SelectorsBackground[(int)eTeam.Left] = gameObject.GetComponent<tk2dSprite>();
                //PanYqueso Selectors - Left
                m_Selectors[(int)eTeam.Left] = new tk2dSprite[5];
                for (int i = 0; i < 5; i++)
                {
                    // FindChild looks only at direct children of the selector panel.
                    Transform selector = gameObject.transform.FindChild("selector" + i);
                    if (selector != null)
                    {
                        m_Selectors[(int)eTeam.Left][i] = selector.GetComponent<tk2dSprite>();
                    }
                }
                //PanYqueso Selectors - Left - Cursor
                GameObject cursor = Finder.FindGameObject(gameObject, "Cursor");
                if (cursor != null)
                {

                    m_Cursor[(int) eTeam.Left] = cursor.GetComponent<tk2dSprite>();
                }

                //PanYqueso Selectors - Left - Border
                GameObject selectorBorder = Finder.FindGameObject(gameObject, "Border");
                if (selectorBorder != null)
                {
                    m_Borders[(int) eTeam.Left] = selectorBorder.GetComponent<tk2dSprite>();
                }
            }

            //Scale local position
            gameObject.transform.localPosition = new Vector3(
                gameObject.transform.localPosition.x * m_ScaleModifier,
                gameObject.transform.localPosition.y,
                gameObject.transform.localPosition.z);
            
            //PanYqueso Selectors
            gameObject = Finder.FindGameObject(m_ScreenPrefab, "SelectorRight");
            if (gameObject != null)
            {
                m_SelectorsBackground[(int)eTeam.Right] = gameObject.GetComponent<tk2dSprite>();
                //PanYqueso Selectors - Right
                m_Selectors[(int)eTeam.Right] = new tk2dSprite[5];
                for (int i = 0; i < 5; i++)
                {
                    Transform selector = gameObject.transform.FindChild("selector" + i);
                    if (selector != null)
                    {
                        m_Selectors[(int)eTeam.Right][i] = selector.GetComponent<tk2dSprite>();
                    }
                }
                //PanYqueso Selectors - Right - Cursor
                GameObject cursor = Finder.FindGameObject(gameObject, "Cursor");
                if (cursor != null)
                {

                    m_Cursor[(int) eTeam.Right] = cursor.GetComponent<tk2dSprite>();
                }

                //PanYqueso Selectors - Right - Border
                GameObject selectorBorder = Finder.FindGameObject(gameObject, "Border");
                if (selectorBorder != null)
                {
                    m_Borders[(int) eTeam.Right] = selectorBorder.GetComponent<tk2dSprite>();
                }
            }

            //Scale local position
            gameObject.transform.localPosition = new Vector3(
                gameObject.transform.localPosition.x * m_ScaleModifier,
                gameObject.transform.localPosition.y,
                gameObject.transform.localPosition.z);
        }

        #endregion Gui PanYQueso 

        #region Gui Event

        /// <summary>
        /// Loads EventPanelLeft/EventPanelRight and their EventText meshes, and scales each panel's
        /// x like the other HUD parts.
        /// </summary>
        private void LoadEvents()
        {
            for (int i = 0; i < (int)eTeam.Count; i++)
            {
                string eventPanelName = "EventPanel" + ((i == (int)eTeam.Left) ? "Left" : "Right");
                m_EventPanel[i] = Finder.FindGameObject(m_ScreenPrefab, eventPanelName);
                if (m_EventPanel != null)
                {
                    GameObject goChild = Finder.FindGameObject(m_EventPanel[i], "EventText");
                    if (goChild != null)
                    {
                        m_EventTexts[i] = goChild.GetComponent<tk2dTextMesh>();
                    }
                }

                //Scale local position
                m_EventPanel[i].transform.localPosition = new Vector3(
                    m_EventPanel[i].transform.localPosition.x * m_ScaleModifier,
                    m_EventPanel[i].transform.localPosition.y,
                    m_EventPanel[i].transform.localPosition.z);
            }
        }

        #endregion Gui Event

        protected override void LoadPrefab()
        {
            base.LoadPrefab();

            // Moves the whole prefab down 1.5 and 5 units along z.
            if (m_ScreenPrefab != null) m_ScreenPrefab.transform.position += new Vector3(0f, -1.5f, 5f);



            //Ingame HUD
            m_HUD[(int)eTeam.Left] = Finder.FindGameObject(m_ScreenPrefab, "LeftHUD");
            m_HUD[(int)eTeam.Right] = Finder.FindGameObject(m_ScreenPrefab, "RightHUD");

            GameObject gameObject = Finder.FindGameObject(m_HUD[(int)eTeam.Left], "EnergyBar_Left");
            if (gameObject != null)
            {
                m_EnergyBar[(int)eTeam.Left] = gameObject.GetComponent<tk2dSprite>();
            }

            gameObject = Finder.FindGameObject(m_HUD[(int)eTeam.Right], "EnergyBar_Right");
            if (gameObject != null)
            {
                m_EnergyBar[(int)eTeam.Right] = gameObject.GetComponent<tk2dSprite>();
            }

        
            
            //AvatarIcon_A
            gameObject = Finder.FindGameObject(m_ScreenPrefab, "AvatarIcon_A");
            if (gameObject != null)
            {
                m_AvatarIconA = gameObject.GetComponent<tk2dSprite>();
            }

            //Scale local position
            m_HUD[(int)eTeam.Left].transform.localPosition = new Vector3(
                m_HUD[(int)eTeam.Left].transform.localPosition.x * m_ScaleModifier,
                m_HUD[(int)eTeam.Left].transform.localPosition.y,
                m_HUD[(int)eTeam.Left].transform.localPosition.z);

            m_HUD[(int)eTeam.Right].transform.localPosition = new Vector3(
                m_HUD[(int)eTeam.Right].transform.localPosition.x * m_ScaleModifier,
                m_HUD[(int)eTeam.Right].transform.localPosition.y,
                m_HUD[(int)eTeam.Right].transform.localPosition.z);
                
            // These lookups rely on m_ScreenPrefab set by base.LoadPrefab above.
            LoadEvents();
            LoadSelectors();

            // Runs on the CoroutineManager singleton. The loop never ends, so every LoadPrefab
            // call adds another blinking loop.
            Singleton<CoroutineManager>.Instance.StartCoroutine(BlinkCursor());
        }

        /// <summary>
        /// Releases a waiting ShowEventText for that team; teamId must be 0 or 1.
        /// </summary>
        public void SetPlayerPlaced(int teamId, bool playerPlaced)
        {
            m_PlayerPlaced[teamId] = playerPlaced;
        }

        #region Coroutines

        public IEnumerator BlinkCursor()
        {
            float angle = 0f;
            while (true)
            {
                // At 250°/s, |sin| repeats every 180°, so the cursor fades out and back in every
                // 0.72 s. Example: after 0.36 s the angle is 90° and alpha is 1.
                angle = angle + Time.deltaTime * 250f;
                float alpha = Mathf.Abs(Mathf.Sin(angle * Mathf.Deg2Rad));
                for (int i = 0; i < (int)eTeam.Count; i++)
                {
                    // Cursors that were never found are skipped, and hidden ones keep their alpha.
                    if (m_Cursor[i] == null) continue;
                    if (m_Cursor[i].renderer.enabled)
                    {
                        Color c = m_Cursor[i].color;
                        m_Cursor[i].color = new Color(c.r, c.g, c.b, alpha);
                    }
                }
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Sets the text and sizes maxChars to fit it. Slides the panel to local x = 0 over 0.5 s,
        /// waits for SetPlayerPlaced, clears the flag, then slides back over 0.5 s.
        /// </summary>
        public IEnumerator ShowEventText(int teamId, string text)
        {
            float slideTime = 0.5f;
            float timer = 0f;

            Vector3 origin = m_EventPanel[teamId].transform.localPosition;
            Vector3 end = new Vector3(0f, origin.y, origin.z);

            m_EventTexts[teamId].text = text;
            m_EventTexts[teamId].maxChars = text.Length;
            m_EventTexts[teamId].Commit();

            //Slide Panel until it reaches center of screen
            while (m_EventPanel[teamId].transform.localPosition.x != end.x)
            {
                timer += Time.deltaTime;
                float t = Mathf.Clamp(timer / slideTime, 0f, 1f);
                m_EventPanel[teamId].transform.localPosition = Vector3.Lerp(origin, end, t);
                yield return new WaitForEndOfFrame();
            }
            //Wait until the player that throws the ball reaches him its ball
            while (!m_PlayerPlaced[teamId])
            {
                yield return new WaitForEndOfFrame();
            }
            // Cleared so the next ShowEventText call waits for a fresh signal.
            m_PlayerPlaced[teamId] = false;

            // Slides back from wherever the panel stopped, with the timer restarted.
            Vector3 currentPosition = m_EventPanel[teamId].transform.localPosition;
            timer = 0f;
            while (m_EventPanel[teamId].transform.localPosition.x != origin.x)
            {
                timer += Time.deltaTime;
                float t = Mathf.Clamp(timer / slideTime, 0f, 1f);
                m_EventPanel[teamId].transform.localPosition = Vector3.Lerp(currentPosition, origin, t);
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForEndOfFrame();
        }

        #endregion Coroutines
    }
}
