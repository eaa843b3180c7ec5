/*
 * Runs the player-selection screen, where each connected controller joins the screen, is moved
 * left or right onto one of two teams, and then confirms the line-up. AddPlayer swaps a PressStart
 * placeholder for a controller sprite. PutControllerLeft and PutControllerRight step the
 * controller's position between -1, 0 and 1 and redraw it through ReloadControllerSprite.
 * ValidPlayersSelection counts the players and triggers the move to the next state.
 * ValidPlayerSettings and PrepareExchangeTable then turn the positions into per-player arrays in
 * the shared exchange table before GuiSelectTeam is activated. The constructor must have written
 * the game mode into that table, because both move methods read it back on every call.
 */
using UnityEngine;

using System.Xml.Serialization;
using Sports.View;
using MelvoNia.Constants;
using JalbeVio;
using MelvoNia.HumanPlayer;

using Game = MelvoNia.Constants.Game;

namespace Gui
{
	/// <summary>
	/// Each controller's state lives in two arrays of 8 entries indexed by (int)Game.EController: a
	/// position and an added flag. Every player lookup in this class depends on those indexes
	/// lining up with the enum.
	/// </summary>
	public class GuiSelectPlayers : GuiState
	{
		//============//
		// ENUMERATOR //
		//============//

		public enum EPlayerConfigCases
		{
			/// <summary>
			/// Named player layouts read by ApplyPlayerSettings through
			/// DebugComponent_Game.PlayersConfiguration. Each name gives a player count, the team
			/// (T1 or T2) of each player, and a per-player letter pair. ApplyPlayerSettings maps KB
			/// to controller code 1 and GP to code 0.
			/// </summary>
			NoPlayer,
			OnePlayer_T1GP , OnePlayer_T2GP , OnePlayer_T1KB , OnePlayer_T2KB ,
			TwoPlayers_T1GPKB , TwoPlayers_T2GPKB , TwoPlayers_T1GP_T2KB ,
			TwoPlayers_T1KBGP , TwoPlayers_T2KBGP , TwoPlayers_T1KB_T2GP , TwoPlayers_T1GPGP , TwoPlayers_T2GPGP , TwoPlayers_T1GP_T2GP,
			ThreePlayers_T1GPGPKB , ThreePlayers_T2GPGPKB , ThreePlayers_T1GPGP_T2KB , ThreePlayers_T1GPGPGP , ThreePlayers_T2GPGPGP , ThreePlayers_T1GPGP_T2GP,
			FourPlayers_T1GPGP_T2GPKB , FourPlayers_T1GPGP_T2GPGP,
			
			/// <summary>
			/// Last member, so its integer value equals the number of layouts declared above it.
			/// </summary>
			Count
		};

		//==========//
		// CONSTANT //
		//==========//

		private const int c_MaxPlayerCount = 5;
		
		/// <summary>
		/// Starts at 1 but is recounted from zero by ValidPlayersSelection. ValidPlayerSettings
		/// sizes its per-player arrays from this value, so the recount must happen first.
		/// </summary>
		private int m_HumanPlayersCount = 1;
		/// <summary>
		/// The team count array and the three per-player arrays are rebuilt by ValidPlayerSettings.
		/// The per-player arrays are parallel: entry j in each describes the same player, ordered
		/// by ascending controller index.
		/// </summary>
		private int[] m_TeamPlayersCount; //0 = Team 1 , 1 = Team 2
		private int[] m_PlayersSide; //0 = Team 1 , 1 = Team 2
		private int[] m_PlayersController;
		private int[] m_PlayersControllerIdx;
		
		//-1 = Team 1 , 0 = Middle , 1 = Team 2
		private int[] m_ControllersPositions;
		/// <summary>
		/// Set by AddPlayer and cleared by RemovePlayer. Movement input in MoveAxis is ignored
		/// unless this flag is set for the controller.
		/// </summary>
		private bool[] m_AddedControllers;
		
		//============//
		// CONTRUCTOR //
		//============//

		public GuiSelectPlayers( bool isStoryMode ) : base ( "GuiSelectPlayers" , isStoryMode )
		{
			// Eight slots, one per controller index. Exit, ValidPlayersSelection and
			// ValidPlayerSettings all loop over exactly 8, and PlayerCountInTeams uses the array
			// length.
			m_ControllersPositions = new int[ 8 ];
			m_AddedControllers = new bool[ 8 ];
			
			for ( int iI=0 ; iI<8 ; ++iI )
			{
				m_ControllersPositions[ iI ] = 0;
				m_AddedControllers[ iI ] = false;
			}

			// Hack ExchTable //
			s_ExchangeTable = View.GetExchangeTable;
			// The GameMode key written here is the one PutControllerLeft and PutControllerRight
			// read back and cast to EGameMode. Without it they log an error and refuse to move
			// anything.
			s_ExchangeTable = Sports.View.ExchangeTable.Instance( );
			s_ExchangeTable.SetElement( MelvoNia.Constants.ExchangeTable.EMenu_Key.GameMode , DebugComponent_Game.GameMode );
			View.GetExchangeTable = s_ExchangeTable;
		}

		//=========================//
		// OVERRIDE FUNCTION STATE //
		//=========================//

