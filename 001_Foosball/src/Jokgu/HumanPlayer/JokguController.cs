/*
 * Turns one human player's pad input into actions on the avatar it controls, and chooses which
 * team avatar that is. Button handlers react to press or release edges: A passes, LB switches
 * avatar, and B either shoots or drives a service power gauge while held with the ball. Four
 * notifier events, registered in the constructor and removed in Shutdown, move control
 * automatically: an opponent's shot or shoot zone selects the avatar lined up with the ball's
 * path, and an own pass selects the avatar nearest its target. These switches go through
 * ReleaseLastControllableAndSetNew, which hands the previous avatar back to its AI.
 * m_AvatarSelected, m_LastAvatarSelected and m_EarlySelectionDone are shared across these paths.
 */
namespace Jokgu.HumanPlayer
{
	
	using Jokgu.Avatar;
	using MelvoNia.HumanPlayer;
	using MelvoNia.Constants;
	using Event = MelvoNia.Constants.Event;
	using MelvoNia;
	using MelvoNia.View;

	using UnityEngine;

	using Sports.HumanPlayer;
	using JalbeVio;
	
	using Gui;

	public class JokguController : MelvoNia.HumanPlayer.IController<Jokgu.Avatar.AvatarController>
	{

		//-----------------------------
		//-----------------------------
		//-----------------------------
		public JokguController (MelvoNia.HumanPlayer.HumanPlayer<AvatarController, Jokgu.Team.ITeam> humanPlayer)
		{
			// The gauge starts full, the same value CleanState restores.
			m_GaugePercent = 1.0f;

			m_HumanPlayer = humanPlayer;
			m_HumanPlayer.IsValid("JokguController.HumanPlayer");

			m_DataTable = (DataTable)m_HumanPlayer.DataTable;

			// Shutdown must remove these same four delegates; until then the notifier keeps
			// calling this controller.
			NotifierManager.Instance.RegisterDelegate(BallShot, Event.EEvent.BallShot);
			NotifierManager.Instance.RegisterDelegate(PassDone, Event.EEvent.PassDone);
            NotifierManager.Instance.RegisterDelegate(ShootZoneDetermined, Event.EEvent.ShootZoneDetermined);
            NotifierManager.Instance.RegisterDelegate(BallHitTheGround, Event.EEvent.BallHitTheGround);
			
			Singleton<GuiManager>.GetInstance(ref m_GuiManager);
		}


		//-----------------------------
		//-----------------------------
		public void Shutdown()
		{
			NotifierManager.Instance.UnregisterDelegate(BallShot, Event.EEvent.BallShot);
			NotifierManager.Instance.UnregisterDelegate(PassDone, Event.EEvent.PassDone);
            NotifierManager.Instance.UnregisterDelegate(ShootZoneDetermined, Event.EEvent.ShootZoneDetermined);
            NotifierManager.Instance.UnregisterDelegate(BallHitTheGround, Event.EEvent.BallHitTheGround);
		}


		//-----------------------------
		//-----------------------------
		public void Update()
		{
			
		}
		

		//-----------------------------
		//-----------------------------
		public void SetControllable(AvatarController avatarController)
		{
			// Deselects the old avatar, selects the new one and logs both names. A null on either
			// side is allowed and logs as an empty name. AI enabling is not touched here.
			string previousName = string.Empty;
			string nextName = string.Empty;

			if(m_Controllable != null)
			{
				m_Controllable.SelectPlayer(false);
				previousName = m_Controllable.GameObject.name;
			}

			m_Controllable	= avatarController;

			if(m_Controllable != null)
			{
				m_Controllable.SelectPlayer(true);
				nextName = m_Controllable.GameObject.name;
			}

			JalbeVio.Logger.Log("Gameplay", "SetControllable from '" + previousName + "' to '" + nextName + "'");
		}


		//-----------------------------
		//-----------------------------
		public void MoveAxis(Vector3 axis)
		{
			if(!IsControllerValid())
			{
				return;
			}

			// Turns the input a quarter turn about the up axis, (x,y,z) to (z,y,-x). For example,
			// (0,0,1) becomes (1,0,0).
			axis = new Vector3(axis.z, axis.y, -axis.x);
			// After a pass, m_TimeTillMove is 0.2 and blocks movement. It counts down only on
			// calls that bring input, and input arriving meanwhile is dropped, not buffered.
			if (m_TimeTillMove <= 0.0f)
			{
				m_Controllable.Move(axis, false);
				m_Controllable.TargetSystem.StreamAxis(axis);
			}
			else
			{
				m_TimeTillMove -= Time.deltaTime;
			}
		}


