#region Using Directives

using UnityEngine;
using System.Collections.Generic;
using JalbeVio;
using JalbeVio.FSM;
using JalbeVio.Pause;
using MelvoNia;
using MelvoNia.Constants;
using Sports;
using Sports.Game;
using Sports.Actor;
using Sports.Ai;
using Sports.Camera;
using Sports.View;
using Sports.HumanPlayer;
using Futvolley.Ai;
using Futvolley.Avatar;
using Futvolley.Field;
using Futvolley.Team;
using Futvolley.Rules;
using Event = MelvoNia.Constants.Event;

#endregion // Using Directives

namespace Futvolley.Game
{
    /// <summary>
    /// The main class for the game gameplay.
    /// </summary>
    public partial class InGame : GameState, IPausable
    {
        #region Private Attributes
        private MelvoNia.View.Game m_Master;
        private DataTable m_DataTable;
        private Sports.Camera.CameraManager m_CameraManager;
        private AiManager m_AiManager;
        private IGameFactory m_GameFactory;
        /// <summary>
        /// Actors updated every frame. Update, FixedUpdate and LateUpdate only enumerate this set;
        /// changes go through the two pending sets below, because changing a HashSet during its own
        /// foreach throws InvalidOperationException.
        /// </summary>
        private HashSet<IActorBase> m_ActCtrlsToUpdate;
        /// <summary>
        /// Actors to add. They are merged at the end of LateUpdate, so they first run in the next
        /// frame.
        /// </summary>
        private HashSet<IActorBase> m_ActCtrlsAddingToUpdate;
        /// <summary>
        /// Actors to remove. They are dropped at the end of LateUpdate, before the pending
        /// additions are merged.
        /// </summary>
        private HashSet<IActorBase> m_ActCtrlsRemingFrUpdate;
        private List<IHumanPlayer<AvatarController>> m_HumanPlayers;
        private PauseManager m_PauseManager;
        private NotifierManager m_NotifierManager;
        #endregion // Private Attributes

        #region Public Methods
        /// <summary>
        /// Constructor.
        /// </summary>
        public InGame()
        {
        }

        #endregion // Pubic Methods
    }
}

namespace Futvolley.Game
{
    public partial class InGame
    {
        #region GameState Overrides
        /// <summary>
        /// Called when the game state is entered.
        /// </summary>
        public override void Enter()
        {
            base.Enter();

            // Inscribe to the pause manager
            Register(PauseManager.ELayer.Game);
            // Registered on both the InGame and Menu layers; Update, FixedUpdate and LateUpdate
            // skip all work while the pause manager reports this object paused.
            Register(PauseManager.ELayer.GUI);

            JalbeVio.Singleton<PauseManager>.GetInstance(ref m_PauseManager);
            JalbeVio.Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);

            // ---

            // Get needed references
            m_Master = m_GameMaster as MelvoNia.View.Game;
            // The FSM data table must be the Futvolley DataTable; any other type makes this cast
            // throw.
            m_DataTable = (DataTable)GameFSM.DataTable;
            m_GameFactory = (m_GameFSM.GameMaster as MelvoNia.View.Game).GameFactory;

            JalbeVio.Singleton<Sports.Camera.CameraManager>.GetInstance(ref m_CameraManager);

            // Prepare the camera target
            m_CameraManager.FutvolleyMainState(m_DataTable.Ball.transform);

            // Create the ai manager singleton
            JalbeVio.Singleton<AiManager>.GetInstance(ref m_AiManager);
            m_GameFactory.ConfigureAi(m_AiManager);

            // Create the human players
            m_HumanPlayers = new List<IHumanPlayer<AvatarController>>();
            m_GameFactory.ConfigurePlayers(m_HumanPlayers);

            // --

            // Define the structure ActorController needed to manage the actor update
            m_ActCtrlsToUpdate = new HashSet<IActorBase>();
            m_ActCtrlsAddingToUpdate = new HashSet<IActorBase>();
            m_ActCtrlsRemingFrUpdate = new HashSet<IActorBase>();

            // Fill the actor controllers to manage
            foreach (AvatarController avatar in m_DataTable.AvatarControllers)
            {
                // Empty slots in AvatarControllers are skipped, so the update set never holds
                // null.
                if (avatar != null)
                {
                    m_ActCtrlsToUpdate.Add(avatar);
                }
            }

            List<ARuler> rulers = m_Master.Rulers;

            // Add the rule manager
            rulers.Add(new GameRule(m_DataTable, this));

            // Reset camera reference
            foreach (IHumanPlayer<AvatarController> humanPlayer in m_HumanPlayers)
            {
                // Builds the player's axes from the projected camera forward; left is
                // Cross(forward, up), e.g. forward (0,0,1) gives (-1,0,0).
                Vector3 forward = m_CameraManager.ComputeCameraForwardProjected();
                humanPlayer.SetDirections(forward, Vector3.Cross(forward, Vector3.up), Vector3.up);
            }

