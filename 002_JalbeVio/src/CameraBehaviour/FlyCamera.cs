/*
 * Runs a free-flying camera steered by keyboard and mouse, which can instead follow a parent node
 * or look at a target node. Each frame, Update toggles the lock, adjusts the shift multiplier,
 * moves and turns the camera, then handles F1–F12 pose presets kept in PlayerPrefs. Moving and
 * turning are skipped while locked. The stored mouse position is still refreshed every frame, so
 * unlocking causes no jump. OnGUI draws a help panel and the lock state.
 */
using UnityEngine;

namespace JalbeVio.CameraBehaviour
{
	[AddComponentMenu( "FenmetraTools/Camera/FlyCamera" )]
	public class FlyCamera : IxteFen
	{
		[SerializeField] private Color m_HelpColor = Color.red;
		[SerializeField] private float m_MainSpeed = 25.0f; //regular speed
		/// <summary>
		/// Fraction by which + and - scale m_Shift on each press: with 0.1, minus multiplies it by
		/// 0.9 and plus by 1.1.
		/// </summary>
		[SerializeField] private float m_ShiftModulation = 0.1f;
		/// <summary>
		/// Movement multiplier while Shift is held; UpdateShiftModulation changes it at runtime.
		/// </summary>
		[SerializeField] private float m_Shift = 0.5f;
		[SerializeField] private float m_MouseSensitivity = 0.25f;
		[SerializeField] private bool m_DisplayGuiAtStart = true;
		
		[SerializeField] private Transform m_ParentNode = null;
		[SerializeField] private Transform m_TargetNode = null;
		/// <summary>
		/// Lets the mouse steer even when a parent node is set; it is forced off whenever a target
		/// node exists.
		/// </summary>
		[SerializeField] private bool m_FreeTargeting = false;
		[SerializeField] private bool m_Locked = false;
		
		private bool m_DisplayGui = true;
		
		/// <summary>
		/// Mouse position of the previous frame; OrientateCamera also uses it as scratch space
		/// within a frame.
		/// </summary>
		private Vector3 m_LastMouse = Vector3.zero;
		private Vector3 m_LastPosition = Vector3.zero;
		private Quaternion m_LastRotation = Quaternion.identity;
		/// <summary>
		/// F key whose preset is being previewed, or None; only one preview can run at a time.
		/// </summary>
		private KeyCode m_PrevisualizeKey = KeyCode.None;
		
		
		
		public float MainSpeed
		{
			get { return m_MainSpeed; }
			set { m_MainSpeed = value; }
		}
		public float MouseSensitivity
		{
			get { return m_MouseSensitivity; }
			set { m_MouseSensitivity = value; }
		}
		public Transform ParentNode
		{
			get { return m_ParentNode; }
			set { m_ParentNode = value; }
		}
		public Transform TargetNode
		{
			get { return m_TargetNode; }
			set { m_TargetNode = value; }
		}
		public bool FreeTargeting
		{
			get { return m_FreeTargeting; }
			set { m_FreeTargeting = value; }
		}
		
		protected override void Start( )
		{
			base.Start();
			// Seeds the previous mouse position so the first frame sees no mouse delta.
			m_LastMouse = Input.mousePosition;
		}
		
		protected override void Update( )
		{
			// The lock toggles first, so a right click in this frame already decides whether the
			// camera moves.
			UpdateLocking( );
			UpdateShiftModulation( );
			UpdateTransform( );
			SaveAndLoadPresets( );
			
			if( Input.GetKeyDown( KeyCode.H ) )
				m_DisplayGui = !m_DisplayGui;
		}
		
		void OnEnable( )
		{
			m_DisplayGui = m_DisplayGuiAtStart;
		}
		