		//-----------------------------
		//-----------------------------
		public void ButtonStart(bool pressed, bool transit)
		{
			// Pause opens on the release edge, and not while a menu is shown or the screen is
			// fading.
			if (!pressed && transit)
			{
				if(m_GuiManager.IsMenu == false && ScreenFader.IsFading == false)
				{
					m_GuiManager.ActivatePause(m_HumanPlayer.Controller);
				}
			}
		}


		//-----------------------------
		//-----------------------------
		public void ButtonBack(bool pressed, bool transit)
		{
		}


		//-----------------------------
		//-----------------------------
		public virtual void ButtonHelp(bool pressed, bool transit)
		{
		}


		//-----------------------------
		//-----------------------------
		public void ButtonA(bool pressed, bool transit)
		{
			// The press edge starts a pass and the release edge ends it.
			if (m_Controllable != null && pressed && transit)
			{
				m_Controllable.SignalPass();
			}
			if (m_Controllable != null && !pressed && transit)
			{
				m_Controllable.EndPass();
			}
		}


		//-----------------------------
		//-----------------------------
		public void ButtonB(bool pressed, bool transit)
		{
			// Press edge: with the ball in hand it starts a service and turns on the gauge;
			// without the ball it starts a shot.
			if (m_Controllable != null && pressed && transit)
			{
				if (m_Controllable.HasTheBall())
				{
					m_GaugeUsed = true;
					m_Controllable.StartService();
				}
				else
				{
					m_Controllable.SignalShoot();
				}
			}
			// While the gauge is on, each call moves it by deltaTime times c_GaugeChargingSpeed.
			// It first falls from 1.0, flips direction at 0 or below, then rises. Called every
			// frame at this speed, it reaches 0 after about 1 s and 1.0 about 1 s later. At that
			// point, if the avatar still has the ball, the service ends on its own. The value is
			// not clamped.
			if (m_Controllable != null && m_GaugeUsed)
			{
				// Increase the gauge
				if (m_IncreaseGauge)
				{
					m_GaugePercent += Time.deltaTime * c_GaugeChargingSpeed;
				}
				// Decrease the gauge
				else
				{
					m_GaugePercent -= Time.deltaTime * c_GaugeChargingSpeed;
				}
				if (m_GaugePercent <= 0)
				{
					m_IncreaseGauge = !m_IncreaseGauge;
				}
				// End the service
				else if (m_GaugePercent >= 1.0f && m_Controllable.HasTheBall())
				{
					m_GaugeUsed = false;
					// Keep m_GaugePercent at this value so we can estimate the trajectory
					m_Controllable.EndService(m_GaugePercent);
				}
				
				if (m_Controllable.HasTheBall())
				{
					m_Controllable.EstimateServiceTrajectory(m_GaugePercent);
				}
			}
			// Release edge: a service still in hand ends with the current gauge value, otherwise
			// the shot ends. The gauge state is then reset either way.
			if (!pressed && transit)
			{
                if (m_Controllable != null && m_Controllable.HasTheBall())
                {
                    m_Controllable.EndService(m_GaugePercent);
                }
                else if (m_Controllable != null)
                {
                    m_Controllable.EndShoot();
                }
				CleanState();
			}
		}


		//-----------------------------
		//-----------------------------
		public void ButtonX(bool pressed, bool transit)
		{
		}
		

		//-----------------------------
		//-----------------------------
		public void ButtonY(bool pressed, bool transit)
		{
		}
		

		//-----------------------------
		//-----------------------------
		public void ButtonLB(bool pressed, bool transit)
		{
			if(!IsControllerValid())
			{
				return;
			}

			// On the press edge control switches to another avatar, except while the controlled
			// avatar holds the ball.
			if (pressed && transit)
			{
				// No switch if the player has the ball in hand
				if (m_Controllable.HasTheBall())
				{
					return;
				}
				SwitchPlayer();
			}
		}


