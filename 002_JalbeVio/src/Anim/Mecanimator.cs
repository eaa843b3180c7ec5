using UnityEngine;
using JalbeVio;

namespace JalbeVio.Anim
{
	/// <summary>
	/// Mecanimator.
	/// </summary>
	[AddComponentMenu("FenmetraTools/Animation/Mecanimator")]
	public class Mecanimator : IxteFen
	{
		#region Member Data

		/// <summary>
		/// Length in seconds of each motion speed sampling window.
		/// </summary>
		private const float c_SamplingTime = 0.2f;

		private Animator m_Mecanimator = null;
		/// <summary>
		/// -1 means no state reference has been set. Mirroring in Update waits until
		/// SetStateReference has set both.
		/// </summary>
		private int m_CurrentStateHash = -1;
		private int m_PreviousStateHash = -1;

		/// <summary>
		/// Starting at -1 makes the first frames only record the starting position; after that,
		/// speed is measured once per window.
		/// </summary>
		private float m_SamplingTime = -1f;

		[SerializeField] private float m_MotionSpeed;
		private Vector3 m_LastPosition = Vector3.zero;

		#endregion
		
		#region Unity Interface

		/// <summary>
		/// Awake this instance.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			m_Mecanimator = gameObject.GetComponent<Animator>();
			m_Mecanimator.IsValid("Mecanimator.animator");
			
		}
		
		/// <summary>
		/// Update this instance.
		/// </summary>
		protected override void Update()
		{
			base.Update();

			if (m_PreviousStateHash != -1 && m_CurrentStateHash != -1)
			{
				// Both hashes must name integer parameters. Each frame the previous parameter
				// receives the current one's value.
				SetInteger(m_PreviousStateHash, GetInteger(m_CurrentStateHash));
			}
		}
		
		protected override void LateUpdate()
		{
			base.LateUpdate();
			
			// Runs in LateUpdate so the position includes movement from this frame's Update.
			UpdateMotionSpeed();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Determines whether this instance is in transition.
		/// </summary>
		/// <returns><c>true</c> if this instance is in transition; otherwise, <c>false</c>.</returns>
		public bool IsInTransition()
		{
			return IsInTransition(0);
		}

		/// <summary>
		/// Determines whether this instance is in transition for the specified layerIndex.
		/// </summary>
		/// <returns><c>true</c> if this instance is in transition the specified layerIndex; otherwise, <c>false</c>.</returns>
		/// <param name="layerIndex">Layer index.</param>
		public bool IsInTransition(int layerIndex)
		{
			return m_Mecanimator.IsInTransition(layerIndex);
		}

		/// <summary>
		/// Gets the current state of the animator for the specified layerIndex.
		/// </summary>
		/// <returns>The current state of the animator.</returns>
		/// <param name="layerIndex">Layer index.</param>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return m_Mecanimator.GetCurrentAnimatorStateInfo(layerIndex);
		}

		/// <summary>
		/// Gets the current state of the animation clip.
		/// </summary>
		/// <returns>The current animation clip state.</returns>
		/// <param name="layerIndex">Layer index.</param>
		public AnimationInfo[] GetCurrentAnimationClipState(int layerIndex)
		{
			return m_Mecanimator.GetCurrentAnimationClipState(layerIndex);
		}

		/// <summary>
		/// Sets the state reference.
		/// </summary>
		/// <param name="currentState">Current state.</param>
		/// <param name="previousState">Previous state.</param>
		public void SetStateReference(string currentState, string previousState)
		{
			// Names are hashed once here, so later frames do no string hashing.
			m_CurrentStateHash = StringToHash(currentState);
			m_PreviousStateHash = StringToHash(previousState);
		}

		public bool IsTag(string tag)
		{
			return IsTag(tag, 0);
		}

		public bool IsTag(string tag, int indexLayer)
		{
			return m_Mecanimator.GetCurrentAnimatorStateInfo(indexLayer).IsTag(tag);
		}

		public bool IsPlayingAnimation(string animationClipName)
		{
			return IsPlayingAnimation(animationClipName, 0);
		}

		public bool IsPlayingAnimation(string animationClipName, int indexLayer)
		{
			AnimationInfo[] animationsInfo = m_Mecanimator.GetCurrentAnimationClipState(indexLayer);

			for (int i = 0; i < animationsInfo.Length; i++)
			{
				// Exact, case-sensitive clip name match. IsPlayingAnimationC matches any part of
				// the name instead.
				if (animationsInfo[i].clip.name == animationClipName)
				{
					return true;
				}
			}

			return false;
		}

		public bool IsPlayingAnimationC(string partName)
		{
			return IsPlayingAnimationC(partName, 0);
		}
		