		private void OnGUI( )
		{
			if( m_DisplayGui )
			{
				GUIStyle style = new GUIStyle( );
				style.alignment = TextAnchor.UpperRight;
				Rect rect = ScreenDevice.CreateRect( 05.0f / 100.0f, 05.0f / 100.0f, 90.0f / 100.0f, 90.0f / 100.0f );
				
				string text = "";
				
				// The leading blank line leaves the top row free for the Locked label drawn later
				// in the same area.
				text += "\n";
				text += "FlyCamera shortcuts...\n";
				text += "\n";
				text += "Move: Arrows\n";
				text += "Modulate move speed: Shift\n";
				text += "Modulate move speed modulation: + and -\n";
				text += "\n";
				text += "Create Preset: Control + F1 - F12\n";
				text += "Goto Preset: Shift + F1 - F12\n";
				text += "Previsualize Preset: F1 - F12\n";
				text += "\n";
				text += "Lock / Unlock Camera: Right Click\n";
				text += "\n";
				text += "\n";
				text += "A few more ajustments can be made on this script (Look for Camera3D)\n";
				text += "\n";
				text += "\n";
				text += "\n";
				text += "Deactivate FlyCam: F + C\n";
				text += "Show / Hide Help: H\n";
				
				style.normal.textColor = m_HelpColor;
				GUI.Label( rect, text, style );

				// Drawn with the same right-aligned style over the same area, so it lands on the
				// blank first line of the help text.
				text = "Locked: " + m_Locked + "\n";
				if( m_Locked ) 
					style.normal.textColor = Color.red;
				else 
					style.normal.textColor = Color.green;
				
				GUI.Label( ScreenDevice.CreateRect( 05.0f / 100.0f, 05.0f / 100.0f, 90.0f / 100.0f, 90.0f / 100.0f ), text, style );
			}
		}
		
		//======================================================================================
		// private member functions
		//======================================================================================
		private Vector3 GetBaseInput( )
		{ //returns the basic values, if it's 0 than it's not active.
			// Sums camera-local axes, so two keys held together give a diagonal of length about
			// 1.41, not 1.
			Vector3 p_Velocity = Vector3.zero;
			if( Input.GetKey( KeyCode.UpArrow ) )
				p_Velocity += transform.forward;
			if( Input.GetKey( KeyCode.DownArrow ) )
				p_Velocity -= transform.forward;
			if( Input.GetKey( KeyCode.LeftArrow ) )
				p_Velocity -= transform.right;
			if( Input.GetKey( KeyCode.RightArrow ) )
				p_Velocity += transform.right;
			if( Input.GetKey( KeyCode.PageUp ) )
				p_Velocity += transform.up;
			if( Input.GetKey( KeyCode.PageDown ) )
				p_Velocity -= transform.up;
			return p_Velocity;
		}
		
		private void UpdateLocking( )
		{
			if( Input.GetMouseButtonDown( 1 ) )
				m_Locked = !m_Locked;
		}
		
		private void UpdateShiftModulation( )
		{
			// The factors compound and don't cancel: 0.5 becomes 0.45 after minus, then 0.495
			// after a following plus.
			if( Input.GetKeyDown( KeyCode.KeypadMinus ) || Input.GetKeyDown( KeyCode.Minus ) )
				m_Shift *= ( 1.0f - m_ShiftModulation );
			else if( Input.GetKeyDown( KeyCode.KeypadPlus ) || Input.GetKeyDown( KeyCode.Plus ) )
				m_Shift *= ( 1.0f + m_ShiftModulation );
		}
		
		private void UpdateTransform( )
		{
			if( !m_Locked )
			{
				// A target node wins over free targeting, so the flag is cleared on each unlocked
				// frame while one is set.
				if( m_TargetNode != null )
					m_FreeTargeting = false;
				
				MoveCamera( );
				OrientateCamera( );
			}
			// Must run after OrientateCamera, which overwrites m_LastMouse with Euler angles; this
			// resets it to a mouse position for the next frame's delta, also while locked.
			m_LastMouse = Input.mousePosition;
		}
		
