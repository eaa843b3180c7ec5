/*
 * Maps one Xbox pad button to an input command. Each frame the base InputCommand calls Compute,
 * which reads, through UnityEngine.Input, a key code formed from the pad and button enums, in the
 * way the EButtonMode asks. It returns whether to fire, plus an optional parameter that the base
 * forwards to listeners. Pad, button and mode are the only state, and they are serialized after
 * the base name.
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

	#region Class CommandXbox
	public class CommandXbox : 
		InputCommand,
		IStringSerializer,
		ICommandButtonInput,
		ICommandGamePad,
		ICommandXbox
	{
		#region ICommandXbox Implementation

		/// <summary>
		/// Left at the enum's zero value when not set, unlike the PlayStation command, which starts
		/// at Cross.
		/// </summary>
		private EXboxButton				m_ButtonName;	// Identifier for the button.
		public EXboxButton				ButtonName { get { return m_ButtonName; } set { m_ButtonName = value; } }

		private EPadIndex				m_Pad										= EPadIndex.Pad0;
		public EPadIndex				Pad { get { return m_Pad; } set { m_Pad = value; } }
		
		private EButtonMode				m_Mode										= EButtonMode.UpStart;
		public EButtonMode				Mode { get { return m_Mode; } set { m_Mode = value; } }


		public CommandXbox() : base() {}
		public CommandXbox(string name) : base(name) {}

		protected override bool Compute( out object param )
		{
			param = null;

			// The key code is the sum of the pad and button values. HoldOnly and Up fire on every
			// frame their state lasts, and DownStart and UpStart on a single frame, all with a
			// null param.
			if( m_Mode == EButtonMode.HoldOnly )					{ return UnityEngine.Input.GetKey(			(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName));		}	// Is down
			else if( m_Mode == EButtonMode.DownStart )				{ return UnityEngine.Input.GetKeyDown(		(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName));		}	// Start press
			else if( m_Mode == EButtonMode.Up )						{ return !UnityEngine.Input.GetKey(			(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName));		}	// Is up
			else if( m_Mode == EButtonMode.UpStart )				{ return UnityEngine.Input.GetKeyUp(		(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName));		}	// Start release
			else
			if( m_Mode == EButtonMode.Start )
			{
				if( UnityEngine.Input.GetKeyDown(	(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName)))	{ param = true;	return true; }		// Start press
				if( UnityEngine.Input.GetKeyUp(		(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName)))	{ param = false;return true; }		// Start release
			}
			else if( m_Mode == EButtonMode.HoldAndRelease )			{ if( UnityEngine.Input.GetKey(		(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName)))	{ param = true;		return true; }		// Send if down.
																	  // GetKey is already false on the release frame, so
																	  // that frame reaches this check and sends false once
																	  // after the run of true values.
																	  if( UnityEngine.Input.GetKeyUp(	(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName)))	{ param = false;	return true; }	}	// Send if release
			else if( m_Mode == EButtonMode.StreamAndStarts )		{ param = new bool[] {	UnityEngine.Input.GetKey(	(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName)), 
																							UnityEngine.Input.GetKeyUp(	(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName))||
																							UnityEngine.Input.GetKeyDown(	(UnityEngine.KeyCode)((int)m_Pad+(int)m_ButtonName)) };
																  // StreamAndStarts fires on every frame, idle
																  // included, with {held, changed this frame}. A press
																  // frame gives {true, true}, holding gives {true,
																  // false}, release gives {false, true} and idle gives
																  // {false, false}.
																  return true;																								}
			return false;
		}

		#endregion


	
		#region IStringSerializer Implementation

		public override string SerializeS()
		{
			string buffer = base.SerializeS();

			buffer += StringSerializer.SerializeS((int)m_Pad);			buffer += ';';
			buffer += StringSerializer.SerializeS((int)m_ButtonName);	buffer += ';';
			buffer += StringSerializer.SerializeS((int)m_Mode);

			return buffer;
		}

		public override void UnSerializeS( string buffer, ref int idx )
		{ 
			base.UnSerializeS(buffer, ref idx);

			int		_Value = 0;

			// Reads pad, button and mode in the order SerializeS wrote them, after the base has
			// consumed the name.
			StringSerializer.UnSerializeS( buffer, ref idx, out _Value );	m_Pad = (EPadIndex)_Value;
			StringSerializer.UnSerializeS( buffer, ref idx, out _Value );	m_ButtonName = (EXboxButton)_Value;
			StringSerializer.UnSerializeS( buffer, ref idx, out _Value );	m_Mode = (EButtonMode)_Value;
		}
	
		#endregion
	}
	#endregion
}