		//-----------------------------
		//-----------------------------
		public void ButtonRB(bool pressed, bool transit)
		{
			if(!IsControllerValid())
			{
				return;
			}
		}
		

		//-----------------------------
		//-----------------------------
		public void ButtonLT(float pressure)
		{
		}
		

		//-----------------------------
		//-----------------------------
		public void ButtonRT(float pressure)
		{
		}
		

		//-----------------------------
		//-----------------------------
		public void ButtonLS(bool pressed, bool transit)
		{
		}
		

		//-----------------------------
		//-----------------------------
		public void ButtonRS(bool pressed, bool transit)
		{
		}
		
		//-----------------------------
		//-----------------------------
		//-----------------------------
		public void CleanState()
		{
			// Restores full gauge, a falling direction and gauge off, ready for the next press of
			// B.
			m_IncreaseGauge = false;
			m_GaugeUsed		= false;
			m_GaugePercent	= 1.0f;
		}


		//-----------------------------
		//-----------------------------
		void SwitchPlayer()
		{
			Jokgu.Avatar.AvatarController avatarController = null;

            // The result is stored as the new m_AvatarSelected, and the previous value moves to
            // m_LastAvatarSelected inside the call.
            m_AvatarSelected = GetTheNextClosestAvatarID(m_DataTable.Ball.Target, m_DataTable.Ball.BounceTarget);
			avatarController = m_HumanPlayer.Team.Avatars[m_AvatarSelected];

			if (avatarController != null)
			{
				ReleaseLastControllableAndSetNew(avatarController);
			}
		}


		//-----------------------------
		//-----------------------------
		void ReleaseLastControllableAndSetNew(Jokgu.Avatar.AvatarController avatarController)
		{
            // Precondition: m_Controllable is not null. When the avatar changes, the old one
            // returns to AI control and the new one's AI is switched off. The old avatar is then
            // stopped and its launch flag cleared before control passes.
            if (m_Controllable != avatarController )
            {
                var ai = m_DataTable.AiAgents[m_Controllable];
                ai.Enabled = true;

                ai = m_DataTable.AiAgents[avatarController];
                ai.Enabled = false;
            }

			m_Controllable.LaunchAnim = false;
			m_Controllable.Move(Vector3.zero, false);
			m_HumanPlayer.SetControllable(avatarController);
		}
		

		//-----------------------------
		//-----------------------------
		int GetTheClosestAvatarID(Vector3 target)
		{
			// Measures from the ball's current position.
			return GetTheClosestAvatarID(target, m_DataTable.Ball.Position);
		}


		//-----------------------------
		//-----------------------------
		int GetTheClosestAvatarID(Vector3 target, Vector3 ballPos)
		{
			Jokgu.Avatar.AvatarController[] avatars = m_HumanPlayer.Team.Avatars;

			Vector3 dirToPlayer;
			// Scores each avatar by how far it lies off the ground-plane line from ballPos toward
			// target: score = 1 - |dot|. A score of 0 means the avatar is on that line (in front
			// or behind), and 1 means perpendicular; distance is ignored. For example, with the
			// line along (1,0,0), an avatar in direction (0.6,0,0.8) scores 0.4 and one in
			// direction (0,0,1) scores 1. A tie keeps the lower index, and an empty team returns
			// 0.
			Vector3 dirToClosestTarget = (target - ballPos);
			dirToClosestTarget.y = 0.0f;
			dirToClosestTarget = dirToClosestTarget.NormalizedSafe();
			int minId = 0;
			float dot = 0.0f;
			float lastDot = float.PositiveInfinity;

			for (int i = 0; i < avatars.Length; ++i )
			{
				dirToPlayer = (avatars[i].Position - ballPos);
				dirToPlayer.y = 0.0f;
				dirToPlayer = dirToPlayer.NormalizedSafe();
				
				dot = 1.0f - Mathf.Abs(Vector3.Dot(dirToClosestTarget, dirToPlayer));

				if (dot < lastDot)
				{
					lastDot = dot;
					minId = i;
				}
			}

			return minId;
		}


