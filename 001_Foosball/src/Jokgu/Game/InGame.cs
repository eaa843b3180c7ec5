/*
 * Runs the in-match game state. Enter gathers the shared managers and the data table. It then sets
 * up the camera, the AI and the human players, collects the non-null avatars as actors to tick,
 * adds a GameRule to the master's rulers and opens the HUD. Finally it gives the first service to
 * team 0, player 0. Update, FixedUpdate and LateUpdate ask the pause manager first and do nothing
 * while this state is paused. Actors tick from m_ActCtrlsToUpdate, and queued additions and
 * removals are applied only at the end of LateUpdate, so the set isn't changed inside these loops.
 * GameRule calls ResetBallAndTeams after each point to restart play.
 */
namespace Jokgu.Game
{

	using Jokgu.HumanPlayer;

	using MelvoNia;
	using MelvoNia.Constants;
	using Event = MelvoNia.Constants.Event;
	using MelvoNia.HumanPlayer;

	using Sports.Actor;
	using Sports.Ai;
	using Sports.Camera;
	using Sports.Game;
	using Sports.HumanPlayer;

	using UnityEngine;

	using JalbeVio;
	using JalbeVio.Pause;


	/// <summary>
	/// Implements IPausable only so the pause manager can track it; Pause and Resume keep no state
	/// of their own.
	/// </summary>
	public class InGame : GameState, IPausable
	{

		//---------------------------
		//---------------------------
		public InGame()
			: base()
		{ }


		//---------------------------
		//---------------------------
		//---------------------------
		public override void Enter()
		{
			base.Enter();
			// m_PauseManager must be filled here before the first Update, since every update pass
			// queries it.
			Singleton<PauseManager>.GetInstance(ref m_PauseManager);
			Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);

			// The state is registered on both the GUI and Game layers, and Exit drops it with one
			// Unregister call.
			Register(PauseManager.ELayer.GUI);
			Register(PauseManager.ELayer.Game);

			// The game master must be a MelvoNia.View.Game: with the 'as' cast it would otherwise
			// be null, and m_Master.Rulers below would throw.
			m_Master = m_GameMaster as MelvoNia.View.Game;
			m_DataTable = (DataTable)GameFSM.DataTable;
			m_GameFactory = (GameFSM.GameMaster as MelvoNia.View.Game).GameFactory;

			Singleton<Sports.Camera.CameraManager>.GetInstance(ref m_CameraManager);
            m_CameraManager.JokguMainState(m_DataTable.Ball);
			
			Singleton<AiManager>.GetInstance(ref m_AiManager);
			m_GameFactory.ConfigureAi(m_AiManager);


			// The factory fills this list; in this state it is used only to give each human player
			// default directions.
			m_HumanPlayers = new System.Collections.Generic.List<Sports.HumanPlayer.IHumanPlayer<Jokgu.Avatar.AvatarController>>();
			m_GameFactory.ConfigurePlayers(m_HumanPlayers);
			
			m_ActCtrlsToUpdate = new System.Collections.Generic.HashSet<Sports.Actor.IActorBase>();
			m_ActCtrlsAddingToUpdate = new System.Collections.Generic.HashSet<Sports.Actor.IActorBase>();
			m_ActCtrlsRemingFrUpdate = new System.Collections.Generic.HashSet<Sports.Actor.IActorBase>();

			// Null avatar slots are skipped, and the HashSet ignores an avatar listed twice.
			foreach(Jokgu.Avatar.AvatarController avatar in m_DataTable.AvatarControllers)
			{
				if (avatar == null)
				{
					continue;
				}

				m_ActCtrlsToUpdate.Add(avatar);
			}

			System.Collections.Generic.List<Sports.ARuler> rulers = m_Master.Rulers;
			// The rule gets this state so that after a point it can call ResetBallAndTeams. It is
			// initialized before it is added to the master's rulers.
			Jokgu.Rules.GameRule gameRule = new Jokgu.Rules.GameRule(m_DataTable, this);
			gameRule.Initialize();
			rulers.Add(gameRule);