		public override void Enter( )
		{
			// base.Enter runs first. The text lookups below search m_ScreenPrefab and skip
			// silently when a child is missing.
			base.Enter( );

			// Remove the black carbon fibre //
			GameObject backGround = ( m_GuiFSM.ViewFSM.CurrentState as GuiView ).BackGround;
			// In story mode, every child of the view background is moved to the "GUIInactive"
			// layer. Exit moves them back to "GUI", so the two calls must stay paired.
			if ( backGround != null && m_IsStoryMode )
			{
				foreach ( Transform child in backGround.transform )
					JalbeVio.Scene.SetLayerRecursively( child , LayerMask.NameToLayer("GUIInactive") );
			}
			
			string listPlayerText = JalbeVio.Localization.GetLocalizedText ( "Team_SelectPlayers" );
			// Produces " (" plus the localized label, and each panel appends its team digit and
			// ")". For example, team 1 becomes " (<label>1)".
			string teamLogoText = " (" + JalbeVio.Localization.GetLocalizedText ( "TeamLogo" );
			
			GameObject text = null;

			Color sprColor = new Color(1.0f , 0.5f , 0.0f );
			
			// Text team 1 presentation //
			GameObject playerText = Finder.FindGameObject( m_ScreenPrefab , "Text_LeftPanel" , false );
			if ( playerText.IsValid("Text_LeftPanel") )
			{
				// Set "Player 1" Text //
				SetText( playerText.GetComponent<tk2dTextMesh>() , string.Format (listPlayerText , "1" ) + "    " );
				
				// Set "LogoTeam" Text //
				text = Finder.FindGameObject( playerText , "Text_TeamLogo" , false );
				if ( text.IsValid("Text_TeamLogo") )
				{
					SetText( text.GetComponent<tk2dTextMesh>() , teamLogoText + "1)" , sprColor );
					// The logo text is placed at x = extents.x of the panel text's renderer
					// bounds, which is half its rendered width. It therefore follows the width of
					// the localized "Player N" string padded with four spaces.
					text.transform.localPosition = new Vector3 ( playerText.transform.renderer.bounds.extents.x , 0 , 0 );
				}
			}

			// Text team 2 presentation //
			playerText = Finder.FindGameObject( m_ScreenPrefab , "Text_RightPanel" , false );
			if ( playerText.IsValid("Text_RightPanel") )
			{
				// Set "Player 2" Text //
				SetText( playerText.GetComponent<tk2dTextMesh>() , string.Format (listPlayerText , "2" ) + "    " );

				// Set "LogoTeam" Text //
				text = Finder.FindGameObject( playerText , "Text_TeamLogo" , false );
				if ( text.IsValid("Text_TeamLogo") )
				{
					SetText( text.GetComponent<tk2dTextMesh>() , teamLogoText + "2)" , sprColor );
					text.transform.localPosition = new Vector3 ( playerText.transform.renderer.bounds.extents.x , 0 , 0 );
				}
			}
		}
		
		public override void Exit( )
		{
			// The footer legend state is closed explicitly here, before the controllers are torn
			// down.
			GuiState footerLegend = m_GuiFSM.GetState( EGuiName.FooterLegendSelectPlayers.ToString() );
			if ( footerLegend != null )
				footerLegend.Exit( );
			
			// Remove all Controllers //
			for ( int i=0 ; i<8 ; i++ )
			{
				// Calls RemovePlayer for all 8 controller indexes. RemovePlayer does nothing for
				// controllers that never joined. Positions are zeroed for all 8 anyway, so the
				// next Enter starts with everyone in the middle.
				RemovePlayer((Game.EController)i);
				m_ControllersPositions[ i ] = 0;
			}
			
			base.Exit( );
			
			// After base.Exit, input is narrowed back to the main controller. While this screen is
			// open, EnableAllowedControllers opened it to all controllers.
			m_GuiManager.EnabledMainControllerOnly();
			
			// Put the black carbon fibre //
			GameObject backGround = ( m_GuiFSM.ViewFSM.CurrentState as GuiView ).BackGround;
			if ( backGround != null && m_IsStoryMode )
			{
				foreach ( Transform child in backGround.transform )
					JalbeVio.Scene.SetLayerRecursively( child , LayerMask.NameToLayer("GUI") );
			}
		}



		public override void OnDelete()
		{
			base.OnDelete();
		}

		protected override void OnFirstUpdate ()
		{
			base.OnFirstUpdate ();

			// The controller that opened the screen joins at once and is pushed one step left.
			// From position 0 with an empty team it lands on team 1 (-1), unless the game mode is
			// missing from the exchange table.
			AddPlayer( m_GuiManager.CurrentController );
			PutControllerLeft( m_GuiManager.CurrentController );
		}
		
		public override void Update ()
		{
			base.Update ();
		}
		
		public override void FixedUpdate ()
		{
			base.FixedUpdate ();
		}
		
		public override void LateUpdate ()
		{
			base.LateUpdate ();
		}

		/// <summary>
		/// Every controller is enabled here so that any of them can press start and join.
		/// </summary>
		public override void EnableAllowedControllers()
		{
			// Allow all the controller to add themselves //
			m_GuiManager.EnableAllControllers( );
		}

		//==========================//
		// STATE MANAGEMENT FUNCTIONS //
		//==========================//

		/// <summary>
		/// Called as a callback of fade finished
		/// Initiate state loading
		///==CALLED BY GUI STATE==
		/// </summary>
		private void MoveToNextStateAfterFade()
		{
			// To retrieve in next state //

			ValidPlayerSettings( );
			
			// ValidPlayerSettings must run before this point: it fills the arrays that
			// PrepareExchangeTable copies into the table. The table is then saved on the view FSM
			// and also stored back on View before GuiSelectTeam is activated.
			s_ExchangeTable = View.GetExchangeTable;
			PrepareExchangeTable( );
			m_GuiFSM.ViewFSM.SaveExchangeTable( s_ExchangeTable );
			View.GetExchangeTable = s_ExchangeTable;

			// The third argument is true only outside story mode. The second is always false here.
			m_GuiFSM.ActivateState( new GuiSelectTeam( m_IsStoryMode ) , false , !m_IsStoryMode );
		}

		/// <summary>
		/// Function used to launch the transition to the next state (outside)
		/// </summary>
		protected void MoveToNextState()
		{
			// Story mode fades out before switching states, and the state change runs in the
			// fade-complete callback.
			if ( m_IsStoryMode )
			{
				// Controllers are disabled during the fade, so the positions cannot change between
				// the count in ValidPlayersSelection and the arrays built in the callback.
				m_GuiManager.DisableAllControllers(); //Just wait! :D
				MonoBehaviourPersistantSingleton< ScreenFader >.Instance.StartFade( ScreenFader.EFade.FadeIn , ( ) => MoveToNextStateAfterFade( ) );
			}
			else
			{
				// Outside story mode, the state switches immediately, within the same call as
				// ValidPlayersSelection.
				MoveToNextStateAfterFade( );
			}
		}


		//----- Overridable -----//