		//-----------------------------
		//-----------------------------
		int GetTheNextClosestAvatarID(Vector3 target, Vector3 bounceTarget)
		{
			Jokgu.Avatar.AvatarController[] avatars = m_HumanPlayer.Team.Avatars;

			float dist = 0.0f;
			float	lastLen = float.PositiveInfinity;
			int minId = 0;
			for (int i = 0; i < avatars.Length; ++i)
			{
                // The score is the sum of the distances to the target and to the bounce target.
                // The current and last selections are excluded, so with three avatars repeated LB
                // presses cycle 0, 2, 1, 0 whatever the distances. If every avatar is excluded,
                // index 0 is returned.
                dist = (target - avatars[i].Position).magnitude;
                dist += (bounceTarget - avatars[i].Position).magnitude;

				if ( dist < lastLen 
					 && i != m_AvatarSelected
					 && i != m_LastAvatarSelected )
				{
					lastLen = dist;
					minId = i;
				}
			}

			m_LastAvatarSelected = m_AvatarSelected;
			return minId;
		}

		//-----------------------------
		//-----------------------------
		int GetTargetedAvatarID(Vector3 target, Vector3 bounceTarget)
		{
			Jokgu.Avatar.AvatarController[] avatars = m_HumanPlayer.Team.Avatars;

			float dist = 0.0f;
			float lastLen = float.PositiveInfinity;
			int minId = 0;
			for (int i = 0; i < avatars.Length; ++i)
			{
				if (i == m_AvatarSelected)
				{
					continue;
				}

                // Every avatar except the current selection is a candidate. Each scores by
                // whichever of the two target points is nearer to it, and the lowest score wins,
                // with index 0 when there is no candidate.
                dist = Mathf.Min((target - avatars[i].Position).magnitude, (bounceTarget - avatars[i].Position).magnitude);
				if (dist < lastLen)
				{
					lastLen = dist;
					minId = i;
				}
			}

			return minId;
		}


		//-----------------------------
		//-----------------------------
		//-----------------------------
		protected bool IsControllerValid()
		{
			// Enabled comes from the owning human player, so a disabled player's stick and LB
			// input are ignored.
			return (Enabled
					&& m_Controllable != null);
		}


		//-----------------------------
		//-----------------------------
		//-----------------------------
		public Sports.View.View MasterView
		{
			get { return m_HumanPlayer.MasterView; }
		}


		//-----------------------------
		//-----------------------------
		public Vector3 Forward
		{
			get { return m_HumanPlayer.Forward; }
		}


		//-----------------------------
		//-----------------------------
		public Vector3 Left
		{
			get { return m_HumanPlayer.Left; }
		}


		//-----------------------------
		//-----------------------------
		public AvatarController Controllable
		{
			get { return m_Controllable; }
		}


		//-----------------------------
		//-----------------------------
		public bool Enabled
		{
			get { return m_HumanPlayer.Enabled; }
		}

		//-----------------------------
		//-----------------------------
		//-----------------------------
        public void ShootZoneDetermined(object[] args)
        {
            // Expected args: [0] shoot target (Vector3), [1] shooting team (int), [2] bounce
            // target (Vector3). Only an opponent's shot changes control here. The avatar best
            // lined up from the bounce target toward the shoot target is chosen, and
            // m_EarlySelectionDone stops BallShot from overriding that choice.
            if(args == null || args.Length != 3)
            {
                return;
            }

            if ( (int)args[1] != m_HumanPlayer.Team.TeamIdentifier )
            {
                Jokgu.Avatar.AvatarController avatarController = null;

				Vector3 a_ShootTarget = (Vector3)args[0];
				Vector3 a_BounceTarget = (Vector3)args[2];
                m_AvatarSelected = GetTheClosestAvatarID(a_ShootTarget, a_BounceTarget);
                m_LastAvatarSelected = m_AvatarSelected;
                avatarController = m_HumanPlayer.Team.Avatars[m_AvatarSelected];
                ReleaseLastControllableAndSetNew(avatarController);
				m_EarlySelectionDone = true;
            }
        }

