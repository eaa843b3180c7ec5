/*
 * Tests the replay recorder and player by stepping the player loop by hand. The fixture sets the
 * frame time to one fixed step and fetches the recorder and replay singletons. It drives both and
 * registers a transform recorder on a "Ball" object. Each test then runs frames with PlayerLoop
 * and asserts on playback, on trimming to the record length, on paused time and on how a transform
 * event stores and blends its values.
 */
using System.Collections.Generic;
using JalbeVio;
using JalbeVio.Pause;
using JalbeVio.Replay;
using UnityEngine;
using Xunit;

public class ReplayTests : ManagerScene
{
	readonly RecorderManager m_Recorder;
	readonly ReplayManager m_Replay;
	readonly Transform m_Ball;

	/// <summary>
	/// An event recorder whose every recorded event is flagged DoNotDelete, so the trimming test
	/// can check that flagged events outlive the record window.
	/// </summary>
	class Keeper : EventRecorderBase
	{
		public Keeper(RecorderManager recorder) : base(recorder, null) { }
		public override RecordedEventBase Record() { RecordedEventBase kept = base.Record(); kept.DoNotDelete = true; return kept; }
	}

	public ReplayTests()
	{
		// One fixed step a frame: the stand-in leaves Time.deltaTime at the frame's delta inside
		// FixedUpdate, where the engine gives the fixed step.
		PlayerLoop.FrameTime = Time.fixedDeltaTime;
		m_Recorder = Singleton<RecorderManager>.Instance;
		m_Replay = Singleton<ReplayManager>.Instance;
		m_Ball = new GameObject("Ball").transform;
		Drive(m_Recorder, m_Replay);
		m_Recorder.Add(new EventRecorderTransform(m_Ball, m_Recorder, m_Replay));
	}

	public override void Dispose()
	{
		// Restores the 1/60 frame time so later fixtures don't run at the fixed step set in the
		// constructor.
		PlayerLoop.FrameTime = 1f / 60f;
		base.Dispose();
	}

	[Fact]
	public void ARecordedMoveIsPlayedBackWhileTheGameLayerIsPaused()
	{
		List<string> log = new List<string>();
		NotifierManager notifier = Singleton<NotifierManager>.Instance;
		notifier.RegisterDelegate(p => log.Add("start"), "StartReplay");
		// Logs IsReplaying as it reads when EndReplay is sent; the expected "end False" means the
		// replay flag is already cleared when the event fires.
		notifier.RegisterDelegate(p => log.Add("end " + m_Replay.IsReplaying()), "EndReplay");

		m_Recorder.StartRecording();
		// Thirty frames record the ball at x = 1 through 30, one transform event per frame, since
		// a frame is one fixed step.
		for (int i = 1; i <= 30; ++i)
		{
			m_Ball.position = new Vector3(i, 0, 0);
			PlayerLoop.RunFrame();
		}
		// Moves the ball far off after recording so the assertions below can only pass if playback
		// overwrites the position.
		m_Ball.position = new Vector3(100, 0, 0);
		m_Replay.StartReplay();
		Assert.False(m_Recorder.IsRecording());
		Assert.True(Singleton<PauseManager>.Instance.IsLayerPaused(PauseManager.ELayer.Game));

		// Fifteen frames into playback the ball stands at the fifteenth recorded position, x = 15.
		PlayerLoop.RunFrames(15);
		Assert.True(m_Replay.IsReplaying());
		Assert.Equal(15, m_Ball.position.x, 3);
		// Twenty more frames run past the 30 recorded ones, so the replay ends with the ball at
		// the last recorded x = 30 and the Game layer resumed.
		PlayerLoop.RunFrames(20);
		Assert.False(m_Replay.IsReplaying());
		Assert.Equal(30, m_Ball.position.x, 3);
		Assert.False(Singleton<PauseManager>.Instance.IsLayerPaused(PauseManager.ELayer.Game));
		Assert.Equal(new[] { "start", "end False" }, log);
	}