		protected override void LoadPrefab()
		{
			base.LoadPrefab();

			// Workaround because the right screen is not clearly viewable for right pannel in generic screen prefab
			if ( m_IsStoryMode && m_ScreenPrefab != null )
			{
				// Only in story mode with a loaded prefab: the RightSidePanel sprite is tinted to
				// a flat 0.35 grey at full alpha.
				GameObject rightPanel = Finder.FindGameObject( m_ScreenPrefab , "RightSidePanel" , false );
				if ( rightPanel != null )
				{
					tk2dSprite sprite = rightPanel.GetComponent<tk2dSprite>();
					if ( sprite != null )
						sprite.color = new Color( 0.35f , 0.35f , 0.35f , 1f );
				}
			}
		}

		public override void SetNavigableItemsTextAndCam()
		{
			base.SetNavigableItemsTextAndCam();

			// Hack because the screen prefab load after Enter so no localization for the POP is set //
			if ( m_ScreenPrefab != null )
			{
				GameObject obj = null;
				// c_MaxPlayerCount is 5, so i runs 1 to 4 and fills Text_PressStart1 through
				// Text_PressStart4. AddPlayer and RemovePlayer use the same range.
				for ( int i = 1 ; i < c_MaxPlayerCount ; ++i )
				{
					obj = Finder.FindGameObject( m_ScreenPrefab , "Text_PressStart" + i , false );
					if ( obj.IsValid( "Text_PressStart" + i ) )
						SetText( obj.GetComponent<tk2dTextMesh>() , Localization.GetLocalizedText ( "PressStart" ) );
				}
			}
		}

		/// <summary>
		/// Moves the controller right.
		/// </summary>
		/// <param name="controllerType">Controller</param>
		public void PutControllerRight ( Game.EController controllerType )
		{
			// Hack read from exchTable //
			object thing = null; 
			Game.EGameMode gameMode = MelvoNia.Constants.Game.EGameMode.Count;

			// The game mode is read from the exchange table on every move. A Count value is
			// treated as "not set" and aborts the move.
			s_ExchangeTable.GetElement ( MelvoNia.Constants.ExchangeTable.EMenu_Key.GameMode , ref thing );
			gameMode = (Game.EGameMode)( (int)thing );

			if ( gameMode == MelvoNia.Constants.Game.EGameMode.Count )
			{
				JalbeVio.Logger.Log( "Error" , "No game mode found in exchTable!" );
				return;
			}
			// End of Hack //

			int maxPlayerPerSide = 2;
			// Players allowed per side: 4 in Story, 3 in PassToTen, 2 in any other mode. The limit
			// is checked only when a controller leaves the middle.
			if ( gameMode == MelvoNia.Constants.Game.EGameMode.Story )
			{
				maxPlayerPerSide = 4;
			}
			else if ( gameMode == MelvoNia.Constants.Game.EGameMode.PassToTen )
			{
				maxPlayerPerSide = 3;
			}

			int[] numberOfPlayersInTeams = PlayerCountInTeams( );
			GameObject obj = GetControllerGameObject( controllerType );

			// Outside story mode a controller can go -1 to 0 to 1. In story mode it stops at 0, so
			// a controller can only move back from team 1 to the middle, never onto team 2.
			int minPosition = m_IsStoryMode ? 0 : 1;

			if ( m_ControllersPositions[ (int)controllerType ] < minPosition )
			{
				// The cap is tested only from position 0, so moving from -1 back to 0 is always
				// allowed. For example, outside story and PassToTen with two players already at 1,
				// a third controller at 0 gets the MaxPlayerReached popup and stays put.
				if ( m_ControllersPositions[ (int)controllerType ] == 0 && numberOfPlayersInTeams[ 1 ] >= maxPlayerPerSide )
				{
					GuiInformationPopup popup = new GuiInformationPopup ( "MaxPlayerReached" , "" );
					m_GuiFSM.ActivateStateAsPopup ( popup , this );
				}
				else
				{
					m_ControllersPositions[ (int)controllerType ]++;
					// Each position step moves the sprite 7.8 world units on x, and the redraw
					// then swaps its prefab for the new position. ReloadControllerSprite keeps
					// this shifted position.
					obj.transform.position += new Vector3( 7.8f , 0 , 0 );
	
					ReloadControllerSprite( controllerType );
				}
			}
		}

		/// <summary>
		/// Moves the controller left.
		/// </summary>
		/// <param name="controllerType">Controller</param>
		public void PutControllerLeft( Game.EController controllerType )
		{
			// Hack read from exchTable //
			Game.EGameMode gameMode = MelvoNia.Constants.Game.EGameMode.Count;

			object thing = null; 
			s_ExchangeTable.GetElement ( MelvoNia.Constants.ExchangeTable.EMenu_Key.GameMode , ref thing );
			gameMode = (Game.EGameMode)( (int)thing );

			if ( gameMode == MelvoNia.Constants.Game.EGameMode.Count )
			{
				JalbeVio.Logger.Log( "Error" , "No game mode found in exchTable!" );
				return;
			}
			// End of Hack //

			int maxPlayerPerSide = 2;
			if ( gameMode == MelvoNia.Constants.Game.EGameMode.Story )
			{
				maxPlayerPerSide = 4;
			}
			else if ( gameMode == MelvoNia.Constants.Game.EGameMode.PassToTen )
			{
				maxPlayerPerSide = 3;
			}

			int[] numberOfPlayersInTeams = PlayerCountInTeams( );
			GameObject obj = GetControllerGameObject( controllerType );

			// -1 is the floor in both modes. Pushing left while already on team 1 does nothing.
			int minPosition = -1;

			if ( m_ControllersPositions[ (int)controllerType ] > minPosition )
			{
				// Mirrors PutControllerRight: the cap applies to team 1 (the count of negative
				// positions) and only when leaving the middle.
				if ( m_ControllersPositions[ (int)controllerType ] == 0 && numberOfPlayersInTeams[ 0 ] >= maxPlayerPerSide )
				{
					GuiInformationPopup popup = new GuiInformationPopup ( "MaxPlayerReached" , "" );
					m_GuiFSM.ActivateStateAsPopup ( popup , this );
				}
				else
				{
					m_ControllersPositions[ (int)controllerType ]--;
					obj.transform.position += new Vector3( -7.8f , 0 , 0 );

					ReloadControllerSprite( controllerType );
				}
			}
		}

