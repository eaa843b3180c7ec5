using System.Collections.Generic;
using UnityEngine;
using JalbeVio;

namespace JalbeVio.GenericFSM
{
	/// <summary>
	/// Base class incorporating a finite state machine of states template-parametrized by type
	/// Template: T is the generic type of the owner of the state (this is used so that states have a reference to the owner)
	/// </summary>
	public class FiniteStateBehaviour<T> : TalreVia, IFiniteStateMachine
	{

		// STATES

		private LinkedList<FSBState<T>> m_States;
		/// <summary>
		/// Created on first access, so States is never null and the null checks elsewhere always
		/// pass.
		/// </summary>
		protected LinkedList<FSBState<T>> States
		{
			get
			{
				if (m_States == null)
					m_States = new LinkedList<FSBState<T>>();
				return m_States;
			}
		}
		public FSBState<T> CurrentState
		{
			get
			{
				if (States != null && States.First != null)
					return States.First.Value;
				return null;
			}
			set { ChangeState(value); }
		}
		/// <summary>
		/// This is the second entry, the state that RevertToLastState would enter again.
		/// </summary>
		public FSBState<T> LastState
		{
			get
			{
				if (States != null && States.First != null && States.First.Next != null)
					return States.First.Next.Value;
				return null;
			}
		}

		// DEPTH OF THE FSM STACK

		protected int m_DepthOfStack = 5;

		// UPDATES

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (States != null && States.Count != 0)
				States.First.Value.FixedUpdate();
		}

		public override void Update()
		{
			base.Update();
			if (States != null && States.Count != 0)
				States.First.Value.Update();
		}

		public override void LateUpdate()
		{
			base.LateUpdate();
			if (States != null && States.Count != 0)
				States.First.Value.LateUpdate();
		}
		
		// MANIPULATE means of adjusting the current, dropping all and pulling up last known states
		
		public virtual void ChangeState(FSBState<T> newState, bool doesClearStack)
		{
			if (newState == null)
				return;
			// The owner is set before the same-state check, so a state equal to the current one is
			// still given this FSM.
			newState.FSM = this;
			// current state exists
			if (States.Count != 0)
			{
				if (States.First.Value == newState) // don't change state to same state.
					return;
				States.First.Value.Exit();
				// States dropped by clearing, including the current one, get Exit only if current
				// and never OnDelete.
				if (doesClearStack)
					States.Clear();
			}
			States.AddFirst(newState);
			States.First.Value.Enter();
			// Only the oldest states are trimmed, after the new one has entered. With depth 5, a
			// sixth push deletes the bottom state, unless the same instance is still held higher.
			while (States.Count > m_DepthOfStack)
			{
				if (States.Find(States.Last.Value) == States.Last)
					States.Last.Value.OnDelete();
				States.RemoveLast();
			}
		}
		
		public virtual void ChangeState(FSBState<T> newState)
		{
			ChangeState(newState, false);
		}
		
		/// <summary>
		/// Only the current state gets Exit. The others are removed without OnDelete.
		/// </summary>
		public void DropAll()
		{
			if (States.Count != 0)
			{
				States.First.Value.Exit();
				States.Clear();
			}
		}
		
		/// <summary>
		/// The current state is exited and deleted. The one below it is entered again. An empty
		/// stack does nothing.
		/// </summary>
		public void RevertToLastState()
		{
			if (States != null && States.First != null)
			{
				States.First.Value.Exit();
				States.First.Value.OnDelete();
				States.RemoveFirst();
				if (States.Count > 0)
					States.First.Value.Enter();
			}
		}

		// QUERIES

		public FSBState<T> FindFirstStateOfType(string typeName)
		{
			if (States != null)
				foreach (FSBState<T> state in States)
					if (state.TypeName == typeName)
						return state;
			return null;
		}

		/// <summary>
		/// Returns null rather than an empty list when no state matches.
		/// </summary>
		public List<FSBState<T>> StatesOfType(string typeName)
		{
			if (States != null)
			{
				List<FSBState<T>> statesOfType = null;
				foreach (FSBState<T> state in States)
					if (state.TypeName == typeName)
						if (statesOfType == null)
							statesOfType = new List<FSBState<T>>(){state};
						else
							statesOfType.Add(state);
				return statesOfType;
			}
			return null;
		}

		public bool IsCurrentStateOfType(string typeName)
		{
			if (CurrentState != null && CurrentState.TypeName == typeName)
				return true;
			return false;
		}

		public bool IsLastStateOfType(string typeName)
		{
			if (LastState != null && LastState.TypeName == typeName)
				return true;
			return false;
		}

	}

}
