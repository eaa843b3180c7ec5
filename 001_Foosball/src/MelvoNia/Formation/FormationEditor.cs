/*
 * Runs an in-scene editor for foosball formations, with three modes: gravity point positions,
 * per-gravity-point formations, and formations without gravity points. Start builds the GUI
 * contents and screen areas, reads the field rectangle from corner transforms, and loads a
 * FormationTable. Later scene objects are created lazily when a mode is entered. Each frame,
 * Update picks and drags objects by raycast and snaps them to a grid, while OnGUI draws the menus
 * whose buttons and properties refresh, save or revert the table. All stored positions are
 * relative to the field (0..1 on each axis) and are converted to world space with
 * m_BottomLeftCorner and m_FieldSize.
 */
using System;
using static MelvoNia.Constants.Game;
using UnityEngine;
using JalbeVio;

namespace MelvoNia.Formation
{
	public class FormationEditor : IxteFen
	{
		#region Members

		// Private

		private Transform m_BottomLeft;
		private Transform m_BottomRight;
		private Transform m_TopLeft;
		private Transform m_TopRight;
		
		/// <summary>
		/// World XY of the bottom-left field corner, the origin for every relative-to-world
		/// conversion in this class.
		/// </summary>
		private Vector2 m_BottomLeftCorner;
		/// <summary>
		/// Field width and height in world units, taken as TopRight minus BottomLeft; it stays zero
		/// if either corner is missing.
		/// </summary>
		private Vector2 m_FieldSize;
		
		private Transform m_GoalKeeper;

		/// <summary>
		/// The transform being dragged. MoveObject clears it on any frame where the left button is
		/// not held, so it is only set during a drag.
		/// </summary>
		private Transform m_ObjectInMove;
		/// <summary>
		/// The transform the selector marker follows. Unlike m_ObjectInMove it survives the end of
		/// a drag, and it drives the player panel.
		/// </summary>
		private Transform m_SelectedObject;
		/// <summary>
		/// Row and column in m_PlayersObjects of the last picked formation player. The row is set
		/// to EGravityPoint.Count for the formation without gravity points.
		/// </summary>
		private int m_SelectedGravityPoint;
		private int m_SelectedPlayer;

		private FormationTable m_FormationTable;
		
		private Transform m_Selector;

		/// <summary>
		/// Set when a dragged object or a newly created formation changes the table. The menus
		/// offer Save and Revert only while it is set, and Close otherwise.
		/// </summary>
		private bool m_IsDirty;

		private GameObject[] m_GravityPointObjects;
		
		private Mesh[] m_Pattern;
		private Color[] m_ColorTable;
		/// <summary>
		/// Indexed [gravity point, player], 13 rows of 4 cubes. The mode without gravity points
		/// reuses row 0 only.
		/// </summary>
		private GameObject[,] m_PlayersObjects;
		/// <summary>
		/// Draggable cube whose field position is matched by FindMatchingFormation to show the
		/// resulting formation with the four preview players.
		/// </summary>
		private GameObject m_PreviewGravityPoint;
		private GameObject[] m_PreviewPlayerObjects;

		/// <summary>
		/// Count doubles as "no mode selected"; the constructor starts there, and Close returns to
		/// it.
		/// </summary>
		private enum EEditorMode
		{
			GravityPoints,		
			FormationsWithGravity,
			FormationsWithoutGravity,
			
			Count	
		}
		
		private bool m_EditorModeOpen;
		private EEditorMode m_EditorMode;

		private GUIContent[] m_EditorModesContents;

		/// <summary>
		/// Indices into m_Areas; Count bounds the loop in IsMouseOnGUI.
		/// </summary>
		private enum EArea
		{
			Top,
			Left,
			Right,
			Bottom,
			
			Count
		}
		
		private EGameMode m_GameMode;
		private EGamePhase m_GamePhase;
		private ETeam m_Team;
		private Vector2 m_TeamScrollViewCursor;

		/// <summary>
		/// Screen areas as fractions of the screen size, scaled to pixels by GetArea.
		/// </summary>
		private Rect[] m_Areas;

		private GUIContent[] m_GameModesContents;
		private GUIContent[] m_GravityPointsContents;
		
		private GUIContent[] m_TeamsContents;
		private bool m_TeamsOpen;

		private bool m_ShowGravityPointsPannel;
		private GUIContent[] m_GravityPointsNames;
		/// <summary>
		/// Per gravity point visibility of its players and cube in the mode with gravity points.
		/// </summary>
		private bool[] m_GravityPointsFlags;

		private bool m_ShowGravityPointsNet;
		
		private GUIContent[] m_OtherGamePhasesContents;
		private GUIContent[] m_GravityPointsPhasesContents;
		private GUIContent[] m_PostsContents;

		private bool m_ShowPreview;
		
		#endregion
		
		#region Constructors

		public FormationEditor ()
		{
			// Count means no editor mode yet, so OnGUI shows only the mode choice. m_Team at Count
			// selects the extra "Default" entry of m_TeamsContents.
			m_EditorMode = EEditorMode.Count;
			
			m_GamePhase = EGamePhase.Default;
			m_Team = ETeam.Count;
			m_TeamScrollViewCursor = Vector2.zero;
			m_BottomLeftCorner = Vector2.zero;
			m_FieldSize = Vector2.zero;
		}
		
		#endregion

		#region Methods
		
		// Protected
		
		protected override void Start()
		{
			// The order matters: the GUI contents, including m_GravityPointsFlags, and the field
			// rectangle must exist before any mode switch creates objects. Every mode-dependent
			// object is built later on demand.
			base.Start();
			
			StartGUI();
			
			FindFieldCorners();
			FindSelector();	
			
			CreatePatterns();
			
			m_FormationTable = FormationTable.CreateFormationTable();
			UnityEngineExtensions.IsValid( m_FormationTable, "FormationTable" );
		}
		
		protected override void Update()
		{
			// The drag runs before the selector update, so the marker follows the new position in
			// the same frame.
			MoveObject();
			UpdateSelectorPosition();
		}
		
		protected void OnDrawGizmos()
		{
			DrawGravityPointsNet();
		}
		
		// Private
		
		private void SaveFormation()
		{
			m_FormationTable.SaveAsXML();
		}
		
		/// <summary>
		/// Finds the corner transforms under a "FieldCorners" child. For example, BottomLeft
		/// (-2,-1) and TopRight (2,1) give m_BottomLeftCorner (-2,-1) and m_FieldSize (4,2).
		/// </summary>
		private void FindFieldCorners()
		{
			Transform corners = Finder.FindTransform( transform, "FieldCorners", false );
			if( UnityEngineExtensions.IsValid( corners, "FieldCorners" ) )
			{
				m_BottomLeft = Finder.FindTransform( corners, "BottomLeft", false );
				m_BottomRight = Finder.FindTransform( corners, "BottomRight", false );
				m_TopLeft = Finder.FindTransform( corners, "TopLeft", false );
				m_TopRight = Finder.FindTransform( corners, "TopRight", false );
				m_GoalKeeper = Finder.FindTransform( corners, "GoalKeeper", false );
				
				UnityEngineExtensions.IsValid( m_BottomLeft, "BottomLeft" );
				UnityEngineExtensions.IsValid( m_BottomRight, "BottomRight" );
				UnityEngineExtensions.IsValid( m_TopLeft, "TopLeft" );
				UnityEngineExtensions.IsValid( m_TopRight, "TopRight" );
				UnityEngineExtensions.IsValid( m_GoalKeeper, "GoalKeeper" );
			}
			
			if( m_BottomLeft != null && m_TopRight != null )
			{
				m_BottomLeftCorner = new Vector2( m_BottomLeft.position.x, m_BottomLeft.position.y );
				m_FieldSize = new Vector2( m_TopRight.position.x, m_TopRight.position.y );
				m_FieldSize -= m_BottomLeftCorner;
			}	
		}
		
