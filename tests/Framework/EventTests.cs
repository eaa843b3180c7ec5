/*
 * Exercises the event framework through string logs whose whole sequence is compared, so call
 * order is part of every check. EventManager dispatches named listeners, and the result-carrying
 * events pass through a condition and then chain success or fail events. DelayedEventList runs
 * timed events, retries a failing one and skips what a clock jump passes. NotifierManager calls
 * its observers under an authorized list. The base scene drops the manager singletons after each
 * test.
 */
using System;
using System.Collections.Generic;
using JalbeVio;
using JalbeVio.Event;
using Xunit;

public class EventTests : ManagerScene
{
	[Fact]
	public void ListenersAreCalledByNameTakeNewArgumentsAndLeaveThroughTheirEvent()
	{
		// Registers a creator so that Singleton<EventManager>.Instance builds a plain
		// EventManager.
		SingletonConstructor.PushCreatorTable(typeof(EventManager), () => new EventManager());
		EventManager events = Singleton<EventManager>.Instance;
		List<string> log = new List<string>();
		// "nobody" is the argument the listener uses when CallEvent supplies none.
		EventVA<string> scorer = new EventVA<string>(s => log.Add(s), "nobody");
		EventVV late = new EventVV(() => log.Add("late"));
		events.AddListener("Goal", scorer);
		// On the first call this listener adds `late`, and `late` already runs in that same call,
		// giving "nobody","late"; after that the log contains "late", so it is not added again.
		events.AddListener("Goal", new EventVV(() => { if (!log.Contains("late")) events.AddListener("Goal", late); }));

		events.CallEvent("Goal");
		events.CallEvent("Goal", "Ana");
		// An int does not fit EventVA<string>, so the scorer logs its previous argument "Ana" once
		// more.
		events.CallEvent("Goal", 7);
		Assert.True(events.RemoveListener(scorer));
		Assert.False(events.RemoveListener(null));
		events.CallEvent("Goal");
		// After the listeners are cleared, the final call adds nothing to the log.
		events.ClearListenerOf("Goal");
		events.CallEvent("Goal");

		Assert.Equal(new[] { "nobody", "late", "Ana", "late", "Ana", "late", "late" }, log);
	}

	[Fact]
	public void AResultPassesOnlyThroughItsConditionAndChainsTheSuccessOrFailEvent()
	{
		List<string> log = new List<string>();
		// Doubles its stored 3 and passes only when the result exceeds 5.
		EventAA<int> twice = new EventAA<int>(x => x * 2, 3, r => r > 5);
		twice.SetSuccessEvent(new EventVV(() => log.Add("success"))).SetFailEvent(new EventVV(() => log.Add("fail")));

		// 3 × 2 = 6 passes and logs success; with 1 the result is 2 and fails; the string argument
		// also fails and leaves CatchResult at 2.
		Assert.True(twice.Invoke());
		Assert.Equal(6, twice.CatchResult());
		Assert.False(twice.Invoke(new object[] { 1 }));
		Assert.False(twice.Invoke("not an int"));
		Assert.Equal(2, twice.CatchResult());
		Assert.Equal(new[] { "success", "fail", "fail" }, log);

		// With no condition given, Invoke reports false.
		Assert.False(new EventAV<int>(() => 9).Invoke());
		Assert.True(new EventCAB<int, int, string>((a, b) => (a + b).ToString(), 1, 2, s => s == "3").Invoke());
		// The arguments passed to Invoke replace the stored ones: 5 + 1 = 6 meets the condition.
		Assert.True(new EventBAB<string, int>((a, b) => b + 1, "x", 0, b => b == 6).Invoke("y", 5));
	}

	[Fact]
	public void DelayedEventsRunInTimeOrderAFailingOneIsRetriedAndAMovedClockSkipsWhatItPasses()
	{
		List<string> log = new List<string>();
		DelayedEvent Say(string text) { return new DelayedEvent(new EventVV(() => log.Add(text))); }
		DelayedEventList list = new DelayedEventList();
		// "b" is added before "a" but the log runs "a" first, so the list orders events by time,
		// not by insertion.
		list.AddTimedEventIn(2, Say("b"));
		list.AddTimedEventIn(1, Say("a"));
		EventAV<bool> attempt = new EventAV<bool>(() => { log.Add("try"); return false; });
		attempt.SetFailEvent(new EventVV(() => log.Add("failed")));
		// Within the eight half-second steps, this failing attempt is expected to log three tries
		// followed by a single "failed".
		list.AddTimedEventIn(3, new DelayedEvent(attempt, 3, 0.5f));
		for (int i = 0; i < 8; ++i)
		{
			list.UpdateTime(0.5f);
			list.UpdateEvents();
		}
		Assert.False(list.HasEvents());

		DelayedEvent kept = Say("kept"), cancelled = Say("cancelled");
		list.AddTimedEventIn(1, Say("skipped"));
		list.AddTimedEventIn(3, kept);
		list.AddTimedEventIn(4, cancelled);
		// The clock jump passes "skipped", which is dropped rather than run. SetClock then moves
		// past both the kept and the cancelled event, and one UpdateEvents runs only the
		// uncancelled one.
		list.ModifyClock(2);
		cancelled.CancelEvent();
		list.SetClock(list.GetClock() + 3, false);
		list.UpdateEvents();
		Assert.Equal(new[] { "a", "b", "try", "try", "try", "failed", "kept" }, log);
	}

	[Fact]
	public void TheNotifierCallsObserversInOrderAndOnlyAuthorizedEventsUnlessForced()
	{
		NotifierManager notifier = Singleton<NotifierManager>.Instance;
		List<string> log = new List<string>();
		// b is registered twice, so each delivery to "Goal" logs it twice.
		NotifierManager.EventReceiver a = p => log.Add("a" + p[0]), b = p => log.Add("b" + p[0]);
		notifier.RegisterDelegate(a, "Goal");
		notifier.RegisterDelegate(b, "Goal");
		notifier.RegisterDelegate(b, "Goal");

		Assert.True(notifier.SendEvent("Goal", 1));
		// Once the authorized list is non-empty, SendEvent for a name not on it returns false and
		// calls nobody, while ForceSendEvent bypasses the list. When the list is emptied again,
		// both names pass, even "Kick", which has no observer.
		notifier.AddEventToAuthorizedList("Kick");
		Assert.False(notifier.SendEvent("Goal", 2));
		Assert.True(notifier.ForceSendEvent("Goal", 3));
		notifier.UnregisterDelegate(b, "Goal");
		notifier.RemoveEventFromAuthorizedList("Kick");
		Assert.True(notifier.SendEvent("Goal", 4));
		Assert.True(notifier.SendEvent("Kick", 5));

		Assert.Equal(new[] { "a1", "b1", "b1", "a3", "b3", "b3", "a4", "b4" }, log);
		// A null event name throws ArgumentException.
		Assert.Throws<ArgumentException>(() => notifier.SendEvent(null));
	}
}
