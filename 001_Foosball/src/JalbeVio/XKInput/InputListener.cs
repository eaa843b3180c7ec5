using System;
using System.Collections.Generic;

using JalbeVio;


namespace JalbeVio.XKInput
{
	#region InputListener Class

	/// <summary>
	/// Maps command names to callbacks and is ordered against other listeners by PriorityIndex when
	/// commands dispatch.
	/// </summary>
	public class InputListener
	{
		/** The pointer on the input controller in xklib */
		private			InputManager		m_InputManager;									// Input Controller

		protected		List<InputEntry>	m_EntryList;									// Command/Callback Collection
	
		/** Priority index (z order)	*/
		protected		float				m_PriorityIndex;							// Priority index

		/** Access the priority index */
		public float						PriorityIndex		{ get { return m_PriorityIndex; } set { m_PriorityIndex = value; } }
			
		/** Retrieve Inputmanager */
		private InputManager				InputManager		{ get { if( m_InputManager == null ) { m_InputManager = Singleton<InputManager>.Instance; } return m_InputManager; } }
		

		public InputListener()			{}

		public InputListener( float priorityIndex )
		{	m_PriorityIndex = priorityIndex; }

		/** Add new entry to the list with callback */
		public void AddEntry( string nameOfCommand, InputCallback callBack )
		{	if( m_EntryList == null ) m_EntryList = new List<InputEntry>();
			if( m_EntryList != null )
			{	InputEntry entry = new InputEntry( nameOfCommand, callBack );
				m_EntryList.Add(entry);
				// InputManager logs an error and skips registration when the command is not
				// loaded, but the entry stays in m_EntryList.
				InputManager.AddListening( this, nameOfCommand );
			}
		}

		/** Add new entry to the list with callback that has a parameter */
		public void AddEntry( string nameOfCommand, InputCallbackParam callBack )
		{	if( m_EntryList == null ) m_EntryList = new List<InputEntry>();
			if( m_EntryList != null )
			{	InputEntry entry = new InputEntry( nameOfCommand, callBack );
				m_EntryList.Add(entry);
				InputManager.AddListening( this, nameOfCommand );
			}
		}

		/// <summary>
		/// Ascending order, so a lower PriorityIndex is served first.
		/// </summary>
		public static int Compare( InputListener a, InputListener b )
		{ return a.PriorityIndex.CompareTo(b.PriorityIndex); }
		

		/** Send an input to the listener */
		public bool SendInput( string name )
		{	return SendInput(name,null); }

		/** Send an input to the listener with a param */
		public bool SendInput( string name, object _Param )
		{	InputEntry entry = GetEntry(name);
			if( entry != null ) { return entry.Call(_Param); } return false; }

		/** get the entry in the command/callback seriess */
		public InputEntry GetEntry( string nameOfCommand )
		{
			if( m_EntryList != null )
			{
				// Exact string match; only the first entry with that name is ever called, even if
				// the name was added twice.
				return m_EntryList.Find( T => T.Name() == nameOfCommand );
			}

			return null;
		}
	}

	#endregion
}