		private void FindSelector()
		{
			m_Selector = Finder.FindTransform( transform, "Selector", false );
		}
		
		/// <summary>
		/// Called by the EditorMode setter before m_EditorMode changes, so it hides the objects of
		/// the mode being left.
		/// </summary>
		private void ClearAllEditor()
		{
			ClearSelection();
			
			switch( m_EditorMode )
			{
			case EEditorMode.GravityPoints:
				ClearGravityPointsEditor();
				break;
			case EEditorMode.FormationsWithGravity:
				ClearFormationsWithGravityEditor();
				break;
			case EEditorMode.FormationsWithoutGravity:
				ClearFormationsWithoutGravityEditor();
				break;
			}
		}

		/// <summary>
		/// A press outside the GUI areas raycasts against layer 14 to pick an object through the
		/// current mode's handler. Holding the button then raycasts against layer 8 for the drag
		/// point. Any other frame ends the drag.
		/// </summary>
		private void MoveObject()
		{
			Ray ray = Camera.main.ScreenPointToRay( Input.mousePosition );
			RaycastHit hit;
			
			if( !IsMouseOnGUI() && Input.GetMouseButtonDown(0) )
			{
				// Every press outside the GUI clears the selection first, so clicking empty space
				// deselects.
				m_SelectedObject = null;
				if( Physics.Raycast( ray, out hit, 1000, 1 << 14 ) )
				{
					switch( m_EditorMode )
					{
					case EEditorMode.GravityPoints:
						m_ObjectInMove = UpdateControlsGravityPoints( hit.transform );
						m_SelectedObject = m_ObjectInMove;
						break;
					case EEditorMode.FormationsWithGravity:
						// If no formation player is hit, the click may grab the preview cube for
						// dragging or, on a preview player, move the preview cube onto that
						// player.
						m_ObjectInMove = UpdateControlsFormationsWithGravity( hit.transform );
						if( m_ObjectInMove != null )
						{
							m_SelectedObject = m_ObjectInMove;
						}
						else
						{
							m_ObjectInMove = UpdateControlsPreviewBallHolder( hit.transform );
							SetPreviewBallHolder( UpdateSelectPreviewPlayer( hit.transform ) );
						}
						break;
					case EEditorMode.FormationsWithoutGravity:
						m_ObjectInMove = UpdateControlsFormationsWithoutGravity( hit.transform );
						m_SelectedObject = m_ObjectInMove;
						break;
					}
				}
			}
			else if( Input.GetMouseButton(0) && m_ObjectInMove != null )
			{
				if( Physics.Raycast( ray, out hit, 1000, 1 << 8 ) )
				{
					Vector3 newPosition = hit.point;
					// Clamps to the field rectangle, then rounds up to a 0.05 grid. For example, x
					// = 0.123 gives ceil(2.46) = 3, which becomes 0.15.
					newPosition.x = Mathf.Clamp( newPosition.x, m_BottomLeftCorner.x, m_TopRight.position.x );
					newPosition.y = Mathf.Clamp( newPosition.y, m_BottomLeftCorner.y, m_TopRight.position.y );
					newPosition.x = Mathf.Ceil( newPosition.x / 0.05f ) * 0.05f;
					newPosition.y = Mathf.Ceil( newPosition.y / 0.05f ) * 0.05f;
					// Keeps the object's own depth so the cubes stay layered as their creators
					// placed them.
					newPosition.z = m_ObjectInMove.position.z;

					m_ObjectInMove.position = newPosition;
					
					// Dragging the preview cube only recomputes the preview; it never changes the
					// table, so it does not set the dirty flag.
					if( m_PreviewGravityPoint != null && m_PreviewGravityPoint.transform == m_ObjectInMove )
					{
						RefreshPreview();
					}
					else
					{
						m_IsDirty = true;
					}
				}
			}
			else
			{
				m_ObjectInMove = null;
			}
		}
		
		private void UpdateSelectorPosition()
		{
			if( m_SelectedObject != null )
			{
				// Puts the marker at the selection's XY on the z = 0 plane; without a selection it
				// is parked at (0,0,1).
				m_Selector.position = new Vector3( m_SelectedObject.position.x, m_SelectedObject.position.y, 0 );
			}
			else
			{
				m_Selector.position = Vector3.forward;
			}
		}
		
		/// <summary>
		/// Builds hidden cube and cylinder primitives only to borrow their meshes: index 0 is the
		/// cube and index 1 is the cylinder, assigned by post. The 13 colours are indexed by
		/// gravity point, and index 0 is also used for the formation without gravity points.
		/// </summary>
		private void CreatePatterns()
		{
			m_Pattern = new Mesh[ 2 ];
			
			GameObject prim = GameObject.CreatePrimitive( PrimitiveType.Cube );
			prim.SetActive( false );
			m_Pattern[ 0 ] = prim.GetComponent< MeshFilter >().mesh;
			
			prim = GameObject.CreatePrimitive( PrimitiveType.Cylinder );
			prim.SetActive( false );
			m_Pattern[ 1 ] = prim.GetComponent< MeshFilter >().mesh;
			
			m_ColorTable = new Color[ 13 ];
			m_ColorTable[ 0 ] = Color.Lerp( Color.yellow, Color.red, 0.75f );
			m_ColorTable[ 1 ] = Color.blue;
			m_ColorTable[ 2 ] = Color.cyan;
			m_ColorTable[ 3 ] = Color.Lerp( Color.gray, Color.black, 0.5f );
			m_ColorTable[ 4 ] = Color.green;
			m_ColorTable[ 5 ] = Color.Lerp( Color.red, Color.black, 0.5f );
			m_ColorTable[ 6 ] = Color.yellow;
			m_ColorTable[ 7 ] = Color.red;
			m_ColorTable[ 8 ] = Color.Lerp( Color.yellow, Color.red, 0.5f );
			m_ColorTable[ 9 ] = Color.Lerp( Color.blue, Color.red, 0.5f );
			m_ColorTable[ 10 ] = Color.Lerp( Color.magenta, Color.red, 0.5f );
			m_ColorTable[ 11 ] = Color.Lerp( Color.cyan, Color.green, 0.5f );
			m_ColorTable[ 12 ] = new Color( 0.33f, 0.44f, 0.44f );
		}

		/// <summary>
		/// Each player is a small kinematic cube on layer 14, so the pick raycast in MoveObject can
		/// hit it. It starts inactive until TogglePlayer shows its row.
		/// </summary>
		private GameObject CreatePlayer()
		{
			GameObject player = GameObject.CreatePrimitive( PrimitiveType.Cube );
			player.AddComponent< Rigidbody >();
			player.rigidbody.isKinematic = true;
			player.transform.localScale = new Vector3( 0.1f, 0.1f, 0.1f );
			player.SetActive( false );
			player.layer = 14;
			player.renderer.material.shader = Shader.Find( "Fenmetra/Highlight_Color" );
			
			return player;
		}
		
		private void CreatePlayers()
		{
			m_PlayersObjects = new GameObject[ 13, 4 ];
			
			for( int i = 0; i < 13; i++ )
			{
				for( int j = 0; j < 4; j++ )
				{
					m_PlayersObjects[ i, j ] = CreatePlayer();
				}
			}
		}
		
