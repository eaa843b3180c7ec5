using UnityEngine;
using System.Collections.Generic;

namespace JalbeVio.GenericFSM
{
	/// <summary>
	/// FSM base class.
	/// Does not require to be based on someGameObject.
	/// It has stack though.
	/// </summary>
	public class FiniteStateMachine<T> : TalreVia, IFiniteStateMachine, IFiniteStateMachine<T> {
		/// <summary>
		/// The first node is the active state, and Last is the oldest one kept.
		/// </summary>
		private LinkedList<FSMState<T>> m_States = null;
		
		protected int m_DepthOfStack = 5;

		/// <summary>
		/// Have to call this Update() directly from other managers or TalreVia for FiniteStateMachine to work.
		/// </summary>
		public override void Update(){
			base.Update();
			// Only Update is forwarded here, and only the top state runs.
			if (States != null && States.Count != 0) {
				States.First.Value.Update();
			}
		}

		/// <summary>
		/// Change the state and the active state becomes the first.
		/// The parameter "doesClearStack" is to control if destroy the entire stack.
		/// </summary>
		/// <param name="newState">New state.</param>
		/// <param name="doesClearStack">If set to <c>true</c> does clear stack.</param>
		virtual public void ChangeState( FSMState<T> newState, bool doesClearStack ){
			if (newState == null) {
				return;
			}
			// FSM is assigned before Enter, so Enter can use the machine.
			newState.FSM = this;
			if ( States.Count != 0 ) {
				// The same instance as the current state is a no-op, with no Exit and no Enter.
				if( States.First.Value == newState ){ 
					return;
				}
				States.First.Value.Exit();
				// The cleared states get no OnDelete. Only the previous top state gets Exit.
				if( doesClearStack ){
					States.Clear();
				}
			}
			// Pushing a state that is already in the stack adds it a second time.
			States.AddFirst( newState );
			States.First.Value.Enter();
			
			// Runs after Enter. With depth 5, the sixth entry is removed and has OnDelete called
			// unless the same instance is still held higher in the stack.
			while( States.Count > m_DepthOfStack ){
				if( States.Find( States.Last.Value ) == States.Last ){
					States.Last.Value.OnDelete();
				}
				States.RemoveLast();
			}
		}
		/// <summary>
		/// Changes the state.
		/// </summary>
		/// <param name="newState">New state.</param>
		virtual public void ChangeState( FSMState<T> newState ){
			ChangeState (newState, false);
		}
		/// <summary>
		/// Drops all.
		/// </summary>
		public void DropAll(){
			if ( States.Count != 0 ) {
				// Only the top state gets Exit, and no state gets OnDelete.
				States.First.Value.Exit();
				States.Clear ();
			}
		}
		/// <summary>
		/// Revert to last state and clear the previous state.
		/// </summary>
		public void RevertToLastState(){
			if( States != null ){
				if( States.First != null ){
					// The leaving state is exited and deleted. The state below is entered again,
					// and an empty stack is left untouched.
					States.First.Value.Exit();
					States.First.Value.OnDelete();
					States.RemoveFirst();
					if( States.Count > 0 ){
						States.First.Value.Enter();
					}
				}
			}
		}
		/// <summary>
		/// find the first sate of typeName in FSM States. If not find then return null.
		/// </summary>
		/// <returns>The first state of type.</returns>
		/// <param name="typeName">Type name.</param>
		public FSMState<T> FindFirstStateOfType( string typeName ){
			if (States != null) {
				foreach( FSMState<T> state in States ){
					if( state.TypeName == typeName ){
						return state;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// find all the states of typeName in FSM States. If not find then null will be returned.
		/// </summary>
		/// <returns>List of <see cref="FSMState{T}"/>.</returns>
		/// <param name="typeName">Type name.</param>
		public List<FSMState<T>> StatesOfType( string typeName ){
			if( States != null ){
				// Stays null when nothing matches, so callers get null rather than an empty list.
				List<FSMState<T>> list = null;
				foreach( FSMState<T> state in States ){
					if( state.TypeName == typeName ){
						if( list == null ){ 
							list = new List<FSMState<T>>();
						}
						list.Add( state );
					}
				}
				return list;
			}
			return null;
		}
		/// <summary>
		/// is the active state of typeName. 
		/// </summary>
		/// <returns><c>true</c>, if CurrentState is equal to arg typeName, <c>false</c> otherwise.</returns>
		/// <param name="typeName">Type name.</param>
		public bool IsCurrentStateOfType( string typeName ){
			if (CurrentState != null && CurrentState.TypeName == typeName) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// is the last state of typeName.
		/// </summary>
		/// <returns><c>true</c>, if LastState is equal to arg typeName, <c>false</c> otherwise.</returns>
		/// <param name="typeName">Type name.</param>
		public bool IsLastStateOfType( string typeName ){
			if (LastState != null && LastState.TypeName == typeName) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Gets the states.
		/// </summary>
		/// <value>The states.</value>
		protected LinkedList<FSMState<T>> States { 
			// Created on first access, so this is never null.
			get{ if( m_States == null ){ m_States = new LinkedList<FSMState<T>>(); } return m_States; } 
		}
		
		/// <summary>
		/// Gets or sets the state of the current.
		/// </summary>
		/// <value>The state of the current.</value>
		public FSMState<T> CurrentState { get { if (States != null && States.First != null) { return States.First.Value; } return null; } set{ ChangeState (value); } }
		
		/// <summary>
		/// Gets the last state.
		/// </summary>
		/// <value>The last state.</value>
		public FSMState<T> LastState { get { if (States != null && States.First != null && States.First.Next != null) { return States.First.Next.Value; } return null; } }
	}
}
