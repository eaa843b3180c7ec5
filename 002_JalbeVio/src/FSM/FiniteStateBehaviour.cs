using UnityEngine;
using System.Collections.Generic;

namespace JalbeVio.FSM
{
	/// <summary>
	/// FSB base class of a serie of states.
	/// Assume that FSB should be handled by Unity's Update phases on the addressee and on the states both.
	/// </summary>
	public class FiniteStateBehaviour : TalreVia, IFiniteStateMachine {
		/// <summary>
		/// The first node is the active state. Next links run toward older states, and Last is the
		/// oldest one kept.
		/// </summary>
		private LinkedList<FSBState> m_States = null;

		/// <summary>
		/// The most states kept. Once the stack grows past this, the oldest are deleted.
		/// </summary>
		protected int m_DepthOfStack = 5;
		
		/// <summary>
		/// have to be called from TalreVia subclasses that have FSB in order to control callbacks in Unity's Update phases.
		/// </summary>
		override public void FixedUpdate(){
			base.FixedUpdate();
			// Only the top state is ticked. States deeper in the stack stay paused until they come
			// back to the top.
			if (States != null && States.Count != 0) {
				States.First.Value.FixedUpdate();
			}
		}

		/// <summary>
		/// have to be called from TalreVia subclasses that have FSB in order to control callbacks in Unity's Update phases.
		/// </summary>
		public override void Update(){
			base.Update();
			if (States != null && States.Count != 0) {
				States.First.Value.Update();
			}
		}

		/// <summary>
		/// have to be called from TalreVia subclasses that have FSB in order to control callbacks in Unity's Update phases.
		/// </summary>
		public override void LateUpdate(){
			base.LateUpdate ();
			if (States != null && States.Count != 0) {
				States.First.Value.LateUpdate();
			}
		}

		/// <summary>
		/// Change the state and the active state becomes the first.
		/// The parameter "doesClearStack" is to control if destroy the entire stack.
		/// </summary>
		/// <param name="newState">New state.</param>
		/// <param name="doesClearStack">If set to <c>true</c> does clear stack.</param>
		virtual public void ChangeState( FSBState newState, bool doesClearStack ){
			if (newState == null) {
				return;
			}
			// FSM is assigned before Enter, so the state can reach its machine inside Enter.
			newState.FSM = this;
			if ( States.Count != 0 ) {
				// Setting the same instance again does nothing, with no Exit and no Enter.
				if( States.First.Value == newState ){ 
					return;
				}
				States.First.Value.Exit();
				// Only the state being left gets Exit. The cleared states get no OnDelete.
				if( doesClearStack ){
					States.Clear();
				}
			}
			// A state already deeper in the stack is not moved, so it ends up in the list twice.
			States.AddFirst( newState );
			States.First.Value.Enter();

			// Trimming runs after Enter. With depth 5, a sixth push drops the oldest state and
			// calls OnDelete on it unless the same instance is still held higher in the stack.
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
		virtual public void ChangeState( FSBState newState ){
			ChangeState (newState, false);
		}
		/// <summary>
		/// クリア・FSBの保存した段を取消す。
		/// クリアした後、使用済みのStateのResourceを開放するには OnDeleteを呼ぶ場合がある。
		/// </summary>
		public void DropAll(){
			// Only the top state gets Exit, and none get OnDelete.
			if ( States.Count != 0 ) {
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
					// The leaving state gets Exit and OnDelete. The one beneath gets Enter again
					// rather than a fresh setup. An empty stack does nothing.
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
		/// find the first sate of typeName in FSB States. If not find then return null.
		/// </summary>
		/// <returns>The first state of type.</returns>
		/// <param name="typeName">Type name.</param>
		public FSBState FindFirstStateOfType( string typeName ){
			if (States != null) {
				foreach( FSBState state in States ){
					if( state.TypeName == typeName ){
						return state;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// find all the states of typeName in FSB States. If not find then null will be returned.
		/// </summary>
		/// <returns>List of <see cref="FSBState"/>.</returns>
		/// <param name="typeName">Type name.</param>
		public List<FSBState> StatesOfType( string typeName ){
			if( States != null ){
				// Returns null, not an empty list, when nothing matches.
				List<FSBState> list = null;
				foreach( FSBState state in States ){
					if( state.TypeName == typeName ){
						if( list == null ){ 
							list = new List<FSBState>();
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
		protected LinkedList<FSBState> States { 
			// The list is created on first access, so this never returns null and the null checks
			// elsewhere always pass.
			get{ if( m_States == null ){ m_States = new LinkedList<FSBState>(); } return m_States; } 
		}

		/// <summary>
		/// Gets or sets the state of the current.
		/// </summary>
		/// <value>The state of the current.</value>
		public FSBState CurrentState { get { if (States != null && States.First != null) { return States.First.Value; } return null; } set{ ChangeState (value); } }

		/// <summary>
		/// Gets the last state.
		/// </summary>
		/// <value>The last state.</value>
		public FSBState LastState { get { if (States != null && States.First != null && States.First.Next != null) { return States.First.Next.Value; } return null; } }
	}
}