		/// <summary>
		/// Shows one player of a gravity point's formation. If the table has no formation for this
		/// mode, phase, team and point, one is created at that point's stored position and the
		/// table is marked dirty, so later saves always find it.
		/// </summary>
		private void RefreshPlayer( EGravityPoint gravityPoint, int playerIndex )
		{
			if( m_PlayersObjects != null )
			{
				GameObject player = m_PlayersObjects[ (int) gravityPoint, playerIndex ];
				
				Formation formation = m_FormationTable.FindFormation( m_GameMode, m_GamePhase, Team, gravityPoint );
				if( formation == null )
				{
					formation = Formation.CreateFormation( m_GameMode, m_GamePhase, gravityPoint, Team, m_FormationTable.GetGravityPoint( m_GamePhase, gravityPoint ) );
					m_FormationTable.AddFormation( m_GameMode, formation );
					m_IsDirty = true;
				}
				Formation.SPlayer playerData = formation.Players[ playerIndex ];
				
				// A Defender is drawn as a cube, a MidField as an upright cylinder, and a Striker
				// as a cylinder turned 45 degrees about Z.
				switch( playerData.Post )
				{
				case EPost.Defender:
					player.GetComponent< MeshFilter >().mesh = m_Pattern[ 0 ];
					break;
				case EPost.MidField:
					player.GetComponent< MeshFilter >().mesh = m_Pattern[ 1 ];
					player.transform.eulerAngles = Vector3.zero;
					break;
				case EPost.Striker:
					player.GetComponent< MeshFilter >().mesh = m_Pattern[ 1 ];
					player.transform.eulerAngles = new Vector3( 0, 0, 45 );
					break;
				}
				
				// Converts relative to world. With corner (-2,-1) and size (4,2), relative
				// (0.25,0.5) becomes (-1,0), drawn at z = -1.
				Vector3 position = playerData.RelativePosition;
				position.z = -1.0f;
				position.x *= m_FieldSize.x;
				position.y *= m_FieldSize.y;
				position.x += m_BottomLeftCorner.x;
				position.y += m_BottomLeftCorner.y;
				player.transform.position = position;
				
				player.renderer.material.color = m_ColorTable[ (int)gravityPoint ];
				
				// The player holding the ball at start is hidden and moved to layer 8, which takes
				// it out of the layer 14 pick raycast.
				if( playerData.IsBallHolderAtStart )
				{
					player.layer = 8;
					player.renderer.enabled = false;
				}
				else
				{
					player.layer = 14;
					player.renderer.enabled = true;
				}
			}
		}
		
		/// <summary>
		/// Same as the overload above, but for the single formation stored under
		/// EGravityPoint.Count, drawn with row 0 and colour 0. A missing formation is created
		/// centred at (0.33,0.5).
		/// </summary>
		private void RefreshPlayer( int playerIndex )
		{
			if( m_PlayersObjects != null )
			{
				GameObject player = m_PlayersObjects[ 0, playerIndex ];
				
				Formation formation = m_FormationTable.FindFormation( m_GameMode, m_GamePhase, Team, EGravityPoint.Count );
				if( formation == null )
				{
					formation = Formation.CreateFormation( m_GameMode, m_GamePhase, EGravityPoint.Count, Team, new Vector2( 0.33f, 0.5f ) );
					m_FormationTable.AddFormation( m_GameMode, formation );
					m_IsDirty = true;
				}
				Formation.SPlayer playerData = formation.Players[ playerIndex ];
				
				switch( playerData.Post )
				{
				case EPost.Defender:
					player.GetComponent< MeshFilter >().mesh = m_Pattern[ 0 ];
					break;
				case EPost.MidField:
					player.GetComponent< MeshFilter >().mesh = m_Pattern[ 1 ];
					player.transform.eulerAngles = Vector3.zero;
					break;
				case EPost.Striker:
					player.GetComponent< MeshFilter >().mesh = m_Pattern[ 1 ];
					player.transform.eulerAngles = new Vector3( 0, 0, 45 );
					break;
				}
				
				Vector3 position = playerData.RelativePosition;
				position.z = -1.0f;
				position.x *= m_FieldSize.x;
				// Corner attack phases are shown mirrored vertically. A stored y of 0.2 is drawn
				// at 0.8 of the field height, and SaveFormation applies the inverse.
				if( GamePhase == EGamePhase.RightCornerAttack || GamePhase == EGamePhase.LeftCornerAttack )
				{
					position.y = 1 - position.y;
				}
				position.y *= m_FieldSize.y;
				position.x += m_BottomLeftCorner.x;
				position.y += m_BottomLeftCorner.y;
				player.transform.position = position;

				player.renderer.enabled = true;
				player.layer = 14;
				
				player.renderer.material.color = m_ColorTable[ 0 ];
			}
		}
		
		/// <summary>
		/// Shows or hides the four players of one row of m_PlayersObjects, given the row index.
		/// </summary>
		private void TogglePlayer( int gravityPoint, bool active )
		{
			if( m_PlayersObjects != null )
			{
				for( int i= 0; i < 4; i++ )
				{
					m_PlayersObjects[ gravityPoint, i ].SetActive( active );
				}
			}
		}
		
		/// <summary>
		/// Writes the four players' world positions back into the matching formation. It relies on
		/// the formation existing, which RefreshPlayer guarantees for every row it has drawn.
		/// </summary>
		private void SaveFormation( EGravityPoint gravityPoint )
		{
			if( m_PlayersObjects != null )
			{
				Formation formation = m_FormationTable.FindFormation( m_GameMode, m_GamePhase, Team, gravityPoint );
				
				for( int i = 0; i < 4; i++ )
				{
					GameObject player = null;
					if( gravityPoint == EGravityPoint.Count )
					{
						player = m_PlayersObjects[ 0, i ];
					}
					else
					{
						player = m_PlayersObjects[ (int)gravityPoint, i ];
					}
					
					Vector3 position = player.transform.position;
					if( GamePhase == EGamePhase.RightCornerAttack || GamePhase == EGamePhase.LeftCornerAttack )
					{
						// Undoes the mirroring of RefreshPlayer about the field's centre line.
						// With bottom 0 and height 2, a world y of 0.4 is stored as 1.6.
						position.y = m_FieldSize.y - ( position.y - m_BottomLeftCorner.y ) + m_BottomLeftCorner.y;
					}
					formation.SetPlayerPosition( i, position, m_BottomLeftCorner, m_FieldSize );
				}
			}
		}
		
		private void ClearSelection()
		{
			m_ObjectInMove = null;
			m_SelectedObject = null;
		}
		
		private void CreatePreview()
		{
			// The preview cube is white, starts at the field centre, and sits at z = -2 in front
			// of the players. It is on layer 14, so it can be picked and dragged.
			m_PreviewGravityPoint = GameObject.CreatePrimitive( PrimitiveType.Cube );
			m_PreviewGravityPoint.AddComponent< Rigidbody >();
			m_PreviewGravityPoint.rigidbody.isKinematic = true;
			m_PreviewGravityPoint.transform.localScale = new Vector3( 0.1f, 0.1f, 0.1f );
			m_PreviewGravityPoint.renderer.material.color = Color.white;
			m_PreviewGravityPoint.layer = 14;
			m_PreviewGravityPoint.name = "Preview";
			m_PreviewGravityPoint.transform.position = new Vector3( m_BottomLeftCorner.x + m_FieldSize.x * 0.5f, m_BottomLeftCorner.y + m_FieldSize.y * 0.5f, -2.0f );
			
			m_PreviewGravityPoint.SetActive( false );

			m_PreviewPlayerObjects = new GameObject[ 4 ];
			for( int i = 0; i < 4; i++ )
			{
				m_PreviewPlayerObjects[ i ] = GameObject.CreatePrimitive( PrimitiveType.Cube );
				m_PreviewPlayerObjects[ i ].transform.localScale = new Vector3( 0.1f, 0.1f, 0.1f );
				m_PreviewPlayerObjects[ i ].SetActive( false );
				m_PreviewPlayerObjects[ i ].layer = 14;
				m_PreviewPlayerObjects[ i ].renderer.material.shader = Shader.Find( "Fenmetra/Highlight_Color" );
			}
		}
		
