/*
 * Translates one human player's stick and button input into game actions: cycling and choosing
 * avatars, placing a captain, picking team slots and taking walking steps. The constructor joins
 * the pause system and fetches the GUI and notifier singletons. Update accumulates frame time, and
 * MoveAxis spends it as a 0.25-second repeat delay before sending one direction per accepted tick
 * to the Left/Right/Up/Down handlers. Those handlers either cycle avatars or move the player's
 * SelectorIndex. GetInGame fills the cached data table, game state and HUD that these handlers and
 * ButtonA read, and MoveAxis calls it on every unpaused call.
 */
using JalbeVio;
using JalbeVio.Pause;
using JalbeVio.Sound;

using UnityEngine;

using Sports.Observation;
using Sports.View;

using Foosball.Avatar;
using Foosball.Team;
using Foosball.Field;

using MelvoNia.HumanPlayer;

using PanYQueso.Game;
using PanYQueso.Avatar;
using Gui;

using Logger = JalbeVio.Logger;

///////////////////////////////////////////////////////////////////////////////

namespace PanYQueso.HumanPlayer
{
	/// <summary>
	/// The virtual button methods left empty here are hooks for derived controllers, and the
	/// interface properties near the end return fixed null, zero or false values.
	/// </summary>
	public class BaseController : TalreVia, IPausable, IController<IAvatar>
	{
		protected static bool s_Pause = false;

		/// <summary>
		/// Registers in both the GUI and Game pause layers; Shutdown undoes this through
		/// Unregister.
		/// </summary>
		public BaseController()
		{
			Register(PauseManager.ELayer.GUI);
			Register(PauseManager.ELayer.Game);
			
			Singleton<GuiManager>.GetInstance(ref m_GuiManager);
			m_NotifierManager = Singleton<NotifierManager>.Instance;
		}
		
		/// <summary>
		/// The base shutdown runs first, then the controller leaves the pause manager it joined in
		/// the constructor.
		/// </summary>
		public override void Shutdown()
		{
			base.Shutdown();
			Unregister();
		}

		public override void Update()
		{
			base.Update();
			// The timer grows by real frame time and is spent only by MoveAxis, which compares it
			// with m_TimeToWait.
			m_InputTimer += Time.deltaTime;
		}

		public virtual void SetControllable(IAvatar avatar)
		{
		}

		/// <summary>
		/// Caches the data table on first use, and the current game state once the machine has
		/// one. The cast throws if the current state is not an InGame.
		/// </summary>
		public void GetInGame()
		{
			if (m_DataTable == null)
			{
				m_DataTable = (DataTable)m_HumanPlayer.DataTable;
			}
			// Once m_InGame is set it is not looked up again, so a later change of the machine's
			// current state is not picked up here.
			if (m_InGame == null && m_DataTable != null && m_DataTable.GameFSM != null && m_DataTable.GameFSM.CurrentState != null)
			{
				m_InGame = (InGame)m_DataTable.GameFSM.CurrentState;
			}

			if (m_InGameHUD == null)
			{
				// The HUD is looked up by its state name in the GUI state machine and kept after
				// the first call.
				m_InGameHUD = (GuiInGameHUD_PanYQueso)m_GuiManager.GetGuiFSM.GetState("GuiInGameHUD_PanYQueso");
				m_InGameHUD.IsValid("GuiInGameHUD_PanYQueso");
			}
		}

