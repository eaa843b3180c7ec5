using System.Collections.Generic;
using UnityEngine;

namespace JalbeVio.GenericFSM
{
	/// <summary>
	/// A component-based state stack. States.First is the running state, and later nodes are
	/// earlier states, newest first. At most m_DepthOfStack states are kept.
	/// </summary>
	public class FiniteStateBehaviourSelf<T> : MonoBehaviour, IFiniteStateMachine
	{
		protected int m_DepthOfStack = 5;

		private LinkedList<FSBState<T>> m_States = null;
		/// <summary>
		/// Created lazily on first access.
		/// </summary>
		protected LinkedList<FSBState<T>> States
		{
			get
			{
				if ( m_States == null )
				{
					m_States = new LinkedList<FSBState<T>>();
				}
				return m_States;
			}
		}

		// Accessors
		public FSBState<T> CurrentState
		{
			get
			{
				if ( States != null && States.First != null )
				{
					return States.First.Value;
				}
				else
				{
					return null;
				}
			}

			set
			{
				ChangeState( value );
			}
		}

		/// <summary>
		/// The state directly beneath the current one, which RevertToLastState would re-enter.
		/// </summary>
		public FSBState<T> LastState
		{
			get
			{
				if ( States != null && States.First != null && States.First.Next != null )
				{
					return States.First.Next.Value;
				}
				else
				{
					return null;
				}
			}
		}

		public void FixedUpdate()
		{
			// Process the current state only when there are any running
			if ( States != null && States.Count != 0 )
			{
				States.First.Value.FixedUpdate();
			}
		}

		public void Update()
		{
			// Process the current state only when there are any running
			if ( States != null && States.Count != 0 )
			{
				States.First.Value.Update();
			}
		}
		
		public void LateUpdate()
		{
			// Process the current state only when there are any running
			if ( States != null && States.Count != 0 )
			{
				States.First.Value.LateUpdate();
			}
		}

		/// <summary>
		/// Order: Exit the old state, optionally clear the stack, push, Enter the new state, then
		/// trim the oldest states.
		/// </summary>
		public virtual void ChangeState( FSBState<T> newState, bool doesClearStack )
		{
			if ( newState == null )
				return;

			// Assigned before the same-state check, so it is set even when the call returns early.
			newState.FSM = this;

			// If there is a running state
			if ( States.Count != 0 )
			{
				// Don't change state if it's the same as the current running state
				if ( States.First.Value == newState )
					return;
				else
					States.First.Value.Exit();

				if ( doesClearStack == true )
					States.Clear();
			}

			// Add the passed state and run it
			States.AddFirst( newState );
			States.First.Value.Enter();

			// With depth 5, a sixth push drops the oldest state and calls OnDelete on it unless the
			// same instance is still held higher. Trimmed states get no Exit, since only First is
			// running.
			while ( States.Count > m_DepthOfStack )
			{
				if ( States.Find( States.Last.Value ) == States.Last )
					States.Last.Value.OnDelete();
				States.RemoveLast();
			}
		}

		public virtual void ChangeState( FSBState<T> newState )
		{
			ChangeState( newState, false );
		}

		/// <summary>
		/// Stops the current state and clears the stack of the FSM
		/// </summary>
		public void DropAll()
		{
			// If any, exit from current and clear the stack
			if ( States.Count != 0 )
			{
				States.First.Value.Exit();
				States.Clear();
			}
		}

		/// <summary>
		/// Stops the current state and restarts the last
		/// </summary>
		public void RevertToLastState()
		{
			// If any current state is running, clean it
			if ( States != null && States.First != null )
			{
				// The popped state gets Exit then OnDelete. The state below is re-entered as the
				// same instance, not a fresh one. With a single state the stack ends up empty.
				States.First.Value.Exit();
				States.First.Value.OnDelete();
				States.RemoveFirst();

				// If there were multiple states, restart it
				if ( States.Count > 0 )
					States.First.Value.Enter();
			}
		}

		/// <summary>
		/// Returns the first state of the specified type
		/// </summary>
		/// <param name="typeName">typeName specifies the requested type</param>		
		/// <returns>Returns the first state of the specified type or null if there are no state of that type</returns>
		public FSBState<T> FindFirstStateOfType( string typeName )
		{
			if ( States != null )
			{
				foreach ( FSBState<T> currentState in States )
				{
					// Matches the TypeName string, searching from the current state down to the
					// oldest.
					if ( currentState.TypeName == typeName )
						return currentState;
				}
			}
			
			return null;
		}

		/// <summary>
		/// Returns the list of states of the specified type
		/// </summary>
		/// <param name="typeName">typeName takes the specified type</param>
		/// <returns>Returns a list of specified type or null if no state of that type is found</returns>
		public List<FSBState<T>> StatesOfType( string typeName )
		{
			if ( States != null )
			{
				// Stays null until a match is found, so a search with no matches returns null, not
				// an empty list.
				List<FSBState<T>> statesOfType = null;
				
				foreach ( FSBState<T> currentState in States )
				{
					if ( currentState.TypeName == typeName )
					{
						if ( statesOfType == null )
							statesOfType = new List<FSBState<T>>();

						statesOfType.Add( currentState );
					}
				}
				
				return statesOfType;
			}

			return null;
		}

		public bool IsCurrentStateOfType( string typeName )
		{
			if ( CurrentState != null && CurrentState.TypeName == typeName )
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		
		public bool IsLastStateOfType( string typeName )
		{
			if ( LastState != null && LastState.TypeName == typeName )
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
