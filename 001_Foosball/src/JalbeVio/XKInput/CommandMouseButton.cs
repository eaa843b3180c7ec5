/*
 * Turns one mouse button into an input command: the base InputCommand calls Compute each frame,
 * and Compute reads the button through UnityEngine.Input in the way the EButtonMode asks. It
 * returns whether the command fires and sets the parameter that listeners receive. The button and
 * mode are serialized after the base name, in the order UnSerializeS reads them back.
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

	#region Class CommandMouseButton
	public class CommandMouseButton : 
		InputCommand,
		IStringSerializer,
		ICommandButtonInput,
		ICommandMouseButton
	{
		#region ICommandMouseButton Implementation

		private EMouseButton			m_ButtonId;		// Identifier for the button.
		public EMouseButton				ButtonId { get { return m_ButtonId; } set { m_ButtonId = value; } }
		
		/// <summary>
		/// Defaults to UpStart, so a command with no mode set fires only on the frame the button is
		/// released.
		/// </summary>
		private EButtonMode				m_Mode										= EButtonMode.UpStart;
		public EButtonMode				Mode { get { return m_Mode; } set { m_Mode = value; } }


		public CommandMouseButton() : base() {}
		public CommandMouseButton(string name) : base(name) {}

		protected override bool Compute( out object param )
		{
			param = null;

			// These four modes leave param null. HoldOnly and Up fire on every frame their state
			// lasts, while DownStart and UpStart fire on a single frame.
			if( m_Mode == EButtonMode.HoldOnly )					{ return UnityEngine.Input.GetMouseButton((int)m_ButtonId);			}	// Is down
			else if( m_Mode == EButtonMode.DownStart )				{ return UnityEngine.Input.GetMouseButtonDown((int)m_ButtonId);		}	// Start press
			else if( m_Mode == EButtonMode.Up )						{ return !UnityEngine.Input.GetMouseButton((int)m_ButtonId);		}	// Is up
			else if( m_Mode == EButtonMode.UpStart )				{ return UnityEngine.Input.GetMouseButtonUp((int)m_ButtonId);		}	// Start release
			else
			if( m_Mode == EButtonMode.Start )
			{
				if( UnityEngine.Input.GetMouseButtonDown((int)m_ButtonId) )
				{
					param = true;																		// Start press/
					return true;
				}
				if( UnityEngine.Input.GetMouseButtonUp((int)m_ButtonId) )
				{
					param = false;																		// Start release
					return true;
				}
			}
			else if( m_Mode == EButtonMode.HoldAndRelease )			{ if( UnityEngine.Input.GetMouseButton((int)m_ButtonId) )		{ param = true;			return true; }		// Send if down.
																	  if( UnityEngine.Input.GetMouseButtonUp((int)m_ButtonId) )		{ param = false;		return true; }	}	// Send if release
			else if( m_Mode == EButtonMode.StreamAndStarts )		{ param = new bool[] {	UnityEngine.Input.GetMouseButton((int)m_ButtonId), 
																								UnityEngine.Input.GetMouseButtonUp((int)m_ButtonId)||UnityEngine.Input.GetMouseButtonDown((int)m_ButtonId) };
																  // Fires on every frame, idle ones included, with
																  // {held, changed this frame}. A press frame gives
																  // {true, true}, holding gives {true, false}, release
																  // gives {false, true} and idle gives {false, false}.
																  return true;																								}
			return false;
		}

		#endregion


	
		#region IStringSerializer Implementation

		public override string SerializeS()							{ string buffer = base.SerializeS(); buffer += StringSerializer.SerializeS((int)m_ButtonId); buffer += ';'; buffer += StringSerializer.SerializeS((int)m_Mode); return buffer; }

		public override void UnSerializeS( string buffer, ref int idx )	{ base.UnSerializeS(buffer, ref idx);
			int		_Value = 0;
			StringSerializer.UnSerializeS( buffer, ref idx, out _Value );	m_ButtonId = (EMouseButton)_Value;
			StringSerializer.UnSerializeS( buffer, ref idx, out _Value );	m_Mode = (EButtonMode)_Value;
		}
	
		#endregion
	}
	#endregion
}
