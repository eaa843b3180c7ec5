using System;
using System.Collections.Generic;
using UnityEngine;

using JalbeVio;
using JalbeVio.Data;


namespace JalbeVio.XKInput
{
	// -------------------------------------------------------------------------------
	//
	// Class Implementation
	//
	// -------------------------------------------------------------------------------

	#region Class InputCommand
	public abstract class InputCommand : 
		IStringSerializer
	{
		/** The name that is used to configure the command with the input manager */
		public			string						m_Name;						// Name of this command

		/** The targets for that command in the scene */
		public			List<InputListener>			m_Clients;					// Clients waiting for the command

		/// <summary>
		/// Resolved lazily from the singleton on first use.
		/// </summary>
		private			InputManager				m_InputManager;

		private InputManager						InputManager			{ get { if( m_InputManager == null ) { m_InputManager = Singleton<InputManager>.Instance; }	return m_InputManager; } }

		public String								Name					{ get { if( m_Name == null ) { m_Name = string.Empty; }			return m_Name; }
																			  set { if( value != null ) { m_Name = value; } }		}


		public InputCommand()
		{
			m_Name = string.Empty;
		}


		/** Constructor for inputCommand requires a name */
		public InputCommand(string name)
		{
			m_Name = name;
		}

		/** If needed, sort the client map */
		private void SortListeners()
		{
			// Check if sorting is needed
			if( InputManager.InputSorted && m_Clients != null && m_Clients.Count > 1 )
				m_Clients.Sort(InputListener.Compare);
		}

		
		/** Send an Input signal to all clients */
		private void SendInput()
		{ SendInput( null ); }

		/** Send an Input signal to all clients with a parameter */
		private void SendInput( object param )
		{
			if( m_Clients != null )
			{
				// When InputSorted is on, listeners are sorted ascending by PriorityIndex, so the
				// lowest index is offered the input first.
				SortListeners();

				// Dispatch runs over a copy, so callbacks that register or unregister listeners do
				// not change the list being walked.
				List<InputListener> clients		= new List<InputListener>(m_Clients);
		
				for( int i = 0; i < clients.Count; ++i )
				{
					if( clients[i] != null )
					{
						// The first callback returning true consumes the input: later clients are
						// skipped and InputLocked is set until InputManager.LateUpdate clears it.
						if( clients[i].SendInput(m_Name,param) )
						{
							InputManager.InputLocked = true;
							break;
						}

					}
					else
					{
						clients.RemoveAt(i);
						// Step back so the element shifted into slot i is not skipped.
						--i;
					}
				}
			}
		}


		/** Function describing how to compute inputs command */
		protected virtual bool Compute(out object param)
		{	param = null; return false; }


		/// <summary>
		/// Called for every command by InputManager.Update.
		/// </summary>
		public void Update()
		{
			object param;
			// Try to compute command

			if( this.Compute(out param) )
			{
				if(param != null)
				{
					SendInput( param );
				}
				else
				{
					SendInput();
				}

			}
		}

		
		/// <summary>
		/// Duplicates are not filtered; a listener added twice is offered the same input twice
		/// unless the first call handles it.
		/// </summary>
		public void RegisterTarget(InputListener listerner)
		{	if( m_Clients == null )	{ m_Clients = new List<InputListener>(); }
			if( m_Clients != null ) { m_Clients.Add(listerner); SortListeners(); } }

		/// <summary>
		/// List.Remove drops only the first occurrence of the listener.
		/// </summary>
		public void UnregisterTarget(InputListener listerner)
		{	if( m_Clients != null )	m_Clients.Remove(listerner); }

	
		#region IStringSerializer Implementation

		/// <summary>
		/// The name is the first field; subclasses append their own fields after it.
		/// </summary>
		public virtual string SerializeS()							{ return StringSerializer.SerializeS(m_Name); }

		public virtual void UnSerializeS( string buffer, ref int idx )	{ StringSerializer.UnSerializeS( buffer, ref idx, out m_Name ); }
	
		#endregion
	}
	#endregion
}