		/// <summary>
		/// Turns the preview cube's world position into relative coordinates. FindMatchingFormation
		/// then supplies the formation for that spot, and its four players are laid out with the
		/// same post shapes as the edited players.
		/// </summary>
		private void RefreshPreview()
		{
			if( m_PreviewGravityPoint == null )
			{
				CreatePreview();
			}
			
			Vector2 position = m_PreviewGravityPoint.transform.position;
			position.x -= m_BottomLeftCorner.x;
			position.y -= m_BottomLeftCorner.y;
			position.x /= m_FieldSize.x;
			position.y /= m_FieldSize.y;
			
			Formation formation = m_FormationTable.FindMatchingFormation( m_GameMode, m_GamePhase, m_Team, position, true );
			
			for( int i = 0; i < 4; i++ )
			{
				Formation.SPlayer playerData = formation.Players[ i ];
				
				switch( playerData.Post )
				{
				case EPost.Defender:
					m_PreviewPlayerObjects[ i ].GetComponent< MeshFilter >().mesh = m_Pattern[ 0 ];
					break;
				case EPost.MidField:
					m_PreviewPlayerObjects[ i ].GetComponent< MeshFilter >().mesh = m_Pattern[ 1 ];
					m_PreviewPlayerObjects[ i ].transform.eulerAngles = Vector3.zero;
					break;
				case EPost.Striker:
					m_PreviewPlayerObjects[ i ].GetComponent< MeshFilter >().mesh = m_Pattern[ 1 ];
					m_PreviewPlayerObjects[ i ].transform.eulerAngles = new Vector3( 0, 0, 45 );
					break;
				}
				
				// In the Default phase, the ball holder is placed on the preview cube itself, made
				// transparent and moved to layer 8, so it cannot be picked.
				if( playerData.IsBallHolderAtStart && GamePhase == EGamePhase.Default )
				{
					m_PreviewPlayerObjects[ i ].layer = 8;
					m_PreviewPlayerObjects[ i ].renderer.material.color = Color.clear;
					m_PreviewPlayerObjects[ i ].transform.position = m_PreviewGravityPoint.transform.position;
				}
				else
				{
					m_PreviewPlayerObjects[ i ].layer = 14;
					m_PreviewPlayerObjects[ i ].renderer.material.color = Color.Lerp( Color.white, Color.gray, 0.5f );
					Vector3 position2 = playerData.RelativePosition;
					position2.z = -1.5f;
					position2.x *= m_FieldSize.x;
					position2.y *= m_FieldSize.y;
					position2.x += m_BottomLeftCorner.x;
					position2.y += m_BottomLeftCorner.y;
					m_PreviewPlayerObjects[ i ].transform.position = position2;
				}
			}
		}
		
		private void TogglePreview()
		{
			if( m_PreviewGravityPoint == null )
			{
				CreatePreview();
			}
			
			m_PreviewGravityPoint.SetActive( m_ShowPreview );
			for( int i = 0; i < 4; i++ )
			{
				m_PreviewPlayerObjects[ i ].SetActive( m_ShowPreview );
			}
		}
		
		/// <summary>
		/// Jumps the preview cube onto the clicked preview player and selects the cube. A null
		/// player, meaning no preview player was hit, leaves everything unchanged.
		/// </summary>
		private void SetPreviewBallHolder( Transform player )
		{
			if( player != null )
			{
				m_PreviewGravityPoint.transform.position = player.transform.position;
				RefreshPreview();
				m_SelectedObject = m_PreviewGravityPoint.transform;
				UpdateSelectorPosition();
			}
		}
		
		/// <summary>
		/// True when the selection is one of the preview players. DisplayPlayerPannel uses it to
		/// keep the post editor away from preview objects.
		/// </summary>
		private bool IsPreviewPlayerSelected()
		{
			return UpdateSelectPreviewPlayer( m_SelectedObject ) == m_SelectedObject;
		}
		
		private Transform UpdateControlsPreviewBallHolder( Transform transform )
		{
			if( m_PreviewGravityPoint != null && transform == m_PreviewGravityPoint.transform )
			{
				return transform;
			}
			
			return null;
		}
		