		/// <summary>
		/// True when the controller is on a team. Middle (0) counts as not placed.
		/// </summary>
		public bool IsControllerValidPosition( int controllerID )
		{
			return m_ControllersPositions[controllerID]!=0;
		}

		/// <summary>
		/// Called after adding of new player
		/// Check if all players are valid ( and call next state if valid)
		///==CALLED BY GUI STATE==
		/// </summary>
		/// <returns><c>true</c> if the selection is valid</returns>
		public bool ValidPlayersSelection( )
		{
			// Counts every controller whose position is non-zero, including controllers that never
			// joined, although only joined controllers can move.
			m_HumanPlayersCount = 0;
			
			int maxPlayerCount = 4;

			// Check if there is at least one player in each team //
			bool validGameMode = true;
			
			// Count number of human player //
			for( int index = 0 ; index < 8 ; ++index )
			{
				if ( m_ControllersPositions[ index ] != 0 )
				{
					m_HumanPlayersCount++;
					
					// In story mode, any controller at position 1 makes the selection invalid.
					// Outside story mode this flag is ignored.
					if ( m_ControllersPositions[ index ] == 1 )
						validGameMode = false;
				}
			}
			
			// Proceeds if story mode has no one at 1, or in any non-story case, as long as at most
			// 4 players are placed. Example: positions -1, -1, 1 outside story mode gives a count
			// of 3, so MoveToNextState runs and true is returned.
			if ( !m_IsStoryMode || validGameMode )
			{
				if( m_HumanPlayersCount <= maxPlayerCount )
				{
					// Go To next screen //
					MoveToNextState( );
					
					return true;
				}
				else
				{
					JalbeVio.Logger.Log( "Gui" , "Too many players!" );
					return false;
				}
				
			}
			else
			{
				JalbeVio.Logger.Log( "Gui" , "Invalid StoryMode" );
				return false;
			}
		}

		/// <summary>
		/// Called after adding of new player
		/// Check if player ( or all players ) are valid ( and call next state if valid)
		///==CALLED BY GUI STATE==
		/// </summary>
		/// <returns><c>true</c> if the selection is valid</returns>
		public bool ValidPlayersSelection( Game.EController ctrl )
		{
			// A controller sitting in the middle cannot confirm the selection. Only a controller
			// on a side triggers the full check.
			if ( m_ControllersPositions[ (int)ctrl ] != 0 )
				return ValidPlayersSelection( );

			return false;
		}

