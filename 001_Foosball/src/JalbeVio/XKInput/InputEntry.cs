using System;

using JalbeVio;


namespace JalbeVio.XKInput
{
	#region InputEntry Class
    /// <summary>
    /// Holds one command name and exactly one callback, chosen by the constructor.
    /// </summary>
    [System.Serializable]
    public class InputEntry
	{
		/** The name of the command that is expected */
		private		string					m_NameOfCommand		= string.Empty;		// Name of the command

		/** The Call back (without parameter */
		private		InputCallback			m_CallBack;								// Callback of the input

		/** The Callback with a parameter! */
		private		InputCallbackParam		m_CallBackParam;						// Callback of the input


		/** Constructor for a Callback (without parameter) */
		public InputEntry( string nameOfCommand, InputCallback callBack )
		{
			m_NameOfCommand = nameOfCommand;
			m_CallBack = callBack;
		}

		/** Constructor for a Callback with a parameter */
		public InputEntry( string nameOfCommand, InputCallbackParam callBackParam )
		{
			m_NameOfCommand = nameOfCommand;
			m_CallBackParam = callBackParam;
		}

		/** Call the callback bound to that entry */
		public bool Call()
		{	return Call(null); }

		/** Call the callback bound to that entry with Parameter */
		public bool Call( object _Param )
		{
			// The parameterless callback takes precedence and ignores _Param. With no callback
			// set, the result is false, meaning not handled, so dispatch moves on to the next
			// listener.
			if( m_CallBack != null )				{ return m_CallBack(); }
			else if( m_CallBackParam != null )		{ return m_CallBackParam(_Param); }
		
			return false;
		}
		
		/** Accessor for Name of a command targeted by this entry*/
		public string Name() { return m_NameOfCommand; }
	}
	#endregion
}
