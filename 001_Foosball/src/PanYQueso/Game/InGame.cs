/*
 * Runs the captain duel and team picking that come before a foosball match, as one state of the
 * game state machine. Enter sets up both captains, their toe transforms, the slot positions behind
 * each captain, the controllers and the HUD, then hands out the first turn. During the walking
 * phase, each turn ends in a coroutine that reads the captains' feet: once the gap reaches zero, a
 * fade calls ReplaceCaptainsAndCamera, which switches to the picking phase. Otherwise
 * GetNextSideController passes the turn to the other side. Picking runs the same way through
 * GetNextSideController, with human or random AI choices, until both teams hold five avatars.
 * WaitForStartFoosball then fades into the team composer view.
 */
using JalbeVio.Pause;
using Sports.Observation;
using System;
using System.Collections;
using System.Collections.Generic;
using Sports.Camera;
using Sports.Game;
using Sports.HumanPlayer;
using Foosball.Avatar;
using Foosball.Observation;
using Foosball.Team;
using PanYQueso.Avatar;
using PanYQueso.Camera;
using PanYQueso.HumanPlayer;
using MelvoNia.View;
using UnityEngine;
using JalbeVio;
using JalbeVio.Sound;
using Localization = JalbeVio.Localization;
using Logger = JalbeVio.Logger;

namespace PanYQueso.Game
{
    using Avatar = PanYQueso.Avatar.Avatar;

	/// <summary>
	/// A phase of the game where we are nearly in game and where you can select captains
	/// </summary>
	public class InGame : GameState, IPausable, IObjectObserver<ActorChangeOwnerEvent>
    {
        // Camera
        private Sports.Camera.CameraManager m_CameraManager;

        // Sound
        private SoundManager m_SoundManager;

        // Controllers
        private List<IHumanPlayer<IAvatar>> m_HumanPlayers;
        /// <summary>
        /// Supplies the controller list that InitializeControllers fills and Exit later shuts down.
        /// </summary>
        private IGameFactory m_GameFactory;
        private DataTable m_DataTable;
        /// <summary>
        /// The human whose turn it is. It is set by SelectFirstPlayer or EnableNextHumanController
        /// and stays null while only AI turns have run.
        /// </summary>
        private HumanPlayer.HumanPlayer m_CurrentPlayer;

        // Turn managment
        private int m_CurrentSide = 0;
        /// <summary>
        /// Per-side cursor into DataTable.SideControllers(side), advanced round-robin by
        /// EnableNextHumanController so that several humans on one side take turns.
        /// </summary>
        private int[] m_CurrentSideIndex = new int[2] { 0, 0 };
        /// <summary>
        /// Becomes true in ReplaceCaptainsAndCamera once the captains' feet meet. It stops foot
        /// distance updates and turns GetNextSideController from walking turns to picking turns.
        /// </summary>
        private bool m_PanYQuesoEnded = false;
        /// <summary>
        /// Set once both teams reach five avatars. From then on Update stops checking selection and
        /// running the waiting avatars' animations.
        /// </summary>
        private bool m_SelectionEnded = false;
        /// <summary>
        /// Raised by AddWaitingAvatarInTeam once a placement succeeds, and lowered again when a new
        /// human turn or an AI pick starts.
        /// </summary>
        private bool m_NextTurnReady = true;

        // Avatars caption foot
        private Transform[][] m_CaptainsFoots = new Transform[2][];

        // Avatars selection
        private int m_CurrentAvatarSelected = 0;
        /// <summary>
        /// Candidates still free to pick, refreshed from DataTable at several points.
        /// m_CurrentAvatarSelected indexes into this array, so every refresh can shift what that
        /// index points at.
        /// </summary>
        private Avatar[] m_AvatarsToSelect;
        /// <summary>
        /// Index 0 is the left side's captain and index 1 the right side's. Each is the first
        /// avatar of its team in DataTable.
        /// </summary>
        private Avatar[] m_Captains = new Avatar[2] { null, null };
        /// <summary>
        /// Avatar picked by a human and held until AddWaitingAvatarInTeam places it in a slot.
        /// </summary>
        private Avatar m_WaitingAvatar = null;

        // Distance
        private float m_CurrentDistanceBetweenFeet = float.MaxValue;

        // A/B bug and AI
        private float m_TimerTakeMe;
        /// <summary>
        /// True only while SelectCaptainPositionInTeam waits for the human sides to place their
        /// captains. The public setter lets other code change it too.
        /// </summary>
        private bool m_IsSelectingCaptainPos = false;
        /// <summary>
        /// Marks that the opening turn went to the AI. GetNextSideController checks it so that
        /// SelectFirstPlayer does not run again while m_CurrentPlayer is still null.
        /// </summary>
        private bool m_AIPlayedFirst = false;

        // GUI / View
        private MelvoNia.View.Game m_Master;
        private Gui.GuiInGameHUD_PanYQueso m_HUD;

        // Debug
        private bool skipPanYQueso = true;
        private bool allowStartFoosball = true;
        /// <summary>
        /// Slot positions behind each captain, indexed [side][0..3], read from the scene in Enter.
        /// </summary>
        private Vector3[][] m_PlayerSelectedPositions = new Vector3[2][];

        /// <summary>
        /// Constructor
        /// </summary>
        public InGame()
        {
            // The defaults above are replaced by the debug component's values, so these flags only
            // reflect that component.
            skipPanYQueso = DebugComponent_PanYQueso.SkipPanYQueso;
            allowStartFoosball = DebugComponent_PanYQueso.AllowStartFoosball;
        }