			// Give a default direction to human players, based on the camera.
			foreach(IHumanPlayer<Jokgu.Avatar.AvatarController> humanPlayer in m_HumanPlayers)
			{
				// The projected camera forward is the player's forward. Cross(forward, up) gives
				// the second axis: for forward (0,0,1) it yields (-1,0,0), the left direction in
				// Unity's axes.
				UnityEngine.Vector3 cameraForwardProjected = m_CameraManager.ComputeCameraForwardProjected();
				
				humanPlayer.SetDirections
				(
				 	cameraForwardProjected,
					UnityEngine.Vector3.Cross(cameraForwardProjected, UnityEngine.Vector3.up),
					UnityEngine.Vector3.up
				);
			}

			// The HUD is created on the first entry and reused on later entries.
			if (m_Master.m_JokguInGameHUD == null)
			{
				m_Master.m_JokguInGameHUD = new Gui.GuiInGameHUD_Jokgu(m_GameFSM);
			}
			
			m_GuiManager.GetGuiFSM.ActivateState(m_Master.m_JokguInGameHUD);

			// Reinit the AI service
			InitService(0, 0);

			Main.ShowCursor(false);

            // Fade the screen
            MonoBehaviourPersistantSingleton<ScreenFader>.Instance.StartFade(ScreenFader.EFade.FadeOut, null); // without callback
		}
		

		//---------------------------
		//---------------------------
		public override void Exit()
		{
			// Only the pause registration is undone here; the fields set up in Enter stay as they
			// are.
			base.Exit();

			Unregister();
		}
		

		//---------------------------
		//---------------------------
		public override void Update()
		{
			// While paused, base.Update, player input and actor updates are all skipped for the
			// frame.
			if 
			(
				!m_PauseManager.IsPaused(this as IPausable)
			)
			{
				base.Update();

				// Human players are updated before actors, so input given this frame reaches the
				// avatars before their ActorUpdate runs.
				UpdatePlayers();
				UpdateActors();
			}
		}


		//---------------------------
		//---------------------------
		public override void FixedUpdate()
		{
			if (!m_PauseManager.IsPaused(this as IPausable))
			{
				base.FixedUpdate();

				foreach(IActorBase actorCtrl in m_ActCtrlsToUpdate)
				{
					actorCtrl.ActorFixedUpdate();
				}
			}
		}


		//---------------------------
		//---------------------------
		public override void LateUpdate()
		{
			if (!m_PauseManager.IsPaused(this as IPausable))
			{
				base.LateUpdate();

				foreach (IActorBase actorCtrl in m_ActCtrlsToUpdate)
				{
					actorCtrl.ActorLateUpdate();
				}

				// Removals are applied before additions. An actor queued in both sets therefore
				// ends up in the update set.
				foreach (IActorBase actorCtrl in m_ActCtrlsRemingFrUpdate)
				{
					m_ActCtrlsToUpdate.Remove(actorCtrl);
				}

				m_ActCtrlsRemingFrUpdate.Clear();

				foreach (IActorBase actorCtrl in m_ActCtrlsAddingToUpdate)
				{
					m_ActCtrlsToUpdate.Add(actorCtrl);
				}

				m_ActCtrlsAddingToUpdate.Clear();
			}
		}


		//---------------------------
		//---------------------------
		public override void OnDelete()
		{
			base.OnDelete();
		}

		
		//---------------------------
		//---------------------------
		//---------------------------
		void UpdatePlayers()
		{
			// A null player list is tolerated, and the frame then runs without human input.
			if (m_DataTable.Players != null)
			{
				foreach(MelvoNia.HumanPlayer.HumanPlayer<Jokgu.Avatar.AvatarController, Jokgu.Team.ITeam> humanPlayer in m_DataTable.Players)
				{
					humanPlayer.Update();
				}
			}
		}
		

		//---------------------------
		//---------------------------
		void UpdateActors()
		{
			foreach (Sports.Actor.IActorBase actorCtrl in m_ActCtrlsToUpdate)
			{
				actorCtrl.ActorUpdate();
			}
		}


