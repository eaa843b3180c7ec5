/*
 * Tests the two state machines. GenericFSM's FiniteStateMachine<Owner> keeps a stack of states,
 * and AdvancedFSM's FSM registers states by reference and applies queued changes on Update or at
 * once. Logged and Step write each callback into a shared list, so the tests can compare the exact
 * call order.
 */
using System.Collections.Generic;
using JalbeVio.AdvancedFSM;
using JalbeVio.GenericFSM;
using Xunit;

public class GenericFsmTests
{
	class Owner { }

	class Logged : FSMState<Owner>
	{
		readonly string m_Name;
		readonly List<string> m_Log;
		public Logged(string name, List<string> log) { m_Name = name; m_Log = log; }
		public override void Enter() { m_Log.Add("enter " + m_Name); }
		public override void Exit() { m_Log.Add("exit " + m_Name); }
		public override void Update() { m_Log.Add("update " + m_Name); }
		public override void OnDelete() { m_Log.Add("delete " + m_Name); }
	}

	class Other : Logged { public Other(string name, List<string> log) : base(name, log) { } }

	[Fact]
	public void ChangeStatePushesUpdatesTheTopAndRevertReentersTheStateBelow()
	{
		List<string> log = new List<string>();
		FiniteStateMachine<Owner> fsm = new FiniteStateMachine<Owner>();
		Logged a = new Logged("a", log), b = new Logged("b", log);

		fsm.ChangeState(a);
		// Changing to the current state again adds nothing to the log.
		fsm.ChangeState(a);
		fsm.ChangeState(b);
		fsm.Update();
		Assert.True(fsm.IsLastStateOfType(a.TypeName));
		// Reverting exits and deletes b, then re-enters a; b still refers to the machine
		// afterwards.
		fsm.RevertToLastState();

		Assert.Equal(new[] { "enter a", "exit a", "enter b", "update b", "exit b", "delete b", "enter a" }, log);
		Assert.Same(a, fsm.CurrentState);
		Assert.Same(fsm, b.FSM);
	}

	[Fact]
	public void TheStackKeepsFiveStatesAndClearingOrDroppingDeletesNone()
	{
		List<string> log = new List<string>();
		FiniteStateMachine<Owner> fsm = new FiniteStateMachine<Owner>();
		Logged first = new Logged("0", log);
		fsm.ChangeState(first);
		// The stack holds five states, so the sixth change deletes the oldest, "0", after "5"
		// enters.
		for (int i = 1; i < 6; ++i) fsm.ChangeState(new Logged(i.ToString(), log));
		Assert.Equal("delete 0", log[log.Count - 1]);
		Assert.Equal("enter 5", log[log.Count - 2]);
		Assert.Null(fsm.FindFirstStateOfType(typeof(Other).ToString()));
		// With no state of that type, both lookups return null rather than an empty list.
		Assert.Null(fsm.StatesOfType(typeof(Other).ToString()));

		fsm.ChangeState(first);
		// The stack is now 2, 3, 4, 5 and 0, all Logged.
		Assert.Equal(5, fsm.StatesOfType(first.TypeName).Count);
		log.Clear();
		Other other = new Other("o", log);
		// True clears the states below without deleting them, so reverting from o leaves no
		// current state; DropAll then exits 0 and deletes nothing.
		fsm.ChangeState(other, true);
		fsm.RevertToLastState();
		Assert.Null(fsm.CurrentState);
		fsm.ChangeState(first);
		fsm.DropAll();
		Assert.Equal(new[] { "exit 0", "enter o", "exit o", "delete o", "enter 0", "exit 0" }, log);
	}
}