		/// <summary>
		/// Returns the transform only if it is one of the four preview players. It only matches in
		/// the Default phase and after the preview exists.
		/// </summary>
		private Transform UpdateSelectPreviewPlayer( Transform transform )
		{
			if( m_PreviewGravityPoint != null && GamePhase == EGamePhase.Default )
			{
				for( int i = 0; i < 4; i++ )
				{
					if( transform == m_PreviewPlayerObjects[ i ].transform )
					{
						return transform;
					}
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Creates one yellow kinematic cube per gravity point, named after the enum value and
		/// placed from the table for the current phase. They all start hidden.
		/// </summary>
		private void CreateGravityPoints()
		{
			m_GravityPointObjects = new GameObject[ 13 ];
			
			for( int i = 0; i < m_GravityPointObjects.Length; ++i )
			{
				m_GravityPointObjects[ i ] = GameObject.CreatePrimitive( PrimitiveType.Cube );
				m_GravityPointObjects[ i ].AddComponent< Rigidbody >();
				m_GravityPointObjects[ i ].rigidbody.isKinematic = true;
				m_GravityPointObjects[ i ].transform.localScale = new Vector3( 0.1f, 0.1f, 0.1f );
				m_GravityPointObjects[ i ].renderer.material.color = Color.yellow;
				m_GravityPointObjects[ i ].layer = 14;
				m_GravityPointObjects[ i ].name = ( (EGravityPoint) i ).ToString();
				
				Vector3 position = m_FormationTable.GetGravityPoint( GamePhase, (EGravityPoint) i, true );
				position.z = 1;
				position.x *= m_FieldSize.x;
				position.y *= m_FieldSize.y;
				position.x += m_BottomLeftCorner.x;
				position.y += m_BottomLeftCorner.y;
				m_GravityPointObjects[ i ].transform.position = position;
				
				m_GravityPointObjects[ i ].SetActive( false );
			}
			
			// Cubes 0-3 and 9-12 lose their colliders, so only cubes 4-8 can be hit by the pick
			// raycast and dragged. Destroy takes effect at the end of the frame, which is why
			// later code checks collider for null.
			Destroy( m_GravityPointObjects[ 0 ].collider );
			Destroy( m_GravityPointObjects[ 2 ].collider );
			Destroy( m_GravityPointObjects[ 1 ].collider );
			Destroy( m_GravityPointObjects[ 3 ].collider );

			Destroy( m_GravityPointObjects[ 9 ].collider );
			Destroy( m_GravityPointObjects[ 11 ].collider );
			Destroy( m_GravityPointObjects[ 10 ].collider );
			Destroy( m_GravityPointObjects[ 12 ].collider );
		}
		
		private void ClearGravityPointsEditor()
		{
			for( int i = 0; i < m_GravityPointObjects.Length; ++i )
			{
				m_GravityPointObjects[ i ].SetActive( false );
			}
		}
		
		private void RevertGravityPoints()
		{
			RefreshGravityPoints();
		}
		
		/// <summary>
		/// Converts each cube back to relative coordinates. For example, world (0,0) with corner
		/// (-2,-1) and size (4,2) gives (0.5,0.5). The result is stored for the current phase, and
		/// the whole table is written to XML.
		/// </summary>
		private void SaveGravityPoints()
		{
			for( int i = 0; i < m_GravityPointObjects.Length; ++i )
			{
				Vector2 point = m_GravityPointObjects[i].transform.position;
				point.x -= m_BottomLeftCorner.x;
				point.y -= m_BottomLeftCorner.y;
				point.x /= m_FieldSize.x;
				point.y /= m_FieldSize.y;
				
				m_FormationTable.SetGravityPoint( GamePhase, (EGravityPoint) i, point );
			}
			
			SaveFormation();
		}
		
		/// <summary>
		/// In the gravity point mode, every cube is shown yellow and its collider is enabled for
		/// dragging. In the other modes, a cube is shown only if its flag is set, in its gravity
		/// point colour, and with its collider disabled.
		/// </summary>
		private void ToggleGravityPoints()
		{
			if( m_GravityPointObjects == null )
			{
				CreateGravityPoints();
			}
				
			for( int i = 0; i < m_GravityPointObjects.Length; ++i )
			{
				m_GravityPointObjects[ i ].SetActive( m_EditorMode == EEditorMode.GravityPoints || m_GravityPointsFlags[ i ] );
				if( m_EditorMode == EEditorMode.GravityPoints )
				{
					if( m_GravityPointObjects[ i ].collider != null )
					{
						m_GravityPointObjects[ i ].collider.enabled = true;
					}
					m_GravityPointObjects[ i ].renderer.material.color = Color.yellow;
				}
				else
				{
					if( m_GravityPointObjects[ i ].collider != null )
					{						
						m_GravityPointObjects[ i ].collider.enabled = false;
					}
					m_GravityPointObjects[ i ].renderer.material.color = m_ColorTable[ i ];
				}
			}
		}
		
		/// <summary>
		/// Draws the triangulation of gravity points from the table as gizmo lines between the
		/// cubes. It creates the cubes if they do not exist yet, so the net can be drawn before
		/// they were ever shown.
		/// </summary>
		private void DrawGravityPointsNet()
		{
			if( m_ShowGravityPointsNet )
			{
				if( m_EditorMode == EEditorMode.GravityPoints || m_EditorMode == EEditorMode.FormationsWithGravity )
				{
					if( m_GravityPointObjects == null )
					{
						CreateGravityPoints();
					}
					
					Gizmos.color = Color.yellow;
					foreach( FormationTable.Triangle triangle in m_FormationTable.Triangles )
					{
						Gizmos.DrawLine( m_GravityPointObjects[ (int)triangle.A ].transform.position, m_GravityPointObjects[ (int)triangle.B ].transform.position );
						Gizmos.DrawLine( m_GravityPointObjects[ (int)triangle.B ].transform.position, m_GravityPointObjects[ (int)triangle.C ].transform.position );
						Gizmos.DrawLine( m_GravityPointObjects[ (int)triangle.C ].transform.position, m_GravityPointObjects[ (int)triangle.A ].transform.position );
					}
				}
			}
		}
		
		/// <summary>
		/// Moves the existing cubes to the table's positions for the current phase. This is also
		/// how Revert discards unsaved drags.
		/// </summary>
		private void RefreshGravityPoints()
		{
			if( m_GravityPointObjects == null )
			{
				CreateGravityPoints();
			}
				
			for( int i = 0; i < m_GravityPointObjects.Length; ++i )
			{
				Vector3 position = m_FormationTable.GetGravityPoint( GamePhase, (EGravityPoint) i, true );
				position.z = -1;
				position.x *= m_FieldSize.x;
				position.y *= m_FieldSize.y;
				position.x += m_BottomLeftCorner.x;
				position.y += m_BottomLeftCorner.y;
				m_GravityPointObjects[ i ].transform.position = position;
			}
		}
		
		/// <summary>
		/// Returns the transform only if it belongs to one of the gravity point cubes, so clicks on
		/// other layer 14 objects do nothing in this mode.
		/// </summary>
		private Transform UpdateControlsGravityPoints( Transform transform )
		{
			foreach( GameObject gravityPointObject in m_GravityPointObjects )
			{
				if( gravityPointObject.transform == transform )
				{
					return transform;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// The two formation modes share the same player grid, so whichever mode is entered first
		/// creates it.
		/// </summary>
		private void CreateFormationsWithGravity()
		{
			if( m_PlayersObjects == null )
			{
				CreatePlayers();
			}	
		}
		
		/// <summary>
		/// Hides all player rows and gravity cubes, and switches the preview off through
		/// TogglePreview.
		/// </summary>
		private void ClearFormationsWithGravityEditor()
		{
			if( m_PlayersObjects != null )
			{
				for( int i = 0; i < 13; ++i )
				{
					TogglePlayer( i, false );
				}
			}
			
			ClearGravityPointsEditor();
			m_ShowPreview = false;
			TogglePreview();
		}
		
		private void RevertFormationsWithGravity()
		{
			RefreshFormationsWithGravity();
		}
		
		/// <summary>
		/// Saves every gravity point's formation from BottomLeftCorner up to Count, then writes the
		/// whole table to XML.
		/// </summary>
		private void SaveFormationsWithGravity()
		{
			for( EGravityPoint gravityPoint = EGravityPoint.BottomLeftCorner; gravityPoint < EGravityPoint.Count; ++gravityPoint )
			{
				SaveFormation( gravityPoint );
			}
			
			SaveFormation();
		}
		
		/// <summary>
		/// Shows each row of players by its gravity point flag, then applies the same flags to the
		/// gravity cubes.
		/// </summary>
		private void ToggleFormationsWithGravity()
		{
			if( m_PlayersObjects == null )
			{
				CreateFormationsWithGravity();
			}	
			
			for( int i = 0; i < 13; ++i )
			{
				TogglePlayer( i, m_GravityPointsFlags[ i ] );
			}
			
			ToggleGravityPoints();
		}
		
		/// <summary>
		/// Redraws the gravity cubes and all 13×4 players for the current phase and team, then the
		/// preview if it is shown, and drops the selection because the selected object may have
		/// moved.
		/// </summary>
		private void RefreshFormationsWithGravity()
		{
			if( m_PlayersObjects == null )
			{
				CreateFormationsWithGravity();
			}
			
			RefreshGravityPoints();
			
			for( EGravityPoint gravityPoint = EGravityPoint.BottomLeftCorner; gravityPoint < EGravityPoint.Count; ++gravityPoint )
			{
				for( int i = 0; i < 4; ++i )
				{
					RefreshPlayer( gravityPoint, i );
				}
			}
			
			if( m_ShowPreview )
			{
				RefreshPreview();
			}
			m_SelectedObject = null;
		}
		
		/// <summary>
		/// On a hit, records the row and column as the selected gravity point and player for the
		/// player panel.
		/// </summary>
		private Transform UpdateControlsFormationsWithGravity( Transform transform )
		{
			for( int i = 0; i < 13; ++i )
			{
				for( int j = 0; j < 4; ++j )
				{
					if( m_PlayersObjects[ i, j ].transform == transform )
					{
						m_SelectedGravityPoint = i;
						m_SelectedPlayer = j;
						return transform;
					}
				}
			}
			
			return null;
		}
		
		private void CreateFormationsWithoutGravity()
		{
			if( m_PlayersObjects == null )
			{
				CreatePlayers();
			}	
		}
		
		private void ClearFormationsWithoutGravityEditor()
		{
			if( m_PlayersObjects != null )
			{
				TogglePlayer( 0, false );
			}
		}
		
		private void RevertFormationsWithoutGravity()
		{
			RefreshFormationsWithoutGravity();
		}
		
		private void SaveFormationsWithoutGravity()
		{
			SaveFormation( EGravityPoint.Count );
			
			SaveFormation();
		}
		
		/// <summary>
		/// Redraws the four row 0 players from the formation stored under EGravityPoint.Count and
		/// shows that row.
		/// </summary>
		private void RefreshFormationsWithoutGravity()
		{
			if( m_PlayersObjects == null )
			{
				CreateFormationsWithoutGravity();
			}
			
			for( int i = 0; i < 4; ++i )
			{
				RefreshPlayer( i );
			}
			TogglePlayer( 0, true );
		}
		
		/// <summary>
		/// In corner attack phases, the search starts at player index 1, so the first player cannot
		/// be picked.
		/// </summary>
		private Transform UpdateControlsFormationsWithoutGravity( Transform transform )
		{
			int index = 0;
			if( m_GamePhase == EGamePhase.LeftCornerAttack || m_GamePhase == EGamePhase.RightCornerAttack )
			{
				index = 1;
			}
			
			for( int j = index; j < 4; ++j )
			{
				if( m_PlayersObjects[ 0, j ].transform == transform )
				{
					m_SelectedGravityPoint = (int)EGravityPoint.Count;
					m_SelectedPlayer = j;
					return transform;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Leaving a mode clears its objects first. Entering a mode clamps the phase into that
		/// mode's range: 0..1 for the gravity modes and 2..Count-1 otherwise. The mode's objects
		/// are then rebuilt.
		/// </summary>
		private EEditorMode EditorMode
		{
			get{ return m_EditorMode; }
			set
			{
				if( m_EditorMode != value )
				{
					ClearAllEditor();
					
					m_EditorMode = value;
					switch( value )
					{
					case EEditorMode.GravityPoints:
						m_GamePhase = (EGamePhase) Mathf.Clamp( (int) m_GamePhase, 0, 1 );
						RefreshGravityPoints();
						ToggleGravityPoints();
						break;
					case EEditorMode.FormationsWithGravity:
						m_GamePhase = (EGamePhase) Mathf.Clamp( (int) m_GamePhase, 0, 1 );
						RefreshFormationsWithGravity();
						ToggleFormationsWithGravity();
						break;
					case EEditorMode.FormationsWithoutGravity:
						m_GamePhase = (EGamePhase) Mathf.Clamp( (int) m_GamePhase, 2, (int) EGamePhase.Count - 1 );
						RefreshFormationsWithoutGravity();
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Refreshes only on a real change. The GUI assigns this every frame, so refreshing without
		/// the check would redraw everything each frame.
		/// </summary>
		private EGamePhase GamePhase
		{
			get{ return m_GamePhase; }
			set
			{
				if( m_GamePhase != value )
				{
					m_GamePhase = value;
					switch( m_EditorMode )
					{
					case EEditorMode.GravityPoints:
						RefreshGravityPoints();
						break;
					case EEditorMode.FormationsWithGravity:
						RefreshFormationsWithGravity();
						break;
					case EEditorMode.FormationsWithoutGravity:
						RefreshFormationsWithoutGravity();
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Like GamePhase, this is assigned each frame from the GUI, and the equality check keeps
		/// it from refreshing every frame.
		/// </summary>
		private ETeam Team
		{
			get{ return m_Team; }
			set
			{
				if( m_Team != value )
				{
					m_Team = value;
					switch( m_EditorMode )
					{
					case EEditorMode.GravityPoints:
						RefreshGravityPoints();
						break;
					case EEditorMode.FormationsWithGravity:
						RefreshFormationsWithGravity();
						break;
					case EEditorMode.FormationsWithoutGravity:
						RefreshFormationsWithoutGravity();
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// When switched on, the preview is laid out before its objects are activated.
		/// </summary>
		bool ShowPreview
		{
			get{ return m_ShowPreview; }
			set
			{
				if( m_ShowPreview != value )
				{
					m_ShowPreview = value;
					
					if( m_ShowPreview )
					{
						RefreshPreview();
					}
					TogglePreview();
				}
			}
		}
		
		// GUI
		
		private void StartGUI()
		{
			CreateGUIContents();
			InitialiseAreas();
		}
		
		/// <summary>
		/// First labels each visible player with its number 1-4, in a lighter tint of its gravity
		/// point colour, and each preview player in red. Then it fills the four screen areas
		/// according to the editor mode.
		/// </summary>
		private void OnGUI()
		{	
			if( m_PlayersObjects != null )
			{
				for( int i = 0; i < 13; ++i )
				{
					Color color = m_ColorTable[ i ];
					// Moves each channel 75% of the way to 1; for example, 0 becomes 0.75 and 0.5
					// becomes 0.875. The modulo then wraps a result of exactly 1 back to 0.
					color.r = ( color.r + ( 1.0f - color.r ) * 0.75f ) % 1.0f;
					color.g = ( color.g + ( 1.0f - color.g ) * 0.75f ) % 1.0f;
					color.b = ( color.b + ( 1.0f - color.b ) * 0.75f ) % 1.0f;
					color.a = 1.0f;
					GUI.color = color;
					for( int j = 0; j < 4; ++j )
					{
						if( m_PlayersObjects[ i, j ].activeSelf )
						{
							Vector3 screenPosition = Camera.main.WorldToScreenPoint( m_PlayersObjects[ i, j ].transform.position );
							
							Rect rect = new Rect();
							rect.x = screenPosition.x - 5;
							// WorldToScreenPoint has its origin at the bottom left and GUI has its
							// origin at the top left, so y is flipped. The 10×20 label is then
							// centred on the player.
							rect.y = Screen.height - screenPosition.y - 10;
							rect.width = 10;
							rect.height = 20;
							GUI.Label( rect, ( j + 1 ).ToString() );
						}
					}
				}
			}
			
			if( m_PreviewPlayerObjects != null )
			{
				GUI.color = Color.red;
				for( int j = 0; j < 4; ++j )
				{
					if( m_PreviewPlayerObjects[ j ].activeSelf )
					{
						Vector3 screenPosition = Camera.main.WorldToScreenPoint( m_PreviewPlayerObjects[ j ].transform.position );
	
						Rect rect = new Rect();
						rect.x = screenPosition.x - 5;
						rect.y = Screen.height - screenPosition.y - 10;
						rect.width = 10;
						rect.height = 20;
						GUI.Label( rect, ( j + 1 ).ToString() );
					}
				}
			}
			
			GUI.color = Color.white;
			
			// Top
			GUILayout.BeginArea( GetArea( EArea.Top ) );
			
			switch( EditorMode )
			{
			case EEditorMode.Count:
				DisplayEditorModeChoice();
				break;
			case EEditorMode.GravityPoints:
				DisplayGravityPointEditorMenu();
				break;
			case EEditorMode.FormationsWithGravity:
				DisplayFormationsWithGravityEditorMenu();
				break;
			case EEditorMode.FormationsWithoutGravity:
				DisplayFormationsWithoutGravityEditorMenu();
				break;
			default:
				break;
			}
			
			GUILayout.EndArea();
			
			// Left
			GUILayout.BeginArea( GetArea( EArea.Left ) );
			
			GUILayout.Space(25);
			switch( EditorMode )
			{
			case EEditorMode.GravityPoints:
				break;
			case EEditorMode.FormationsWithGravity:
				DisplayPlayerPannel();
				break;
			case EEditorMode.FormationsWithoutGravity:
				DisplayPlayerPannel();
				break;
			default:
				break;
			}
			
			GUILayout.EndArea();
			
			// Right
			GUILayout.BeginArea( GetArea( EArea.Right ) );
			
			GUILayout.Space(25);
			switch( EditorMode )
			{
			case EEditorMode.GravityPoints:
				DisplayGravityPointEditorPannel();
				break;
			case EEditorMode.FormationsWithGravity:
				DisplayFormationsWithGravityEditorPannel();
				break;
			case EEditorMode.FormationsWithoutGravity:
				DisplayFormationsWithoutGravityEditorPannel();
				break;
			default:
				break;
			}
			
			GUILayout.EndArea();
			
			// Bottom
			GUILayout.BeginArea( GetArea( EArea.Bottom ) );
			
			switch( EditorMode )
			{
			case EEditorMode.GravityPoints:
				DisplayPointEditor();
				break;
			case EEditorMode.FormationsWithGravity:
				DisplayPointEditor();
				break;
			case EEditorMode.FormationsWithoutGravity:
				DisplayPointEditor();
				break;
			default:
				break;
			}
			
			GUILayout.EndArea();
		}
		
		/// <summary>
		/// The phase lists are offset to match the editor modes. The gravity lists show phases 0
		/// and 1, the other list starts at phase 2, and the post list skips post value 0. The team
		/// list has one extra "Default" entry at index Count, and only gravity point 6 starts
		/// visible.
		/// </summary>
		private void CreateGUIContents()
		{
			m_EditorModesContents = new GUIContent[ (int)EEditorMode.Count ];
			for( int i = 0; i < (int)EEditorMode.Count; i++ )
			{
				m_EditorModesContents[ i ] = new GUIContent( ( (EEditorMode)i ).ToString() );
			}
			
			m_GameModesContents = new GUIContent[ (int)EGameMode.Count ];
			for( int i = 0; i < m_GameModesContents.Length; i++ )
			{
				m_GameModesContents[ i ] = new GUIContent( ( (EGameMode)i ).ToString() );
			}
			
			m_OtherGamePhasesContents = new GUIContent[  (int) EGamePhase.Count - 2 ];
			for( int i = 0; i < m_OtherGamePhasesContents.Length; i++ )
			{
				m_OtherGamePhasesContents[ i ] = new GUIContent( ( (EGamePhase)( i + 2 ) ).ToString() );
			}

			m_GravityPointsContents = new GUIContent[ (int)EGravityPoint.Count ];
			for( int i = 0; i < m_GravityPointsContents.Length; i++ )
			{
				m_GravityPointsContents[ i ] = new GUIContent( ( (EGravityPoint)i ).ToString() );
			}
			
			m_TeamsContents = new GUIContent[ (int)ETeam.Count + 1 ];
			for( int i = 0; i < (int)ETeam.Count; i++ )
			{
				m_TeamsContents[ i ] = new GUIContent( ( (ETeam)i ).ToString() );
			}
			m_TeamsContents[ (int)ETeam.Count ] = new GUIContent( "Default" );
			
			
			m_GravityPointsNames = new GUIContent[ (int)EGravityPoint.Count ];
			m_GravityPointsFlags = new bool[ (int)EGravityPoint.Count ];
			for( int i = 0; i < (int)EGravityPoint.Count; i++ )
			{
				m_GravityPointsNames[ i ] = new GUIContent( ( (EGravityPoint)i ).ToString() );
				m_GravityPointsFlags[ i ] = false;
			}
			m_GravityPointsFlags[ 6 ] = true;
			
			m_GravityPointsPhasesContents = new GUIContent[ 2 ];
			for( int i = 0; i < m_GravityPointsPhasesContents.Length; i++ )
			{
				m_GravityPointsPhasesContents[ i ] = new GUIContent( ( (EGamePhase)i ).ToString() );
			}
			
			m_PostsContents = new GUIContent[  (int) EPost.Count - 1 ];
			for( int i = 0; i < m_PostsContents.Length; i++ )
			{
				m_PostsContents[ i ] = new GUIContent( ( (EPost)( i + 1 ) ).ToString() );
			}
		}
		
		/// <summary>
		/// The top strip spans the middle two thirds of the screen width over 19% of the height,
		/// the left and right strips take one sixth each over the full height, and the bottom strip
		/// is the last 15% of the middle.
		/// </summary>
		private void InitialiseAreas()
		{
			m_Areas = new Rect[ 4 ];
			m_Areas[ 0 ] = new Rect( 0.166666666f, 0, 0.666666667f, 0.19f );						// top
			m_Areas[ 1 ] = new Rect( 0, 0, 0.166666666f, 1 );										// left
			m_Areas[ 2 ] = new Rect( 0.833333333f, 0, 0.166666666f, 1 );							// right
			m_Areas[ 3 ] = new Rect( 0.166666666f, 0.85f, 0.666666667f, 0.15f );					// bottom
		}
		
		private Rect GetArea( EArea area )
		{
			Rect rect = new Rect( m_Areas[ (int)area ] );
			rect.x *= Screen.width;
			rect.y *= Screen.height;
			rect.width *= Screen.width;
			rect.height *= Screen.height;
			
			return rect;
		}
		
		/// <summary>
		/// Input.mousePosition has its origin at the bottom left, so y is flipped before it is
		/// tested against the top-left-based GUI areas. A press inside any area is left to the GUI.
		/// </summary>
		private bool IsMouseOnGUI()
		{
			for( EArea area = EArea.Top; area < EArea.Count; ++area )
			{
				Vector2 mousePos = Input.mousePosition;
				mousePos.y =  Screen.height - mousePos.y;
				if( GetArea( area ).Contains( mousePos ) )
				{
					return true;
				}
			}

			return false;
		}
		
		/// <summary>
		/// The button opens a single-column list of modes. Picking an entry other than the current
		/// one switches mode through the EditorMode setter and closes the list; picking the current
		/// one leaves it open.
		/// </summary>
		private void DisplayEditorModeChoice()
		{
			GUILayout.BeginVertical();
			
			if( !m_EditorModeOpen )
			{
				if( EditorMode == EEditorMode.Count )
				{
					if( GUILayout.Button( "Choose an Editor Mode: " ) )
					{
						m_EditorModeOpen = !m_EditorModeOpen;
					}
				}
				else
				{
					if( GUILayout.Button( "EditorMode: " + EditorMode.ToString() ) )
					{
						m_EditorModeOpen = !m_EditorModeOpen;
					}
				}
			}
			
			if( m_EditorModeOpen )
			{
				int newMode = (int)EditorMode;
				newMode = GUILayout.SelectionGrid( newMode, m_EditorModesContents, 1 );
				if( newMode != (int)EditorMode )
				{
					EditorMode = (EEditorMode)newMode;
					m_EditorModeOpen = false;
				}
			}
			
			GUILayout.EndVertical();
		}
		
		/// <summary>
		/// Shows the dragged object's relative position as an editable vector and writes any edit
		/// back in world coordinates. The Vector2 assignment sets z to 0.
		/// </summary>
		private void DisplayPointEditor()
		{
			if( m_ObjectInMove != null )
			{
				Vector2 point = m_ObjectInMove.transform.position;
				point.x -= m_BottomLeftCorner.x;
				point.y -= m_BottomLeftCorner.y;
				point.x /= m_FieldSize.x;
				point.y /= m_FieldSize.y;
				Vector2 newPoint = JalbeVio.GUILayoutTools.VectorField( "Position", point );
				if( newPoint != point )
				{
					newPoint.x *= m_FieldSize.x;
					newPoint.y *= m_FieldSize.y;
					newPoint.x += m_BottomLeftCorner.x;
					newPoint.y += m_BottomLeftCorner.y;
					m_ObjectInMove.transform.position = newPoint;
				}
			}
		}
		
		/// <summary>
		/// Any change to the flags, whether from a single toggle or Show All or Hide All,
		/// re-applies visibility through ToggleFormationsWithGravity once, at the end.
		/// </summary>
		private void DisplayGravityPointsPannel()
		{
			bool flagsChanged = false;
			
			GUILayout.BeginVertical();
			
			if( !m_ShowGravityPointsPannel )
			{
				if( GUILayout.Button( "Show GravityPoints Display" ) )
				{
					m_ShowGravityPointsPannel = true;
				}
			}
			else
			{
				if( GUILayout.Button( "Hide GravityPoints Display" ) )
				{
					m_ShowGravityPointsPannel = false;
				}
				
				for( int i = 0; i < m_GravityPointsContents.Length; i++ )
				{
					bool newFlag = GUILayout.Toggle( m_GravityPointsFlags[ i ], m_GravityPointsContents[ i ] );
					if( newFlag != m_GravityPointsFlags[ i ] )
					{
						m_GravityPointsFlags[ i ] = newFlag;
						flagsChanged = true;
					}
				}
			}
			
			if( GUILayout.Button( "Show All GravityPoints" ) )
			{
				for( int i = 0; i < ( (int)EGravityPoint.Count ); i++ )
				{
					m_GravityPointsFlags[ i ] = true;
				}
				flagsChanged = true;
			}
			
			if( GUILayout.Button( "Hide All GravityPoints" ) )
			{
				for( int i = 0; i < ( (int)EGravityPoint.Count ); i++ )
				{
					m_GravityPointsFlags[ i ] = false;
				}
				flagsChanged = true;
			}
			
			if( flagsChanged )
			{
				ToggleFormationsWithGravity();
			}
			
			GUILayout.EndVertical();
		}

		/// <summary>
		/// For a selected formation player, shows its post as a grid. The grid index is the post
		/// value minus 1, because m_PostsContents starts at post 1.
		/// </summary>
		private void DisplayPlayerPannel()
		{
			if( m_SelectedObject != null && !IsPreviewPlayerSelected() )
			{
				GUILayout.Box( "Player : " + ( m_SelectedPlayer + 1 ).ToString() );
				GUILayout.Space(25);
				Formation formation = m_FormationTable.FindFormation( m_GameMode, m_GamePhase, m_Team, (EGravityPoint)m_SelectedGravityPoint );
				int newPost = GUILayout.SelectionGrid( ( (int)formation.Players[ m_SelectedPlayer ].Post ) - 1, m_PostsContents, 1 );
				if( newPost != ( (int)formation.Players[ m_SelectedPlayer ].Post ) - 1 )
				{
					formation.SetPlayerPost( m_SelectedPlayer, (EPost)( newPost + 1 ) );
					RefreshPlayerDisplay( m_SelectedPlayer );
				}	
			}
		}
		
		/// <summary>
		/// Saves the current positions of the selected gravity point first, because RefreshPlayer
		/// redraws from the table and would otherwise undo unsaved drags.
		/// </summary>
		private void RefreshPlayerDisplay( int playerIndex )
		{
			SaveFormation( (EGravityPoint)m_SelectedGravityPoint );
			if( EditorMode == EEditorMode.FormationsWithGravity )
			{
				RefreshPlayer( (EGravityPoint)m_SelectedGravityPoint, playerIndex );
			}
			else
			{
				RefreshPlayer( playerIndex );
			}
		}
		
		private void DisplayTeamChoice()
		{
			// Team
			if( GUILayout.Button( "Team: " + Team.ToString() ) )
			{
				m_TeamsOpen = !m_TeamsOpen;
			}
			
			if( m_TeamsOpen )
			{
				m_TeamScrollViewCursor = GUILayout.BeginScrollView( m_TeamScrollViewCursor );
				
				// Choosing the last entry, "Default", sets Team to ETeam.Count.
				Team = (ETeam)GUILayout.SelectionGrid( (int)Team, m_TeamsContents, 1 );
				
				GUILayout.EndScrollView();
			}
		}
		
		private void DisplayPreviewButton()
		{
			if( !ShowPreview )
			{
				if( GUILayout.Button( "Show Preview" ) )
				{
					ShowPreview = true;
				}
			}
			else
			{
				if( GUILayout.Button( "Hide Preview" ) )
				{
					ShowPreview = false;
				}
			}
		}
		
		/// <summary>
		/// Save writes the gravity points to XML, and Revert reloads them; both clear the dirty
		/// flag. Close, shown only when nothing is unsaved, returns to no mode.
		/// </summary>
		private void DisplayGravityPointEditorMenu()
		{
			GUILayout.BeginHorizontal( GUILayout.ExpandWidth(true) );
			
			DisplayEditorModeChoice();
			if( m_IsDirty )
			{
				if( GUILayout.Button( "Save" ) )
				{
					SaveGravityPoints();
					m_IsDirty = false;
				}
				
				if( GUILayout.Button( "Revert" ) )
				{
					RevertGravityPoints();
					m_IsDirty = false;
				}
			}
			else
			{
				if( GUILayout.Button( "Close" ) )
				{
					EditorMode = EEditorMode.Count;
				}
			}
			
			GUILayout.EndHorizontal();
		}
		
		private void DisplayGravityPointEditorPannel()
		{
			GUILayout.BeginVertical();
			
			GUILayout.Box( "GamePhase" );
			// Only phases 0 and 1 are offered here, matching the clamp in the EditorMode setter.
			GamePhase = (EGamePhase)GUILayout.SelectionGrid( (int)GamePhase, m_GravityPointsPhasesContents, 1 );
			
			GUILayout.Space(25);
			
			if( !m_ShowGravityPointsNet )
			{
				if( GUILayout.Button( "Show GravityPoints Net" ) )
				{
					m_ShowGravityPointsNet = true;
				}
			}
			else
			{
				if( GUILayout.Button( "Hide GravityPoints Net" ) )
				{
					m_ShowGravityPointsNet = false;
				}
			}
			
			GUILayout.EndVertical();
		}

		private void DisplayFormationsWithGravityEditorMenu()
		{
			GUILayout.BeginHorizontal( GUILayout.ExpandWidth(true) );
			
			DisplayEditorModeChoice();
			if( m_IsDirty )
			{
				if( GUILayout.Button( "Save" ) )
				{
					// Saves every gravity point's formation and writes the table. Revert instead
					// redraws everything from the table.
					SaveFormationsWithGravity();
					m_IsDirty = false;
				}
				
				if( GUILayout.Button( "Revert" ) )
				{
					RevertFormationsWithGravity();
					m_IsDirty = false;
				}
			}
			else
			{
				if( GUILayout.Button( "Close" ) )
				{
					EditorMode = EEditorMode.Count;
				}
			}
			
			GUILayout.EndHorizontal();
		}
		
		private void DisplayFormationsWithGravityEditorPannel()
		{
			GUILayout.Box( "GamePhase" );
			GamePhase = (EGamePhase)GUILayout.SelectionGrid( (int)GamePhase, m_GravityPointsPhasesContents, 1 );
			
			GUILayout.Space(25);
			
			DisplayPreviewButton();
			
			if( !m_ShowGravityPointsNet )
			{
				if( GUILayout.Button( "Show GravityPoints Net" ) )
				{
					m_ShowGravityPointsNet = true;
				}
			}
			else
			{
				if( GUILayout.Button( "Hide GravityPoints Net" ) )
				{
					m_ShowGravityPointsNet = false;
				}
			}

			GUILayout.Space(25);
			
			DisplayGravityPointsPannel();
			
			GUILayout.Space(25);
			
			DisplayTeamChoice();
		}

		private void DisplayFormationsWithoutGravityEditorMenu()
		{
			GUILayout.BeginHorizontal( GUILayout.ExpandWidth(true) );
			
			DisplayEditorModeChoice();
			if( m_IsDirty )
			{
				if( GUILayout.Button( "Save" ) )
				{
					// Saves the single formation under EGravityPoint.Count and writes the table.
					SaveFormationsWithoutGravity();
					m_IsDirty = false;
				}
				
				if( GUILayout.Button( "Revert" ) )
				{
					RevertFormationsWithoutGravity();
					m_IsDirty = false;
				}
			}
			else
			{
				if( GUILayout.Button( "Close" ) )
				{
					EditorMode = EEditorMode.Count;
				}
			}
			
			GUILayout.EndHorizontal();
		}
		
		private void DisplayFormationsWithoutGravityEditorPannel()
		{	
			GUILayout.Box( "GamePhase" );
			// The list starts at phase 2, so the grid index is shifted by 2 each way. For example,
			// phase 3 is shown as entry 1.
			GamePhase = (EGamePhase)( GUILayout.SelectionGrid( (int)GamePhase - 2, m_OtherGamePhasesContents, 1 ) + 2 );

			GUILayout.Space(25);
			
			DisplayTeamChoice();
		}

		#endregion
	}
}