		/// <summary>
		/// Outside player selection nothing happens. With the selector inactive, left restarts the
		/// idle-choice animation and picks the next avatar. With it active, side 0 jumps from 3 to
		/// 0, side 1 jumps from 0 to 2 and stays on 1, and every other case steps down by one.
		/// </summary>
		public void LeftAxis()
		{
			if (m_InGame != null && m_InGame.IsSelectingPlayers)
			{
				if (!m_HumanPlayer.IsSelectorActive)
				{
					m_HumanPlayer.AvatarControllable.SetAnimatorState(Avatar.Avatar.EAnimatorState.IdleChoiceStart);
					m_InGame.SelectNextLeftAvatar();
				}
				else if (m_HumanPlayer.SelectorIndex == 3 && m_HumanPlayer.Side == 0)
				{
					m_HumanPlayer.SelectorIndex = 0;
				}
				else if (m_HumanPlayer.SelectorIndex == 0 && m_HumanPlayer.Side == 1)
				{
					m_HumanPlayer.SelectorIndex = 2;
				}
				else if (m_HumanPlayer.SelectorIndex == 1 && m_HumanPlayer.Side == 1)
				{
					m_HumanPlayer.SelectorIndex = 1;
				}
				else
				{
					// Example: side 0 at index 1 becomes 0, and side 0 at index 0 asks for -1,
					// which the 0..4 clamp in HumanPlayer turns back into 0.
					m_HumanPlayer.SelectorIndex--;
				}
			}
		}

		/// <summary>
		/// Mirrors LeftAxis. An inactive selector picks the next avatar to the right. An active one
		/// sends side 1 from 2 or 4 back to 0, holds side 0 at 2 and side 1 at 0, and otherwise
		/// steps up by one, clamped at 4.
		/// </summary>
		public void RightAxis()
		{
			if (m_InGame != null && m_InGame.IsSelectingPlayers)
			{
				if (!m_HumanPlayer.IsSelectorActive)
				{
					m_HumanPlayer.AvatarControllable.SetAnimatorState(Avatar.Avatar.EAnimatorState.IdleChoiceStart);
					m_InGame.SelectNextRightAvatar();
				}
				else
				{
					if ((m_HumanPlayer.SelectorIndex == 2 || m_HumanPlayer.SelectorIndex == 4) && m_HumanPlayer.Side == 1)
					{
						m_HumanPlayer.SelectorIndex = 0;
						return;
					}
					
					if (m_HumanPlayer.SelectorIndex == 2 && m_HumanPlayer.Side == 0)
					{
						m_HumanPlayer.SelectorIndex = 2;
					}
					else if (m_HumanPlayer.SelectorIndex == 0 && m_HumanPlayer.Side == 1)
					{
						m_HumanPlayer.SelectorIndex = 0;
					}
					else
					{
						// Example: side 0 at index 0 becomes 1, and side 1 at index 1 becomes 2.
						m_HumanPlayer.SelectorIndex++;
					}
				}
			}
		}

		/// <summary>
		/// Vertical moves apply only to an active selector. From index 0, side 0 goes up to 1 and
		/// side 1 to 2. Indices 3 and 4 move up to 1 and 2, and indices 1 and 2 are left as they
		/// are.
		/// </summary>
		public void UpAxis()
		{
			if (m_InGame != null && m_InGame.IsSelectingPlayers  && m_HumanPlayer.IsSelectorActive)
			{
				if (m_HumanPlayer.SelectorIndex == 0 && m_HumanPlayer.Side == 0)
				{
					m_HumanPlayer.SelectorIndex = 1;
				}
				else if (m_HumanPlayer.SelectorIndex == 0 && m_HumanPlayer.Side == 1)
				{
					m_HumanPlayer.SelectorIndex = 2;
				}
				else if (m_HumanPlayer.SelectorIndex == 3 || m_HumanPlayer.SelectorIndex == 4)
				{
					m_HumanPlayer.SelectorIndex -= 2;
				}
			}
		}

		/// <summary>
		/// Inverse of UpAxis: from 0, side 0 drops to 3 and side 1 to 4; indices 1 and 2 drop to 3
		/// and 4; indices 3 and 4 stay put.
		/// </summary>
		public void DownAxis()
		{
			if (m_InGame != null && m_InGame.IsSelectingPlayers && m_HumanPlayer.IsSelectorActive)
			{
				if (m_HumanPlayer.SelectorIndex == 0 && m_HumanPlayer.Side == 0)
				{
					m_HumanPlayer.SelectorIndex = 3;
				}
				else if (m_HumanPlayer.SelectorIndex == 0 && m_HumanPlayer.Side == 1)
				{
					m_HumanPlayer.SelectorIndex = 4;
				}
				else if (m_HumanPlayer.SelectorIndex == 1 || m_HumanPlayer.SelectorIndex == 2)
				{
					m_HumanPlayer.SelectorIndex += 2;
				}
			}
		}