        /// <summary>
        /// Called when the state is entering
        /// </summary>
        public override void Enter()
        {
            base.Enter();

            // The game master and the data table are cast to their concrete types, so a different
            // master or table type fails here.
            m_GameFactory = (GameFSM.GameMaster as MelvoNia.View.Game).GameFactory;
            m_DataTable = (DataTable)GameFSM.DataTable;

            // Captains
            m_Captains[0] = m_DataTable.GetAvatarFromTeam(0, 0);
            // The first avatar of each team is taken as that team's captain. A null result is
            // tolerated by the foot lookup below.
            m_Captains[1] = m_DataTable.GetAvatarFromTeam(1, 0);

            // Let's create our field origin
            Transform field = Finder.FindRoot("Game");
            // An empty object at world origin gives the camera's duel state a fixed reference
            // point. It is parented under the "Game" root only when that root exists.
            GameObject fieldOrigin = new GameObject
                                     {
                                         name = "Dummy FieldOrigin",
                                         transform = { 
                                             position = Vector3.zero
                                         }
                                     };
            if(field != null)
            {
                fieldOrigin.transform.SetParent( field );
            }

            // Camera panyqueso mainstate
            Singleton<Sports.Camera.CameraManager>.GetInstance(ref m_CameraManager);
            // The camera switches to the duel view before any turn starts.
            m_CameraManager.PanYQuesoMainState( fieldOrigin.transform );

            // Sound
            m_SoundManager = Singleton<SoundManager>.Instance;

            // The data table gets the state machine as well.
            m_DataTable.GameFSM = m_GameFSM;
            for (int i = 0; i < 2; ++i)
            {
                Avatar captain = m_Captains[i];
                if(captain != null)
                {
                    Transform captainTransform = captain.gameObject.transform;
                    // Stores the captain's left and right toe bones as [0] and [1].
                    // UpdateDistanceBetweenFeet compares these every frame during the walking
                    // phase.
                    m_CaptainsFoots[i] = new Transform[2] { 
                                             Finder.FindTransform(captainTransform, "BipedMan L Toe0", false),
                                             Finder.FindTransform(captainTransform, "BipedMan R Toe0", false)
                                         };
                }
            }
            
            // First snapshot of the free candidates. It is refreshed again when picking starts.
            m_AvatarsToSelect = m_DataTable.AvatarsToSelect();

            // Init positions
            Transform playersSelected = Finder.FindTransform(field, "PlayersSelected", false);
            // Four slot positions per side come from "PlayersSelected/LeftTeam" or "RightTeam", in
            // children "Avatar1" to "Avatar4".
            playersSelected.IsValid("PlayersSelected");

            for(int i = 0; i < 2; ++i)
            {
                string side = (i == 0 ? "Left" : "Right") + "Team";
                Transform team = Finder.FindTransform(playersSelected, side, false);

                m_PlayerSelectedPositions[i] = new Vector3[4]; 
                for(int j = 0; j < 4; ++j)
                {
                    Transform point = Finder.FindTransform(team, "Avatar" + (j + 1), false);

                    if(point != null)
                    {
                        m_PlayerSelectedPositions[i][j] = point.position;
                    }
                    else
                    {
                        // A missing slot marker leaves that slot at world origin instead of
                        // failing.
                        m_PlayerSelectedPositions[i][j] = Vector3.zero; 
                    }
                }
            }

            // Controllers
            InitializeControllers();
            // Each player first controls its own side's captain, with the selection highlight
            // turned off.
            foreach (HumanPlayer.HumanPlayer player in m_DataTable.Players)
            {
                player.SetControllable(m_Captains[player.Side]);
                player.AvatarControllable.SelectPlayer(false);
            }
            // Hands out the first turn. With m_CurrentPlayer still null this goes through
            // SelectFirstPlayer, which does not touch m_HUD and so can run before the HUD below is
            // set.
            GetNextSideController();

            // HUD
            m_Master = (MelvoNia.View.Game)m_GameMaster;
            // The HUD instance is kept on the game master and built only once, so entering this
            // state again reuses it.
            if (m_Master.m_PanYQuesoInGameHUD == null)
            {
                m_Master.m_PanYQuesoInGameHUD = new Gui.GuiInGameHUD_PanYQueso(m_GameFSM);
            }
            m_GuiManager.GetGuiFSM.ActivateState(m_Master.m_PanYQuesoInGameHUD);
            m_HUD = m_Master.m_PanYQuesoInGameHUD; 
            
            // Reparent feetroot
            if (field != null)
            {
                // The foot locker root is moved under the field so that it shares the field's
                // transform hierarchy.
                Scene.SetParent(PanYQueso.Avatar.FootLocker.s_FeetRoot, field);
            }

            // Fade
            ScreenFader.Instance.StartFade(ScreenFader.EFade.FadeOut, null);
        }

        /// <summary>
        /// Called when state is about to exit
        /// </summary>
        public override void Exit()
        {
            // Every controller configured in InitializeControllers has its controls unregistered
            // and is shut down before the base exit.
            foreach (HumanPlayer.HumanPlayer player in m_HumanPlayers)
            {
                player.UnregisterControls();
                player.Shutdown();
            }
            base.Exit();
        }

        /// <summary>
        /// Called each frame
        /// </summary>
        public override void Update()
        {
            base.Update();
            // The feet distance is refreshed before players update, so a walk that runs this frame
            // sees the current gap.
            UpdateDistanceBetweenFeet();
            UpdatePlayers();

            // Between the end of the walking phase and the moment both teams are full, each frame
            // checks for completion and plays the waiting avatars' random animations.
            if (m_PanYQuesoEnded && !m_SelectionEnded)
            {
                CheckForEndOfSelection();
                UpdateWaitingAvatarsInteractions();
            }
            // Debug
            if (skipPanYQueso && !ScreenFader.IsFading && !m_PanYQuesoEnded)
            {
                // Debug shortcut. Once no fade is running, the walking phase is skipped by fading
                // straight to ReplaceCaptainsAndCamera.
                if(skipPanYQueso)
                {
                    // Both controllers
                    bool[] m_BothControllers = new bool[2] { false, false };
                    // Records which sides have at least one human player.
                    foreach (HumanPlayer.HumanPlayer player in m_DataTable.Players)
                    {
                        if(player.Side == 0)
                        {
                            m_BothControllers[0] = true;
                        }
                        else
                        {
                            m_BothControllers[1] = true;
                        }
                    }
                    // With humans on both sides, the turn is first passed once through
                    // GetNextSideController before the fade.
                    if(m_BothControllers[0] && m_BothControllers[1])
                    {
                        GetNextSideController();
                    }
                }
                // The fade calls ReplaceCaptainsAndCamera, which sets m_PanYQuesoEnded, and that
                // ends this branch.
                ScreenFader.Instance.StartFade(ScreenFader.EFade.FadeBoth, ReplaceCaptainsAndCamera);
            }
        }

        /// <summary>
        /// Called each frame after Update
        /// </summary>
        public override void LateUpdate()
        {
            base.LateUpdate();
        }

