/*
 * Runs a two-player team selection screen in which each player moves a cursor icon over a grid of
 * team buttons and confirms a team. Once both teams are set, or at once in story mode, the chosen
 * field, teams, difficulty and related options are written into the shared exchange table, and the
 * view switches to TeamComposer. Cursor positions live in m_PlayerOnCase, a per-button bitmask in
 * which the player number 1 or 2 doubles as its bit. UpdateTeamSprites, the stats icons and the
 * posing sprites are redrawn from that mask, m_TeamSelected and the button names. Player one moves
 * through the base state's navigation and m_GuiFSM.CurrentButton, while player two's cursor is
 * kept here in m_TeamTwoButtonSelected with its own nearest-neighbour search. A field-step counter
 * and the lock table decide whether the screen fades on or sends the player back to the field list
 * with a popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using JalbeVio;

using static MelvoNia.Constants.Game;
using gp = MelvoNia.Constants.Game;
using MelvoNia.Constants.ExchangeTable;
using MelvoNia.HumanPlayer;
using MelvoNia.View;

using localization = JalbeVio.Localization;

namespace Gui
{
	/// <summary>
	/// ResetGui and InitPlayers, called from Enter, read the icon, stats and posing references that
	/// LoadPrefab fills in, so LoadPrefab has to have found them first.
	/// </summary>
	public class GuiSelectTeam : GuiState
	{
		/// <summary>
		/// Team buttons are named with this prefix plus an ETeam name, e.g. Button_TeamRookies;
		/// SetStatsIconColors and LockItems cut it off to get the team.
		/// </summary>
		private const string c_TeamNamePrefix = "Button_Team";	
		/// <summary>
		/// Chosen team per slot, indexed by m_Player1 - 1 or m_Player2 - 1. It is Stripped until a
		/// team is set and again after an unset, and MoveToNextState sends these values as Team0
		/// and Team1.
		/// </summary>
		private ETeam[] m_Teams = new ETeam[2]{ ETeam.Stripped, ETeam.Stripped };
		private GameObject m_PlayerOneIcon;
		private GameObject m_PlayerTwoIcon;
		/// <summary>
		/// Player numbers, either 1 and 2 or 2 and 1 after InitPlayers. Each is used both as a slot
		/// index plus one and as the bit added to m_PlayerOnCase, so 1 marks bit 0 and 2 marks bit
		/// 1.
		/// </summary>
		private int m_Player1 = 1;
		private int m_Player2 = 2;
		/// <summary>
		/// Per slot, whether that player has confirmed a team; UpdateTeamSprites uses it to add the
		/// _Validated sprite suffix, and Update waits for both.
		/// </summary>
		private bool[] m_TeamSelected = new bool[2];
		private GameObject m_TeamTwoButtonSelected = null;
		private Hashtable m_OldCases = new Hashtable();
		/// <summary>
		/// Maps each navigable Transform to a boxed int mask of the cursors on it: 1 for player
		/// one, 2 for player two, 3 for both, and Arrow for scroll-list items. Values are cast
		/// straight to int, so every button a cursor can reach needs an entry.
		/// </summary>
		private Hashtable m_PlayerOnCase = new Hashtable();
		/// <summary>
		/// Last button each cursor sat on, [0] for player one and [1] for player two, so that
		/// button's mask bit can be taken off when the cursor moves.
		/// </summary>
		private Transform[] m_OldButtons = new Transform[2];
		private tk2dSprite[] m_PosingSprite = new tk2dSprite[2];
		private tk2dSprite[] m_LockPosingSprite = new tk2dSprite[2];
		/// <summary>
		/// Seconds since both teams were confirmed, or since entry in story mode; Update resets it
		/// to 0 whenever that condition is false and acts once it passes m_TimeAfter_Selection.
		/// </summary>
		private float m_Timer = 0;
		private float m_TimeAfter_Selection = 1.0f;
		/// <summary>
		/// Field last read from the scrolling field list or loaded from save; ApplyOptionsSettings
		/// refreshes it before writing it to the exchange table.
		/// </summary>
		private ETeam m_CurrentField = ETeam.Ultimate;
		/// <summary>
		/// Four stats icons per side in m_StatsIconsOrder order, with their Arrow child sprites in
		/// m_TeamStatsArrowIcons; InitPlayers swaps the two sides so that index 0 follows player
		/// one.
		/// </summary>
		private tk2dSprite[][] m_TeamStatsIcons = new tk2dSprite[2][];
		private tk2dSprite[][] m_TeamStatsArrowIcons = new tk2dSprite[2][];
		string[] m_StatsIconsOrder = new string[]{"Cleanliness", "Defense", "Attack", "MoveEasiness"};
		/// <summary>
		/// Stat thresholds: SetStatsIconColors shows SkillUp at or above the good value, SkillDown
		/// at or below the bad value, and ArrowNeutral for anything between.
		/// </summary>
		private float m_GoodStatValue = 1f;
		private float m_NeutralStatValue = 0.5f;
		private float m_BadStatValue = 0f;
		/// <summary>
		/// One row of four stats per team, indexed by the ETeam value; the array is sized WarCaps +
		/// 1, so a team value above WarCaps indexes out of range.
		/// </summary>
		private float[][] m_AvatarStats = new float[(int)ETeam.WarCaps + 1][];
		private EGameMode m_GameMode;
		/// <summary>
		/// Field selection step. Enter sets it to 3, each SetTeam0 and SetTeam1 adds 1, a locked
		/// field sets it back to 2, and ValidParameters moves 2 to 3. At 2 Update keeps focus on
		/// the field list, and Update only starts the transition at 3 or more.
		/// </summary>
		private int m_SelectFieldStep = 3;

		/// <summary>
		/// Set while a screen fade is running so Update starts no second fade; FadeAction clears
		/// it.
		/// </summary>
		private bool m_WaitEndOfCoroutine = false;
		/// <summary>
		/// True from the moment the transition starts until the next Enter; read through
		/// IsMovingNextState.
		/// </summary>
		private bool m_MovingNextState = false;

		/// <summary>
		/// MASK OF PLAYER IN OLD CASES
		/// </summary>
		public enum EPlayerMask
		{
			None    = 0,
			Player1 = 1 << 0,
			Player2 = 1 << 1,
			Player3 = 1 << 2,
			Player4 = 1 << 3,
			/// <summary>
			/// Marks items that are scrolling lists; InitializeHashtables gives them this value,
			/// and UpdateTeamSprites leaves items with exactly this mask untouched.
			/// </summary>
			Arrow   = 1 << 4
		}

		#region PROPERTIES
		/// <summary>
		/// Button under player two's cursor. It is null before SetTeamTwoButtonSelected places the
		/// cursor, and after UnSetTeam0 removes it in single-side play.
		/// </summary>
		public GameObject TeamTwoButtonSelected
		{
			get { return m_TeamTwoButtonSelected; }	
		}

		public bool IsMovingNextState
		{
			get { return m_MovingNextState; }
		}
		#endregion
	
		#region METHODS
		/// <summary>
		/// The table read from View is at once replaced by ExchangeTable.Instance(), which is then
		/// stored back in View.GetExchangeTable so later reads through View get that instance. Team
		/// stats are filled here once per instance.
		/// </summary>
		public GuiSelectTeam(bool isStoryMode) : base("GuiSelectTeam", isStoryMode)
		{
			s_ExchangeTable = Sports.View.View.GetExchangeTable;
            s_ExchangeTable = Sports.View.ExchangeTable.Instance();
			Sports.View.View.GetExchangeTable = s_ExchangeTable;
			
			InitializeTeamStats();
		}

		/// <summary>
		/// Seeds both hashtables for every navigable item: Arrow for scrolling lists and None for
		/// everything else. It runs from InitPlayers after ResetGui has zeroed every entry, which
		/// puts the Arrow marks back.
		/// </summary>
		private void InitializeHashtables()
		{
			List<Transform> list = new List<Transform>(GetNavigableItems());
			Transform list_item;
			for(int i = 0, end = list.Count; i < end; i++)
			{
				list_item = list[i];
				EPlayerMask ps = GetScrollLists().Contains(list_item.gameObject) ? EPlayerMask.Arrow : EPlayerMask.None;
				m_OldCases[list_item] = (int)ps;
				m_PlayerOnCase[list_item] = (int)ps;
			}
		}

		/// <summary>
		/// Redraws every navigable button from its mask in m_PlayerOnCase. For example, both
		/// cursors on one button with only player two confirmed give mask 3 and the sprite
		/// Square_Team0_Team1_Validated. Occupied buttons get their captain icon scaled to 1.1 and
		/// empty ones go back to 1.
		/// </summary>
		public void UpdateTeamSprites()
		{
			List<Transform> list = new List<Transform>(GetNavigableItems());
			for(int i = 0, end = list.Count; i < end; i++)
			{
				MenuButton menuButton = list[i].GetComponent<MenuButton>();
				if(menuButton == null) { continue; }
				if((int)m_PlayerOnCase[list[i]] == (int)EPlayerMask.None)
				{
					SetSpritesIds(menuButton, "Square_Deselected", "Square_Deselected", "Square_Deselected");	
					this.ScaleCaptainIcon(menuButton.gameObject, 1f);
				}
				else if((int)m_PlayerOnCase[list[i]] != (int)EPlayerMask.Arrow)
				{
					if((int)m_PlayerOnCase[list[i]] == (int)EPlayerMask.Player1)
					{
						string upSprite = "Square_Team" + 0;
						upSprite += m_TeamSelected[0] ? "_Validated" : string.Empty;
						SetSpritesIds(menuButton, upSprite, upSprite, upSprite);	
					}
					else if((int)m_PlayerOnCase[list[i]] == (int)EPlayerMask.Player2)
					{
						string upSprite = "Square_Team" + 1;
						upSprite += m_TeamSelected[1] ? "_Validated" : string.Empty;
						SetSpritesIds(menuButton, upSprite, upSprite, upSprite);
					} 
					else if((int)m_PlayerOnCase[list[i]] == 3)
					{
						string upSprite = "Square_Team" + 0;
						if(m_TeamSelected[0]) { upSprite += "_Validated"; }
						upSprite += "_Team" + 1;
						if(m_TeamSelected[1]) { upSprite += "_Validated"; }
						SetSpritesIds(menuButton, upSprite, upSprite, upSprite);
					}
					this.ScaleCaptainIcon(menuButton.gameObject, 1.1f);
				}
			}
		}

		/// <summary>
		/// Points all three button states at the given sprite names, then shows the pressed sprite
		/// at once so the change is visible without waiting for the next button event. The
		/// tk2dSprite is looked up on first use.
		/// </summary>
		private void SetSpritesIds(MenuButton button, string upSprite, string pressedSprite, string downSprite)
		{
			if(button.sprite == null) { button.sprite = button.GetComponent<tk2dSprite>(); }
			button.buttonDownSprite = downSprite;
			button.buttonPressedSprite = pressedSprite;
			button.buttonUpSprite = upSprite;
			button.UpdateSpriteIds();
			button.sprite.spriteId = button.sprite.GetSpriteIdByName(pressedSprite);
		}

		/// <summary>
		/// Same as the three-argument form with active set to true.
		/// </summary>
		public void SetStatsIconColors(string teamName, int teamID)
		{
			SetStatsIconColors(teamName, teamID, true);
		}

		/// <summary>
		/// teamID is the side, 0 for player one and 1 for player two, and indexes the icon arrays.
		/// Random shows all four arrows as UnknownStats whatever the state, and FromSave hides them
		/// all. Any other name has its first c_TeamNamePrefix.Length characters cut off, and the
		/// rest must parse as an ETeam with case ignored, or Enum.Parse throws.
		/// </summary>
		public void SetStatsIconColors(string teamName, int teamID, bool active)
		{
			int playerID = (teamID == 0) ? m_Player1 - 1 : m_Player2 - 1;
			// Stats are shown only while the player's posing lock overlay is off, so a locked
			// team's stats stay hidden.
			bool state = m_LockPosingSprite[playerID].renderer.enabled == false;
			if(!active) { state = false; }

			bool SKIP_TEAM = false;
			if(teamName == "Button_TeamRandom")
			{
				for(int i = 0; i < 4; i++)
				{
					m_TeamStatsIcons[teamID][i].renderer.enabled = true;
					m_TeamStatsArrowIcons[teamID][i].renderer.enabled = true;
					m_TeamStatsArrowIcons[teamID][i].spriteId = m_TeamStatsArrowIcons[teamID][i].GetSpriteIdByName("UnknownStats");
				}
				return;
			}

			if(teamName == "Button_TeamFromSave")
			{
				for(int i = 0; i < 4; i++)
				{
					m_TeamStatsIcons[teamID][i].renderer.enabled = false;
					m_TeamStatsArrowIcons[teamID][i].renderer.enabled = false;
				}
				SKIP_TEAM = true;
			}

			// FromSave is parsed as Stripped so Enum.Parse succeeds; SKIP_TEAM then skips the
			// stats loop for it.
			if(teamName == "Button_TeamFromSave" || teamName == "Button_TeamRandom") { teamName = "Button_TeamStripped"; }

			// Example: Button_TeamShorties loses its 11-character prefix and gives Shorties, whose
			// row {1, 1, 0.5, 0} shows SkillUp, SkillUp, ArrowNeutral and SkillDown.
			teamName = teamName.Substring(Gui.GuiSelectTeam.c_TeamNamePrefix.Length, teamName.Length - Gui.GuiSelectTeam.c_TeamNamePrefix.Length);
			ETeam team = (ETeam)Enum.Parse(typeof (ETeam), teamName, true);
			if(!SKIP_TEAM)
			{
				for(int i = 0; i < 4; i++)
				{
					m_TeamStatsIcons[teamID][i].renderer.enabled = state;
					m_TeamStatsArrowIcons[teamID][i].renderer.enabled = state;
					if(m_AvatarStats[(int)team][i] >= m_GoodStatValue)
					{
						m_TeamStatsArrowIcons[teamID][i].spriteId = m_TeamStatsArrowIcons[teamID][i].GetSpriteIdByName("SkillUp");
					}
					else if(m_AvatarStats[(int)team][i] <= m_BadStatValue)
					{
						m_TeamStatsArrowIcons[teamID][i].spriteId = m_TeamStatsArrowIcons[teamID][i].GetSpriteIdByName("SkillDown");
					}
					else
					{
						m_TeamStatsArrowIcons[teamID][i].spriteId = m_TeamStatsArrowIcons[teamID][i].GetSpriteIdByName("ArrowNeutral");
					}
				}
			}
		}

		/// <summary>
		/// Moves player one's cursor to buttonSelected, only while m_IsForeGround is false. It
		/// takes player one's bit off the old button, adds it to the new one and makes the new
		/// button the FSM's current and last selected button, then redraws sprites, name and stats.
		/// </summary>
		public void SetCurrentButtonForPlayer1(GameObject buttonSelected)
		{
			if(!m_IsForeGround)
			{
				Transform oldButton = m_OldButtons[0];
				if(oldButton != null)
				{
					// The clamp keeps the mask from going below 0.
					m_PlayerOnCase[oldButton] = Mathf.Clamp((int)m_PlayerOnCase[oldButton] - m_Player1, 0, int.MaxValue);
				}
				// A button with no entry yet starts at 0 so the cast below works.
				if(m_PlayerOnCase[buttonSelected.transform] == null) { m_PlayerOnCase[buttonSelected.transform] = 0; }
				m_PlayerOnCase[buttonSelected.transform] = (int)m_PlayerOnCase[buttonSelected.transform] + m_Player1;

				m_OldButtons[0] = buttonSelected.transform;
				m_GuiFSM.CurrentButton = buttonSelected;
				m_LastButtonSelected = buttonSelected;

				// The icon sits left of and below the button, 0.01 nearer in z; on a scroll list
				// it is lifted 25 units.
				m_PlayerOneIcon.transform.position = buttonSelected.transform.position + new Vector3(-1.1f, -1.2f, -0.01f);
				if(GetScrollLists().Contains(buttonSelected))
				{
					m_PlayerOneIcon.transform.position += new Vector3(0f, 25f, 0f);
				}
		
				UpdateTeamSprites();
				// UpdateTeamName runs before SetStatsIconColors because it sets the posing lock
				// overlay that SetStatsIconColors reads.
				UpdateTeamName(m_Player1, buttonSelected);
				SetStatsIconColors(buttonSelected.name, 0);
			}
		}

		/// <summary>
		/// Player two's counterpart. It keeps its button in m_TeamTwoButtonSelected and leaves the
		/// FSM's current button alone.
		/// </summary>
		public void SetCurrentButtonForPlayer2(GameObject buttonSelected)
		{
			if(!m_IsForeGround)
			{
				Transform oldButton = m_OldButtons[1];
				if(oldButton != null)
				{
					// Tests player two's bit before subtracting; with m_Player2 = 2 it checks
					// (mask >> 1) & 1. UnSetTeam0 may already have taken the bit off this button,
					// and subtracting 2 from a mask of 1 would clamp to 0 and clear player one's
					// bit.
					int maskResult = ((int)m_PlayerOnCase[oldButton] >> ((m_Player2 - 1)) & 1);
					if(maskResult != 0)
					{
						m_PlayerOnCase[oldButton] = Mathf.Clamp((int)m_PlayerOnCase[oldButton] - m_Player2, 0, int.MaxValue);
					}
				}
				// Unlike in player one's method, the new button's entry is not created here, so it
				// has to come from InitializeHashtables or ResetGui.
				m_PlayerOnCase[buttonSelected.transform] = (int)m_PlayerOnCase[buttonSelected.transform] + m_Player2;

				m_OldButtons[1] = buttonSelected.transform;
				m_TeamTwoButtonSelected = buttonSelected;

				// Offset to the right of player one's icon so both icons stay visible on a shared
				// button.
				m_PlayerTwoIcon.transform.position = buttonSelected.transform.position + new Vector3(0.2f, -1.2f, -0.01f);
				if(GetScrollLists().Contains(buttonSelected))
				{
					m_PlayerTwoIcon.transform.position += new Vector3(0f, 25f, 0f);
				}
			
				UpdateTeamSprites();
				UpdateTeamName(m_Player2, buttonSelected);
				SetStatsIconColors(buttonSelected.name, 1);
			}
		}

		private void InitializeTeamStats()
		{
			// Every row starts as four zeros, so a team that is not listed here shows SkillDown on
			// all stats. The rows reach WarCaps, the last team listed.
			for(int i = 0; i < m_AvatarStats.Length; i++)
			{
				m_AvatarStats[i] = new float[4];
			}
			// Columns follow m_StatsIconsOrder: Cleanliness, Defense, Attack, MoveEasiness.
			m_AvatarStats[(int)ETeam.FatherAndSon]  = new float[4]{ m_BadStatValue    , m_BadStatValue    , m_BadStatValue    , m_BadStatValue };
			m_AvatarStats[(int)ETeam.MixedTeam]     = new float[4]{ m_NeutralStatValue, m_NeutralStatValue, m_NeutralStatValue, m_NeutralStatValue };
			m_AvatarStats[(int)ETeam.RollingPlayers]= new float[4]{ m_BadStatValue    , m_GoodStatValue   , m_NeutralStatValue, m_BadStatValue };
			m_AvatarStats[(int)ETeam.Rookies]       = new float[4]{ m_NeutralStatValue, m_BadStatValue    , m_BadStatValue    , m_GoodStatValue };
			m_AvatarStats[(int)ETeam.Shorties]      = new float[4]{ m_GoodStatValue   , m_GoodStatValue   , m_NeutralStatValue, m_BadStatValue };
			m_AvatarStats[(int)ETeam.Ultimate]      = new float[4]{ m_NeutralStatValue, m_BadStatValue    , m_GoodStatValue   , m_GoodStatValue };
			m_AvatarStats[(int)ETeam.Losers]        = new float[4]{ m_BadStatValue    , m_GoodStatValue   , m_BadStatValue    , m_GoodStatValue };
			m_AvatarStats[(int)ETeam.Vegetables]    = new float[4]{ m_BadStatValue    , m_GoodStatValue   , m_GoodStatValue   , m_BadStatValue };
			m_AvatarStats[(int)ETeam.PanYQueso]     = new float[4]{ m_GoodStatValue   , m_GoodStatValue   , m_GoodStatValue   , m_GoodStatValue };
			m_AvatarStats[(int)ETeam.WarCaps]       = new float[4]{ m_GoodStatValue   , m_BadStatValue    , m_BadStatValue    , m_GoodStatValue };	
		}

		public override void Enter()
		{
			// ResetGui must run before InitPlayers: it zeroes the masks and selections, and
			// InitPlayers then re-seeds the Arrow marks and places player two's cursor. Each label
			// reads TeamLogo followed by the player number.
			ResetGui();
			if(m_ScreenPrefab != null)
			{
				InitPlayers();
				Color gradientTop = new Color(1.0f, 0.5f, 0.0f);
				SetText(m_PlayerOneIcon.GetComponent<tk2dTextMesh>(), localization.GetLocalizedText("TeamLogo") + m_Player1, gradientTop);
				SetText(m_PlayerTwoIcon.GetComponent<tk2dTextMesh>(), localization.GetLocalizedText("TeamLogo") + m_Player2, gradientTop);
			}
			m_MovingNextState = false;
			base.Enter();
			if(m_FooterForeground == null) { m_FooterForeground = new FooterLegendSelectTeam(); }
			m_GuiFSM.ActivateState(m_FooterForeground);

			// Game mode is read again on every entry; IsFoosballGame and LoadSelectedFieldFromSave
			// depend on it.
			m_GameMode = DebugComponent_Game.GameMode;
			m_SelectFieldStep = 3;
			GameObject go = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, "Button_ScrollingFields", false);
			if(go.IsValid("Button_ScrollingFields"))
			{
				ScrollingListScript sls = go.GetComponent<ScrollingListScript>();
				if(sls != null)
				{
					// m_SelectFieldStep was set to 3 just above, so the first branch runs. Both
					// branches lock the field arrows outside Foosball and PanYQueso, and otherwise
					// unlock and select the list.
					if(m_SelectFieldStep == 3)
					{
						if(!this.IsFoosballGame()) { sls.ForceLockArrows(); }
						else
						{
							sls.ForceUnLockArrows();
							sls.Select();
						}
					}
					else
					{
						if(!this.IsFoosballGame()) { sls.ForceLockArrows(); }
						else
						{
							sls.ForceUnLockArrows();
							sls.Select();
						}
					}
				}
			}
		}

		/// <summary>
		/// Restarts and shows the background movie that OnFirstUpdate stopped, then hides both
		/// stats panels and posing sprites before the base exit.
		/// </summary>
		public override void Exit()
		{
			// recuperacion del backgound movie
			GameObject background = ((Sports.View.GuiView)m_GuiFSM.ViewFSM.CurrentState).BackGround;
			if(background != null)
			{
				MoviePlayer movie = background.GetComponentInChildren<MoviePlayer>();
				if(movie != null)
				{
					movie.PlayMovie();
					movie.renderer.enabled = true;
				}
			}

			SetStatsIconColors("Button_TeamStripped", m_Player1 - 1, false);
			SetStatsIconColors("Button_TeamStripped", m_Player2 - 1, false);
			SetPosingTeam(string.Empty, 0);
			SetPosingTeam(string.Empty, 1);
			base.Exit();
			if(m_FooterForeground != null) { m_FooterForeground.Exit(); }
		}

		/// <summary>
		/// Clears all cursor masks, confirmations and remembered buttons, then hides both stats
		/// panels and posing sprites. It is called from Enter, and in story mode just before the
		/// transition.
		/// </summary>
		private void ResetGui()
		{
			List<Transform> list = GetNavigableItems();
			foreach(Transform item in list)
			{
				m_PlayerOnCase[item] = 0;
				m_OldCases[item] = 0;
			}
			m_TeamSelected[0] = false; 
			m_TeamSelected[1] = false;
			m_OldButtons[0] = null;
			m_OldButtons[1] = null;
			m_LastButtonSelected = null;
			m_TeamTwoButtonSelected = null;
			SetStatsIconColors("Button_TeamStripped", m_Player1 - 1, false);
			SetStatsIconColors("Button_TeamStripped", m_Player2 - 1, false);
			SetPosingTeam(string.Empty, 0);
			SetPosingTeam(string.Empty, 1);
		}

		public override void OnDelete()
		{
			base.OnDelete ();
		}

		/// <summary>
		/// Callback given to ScreenFader.StartFade in Update; it runs the transition and then lets
		/// Update start a fade again.
		/// </summary>
		private void FadeAction()
		{
			MoveToNextState(true);
			m_WaitEndOfCoroutine = false;
		}

		/// <summary>
		/// On the first update the field list arrows are locked or unlocked by game mode, as in
		/// Enter. The background movie is stopped and hidden while this screen shows.
		/// </summary>
		protected override void OnFirstUpdate()
		{
			base.OnFirstUpdate();
			GameObject go = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, "Button_ScrollingFields", false);
			if(go.IsValid("Button_ScrollingFields"))
			{
				ScrollingListScript sls = go.GetComponent<ScrollingListScript>();
				if(sls != null)
				{
					if(!this.IsFoosballGame()) { sls.ForceLockArrows(); }
					else
					{
						sls.ForceUnLockArrows();
						sls.Select();
					}
				}
			}
			
			// desactivacion del background movie
			GameObject background = ((Sports.View.GuiView)m_GuiFSM.ViewFSM.CurrentState).BackGround;
			if(background != null)
			{
				MoviePlayer movie = background.GetComponentInChildren<MoviePlayer>();
				if(movie != null)
				{
					movie.StopMovie();
					movie.renderer.enabled = false;
				}
			}	
		}

		/// <summary>
		/// While m_SelectFieldStep is 2, focus is kept on the field list; otherwise focus returns
		/// to player one's last button. Once both teams are confirmed, or at once in story mode, it
		/// waits m_TimeAfter_Selection seconds. It then moves on, or, if the chosen field is
		/// locked, opens a popup and drops the step to 2.
		/// </summary>
		public override void Update()
		{
			base.Update();
		
			GameObject go = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, "Button_ScrollingFields", false);
			if(go != null)
			{
				if(m_SelectFieldStep == 2)
				{
					// Focus is pulled back to the field list on any frame it has moved away while
					// this state is current.
					if(m_GuiFSM.GetCurrentState() == this && (m_GuiFSM.CurrentButton != go))
					{	
						m_GuiFSM.CurrentButton = go;
						GetScrollLists().Add(go);
						EnableAllowedControllers();
						ScrollingListScript sls = go.GetComponent<ScrollingListScript>();
		
						if(sls != null)
						{	
							sls.Select();
						}
					}
				}
				else
				{
					if(m_GuiFSM.CurrentButton == go)
					{	
						m_GuiFSM.CurrentButton = m_LastButtonSelected;
					}
				}
			}
		
			// && binds tighter than ||, so this reads as story mode, or both teams confirmed.
			if(m_IsStoryMode || m_TeamSelected[0] && m_TeamSelected[1])
			{
				m_Timer += Time.deltaTime;
				// Example: with both teams confirmed, this branch first runs on the frame where
				// m_Timer exceeds 1.0 s, and m_WaitEndOfCoroutine then blocks repeats while the
				// fade runs.
				if(m_Timer > m_TimeAfter_Selection && !m_WaitEndOfCoroutine)
				{
					if(m_IsStoryMode)
					{
						// Story mode skips the field lock check and the fade.
						ResetGui();
						MoveToNextState(true);
					}
					else
					{	
						if(m_SelectFieldStep >= 3)
						{
							bool prevAsked;
							// prevAsked chooses between the shop popup and the locked-item
							// information popup.
							if(!m_LockTableManager.IsFieldLocked(GetSelectedField(), out prevAsked))
							{	
								m_MovingNextState = true;
								m_WaitEndOfCoroutine = true;
								MonoBehaviourPersistantSingleton<ScreenFader>.Instance.StartFade(ScreenFader.EFade.FadeIn, FadeAction);
							}
							else
							{
								if(prevAsked)
								{
									m_GuiFSM.ActivateStateAsPopup(new GuiGoToShopPopUp("DemoGoToShop", string.Empty), this);			
								}
								else
								{
									m_GuiFSM.ActivateStateAsPopup(new GuiInformationPopup("LockedItem", string.Empty), this);
								}
								// Dropping to 2 makes the block above force focus onto the field
								// list, and ValidParameters raises it back to 3. m_Timer is not
								// reset, so the lock check runs again on the first frame after
								// that.
								m_SelectFieldStep = 2;
							}
						}
					}
					return;
				}
			}
			else
			{
				m_Timer = 0;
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
		
		/// <summary>
		/// All controllers are disabled while a button is held, and ButtonUp enables the allowed
		/// ones again. A press on a navigable item moves player one's cursor there while player one
		/// has no team, or else player two's while player two has none.
		/// </summary>
		protected override void GuiState_ButtonDownEvent(MenuButton source)
		{
			List<Transform> list = GetNavigableItems();

			m_GuiManager.DisableAllControllers();	
			if(!m_TeamSelected[m_Player1 - 1])
			{
				if(list.Contains(source.transform))
				{
					SetCurrentNavigableItemSelectedAs(source.gameObject);
				}
			}
			else
			{
				if(!m_TeamSelected[m_Player2 - 1])
				{
					if(list.Contains(source.transform))
					{
						m_GuiManager.EnabledMainControllerOnly();
						SetTeamTwoButtonSelectedAs(source.gameObject);
					}
				}
			}
		}

		protected override void GuiState_ButtonUpEvent(MenuButton source)
		{
			EnableAllowedControllers();
		}

		protected override void GuiState_ButtonPressedEvent(MenuButton source)
		{
		}
		
		/// <summary>
		/// Outside story mode only the playing controllers are enabled; in story mode nothing
		/// changes.
		/// </summary>
		public override void EnableAllowedControllers()
		{
			if(!m_IsStoryMode)
			{
				m_GuiManager.EnablePlayingControllersOnly();
			}
		}

		/// <summary>
		/// Reads TeamPlayerCount, an int[2] of players per side, and sets the player order. With
		/// both sides filled, player one is 1 and player two's cursor is placed. With only side two
		/// filled, e.g. {0, 1}, the numbers become 2 and 1 and the icon and stats arrays are
		/// swapped. The lone player then drives the right-hand icon, stats, posing sprite and
		/// Team2Name. Otherwise the order is 1 and 2.
		/// </summary>
		protected void InitPlayers()
		{
			InitializeHashtables();
			int[] playerData = new int[2];
			object item = null;
			s_ExchangeTable = Sports.View.View.GetExchangeTable;
			s_ExchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.TeamPlayerCount, ref item);
			// The as-cast gives null when the element is not an int[], and playerData[0] then
			// throws.
			playerData = item as int[];

			if(playerData[0] > 0 && playerData[1] > 0)
			{
				// The swap happens only when an earlier entry left the order reversed, so the
				// arrays keep matching m_Player1 across repeated entries.
				if(m_Player1 == 2)
				{
					GameObject go = m_PlayerOneIcon;
					m_PlayerOneIcon = m_PlayerTwoIcon;
					m_PlayerTwoIcon = go;
				
					tk2dSprite[] tk2ds = m_TeamStatsIcons[0];
					m_TeamStatsIcons[0] = m_TeamStatsIcons[1];
					m_TeamStatsIcons[1] = tk2ds;
					tk2ds = m_TeamStatsArrowIcons[0];
					m_TeamStatsArrowIcons[0] = m_TeamStatsArrowIcons[1];
					m_TeamStatsArrowIcons[1] = tk2ds;
				}
				m_Player1 = 1;
				m_Player2 = 2;
				SetTeamTwoButtonSelected();
			}
			else if(playerData[0] == 0 && playerData[1] > 0)
			{
				if(m_Player2 == 2)
				{
					GameObject go = m_PlayerOneIcon;
					m_PlayerOneIcon = m_PlayerTwoIcon;
					m_PlayerTwoIcon = go;

					tk2dSprite[] tk2ds = m_TeamStatsIcons[0];
					m_TeamStatsIcons[0] = m_TeamStatsIcons[1];
					m_TeamStatsIcons[1] = tk2ds;
					tk2ds = m_TeamStatsArrowIcons[0];
					m_TeamStatsArrowIcons[0] = m_TeamStatsArrowIcons[1];
					m_TeamStatsArrowIcons[1] = tk2ds;
				}
				m_Player1 = 2;
				m_Player2 = 1;
				// In single-side play player two's icon is moved to z -1000.
				m_PlayerTwoIcon.transform.position = new Vector3(0f,0f,-1000.0f);
			}
			else
			{
				if(m_Player1 == 2)
				{
					GameObject go = m_PlayerOneIcon;
					m_PlayerOneIcon = m_PlayerTwoIcon;
					m_PlayerTwoIcon = go;

					tk2dSprite[] tk2ds = m_TeamStatsIcons[0];
					m_TeamStatsIcons[0] = m_TeamStatsIcons[1];
					m_TeamStatsIcons[1] = tk2ds;
					tk2ds = m_TeamStatsArrowIcons[0];
					m_TeamStatsArrowIcons[0] = m_TeamStatsArrowIcons[1];
					m_TeamStatsArrowIcons[1] = tk2ds;
				}
				m_Player1 = 1;
				m_Player2 = 2;
				m_PlayerTwoIcon.transform.position = new Vector3(0f,0f,-1000.0f);
			}

			SetStatsIconColors("Button_TeamStripped", m_Player1 - 1, false);
			SetStatsIconColors("Button_TeamStripped", m_Player2 - 1, false);

			// With either side empty, the second player's name label shows NoTeamSelected.
			if(playerData[0] <= 0 || playerData[1] <= 0)
			{
				GameObject go = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, "Team" + m_Player2 + "Name", false);
				if(go != null)
				{
					tk2dTextMesh tm = go.GetComponent<tk2dTextMesh>();
					tm.text = localization.GetLocalizedText("NoTeamSelected");
					// maxChars is set to the text length so the whole localized text fits.
					tm.maxChars = tm.text.Length;
					tm.Commit();
				}
			}

			UpdateTeamSprites();
		}

		/// <summary>
		/// The screen prefab is loaded and its widgets looked up only outside story mode. Index 0
		/// gets LeftTeamPanel and LeftTeamPosing, and index 1 the right ones. Each stats icon's
		/// Arrow child and each posing sprite's LockTeam child are found by name, and the lock
		/// overlays start hidden.
		/// </summary>
		protected override void LoadPrefab() 
		{
			if(!m_IsStoryMode)
			{
   		    	base.LoadPrefab();
				if(m_ScreenPrefab != null)
				{
					m_PlayerOneIcon = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, "PlayerOneIcon", false);
					m_PlayerTwoIcon = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, "PlayerTwoIcon", false);

					m_TeamStatsIcons[0] = new tk2dSprite[4];
					m_TeamStatsIcons[1] = new tk2dSprite[4];

					m_TeamStatsArrowIcons[0] = new tk2dSprite[4];
					m_TeamStatsArrowIcons[1] = new tk2dSprite[4];

					for(int j = 0; j < 2; j++)
					{
						string parentName = (j == 0) ? "LeftTeamPanel" : "RightTeamPanel";
						GameObject teamPanel = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, parentName, false);
						if(teamPanel != null)
						{
							for(int i = 0; i < 4; i++)
							{
								GameObject go = JalbeVio.Finder.FindGameObject(teamPanel, m_StatsIconsOrder[i], false);
								if(go != null)
								{
									m_TeamStatsIcons[j][i] = go.GetComponent<tk2dSprite>();
									Transform arrow = m_TeamStatsIcons[j][i].transform.FindChild("Arrow");
									if(arrow != null)
									{
										m_TeamStatsArrowIcons[j][i] = arrow.GetComponent<tk2dSprite>();
									}
								}
							}
						}	
					}

					GameObject posing = null;
					posing = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, "LeftTeamPosing", false);
					if(posing != null)
					{
						m_PosingSprite[0] = posing.GetComponent<tk2dSprite>();
						Transform posingLock = m_PosingSprite[0].transform.FindChild("LockTeam");
						if(posingLock != null)
						{
							m_LockPosingSprite[0] = posingLock.GetComponent<tk2dSprite>();
							m_LockPosingSprite[0].renderer.enabled = false;
						}
					}

					posing = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, "RightTeamPosing", false);
					if(posing != null)
					{
						m_PosingSprite[1] = posing.GetComponent<tk2dSprite>();
						Transform posingLock = m_PosingSprite[1].transform.FindChild("LockTeam");
						if(posingLock != null)
						{
							m_LockPosingSprite[1] = posingLock.GetComponent<tk2dSprite>();
							m_LockPosingSprite[1].renderer.enabled = false;
						}
					}
				}
			}
		}

		protected override void ReplaceScreenElementsToRatio()
		{
		}
		
		#region NAVIGATOR & SELECTION METHODS
		/// <summary>
		/// Confirming from the field list after a locked field (step 2) moves the step to 3, which
		/// lets Update retry the transition; the selected field is cached either way.
		/// </summary>
		public override bool ValidParameters()
		{
			if(m_SelectFieldStep == 2)
			{
				m_SelectFieldStep += 1;
			}
			bool ret = base.ValidParameters();
			m_CurrentField = GetSelectedField();
			return ret;
		}

		/// <summary>
		/// Only the field is restored from save here.
		/// </summary>
		protected override void LoadItemsFromSave()
		{
			LoadSelectedFieldFromSave();
		}

		/// <summary>
		/// Greys out locked teams and fields and sets each team button's message. It scans every
		/// button and every object whose name contains _Field_.
		/// </summary>
		protected override void LockItems()
		{
			List<GameObject> buttons = new List<GameObject>(GetButtons());
			foreach(GameObject button in buttons)
			{
				LockButtonTeam(button, Gui.GuiSelectTeam.c_TeamNamePrefix);	
			}
			GameObject[] fields = JalbeVio.Finder.FindGameObjectsC(m_ScreenPrefab, "_Field_");
			if(fields != null)
			{
				foreach(GameObject field in fields)
				{
					LockButtonField(field);
				}
			}
		}

		/// <summary>
		/// In story mode no cursor is placed. When the base selection succeeds and player one has
		/// not confirmed, player one's icon follows the FSM's current button. When it fails, an
		/// unconfirmed player one's icon goes to the origin.
		/// </summary>
		public override bool SetCurrentNavigableItemSelected()
		{
			if(m_IsStoryMode) { return false; }
			if(base.SetCurrentNavigableItemSelected() && !m_TeamSelected[0])
			{
				m_PlayerOneIcon.transform.position = m_GuiFSM.CurrentButton.transform.position + new Vector3(-1.1f, -1.2f, -0.01f);
				return true;
			}
			if(!m_TeamSelected[0])
			{
				m_PlayerOneIcon.transform.position = Vector3.zero;
			}
			return false;
		}

		public override void SetCurrentNavigableItemSelectedAs(GameObject buttonSelected)
		{
			SetCurrentButtonForPlayer1(buttonSelected);
		}

		/// <summary>
		/// Places player two's cursor on the top-right navigable item when it has none yet; it
		/// returns false if a cursor already exists or there are no items. The first item is the
		/// starting reference, and any item higher up, or level but further right, replaces the
		/// best so far. Example: items at (0,0), (2,1) and (3,1) end on (3,1).
		/// </summary>
		public bool SetTeamTwoButtonSelected()
		{
			List<Transform> list = new List<Transform>(GetNavigableItems());
			if(list.Count > 0)
			{
				if(m_TeamTwoButtonSelected != null) { return false; }

				SetTeamTwoButtonSelectedAs(list[0].gameObject);
				if(m_TeamTwoButtonSelected != null)
				{
					m_PlayerTwoIcon.transform.position = m_TeamTwoButtonSelected.transform.position + new Vector3(0.2f, -1.2f, -0.01f);

					// look for the top right item
					GameObject topRightButton = null;
					foreach(Transform item in list)
					{
						Vector3 reference = (topRightButton != null) ? topRightButton.transform.position : m_TeamTwoButtonSelected.transform.position;
						if(item.gameObject != null)
						{
							if(item.position.y > reference.y)
							{
								topRightButton = item.gameObject;
							}
							else if(item.position.y == reference.y && item.position.x > reference.x)
							{
								topRightButton = item.gameObject;
							}
						}
					}
					if(topRightButton != null)
					{
						// The cursor is set twice, first on list[0] and then here, and the mask
						// bookkeeping takes its bit off list[0]. If no item beats the first, the
						// cursor stays on it.
						SetTeamTwoButtonSelectedAs(topRightButton);
					}
				}
				UpdateTeamName(m_Player2, m_TeamTwoButtonSelected);
				return true;
			}

			// With no navigable items, an existing player two icon is moved to z -1000 and the
			// cursor cleared.
			Logger.Log("Gui", "State: SetTeamTwoButtonSelected: Trying to acces to none button");
			if(m_TeamTwoButtonSelected != null)
			{
				m_PlayerTwoIcon.transform.position = new Vector3(0f, 0f, -1000.0f);
			}
			m_TeamTwoButtonSelected = null;
			return false;
		}

		public void SetTeamTwoButtonSelectedAs(GameObject buttonSelected)
		{
			SetCurrentButtonForPlayer2(buttonSelected);
		}

		/// <summary>
		/// Moves player two's cursor to the nearest item, by 3D distance, whose y is strictly
		/// greater; if there is none it stays. A missing cursor is placed first, and the base
		/// CheckMoveAuthorization can stop the move.
		/// </summary>
		public void GetNextTeamTwoButtonUp()
		{
			if(m_TeamTwoButtonSelected == null) { SetTeamTwoButtonSelected(); }
			if(m_TeamTwoButtonSelected == null)
			{
				Logger.Log("Gui", "State: GetNextButtonUp: Trying to acces to none button");
				return;
			}
			if(CheckMoveAuthorization(m_TeamTwoButtonSelected)) { return; }

			Vector3 currentPosition = m_TeamTwoButtonSelected.transform.position;
			float minDistance = -1f;
			GameObject nextButton = null;
			List<Transform> list = new List<Transform>(GetNavigableItems());
			foreach(Transform item in list)
			{
				if(item.gameObject != null && item.position.y > currentPosition.y)
				{
					float distance = Vector3.Distance(item.position, currentPosition);
					if(minDistance < 0f || distance < minDistance)
					{
						minDistance = distance;
						nextButton = item.gameObject;
					}
				}
			}
			if(nextButton != null)
			{
				SetTeamTwoButtonSelectedAs(nextButton);
			}
		}

		/// <summary>
		/// Same search as GetNextTeamTwoButtonUp, for items strictly below.
		/// </summary>
		public void GetNextTeamTwoButtonDown()
		{
			if(m_TeamTwoButtonSelected == null) { SetTeamTwoButtonSelected(); }
			if(m_TeamTwoButtonSelected == null)
			{
				Logger.Log("Gui", "State: GetNextButtonDown: Trying to acces to none button");
				return;
			}
			if(CheckMoveAuthorization(m_TeamTwoButtonSelected)) { return; }

			Vector3 currentPosition = m_TeamTwoButtonSelected.transform.position;
			float minDistance = -1f;
			GameObject nextButton = null;
			List<Transform> list = new List<Transform>(GetNavigableItems());
			foreach(Transform item in list)
			{
				if(item.gameObject != null && item.position.y < currentPosition.y)
				{
					float distance = Vector3.Distance(item.position, currentPosition);
					if(minDistance < 0f || distance < minDistance)
					{
						minDistance = distance;
						nextButton = item.gameObject;
					}
				}
			}
			if(nextButton != null)
			{
				SetTeamTwoButtonSelectedAs(nextButton);
			}
		}

		/// <summary>
		/// If the FSM's current button is a scroll arrow, focus is redirected to the arrow's
		/// target, and a focused scrolling list steps to its previous item instead of moving the
		/// cursor. Otherwise it picks the nearest item whose direction has a dot product below -0.8
		/// with the right vector, roughly within 37 degrees of straight left.
		/// </summary>
		public void GetNextTeamTwoButtonLeft()
		{
			if(m_TeamTwoButtonSelected == null) { SetTeamTwoButtonSelected(); }
			if(m_TeamTwoButtonSelected == null)
			{
				Logger.Log("Gui", "State: GetNextButtonLeft: Trying to acces to none button");
				return;
			}
			if(CheckMoveAuthorization(m_TeamTwoButtonSelected)) { return; }

			MenuButton menuButton = m_GuiFSM.CurrentButton.GetComponent<MenuButton>();
			if(m_GuiFSM.CurrentButton.name == "Button_ScrollLeft" || m_GuiFSM.CurrentButton.name == "Button_ScrollRight")
			{
				if(menuButton != null && menuButton.targetObject != null)
				{
					m_GuiFSM.CurrentButton = menuButton.targetObject;
				}
			}
			if(GetScrollLists().Contains(m_GuiFSM.CurrentButton))
			{
				ScrollingListScript sls = m_GuiFSM.CurrentButton.GetComponent<ScrollingListScript>();
				if(sls != null)
				{
					sls.ChangeToPreviousItem();
					return;
				}
				Logger.Log("Warning", "State(" + m_Name + "): GetNextButtonLeft: Slider Error");
			}

			Vector3 currentPosition = m_TeamTwoButtonSelected.transform.position;
			float minDistance = -1f;
			GameObject nextButton = null;
			List<Transform> list = new List<Transform>(GetNavigableItems());
			foreach(Transform item in list)
			{
				if(item.gameObject != null)
				{
					// Example: an item 3 left and 1 up normalizes to about (-0.95, 0.32), dot
					// -0.95, so it counts; an item 1 left and 1 up gives -0.71 and does not.
					Vector2 direction = new Vector2(item.position.x, item.position.y) - new Vector2(currentPosition.x, currentPosition.y);
					direction = UnityEngineExtensions.NormalizedSafe(direction);
					float alignment = Vector2.Dot(direction, Vector2.right);
					if(alignment < -0.8f && item.position.x < currentPosition.x)
					{
						float distance = Vector3.Distance(item.position, currentPosition);
						if(minDistance < 0f || distance < minDistance)
						{
							minDistance = distance;
							nextButton = item.gameObject;
						}
					}
				}
			}
			if(nextButton != null)
			{
				SetTeamTwoButtonSelectedAs(nextButton);
			}
		}

		/// <summary>
		/// Mirror of the left move: a focused scroll list steps to its next item, and a team button
		/// needs a dot product above 0.8 with the right vector and a larger x.
		/// </summary>
		public void GetNextTeamTwoButtonRight()
		{
			if(m_TeamTwoButtonSelected == null) { SetTeamTwoButtonSelected(); }
			if(m_TeamTwoButtonSelected == null)
			{
				Logger.Log("Gui", "State: GetNextButtonRight: Trying to acces to none button");
				return;
			}
			if(CheckMoveAuthorization(m_TeamTwoButtonSelected)) { return; }

			MenuButton menuButton = m_GuiFSM.CurrentButton.GetComponent<MenuButton>();
			if(m_GuiFSM.CurrentButton.name == "Button_ScrollLeft" || m_GuiFSM.CurrentButton.name == "Button_ScrollRight")
			{
				if(menuButton != null && menuButton.targetObject != null)
				{
					m_GuiFSM.CurrentButton = menuButton.targetObject;
				}
			}
			if(GetScrollLists().Contains(m_GuiFSM.CurrentButton))
			{
				ScrollingListScript sls = m_GuiFSM.CurrentButton.GetComponent<ScrollingListScript>();
				if(sls != null)
				{
					sls.ChangeToNextItem();
					return;
				}
				Logger.Log("Warning", "State(" + m_Name + "): GetNextButtonLeft: Slider Error");
			}

			Vector3 currentPosition = m_TeamTwoButtonSelected.transform.position;
			float minDistance = -1f;
			GameObject nextButton = null;
			List<Transform> list = new List<Transform>(GetNavigableItems());
			foreach(Transform item in list)
			{
				if(item.gameObject != null)
				{
					Vector2 direction = new Vector2(item.position.x, item.position.y) - new Vector2(currentPosition.x, currentPosition.y);
					direction = UnityEngineExtensions.NormalizedSafe(direction);
					float alignment = Vector2.Dot(direction, Vector2.right);
					if(alignment > 0.8f && item.position.x > currentPosition.x)
					{
						float distance = Vector3.Distance(item.position, currentPosition);
						if(minDistance < 0f || distance < minDistance)
						{
							minDistance = distance;
							nextButton = item.gameObject;
						}
					}
				}
			}
			if(nextButton != null)
			{
				SetTeamTwoButtonSelectedAs(nextButton);
			}
		}

		/// <summary>
		/// Foosball and PanYQueso both count here; other modes keep the field arrows locked and
		/// ignore the bumper buttons.
		/// </summary>
		private bool IsFoosballGame()
		{
			return (m_GameMode == EGameMode.Foosball || m_GameMode == EGameMode.PanYQueso);
		}

		/// <summary>
		/// Returns whether the team on this button is locked. The name must start with the prefix,
		/// which is removed; e.g. Button_TeamRookies gives Rookies. If the rest is not a defined
		/// ETeam (case sensitive), the button is left unchanged.
		/// </summary>
		private bool LockButtonTeam(GameObject teamButton, string buttonKey)
		{
			bool ret = false;
			if(teamButton.name.Contains(buttonKey))
			{
				string teamButtonName = teamButton.name.Remove(0, buttonKey.Length);
				if(Enum.IsDefined(typeof (ETeam), teamButtonName))
				{
					ETeam teamButtonValue = (ETeam)Enum.Parse(typeof (ETeam), teamButtonName);
					MenuButton menuButton = teamButton.GetComponent<MenuButton>();
					if(menuButton != null)
					{
						bool prevAsked;
						if(m_LockTableManager.IsTeamLocked(teamButtonValue, out prevAsked))
						{
							ret = true;
							// Locked: every sprite whose name lacks Lock is tinted 0.35 grey and
							// every Lock sprite is shown.
							tk2dSprite[] sprites = menuButton.GetComponentsInChildren<tk2dSprite>();
							foreach(tk2dSprite sprite in sprites)
							{
								if(!sprite.name.Contains("Lock")) { sprite.color = new Color(0.35f, 0.35f, 0.35f, 1.0f); }
								else {sprite.renderer.enabled = true;}
							}
							
							// prevAsked picks the popup message, as in Update's field check.
							if(prevAsked)
							{
								menuButton.messageName = "GoToShopPopUp";
							}
							else
							{
								menuButton.messageName = "ShouldBeUnlockPopUp";
							}
						}
						else
						{
							ret = false;
							tk2dSprite[] sprites = menuButton.GetComponentsInChildren<tk2dSprite>();
							foreach(tk2dSprite sprite in sprites)
							{
								if(!sprite.name.Contains("Lock")) { sprite.color = Color.white; }
								else {sprite.renderer.enabled = false;}
							}
							
							// Unlocked buttons send SetTeam plus the team name, e.g.
							// SetTeamRookies.
							menuButton.messageName = "SetTeam" + teamButton.name.Substring(buttonKey.Length);
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Field objects carry their ETeam after the last underscore; e.g. a name ending in
		/// _Field_Rookies gives Rookies, and a last part that is not an ETeam makes Enum.Parse
		/// throw. Locked fields are tinted and show their Lock sprites as team buttons do, but
		/// their messages are not changed.
		/// </summary>
		private bool LockButtonField(GameObject field)
		{
			bool ret = false;
			string[] split = field.name.Split('_');
			string fieldName = split[split.Length - 1];
			ETeam fieldValue = (ETeam)Enum.Parse(typeof (ETeam), fieldName);
			bool prevAsked;
			
			if(m_LockTableManager.IsFieldLocked(fieldValue, out prevAsked))
			{
				ret = true;
				tk2dSprite[] sprites = field.GetComponentsInChildren<tk2dSprite>();
				foreach(tk2dSprite sprite in sprites)
				{
					if(!sprite.name.Contains("Lock")) { sprite.color = new Color(0.35f, 0.35f, 0.35f, 1.0f); }
					else {sprite.renderer.enabled = true;}
				}
			}
			else
			{
				ret = false;
				tk2dSprite[] sprites = field.GetComponentsInChildren<tk2dSprite>();
				foreach(tk2dSprite sprite in sprites)
				{
					if(!sprite.name.Contains("Lock")) { sprite.color = Color.white; }
					else {sprite.renderer.enabled = false;}
				}
			}
			return ret;
		}

		/// <summary>
		/// Scales the first tk2dSprite under the button's TeamCaptainIcon child: 1.1 for occupied
		/// buttons, 1 for empty ones.
		/// </summary>
		private void ScaleCaptainIcon(GameObject currentButton, float scale)
		{
			GameObject obj = JalbeVio.Finder.FindGameObject(currentButton, "TeamCaptainIcon", false);
			if(obj != null)
			{
				tk2dSprite tk2d = obj.GetComponentInChildren<tk2dSprite>();
				if(tk2d != null)
				{
					tk2d.transform.localScale = Vector3.one * scale;
				}
			}
		}

		/// <summary>
		/// teamIndex is a player number, 1 or 2, which picks Team1Name or Team2Name and posing slot
		/// teamIndex - 1. With no saveName (null or empty), label and pose come from the second
		/// underscore part of the button name, e.g. TeamRookies, localized. A non-empty saveName is
		/// shown as is, with the Stripped pose.
		/// </summary>
		private void UpdateTeamName(int teamIndex, GameObject button, object saveName)
		{
			GameObject teamN = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, "Team" + teamIndex + "Name", false);
			if(teamN != null)
			{
				string intName = string.Empty;
				if(saveName != null) { intName = saveName.ToString(); }
				if(intName == string.Empty)
				{
					string teamName = button.name;
					string[] split = teamName.Split('_');
					teamName = (split.Length > 1) ? split[1] : split[0];
					SetPosingTeam(teamName, teamIndex - 1);
					// SetPosingTeam swaps a locked team to the random pose. A random pose on a
					// button that is neither Random nor FromSave therefore means the team is
					// locked, and the label says so.
					if(m_PosingSprite[teamIndex - 1].GetCurrentSpriteDef().name == "Posing_TeamRandom" && teamName != "TeamRandom" && teamName != "TeamFromSave")
					{
						teamName = "TeamSelectedLocked";
					}
					tk2dTextMesh tk2dTeamN = teamN.GetComponent<tk2dTextMesh>();
					SetText(tk2dTeamN, localization.GetLocalizedText(teamName));
				}
				else
				{
					tk2dTextMesh tk2dTeamN = teamN.GetComponent<tk2dTextMesh>();
					SetPosingTeam("TeamStripped", teamIndex - 1);
					SetText(tk2dTeamN, intName);
				}
			}
		}

		private void UpdateTeamName(int teamIndex, GameObject button)
		{
			UpdateTeamName(teamIndex, button, null);
		}

		/// <summary>
		/// Reads the field from the scrolling list's main item. The third underscore-separated part
		/// of its name must be a defined ETeam; otherwise Ultimate is returned and an error logged.
		/// A name with fewer than three parts makes the index throw.
		/// </summary>
		private ETeam GetSelectedField()
		{
			ETeam ret = ETeam.Ultimate;
			bool error = true;
			GameObject go = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, "Button_ScrollingFields", false);
			if(go.IsValid ("Button_ScrollingFields"))
			{
				GameObject scrollItem = go.GetComponent<ScrollingListScript>().MainItem;
				if(scrollItem != null)
				{
					string name = scrollItem.name.Split('_')[2];
					
					if(Enum.IsDefined(typeof (ETeam), name))
					{
						ret = (ETeam)Enum.Parse(typeof (ETeam), name);
						error = false;
					}
				}
			}
			if(error) { Logger.Log("Error", "field no set, default value used"); }
			return ret;
		}

		/// <summary>
		/// Writes free-play options: the selected field, handicap 0, ValueToReach0 and
		/// ValueToReach1 from the save, and difficulty. With setDifficulty, the value is the Game
		/// config property Difficulty_ plus the saved difficulty's name, written with the enum.
		/// Without it, only Medium is written as the enum. The table is saved through the view FSM
		/// and published back to View.
		/// </summary>
		private void ApplyOptionsSettings(bool setDifficulty)
		{
			m_CurrentField = GetSelectedField();

			int[] valueToReach = new int[2];
			for(int i = 0; i < 2; i++) 
			{
				valueToReach[i] = (int)m_SaveManager.GetValue("ValueToReach" + i);
			}

			// set options data to the exchange table

			ETeam field = m_CurrentField;
			s_ExchangeTable = Sports.View.View.GetExchangeTable;
			
			s_ExchangeTable.AddElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.Field, field);
			s_ExchangeTable.AddElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.Handicap, 0);
			s_ExchangeTable.AddElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.ValuesToReach, valueToReach);
			if(setDifficulty)
			{
				float diffValue = 0.0f;
				EDifficulty diff = (EDifficulty)m_SaveManager.GetValue("Difficulty");
				ConfigFile cf = Singleton<ConfigManager>.Instance.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.Game) as ConfigFile;
				diffValue = cf.GetPropertyAsFloat("Difficulty_" + diff.ToString());
				s_ExchangeTable.AddElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.DifficultyValue, diffValue);
				s_ExchangeTable.AddElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.DifficultyEnum, diff);
			}
			else
			{
				s_ExchangeTable.AddElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.DifficultyEnum, EDifficulty.Medium);
			}
			
			m_GuiFSM.ViewFSM.SaveExchangeTable(s_ExchangeTable);
			Sports.View.View.GetExchangeTable = s_ExchangeTable;
		}

		/// <summary>
		/// Foosball uses the saved LastFieldSelected. Futvolley, Jokgu, PassToTen and MetegolEntra
		/// use the field of the team the unlock table ties to that mode, and other modes fall back
		/// to the save. The list is reset, then jumps straight to Field_ plus the field name.
		/// </summary>
		private void LoadSelectedFieldFromSave()
		{
			GameObject go = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, "Button_ScrollingFields", false);
			if(go != null)
			{
				ScrollingListScript sls = go.GetComponent<ScrollingListScript>();
				if(sls != null)
				{
					sls.Reset();
		
					if(m_GameMode == EGameMode.Foosball)
					{
						m_CurrentField = (ETeam)m_SaveManager.GetValue("LastFieldSelected");
					}
					else
					{
						UnlockTable unlockTable = m_ConfigManager.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.UnlockTable) as UnlockTable;
						ETeam volleyField = ETeam.Count, jokguField = ETeam.Count, passToTenField = ETeam.Count, mentegolEntraField = ETeam.Count;
		
						// Teams are scanned from RollingPlayers up to Count, and a later team with
						// the same mode overwrites an earlier one; a mode with no matching team
						// keeps ETeam.Count.
						for(ETeam team = ETeam.RollingPlayers; team < ETeam.Count; team++)
						{
							EGameMode gameMode = unlockTable.GetUnlockGameMode(team);
							switch(gameMode)
							{
								case EGameMode.Futvolley:
									volleyField = team;
									break;
								case EGameMode.Jokgu:
									jokguField = team;
									break;
								case EGameMode.PassToTen:
									passToTenField = team;
									break;
								case EGameMode.MetegolEntra:
									mentegolEntraField = team;
									break;
							}
						}
						switch(m_GameMode)
						{
							case EGameMode.Futvolley:
								m_CurrentField = volleyField;
								break;
							case EGameMode.Jokgu:
								m_CurrentField = jokguField;
								break;
							case EGameMode.PassToTen:
								m_CurrentField = passToTenField;
								break;
							case EGameMode.MetegolEntra:
								m_CurrentField = mentegolEntraField;
								break;
							default:
								m_CurrentField = (ETeam)m_SaveManager.GetValue("LastFieldSelected");
								break;
						}
					}
					sls.InstantChangeMainItem("Field_" + m_CurrentField.ToString());
				}
			}
		}
	
		/// <summary>
		/// Story mode: player one always plays Stripped. For the current StoryMatchIndex, the
		/// campaign config gives a match list of field, team 0 and team 1, plus values to reach and
		/// a handicap. The opponent becomes matchList[2]. On a failed load, the log is written and
		/// Debug.Break pauses the editor.
		/// </summary>
		private void ApplyStoryModeSettings(bool setDifficulty)
		{
			m_Teams[m_Player1 - 1] = ETeam.Stripped;

			MelvoNia.Config.ConfigCampaigns cc = m_ConfigManager.GetConfigFile(EConfigFile.Campaigns) as MelvoNia.Config.ConfigCampaigns;
			int matchIndex = (int)m_SaveManager.GetValue("StoryMatchIndex");
			ETeam[] matchList = cc.GetMatch(m_Teams[m_Player1 - 1].ToString(), matchIndex);
			int[] valToReach = cc.GetValueToReach(m_Teams[m_Player1 - 1].ToString());
			int handicap = cc.GetHandicap(m_Teams[m_Player1 - 1].ToString(), matchIndex);

			if(matchList == null || valToReach == null)
			{
				Logger.Log("error", "Campaign loading fail.  matchList == null? " + (matchList == null) + "  valToReach=? " + valToReach);
				Debug.Break();
			}
			else
			{
				Logger.Log("Gui", "SaveName : " + m_SaveManager.CurrentSaveFileReference);
				Logger.Log("Gui", "MatchIndex : " + matchIndex);
				Logger.Log("Gui", "Field : " + matchList[0]);
				Logger.Log("Gui", "Team0 : " + matchList[1]);
				Logger.Log("Gui", "Team1 : " + matchList[2]);
				for(int i = 0; i < valToReach.Length; i++)
				{
					Logger.Log("Gui", "valToReach[" + i + "] = " + valToReach[i]);	
				}		
			}

			m_Teams[m_Player2 - 1] = matchList[2];

			// set options data to the exchange table
			s_ExchangeTable = Sports.View.View.GetExchangeTable;
			
			s_ExchangeTable.AddElement(ESelection_Key.Field, matchList[0]);
			s_ExchangeTable.AddElement(ESelection_Key.ValuesToReach, valToReach);
			s_ExchangeTable.AddElement(ESelection_Key.Handicap, handicap);

			if(setDifficulty)
			{
				ConfigFile configGame = Singleton<ConfigManager>.Instance.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.Game) as ConfigFile;
				EDifficulty diff = (EDifficulty)m_SaveManager.GetValue("Difficulty");
				float difficultyValue = 0.0f;

				int matchIndex2 = (int)m_SaveManager.GetValue("StoryMatchIndex");
				// diff - 1 stays an EDifficulty, so the key uses the lower level's name when that
				// value is defined and its number otherwise.
				float easy = configGame.GetPropertyAsFloat("Difficulty_" + (diff - 1));
				float desiredDifficulty = configGame.GetPropertyAsFloat("Difficulty_" + diff);
				// Difficulty ramps from the lower level toward the chosen one over eight matches.
				// Example: lower 0.2 and chosen 0.6 at match index 3 give 0.2 + 0.4 * 4/8 = 0.4;
				// index 7 reaches 0.6, and higher indexes go past it.
				difficultyValue = easy + (desiredDifficulty - easy) * ((matchIndex2 + 1) / 8f);

				s_ExchangeTable.AddElement(ESelection_Key.DifficultyValue, difficultyValue);
			}
			
			m_GuiFSM.ViewFSM.SaveExchangeTable(s_ExchangeTable);
			Sports.View.View.GetExchangeTable = s_ExchangeTable;
		}

		/// <summary>
		/// Writes mode-specific settings, then both teams, the home side, the story flag and, for
		/// Futvolley, the avatar types into the exchange table. It saves the table and switches the
		/// master view to TeamComposer.
		/// </summary>
		private void MoveToNextState(bool setDifficulty)
		{
			m_MovingNextState = true;
    		if(m_IsStoryMode)
			{
				ApplyStoryModeSettings(setDifficulty);
			
				//store player info
				object teamSpirit = m_SaveManager.GetValue("TeamSpirit");
				// The saved team spirit plus Dribble0 to Dribble4 and Special0 to Special4 are
				// stored as the custom team 0.
				object[] teamDribbles = new object[5];
				object[] teamSpecials = new object[5];
				for(int i = 0; i < 5; i++)
				{
					teamDribbles[i] = m_SaveManager.GetValue("Dribble" + i);
					teamSpecials[i] = m_SaveManager.GetValue("Special" + i);
				}
				SetTeamFromSave(teamSpirit, teamDribbles, teamSpecials);
			}
			else
			{
				ApplyOptionsSettings(setDifficulty);
			}

			s_ExchangeTable = Sports.View.View.GetExchangeTable;
			// m_Teams is indexed by slot, so Team0 is slot 0's team whatever the player order.
			s_ExchangeTable.AddElement(ESelection_Key.Team0, m_Teams[0]);
			s_ExchangeTable.AddElement(ESelection_Key.Team1, m_Teams[1]);
			
			s_ExchangeTable.AddElement(ESelection_Key.TeamsFromPanYQueso, false);
			// TeamAtHome is 1 only in story mode against Ultimate, and 0 in every other case.
			if(m_IsStoryMode && m_Teams[1] == ETeam.Ultimate)
			{
				s_ExchangeTable.AddElement(ESelection_Key.TeamAtHome, 1);
			}
			else
			{
				s_ExchangeTable.AddElement(ESelection_Key.TeamAtHome, 0);
			}

			s_ExchangeTable.AddElement(ESelection_Key.IsStoryMode, m_IsStoryMode);
			
			if(m_GameMode == EGameMode.Futvolley)
			{
				// Slots 0 and 1, then slots 2 and 3, each draw two different avatar types from a
				// fresh Captain, GoalKeeper, Man list without replacement; the int overload of
				// Random.Range excludes its upper bound.
				List<EAvatar> avatarList = new List<EAvatar>(){EAvatar.Captain, EAvatar.GoalKeeper, EAvatar.Man};
				EAvatar[] avatarTypes = new EAvatar[4];
				int k;
				for(int i = 0; i < 2; i++)
				{
					k = UnityEngine.Random.Range(0, avatarList.Count);
					avatarTypes[i] = avatarList[k];
					avatarList.RemoveAt(k);
				}
				avatarList = new List<EAvatar>(){EAvatar.Captain, EAvatar.GoalKeeper, EAvatar.Man};
				for(int i = 2; i < 4; i++)
				{
					k = UnityEngine.Random.Range(0, avatarList.Count);
					avatarTypes[i] = avatarList[k];
					avatarList.RemoveAt(k);
				}
				s_ExchangeTable.AddElement(ESelection_Key.AvatarTypes, avatarTypes);
			}
			
			m_GuiFSM.ViewFSM.SaveExchangeTable(s_ExchangeTable);
			Sports.View.View.GetExchangeTable = s_ExchangeTable;
			
			m_GuiFSM.ChangeMasterView(new TeamComposer(m_IsStoryMode));
		}

		#region CONTROLLER EVENTS
		/// <summary>
		/// Moves only after the controller's input timer has passed its wait time, and resets the
		/// timers after each move. With a side empty, SelectTeamSpecialMoveAxis handles all input.
		/// Otherwise ControllerSide -1 drives player one through the base navigation, and any other
		/// side drives player two. axis.z is vertical and axis.x horizontal, and they are checked
		/// separately, so a diagonal can move both ways.
		/// </summary>
		public override void MoveAxis(Vector3 axis, MenuController menuController)
		{
			int[] playerData = new int[2];
			object item = null;
			Sports.View.ExchangeTable et = Sports.View.View.GetExchangeTable;
			et.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.TeamPlayerCount, ref item);
			playerData = item as int[];
			if(menuController.InputTimer > menuController.TimeToWait)
			{
				if(playerData[0] < 1 || playerData[1] < 1)
				{
					SelectTeamSpecialMoveAxis(axis, menuController);
				}
				else
				{
					// side indexes m_TeamSelected directly, so the controller on side -1 is tied
					// to slot 0.
					int side = (menuController.ControllerSide == -1) ? 0 : 1;

					if(!IsTeamSelected(side))
					{
						if(axis.z > menuController.EffectiveLimit)
						{
							if(menuController.ControllerSide == -1)
							{
								GetNextButtonUp();
							}
							else
							{
								GetNextTeamTwoButtonUp();
							}
							menuController.ResetTimers();
						}
						else if(axis.z < -menuController.EffectiveLimit)
						{
							if(menuController.ControllerSide == -1)
							{
								GetNextButtonDown();
							}
							else
							{
								GetNextTeamTwoButtonDown();
							}
							menuController.ResetTimers();
						}
						if(axis.x > menuController.EffectiveLimit) 
						{ 
							if(menuController.ControllerSide == -1)
							{
								GetNextButtonRight();
							}
							else
							{
								GetNextTeamTwoButtonRight();
							}
							menuController.ResetTimers();
						}
						else if(axis.x < -menuController.EffectiveLimit) 
						{ 
							if(menuController.ControllerSide == -1)
							{
								GetNextButtonLeft();
							}
							else
							{
								GetNextTeamTwoButtonLeft();
							}
							menuController.ResetTimers();
						}
					}
					else
					{
						// After a team is confirmed, left and right only step the field list, and
						// only when it has focus.
						if(GetScrollLists().Contains(m_GuiFSM.CurrentButton))
						{
							if(axis.x > menuController.EffectiveLimit) 
							{ 
								GetNextButtonRight();
								menuController.ResetTimers();
							}
							else if(axis.x < -menuController.EffectiveLimit) 
							{ 
								GetNextButtonLeft();
								menuController.ResetTimers();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// One controller plays both roles in turn: it moves player one until that team is
		/// confirmed, then player two, then steps the field list sideways if it has focus. Slots
		/// come from GetPlayer, so a reversed order is followed.
		/// </summary>
		private void SelectTeamSpecialMoveAxis(Vector3 axis, MenuController menuController)
		{
			int playerID0 = GetPlayer(0);
			int playerID1 = GetPlayer(1);
			if(axis.z > menuController.EffectiveLimit)
			{
				if(!IsTeamSelected(playerID0))
				{
					GetNextButtonUp();
				}
				else if(!IsTeamSelected(playerID1))
				{
					GetNextTeamTwoButtonUp();
				}
				menuController.ResetTimers();
			}
			else if(axis.z < -menuController.EffectiveLimit)
			{
				if(!IsTeamSelected(playerID0))
				{
					GetNextButtonDown();
				}
				else if(!IsTeamSelected(playerID1))
				{
					GetNextTeamTwoButtonDown();
				}
				menuController.ResetTimers();
			}
			if(axis.x > menuController.EffectiveLimit)
			{ 
				if(!IsTeamSelected(playerID0))
				{
					GetNextButtonRight();
				}
				else if(!IsTeamSelected(playerID1))
				{
					GetNextTeamTwoButtonRight();
				}
				else if(GetScrollLists().Contains(m_GuiFSM.CurrentButton))
				{
					GetNextButtonRight();
				}
				menuController.ResetTimers();
			}
			else if(axis.x < -menuController.EffectiveLimit)
			{ 
				if(!IsTeamSelected(playerID0))
				{
					GetNextButtonLeft();
				}
				else if(!IsTeamSelected(playerID1))
				{
					GetNextTeamTwoButtonLeft();
				}
				else if(GetScrollLists().Contains(m_GuiFSM.CurrentButton))
				{
					GetNextButtonLeft();
				}
				menuController.ResetTimers();
			}
		}

		/// <summary>
		/// On release of the right bumper (pressed false, transit true) from a side other than 0,
		/// in Foosball or PanYQueso, the Button_Arrow_ScrollRight button runs its coScaleAndSend
		/// coroutine from its current scale.
		/// </summary>
		public override void ButtonRB(bool pressed, bool transit, MenuController menuController)
		{
			if(!pressed && transit && menuController.ControllerSide != 0 && IsFoosballGame())
			{
				GameObject obj = JalbeVio.Finder.FindGameObject(this.ScreenPrefab, "Button_Arrow_ScrollRight", false);
				if(obj != null)
				{
					MenuButton button = obj.GetComponent<MenuButton>();		
					if(button != null)
					{
						button.StartCoroutine(button.coScaleAndSend(button.transform.localScale, 1f, 1.1f));
					}	
				}	
			}
		}

		/// <summary>
		/// Left bumper counterpart, acting on Button_Arrow_ScrollLeft.
		/// </summary>
		public override void ButtonLB(bool pressed, bool transit, MenuController menuController)
		{
			if(!pressed && transit && menuController.ControllerSide != 0 && IsFoosballGame())
			{
				GameObject obj = JalbeVio.Finder.FindGameObject(this.ScreenPrefab, "Button_Arrow_ScrollLeft", false);
				if(obj != null)
				{
					MenuButton button = obj.GetComponent<MenuButton>();		
					if(button != null)
					{
						button.StartCoroutine(button.coScaleAndSend(button.transform.localScale, 1f, 1.1f));
					}		
				}	
			}
		}
		#endregion CONTROLLER EVENTS
	
		/// <summary>
		/// teamName is a button suffix such as TeamRookies; its first four characters are dropped
		/// to get the ETeam name, parsed case sensitively. A locked team is shown with the random
		/// pose and its lock overlay. Names of four characters or fewer, empty included, skip the
		/// lock check, and the sprite is hidden when Posing_ plus the name is not in the
		/// collection.
		/// </summary>
		public void SetPosingTeam(string teamName, int teamId)
        {
			string teamRealName = string.Empty;
			if(teamName.Length > 4)
			{
				teamRealName = teamName.Substring(4);
				if(teamRealName != "Random" && teamRealName != "FromSave")
				{
					ETeam team = (ETeam)Enum.Parse(typeof (ETeam), teamRealName, false);
					bool prevAsked;
					if(m_LockTableManager.IsTeamLocked(team, out prevAsked))
					{
						teamName = "TeamRandom";
					}
				}
			}

			// Example: a locked TeamRookies became TeamRandom with teamRealName Rookies, so the
			// overlay shows; TeamRandom itself has teamRealName Random and shows none.
			m_LockPosingSprite[teamId].renderer.enabled = (teamName == "TeamRandom" && teamRealName != "Random");			
			string name = "Posing_" + teamName;
			bool existInCollection = m_PosingSprite[teamId].ExistInCollection(name);
			if(existInCollection)
			{
				m_PosingSprite[teamId].spriteId = m_PosingSprite[teamId].GetSpriteIdByName(name);
			}
			m_PosingSprite[teamId].renderer.enabled = existInCollection;
        }

		/// <summary>
		/// Confirms player one's team in its slot and bumps the field step; the button sprite gains
		/// _Validated.
		/// </summary>
		public void SetTeam0(ETeam team)
		{
			m_SelectFieldStep += 1;
			m_Teams[m_Player1 - 1] = team;
			m_TeamSelected[m_Player1 - 1] = true;
			UpdateTeamSprites();
		}
		
		/// <summary>
		/// Undoes player one's choice and also resets player two's display: the index 1 stats
		/// icons, player two's name (shown as the localized NoTeamSelected text) and player two's
		/// posing sprite.
		/// </summary>
		public void UnSetTeam0()
		{
			m_Teams[m_Player1 - 1] = ETeam.Stripped;
			m_TeamSelected[m_Player1 - 1] = false;
			for(int i = 0; i < 4; i++)
			{
				m_TeamStatsIcons[1][i].renderer.enabled = false;
				m_TeamStatsArrowIcons[1][i].renderer.enabled = false;
			}
			UpdateTeamName(m_Player2, this.m_TeamTwoButtonSelected, localization.GetLocalizedText("NoTeamSelected"));
			this.m_PosingSprite[m_Player2 - 1].renderer.enabled = false;
			int[] playerData = new int[2];
			object item = null;
			Sports.View.ExchangeTable et = Sports.View.View.GetExchangeTable;
			et.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.TeamPlayerCount, ref item);
			playerData = item as int[];
			// With a side empty, player two's cursor is also taken off its button, so the lone
			// controller starts again from player one.
			if(playerData[0] < 1 || playerData[1] < 1)
			{
				int maskResult = ((int)m_PlayerOnCase[m_OldButtons[1]] >> ((m_Player2 - 1)) & 1);
				if(maskResult == 1)
				{
					m_PlayerOnCase[m_OldButtons[1]] = (int)m_PlayerOnCase[m_OldButtons[1].transform] - m_Player2;
					m_PlayerTwoIcon.transform.position = Vector3.zero;
					m_TeamTwoButtonSelected = null;
				}
			}

			// The NoneTeam key is chosen by the current player order, the same way SetTeamFromSave
			// chose it.
			ESelection_Key team = (m_Player1 == 1) ? ESelection_Key.NoneTeam0 : ESelection_Key.NoneTeam1;
			s_ExchangeTable.RemoveElement(team);
			UpdateTeamSprites();
		}

		/// <summary>
		/// Confirms player two's team; OR-ing player two's bit onto its button leaves the mask
		/// right even if the bit is already set.
		/// </summary>
		public void SetTeam1(ETeam team)
		{
			m_SelectFieldStep += 1;
			m_Teams[m_Player2 - 1] = team;
			m_TeamSelected[m_Player2 - 1] = true;
			if(m_OldButtons[1] != null)
			{
				m_PlayerOnCase[m_OldButtons[1]] = (int)m_PlayerOnCase[m_OldButtons[1].transform] | m_Player2;
			}
			UpdateTeamSprites();
		}
		
		/// <summary>
		/// Undoes player two's choice and removes its NoneTeam key, chosen by the current order.
		/// </summary>
		public void UnSetTeam1()
		{
			m_Teams[m_Player2 - 1] = ETeam.Stripped;
			m_TeamSelected[m_Player2 - 1] = false;
			ESelection_Key team = (m_Player2 == 2) ? ESelection_Key.NoneTeam1 : ESelection_Key.NoneTeam0;	
			s_ExchangeTable.RemoveElement(team);
			UpdateTeamSprites();
		}

		/// <summary>
		/// Stores a saved custom team as an object[] of spirit, dribbles and specials. In story
		/// mode it goes under UsingCustomTeam0. Otherwise it goes to whichever player is choosing:
		/// that player's team is set to Stripped and the save reference is shown as the name, and
		/// if it was player one, player two's cursor is placed. The key is removed before it is
		/// added, so the new data replaces any earlier entry.
		/// </summary>
		public void SetTeamFromSave(object spirit, object[] dribbles, object[] specials)
		{
			List<object> data = new List<object>();
			data.Add(spirit);
			data.Add(dribbles);
			data.Add(specials);

			ESelection_Key key = ESelection_Key.Team0;
			if(m_IsStoryMode)
			{
				key = ESelection_Key.UsingCustomTeam0;
			}
			else if(TeamToSelect() == 0)
			{
				key = (m_Player1 == 1) ? ESelection_Key.NoneTeam0 : ESelection_Key.NoneTeam1;
				SetTeam0(ETeam.Stripped);
				UpdateTeamName(m_Player1, this.m_GuiFSM.CurrentButton, m_SaveManager.CurrentSaveFileReference);
				SetTeamTwoButtonSelected();
			}
			else
			{
				key = (m_Player2 == 2) ? ESelection_Key.NoneTeam1 : ESelection_Key.NoneTeam0;
				SetTeam1(ETeam.Stripped);
				UpdateTeamName(m_Player2, this.m_TeamTwoButtonSelected, m_SaveManager.CurrentSaveFileReference);
			}
			s_ExchangeTable = Sports.View.View.GetExchangeTable;
			s_ExchangeTable.RemoveElement(key);
			s_ExchangeTable.AddElement(key, data.ToArray());
			m_GuiFSM.ViewFSM.SaveExchangeTable(s_ExchangeTable);
			Sports.View.View.GetExchangeTable = s_ExchangeTable;
		}
	
		/// <summary>
		/// teamIndex is a slot index, 0 or 1, not a player number.
		/// </summary>
		public bool IsTeamSelected(int teamIndex)
		{
			return m_TeamSelected[teamIndex];
		}

		/// <summary>
		/// Slot index for player 0 or 1; e.g. it is 1 for playerIndex 0 after InitPlayers reversed
		/// the order.
		/// </summary>
		public int GetPlayer(int playerIndex)
		{
			return ((playerIndex == 0) ? m_Player1 : m_Player2) - 1;
		}
		
		/// <summary>
		/// 0 while player one still has to choose, 1 after.
		/// </summary>
		public int TeamToSelect()
		{
			return (m_TeamSelected[m_Player1 - 1] ? 1 : 0);
		}
		#endregion NAVIGATOR & SELECTION METHODS
	
		/// <summary>
		/// Determines whether this instance is waiting after selection.
		/// </summary>
		/// <returns><c>true</c> if this instance is waiting after selection; otherwise, <c>false</c>.</returns>
		public bool IsWaitingAfterSelection()
		{
			bool ret = false;
			// Same condition as in Update: true during the first m_TimeAfter_Selection seconds
			// after both teams are confirmed, or after entry in story mode.
			if(m_IsStoryMode || m_TeamSelected[0] && m_TeamSelected[1])
			{
				if(m_Timer < m_TimeAfter_Selection) { ret = true; }
			}
			return ret;
		}
		#endregion METHODS
	}
}
