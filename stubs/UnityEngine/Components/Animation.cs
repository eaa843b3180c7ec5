// Stand-in for the Unity engine: legacy animation and the Mecanim animator. No pose is computed: they hold
// their clips, states, parameters and weights, and play time runs on the game clock. An animator given a
// controller (engine data) plays it after each Update: it enters the state whose condition holds (or takes
// the transition whose condition and exit time hold), writes its clip's curves into the parameters, moves
// the root by the clip's motion and sends OnAnimatorMove.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		// Seconds; a clip that is not shipped is empty.
		internal float m_Length;
	}

	#region Legacy animation
	public class AnimationState
	{
		float m_Time, m_SyncedAt;
		float m_Speed = 1f;
		internal bool m_Enabled;

		internal AnimationState(string name, AnimationClip clip)
		{
			this.name = name;
			this.clip = clip;
		}

		internal string name { get; private set; }
		internal AnimationClip clip { get; private set; }
		float Length { get { return clip != null ? clip.m_Length : 0f; } }
		float Elapsed { get { Sync(); return m_Time; } }

		public float speed { get { return m_Speed; } set { Sync(); m_Speed = value; } }

		// Play time over length; an empty clip is at its end.
		public float normalizedTime { get { return Length > 0f ? Elapsed / Length : 1f; } }

		// Time runs while the state plays.
		void Sync()
		{
			if (m_Enabled) m_Time += (Time.time - m_SyncedAt) * m_Speed;
			m_SyncedAt = Time.time;
		}

		internal void Start() { Sync(); m_Time = 0f; m_Enabled = true; }
		internal void Halt() { Sync(); m_Enabled = false; m_Time = 0f; }
		internal bool Running { get { return m_Enabled && Elapsed < Length; } }
	}

	public class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> m_States = new List<AnimationState>();

		public AnimationClip clip { get; set; }

		// The state of that name; the clips are not shipped, so every name asked for stands for an empty one.
		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState state in m_States)
					if (state.name == name) return state;
				AnimationClip empty = new AnimationClip();
				empty.name = name;
				AnimationState added = new AnimationState(name, empty);
				m_States.Add(added);
				return added;
			}
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState state in m_States)
					if (state.Running) return true;
				return false;
			}
		}

		// The default clip.
		public bool Play()
		{
			if (clip == null) return false;
			return Play(clip.name);
		}

		public bool Play(string animation)
		{
			AnimationState target = this[animation];
			foreach (AnimationState state in m_States)
				if (state != target) state.Halt();
			target.Start();
			return true;
		}

		public void Stop()
		{
			foreach (AnimationState state in m_States) state.Halt();
		}

		public IEnumerator GetEnumerator() { return m_States.ToArray().GetEnumerator(); }

		internal override Component CloneFor(GameObject owner)
		{
			Animation copy = (Animation)base.CloneFor(owner);
			copy.m_States = new List<AnimationState>();
			foreach (AnimationState state in m_States) copy.m_States.Add(new AnimationState(state.name, state.clip));
			return copy;
		}
	}
	#endregion

	#region Mecanim
	public struct AnimatorStateInfo
	{
		int m_TagHash;
		float m_NormalizedTime;

		internal AnimatorStateInfo(int tagHash, float normalizedTime) { m_TagHash = tagHash; m_NormalizedTime = normalizedTime; }

		public bool IsTag(string tag) { return Animator.StringToHash(tag) == m_TagHash; }
		public float normalizedTime { get { return m_NormalizedTime; } }
	}

	public struct AnimatorTransitionInfo
	{
		int m_UserNameHash;
		float m_NormalizedTime;

		internal AnimatorTransitionInfo(int userNameHash, float normalizedTime) { m_UserNameHash = userNameHash; m_NormalizedTime = normalizedTime; }

		public bool IsUserName(string name) { return Animator.StringToHash(name) == m_UserNameHash; }
		public float normalizedTime { get { return m_NormalizedTime; } }
	}

	public struct AnimationInfo
	{
		AnimationClip m_Clip;

		internal AnimationInfo(AnimationClip clip) { m_Clip = clip; }

		public AnimationClip clip { get { return m_Clip; } }
	}

	// The controller asset, engine data as the editor saves it: its states, each entered from any state while
	// an integer parameter holds the state's value, with its tag and clip (named after the state): the clip's
	// length, whether it loops, the root's forward speed per unit of a float parameter (without one, that speed
	// while the clip plays), the degrees the root turns about the up axis over one play of the clip (a bool
	// parameter counts 1 while true), and its curves, each writing 1 into a float parameter over a part of the
	// clip (normalized start and end) and 0 elsewhere.
	public class RuntimeAnimatorController : Object
	{
		public class State
		{
			public string name, tag, conditionParameter, speedParameter;
			public int conditionValue;
			public float length = 1f, rootSpeed, rootTurn;
			public bool loop;
			public readonly List<Curve> curves = new List<Curve>();
		}

		public struct Curve
		{
			public string parameter;
			public float start, end;
		}

		// A transition of the graph, as the editor saves it: from its state (from any other state when it has
		// none) to another, taken while its condition holds (an integer, or a bool as 1 while true; always when
		// it has none) and, with an exit time, once its state has played to its end. A controller with
		// transitions plays them, in their order, from its first state.
		public class Transition
		{
			public State from, to;
			public string parameter;
			public int value;
			public bool exitTime;
		}

		public readonly List<State> states = new List<State>();
		public readonly List<Transition> transitions = new List<Transition>();
	}

	// Without a controller every layer stays in its empty entry state (no tag, no clip, one second long) and
	// no transition runs; parameters, weights, IK goals and root values are held.
	public class Animator : Behaviour
	{
		Dictionary<int, float> m_Floats = new Dictionary<int, float>();
		Dictionary<int, int> m_Integers = new Dictionary<int, int>();
		Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
		Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
		Dictionary<AvatarIKGoal, Vector3> m_IKPositions = new Dictionary<AvatarIKGoal, Vector3>();
		Dictionary<AvatarIKGoal, Quaternion> m_IKRotations = new Dictionary<AvatarIKGoal, Quaternion>();
		Dictionary<AvatarIKGoal, float> m_IKPositionWeights = new Dictionary<AvatarIKGoal, float>();
		Dictionary<AvatarIKGoal, float> m_IKRotationWeights = new Dictionary<AvatarIKGoal, float>();
		float m_StateTime, m_SyncedAt, m_RootTime;
		float m_Speed = 1f;

		RuntimeAnimatorController.State m_State;
		Vector3 m_DeltaPosition;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public bool applyRootMotion { get; set; } = true;
		public Vector3 rootPosition { get; set; }
		public Quaternion rootRotation { get; set; } = Quaternion.identity;
		public Vector3 deltaPosition { get { return m_DeltaPosition; } }
		public Quaternion deltaRotation { get { return Quaternion.identity; } }

		public float speed { get { return m_Speed; } set { Sync(); m_Speed = value; } }

		// The id of a name: its CRC-32, as the engine computes it.
		public static int StringToHash(string name) { return (int)Crc32.Compute(System.Text.Encoding.UTF8.GetBytes(name)); }

		#region Parameters
		static T Get<T>(Dictionary<int, T> table, int id) { T v; table.TryGetValue(id, out v); return v; }

		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { return Get(m_Floats, id); }
		public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
		public void SetFloat(int id, float value) { m_Floats[id] = value; }
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		public int GetInteger(int id) { return Get(m_Integers, id); }
		public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
		public void SetInteger(int id, int value) { m_Integers[id] = value; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { return Get(m_Bools, id); }
		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetBool(int id, bool value) { m_Bools[id] = value; }
		#endregion

		// A condition's parameter: an integer, or a bool as 1 while true.
		int Condition(string name)
		{
			bool value;
			return m_Bools.TryGetValue(StringToHash(name), out value) ? (value ? 1 : 0) : GetInteger(name);
		}

		#region Layers and states
		public void SetLayerWeight(int layerIndex, float weight) { m_LayerWeights[layerIndex] = weight; }

		void Sync()
		{
			if (enabled) m_StateTime += (Time.time - m_SyncedAt) * m_Speed;
			m_SyncedAt = Time.time;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Sync();
			if (m_State != null) return new AnimatorStateInfo(StringToHash(m_State.tag ?? ""), m_StateTime / m_State.length);
			return new AnimatorStateInfo(StringToHash(""), m_StateTime);
		}

		public void ForceStateNormalizedTime(float normalizedTime) { Sync(); m_StateTime = normalizedTime; }

		public bool IsInTransition(int layerIndex) { return false; }

		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return new AnimatorTransitionInfo(); }

		// The clips of the current state: the empty state has none.
		public AnimationInfo[] GetCurrentAnimationClipState(int layerIndex)
		{
			if (m_State == null) return new AnimationInfo[0];
			AnimationClip clip = new AnimationClip();
			clip.name = m_State.name;
			clip.m_Length = m_State.length;
			return new[] { new AnimationInfo(clip) };
		}

		// One step of the controller, after the frame's Update: the state whose condition holds (entered
		// afresh), its curves at the new play time, then the root's motion, handed to the scripts'
		// OnAnimatorMove if one has it, else applied when root motion is on.
		internal void Evaluate()
		{
			if (runtimeAnimatorController == null) return;
			Sync();
			RuntimeAnimatorController.State played = m_State;
			if (runtimeAnimatorController.transitions.Count > 0)
			{
				if (m_State == null) { m_State = runtimeAnimatorController.states[0]; m_StateTime = 0f; }
				foreach (RuntimeAnimatorController.Transition t in runtimeAnimatorController.transitions)
					if ((t.from == m_State || (t.from == null && t.to != m_State)) && (t.parameter == null || Condition(t.parameter) == t.value)
						&& (!t.exitTime || m_StateTime >= m_State.length))
					{
						m_State = t.to;
						m_StateTime = 0f;
						break;
					}
			}
			else
				foreach (RuntimeAnimatorController.State state in runtimeAnimatorController.states)
					if (state.conditionParameter == null || Condition(state.conditionParameter) == state.conditionValue)
					{
						if (state != m_State) { m_State = state; m_StateTime = 0f; }
						break;
					}
			if (m_State == null) return;
			float time = m_StateTime / m_State.length;
			if (m_State.loop) time -= (float)Math.Floor(time);
			// A parameter that a clip's curve drives is at its default, 0, while a clip without that curve plays.
			foreach (RuntimeAnimatorController.State state in runtimeAnimatorController.states)
				foreach (RuntimeAnimatorController.Curve curve in state.curves) SetFloat(curve.parameter, 0f);
			foreach (RuntimeAnimatorController.Curve curve in m_State.curves)
				if (time >= curve.start && time <= curve.end) SetFloat(curve.parameter, 1f);
			float speed = m_State.speedParameter == null ? (time < 1f ? m_State.rootSpeed : 0f) : m_State.rootSpeed * GetFloat(m_State.speedParameter);
			m_DeltaPosition = transform.forward * speed * m_Speed * Time.deltaTime;
			rootPosition = transform.position + m_DeltaPosition;
			float from = m_State == played ? m_RootTime : 0f;
			float to = m_State.loop ? m_StateTime : Math.Min(m_StateTime, m_State.length);
			m_RootTime = to;
			rootRotation = transform.rotation * Quaternion.AngleAxis(m_State.rootTurn * (to - Math.Min(from, to)) / m_State.length, Vector3.up);
			bool handled = false;
			foreach (MonoBehaviour script in gameObject.GetComponents<MonoBehaviour>())
				if (script.enabled && script.FindMethod("OnAnimatorMove") != null) { script.Call("OnAnimatorMove"); handled = true; }
			if (!handled && applyRootMotion) transform.position = rootPosition;
		}
		#endregion

		#region IK
		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { m_IKPositions[goal] = goalPosition; }
		public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { m_IKRotations[goal] = goalRotation; }
		public void SetIKPositionWeight(AvatarIKGoal goal, float value) { m_IKPositionWeights[goal] = value; }
		public void SetIKRotationWeight(AvatarIKGoal goal, float value) { m_IKRotationWeights[goal] = value; }
		#endregion

		internal override Component CloneFor(GameObject owner)
		{
			Animator copy = (Animator)base.CloneFor(owner);
			copy.m_Floats = new Dictionary<int, float>(m_Floats);
			copy.m_Integers = new Dictionary<int, int>(m_Integers);
			copy.m_Bools = new Dictionary<int, bool>(m_Bools);
			copy.m_LayerWeights = new Dictionary<int, float>(m_LayerWeights);
			copy.m_IKPositions = new Dictionary<AvatarIKGoal, Vector3>(m_IKPositions);
			copy.m_IKRotations = new Dictionary<AvatarIKGoal, Quaternion>(m_IKRotations);
			copy.m_IKPositionWeights = new Dictionary<AvatarIKGoal, float>(m_IKPositionWeights);
			copy.m_IKRotationWeights = new Dictionary<AvatarIKGoal, float>(m_IKRotationWeights);
			copy.m_State = null;
			return copy;
		}
	}
	#endregion
}