	[Fact]
	public void TheRecordKeepsOnlyItsLastSecondsAndTheEventsMarkedToStay()
	{
		// With the 0.02 s fixed step, a 0.5 s window holds 25 transform events; 75 frames record
		// 1.5 s, so the oldest 50 are dropped.
		m_Recorder.SetRecordLengthInSeconds(0.5f);
		m_Recorder.StartRecording();
		m_Recorder.DoManualRecord(new Keeper(m_Recorder));
		PlayerLoop.RunFrames(75);

		List<RecordedEventBase> events = m_Recorder.GetEventsList();
		Assert.Equal(0.5f, m_Recorder.RecordTime(), 3);
		Assert.True(events[0].DoNotDelete);
		Assert.True(events[0].ManuallyRecorded);
		// 25 transform events in the window plus the one manual event flagged to stay.
		Assert.Equal(26, events.Count);
		Assert.True(events[1].Time > m_Recorder.GetRecordStartTime());
		// The oldest kept transform event has lost its link to the trimmed events before it.
		Assert.Null(events[1].PreviousRecordedEvent);
		Assert.Same(events[2], events[1].NextRecordedEvent);
	}

	[Fact]
	public void PausedTimeIsLeftOutOfTheRecordAndARevokedRecordStops()
	{
		PauseManager pause = Singleton<PauseManager>.Instance;
		m_Recorder.StartRecording();
		PlayerLoop.RunFrames(10);
		pause.Pause(PauseManager.ELayer.Game);
		PlayerLoop.RunFrames(10);
		// Ten recorded frames, ten paused frames that add nothing, then ten more give 20 events
		// and 20 × 0.02 = 0.4 s.
		pause.Resume(PauseManager.ELayer.Game, (int)PauseManager.EPauseController.AnyController);
		PlayerLoop.RunFrames(10);

		Assert.Equal(0.4f, m_Recorder.RecordTime(), 3);
		List<RecordedEventBase> events = m_Recorder.GetEventsList();
		Assert.Equal(20, events.Count);
		Assert.Equal(0.4f, events[19].Time, 3);

		// Revoking authorization stops the recording on the next frame; that frame still counts
		// toward the last length (0.4 + 0.02 = 0.42) but adds no event.
		m_Recorder.AuthorizedRecord = false;
		PlayerLoop.RunFrame();
		Assert.False(m_Recorder.IsRecording());
		Assert.Equal(0.42f, m_Recorder.LastRecordLength(), 3);
		Assert.Equal(20, m_Recorder.GetEventsList().Count);
	}

	[Fact]
	public void ATransformEventStoresItsMaskedValuesInBitOrderAndBlendsFromThePreviousOne()
	{
		m_Ball.position = new Vector3(1, 2, 3);
		m_Ball.localScale = new Vector3(2, 2, 2);
		// The expected attributes below keep the masked values in bit order: x = 1 and z = 3
		// without the removed PositionY, and ScaleX = 2 last.
		EventRecorderTransform recorder = new EventRecorderTransform(m_Ball, EventRecorderTransform.EAttribute.ScaleX, m_Recorder, m_Replay);
		recorder.RemoveAttributeFromRecording(EventRecorderTransform.EAttribute.PositionY);
		PlayerLoop.RunFrame();
		RecordedEventTransform first = (RecordedEventTransform)recorder.Record();
		m_Ball.position = new Vector3(5, 6, 7);
		m_Ball.localScale = new Vector3(4, 4, 4);
		RecordedEventTransform second = (RecordedEventTransform)recorder.Record();

		Assert.Equal(new[] { 1f, 3f, 0f, 0f, 0f, 2f }, first.Attributes);
		Assert.Same(first, second.PreviousRecordedEvent);
		m_Ball.position = new Vector3(0, 9, 0);
		m_Ball.localScale = Vector3.one;
		// Blends halfway from the previous event: x (1 + 5) / 2 = 3, z (3 + 7) / 2 = 5 and scale x
		// (2 + 4) / 2 = 3, while the unrecorded y and scale y and z keep their current values.
		second.ApplyAction(0.5f);
		Assert.Equal(new Vector3(3, 9, 5), m_Ball.position);
		Assert.Equal(new Vector3(3, 1, 1), m_Ball.localScale);
		// The first event has no previous one, so it sets its own values whatever the blend
		// factor.
		first.ApplyAction(0.5f);
		Assert.Equal(new Vector3(1, 9, 3), m_Ball.position);
	}
}