		/// <summary>
		/// Only one direction fires per accepted tick, and the horizontal axis is checked first. A
		/// stick at (0.5, 0, -0.8) calls RightAxis, not DownAxis. The 0.3 threshold acts as a dead
		/// zone on each axis.
		/// </summary>
		public virtual void MoveAxis(Vector3 axis)
		{
			if (m_GuiManager.IsPaused)
				return;

			GetInGame();
			if (m_InputTimer >= m_TimeToWait)
			{
				// The timer restarts from zero, so holding the stick repeats a move at most every
				// 0.25 seconds.
				m_InputTimer = 0.0f;
				if (axis.x >= 0.3f)
				{
					RightAxis();
				}
				else if (axis.x <= -0.3f)
				{
					LeftAxis();
				}	
				else if (axis.z <= -0.3f)
				{
					DownAxis();
				}
				else if (axis.z >= 0.3f)
				{
					UpAxis();
				}
			}

			// reset update clock
			if (axis.x >= -0.3f && axis.x <= 0.3f && axis.z >= -0.3f && axis.z <= 0.3f)
			{
				// Setting the timer to the full wait while the stick is centred lets the next push
				// act at once instead of waiting out the repeat delay.
				m_InputTimer = m_TimeToWait;
			}
		}

		public virtual void ButtonStart(bool pressed, bool transit)
		{
			// Acts on release, which is a call with pressed false and transit true; the pause
			// opens only if the GUI is not already paused.
			if (!pressed && transit && !m_GuiManager.IsPaused)
				m_GuiManager.ActivatePause(HumanPlayer.Controller);
		}

		public virtual void ButtonBack(bool pressed, bool transit)
		{
		}

		public virtual void ButtonHelp(bool pressed, bool transit)
		{
			if (!pressed && transit)
			{
			}
		}

		/// <summary>
		/// Also acts on release. It relies on m_InGame and m_InGameHUD already cached by GetInGame
		/// through MoveAxis and does not call GetInGame itself.
		/// </summary>
		public virtual void ButtonA(bool pressed, bool transit)
		{
			if (!pressed && transit && !m_GuiManager.IsPaused && m_HumanPlayer != null)
			{
				if (!m_HumanPlayer.IsSelectorActive)
				{
					if (m_HumanPlayer.AvatarControllable != null)
					{
						// During play, A spends one step: the avatar walks by the current foot
						// distance, LockGauge blocks further steps while it stays true, and the
						// InGame end check runs.
						if (m_InGame != null && !m_InGame.IsSelectingPlayers)
						{
							if (!m_HumanPlayer.AvatarControllable.LockGauge)
							{
								m_HumanPlayer.AvatarControllable.WalkOnce(m_InGame.CurrentDistanceBetweenFeet, m_InGame);
								m_HumanPlayer.AvatarControllable.LockGauge = true;
								m_InGame.CheckForEndOfPanYQueso();
							}
						}
						else
						{
							// Otherwise, when there is no game state yet or players are still
							// being chosen, the avatar is confirmed: the player is disabled, the
							// HUD hides its A prompt and the avatar enters State_IdleChoice.
							Logger.Log("PanYQueso", "ButtonA:" + m_HumanPlayer.AvatarControllable.Team + " " + m_HumanPlayer.AvatarControllable.AvatarId);
			 				m_HumanPlayer.Enable(false);
							m_InGameHUD.DisableAvatarAButton();
							m_HumanPlayer.AvatarControllable.SetState(new State_IdleChoice(m_HumanPlayer.AvatarControllable, m_InGame));
						}
					}
				}
				else if (m_InGame.IsSelectingCaptainPos && !m_HumanPlayer.CaptainPlaced)
				{
					int side = m_HumanPlayer.Side;
					Avatar.Avatar avatar = m_HumanPlayer.AvatarControllable;

					GuiInGameHUD_PanYQueso hud = (GuiInGameHUD_PanYQueso)m_GuiManager.GetGuiFSM.GetState(typeof(BaseGuiInGame));
					if (hud != null)
						hud.SetPlayerPlaced(side, true);
					else
						Logger.Log("Error", "GuiInGameHUD_PanYQueso not found");
					Singleton<SoundManager>.Instance.Play(GuiAudio.EMenuSounds.Cancel, SoundConfig.EAudioGroup.AmbientFX, PauseManager.ELayer.GUI);

					m_DataTable.SetCaptainPosInTeam(side, avatar, m_HumanPlayer.SelectorIndex);

					m_HumanPlayer.CaptainPlaced = true;
					m_InGame.NextTurnReady = true;
					m_HumanPlayer.IsSelectingPlayer = true;
					
					m_InGameHUD.ActivateTeamSelectors();
				}
				else if (!m_InGame.IsSelectingCaptainPos)
				{
					// After captain placement, each press adds the avatar waiting at SelectorIndex
					// to the team.
					m_InGame.AddWaitingAvatarInTeam(m_HumanPlayer.SelectorIndex);
				}
			}
		}