		/// <summary>
		/// Adds the player in the pannel
		/// </summary>
		/// <returns><c>true</c>, if player was added, <c>false</c> otherwise (no PressStart left on screen)</returns>
		/// <param name="ctrl"> Controller </param>
		public bool AddPlayer( Game.EController ctrl )
		{
			
			// Retreive PressStart 1 GameObject
			int index = 1;
			// The loop searches PressStart1 to PressStart4 and keeps the first one found. The null
			// test stops later lookups, so free slots are filled top-down by index. The search
			// runs even when the controller is already added, but nothing changes in that case.
			GameObject pressStartObj = null;
			
			// Looking for PressStart
			for( index=1 ; index < c_MaxPlayerCount ; ++index )
			{
				if ( pressStartObj == null && m_ScreenPrefab != null )
				{
					pressStartObj = Finder.FindGameObject( m_ScreenPrefab , "PressStart" + index , false );
				}
			}
			
			if ( pressStartObj != null )
			{
				// Save the reference of the parent //
				Transform tr = pressStartObj.transform.parent;
				
				// If the player didn't already added
				if ( !m_AddedControllers[ (int)ctrl ] )
				{
					// The placeholder's world position is saved before it is destroyed, and the
					// controller sprite takes its place at the same spot.
					Vector3 pos = pressStartObj.transform.position;
					
					GameObject.DestroyImmediate( pressStartObj );
					
					// Substraction of the controller number
					char[] charIterator = new char[] { '1', '2', '3' , '4' };
					// Splitting the enum name on '1' to '4' keeps the text before the first digit.
					// For example, Keyboard1 and Keyboard1Only both give "Keyboard", so the prefab
					// is "SelectPlayers/KeyboardMiddle" outside story mode.
					string[] ctrlNumber = ctrl.ToString().Split( charIterator );
					string ctrlTxtPos = ctrlNumber[0];
					
					// Prefab selection form story mode or not (bottom middle screen)
					if ( m_IsStoryMode )
						pressStartObj = m_AssetManager.InstantiatePrefab ( "Screen" , "SelectPlayers/" + ctrlTxtPos + "Right" , tr );
					else
						pressStartObj = m_AssetManager.InstantiatePrefab ( "Screen" , "SelectPlayers/" + ctrlTxtPos + "Middle" , tr );
					
					// The object is named after the full controller enum string.
					// GetControllerGameObject later finds it by a Contains match on that string.
					pressStartObj.name = ctrl.ToString();
					pressStartObj.transform.position = pos;
					tk2dSprite sprite = pressStartObj.GetComponent<tk2dSprite>();
					
					if ( sprite != null )
					{
						sprite.color = Game.GetControllerColor( ctrl );
					}
					
					GameObject childRef = Finder.FindGameObject( pressStartObj , "LeftArrow" , false );
					if ( childRef != null )
					{
						sprite = childRef.GetComponent<tk2dSprite>();
						if ( sprite != null )
						{
							sprite.color = Game.GetControllerColor( ctrl );
						}
					}
					
					childRef = Finder.FindGameObject( pressStartObj , "RightArrow" , false );
					if ( childRef != null )
					{
						sprite = childRef.GetComponent<tk2dSprite>();
						if ( sprite != null )
						{
							sprite.color = Game.GetControllerColor( ctrl );
						}
					}
					
					// Keyboard controllers get a background sprite chosen by enum value:
					// Keyboard1Only uses "Keyboard_OnePlayer", Keyboard1 uses
					// "Keyboard_PlayerOne", and any other keyboard controller uses
					// "Keyboard_PlayerTwo".
					if ( m_GuiManager.IsKbController( ctrl ) )
					{
						GameObject obj = Finder.FindGameObject( pressStartObj , "CtrlBackground" , false );
						if ( obj != null )
						{
							sprite = obj.GetComponent<tk2dSprite>();
							if ( sprite != null )
							{
								string name = "Keyboard_";
								
								if ( ctrl == Game.EController.Keyboard1Only )
									name += "OnePlayer";
								else
									name += ( ctrl == Game.EController.Keyboard1 ) ? "PlayerOne" : "PlayerTwo";
								
								sprite.SetSprite(name);
							}
						}
					}
	
					// Update the frame indicator of navigable item for this state (in GuiState) //
					RefreshNavigableItems();
					
					// Set last, after the sprite is built, so a failed instantiate leaves the
					// controller unadded.
					m_AddedControllers[ (int)ctrl ] = true;
					
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Indexes by (int)ctrl with no range check, so ctrl must be one of the 8 controller
		/// indexes.
		/// </summary>
		public bool IsAdded( Game.EController ctrl )
		{
			return m_AddedControllers[ (int)ctrl ];
		}

		private bool RemovePlayer( Game.EController ctrl )
		{
			// Returns false without a loaded prefab or for a controller that was never added.
			// RemovePlayerOrBack uses that false to leave the screen.
			if ( m_ScreenPrefab != null )
			{
				Transform tr = m_ScreenPrefab.transform;
				GameObject obj = null;

				if ( m_AddedControllers[ (int)ctrl ] )
					obj = GetControllerGameObject( ctrl );
				
				if ( obj != null )
				{
					Vector3 pos = obj.transform.position;
					// Recovers the slot number from the sprite's height. For example, y = 1 gives
					// 4 - 2 = 2, so "PressStart2"; y = 3 gives 1 and y = -3 gives 4. The (int)
					// cast truncates any fraction.
					float dist = 4.0f - ( ( pos.y + 3.0f ) * .5f );
					
					GameObject.DestroyImmediate( obj );
					
					// The placeholder is recreated under the screen root and set to x = 0 with the
					// saved y and z. It is not restored to its own original x.
					obj = m_AssetManager.InstantiatePrefab ( "Screen" , "SelectPlayers/PressStart" + (int)dist , tr );
					
					// Update the frame indicator of navigable item for this state (in GuiState) //
					RefreshNavigableItems();
					
					// Set position //
					obj.transform.position = new Vector3 ( 0 , pos.y , pos.z );
					obj.name = "PressStart" + (int)dist;
					
					// Reset the player ref position //
					m_AddedControllers[ (int)ctrl ] = false;
					// Both the added flag and the position are cleared, so this controller no
					// longer counts toward PlayerCountInTeams or ValidPlayersSelection.
					m_ControllersPositions[ (int)ctrl ] = 0;

					// Set localized text //
					GameObject pressStartObj = null;
					for ( int i = 1 ; i < c_MaxPlayerCount ; ++i )
					{
						pressStartObj = Finder.FindGameObject( m_ScreenPrefab , "Text_PressStart" + i , false );
						if ( pressStartObj != null )
							SetText( pressStartObj.GetComponent<tk2dTextMesh>() , Localization.GetLocalizedText ( "PressStart" ) );
					}

					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Removes the player if the controller has join the session
		/// Adds back a "PressStart" image in the screen
		/// </summary>
		/// <param name="ctrl">Controller</param>
		public void RemovePlayerOrBack( Game.EController ctrl )
		{
			// Remove the iC Controller //
			if ( RemovePlayer( ctrl ) == false )
			{
				// Back to previous state //
				m_GuiFSM.DeactiveCurrentState();
			}
		}
		
		/// <summary>
		/// Returns the count of player in both team (0 and 1)
		/// </summary>
		/// <returns>The count of player in both team (0 and 1)</returns>
		private int[] PlayerCountInTeams( )
		{
			// Index 0 counts negative positions (team 1) and index 1 counts positive ones (team
			// 2). Middle positions are not counted, and an empty screen gives {0, 0}.
			int[] nbPlayerInTeams = new int[ 2 ];
			
			for ( int iI=0 ; iI<m_ControllersPositions.Length ; ++iI )
			{
				if ( m_ControllersPositions[ iI ] < 0 )
				{
					nbPlayerInTeams[0]++;
				}
				else if ( m_ControllersPositions[ iI ] > 0 )
				{
					nbPlayerInTeams[1]++;
				}
			}
			
			return nbPlayerInTeams;
		}

		/// <summary>
		/// Returns the first direct child of the screen prefab whose name contains the controller's
		/// enum string. Only direct children are searched, not deeper descendants.
		/// </summary>
		private GameObject GetControllerGameObject( Game.EController controllerType )
		{
			if ( m_ScreenPrefab != null )
			{
				// For each children of my gui prefab screen
				foreach ( Transform tr in m_ScreenPrefab.transform )
				{
					// Verify if my child still exist
					if ( tr.gameObject != null )
					{
						// Controller to string
						string idString = controllerType.ToString();
						
						// If the name of the child is equal my string
						if ( tr.name.Contains ( idString ) )
						{
							// Return the gameObject
							return tr.gameObject;
						}
					}
				}
			}
			
			// On a miss it logs, calls Debug.Break (which pauses the Unity editor), and returns
			// null.
			JalbeVio.Logger.Log("Error", "SelectPlayer.GetControllerGameObject: " + controllerType + " FAIL!");
			Debug.Break();
			
			return null;
		}
		
		/// <summary>
		/// Change the player position for in game position drwaging
		/// </summary>
		/// <param name="controllerType">Controller</param>
		private void ReloadControllerSprite( Game.EController controllerType )
		{
			// Picks the prefab suffix from the current position: -1 gives Left, 1 gives Right, and
			// 0 gives Right in story mode or Middle otherwise. The prefix comes from the same
			// digit split used in AddPlayer, for example "KeyboardLeft".
			if ( m_ScreenPrefab != null )
			{
				// Substraction of the controller number
				char[] charIterator = new char[] { '1', '2', '3' , '4' };
				string[] ctrlNumber = controllerType.ToString().Split( charIterator );
				string ctrlTxtPos = ctrlNumber[0];
				
				// Any value outside -1..1 only logs. The prefix is then used without a suffix.
				switch ( m_ControllersPositions[(int)controllerType] )
				{
				case -1:
					ctrlTxtPos += "Left";
					break;
				case 0:
					if ( m_IsStoryMode )
						ctrlTxtPos += "Right";
					else
						ctrlTxtPos += "Middle";
					break;
				case 1:
					ctrlTxtPos += "Right";
					break;
				default: JalbeVio.Logger.Log("Error", "ReloadControllerSprite failed as controller type is unsupported: "+controllerType); break;
				}
				
				
				
				// Retreive the gameObject reference
				GameObject obj = null;
				obj = GetControllerGameObject( controllerType );
				
				if ( obj.transform != null )
				{
					Vector3 pos = obj.transform.position;
					
					Transform parent = obj.transform.parent;
					
					if ( parent != null )
					{
						// The old sprite is destroyed and the new prefab is created under the same
						// parent. The position captured above is reapplied at the end, so the 7.8
						// shift made by the caller is kept.
						GameObject.DestroyImmediate ( obj );
						
						obj = m_AssetManager.InstantiatePrefab( "Screen" , "SelectPlayers/" + ctrlTxtPos , parent );
						// Renamed to the controller enum string so the next
						// GetControllerGameObject lookup finds this new object.
						obj.name = ""+controllerType;
						
						tk2dSprite sprite = obj.GetComponent<tk2dSprite>();
						if ( sprite != null )
						{
							sprite.color = Game.GetControllerColor( controllerType );
						}
						
						// Change color to left and right arrow also...
						GameObject childRef = Finder.FindGameObject( obj , "LeftArrow" , false );
						if ( childRef != null )
						{
							sprite = childRef.GetComponent<tk2dSprite>();
							if ( sprite != null )
							{
								sprite.color = Game.GetControllerColor( controllerType );
							}
						}
						
						childRef = Finder.FindGameObject( obj , "RightArrow" , false );
						if ( childRef != null )
						{
							sprite = childRef.GetComponent<tk2dSprite>();
							if ( sprite != null )
							{
								sprite.color = Game.GetControllerColor( controllerType );
							}
						}
						
						// Change sprite into new color (Changing view type or team)
						
						if ( m_GuiManager.IsKbController( controllerType ) )
						{
							GameObject tmpObj = Finder.FindGameObject( obj , "CtrlBackground" , false );
							if ( tmpObj != null )
							{
								sprite = tmpObj.GetComponent<tk2dSprite>();
								if ( sprite != null )
								{
									ctrlTxtPos = "Keyboard_";
									
									if ( controllerType == Game.EController.Keyboard1Only )
										ctrlTxtPos += "OnePlayer";
									else
										ctrlTxtPos += ( controllerType == Game.EController.Keyboard1 ) ? "PlayerOne" : "PlayerTwo";
									
									sprite.SetSprite(ctrlTxtPos);
								}
							}
						}

						
						// Update the frame indicator of navigable item for this state (in GuiState) //
						RefreshNavigableItems();
						
						// Success returns here. Any path that reaches the log below (no parent, or
						// a null instantiate) pauses the editor through Debug.Break.
						if ( obj != null )
						{
							obj.transform.position = pos;
							
							return ;
						}
					}
				}
				
				// Reached only if the object had no parent or the new instance was null.
				JalbeVio.Logger.Log("Error", "SelectPlayer.ReloadControllerSprite" + controllerType + " FAIL!");
				Debug.Break();
			}
		}

		/// <summary>
		/// Builds the per-player arrays from the positions, ordered by ascending controller index.
		/// The arrays are sized by m_HumanPlayersCount, which ValidPlayersSelection counted with
		/// the same non-zero test, so j ends exactly at that count.
		/// </summary>
		private void ValidPlayerSettings()
		{
			// Set a default value at the game
			m_TeamPlayersCount = new int[2];
			m_TeamPlayersCount[0] = 0;
			m_TeamPlayersCount[1] = 0;
			
			// Each entry j gets a side (0 for position -1, 1 for position 1), a controller code,
			// and the controller index. For example, controllers 0 at 1 and 4 at -1 give side {1,
			// 0}, code {0, 1} and index {0, 4}.
			m_PlayersSide = new int[ m_HumanPlayersCount ];
			m_PlayersController = new int[ m_HumanPlayersCount ];
			m_PlayersControllerIdx = new int[ m_HumanPlayersCount ];
			
			int i , j = 0;
			for ( i = 0 ; i < 8 ; ++i )
			{
				if ( m_ControllersPositions[ i ] != 0 )
				{
					if ( m_ControllersPositions[ i ] == -1 )
					{
						m_TeamPlayersCount[0]++;
						m_PlayersSide[j] = 0;
						
						// The three tests give code 1 for index 4, 2 for index 5, 3 for index 6,
						// and 0 for every other index.
						m_PlayersController[j] = ( i == 4 ) ? 1 : 0; // If CTRL_K1 ( CTRL_K2 , CTRL_K3 -> 0 )
						
						if ( m_PlayersController[j] == 0 )
							m_PlayersController[j] = ( i == 5 ) ? 2 : 0; // If CTRL_K2 ( CTRL_K3 -> 0 )
						
						if ( m_PlayersController[j] == 0 )
							m_PlayersController[j] = ( i == 6 ) ? 3 : 0; // CTRL_K3
						
						m_PlayersControllerIdx[j] = i;
						
						// The controller's own ControllerSide is set to -1 or 1, matching its
						// screen position.
						m_GuiManager.Controller( (Game.EController)i ).ControllerSide = -1;
						
						j++;
					}
					else if ( m_ControllersPositions[ i ] == 1 )
					{
						m_TeamPlayersCount[1]++;
						m_PlayersSide[j] = 1;

						m_PlayersController[j] = ( i == 4 ) ? 1 : 0;  // If CTRL_K1 ( CTRL_K2 , CTRL_K3 -> 0 )
						
						if ( m_PlayersController[j] == 0 )
							m_PlayersController[j] = ( i == 5 ) ? 2 : 0; // If CTRL_K2 ( CTRL_K3 -> 0 )
						
						if ( m_PlayersController[j] == 0 )
							m_PlayersController[j] = ( i == 6 ) ? 3 : 0; // CTRL_K3
						
						m_PlayersControllerIdx[j] = i;

						m_GuiManager.Controller( (Game.EController)i ).ControllerSide = 1;
						
						j++;
					}
				}
				else
				{
					// Optimisation for game ( Input.GetButton is reverse ) //
					m_GuiManager.Controller( (Game.EController)i ).ControllerSide = 0;
					// Controllers left in the middle get side 0 and are disabled before the game
					// starts.
					m_GuiManager.DisableController( i );
				}
			}
		}

		///<summary>
		/// Debug : Apply the number of players for debug purpose
		///</summary>
		private void ApplyPlayerSettings( )
		{
			// Fills the same team counts, sides and controller codes as ValidPlayerSettings, but
			// from a fixed layout instead of the screen. It does not touch m_PlayersControllerIdx.
			m_TeamPlayersCount = new int[2];

			switch ( DebugComponent_Game.PlayersConfiguration )
			{
				case EPlayerConfigCases.NoPlayer :
					m_HumanPlayersCount = 0;
					// NoPlayer leaves the per-player arrays null rather than empty.
					m_PlayersSide = null;
					m_TeamPlayersCount[0] = m_TeamPlayersCount[1] = 0;
					m_PlayersController = null;
					break;
				
				// 1 Player //
				case EPlayerConfigCases.OnePlayer_T1GP :
					// An array created with only a size is zero-filled, so new int[1] means side 0
					// (team 1) and controller code 0. Only the non-zero entries are written out in
					// the cases below.
					m_HumanPlayersCount = 1;
					m_PlayersSide = new int[ 1 ];
					m_TeamPlayersCount[0] = 1;
					m_TeamPlayersCount[1] = 0;
					m_PlayersController = new int[ 1 ];
					break;
				case EPlayerConfigCases.OnePlayer_T2GP :
					m_HumanPlayersCount = 1;
					m_PlayersSide = new int[1] { 1 };
					m_TeamPlayersCount[0] = 0;
					m_TeamPlayersCount[1] = 1;
					m_PlayersController = new int[ 1 ];
					break;
				case EPlayerConfigCases.OnePlayer_T1KB :
					m_HumanPlayersCount = 1;
					m_PlayersSide = new int[ 1 ];
					m_TeamPlayersCount[0] = 1;
					m_TeamPlayersCount[1] = 0;
					m_PlayersController = new int[ 1 ] { 1 };
					break;
				case EPlayerConfigCases.OnePlayer_T2KB :
					m_HumanPlayersCount = 1;
					m_PlayersSide = new int[1] { 1 };
					m_TeamPlayersCount[0] = 0;
					m_TeamPlayersCount[1] = 1;
					m_PlayersController = new int[ 1 ] { 1 };
					break;
				// 2 Players //
				case EPlayerConfigCases.TwoPlayers_T1GPKB :
					m_HumanPlayersCount = 2;
					m_PlayersSide = new int[ 2 ];
					m_TeamPlayersCount[0] = 2;
					m_TeamPlayersCount[1] = 0;
					m_PlayersController = new int[ 2 ] { 0 , 1 };
					break;
				case EPlayerConfigCases.TwoPlayers_T2GPKB :
					m_HumanPlayersCount = 2;
					m_PlayersSide = new int[2] { 1, 1 };
					m_TeamPlayersCount[0] = 0;
					m_TeamPlayersCount[1] = 2;
					m_PlayersController = new int[ 2 ] { 0 , 1 };
					break;
				case EPlayerConfigCases.TwoPlayers_T1GP_T2KB :
					m_HumanPlayersCount = 2;
					m_PlayersSide = new int[2] { 0 , 1 };
					m_TeamPlayersCount[0] = 1;
					m_TeamPlayersCount[1] = 1;
					m_PlayersController = new int[ 2 ] { 0 , 1 };
					break;
				case EPlayerConfigCases.TwoPlayers_T1KBGP :
					m_HumanPlayersCount = 2;
					m_PlayersSide = new int[ 2 ];
					m_TeamPlayersCount[0] = 2;
					m_TeamPlayersCount[1] = 0;
					m_PlayersController = new int[ 2 ] { 1 , 0 };
					break;
				case EPlayerConfigCases.TwoPlayers_T2KBGP :
					m_HumanPlayersCount = 2;
					m_PlayersSide = new int[2] { 1, 1 };
					m_TeamPlayersCount[0] = 0;
					m_TeamPlayersCount[1] = 2;
					m_PlayersController = new int[ 2 ] { 1 , 0 };
					break;
				case EPlayerConfigCases.TwoPlayers_T1KB_T2GP :
					m_HumanPlayersCount = 2;
					m_PlayersSide = new int[2] { 0 , 1 };
					m_TeamPlayersCount[0] = 1;
					m_TeamPlayersCount[1] = 1;
					m_PlayersController = new int[ 2 ] { 1 , 0 };
					break;
				case EPlayerConfigCases.TwoPlayers_T1GPGP :
					m_HumanPlayersCount = 2;
					m_PlayersSide = new int[ 2 ];
					m_TeamPlayersCount[0] = 2;
					m_TeamPlayersCount[1] = 0;
					m_PlayersController = new int[ 2 ];
					break;
				case EPlayerConfigCases.TwoPlayers_T2GPGP :
					m_HumanPlayersCount = 2;
					m_PlayersSide = new int[2] { 1, 1 };
					m_TeamPlayersCount[0] = 0;
					m_TeamPlayersCount[1] = 2;
					m_PlayersController = new int[ 2 ];
					break;
				case EPlayerConfigCases.TwoPlayers_T1GP_T2GP :
					m_HumanPlayersCount = 2;
					m_PlayersSide = new int[2] { 0 , 1 };
					m_TeamPlayersCount[0] = 1;
					m_TeamPlayersCount[1] = 1;
					m_PlayersController = new int[ 2 ];
					break;
				// 3 Players //
				case EPlayerConfigCases.ThreePlayers_T1GPGPKB :
					m_HumanPlayersCount = 3;
					m_PlayersSide = new int[ 3 ];
					m_TeamPlayersCount[0] = 3;
					m_TeamPlayersCount[1] = 0;
					m_PlayersController = new int[ 3 ] { 0 , 0 , 1 };
					break;
				case EPlayerConfigCases.ThreePlayers_T2GPGPKB :
					m_HumanPlayersCount = 3;
					m_PlayersSide = new int[3] { 1 , 1 , 1 };
					m_TeamPlayersCount[0] = 0;
					m_TeamPlayersCount[1] = 3;
					m_PlayersController = new int[ 3 ] { 0 , 0 , 1 };
					break;
				case EPlayerConfigCases.ThreePlayers_T1GPGP_T2KB :
					m_HumanPlayersCount = 3;
					m_PlayersSide = new int[3] { 0 , 0 , 1 };
					m_TeamPlayersCount[0] = 2;
					m_TeamPlayersCount[1] = 1;
					m_PlayersController = new int[ 3 ] { 0 , 0 , 1 };
					break;
				case EPlayerConfigCases.ThreePlayers_T1GPGPGP :
					m_HumanPlayersCount = 3;
					m_PlayersSide = new int[ 3 ];
					m_TeamPlayersCount[0] = 3;
					m_TeamPlayersCount[1] = 0;
					m_PlayersController = new int[ 3 ];
					break;
				case EPlayerConfigCases.ThreePlayers_T2GPGPGP :
					m_HumanPlayersCount = 3;
					m_PlayersSide = new int[3] { 1 , 1 , 1 };
					m_TeamPlayersCount[0] = 0;
					m_TeamPlayersCount[1] = 3;
					m_PlayersController = new int[ 3 ];
					break;
				case EPlayerConfigCases.ThreePlayers_T1GPGP_T2GP :
					m_HumanPlayersCount = 3;
					m_PlayersSide = new int[3] { 0 , 0 , 1 };
					m_TeamPlayersCount[0] = 2;
					m_TeamPlayersCount[1] = 1;
					m_PlayersController = new int[ 3 ];
					break;
				// 4 Players //
				case EPlayerConfigCases.FourPlayers_T1GPGP_T2GPKB :
					m_HumanPlayersCount = 4;
					m_PlayersSide = new int[4] { 0 , 0 , 1 , 1 };
					m_TeamPlayersCount[0] = 2;
					m_TeamPlayersCount[1] = 2;
					m_PlayersController = new int[ 4 ] { 0 , 0 , 0 , 1 };
					break;
				case EPlayerConfigCases.FourPlayers_T1GPGP_T2GPGP :
					m_HumanPlayersCount = 4;
					m_PlayersSide = new int[4] { 0 , 0 , 1 , 1 };
					m_TeamPlayersCount[0] = 2;
					m_TeamPlayersCount[1] = 2;
					m_PlayersController = new int[ 4 ];
					break;
			}
		}
		
		/// <summary>
		/// Each key is removed and then added again with the current field value, so the table
		/// carries the values from this pass.
		/// </summary>
		private void PrepareExchangeTable()
		{
			// Store human player count //
			s_ExchangeTable.RemoveElement( MelvoNia.Constants.ExchangeTable.ESelection_Key.HumanPlayersCount );
			s_ExchangeTable.AddElement( MelvoNia.Constants.ExchangeTable.ESelection_Key.HumanPlayersCount , m_HumanPlayersCount );
			
			// Store the number of players for each team //
			s_ExchangeTable.RemoveElement( MelvoNia.Constants.ExchangeTable.ESelection_Key.TeamPlayerCount );
			s_ExchangeTable.AddElement( MelvoNia.Constants.ExchangeTable.ESelection_Key.TeamPlayerCount , m_TeamPlayersCount );
			
			// The team counts are also handed to the GUI manager, separately from the exchange
			// table.
			m_GuiManager.SaveHumanPlayerCount( m_TeamPlayersCount );
			
			// Store the side of each player playing //
			s_ExchangeTable.RemoveElement( MelvoNia.Constants.ExchangeTable.ESelection_Key.PlayersSide );
			s_ExchangeTable.AddElement( MelvoNia.Constants.ExchangeTable.ESelection_Key.PlayersSide , m_PlayersSide );
			
			// Store the controller type for each player //
			s_ExchangeTable.RemoveElement( MelvoNia.Constants.ExchangeTable.ESelection_Key.PlayersController );
			s_ExchangeTable.AddElement( MelvoNia.Constants.ExchangeTable.ESelection_Key.PlayersController , m_PlayersController );
			
			s_ExchangeTable.RemoveElement( MelvoNia.Constants.ExchangeTable.ESelection_Key.PlayersControllerIdx );
			// Holds controller enum indexes parallel to PlayersSide and PlayersController.
			s_ExchangeTable.AddElement( MelvoNia.Constants.ExchangeTable.ESelection_Key.PlayersControllerIdx , m_PlayersControllerIdx );
		}


		/// <summary>
		/// Acts only for a controller that has joined and whose input timer has passed its wait
		/// time. A stick push beyond EffectiveLimit in either x direction moves one step.
		/// </summary>
		public override void MoveAxis( Vector3 axis , MenuController menuController )
		{
			// Below minimal threshold do nothing //
			if ( IsAdded( menuController.CtrlType ) && menuController.InputTimer > menuController.TimeToWait )
			{
				// Move the controller to a side //
				if ( axis.x > menuController.EffectiveLimit )
				{
					PutControllerRight( menuController.CtrlType );
					// Resetting the timers means a held stick moves the controller once per wait
					// period, not on every frame.
					menuController.ResetTimers();
				}
				else if ( axis.x < -menuController.EffectiveLimit )
				{
					PutControllerLeft ( menuController.CtrlType );
					menuController.ResetTimers();
				}
			}
		}
	}
}
