// Stand-in for the Unity engine: the player loop that the host drives frame by frame (Start, FixedUpdate,
// Update, coroutines, invokes, animators, LateUpdate, the cameras' OnPreCull, end of frame, deferred destroys) and
// the Time it advances.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float smoothDeltaTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		public static float realtimeSinceStartup { get; internal set; }
		/// <summary>
		/// This equals time here; in Unity it restarts at each scene load, while here only
		/// PlayerLoop.Reset sets it back to zero.
		/// </summary>
		public static float timeSinceLevelLoad { get { return time; } }
		public static float unscaledDeltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public static class PlayerLoop
	{
		static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_ToStart = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<float, Object>> s_Destroys = new List<KeyValuePair<float, Object>>();
		static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		static bool s_InFrame;
		static float s_FixedAccumulator;

		class InvokeEntry
		{
			public MonoBehaviour m_Owner;
			public string m_Method;
			public float m_Time;
			public float m_Repeat;
		}

		// Real time between two frames; Time.deltaTime is this times Time.timeScale.
		public static float FrameTime { get; set; } = 1f / 60f;
		// When true an exception thrown by a script stops the frame (tests); else it is logged and the loop goes on.
		public static bool ThrowExceptions { get; set; }

		internal static IEnumerable<GameObject> GameObjects { get { return s_GameObjects.ToArray(); } }
		internal static void Register(GameObject go) { s_GameObjects.Add(go); }
		internal static void Unregister(GameObject go) { s_GameObjects.Remove(go); }
		internal static void Activate(MonoBehaviour b) { if (!b.m_Started && !s_ToStart.Contains(b)) s_ToStart.Add(b); }

		#region Frames
		public static void RunFrames(int count) { for (int i = 0; i < count; ++i) RunFrame(); }

		public static void RunFrame()
		{
			s_InFrame = true;
			try
			{
				Input.BeginFrame();
				Time.unscaledDeltaTime = FrameTime;
				Time.realtimeSinceStartup += FrameTime;
				Time.deltaTime = FrameTime * Time.timeScale;
				Time.smoothDeltaTime = Time.frameCount == 0 ? Time.deltaTime : Mathf.Lerp(Time.smoothDeltaTime, Time.deltaTime, 0.2f);
				Time.time += Time.deltaTime;
				Time.frameCount++;

				StartPending();
				s_FixedAccumulator += Time.deltaTime;
				float frameDelta = Time.deltaTime, frameTime = Time.time;
				// Unity caps a frame's deltaTime with Time.maximumDeltaTime, which this stub
				// lacks, so here every whole step in the accumulator runs: a FrameTime of 1 with
				// the default fixedDeltaTime of 0.02 runs 50 FixedUpdates in one frame.
				while (Time.fixedDeltaTime > 0f && s_FixedAccumulator >= Time.fixedDeltaTime)
				{
					// Inside the fixed step the clock reads the fixed step's values, as in the engine.
					s_FixedAccumulator -= Time.fixedDeltaTime;
					Time.fixedTime += Time.fixedDeltaTime;
					Time.deltaTime = Time.fixedDeltaTime;
					Time.time = Time.fixedTime;
					ForEachBehaviour("FixedUpdate");
					Physics.Simulate(Time.fixedDeltaTime);
					ResumeCoroutines(c => c.m_Waiting is WaitForFixedUpdate);
				}
				Time.deltaTime = frameDelta;
				Time.time = frameTime;
				StartPending();
				ForEachBehaviour("Update");
				ResumeCoroutines(c => c.m_YieldFrame < Time.frameCount && ReadyToResume(c.m_Waiting));
				RunInvokes();
				EvaluateAnimators();
				ForEachBehaviour("LateUpdate");
				RenderCameras();
				ResumeCoroutines(c => c.m_Waiting is WaitForEndOfFrame);
				Input.EndFrame();
			}
			finally
			{
				s_InFrame = false;
			}
			RunDestroys(false);
		}

		static void StartPending()
		{
			while (s_ToStart.Count > 0)
			{
				MonoBehaviour[] pending = s_ToStart.ToArray();
				s_ToStart.Clear();
				foreach (MonoBehaviour b in pending)
					if (b && b.enabled && b.gameObject.activeInHierarchy) b.CallStart();
			}
		}

		static void ForEachBehaviour(string message)
		{
			foreach (GameObject go in s_GameObjects.ToArray())
			{
				if (!go || !go.activeInHierarchy) continue;
				foreach (Component c in go.m_Components.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b && b.enabled && b.m_Started && go.activeInHierarchy) b.Call(message);
				}
			}
		}

		// The animators play after the scripts' Update, before their LateUpdate, as in the engine.
		static void EvaluateAnimators()
		{
			foreach (GameObject go in s_GameObjects.ToArray())
				if (go && go.activeInHierarchy)
					foreach (Animator animator in go.GetComponents<Animator>())
						if (animator.enabled) animator.Evaluate();
		}

		// The cameras render after LateUpdate: nothing is drawn, but the scripts on each enabled camera are sent
		// OnPreCull just before it would cull, as in the engine.
		static void RenderCameras()
		{
			foreach (Camera camera in Camera.allCameras)
				foreach (Component c in camera.gameObject.m_Components.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b && b.enabled && b.m_Started) b.Call("OnPreCull");
				}
		}

		// Removes every object and resets the clock: a new, empty scene.
		public static void Reset()
		{
			foreach (GameObject go in s_GameObjects.ToArray()) if (go) go.DestroyNow();
			s_GameObjects.Clear();
			s_ToStart.Clear();
			s_Coroutines.Clear();
			s_Destroys.Clear();
			s_Invokes.Clear();
			s_FixedAccumulator = 0f;
			Time.time = Time.deltaTime = Time.smoothDeltaTime = Time.fixedTime = Time.realtimeSinceStartup = 0f;
			Time.timeScale = 1f;
			Time.frameCount = 0;
			Input.Reset();
		}
		#endregion

		#region Destroy
		internal static void ScheduleDestroy(Object obj, float delay)
		{
			// Outside RunFrame, a destroy with no delay happens at once here; Unity always waits
			// until after the current frame's update loop.
			if (delay <= 0f && !s_InFrame) { obj.DestroyNow(); return; }
			s_Destroys.Add(new KeyValuePair<float, Object>(Time.time + delay, obj));
		}

		static void RunDestroys(bool all)
		{
			foreach (KeyValuePair<float, Object> entry in s_Destroys.ToArray())
			{
				if (!all && entry.Key > Time.time) continue;
				s_Destroys.Remove(entry);
				if (entry.Value) entry.Value.DestroyNow();
			}
		}
		#endregion

		#region Coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
			c.m_Stack.Push(routine);
			s_Coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
				if (c.m_Owner == owner && match(c)) { c.m_Done = true; s_Coroutines.Remove(c); }
		}

		static bool ReadyToResume(object waiting)
		{
			if (waiting == null) return true;
			if (waiting is WaitForSeconds) return Time.time >= ((WaitForSeconds)waiting).m_Seconds;
			if (waiting is Coroutine) return ((Coroutine)waiting).m_Done;
			if (waiting is WWW) return ((WWW)waiting).isDone;
			return !(waiting is WaitForFixedUpdate || waiting is WaitForEndOfFrame);
		}

		static void ResumeCoroutines(Predicate<Coroutine> ready)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Done) continue;
				// A coroutine stops with its object's life or activity, not with its script's enabled flag.
				if (!c.m_Owner || !c.m_Owner.gameObject.activeInHierarchy) { c.m_Done = true; s_Coroutines.Remove(c); continue; }
				if (ready(c)) Step(c);
			}
		}

		static void Step(Coroutine c)
		{
			while (c.m_Stack.Count > 0)
			{
				IEnumerator top = c.m_Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					c.m_Done = true;
					s_Coroutines.Remove(c);
					if (ThrowExceptions) throw;
					return;
				}
				if (!moved) { c.m_Stack.Pop(); continue; }
				object current = top.Current;
				if (current is WaitForSeconds)
					current = new WaitForSeconds(Time.time + ((WaitForSeconds)current).m_Seconds);
				c.m_Waiting = current;
				c.m_YieldFrame = Time.frameCount;
				if (current is Coroutine && ((Coroutine)current).m_Done) continue;
				return;
			}
			c.m_Done = true;
			s_Coroutines.Remove(c);
		}
		#endregion

		#region Invoke
		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			s_Invokes.Add(new InvokeEntry { m_Owner = owner, m_Method = method, m_Time = Time.time + time, m_Repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			s_Invokes.RemoveAll(e => e.m_Owner == owner && (method == null || e.m_Method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return s_Invokes.Exists(e => e.m_Owner == owner && (method == null || e.m_Method == method));
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry e in s_Invokes.ToArray())
			{
				if (!e.m_Owner) { s_Invokes.Remove(e); continue; }
				if (e.m_Time > Time.time) continue;
				if (e.m_Repeat >= 0f) e.m_Time += Mathf.Max(e.m_Repeat, 0.0001f);
				else s_Invokes.Remove(e);
				e.m_Owner.Call(e.m_Method);
			}
		}
		#endregion
	}
}