		//---------------------------
		//---------------------------
		void ResetTeams()
		{
			// Each team is put back to its start: its first three avatars lose any action, target
			// state and ball, and their AI is set to ReplaceDef. This needs at least three avatars
			// per team and three start positions for each side.
			int j, i;

			var teams = m_DataTable.Teams;
			var field = m_DataTable.Field;
			var aiAgents = m_DataTable.AiAgents;

			for (i = 0; i < teams.Length; ++i)
			{
				for (j = 0; j < 3; ++j)
				{
					teams[i].Avatars[j].NoAction();
					teams[i].Avatars[j].TargetSystem.SetState(Jokgu.TargetSystem.TargetSystem.EState.NoAction);

					// The start slot is chosen by the team's side, and the height is forced to
					// 0.05.
					Vector3 pos = teams[i].IsLeftSide ? field.StartPosLeft[j] : field.StartPosRight[j];
					pos.y = 0.05f;
					teams[i].Avatars[j].Transform.position = pos;
					aiAgents[teams[i].Avatars[j]].SetState(Jokgu.Ai.AiAvatar.EState.ReplaceDef);

					teams[i].Avatars[j].ReleaseBall();
					// Velocity is cleared only on non-kinematic bodies, because a kinematic body
					// is not driven by its velocity.
					if (!teams[i].Avatars[j].Rigidbody.isKinematic)
					{
						teams[i].Avatars[j].Rigidbody.velocity = new Vector3(0.0f, 0.0f, 0.0f);
					}
				}
			}
		}


		//---------------------------
		//---------------------------
		void ResetBall()
		{
			m_DataTable.Ball.Reset();
		}


		//---------------------------
		//---------------------------
		void InitService(int team, int player)
		{
			if (team > m_DataTable.Teams.Length || player > m_DataTable.Teams[team].Avatars.Length)
			{
				return;
			}

			var avatar = m_DataTable.Teams[team].Avatars[player];
			var ai = m_DataTable.AiAgents[avatar];

			avatar.TakeTheBall(m_DataTable.Ball);

			var humans = m_DataTable.Teams[team].HumanPlayer;
			// If the team has a human player, its previous avatar goes back to AI control and the
			// human takes avatar 0. With player 0 the human then holds the server, whose AI is
			// disabled.
			if (humans != null && humans.Length > 0 && humans[0] != null)
			{
				var humanAI = m_DataTable.AiAgents[humans[0].Controllable];
				humanAI.Enabled = true;

				ai.Enabled = false;
				humans[0].SetControllable(humans[0].Team.Avatars[0]);
			}
			ai.SetState(Jokgu.Ai.AiAvatar.EState.Service);

			m_NotifierManager.SendEvent(Event.EEvent.ActionTime, "Service", team);
		}

		
		//---------------------------
		//---------------------------
		//---------------------------
		public void ResetBallAndTeams(int teamIdentifier)
		{
			// The order matters: InitService must come after ResetTeams, so its TakeTheBall
			// follows the ReleaseBall calls made there.
			ResetBall();
			ResetTeams();
			InitService(teamIdentifier, 0);

			Main.ShowCursor(false);
		}


		//---------------------------
		//---------------------------
		//---------------------------
		public void Register(object layer)
		{
			PauseManager.Instance.RegisterObject(this as IPausable, layer);
		}
		

		//---------------------------
		//---------------------------
		public void Unregister()
		{
			PauseManager.Instance.UnregisterObject(this as IPausable);
		}
		

		//---------------------------
		//---------------------------
		public object[] Pause(object layer)
		{
			// Nothing is saved on pause, so Resume has nothing to restore.
			return null;
		}
		

		//---------------------------
		//---------------------------
		public void Resume(object[] param, object layer)
		{}


		//---------------------------
		//---------------------------
		//---------------------------
		MelvoNia.View.Game m_Master;
		DataTable m_DataTable;
		Sports.Camera.CameraManager m_CameraManager;
		AiManager m_AiManager;
		IGameFactory m_GameFactory;
		/// <summary>
		/// The actors ticked in the update passes; the two sets below queue changes to it that are
		/// applied at the end of LateUpdate.
		/// </summary>
		System.Collections.Generic.HashSet<Sports.Actor.IActorBase> m_ActCtrlsToUpdate;
		System.Collections.Generic.HashSet<Sports.Actor.IActorBase> m_ActCtrlsAddingToUpdate;
		System.Collections.Generic.HashSet<Sports.Actor.IActorBase> m_ActCtrlsRemingFrUpdate;
		System.Collections.Generic.List<Sports.HumanPlayer.IHumanPlayer<Jokgu.Avatar.AvatarController>> m_HumanPlayers;
		PauseManager m_PauseManager;
		NotifierManager m_NotifierManager;
	}

}
