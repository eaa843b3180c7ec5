namespace JalbeVio.FSM {
	using System.Collections.Generic;

	using UnityEngine;

	/// <summary>
	/// Keeps states in a linked list whose head is the current state and whose next node is the
	/// previous state. At most m_DepthOfStack entries are kept.
	/// </summary>
	public class FiniteStateBehaviourSelf : MonoBehaviour, IFiniteStateMachine
	{
		/// <summary>
		/// Gets the states.
		/// </summary>
		/// <value>The states.</value>
		protected LinkedList<FSBState> States {
			get
			{
				if(m_States == null)
					m_States = new LinkedList<FSBState>();
				return m_States;
			}
		}
		
		/// <summary>
		/// Gets or sets the current state.
		/// </summary>
		/// <value>The current state.</value>
		public FSBState CurrentState { 
			get
			{
				if(States != null && States.First != null)
					return States.First.Value;
				return null;
			}
			set
			{
				ChangeState(value);
			}
		}
		
		/// <summary>
		/// Gets the last state.
		/// </summary>
		/// <value>The last state.</value>
		public FSBState LastState { 
			get
			{
				if(States != null && States.First != null && States.First.Next != null)
					return States.First.Next.Value;
				return null;
			}
		}
		
		/// <summary>
		/// The depth of stack.
		/// <br>Is used to delete tokens.</br>
		/// </summary>
		protected int m_DepthOfStack = 5;
		private LinkedList<FSBState> m_States;
		
		/// <summary>
		/// Raises the fixed update event.
		/// <br>Invokes FixedUpdate() of the current state if one exists.</br>
		/// </summary>
		public void FixedUpdate()
		{
			// Only the head state receives the per-frame calls.
			if(States != null && States.Count != 0)
				States.First.Value.FixedUpdate();
		}
		
		/// <summary>
		/// Raises the update event.
		/// </summary>
		public void Update()
		{
			if(States != null && States.Count != 0)
				States.First.Value.Update();
		}
		
		/// <summary>
		/// Raises the late update event.
		/// </summary>
		public void LateUpdate()
		{
			if(States != null && States.Count != 0)
				States.First.Value.LateUpdate();
		}
		
		/// <summary>
		/// Changes the state.
		/// <br>1) if newState is null, nothing appends</br>
		/// <br>2) if the current state is not null</br>
		/// <br>2.1) if it is the same instance as newState, nothing happens</br>
		/// <br>2.2) if doesClearStack is true, StateStack is cleared</br>
		/// <br>3) newState is set as CurrentState and StateStack is trimmed to DepthOfStack</br>
		/// </summary>
		/// <param name="newState">Newly current state.</param>
		/// <param name="doesClearStack">Is the stack cleared before to change state or not.</param>
		public virtual void ChangeState(FSBState newState, bool doesClearStack)
		{
			if(newState == null)
				return;
			
			// linking state machine
			newState.FSM = this;
			
			// exiting current state
			if(States.Count != 0)
			{
				// Re-entering the same instance is a no-op. FSM has already been assigned at this
				// point.
				if(States.First.Value == newState)
					return;
				States.First.Value.Exit();
				
				// The current state exits before the stack is cleared, so it is still notified.
				if(doesClearStack)
					States.Clear();
			}
			
			// entering new state
			States.AddFirst(newState);
			States.First.Value.Enter();
			
			while(States.Count > m_DepthOfStack)
			{
				// OnDelete is only called when no earlier node holds the same instance, i.e. when
				// the instance leaves the stack entirely.
				if(States.Find(States.Last.Value) == States.Last)
					States.Last.Value.OnDelete();
				States.RemoveLast();
			}
		}
		
		/// <summary>
		/// Changes the state and keeps the other states in the stack.
		/// </summary>
		/// <param name="newState">Newly current state.</param>
		public virtual void ChangeState(FSBState newState)
		{
			ChangeState(newState, false);
		}
		
		/// <summary>
		/// Drops all.
		/// <br>1) calls State.Exit() of current State if StateStack exists and is not empty</br>
		/// <br>2) clears StateStack</br>
		/// </summary>
		public void DropAll()
		{
			if(States.Count != 0)
			{
				States.First.Value.Exit();
				States.Clear();
			}
		}
		
		/// <summary>
		/// Revert to last state.
		/// <br>if (StateStack exists)</br>
		/// <br>1) call State.Exit() and State.OnDelete() from current State</br>
		/// <br>2) remove current State from StateStack</br>
		/// <br>3) call State.Enter() of first State in StateStack</br>
		/// </summary>
		public void RevertToLastState()
		{
			if(States != null && States.First != null)
			{
				States.First.Value.Exit();
				States.First.Value.OnDelete();
				States.RemoveFirst();
				// If the popped state was the only one, no state is current afterwards.
				if(States.Count > 0)
				{
					States.First.Value.Enter();
				}
			}
		}
		
		public FSBState FindFirstStateOfType(string typeName)
		{
			if(States != null)
				foreach(FSBState state in States)
				{
					if(state.TypeName == typeName)
						return state;
				}
			return null;
		}
		
		/// <summary>
		/// Returns null rather than an empty list when nothing matches.
		/// </summary>
		public List<FSBState> StatesOfType(string typeName)
		{
			if(States != null)
			{
				List<FSBState> stateList = null;
				foreach(FSBState state in States)
				{
					if(state.TypeName == typeName)
					{
						if(stateList == null)
							stateList = new List<FSBState>();
						stateList.Add(state);
					}
				}
				return stateList;
			}
			return null;
		}
		
		public bool IsCurrentStateOfType(string typeName)
		{
			if(CurrentState != null && CurrentState.TypeName == typeName)
				return true;
			return false;
		}
		
		public bool IsLastStateOfType(string typeName)
		{
			if(LastState != null && LastState.TypeName == typeName)
				return true;
			return false;
		}
	}
}