		public bool IsPlayingAnimationC(string partName, int indexLayer)
		{
			AnimationInfo[] animationsInfo = m_Mecanimator.GetCurrentAnimationClipState(indexLayer);
			
			for (int i = 0; i < animationsInfo.Length; i++)
			{
				if (animationsInfo[i].clip.name.Contains(partName))
				{
					return true;
				}
			}
			
			return false;
		}

		#endregion


		#region Animator HashAPI


		/// <summary>
		/// Sets the integer.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="value">Value.</param>
		public void SetInteger(int id, int value)
		{
			m_Mecanimator.SetInteger(id, value);
			// Reads the value back and logs when it differs from what was set.
			if (m_Mecanimator.GetInteger(id) != value)
			{
				Logger.Log("Error", "SetInteger failed");
			}
		}
		
		public int GetInteger(int id)
		{
			return m_Mecanimator.GetInteger(id);
		}


		/// <summary>
		/// Sets the float.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="value">Value.</param>
		public void SetFloat(int id, float value)
		{
			m_Mecanimator.SetFloat(id, value);
			// The read-back compares floats exactly.
			if (m_Mecanimator.GetFloat(id) != value)
			{
				Logger.Log("Error", "SetFloat failed");
			}
		}
		
		public float GetFloat(int id)
		{
			return m_Mecanimator.GetFloat(id);
		}

		/// <summary>
		/// Sets the bool.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="value">If set to <c>true</c> value.</param>
		public void SetBool(int id, bool value)
		{
			m_Mecanimator.SetBool(id, value);
			if (m_Mecanimator.GetBool(id) != value)
			{
				Logger.Log("Error", "SetBool failed");
			}
		}

		public bool GetBool(int id)
		{
			return m_Mecanimator.GetBool(id);
		}

		/// <summary>
		/// Strings to hash.
		/// </summary>
		/// <returns>The to hash.</returns>
		/// <param name="name">Name.</param>
		public static int StringToHash(string name)
		{
			return Animator.StringToHash(name);
		}

		#endregion

		#region Accessors

		/// <summary>
		/// Gets the animator.
		/// </summary>
		/// <value>The animator.</value>
		public Animator Animator
		{
			get { return m_Mecanimator; }
		}

		/// <summary>
		/// Gets or sets the root position.
		/// </summary>
		/// <value>The root position.</value>
		public Vector3 RootPosition
		{
			get { return m_Mecanimator.rootPosition; }
			set { m_Mecanimator.rootPosition = value; }
		}

		/// <summary>
		/// Gets or sets the root rotation.
		/// </summary>
		/// <value>The root rotation.</value>
		public Quaternion RootRotation
		{
			get { return m_Mecanimator.rootRotation; }
			set { m_Mecanimator.rootRotation = value; }
		}

		/// <summary>
		/// Gets the delta position.
		/// </summary>
		/// <value>The delta position.</value>
		public Vector3 DeltaPosition
		{
			get { return m_Mecanimator.deltaPosition; }
		}

		/// <summary>
		/// Gets the delta rotation.
		/// </summary>
		/// <value>The delta rotation.</value>
		public Quaternion DeltaRotation
		{
			get { return m_Mecanimator.deltaRotation; }
		}

		/// <summary>
		/// Gets or sets the speed.
		/// DEPRECATED: Use AnimSpeed instead
		/// </summary>
		/// <value>The speed.</value>
		[System.Obsolete("Use AnimSpeed instead")]
		public float Speed
		{
			get { return m_Mecanimator.speed; }
			set { m_Mecanimator.speed = value; }
		}

		/// <summary>
		/// Gets or sets the speed.
		/// </summary>
		/// <value>The speed.</value>
		public float AnimSpeed
		{
			get { return m_Mecanimator.speed; }
			set { m_Mecanimator.speed = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="JalbeVio.Anim.Mecanimator"/> apply root motion.
		/// </summary>
		/// <value><c>true</c> if apply root motion; otherwise, <c>false</c>.</value>
		public bool ApplyRootMotion
		{
			get { return m_Mecanimator.applyRootMotion; }
			set { m_Mecanimator.applyRootMotion = value; }
		}

		/// <summary>
		/// Gets the speed.
		/// </summary>
		/// <value>The speed.</value>
		public float MotionSpeed
		{
			get { return m_MotionSpeed; }
		}

		private void UpdateMotionSpeed()
		{
			m_SamplingTime += Time.deltaTime;

			if (m_SamplingTime < -0.5f)
			{
				m_LastPosition = transform.position;
				return;
			}

			if (m_SamplingTime >= c_SamplingTime)
			{
				// Speed is NoY() of the displacement divided by the window. A NoY() magnitude of 1
				// over 0.2 s gives a MotionSpeed of 5.
				Vector3 travelled = transform.position - m_LastPosition;
				m_MotionSpeed = travelled.NoY().magnitude / m_SamplingTime;

				m_SamplingTime = 0f;
				m_LastPosition = transform.position;
			}
		}

		#endregion
	}
}
