/*
 * Drives FiniteStateMachine with states that log every hook call, checking its state stack.
 * ChangeState exits the current state and pushes the new one, and RevertToLastState deletes the
 * current state and re-enters the one below. The stack is bounded in size and can be cleared on a
 * change.
 */
using System.Collections.Generic;
using JalbeVio.FSM;
using Xunit;

public class FsmTests
{
	/// <summary>
	/// Each override appends its hook and the state's name to the shared log, so the expected
	/// sequences spell out the machine's call order.
	/// </summary>
	class LoggedState : FSMState
	{
		readonly string m_Name;
		readonly List<string> m_Log;
		public LoggedState(string name, List<string> log) { m_Name = name; m_Log = log; }
		public override void Enter() { m_Log.Add("enter " + m_Name); }
		public override void Exit() { m_Log.Add("exit " + m_Name); }
		public override void Update() { m_Log.Add("update " + m_Name); }
		public override void OnDelete() { m_Log.Add("delete " + m_Name); }
	}

	[Fact]
	public void ChangeStatePushesAndRevertReturnsToTheStateBelow()
	{
		List<string> log = new List<string>();
		FiniteStateMachine fsm = new FiniteStateMachine();
		LoggedState a = new LoggedState("a", log), b = new LoggedState("b", log);

		fsm.ChangeState(a);
		fsm.ChangeState(b);
		fsm.Update();
		fsm.RevertToLastState();

		// Reverting exits b, deletes it, then re-enters a; ChangeState also sets the state's FSM
		// back-reference.
		Assert.Equal(new[] { "enter a", "exit a", "enter b", "update b", "exit b", "delete b", "enter a" }, log);
		Assert.Same(a, fsm.CurrentState);
		Assert.Same(fsm, a.FSM);
	}

	[Fact]
	public void TheStackKeepsFiveStatesAndIgnoresTheCurrentOneAgain()
	{
		List<string> log = new List<string>();
		FiniteStateMachine fsm = new FiniteStateMachine();
		LoggedState[] states = new LoggedState[6];
		for (int i = 0; i < 6; ++i) states[i] = new LoggedState(i.ToString(), log);
		fsm.ChangeState(states[0]);
		// Changing to the state that is already current is ignored, so "enter 0" appears only
		// once.
		fsm.ChangeState(states[0]);
		// Pushing five more states evicts state 0, the only one deleted, and leaves state 4 as the
		// state below the current one.
		for (int i = 1; i < 6; ++i) fsm.ChangeState(states[i]);

		Assert.Equal(1, log.FindAll(l => l == "enter 0").Count);
		Assert.Equal(new[] { "delete 0" }, log.FindAll(l => l.StartsWith("delete")));
		Assert.Same(states[4], fsm.LastState);
	}

	[Fact]
	public void ClearingTheStackLeavesOnlyTheNewState()
	{
		List<string> log = new List<string>();
		FiniteStateMachine fsm = new FiniteStateMachine();
		fsm.ChangeState(new LoggedState("a", log));
		LoggedState b = new LoggedState("b", log);
		// Passing true clears the stack, so there is nothing to revert to and the machine is left
		// with no current state.
		fsm.ChangeState(b, true);

		Assert.Null(fsm.LastState);
		fsm.RevertToLastState();
		Assert.Null(fsm.CurrentState);
	}
}