		public virtual void ButtonB(bool pressed, bool transit)
		{
			if (!pressed && transit)
			{
			}
		}

		public virtual void ButtonX(bool pressed, bool transit)
		{
		}

		public virtual void ButtonY(bool pressed, bool transit)
		{
		}

		public virtual void ButtonLB(bool pressed, bool transit)
		{
		}

		public virtual void ButtonRB(bool pressed, bool transit)
		{
		}

		public virtual void ButtonLT(float pressure)
		{
		}

		public virtual void ButtonRT(float pressure)
		{
		}

		public virtual void ButtonLS(bool pressed, bool transit)
		{
		}

		public virtual void ButtonRS(bool pressed, bool transit)
		{
		}

		/// <summary>
		/// These interface members return fixed values: no view, zero vectors, no controllable, and
		/// Enabled false.
		/// </summary>
		public View MasterView
		{
			get { return null; }
		}

		public Vector3 Forward
		{
			get { return Vector3.zero; }
		}

		public Vector3 Left
		{
			get { return Vector3.zero; }
		}

		public IAvatar Controllable
		{
			get { return null; }
		}

		public bool Enabled
		{
			get { return false; }
		}

		public HumanPlayer HumanPlayer
		{
			get { return m_HumanPlayer; }
			set { m_HumanPlayer = value; }
		}

		/// <summary>
		/// Count equals 2, the number of members after None (-1).
		/// </summary>
		protected enum EGaugeUsedBy
		{
			None = -1,
			Shoot,
			Pass,
			Count
		}

		public void Register (object layer)
		{
			Singleton<PauseManager>.Instance.RegisterObject (this, layer);
		}
		
		public void Unregister ()
		{
			Singleton<PauseManager>.Instance.UnregisterObject (this);
		}
		
		/// <summary>
		/// Pause saves no state and Resume does nothing, so a pause leaves this controller's fields
		/// as they were.
		/// </summary>
		public object[] Pause (object layer)
		{
			return null;
		}
		
		public void Resume (object[] param, object layer)
		{
		}
		
		private Gui.GuiManager m_GuiManager;
		protected NotifierManager m_NotifierManager;
		protected HumanPlayer m_HumanPlayer;
		protected DataTable m_DataTable;
		protected InGame m_InGame;
		protected Vector3 m_LastAxis = Vector3.zero;
		/// <summary>
		/// Seconds since the last accepted stick move, spent in MoveAxis.
		/// </summary>
		private float m_InputTimer;
		private float m_TimeToWait = 0.25f;
		private GuiInGameHUD_PanYQueso m_InGameHUD;
	}
}