public class AdvancedFsmTests
{
	class Step : FSMState
	{
		readonly List<string> m_Log;
		public bool m_Refuse;
		public Step(string reference, List<string> log) : base(reference) { m_Log = log; }
		public void Finish() { m_IsOver = true; }
		public override void Enter() { base.Enter(); m_IsOver = false; m_Log.Add("enter " + Reference); }
		public override void Exit() { base.Exit(); m_Log.Add("exit " + Reference); }
		public override void AskForExit(FSMState next) { base.AskForExit(next); m_Log.Add("ask " + Reference); }
		public override void OnStateExit(FSMState exiting) { m_Log.Add(Reference + " told " + exiting.Reference); }
		public override bool CanMoveTo(FSMState next) { return !m_Refuse && base.CanMoveTo(next); }
		public override void FrontUpdate() { m_Log.Add("front " + Reference); }
		public override void BackgroundUpdate() { m_Log.Add("back " + Reference); }
		protected override void FrontToBack() { m_Log.Add("to back " + Reference); }
		protected override void BackToFront() { m_Log.Add("to front " + Reference); }
		public override void Shutdown() { base.Shutdown(); m_Log.Add("shutdown " + Reference); }
	}

	static FSM Machine(List<string> log, params string[] references)
	{
		FSM fsm = new FSM();
		foreach (string reference in references) fsm.RegisterState(new Step(reference, log));
		return fsm;
	}

	[Fact]
	public void ASimpleChangeWaitsAFrameAndTheOldStateLeavesOnceOver()
	{
		List<string> log = new List<string>();
		FSM fsm = Machine(log, "Idle", "Run");

		// In the default mode a change is queued, so there is no top state until Update applies
		// it.
		fsm.SetState("Idle");
		Assert.Null(fsm.TopState);
		fsm.Update();
		fsm.SetState("Run");
		// Idle is asked to exit and goes to the background while Run enters, and it keeps
		// background updates until it is over.
		fsm.Update();
		((Step)fsm.GetState("Idle")).Finish();
		// Once Idle is over, Run is told, Idle exits and leaves the stack (index -1).
		fsm.Update();

		Assert.Equal(new[] { "enter Idle", "front Idle", "ask Idle", "enter Run", "to back Idle", "front Run", "back Idle",
			"Run told Idle", "exit Idle", "front Run" }, log);
		Assert.Equal(-1, fsm.GetState("Idle").StackIndex);
		Assert.True(fsm.IsStateRunning("Run"));
	}

	[Fact]
	public void PushAsksNoneReplaceAsksTheTopAndARefusalKeepsTheChangeQueued()
	{
		List<string> log = new List<string>();
		FSM fsm = Machine(log, "A", "B", "C");
		Step b = (Step)fsm.GetState("B"), c = (Step)fsm.GetState("C");
		// Immediate mode applies each SetState at once instead of on Update.
		fsm.StateChangeMode = FSM.EMode.Immediate;

		fsm.SetState("A");
		// A push asks no state to exit; A only goes to the background.
		fsm.SetState("B", FSM.EQueue.Push, FSM.EStack.Push);
		Assert.Equal(2, fsm.StateStackCount);
		b.m_Refuse = true;
		// Replace asks the top state, B, which refuses through CanMoveTo, so the change stays
		// queued.
		fsm.SetState("C", FSM.EQueue.Push, FSM.EStack.Replace, FSM.EExit.Unregister);
		Assert.Equal(new[] { "enter A", "enter B", "to back A", "ask B" }, log);
		Assert.Equal(1, fsm.NextStatesCount);

		b.m_Refuse = false;
		b.Finish();
		// Now allowed and over, B is replaced by C; A stays below, and B stays registered.
		fsm.Update();
		Assert.Same(c, fsm.TopState);
		Assert.Equal("A", fsm.GetStackState(1).Reference);
		Assert.Same(b, fsm.GetState("B"));

		c.Finish();
		// C, pushed with EExit.Unregister, is shut down and unregistered when it leaves, which
		// puts A back on top.
		fsm.Update();
		Assert.Null(fsm.GetState("C"));
		Assert.Contains("shutdown C", log);
		Assert.Equal("A", fsm.TopStateReference);
	}
}
