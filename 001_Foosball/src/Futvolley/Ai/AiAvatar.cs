namespace Futvolley.Ai
{
	using UnityEngine;
	using JalbeVio;
	using JalbeVio.FSM;
	using JalbeVio.Pause;
	using Futvolley.Avatar;
	using Futvolley.Team;
	using Futvolley.Ball;

	/// <summary>
	/// Base AI for one avatar. It owns a state machine, reacts to shot and pass events, and
	/// registers with the pause manager. Difficulty subclasses override the wait range, positioning
	/// and shot target choice.
	/// </summary>
	public class AiAvatar : IxteFen, IPausable {
		#region Enumerations
		/// <summary>
		/// All existing AI types.
		/// </summary>
		public enum EDifficulty { Easy, Medium, Hard }
		/// <summary>
		/// All existing AI states.
		/// </summary>
		public enum EState { Service, ReplaceDef, ReplaceOff, Pass, Shoot, Counter, Idle, Count }
		#endregion Enumerations
		
		#region Constants
		/// <summary>
		/// Minimum spacing, in world units, kept from the teammate when a human-controlled avatar
		/// repositions to attack.
		/// </summary>
		protected const float c_DistForPass = 5.0f;
		
		protected const float c_MinTime = 0;
		
		protected const float c_MaxTime = 0;
		#endregion
		
		#region Protected Variables
		protected DataTable m_DataTable = null;
		
		protected Futvolley.Avatar.AvatarController m_AvatarController = null;
		
		protected AiAvatar m_TeamMate = null;
		
		protected FiniteStateMachine m_FSM = new FiniteStateMachine();
		
		protected bool m_Enabled = false;
		
		protected float m_TimeBeforeSignal = 0;
		
		/// <summary>
		/// Kept apart from the machine so that enabling or resuming can rebuild the same state.
		/// </summary>
		public EState m_CurrentState = EState.ReplaceDef;
		
		protected Vector3 m_InitialPos = Vector3.zero;
		
		protected bool m_CPUPlayer = true;
		
		protected bool m_IsPaused = false;
		#endregion Protected Variables
		
		#region MonoBehaviour
		/// <summary>
		/// Called on the frame when a script is enabled just before any of the Update methods is called the first time.
		/// Is only called once in the lifetime of the behaviour.
		/// </summary>
		protected override void Start() {
			base.Start();
			
			// Registered in Start and removed in OnDestroy, so both pairs of calls must stay
			// matched.
			Singleton<NotifierManager>.Instance.RegisterDelegate(BallShot, MelvoNia.Constants.Event.EEvent.BallShot);
			Singleton<NotifierManager>.Instance.RegisterDelegate(PassDone, MelvoNia.Constants.Event.EEvent.PassDone);
		}
		
		/// <summary>
		/// Called when the object this script is attached to is destroyed.
		/// </summary>
		protected override void OnDestroy() {
			base.OnDestroy();
			
			Singleton<NotifierManager>.Instance.UnregisterDelegate(BallShot, MelvoNia.Constants.Event.EEvent.BallShot);
			Singleton<NotifierManager>.Instance.UnregisterDelegate(PassDone, MelvoNia.Constants.Event.EEvent.PassDone);
		}
		
		/// <summary>
		/// Update is called every frame, if the MonoBehaviour is enabled.
		/// </summary>
		protected override void Update() {
			base.Update();
			
			// Pause also clears m_Enabled, so either flag stops the state machine from ticking.
			if(m_IsPaused)
				return;

			if(m_Enabled)
				m_FSM.Update();
		}
		
		/// <summary>
		/// Update is called every frame if the MonoBehaviour is enabled.
		/// This function is called every fixed framerate frame, if the MonoBehaviour is enabled.
		/// </summary>
		protected override void FixedUpdate() {
			base.FixedUpdate();
			
			if(m_IsPaused)
				return;
			
			if(m_Enabled)
				m_FSM.FixedUpdate();
		}
		#endregion MonoBehaviour
		
		#region Coroutines
		#endregion Coroutines
		
		#region Get-Set Functions
		public bool Enabled {
			get {
				return m_Enabled;
			}
			set {
				m_Enabled = value;
				// Rebuilds the stored state as a fresh instance, so re-enabling restarts it from
				// Enter.
				m_AvatarController.TargetSystem.AIEnabled = value;
				SetState(m_CurrentState);
			}
		}
		
		public AvatarController AvatarController {
			get {
				return m_AvatarController;
			}
		}
		
		public AiAvatar TeamMate {
			get {
				return m_TeamMate;
			}
			set {
				m_TeamMate = value;
			}
		}
		
		public bool CPUPlayer {
			get {
				return m_CPUPlayer;
			}
			set {
				m_CPUPlayer = value;
			}
		}
		#endregion Get-Set Functions
		
		#region Functions
        public void SetState(EState newState)
        {
			// Recorded even while disabled, so a later enable or resume starts this state.
			m_CurrentState = newState;
            BaseState s = null;
            // A human-controlled avatar only gets the two repositioning states. Any other request
            // falls back to ReplaceDef. For a CPU player, Idle and Count have no case, so s stays
            // null.
            if (m_CPUPlayer)
            {
                switch (newState)
                {
                
                case EState.ReplaceDef:
                    s = new ReplaceDefState(this, m_DataTable);
                    break;
                case EState.ReplaceOff:
                    s = new ReplaceOffState(this, m_DataTable);
                    break;
                case EState.Shoot:
                    s = new ShootState(this, m_DataTable);
                    break;
                case EState.Pass:
                    s = new PassState(this, m_DataTable);
                    break;
                case EState.Service:
                    s = new ServiceState(this, m_DataTable);
                    break;
                case EState.Counter:
                    s = new CounterState(this, m_DataTable);
                    break;
                }
            }
            else
            {
                switch (newState)
                {
                case EState.ReplaceDef:
                    s = new ReplaceDefState(this, m_DataTable);
                    break;
                case EState.ReplaceOff:
                    s = new ReplaceOffState(this, m_DataTable);
                    break;
                default:
                    s = new ReplaceDefState(this, m_DataTable);
                    break;
                }
            }

            if (m_Enabled)
                m_FSM.ChangeState(s);
        }
        public bool SignalPass()
        {
            // Reaction delay. The signal is refused until the countdown set by DetermineWaitTime
            // runs out, and each call spends one frame's time. SignalShoot shares the same
            // countdown.
            if (m_TimeBeforeSignal > 0)
            {
                m_TimeBeforeSignal -= Time.deltaTime;
                return false;
            }
            else
                return m_AvatarController.SignalPass();
        }
        public bool SignalShoot()
        {
            if (m_TimeBeforeSignal > 0)
            {
                m_TimeBeforeSignal -= Time.deltaTime;
                return false;
            }
            else
                return m_AvatarController.SignalShoot();
        }
        /// <summary>
        /// The delay scales with the ball's remaining travel time. Example: a target 6 units away
        /// at speed 3 gives t = 2, and a roll of 0.5 from the difficulty's range then gives a 1
        /// second wait.
        /// </summary>
        public void DetermineWaitTime()
        {
            Ball b = m_DataTable.Ball;
            float v = b.Velocity.magnitude;
            float d = (b.Target - b.Position).magnitude;

            float t = d / v;
            m_TimeBeforeSignal = UnityEngine.Random.Range(MinWaitTime, MaxWaitTime) * t;
        }
        /// <summary>
        /// Must run before Enabled is set, because the setter and the states use the controller and
        /// data table. The start position captured here is the home spot for repositioning.
        /// </summary>
        public virtual void Init(AvatarController avatarController, DataTable dataTable) {
			m_DataTable = dataTable;
			m_AvatarController = avatarController;
            m_InitialPos = m_AvatarController.Position;

			// Registered on both the game and debug layers, so a pause in either stops this AI.
			Register(PauseManager.ELayer.Game);
			Register(PauseManager.ELayer.Default);
		}
		/// <summary>
		/// Picks a target position from the current state. Service, Counter and any state without a
		/// case fall back to the controller's own best position.
		/// </summary>
		public Vector3 ComputeBestPos()
        {
            if (m_CPUPlayer)
            {
                switch (m_CurrentState)
                {
                case EState.Pass:
                case EState.Shoot:
                    return PassShootBestPos();
                case EState.ReplaceDef:
                    return ReplaceDefBestPos();
                case EState.ReplaceOff:
                    return ReplaceOffBestPos();
                }
            }
            else
            {
                switch (m_CurrentState)
                {
                case EState.ReplaceDef:
                    return ReplaceDefAssistPos();
                case EState.ReplaceOff:
                    return ReplaceOffAssistPos();
                }
            }
            return m_AvatarController.GetBestPos();
        }
        public virtual void DetermineAction()
        {
            SetState(EState.ReplaceDef);
        }
        /// <summary>
        /// Returns the shoot zone center farthest from its nearest opponent. Needs another team
        /// with at least two avatars. Ties keep the earlier index, and if every distance is zero,
        /// index 0 is used.
        /// </summary>
        public virtual Vector3 GetShootTarget()
        {
            Vector3[] shootZoneCenters = m_AvatarController.TargetSystem.ShootZoneCenters;
            float mDis = 0;
            int mIndex = 0;
            Vector3 finalPos = Vector3.zero;

            // target Team Avatars
            float d1, d2, minD;
            ITeam target = null;
            // If several teams differ from ours, the last one in the list wins.
            for (int i = 0; i < m_DataTable.Teams.Length; i++)
            {
                if (m_DataTable.Teams[i].TeamIdentifier != m_AvatarController.Team.TeamIdentifier)
                    target = m_DataTable.Teams[i];
            }
            for (int i = 0; i < shootZoneCenters.Length; i++)
            {
                // get both distances
                d1 = (shootZoneCenters[i] - target.Avatars[0].Position).magnitude;
                d2 = (shootZoneCenters[i] - target.Avatars[1].Position).magnitude;
                // measure the nearest
                minD = Mathf.Min(d1, d2);

                if (mDis < minD)
                {
                    mDis = minD;
                    mIndex = i;
                }
            }
            finalPos = shootZoneCenters[mIndex];
            return finalPos;
        }
        #endregion functions
		
		protected virtual float MinWaitTime { get { return 0.0f; } }
		protected virtual float MaxWaitTime { get { return 0.0f; } }
		protected virtual Vector3 PassShootBestPos()
        {
            return m_AvatarController.GetBestPos();
        }
        protected virtual Vector3 ReplaceDefBestPos()
        {
            return m_AvatarController.GetBestPos();
        }
        protected virtual Vector3 ReplaceOffBestPos()
        {
            return m_AvatarController.GetBestPos();
        }
        /// <summary>
        /// Same measure as GetShootTarget: for each zone center, the distance to the nearer
        /// opponent. Indices match ShootZoneCenters.
        /// </summary>
        protected float[] GetShootZoneCentersDistances()
        {
            Vector3[] shootZoneCenters = m_AvatarController.TargetSystem.ShootZoneCenters;
            float[] shootZoneCentersDistance = new float[shootZoneCenters.Length];

            // target Team Avatars
            float d1, d2;
            ITeam target = null;
            for (int i = 0; i < m_DataTable.Teams.Length; i++)
            {
                if (m_DataTable.Teams[i].TeamIdentifier != m_AvatarController.Team.TeamIdentifier)
                    target = m_DataTable.Teams[i];
            }
            for (int i = 0; i < shootZoneCenters.Length; i++)
            {
                d1 = (shootZoneCenters[i] - target.Avatars[0].Position).magnitude;
                d2 = (shootZoneCenters[i] - target.Avatars[1].Position).magnitude;
                shootZoneCentersDistance[i] = Mathf.Min(d1, d2);
            }
            return shootZoneCentersDistance;
        }

        /// <summary>
        /// Defensive home for a human-controlled avatar: its own start position, or the teammate's
        /// start position when the distance test prefers it.
        /// </summary>
        private Vector3 ReplaceDefAssistPos()
        {
            Vector3 result = m_InitialPos;

            Vector3 myPos = m_AvatarController.Position;
            Vector3 myPosAlt = m_TeamMate.AvatarController.Position;
            Vector3 tmPos = m_TeamMate.m_InitialPos;

            float d1 = (tmPos - myPos).sqrMagnitude;
            float d2 = (tmPos - myPosAlt).sqrMagnitude;
            float d3 = (m_InitialPos - myPosAlt).sqrMagnitude;

            if (d1 < d2 && d3 < d2)
                result = tmPos;

            return result;
        }
        /// <summary>
        /// Attack position for a human-controlled avatar. It stays put, or jumps to the teammate's
        /// target marker when the teammate can't move and the marker is on the wrong half, or else
        /// pushes out to c_DistForPass from the teammate.
        /// </summary>
        private Vector3 ReplaceOffAssistPos()
        {
            Vector3 result = m_AvatarController.Position;
            Vector3 alternativePos = m_TeamMate.AvatarController.TargetSystem.Position;

            // get vector from its position to my position
            Vector3 tmVector = result - m_TeamMate.AvatarController.Position;

            // The marker counts as on this side at x >= 0 for a left-side avatar and x <= 0 for a
            // right-side one, so x = 0 counts for both.
            bool correctSide = ((AvatarController.IsLeftSide && alternativePos.x >= 0) || (!AvatarController.IsLeftSide && alternativePos.x <= 0));

            if (!m_TeamMate.AvatarController.CanMove && !correctSide)
            {
                result = alternativePos;
            }
            else
            {
                // if vector magnitude is lower than c_DistForPass, need to correct it 
                // to assure the control ball distance needed between partners
                if (tmVector.magnitude < c_DistForPass)
                {
                    // Example: a teammate 3 units away along +x ends up exactly 5 units away along
                    // the same line.
                    tmVector = tmVector.NormalizedSafe() * c_DistForPass;
                    result = tmVector + m_TeamMate.AvatarController.Position;
                }
            }

            return result;
        }

        /// <summary>
        /// Check if the actual state is the same as the stored one when resuming and if not set it.
        /// </summary>
        private void CheckAndSetStateAtResume() {
			// check if the state is the same as when the pause started (a goal or something could happen!)
			bool needResetState = false;
			switch (m_CurrentState) {	
				case EState.ReplaceDef: 
					if (m_FSM.CurrentState.GetType() != typeof(ReplaceDefState))
						needResetState = true;
					break;
				case EState.ReplaceOff: 
					if (m_FSM.CurrentState.GetType() != typeof(ReplaceOffState))
						needResetState = true;
					break;
				// Human players only run the two repositioning states, so the remaining cases
				// compare types only for CPU players.
				case EState.Shoot: 
					if (m_CPUPlayer && m_FSM.CurrentState.GetType() != typeof(ShootState))
						needResetState = true;
					break;
				case EState.Pass: 
					if (m_CPUPlayer && m_FSM.CurrentState.GetType() != typeof(PassState))
						needResetState = true;
					break;
				case EState.Service: 
					if (m_CPUPlayer && m_FSM.CurrentState.GetType() != typeof(ServiceState))
						needResetState = true;
					break;
				case EState.Counter: 
					if (m_CPUPlayer && m_FSM.CurrentState.GetType() != typeof(CounterState))
						needResetState = true;
					break;
			}
			if (needResetState) {
				SetState(m_CurrentState);
			}
		}
		#region IPausable
		/// <summary>
		/// Registers this object in the PauseManager to be able to call its Pause and Resume methods.
		/// </summary>
		/// <param name="layer">The layer in which this object will be paused or resumed.</param>
		public void Register(object layer) {
			Singleton<PauseManager>.Instance.RegisterObject(this, layer);
		}
		
		/// <summary>
		/// Unregister this object in the PauseManager.
		/// </summary>
		public void Unregister() {
			Singleton<PauseManager>.Instance.UnregisterObject(this);
		}
		
		/// <summary>
		/// Called by the PauseManager to pause this object in a layer.
		/// </summary>
		/// <param name="layer">The layer in which this object will be paused.</param>
		public object[] Pause(object layer) {
			// The enabled flag is the only value saved. Resume reads it back from index 0.
			System.Collections.Generic.List<object> vals = new System.Collections.Generic.List<object>();
			vals.Add(m_Enabled);
			
			m_Enabled = false;
			
			return vals.ToArray();
		}
		
		/// <summary>
		/// Called by the PauseManager to resume this object in a layer.
		/// </summary>
		/// <param name="param">An array with any state of this object that need to be stored between the Pause and the Resume calls.</param>
		/// <param name="layer">The layer in which this object will be resumed.</param>
		public void Resume(object[] param, object layer) {
			// A null array leaves m_Enabled as Pause set it.
			if(param == null)
				return;
			
			// Written to the field, not through Enabled, so the state is rebuilt only if
			// CheckAndSetStateAtResume finds a mismatch.
			m_Enabled = (bool) param[0];
			
			CheckAndSetStateAtResume();
        }
        #endregion IPausable
        #region receiver
        /// <summary>
        /// Expects three arguments, with the shooting team's identifier at index 1; anything else
        /// is ignored. If the opponents shot, the avatar nearer the target prepares to receive and
        /// the other moves to attack. If our team shot, both fall back to defend.
        /// </summary>
        public void BallShot(object[] args)
        {
            if (args == null || args.Length != 3)
                return;

            if ((int)args[1] != m_AvatarController.Team.TeamIdentifier)
            {
                if (m_TeamMate.AvatarController.TargetDist() > m_AvatarController.TargetDist())
                {
                    if (m_CPUPlayer)
                    {
                        m_AvatarController.AnticipateAction();
                        DetermineAction();
                    }
                    else
                        SetState(EState.ReplaceOff);
                }
                else
                    SetState(EState.ReplaceOff);
            }
            else
                SetState(EState.ReplaceDef);
        }
        /// <summary>
        /// Expects two arguments: the team identifier, then the passer's avatar id. Only the
        /// teammate who did not make the pass reacts.
        /// </summary>
        public void PassDone(object[] args)
        {
            if (args == null || args.Length != 2)
                return;

            if ((int)args[0] == m_AvatarController.Team.TeamIdentifier && (int)args[1] != AvatarController.AvatarID)
            {
                m_AvatarController.AnticipateAction();
                DetermineAction();
            }
        }
        #endregion
	}
}
