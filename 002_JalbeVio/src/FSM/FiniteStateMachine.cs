/*
 * Keeps a stack of FSMState objects in a linked list whose head is the active state, and forwards
 * each Update only to that head after the base Update. ChangeState pushes a new state: it calls
 * Exit on the old head, then Enter on the new one, and trims the oldest entries beyond
 * m_DepthOfStack. RevertToLastState pops the head and re-enters the state below it. DropAll exits
 * the head and empties the stack. Lookups match states by their TypeName string.
 */
using System.Collections.Generic;

using UnityEngine;
namespace JalbeVio.FSM
{
	public class FiniteStateMachine : TalreVia, IFiniteStateMachine
	{
		public override void Update ()
		{
			base.Update ();
			// The States getter never returns null, so only an empty stack skips the state update.
			if(this.States != null && this.States.Count > 0) {
				this.States.First.Value.Update();	
			}
		}
		
		private LinkedList<FSMState> m_States;
		/// <summary>
		/// The list is created on first access, so every member can use it without a null check.
		/// </summary>
		protected LinkedList<FSMState> States {
			get {
				if (this.m_States == null) {
					m_States = new LinkedList<FSMState>();
				} 
				return m_States;
			}
		}
		
		public FSMState CurrentState {
			get {
				if (this.States != null && this.States.First != null) {
					return this.States.First.Value;	
				}
				return null;
			}
			set {
				this.ChangeState(value);
			}
		}
		
		/// <summary>
		/// The second node is the state that RevertToLastState would re-enter.
		/// </summary>
		public FSMState LastState {
			get {
				if (this.States != null && this.States.First != null && this.States.First.Next != null) {
					return this.States.First.Next.Value;	
				}
				return null;
			}
		}

		/// <summary>
		/// Maximum number of states kept after a push; the default 5 means a sixth push drops the
		/// oldest.
		/// </summary>
		protected int m_DepthOfStack = 5;
		
		// Concrete methods for changing state.
		public virtual void ChangeState(FSMState newState, bool doesClearStack) {
			if (newState == null)
				return;
			
			// Set the FSM member
			newState.FSM = this;
			
			// exit the top of the stack if need be
			if (this.States.Count > 0) { 
				// Pushing the instance already on top does nothing more: there is no Exit or
				// Enter, and doesClearStack is ignored.
				if (this.States.First.Value == newState) {
					return;
				}		
				
				this.States.First.Value.Exit();
				// The clear runs after Exit, so states below the old head get neither Exit nor
				// OnDelete.
				if (doesClearStack)
					this.States.Clear();
			} 

			this.States.AddFirst(newState);  // Add first is a push

			this.States.First.Value.Enter();

			// Pop off the back of the stack
			while (this.States.Count > this.m_DepthOfStack) {
				// Each state dropped off the bottom gets OnDelete, oldest first, unless the same
				// instance is still held higher in the stack.
				if (this.States.Find(this.States.Last.Value) == this.States.Last) {
					this.States.Last.Value.OnDelete();
				}
				// The entry is removed even when OnDelete was skipped, so a repeated instance
				// keeps only its higher entry.
				this.States.RemoveLast();					
			}			
		}
		
		public virtual void ChangeState(FSMState newState) {
			this.ChangeState(newState, false);
		}
		
		// clear the whole stack
		public void DropAll() {
			if (this.States.Count > 0) {
				this.States.First.Value.Exit();  // only call the top.
				this.States.Clear();				
			}
		}		
		
		public void RevertToLastState() {
			// pop stack
			if (this.States != null && this.States.First != null) {
				this.States.First.Value.Exit();
				this.States.First.Value.OnDelete();
				// If the popped state was the only one, the stack is left empty and nothing is
				// entered.
				this.States.RemoveFirst();
				if (this.States.Count > 0) {
					this.States.First.Value.Enter();
				}
			}
		}
	
		public FSMState FindFirstStateOfType(string typeName) {
			if (this.States != null) {
				foreach (FSMState state in this.States) {
					if (state.TypeName == typeName) {
						return state;
					}
				}
			}
			return null;
		}
		
		public List<FSMState> StatesOfType(string typeName) {
			if (this.States != null) {
				// Returns null rather than an empty list when no state matches.
				List<FSMState> statesOfType = null;
				foreach (FSMState state in this.States) {
					if (state.TypeName == typeName) {
						if (statesOfType == null) {
							statesOfType = new List<FSMState>();	
						}
						statesOfType.Add(state);
					}
				}
				return statesOfType;
			}
			return null;
		}
		
		public bool IsCurrentStateOfType(string typeName) {
			if (this.CurrentState != null && this.CurrentState.TypeName == typeName) {
				return true;	
			}
			return false;
		}
		
		public bool IsLastStateOfType(string typeName) {
			if (this.LastState != null && this.LastState.TypeName == typeName) {
				return true;	
			}
			return false;
		}
	}
}