            // The HUD is created once and reused when this state is entered again.
            if (m_Master.m_FootVolleyingameHUD == null)
            {
                // Add the gui if it's not already there
                m_Master.m_FootVolleyingameHUD = new Gui.GuiInGameHUD_FootVolley(m_GameFSM);
            }

            // Initialize the gui
            m_GuiManager.GetGuiFSM.ActivateState(m_Master.m_FootVolleyingameHUD);

            // Reset a teamId 0 player as a service to start the game.
            InitService(0, 0);

            // Lock the cursor if no screen menu present.
            Main.ShowCursor(false);

            // Free the screen.
            MonoBehaviourPersistantSingleton<ScreenFader>.Instance.StartFade(
                ScreenFader.EFade.FadeOut,
                null);
        }

        /// <summary>
        /// Called when the game state is exited.
        /// </summary>
        public override void Exit()
        {
            base.Exit();

            Unregister();
        }

        /// <summary>
        /// Called during the update phase.
        /// </summary>
        public override void Update()
        {
            // When paused, the base update is skipped along with players and actors.
            if (m_PauseManager.IsPaused(this))
                return;

            base.Update();

            UpdatePlayers();
            UpdateActors();
        }

        /// <summary>
        /// Called during the FixedUpdate phase.
        /// </summary>
        public override void FixedUpdate()
        {
            if (m_PauseManager.IsPaused(this))
                return;
            
            base.FixedUpdate();

            foreach (IActorBase actor in m_ActCtrlsToUpdate)
            {
                actor.ActorFixedUpdate();
            }
        }

        /// <summary>
        /// Called during the LateUpdate phase.
        /// </summary>
        public override void LateUpdate()
        {
            if (m_PauseManager.IsPaused(this))
                return;

            base.LateUpdate();

            // All actors get their late update before the set changes. This avoids modifying the
            // set while it is enumerated.
            foreach (IActorBase actor in m_ActCtrlsToUpdate)
            {
                actor.ActorLateUpdate();
            }

            // Removals are applied before additions, so an actor queued for both in the same frame
            // stays in the set.
            foreach (IActorBase actor in m_ActCtrlsRemingFrUpdate)
            {
                m_ActCtrlsToUpdate.Remove(actor);
            }

            // Remove the update
            m_ActCtrlsRemingFrUpdate.Clear();

            foreach (IActorBase actor in m_ActCtrlsAddingToUpdate)
            {
                m_ActCtrlsToUpdate.Add(actor);
            }

            // Sum the update
            m_ActCtrlsAddingToUpdate.Clear();
        }

        /// <summary>
        /// Called when the game state is deleted.
        /// </summary>
        public override void OnDelete()
        {
            base.OnDelete();
        }
        #endregion
    }
}

namespace Futvolley.Game
{
    public partial class InGame
    {
        #region private Methods
        /// <summary>
        /// Update the players as Periodic Updatable.
        /// </summary>
        private void UpdatePlayers()
        {
            // Players may still be null here; then no human player is updated.
            if (m_DataTable.Players == null)
                return;

            // foreach casts each element, so every entry must be this HumanPlayer type or an
            // InvalidCastException is thrown.
            foreach(MelvoNia.HumanPlayer.HumanPlayer<AvatarController, ITeam> humanPlayer in m_DataTable.Players)
            {
                humanPlayer.Update();
            }
        }

        /// <summary>
        /// Update the actors as Periodic Updatable.
        /// </summary>
        private void UpdateActors()
        {
            foreach (IActorBase actor in m_ActCtrlsToUpdate)
            {
                actor.ActorUpdate();
            }
        }
        
        /// <summary>
        /// Reset the team state, put them in the right place .
        /// </summary>
        private void ResetTeams()
        {
            // Expects at least two avatars per team and an AI agent for each; the dictionary
            // indexer throws KeyNotFoundException for a missing avatar.
            int i, j;
            ITeam[] teams = this.m_DataTable.Teams;
            IField field = this.m_DataTable.Field;
            Dictionary<AvatarController, AiAvatar> aiAgents = this.m_DataTable.AiAgents;

            for (j = 0; j < teams.Length; ++j)
            {
                for (i = 0; i < 2; ++i)
                {
                    teams[j].Avatars[i].NoAction();
                    // Start slot i matches avatar index i, taken from the left or right array by
                    // the team's side; the height is then forced to 0.2, the same as for a
                    // service.
                    Vector3 pos = teams[j].IsLeftSide ? field.StartPosLeft[i] : field.StartPosRight[i];
                    // stick to ground
                    pos.y = 0.2f;

                    teams[j].Avatars[i].Transform.position = pos;

                    // AI is sent back to its defensive placement state before the ball is
                    // released.
                    aiAgents[teams[j].Avatars[i]].SetState(AiAvatar.EState.ReplaceDef);

                    teams[j].Avatars[i].ReleaseBall();

                    // Only non-kinematic bodies get their velocity cleared; kinematic ones are
                    // left as they are.
                    if (teams[j].Avatars[i].Rigidbody.isKinematic == false)
                    {
                        teams[j].Avatars[i].Rigidbody.velocity = new Vector3(0.0f, 0.0f, 0.0f);
                    }
                }
            }
        }