		//-----------------------------
		//-----------------------------
		public void BallShot(object[] args)
		{
			// Expected args: [0] a Vector3 target and [1] the shooting team. On an opponent's
			// shot, every avatar anticipates, and the avatar lined up from the ball to that target
			// takes control unless an early selection was made. The early flag is cleared only
			// when the pick differs. The controlled avatar, which must not be null, then launches
			// its animation.
			if (args == null || args.Length != 3)
			{
				return;
			}
			
			if ((int)args[1] != m_HumanPlayer.Team.TeamIdentifier)
			{
                Jokgu.Avatar.AvatarController[] avatars = m_HumanPlayer.Team.Avatars;

                // Anticipate the action of the player to launch the shooting anim asap
                for(int i=0; i< avatars.Length; ++i)
                {
                    avatars[i].AnticipateAction(false, false);
                }

				Jokgu.Avatar.AvatarController avatarController = null;
				int closestAvatarId = GetTheClosestAvatarID((Vector3)args[0]);
				if (m_AvatarSelected != closestAvatarId)
				{
					if (!m_EarlySelectionDone)
					{
						m_AvatarSelected = closestAvatarId;
						m_LastAvatarSelected = m_AvatarSelected;
						avatarController = m_HumanPlayer.Team.Avatars[m_AvatarSelected];
						ReleaseLastControllableAndSetNew(avatarController);
					}
					m_EarlySelectionDone = false;
				}

				m_Controllable.LaunchAnim = true;
			}
		}


        //-----------------------------
        //-----------------------------
        public void BallHitTheGround(object[] args)
        {
            // The payload must be exactly BallHitGroundInfos; a subclass would not match GetType.
            if (args.Length == 1 && args[0].GetType() == typeof(Jokgu.Ball.Ball.BallHitGroundInfos))
            {
                BallHitTheGround((Jokgu.Ball.Ball.BallHitGroundInfos)args[0]);
            }
        }

        //-----------------------------
        //-----------------------------
        void BallHitTheGround(Jokgu.Ball.Ball.BallHitGroundInfos ballHitTheGroundInfos)
        {
            if (!m_DataTable.Ball.InPlay)
            {
                return;
            }

            if (ballHitTheGroundInfos.LastShootingTeam != m_Controllable.Team.TeamIdentifier)
            {
                
            }
        }

		//-----------------------------
		//-----------------------------
		public void PassDone(object[] args)
		{
			// Expected args: two entries, with [0] the passing team. On an own-team pass, all
			// avatars anticipate receiving. Control moves to the other avatar nearest the ball's
			// target or bounce point, with movement blocked for 0.2 s.
			if (args == null || args.Length !=2 )
			{
				return;
			}
			
			if ((int)args[0] == m_HumanPlayer.Team.TeamIdentifier)
			{
                Jokgu.Avatar.AvatarController[] avatars = m_HumanPlayer.Team.Avatars;

                // Anticipate the action of the player to launch the recieving anim asap
                for(int i=0; i< avatars.Length; ++i)
                {
                    avatars[i].AnticipateAction(true, true);
                }

                Jokgu.Avatar.AvatarController avatarController = null;

                m_AvatarSelected = GetTargetedAvatarID(m_DataTable.Ball.Target, m_DataTable.Ball.BounceTarget);
                m_LastAvatarSelected = m_AvatarSelected;
                avatarController = avatars[m_AvatarSelected];
				if (avatarController != null)
				{
					ReleaseLastControllableAndSetNew(avatarController);
					m_TimeTillMove = 0.2f;
					m_Controllable.LaunchAnim = true;
				}
			}
		}


		//-----------------------------
		//-----------------------------
		//-----------------------------
		MelvoNia.HumanPlayer.HumanPlayer<AvatarController, Jokgu.Team.ITeam> m_HumanPlayer;
		
		AvatarController			m_Controllable;

		int m_AvatarSelected;
		int m_LastAvatarSelected;
		float m_TimeTillMove;
		DataTable		m_DataTable;

		/// <summary>
		/// The gauge sweeps about 0 to 1; with c_GaugeChargingSpeed 1.0, a full sweep takes about 1
		/// s.
		/// </summary>
		float	m_GaugePercent;
		bool	m_GaugeUsed;
		bool	m_IncreaseGauge;
		const float c_GaugeChargingSpeed = 1.0f;

		GuiManager m_GuiManager;
		/// <summary>
		/// Set when ShootZoneDetermined has already picked the receiver, so the next differing
		/// BallShot keeps that choice.
		/// </summary>
		bool m_EarlySelectionDone = false;
	}
}