		private void OrientateCamera( )
		{
			// Precedence: target node first, then mouse steering when there is no parent or free
			// targeting is on, then copying the parent's rotation.
			if( m_TargetNode != null )
				transform.LookAt( m_TargetNode );
			else if( m_ParentNode == null || m_FreeTargeting )
			{
				// Example: a mouse move of (10, 4) pixels with sensitivity 0.25 adds -1 degree of
				// pitch and 2.5 degrees of yaw; roll is forced to 0.
				m_LastMouse = Input.mousePosition - m_LastMouse;
				m_LastMouse = new Vector3( -m_LastMouse.y * m_MouseSensitivity, m_LastMouse.x * m_MouseSensitivity, 0.0f );
				m_LastMouse = new Vector3( transform.eulerAngles.x + m_LastMouse.x, transform.eulerAngles.y + m_LastMouse.y, 0.0f );
				transform.eulerAngles = m_LastMouse;
			}
			else if( m_ParentNode != null )
			{
				transform.eulerAngles = m_ParentNode.eulerAngles;
			}
		}
		
		private void MoveCamera( )
		{
			// With a parent, the camera snaps to its position and keyboard movement is ignored.
			if( m_ParentNode != null )
				transform.position = m_ParentNode.position;
			else
			{
				Vector3 p_Velocity = GetBaseInput( );
				if( Input.GetKey( KeyCode.LeftShift ) || Input.GetKey( KeyCode.RightShift ) )
					p_Velocity *= m_Shift;
				// Example: Up plus Shift, with m_Shift 0.5, speed 25 and a 0.02 s frame, moves
				// 0.25 units forward.
				p_Velocity *= m_MainSpeed;
				p_Velocity *= Time.deltaTime;
				// Removes the world vertical part so movement stays level; Control is also the
				// store-preset modifier.
				if( Input.GetKey( KeyCode.LeftControl ) || Input.GetKey( KeyCode.RightControl ) )
					p_Velocity.y = 0.0f;
				
				transform.position += p_Velocity;
			}
		}
		
		//======================================================================================
		// Save and load presets
		//======================================================================================
		private void SaveAndLoadPresets( )
		{
			// Relies on F1 to F12 being consecutive KeyCode values.
			for( KeyCode k = KeyCode.F1; k <= KeyCode.F12; ++k )
			{
				if( Input.GetKeyDown( k ) )
				{
					string keyToString = k.ToString( );
					// Control + F stores the current pose, Shift + F jumps to the stored pose and
					// locks the camera, and F alone previews it while held.
					if( Input.GetKey( KeyCode.LeftControl ) || Input.GetKey( KeyCode.RightControl ) )
						StoreKey( keyToString );
					else if( Input.GetKey( KeyCode.LeftShift ) || Input.GetKey( KeyCode.RightShift ) )
					{
						if( HasKey( keyToString ) )
						{
							RevertKey( keyToString );
							m_Locked = true;
						}
					}
					else if( HasKey( keyToString ) && m_PrevisualizeKey == KeyCode.None )
					{
						// Saves the current pose so releasing the same key can bring it back.
						m_LastPosition = transform.position;
						m_LastRotation = transform.rotation;
						m_PrevisualizeKey = k;
						RevertKey( keyToString );
					}
				}
				else if( Input.GetKeyUp( k ) && m_PrevisualizeKey == k )
				{
					// Releasing the previewed key restores the pose saved before the preview.
					transform.position = m_LastPosition;
					transform.rotation = m_LastRotation;
					m_PrevisualizeKey = KeyCode.None;
				}
			}
		}
		
		private bool HasKey( string key )
		{
			// Only the position entry is checked; entries are named like "F3Pos" and "F3Rot".
			return PlayerPrefs.HasKey( key + "Pos" );
		}
		
		private void StoreKey( string key )
		{
			string pos = JalbeVio.Data.Str.ToString( transform.position );
			string rot = JalbeVio.Data.Str.ToString( transform.rotation );
			PlayerPrefs.SetString( key + "Pos", pos );
			PlayerPrefs.SetString( key + "Rot", rot );
		}
		
		private void RevertKey( string key )
		{
			string pos = PlayerPrefs.GetString( key + "Pos", "" );
			string rot = PlayerPrefs.GetString( key + "Rot", "" );
			// A missing entry is read as an empty string; Vector3.up and Quaternion.identity go in
			// as the second argument.
			transform.position = JalbeVio.Data.Str.FromString( pos, Vector3.up );
			transform.rotation = JalbeVio.Data.Str.FromString( rot, Quaternion.identity );
		}
	}
}
