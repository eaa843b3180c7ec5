/*
 * Turns one PlayStation pad button into an input command: the base InputCommand calls Compute each
 * frame, and Compute queries UnityEngine.Input for a key code built from the pad and button enums.
 * It returns whether to fire, plus an optional parameter that the base forwards to listeners. The
 * modes behave as in the mouse and Xbox commands. Pad, button and mode are serialized after the
 * base name.
 */
using JalbeVio;
using JalbeVio.Data;


namespace JalbeVio.XKInput
{
	// -------------------------------------------------------------------------------
	//
	// Class Implementation
	//
	// -------------------------------------------------------------------------------



	#region Class CommandPlayStation
	public class CommandPlayStation : 
		InputCommand,
		IStringSerializer,
		ICommandButtonInput,
		ICommandGamePad,
		ICommandPlayStation
	{
		#region ICommandPlayStation Implementation

		private EPlayStationButton		m_ButtonName								= EPlayStationButton.Cross;	// Identifier for the button.
		public EPlayStationButton		ButtonName { get { return m_ButtonName; } set { m_ButtonName = value; } }

		private EPadIndex				m_Pad										= EPadIndex.Pad0;
		public EPadIndex				Pad { get { return m_Pad; } set { m_Pad = value; } }
		
		/// <summary>
		/// Defaults to UpStart, so an unconfigured command fires only on the frame the button is
		/// released.
		/// </summary>
		private EButtonMode				m_Mode										= EButtonMode.UpStart;
		public EButtonMode				Mode { get { return m_Mode; } set { m_Mode = value; } }


		public CommandPlayStation() : base() {}
		public CommandPlayStation(string name) : base(name) {}

		protected override bool Compute( out object param )
		{
			param = null;

			// The key code is the plain sum of the pad and button enum values. Changing the
			// numbers of either enum therefore changes which key is read, and every pad and button
			// pairing must add up to a valid KeyCode.
			if( m_Mode == EButtonMode.HoldOnly )					{ return UnityEngine.Input.GetKey(			(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName));		}	// Is down
			else if( m_Mode == EButtonMode.DownStart )				{ return UnityEngine.Input.GetKeyDown(		(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName));		}	// Start press
			else if( m_Mode == EButtonMode.Up )						{ return !UnityEngine.Input.GetKey(			(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName));		}	// Is up
			else if( m_Mode == EButtonMode.UpStart )				{ return UnityEngine.Input.GetKeyUp(		(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName));		}	// Start release
			else
			if( m_Mode == EButtonMode.Start )
			{
				// Start fires true on the press frame and false on the release frame, and reports
				// nothing on the frames between.
				if( UnityEngine.Input.GetKeyDown(	(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName)))	{ param = true;	return true; }		// Start press
				if( UnityEngine.Input.GetKeyUp(		(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName)))	{ param = false;return true; }		// Start release
			}
			else if( m_Mode == EButtonMode.HoldAndRelease )			{ if( UnityEngine.Input.GetKey(		(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName)))	{ param = true;		return true; }		// Send if down.
																	  if( UnityEngine.Input.GetKeyUp(	(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName)))	{ param = false;	return true; }	}	// Send if release
			else if( m_Mode == EButtonMode.StreamAndStarts )		{ param = new bool[] {	UnityEngine.Input.GetKey(	(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName)), 
																							UnityEngine.Input.GetKeyUp(	(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName))||
																							UnityEngine.Input.GetKeyDown(	(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName)) };
																  return true;																								}
			// Reached for an unknown mode, or for Start and HoldAndRelease on frames with nothing
			// to report.
			return false;
		}

		#endregion


	
		#region IStringSerializer Implementation

		public override string SerializeS()
		{
			string buffer = base.SerializeS();

			// Fields are written as pad, button, mode with ';' between them. This is the order
			// UnSerializeS reads, so reordering either side breaks loading of saved configs.
			buffer += StringSerializer.SerializeS((int)m_Pad);			buffer += ';';
			buffer += StringSerializer.SerializeS((int)m_ButtonName);	buffer += ';';
			buffer += StringSerializer.SerializeS((int)m_Mode);

			return buffer;
		}

		public override void UnSerializeS( string buffer, ref int idx )
		{ 
			base.UnSerializeS(buffer, ref idx);

			int		_Value = 0;

			StringSerializer.UnSerializeS( buffer, ref idx, out _Value );	m_Pad = (EPadIndex)_Value;
			StringSerializer.UnSerializeS( buffer, ref idx, out _Value );	m_ButtonName = (EPlayStationButton)_Value;
			StringSerializer.UnSerializeS( buffer, ref idx, out _Value );	m_Mode = (EButtonMode)_Value;
		}
	
		#endregion
	}
	#endregion
}
