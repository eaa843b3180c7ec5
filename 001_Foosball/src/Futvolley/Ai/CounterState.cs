/*
 * AiAvatar.SetState builds this state for EState.Counter on CPU players; Enter, Update and Exit
 * only forward to FSMState and issue no movement.
 */
namespace Futvolley.Ai
{
	using UnityEngine;
	using JalbeVio;
	using JalbeVio.FSM;
	using JalbeVio.Pause;
	using Futvolley.Avatar;

	public class CounterState : BaseState {
		#region Constructor
		public CounterState(AiAvatar ai, DataTable dt) : base(ai,dt) {
		}
		#endregion Constructor
		
		#region FSMState
		public override void Enter() {
			base.Enter();
		}
		public override void Update() {
			base.Update();
		}
		public override void Exit() {
			base.Exit();
		}
		#endregion	
	}
}