        /// <summary>
        /// Update all players
        /// </summary>
        private void UpdatePlayers()
        {
            // Every non-null player in the data table gets its own Update each frame. A null
            // player list is skipped.
            if (m_DataTable.Players != null)
            {
                foreach (MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam> player in m_DataTable.Players)
                {
                    if (player != null)
                    {
                        player.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the controllers
        /// </summary>
        private void InitializeControllers()
        {
            // The game factory fills a fresh list, so the list from an earlier Enter is replaced.
            m_HumanPlayers = new List<IHumanPlayer<IAvatar>>();
            m_GameFactory.ConfigurePlayers(m_HumanPlayers);

            foreach (IHumanPlayer<IAvatar> player in m_HumanPlayers)
            {
                // Controllers start disabled. Turns enable them one at a time through Enable.
                player.Enabled = false;
            }

            // Sorts controllers by side, which SideControllers relies on afterwards.
            m_DataTable.OrderControllersSide();
        }

        // Calculate the distance between captain feet
        public void UpdateDistanceBetweenFeet()
        {
            if(!m_PanYQuesoEnded)
            {
                // Keeps the smallest x gap between any right captain toe and any left captain toe,
                // over all 2×2 pairs. With left toes at x=-0.3 and -0.1 and right toes at 0.2 and
                // 0.4, the gap is 0.2-(-0.1)=0.3, and it drops to zero or below once the feet
                // touch or cross.
                float dist = float.MaxValue;
                for (int i = 0; i < 2; ++i)
                {
                    for (int j = 0; j < 2; ++j)
                    {
                        float avatarDist = m_CaptainsFoots[1][j].position.x - m_CaptainsFoots[0][i].position.x;
                        if (avatarDist < dist)
                        {
                            dist = avatarDist;
                        }
                    }
                }
                // The value is stored for CheckDistanceBetweenFeet and AI walks. It freezes once
                // the walking phase ends.
                m_CurrentDistanceBetweenFeet = dist;
            }
        }

        /// <summary>
        /// Check if we met end of PanYQueso
        /// </summary>
        public void CheckForEndOfPanYQueso()
        {
            // The check runs as a coroutine, so it can wait for the walk animation to finish
            // before reading the gap.
            CoroutineManager.Instance.StartCoroutine(CheckDistanceBetweenFeet());
        }

        /// <summary>
        /// End of panyqueso
        /// </summary>
        private void ReplaceCaptainsAndCamera()
        {
            for (int i = 0; i < 2; ++i)
            {
                Avatar captain = m_Captains[i];
                if (captain != null)
                {
                    // Side 0 is placed at x=-2 and side 1 at x=2, both at the origin's height and
                    // depth.
                    float posX = ( i == 0 ? -2 : 2);
                    captain.gameObject.transform.position = new Vector3(posX, 0, 0);
                    // Rotate turns relative to the current rotation, by -90 degrees for side 0 and
                    // 90 degrees for side 1. The captain is then set to idle with its foot locker
                    // off and look-at allowed.
                    captain.transform.Rotate(0, ( i == 0 ? -90 : 90 ), 0);
                    captain.SetState(new State_Idle(captain, this));
                    captain.EnableFootLocker(false);
                    captain.AllowLookTarget = true;
                }
            }

            // Camera end of panyqueso
            ((CameraMainState)m_CameraManager.CameraFSM.CurrentState).IsSelectingPlayers = true;
            // The camera's current state is cast to CameraMainState to turn on its selection view.
            // This flag then flips every phase check in this class from walking to picking.
            m_PanYQuesoEnded = true;

            // Managed avatar positionning
            CoroutineManager.Instance.StartCoroutine( SelectCaptainPositionInTeam() );
        }

        /// <summary>
        /// Check if selection is finished and if it's ok to go to the next step
        /// </summary>
        private void CheckForEndOfSelection()
        {
            // The candidate list is refreshed before the test, so the sad state below goes only to
            // those truly left over.
            m_AvatarsToSelect = m_DataTable.AvatarsToSelect();
            // Picking ends only when both teams hold at least five avatars, captain included.
            if (m_DataTable.AvatarsInTeams[0] >= 5 && m_DataTable.AvatarsInTeams[1] >= 5)
            {
                m_SelectionEnded = true;

                // Avatars not picked turn sad, and every member of both teams turns happy.
                foreach (Avatar waiting in m_AvatarsToSelect)
                {
                    waiting.SetState(new State_Sad(waiting, this));
                }

                // Selected team members are happy
                for (int i = 0; i < 2; ++i)
                {
                    foreach (var player in m_DataTable.Teams[i])
                    {
                        player.SetState(new State_Happy(player));
                    }
                }

                // The current player is disabled, so no more input reaches the selection.
                m_CurrentPlayer.Enable(false);

                // The debug flag can keep the match from starting, which leaves the state on the
                // finished teams.
                if (allowStartFoosball)
                {
                    
                    CoroutineManager.Instance.StartCoroutine(WaitForStartFoosball());
                }
            }
        }

        /// <summary>
        /// Start Foosball after a fade
        /// </summary>
        private void StartFoosBallAfterFade()
        {
            // Runs as the fade-in callback from WaitForStartFoosball, so the screen is already
            // covered.
            Gui.GuiManager guiManager = Singleton<Gui.GuiManager>.Instance;
            Gui.GuiFSM guiFSM = guiManager.GetGuiFSM;

            // Save
            m_DataTable.SavePanYQuesoTeamKeys();

            // Cleanup of PanYQueso state
            ((MelvoNia.View.Game)guiFSM.ViewFSM.CurrentState).ClearPanYQuesoAndStartFoosball();

            // Change of gui state
            guiFSM.ChangeMasterView(new TeamComposer(false));
        }

        /// <summary>
        /// Make avatars interact each seconds depending how they are special
        /// </summary>
        private void UpdateWaitingAvatarsInteractions()
        {
            // Adds frame time, and after more than one second every candidate rolls once. The
            // timer is then reset to zero, which drops any time beyond the second.
            m_TimerTakeMe += Time.deltaTime;
            if (m_TimerTakeMe > 1.0f)
            {
                foreach (Avatar waiting in m_AvatarsToSelect)
                {
                    // The roll is 0 to 99 against a threshold from the debug component, raised by
                    // a bonus for the highlighted avatar. With a threshold of 20 and a bonus of
                    // 30, that avatar plays the animation on rolls 0 to 49, about half the time.
                    int calculatedTakeMe = DebugComponent_PanYQueso.TakeMePercent;
                    int calculate = UnityEngine.Random.Range(0, 100);
                    int bonus = DebugComponent_PanYQueso.SelectedBonusPercent;
                    if (waiting == GetSelectedAvatar())
                    {
                        calculatedTakeMe += bonus;
                    }
                    // Avatars with APressed set skip the animation.
                    if (calculate < calculatedTakeMe && waiting.APressed == false)
                    {
                        waiting.SetState(new State_TakeMe(waiting, this));
                    }
                }

                m_TimerTakeMe = 0.0f;
            }
        }

        /// <summary>
        /// Get an avatar just in the right side of the selected avatar
        /// </summary>
        /// <returns></returns>
        public Avatar GetAvatarJustRightTo(Avatar consideredAvatar)
        {
            // Returns the nearest candidate toward negative x, measured on the XZ plane, within 1
            // unit. It returns null if there is none.
            Avatar avatar = null;

            float maxDistance = 1.0f;
            Vector2 consideredPosition = new Vector2(consideredAvatar.transform.position.x, consideredAvatar.transform.position.z);
            float currentMinDist = -1.0f;

            float currentDot = -1.0f;
            float minDot = 0.5f;

            for (int i = 0; i < m_AvatarsToSelect.Length; ++i)
            {
                Avatar waiting = m_AvatarsToSelect[i];

                // The vector from waiting to consideredAvatar
                Vector2 currentWaitingPosition = new Vector2(waiting.transform.position.x, waiting.transform.position.z);
                // The direction to the candidate is compared with +x. A dot below -0.5 keeps only
                // candidates within 60 degrees of the -x axis.
                Vector2 currentVector = currentWaitingPosition - consideredPosition;
                currentVector = currentVector.NormalizedSafe();
                currentDot = Vector2.Dot(currentVector, Vector2.right);

                // If he is on the right of the considered
                if (currentDot < -minDot &&
                    currentWaitingPosition.x < consideredPosition.x)
                {
                    // The strict x test excludes the considered avatar itself. A distance of -1
                    // means nothing has been found yet. For example, from (0,0) a candidate at
                    // (-0.8,0.3) has a dot of about -0.94 and a distance of about 0.85, so it is
                    // kept, while one at (-0.5,1) has a dot of about -0.45 and is rejected.
                    float currentDist = Vector2.Distance(currentWaitingPosition, consideredPosition);
                    if (currentMinDist < 0.0f || currentDist < currentMinDist)
                    {
                        currentMinDist = currentDist;
                        avatar = waiting;
                    }
                }
            }

            // If it is far away, select nobody
            if (currentMinDist > maxDistance)
            {
                // A best match more than 1 unit away is dropped. When nothing matched, the
                // distance stays -1 and the result is already null.
                avatar = null;
            }

            return avatar;
        }

        /// <summary>
        /// Get an avatar just in the left side of the selected avatar
        /// </summary>
        /// <returns></returns>
        public Avatar GetAvatarJustLeftTo(Avatar consideredAvatar)
        {
            // Same search as GetAvatarJustRightTo, but toward positive x. It keeps candidates with
            // a dot above 0.5 and a larger x, within 1 unit.
            Avatar avatar = null;

            float maxDistance = 1.0f;
            Vector2 consideredPosition = new Vector2(consideredAvatar.transform.position.x, consideredAvatar.transform.position.z);
            float currentMinDist = -1.0f;

            float currentDot = -1.0f;
            float minDot = 0.5f;

            for (int i = 0; i < m_AvatarsToSelect.Length; ++i)
            {
                Avatar waiting = m_AvatarsToSelect[i];

                // The vector from waiting to consideredAvatar
                Vector2 currentWaitingPosition = new Vector2(waiting.transform.position.x, waiting.transform.position.z);
                Vector2 currentVector = currentWaitingPosition - consideredPosition;
                currentVector = currentVector.NormalizedSafe();
                currentDot = Vector2.Dot(currentVector, Vector2.right);

                // If he is on the right of the considered
                if (currentDot > minDot &&
                    currentWaitingPosition.x > consideredPosition.x)
                {
                    float currentDist = Vector2.Distance(currentWaitingPosition, consideredPosition);
                    if (currentMinDist < 0.0f || currentDist < currentMinDist)
                    {
                        currentMinDist = currentDist;
                        avatar = waiting;
                    }
                }
            }

            // If it is far away, select nobody
            if (currentMinDist > maxDistance)
            {
                avatar = null;
            }

            return avatar;
        }

        /// <summary>
        /// Check if opponent team is AI
        /// </summary>
        /// <returns>true if opponent side is AI</returns>
        public bool IsOpponentAI()
        {
            // A side counts as AI when it has no controllers, whether the list is null or empty.
            int opponentSide = (m_CurrentSide == 0 ? 1 : 0);
            if (m_DataTable.SideControllers(opponentSide) != null && m_DataTable.SideControllers(opponentSide).Length > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check if current team is AI
        /// </summary>
        /// <returns>true if current team is AI</returns>
        public bool IsAIPlaying()
        {
            // Applies the same no-controller rule to the current side. Every flow below uses this
            // check to choose between a human and an AI turn.
            if (m_DataTable.SideControllers(m_CurrentSide) != null && m_DataTable.SideControllers(m_CurrentSide).Length > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the currently selected avatar
        /// </summary>
        /// <returns>return selected avatar</returns>
        public Avatar GetSelectedAvatar()
        {
            // Returns null when the index has run past a candidate list that has since shrunk.
            if (m_CurrentAvatarSelected < m_AvatarsToSelect.Length)
            {
                return m_AvatarsToSelect[m_CurrentAvatarSelected];
            }
            return null;
        }

        /// <summary>
        /// Go to next avatar and update gui
        /// </summary>
        public void SelectNextAvatar()
        {
            // Moves the highlight to the next candidate in array order, not by position on screen.
            if (m_CurrentAvatarSelected < m_AvatarsToSelect.Length)
            {
                m_AvatarsToSelect[m_CurrentAvatarSelected].SelectPlayer(false);
                m_CurrentAvatarSelected++;

                // The index wraps to the start. With 3 candidates, index 2 advances to 3 and
                // becomes 0.
                if (m_CurrentAvatarSelected >= m_AvatarsToSelect.Length)
                {
                    m_CurrentAvatarSelected = 0;
                }

                // The new highlight takes the current controller's color. The captain faces it,
                // and the HUD's A prompt moves over it.
                m_AvatarsToSelect[m_CurrentAvatarSelected].SelectPlayer(true, MelvoNia.Constants.Game.GetControllerColor(m_CurrentPlayer.Controller));

                // Orient player
                if (m_CurrentPlayer.AvatarControllable != null)
                {
                    m_CurrentPlayer.AvatarControllable.OrientBody(m_AvatarsToSelect[m_CurrentAvatarSelected]);

                    // Update button
                    m_HUD.SetAvatarAButton(m_AvatarsToSelect[m_CurrentAvatarSelected].transform.position);
                }
            }
        }

        /// <summary>
        /// Add avatar behind a captain
        /// </summary>
        public void GoBehindCaptainAndPrepareForTeamPlacement()
        {
            // Send on captain
            if (m_AvatarsToSelect[m_CurrentAvatarSelected] != null)
            {
                int side = m_CurrentSide;
                // The captain is counted in AvatarsInTeams, so a team of n uses slot n-1. A team
                // of 3 sends the pick to slot 2, and a count of 0 skips the walk.
                int availablePosition = m_DataTable.AvatarsInTeams[side] - 1;

                if (availablePosition >= 0)
                {
                    Vector3 pos = m_PlayerSelectedPositions[side][availablePosition];
                    // The pick first walks to a point 2 units back along -z from the slot, then to
                    // the slot itself.
                    Vector3 intermediate = m_PlayerSelectedPositions[side][availablePosition] + new Vector3(0.0f, 0.0f, -2.0f);
                    Vector3[] intermediatePositions = new Vector3[2] { intermediate, pos };
                    m_AvatarsToSelect[m_CurrentAvatarSelected].GoBehindCaptain(intermediatePositions, this, m_Captains[side]);

                    Avatar captain = m_Captains[side];
                    if (captain != null)
                    {
                        m_AvatarsToSelect[m_CurrentAvatarSelected].Orient(captain);
                    }
                }
                
                // An AI pick joins the team at once, at index equal to the current count. A human
                // pick is held in m_WaitingAvatar for AddWaitingAvatarInTeam.
                if (IsAIPlaying())
                {
                    int availablePlayer = m_DataTable.AvatarsInTeams[m_CurrentSide];
                    m_DataTable.AddAvatarInTeam(m_CurrentSide, m_AvatarsToSelect[m_CurrentAvatarSelected], availablePlayer);
                    m_DataTable.PrepareAvatarForPlacement(m_CurrentSide, m_AvatarsToSelect[m_CurrentAvatarSelected]);
                }
                else
                { 
                    m_WaitingAvatar = m_AvatarsToSelect[m_CurrentAvatarSelected];
                    // With four already in the team, only one place is left, so it is filled
                    // automatically instead of asking for a slot.
                    if (m_DataTable.AvatarsInTeams[m_CurrentSide] == 4)
                    {
                        AutomaticSetLastPlayer();
                    }
                    else
                    {
                        m_DataTable.PrepareAvatarForPlacement(m_CurrentSide, m_WaitingAvatar);
                    }
                }

                // The index is reset, since the next refresh of the candidate list will no longer
                // contain this pick.
                m_CurrentAvatarSelected = 0;
            }
        }

        /// <summary>
        /// Called after increasing team on UI
        /// </summary>
        /// <param name="position"></param>
        public void AddWaitingAvatarInTeam(int position)
        {
            // Places the avatar on the side opposite m_CurrentSide.
            int side = (m_CurrentSide == 0 ? 1 : 0);
            // The |= keeps the flag true after the first success. Only EnableNextHumanController
            // or an AI turn lower it again.
            NextTurnReady |= m_DataTable.AddAvatarInTeam(side, m_WaitingAvatar, position);

            if (NextTurnReady)
            {
                // Notify HUD
                Gui.GuiInGameHUD_PanYQueso hud = (Gui.GuiInGameHUD_PanYQueso)m_GuiManager.GetGuiFSM.GetState(typeof(Gui.BaseGuiInGame));
                if (hud != null)
                {
                    hud.SetPlayerPlaced(side, true);
                }
                else
                {
                    JalbeVio.Logger.Log("Error", "GuiInGameHUD_PanYQueso not found");
                }
                m_SoundManager.Play(Gui.GuiAudio.EMenuSounds.Cancel, SoundConfig.EAudioGroup.AmbientFX, PauseManager.ELayer.GUI);
                m_HUD.ActivateTeamSelectors(false);

                // If the side number is past the player array, the first player is disabled.
                // Otherwise it is the controller the side's round-robin cursor points at.
                if (side >= m_DataTable.Players.Length)
                {
                    m_DataTable.Players[0].Enable(false);
                }
                else
                {
                    int[] controllerSideIndexes = m_DataTable.SideControllers(side);
                    int controllerIndex = controllerSideIndexes[m_CurrentSideIndex[side]];
                    m_DataTable.Players[controllerIndex].Enable(false);
                }
            }
            else
            {
                m_SoundManager.Play(Gui.GuiAudio.EMenuSounds.ChangeSelection, SoundConfig.EAudioGroup.AmbientFX, PauseManager.ELayer.GUI);
            }
        }

        /// <summary>
        /// Select the very first player
        /// </summary>
        private void SelectFirstPlayer()
        {
            // A human on side 0 opens the duel. The first player listed with Side 0 takes it.
            if (m_DataTable.SideControllers(0) != null && m_DataTable.SideControllers(0).Length > 0)
            {
                HumanPlayer.HumanPlayer player = null;
                foreach (HumanPlayer.HumanPlayer humanPlayer in m_DataTable.Players)
                {
                    if (humanPlayer.Side == 0)
                    {
                        player = humanPlayer;
                        break;
                    }
                }
                m_CurrentPlayer = player;
                m_CurrentPlayer.IsSelectorActive = false;
                m_CurrentPlayer.IsSelectingPlayer = true;
                m_CurrentPlayer.SetControllable(m_Captains[m_CurrentPlayer.Side]);
                m_CurrentPlayer.Enable(true);
            }
            else
            {
                // Let's have a slight AI interaction to start PanYQueso
                m_AIPlayedFirst = true;
                // With no human on side 0, the AI opens. It takes a walking turn during the
                // walking phase, or makes a random pick once that phase is over.
                if (!m_PanYQuesoEnded)
                {
                    CoroutineManager.Instance.StartCoroutine(AI_WalkOnce());
                }
                else
                {
                    AI_SelectAvatar();
                }
            }
        }

        /// <summary>
        /// Enable next human player
        /// </summary>
        public void EnableNextHumanController()
        {
            // Passes the side's turn to its next human in round-robin order. With controller
            // indices [2,0] and the cursor at 1, the cursor goes to 2, wraps to 0, and controller
            // 2 plays.
            NextTurnReady = false;
            int[] controllerSideIndexes = m_DataTable.SideControllers(m_CurrentSide);
            ++m_CurrentSideIndex[m_CurrentSide];

            if (m_CurrentSideIndex[m_CurrentSide] >= controllerSideIndexes.Length)
            {
                m_CurrentSideIndex[m_CurrentSide] = 0;
            }

            int controllerIndex = controllerSideIndexes[m_CurrentSideIndex[m_CurrentSide]];
            m_CurrentPlayer = m_DataTable.Players[controllerIndex];
            m_CurrentPlayer.IsSelectingPlayer = true;
            m_CurrentPlayer.IsSelectorActive = false;

            // Rollback select player AI
            m_CurrentPlayer.AvatarControllable.SelectPlayer(true);

            Avatar captain = m_Captains[m_CurrentSide];
            m_CurrentPlayer.SetControllable(captain);
            // The new player takes over the captain and its gauge is unlocked. The player is
            // enabled before the checks below.
            captain.LockGauge = false;
            m_CurrentPlayer.Enable(true);

            // A full team disables the player again. Otherwise, during picking, the captain starts
            // its choosing animation.
            if (m_DataTable.AvatarsInTeams[m_CurrentSide] >= 5)
            {
                m_CurrentPlayer.Enable(false);
            }
            else if(m_PanYQuesoEnded)
            {
                captain.SetAnimatorState(Avatar.EAnimatorState.IdleChoiceStart);
            }

            // A full team also leaves the captain idle and the player disabled, whatever the first
            // check did.
            if (m_DataTable.AvatarsInTeams[m_CurrentSide] >= 5)
            {
                m_CurrentPlayer.AvatarControllable.SetState(new State_Idle(m_CurrentPlayer.AvatarControllable, this));
                m_CurrentPlayer.Enable(false);
            }
        }

        /// <summary>
        /// Set automatically avatar in team because there is space only for last player
        /// </summary>
        private void AutomaticSetLastPlayer()
        {
            // Tries slots 0 to 4 in order and stops at the first one AddAvatarInTeam accepts.
            for(int i = 0; i < 5; ++i)
            {
                if(m_DataTable.AddAvatarInTeam(m_CurrentSide, m_AvatarsToSelect[m_CurrentAvatarSelected], i))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Gets next side controller
        /// </summary>
        public void GetNextSideController()
        {
            // First turn is for players
            if (m_CurrentPlayer == null && !m_AIPlayedFirst)
            {
                SelectFirstPlayer();
            }
            else
            {
                bool activateHud = true;
                // Evaluated for the side that just played, before the flip. Team selectors stay
                // hidden when that team already has four or more avatars.
                if (m_DataTable.AvatarsInTeams[m_CurrentSide] >= 4)
                {
                    activateHud = false;
                }

                // The outgoing player gives up highlighting avatars and its captain's highlight,
                // but stays enabled with its selector active.
                if (m_CurrentPlayer != null)
                {
                    m_CurrentPlayer.IsSelectingPlayer = false;
                    m_CurrentPlayer.IsSelectorActive = true;
                    m_CurrentPlayer.Enable(true);
                    m_CurrentPlayer.AvatarControllable.SelectPlayer(false);
                    m_HUD.DisableAvatarAButton();
                }

                // Sides alternate every turn. A human side gets its next controller, and an AI
                // side acts by phase.
                m_CurrentSide = (m_CurrentSide == 0 ? 1 : 0);
                if (m_DataTable.SideControllers(m_CurrentSide) != null && m_DataTable.SideControllers(m_CurrentSide).Length > 0)
                {
                    // Human player : choose next player
                    EnableNextHumanController();
                }
                else if (m_PanYQuesoEnded && !m_SelectionEnded)
                {
                    // Fast interaction with AI in next team
                    if (m_DataTable.AvatarsInTeams[m_CurrentSide] < 5)
                    {
                        // The AI pick below reads m_CurrentPlayer, so this branch expects at least
                        // one human turn to have already happened.
                        NextTurnReady = false;
                        m_CurrentPlayer.IsSelectingPlayer = false;
                        m_CurrentPlayer.IsSelectorActive = true;
                        AI_SelectAvatar();
                    }
                }
                else
                {
                    // Let's have a slight AI interaction to start PanYQueso
                    CoroutineManager.Instance.StartCoroutine(AI_WalkOnce(), this);
                }

                // Team selectors appear only during picking, and only when the outgoing team had
                // fewer than four avatars.
                if(m_PanYQuesoEnded && activateHud)
                {
                    m_HUD.ActivateTeamSelectors();
                }
            }
            
            // During picking, the candidate list is refreshed and a human turn gets a first
            // highlight through SelectNextAvatar.
            if(m_PanYQuesoEnded)
            {
                m_AvatarsToSelect = m_DataTable.AvatarsToSelect();
                if (!IsAIPlaying())
                {
                    SelectNextAvatar();
                }
            }
        }

        /// <summary>
        /// Show event text
        /// </summary>
        public void ShowEvent()
        {
            // AI control and move avatar
            CoroutineManager.Instance.StartCoroutine(m_HUD.ShowEventText(m_CurrentSide, Localization.GetLocalizedText("PYQ_ChooseAvatarPosition")));
        }

        /// <summary>
        /// Random Selection for AI
        /// </summary>
        public void AI_SelectAvatar()
        {
            // The AI picks uniformly from the current candidates. Range(0, n) with ints never
            // returns n.
            m_AvatarsToSelect = m_DataTable.AvatarsToSelect();
            int lastCount = m_AvatarsToSelect.Length;

            // Random choice of a candidate
            m_CurrentAvatarSelected = UnityEngine.Random.Range(0, lastCount);

            // Captain
            Avatar captain = m_Captains[m_CurrentSide];
            // The captain faces the pick and starts its choosing animation. The animation's state
            // is given this object, which it can use to carry the pick on.
            captain.OrientBody(GetSelectedAvatar());

            if(captain != null)
            {
                m_Captains[m_CurrentSide].SetState(new State_IdleChoiceStart(captain, this));
            }
        }

        ///////////////////////////////
        /// COROUTINES
        ///////////////////////////////

        /// <summary>
        /// Allow players to choose captains position
        /// </summary>
        /// <returns></returns>
        private IEnumerator SelectCaptainPositionInTeam()
        {
            // Per side, the chosen player and its two selection flags are saved, so they can be
            // restored once the captains are placed.
            HumanPlayer.HumanPlayer[] players = new HumanPlayer.HumanPlayer[2] { null, null };
            bool[] savedInfos = new bool[2] { false, false };
            bool[] isSelectingPlayers = new bool[2] { true, true };

            for (int i = 0; i < 2; ++i)
            {
                // Only human sides take part. Each uses its first controller and shows a help
                // text. AI sides keep null and never block the wait below.
                if (m_DataTable.SideControllers(i) != null && m_DataTable.SideControllers(i).Length > 0)
                {
                    int[] controllerSideIndexes = m_DataTable.SideControllers(i);
                    int controllerIndex = controllerSideIndexes[0];
                    players[i] = m_DataTable.Players[controllerIndex];
                    savedInfos[i] = players[i].IsSelectorActive;
                    isSelectingPlayers[i] = players[i].IsSelectingPlayer;

                    players[i].IsSelectorActive = true;
                    players[i].CaptainPlaced = false;
                    players[i].IsSelectingPlayer = false;
                    
                    // Show help
                    CoroutineManager.Instance.StartCoroutine(m_HUD.ShowEventText(i, Localization.GetLocalizedText("PYQ_ChooseCaptainPosition")));
                }
            }
            m_HUD.ActivateTeamSelectors(true);

            m_IsSelectingCaptainPos = true;
            bool end = false;
            // Polls once per frame until every human side reports CaptainPlaced.
            while (!end)
            {
                end = true;
                for (int i = 0; i < 2; ++i)
                {
                    end &= (players[i] == null || players[i].CaptainPlaced);
                }

                yield return new WaitForEndOfFrame();
            }
            m_IsSelectingCaptainPos = false;
            
            // Rollback for AI
            for (int i = 0; i < 2; ++i)
            {
                // Restores the saved flags on the same human sides.
                if (m_DataTable.SideControllers(i) != null && m_DataTable.SideControllers(i).Length > 0)
                {
                    players[i].IsSelectorActive = savedInfos[i];
                    players[i].IsSelectingPlayer = isSelectingPlayers[i];
                }
            }

            // A human turn gets its first highlight, and the AI pick coroutine starts either way.
            // That coroutine only acts if the current side is AI.
            if(!IsAIPlaying())
            {
                SelectNextAvatar();
            }
            
            // Let's start AI choice in next turn
            CoroutineManager.Instance.StartCoroutine( AI_SelectAvatarAfterFade() );
        }

        /// <summary>
        /// Delayed selection for AI
        /// </summary>
        /// <returns></returns>
        private IEnumerator AI_SelectAvatarAfterFade()
        {
            Avatar captain = m_Captains[m_CurrentSide];
            // Waits until layer 0 of the current captain's animator is in a state tagged "Idle",
            // so the AI pick does not cut into another animation.
            while (!captain.animator.GetCurrentAnimatorStateInfo(0).IsTag("Idle"))
            {
                yield return new WaitForEndOfFrame();
            }

            if (IsAIPlaying())
            {
                AI_SelectAvatar();
            }

            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// An AI walk once on 
        /// </summary>
        /// <returns></returns>
        private IEnumerator AI_WalkOnce()
        {
            // An AI walking turn starts after a random 0 to 2 second pause. The gap is refreshed
            // first, so WalkOnce gets the current distance.
            float random = UnityEngine.Random.Range(0.0f, 2.0f);
            yield return new WaitForSeconds(random);
            UpdateDistanceBetweenFeet();

            Avatar captain = m_Captains[m_CurrentSide];
            captain.WalkOnce(m_CurrentDistanceBetweenFeet, this);
            // The end check starts right after the walk begins. It waits for the walk animation
            // itself before reading the gap.
            CheckForEndOfPanYQueso();

            if (m_CurrentPlayer == null)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// End of selection : Start Foosball after delay
        /// </summary>
        /// <returns></returns>
        private IEnumerator WaitForStartFoosball()
        {
            // Allows one second before the achievement sound and two more before the fade that
            // calls StartFoosBallAfterFade.
            yield return new WaitForSeconds(1.0f);

            m_SoundManager.Play(Gui.GuiAudio.EMenuSounds.Achievement2, SoundConfig.EAudioGroup.AmbientFX, PauseManager.ELayer.GUI);

            yield return new WaitForSeconds(2.0f);
            ScreenFader.Instance.StartFade(ScreenFader.EFade.FadeIn, StartFoosBallAfterFade);
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Check the distance between 2 captains
        /// </summary>
        /// <returns></returns>
        private IEnumerator CheckDistanceBetweenFeet()
        {
            // Wait a moment for IA
            yield return new WaitForSeconds(0.5f);

            // Wait end of animation
            bool end = false;
            // The captain is taken once, before waiting, so a later side change does not change
            // which animation is watched.
            Avatar avatar = m_Captains[m_CurrentSide];

            while (!end)
            {
                // The walk counts as done once layer 0 of the animator is in a state tagged
                // "IdleLeft" or "IdleRight".
                end = avatar.animator.GetCurrentAnimatorStateInfo(0).IsTag("IdleLeft") || avatar.animator.GetCurrentAnimatorStateInfo(0).IsTag("IdleRight");
                yield return new WaitForEndOfFrame();
            }

            // Did we touch ?
            if (m_CurrentDistanceBetweenFeet <= 0.0f && !ScreenFader.IsFading)
            {
                // Feet at or past each other end the walking phase through a fade. The fading
                // check keeps a second fade from starting over a running one.
                ScreenFader.Instance.StartFade(ScreenFader.EFade.FadeBoth, ReplaceCaptainsAndCamera);
            }
            else
            {
                // Otherwise the turn passes to the other side.
                GetNextSideController();
            }
            yield return new WaitForEndOfFrame();
        }

        // Miscellaneous
        ////////////////////////////////////////////

        /// <summary>
        /// Select the previous avatar on the team that we can complete. eg : left step
        /// </summary>
        public void SelectNextLeftAvatar()
        {
            // Unselect
            m_AvatarsToSelect[m_CurrentAvatarSelected].SelectPlayer(false);
            // Starts from the current index, so the highlight stays put when no candidate
            // qualifies. There is no distance limit here, unlike GetAvatarJustRightTo.
            int posToSelect = m_CurrentAvatarSelected;

            // The considered avatar
            Avatar consideredAvatar = m_AvatarsToSelect[m_CurrentAvatarSelected];
            Vector2 consideredPosition = new Vector2(consideredAvatar.transform.position.x, consideredAvatar.transform.position.z);
            float currentMinDist = -1.0f;

            float currentDot = -1.0f;
            float minDot = 0.5f;

            // Same filter as GetAvatarJustRightTo: the nearest candidate toward negative x, within
            // 60 degrees of the -x axis.
            for (int i = 0; i < m_AvatarsToSelect.Length; ++i)
            {
                Avatar waiting = m_AvatarsToSelect[i];

                // The vector from waiting to consideredAvatar
                Vector2 currentWaitingPosition = new Vector2(waiting.transform.position.x, waiting.transform.position.z);
                Vector2 currentVector = currentWaitingPosition - consideredPosition;
                currentVector = currentVector.NormalizedSafe();
                currentDot = Vector2.Dot(currentVector, Vector2.right);

		        // If he is on the right of the considered
                if(currentDot < -minDot && 
                    currentWaitingPosition.x < consideredPosition.x)
                {
                    float currentDist = Vector2.Distance(currentWaitingPosition, consideredPosition);
                    if(currentMinDist < 0.0f || currentDist < currentMinDist)
                    {
                        currentMinDist = currentDist;
                        posToSelect = i;
                    }
                }
            }
            // The highlight, the captain's facing and the A prompt then move to the result, the
            // same way SelectNextAvatar moves them.
            m_CurrentAvatarSelected = posToSelect;
            m_AvatarsToSelect[m_CurrentAvatarSelected].SelectPlayer(true, MelvoNia.Constants.Game.GetControllerColor(m_CurrentPlayer.Controller));
            // Orient player
            if(m_CurrentPlayer.AvatarControllable != null)
            {
                m_CurrentPlayer.AvatarControllable.OrientBody(m_AvatarsToSelect[m_CurrentAvatarSelected]);
                // Update button
                m_HUD.SetAvatarAButton(m_AvatarsToSelect[m_CurrentAvatarSelected].transform.position);
            }
        }

        /// <summary>
        /// Select the next avatar on the team that we can complete. eg : Right step
        /// </summary>
        public void SelectNextRightAvatar()
        {
            // Unselect
            m_AvatarsToSelect[m_CurrentAvatarSelected].SelectPlayer(false);
            // Same as SelectNextLeftAvatar but toward positive x. It has no distance limit, and
            // the highlight stays when nothing qualifies.
            int posToSelect = m_CurrentAvatarSelected;

            // The considered avatar
            Avatar consideredAvatar = m_AvatarsToSelect[m_CurrentAvatarSelected];
            Vector2 consideredPosition = new Vector2(consideredAvatar.transform.position.x, consideredAvatar.transform.position.z);
            float currentMinDist = -1.0f;

            float currentDot = -1.0f;
            float minDot = 0.5f;

            for (int i = 0; i < m_AvatarsToSelect.Length; ++i)
            {
                Avatar waiting = m_AvatarsToSelect[i];

                // The vector from waiting to consideredAvatar
                Vector2 currentWaitingPosition = new Vector2(waiting.transform.position.x, waiting.transform.position.z);
                Vector2 currentVector = currentWaitingPosition - consideredPosition;
                currentVector = currentVector.NormalizedSafe();
                currentDot = Vector2.Dot(currentVector, Vector2.right);

                // If he is on the right of the considered
                if (currentDot > minDot &&
                    currentWaitingPosition.x > consideredPosition.x)
                {
                    float currentDist = Vector2.Distance(currentWaitingPosition, consideredPosition);
                    if (currentMinDist < 0.0f || currentDist < currentMinDist)
                    {
                        currentMinDist = currentDist;
                        posToSelect = i;
                    }
                }
            }
            // If the search found nothing, this reselects the same avatar.
            m_CurrentAvatarSelected = posToSelect;
            m_AvatarsToSelect[m_CurrentAvatarSelected].SelectPlayer(true, MelvoNia.Constants.Game.GetControllerColor(m_CurrentPlayer.Controller));
            // Orient player
            if(m_CurrentPlayer.AvatarControllable != null)
            {
                m_CurrentPlayer.AvatarControllable.OrientBody(m_AvatarsToSelect[m_CurrentAvatarSelected]);
                // Update button
                m_HUD.SetAvatarAButton(m_AvatarsToSelect[m_CurrentAvatarSelected].transform.position);
            }
        }

        ////////////////////////////////////////////
        // IObjectObserver implementation
        // (Used by humanPlayer)
        ////////////////////////////////////////////
        #region IObjectObserverImpl <Observation.ActorChangeOwnerEvent>

        /// <summary>
        /// Function called when the object is notified that a observer was added
        /// </summary>
        /// <param name="objectObserver">Observer that is added</param>
        /// <param name="observableObject">Observed object</param>
        public void NotifyObserverAdded(IObjectObserver<ActorChangeOwnerEvent> objectObserver, AObservableObject<ActorChangeOwnerEvent> observableObject)
        {

        }

        /// <summary>
        /// Function called when the object is notified that a observer was removed
        /// </summary>
        /// <param name="objectObserver">Observer that is removed</param>
        /// <param name="observableObject">Observed object</param>
        public void NotifyObserverRemoved(IObjectObserver<ActorChangeOwnerEvent> objectObserver, AObservableObject<ActorChangeOwnerEvent> observableObject)
        {

        }

        /// <summary>
        /// Function called when the object is notified that it should register to the event
        /// </summary>
        /// <param name="observableObject">Observed object</param>
        public void NotifyEventRegisterNeeded(AObservableObject<ActorChangeOwnerEvent> observableObject)
        {
            // Registering hands ProceedOwnerChange to the observed object as this observer's
            // callback.
            observableObject.RegisterToEvent(this, ProceedOwnerChange);
        }

        /// <summary>
        /// Function called when the object is notified to unregister of the event
        /// </summary>
        /// <param name="observableObject"></param>
        public void NotifyEventUnregisterNeeded(AObservableObject<ActorChangeOwnerEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, ProceedOwnerChange);
        }

        /// <summary>
        /// Function called when the event is called on the objectObserver
        /// </summary>
        /// <param name="owner">Observed Object</param>
        /// <param name="evt">Event</param>
        private void ProceedOwnerChange(AObservableObject<ActorChangeOwnerEvent> owner, ActorChangeOwnerEvent evt)
        {
            // Both listed values break without doing anything.
            switch (evt.Value)
            {
                case ActorChangeOwnerEvent.EValue.AddedToController:
                    break;
                case ActorChangeOwnerEvent.EValue.RemovedFromController:
                    break;
            }
        }

        #endregion

        #region IPausable

        public void Register(object layer) { }
        public void Unregister() { }

        /// <summary>
        /// No state is captured for pausing, so null is returned and Resume ignores its parameters.
        /// </summary>
        public object[] Pause(object layer) 
        { 
            return null; 
        }

        public void Resume(object[] param, object layer) { }

        #endregion

        ////////////////////////////////////////////
        // Getters & Setters
        ////////////////////////////////////////////

        public Avatar[] Captains
        {
            get { return m_Captains; }
        }

        public bool IsSelectingPlayers
        {
            // True from the moment the walking phase ends, both while picking and after.
            get { return m_PanYQuesoEnded; }
        }

        public bool IsSelectingCaptainPos
        {
            get { return m_IsSelectingCaptainPos; }
            set { m_IsSelectingCaptainPos = value; }
        }

        public int CurrentSide
        {
            get { return m_CurrentSide; }
        }

        public DataTable Datatable
        {
            get { return m_DataTable; }
        }

        public bool NextTurnReady
        {
            get { return m_NextTurnReady; }
            // The public setter lets other code reset the flag between turns.
            set { m_NextTurnReady = value; }
        }

        public float CurrentDistanceBetweenFeet
        {
            get { return m_CurrentDistanceBetweenFeet; }
            // The public setter lets other code overwrite the gap that UpdateDistanceBetweenFeet
            // computes.
            set { m_CurrentDistanceBetweenFeet = value; }
        }

        public HumanPlayer.HumanPlayer CurrentPlayer
        {
            get { return m_CurrentPlayer; }
            set { m_CurrentPlayer = value; }
        }
    }
}