        /// <summary>
        /// Reset the ball state.
        /// </summary>
        private void ResetBall()
        {
            // Force a force zero
            if (m_DataTable.Ball.rigidbody.isKinematic == false)
            {
                // The ball is stopped, then made kinematic so physics cannot move it until it is
                // served; an already kinematic ball is left untouched.
                m_DataTable.Ball.rigidbody.velocity = new Vector3(0.0f, 0.0f, 0.0f);
                m_DataTable.Ball.rigidbody.isKinematic = true;
            }

            m_DataTable.Ball.HasJustBeenReset = true;
            // -1 marks that no team has touched the ball since the reset.
            m_DataTable.Ball.LastTouchingTeam = -1;
            m_DataTable.Ball.ServiceAsLastAction = false;
            m_DataTable.Ball.HitTheGround = false;
            m_DataTable.Ball.BallShot = false;
            // Touch count for the current side starts again from zero.
            m_DataTable.Ball.TeamTouch = 0;
        }

        /// <summary>
        /// Reset a player to make a service.
        /// </summary>
        /// <param name="team">
        /// The teamId to use for the init.
        /// </param>
        /// <param name="player">
        /// The playerId to used for the init.
        /// </param>
        private void InitService(int team, int player)
        {
            // A team or player id at or past the end of its array is ignored silently, and no
            // service is set up.
            if (team >= m_DataTable.Teams.Length || player >= m_DataTable.Teams[team].Avatars.Length)
                return;

            // Lock the cursor if no screen menu present
            Main.ShowCursor(false);

            // put ball in right place
            ITeam[] teams = m_DataTable.Teams;

            // Grab the player
            AvatarController avatar = teams[team].Avatars[player];

            // Grab the ai
            AiAvatar aiAgent = m_DataTable.AiAgents[avatar];

            // take the ball
            avatar.TakeTheBall(this.m_DataTable.Ball);

            // Move the player in the right place
            IField field = this.m_DataTable.Field;
            // ServicePos[0] is the left-side service spot and ServicePos[1] the right-side one.
            Vector3 pos = avatar.IsLeftSide ? field.ServicePos[0] : field.ServicePos[1];
            pos.y = 0.2f;

            avatar.Transform.position = pos;

            // Activate the human player of the team
            MelvoNia.HumanPlayer.HumanPlayer<AvatarController, ITeam>[] humanPlayers = teams[team].HumanPlayer;
            // A team with a human in slot 0 gives that human the team's first avatar. The calls
            // shown always pass player 0, so that avatar is the server.
            if (humanPlayers != null && humanPlayers.Length > 0 && humanPlayers[0] != null)
            {
                // Disable the ai
                AiAvatar aiAgent_0 = m_DataTable.AiAgents[humanPlayers[0].Controllable];
                // AI goes back to the avatar the human is leaving; the server's AI is switched
                // off.
                aiAgent_0.Enabled = true;
                aiAgent.Enabled = false;
                humanPlayers[0].SetControllable(humanPlayers[0].Team.Avatars[0]);
            }
            else
            {
                // Reactivate the ai
                aiAgent.Enabled = true;
            }

            // Service
            aiAgent.SetState(AiAvatar.EState.Service);

            // The payload is the action name and the serving team id.
            m_NotifierManager.SendEvent(
                Event.EEvent.ActionTime,
                "Service",
                team);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Reset the ball, teams.
        /// </summary>
        public void ResetBallAndTeams(int teamIdentifier)
        {
            // The ball is reset first, and the teams next, because ResetTeams makes every avatar
            // release the ball. InitService must come last so the server's TakeTheBall is not
            // undone.
            ResetBall();
            ResetTeams();
            InitService(teamIdentifier, 0);
        }
        #endregion

        #region IPausable Members
        /// <summary>
        /// Register to the pause manager.
        /// </summary>
        public void Register(object layer)
        {
            JalbeVio.Singleton<PauseManager>.Instance.RegisterObject(this, layer);
        }

        /// <summary>
        /// Unregister from the pause manager.
        /// </summary>
        public void Unregister()
        {
            // Must run on Exit; the pause manager would otherwise keep a reference to this state.
            JalbeVio.Singleton<PauseManager>.Instance.UnregisterObject(this);
        }

        /// <summary>
        /// Called when the pause manager pauses the object.
        /// </summary>
        public object[] Pause(object layer)
        {
            // No need to pause anything in MainMenu
            return null;
        }

        /// <summary>
        /// Called when the pause manager resumes the object.
        /// </summary>
        public void Resume(object[] param, object layer)
        {
            // Nothing to pause, nothing to resume
        }
        #endregion // IPausable Members
    }
}
