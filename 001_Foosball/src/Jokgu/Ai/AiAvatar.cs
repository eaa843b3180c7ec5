/*
 * Controls one Jokgu avatar by computer through a finite state machine, which Update and
 * FixedUpdate tick only while the AI is enabled. SetState always records the requested state, but
 * gives the machine a new state object only when enabled. The Enabled setter and resuming after a
 * pause therefore replay the recorded state. BallShot and PassDone notifications choose defensive
 * or offensive replacement, or, for the avatar due to play the ball, an action from
 * DetermineAction. Subclasses override positioning, action choice, shot target and wait times.
 * Init must run before Enabled is set or any notification arrives.
 */
using Jokgu.Team;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;
using JalbeVio.FSM;
using JalbeVio.Pause;
using MelvoNia.Constants.Event;
using Jokgu.Avatar;

namespace Jokgu.Ai
{
    public class AiAvatar : IxteFen, IPausable
    {
        protected const float c_DistForPass = 5.0f;
        /// <summary>
        /// Both wait limits are zero here, so the base class adds no delay. Subclass constants with
        /// the same names hide these rather than replace them, which is why subclasses also
        /// override MinWaitTime and MaxWaitTime.
        /// </summary>
        protected const float c_MinTime = 0.0f;
        protected const float c_MaxTime = 0.0f;

        public enum EDifficulty
        {
            Easy = 0,
            Medium,
            Hard,
            Debug,
        }

        public enum EState
        {
            Service = 0,
            ReplaceDef,
            ReplaceOff,
            Pass,
            Shoot,
            Idle,
            Count,
        }

        public bool m_TestEnable = false;
        /// <summary>
        /// Holds the last state requested through SetState, even while disabled. The Enabled setter
        /// reapplies it, and CheckAndSetStateAtResume compares against it.
        /// </summary>
        public EState m_CurrentState = EState.ReplaceDef;
        protected DataTable m_DataTable = null;

        protected Jokgu.Avatar.AvatarController m_AvatarController = null;

        protected AiAvatar[] m_TeamMates;

        protected bool m_Enabled = false;

        protected JalbeVio.FSM.FiniteStateMachine m_FSM = new JalbeVio.FSM.FiniteStateMachine();

        public int m_AiIdentifier = -1;

        protected Vector3 m_InitialPos = Vector3.zero;
        protected Vector3 m_InitialCPUPos = Vector3.zero;
        protected Vector3 m_NetShootPos = Vector3.zero;
        protected Vector3 m_MiddleShootPos = Vector3.zero;

        protected bool m_CPUAssisted = true;
        /// <summary>
        /// When false, the avatar is human-controlled and SetState limits it to the two replacement
        /// states.
        /// </summary>
        public bool m_CPUPlayer = true;

        /// <summary>
        /// Countdown in seconds, shared by SignalPass and SignalShoot and set by DetermineWaitTime.
        /// </summary>
        protected float m_TimeBeforeSignal;

        protected override void Start()
        {
            base.Start();
            Singleton<NotifierManager>.Instance.RegisterDelegate(BallShot, EEvent.BallShot);
            Singleton<NotifierManager>.Instance.RegisterDelegate(PassDone, EEvent.PassDone);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Singleton<NotifierManager>.Instance.UnregisterDelegate(BallShot, EEvent.BallShot);
            Singleton<NotifierManager>.Instance.UnregisterDelegate(PassDone, EEvent.PassDone);
        }

        protected override void Update()
        {
            base.Update();
            if (m_Enabled)
            {
                m_FSM.Update();
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if (m_Enabled)
            {
                m_FSM.FixedUpdate();
            }
        }

        /// <summary>
        /// For a CPU player, each of the five action states maps to its own state class. A
        /// human-controlled avatar accepts only ReplaceDef or ReplaceOff, and any other request is
        /// rewritten to ReplaceDef in both the machine and m_CurrentState.
        /// </summary>
        public void SetState(EState newState)
        {
            BaseState myState = null;
            m_CurrentState = newState;
            if (m_CPUPlayer)
            {
                switch (newState)
                {
                    case EState.ReplaceDef:
                        myState = new ReplaceDefState(this, m_DataTable);
                        break;
                    case EState.ReplaceOff:
                        myState = new ReplaceOffState(this, m_DataTable);
                        break;
                    case EState.Shoot:
                        myState = new ShootState(this, m_DataTable);
                        break;
                    case EState.Pass:
                        myState = new PassState(this, m_DataTable);
                        break;
                    case EState.Service:
                        myState = new ServiceState(this, m_DataTable);
                        break;
                }
            }
            else
            {
                switch (newState)
                {
                    case EState.ReplaceDef:
                        myState = new ReplaceDefState(this, m_DataTable);
                        break;
                    case EState.ReplaceOff:
                        myState = new ReplaceOffState(this, m_DataTable);
                        break;
                    default:
                        m_CurrentState = EState.ReplaceDef;
                        myState = new ReplaceDefState(this, m_DataTable);
                        break;
                }
            }

            // While disabled the request is only recorded, and the machine keeps its old state
            // until Enabled or Resume reapplies it.
            if (m_Enabled)
            {
                m_FSM.ChangeState(myState);
            }
        }

        /// <summary>
        /// While the countdown is positive, each call subtracts one frame's delta and returns
        /// false. Once it reaches zero or below, each call goes to the avatar controller. Example:
        /// a 0.1 s wait with 0.02 s frames blocks about five calls.
        /// </summary>
        public bool SignalPass()
        {
            if (m_TimeBeforeSignal > 0)
            {
                m_TimeBeforeSignal -= Time.deltaTime;
                return false;
            }

            return m_AvatarController.SignalPass();
        }

        public bool SignalShoot()
        {
            if (m_TimeBeforeSignal > 0)
            {
                m_TimeBeforeSignal -= Time.deltaTime;
                return false;
            }
            return m_AvatarController.SignalShoot();
        }

        /// <summary>
        /// Estimates the ball's flight time as the remaining distance to its target divided by its
        /// current speed. That time is scaled by a random factor between the wait limits. Example:
        /// 6 units at 12 units per second gives 0.5 s, which EasyAI's 0.3 to 1.2 range turns into a
        /// wait between 0.15 and 0.6 s.
        /// </summary>
        public void DetermineWaitTime()
        {
            Jokgu.Ball.Ball ball = m_DataTable.Ball;
            float ballVelocity = ball.Velocity.magnitude;
            float distance = (ball.Target - ball.Position).magnitude;
            float time = distance / ballVelocity;
            m_TimeBeforeSignal = UnityEngine.Random.Range(MinWaitTime, MaxWaitTime) * time;

        }

        /// <summary>
        /// Stores the references and takes the avatar's ground position as the home spot. It
        /// derives two attacking spots from that position, then registers with the pause manager on
        /// the Game layer.
        /// </summary>
        public virtual void Init(Jokgu.Avatar.AvatarController avatarController, DataTable dataTable)
        {
            m_DataTable = dataTable;
            m_AvatarController = avatarController;

            m_InitialPos = m_AvatarController.Position;
            m_InitialPos.y = 0.0f;
            m_MiddleShootPos = m_NetShootPos = m_InitialPos;
            // Sign of the starting x, used to shift both spots toward x = 0. Example: a starting x
            // of 4 gives a middle spot at x 2.5 and a net spot at x 0.5; a starting x of -4 gives
            // -2.5 and -0.5.
            float sideMultiplier = m_InitialPos.x / Mathf.Abs(m_InitialPos.x);
            m_MiddleShootPos.x += 1.5f * -sideMultiplier;
            m_NetShootPos.x += 3.5f * -sideMultiplier;
            m_InitialCPUPos = m_InitialPos;

            Register(PauseManager.ELayer.Game);
        }

        public virtual UnityEngine.Vector3 ComputeBestPos()
        {
            return m_AvatarController.GetBestPos();
        }

        public virtual void DetermineAction()
        {
            SetState(EState.ReplaceDef);
        }

        /// <summary>
        /// Picks the shoot-zone centre whose nearest opponent is farthest away. The opponent team
        /// is the last entry in Teams whose identifier differs from this avatar's team. Only a
        /// strictly larger minimum distance replaces the kept one, so ties stay on the earlier
        /// index, and index 0 is returned if every distance is zero.
        /// </summary>
        public virtual UnityEngine.Vector3 GetShootTarget()
        {
            Vector3[] centers = m_AvatarController.TargetSystem.ShootZoneCenters;
            float max = 0;
            int idx = 0;
            for (int i = 0; i < centers.Length; i++)
            {
                ITeam opponents = null;
                for (int t = 0; t < m_DataTable.Teams.Length; t++)
                {
                    if (m_DataTable.Teams[t].TeamIdentifier != m_AvatarController.Team.TeamIdentifier)
                    {
                        opponents = m_DataTable.Teams[t];
                    }
                }
                float[] distances = new float[opponents.Avatars.Length];
                for (int c = 0; c < opponents.Avatars.Length; c++)
                {
                    distances[c] = (centers[i] - opponents.Avatars[c].Position).magnitude;
                }
                float dist = Mathf.Min(distances);
                if (max < dist)
                {
                    max = dist;
                    idx = i;
                }

                
            }
            return centers[idx];
        }

        //Setter/Getters
        public bool Enabled
        {
            // Also copies the flag into m_TestEnable and the target system, then replays
            // m_CurrentState so a state requested while disabled reaches the machine. Enabling
            // therefore restarts the current state with a new object.
            set 
            {
                m_Enabled = value;
                m_TestEnable = value;
                m_AvatarController.TargetSystem.AIEnabled = value;
                SetState(m_CurrentState);
            }
            get { return m_Enabled; }
        }
        //Avatar controller reference
        public Jokgu.Avatar.AvatarController AvatarController
        {
            get
            {
                return m_AvatarController;
            }
        }

        //Team mates
        public AiAvatar[] TeamMate
        {
            get
            {
                return m_TeamMates;
            }
            set
            {
                m_TeamMates = value;
            }
        }

        //Cpu player boolean
        public bool CPUPlayer
        {
            set { m_CPUPlayer = value; }
            get { return m_CPUPlayer; }
        }

        //Setter Ai Identifier
        public int AiIdentifier
        {
            set { m_AiIdentifier = value; }
            get { return m_AiIdentifier; }
        }

        virtual protected float MinWaitTime
        {
            get { return c_MinTime; }
        }

        virtual protected float MaxWaitTime
        {
            get { return c_MaxTime; }
        }

        public Vector3 InitialPos
        {
            get { return m_InitialPos; }
        }

        public bool CPUAssitedMovement
        {
            get
            {
                return m_CPUAssisted;
            }
            set
            {
                m_CPUAssisted = value;
            }
        }

        /// <summary>
        /// Returns, for each shoot-zone centre, the distance to the closest of the opponent team's
        /// first three avatars. The opponent team must have at least three avatars. Subclasses rank
        /// these values to pick targets.
        /// </summary>
        protected float[] GetShootZoneCentersDistances()
        {
            Vector3[] centers = m_AvatarController.TargetSystem.ShootZoneCenters;
            float[] distances = new float[centers.Length];
            float[] playerDistances = new float[3];
            ITeam opponents = null;
            for (int t = 0; t < m_DataTable.Teams.Length; t++)
            {
                if (m_DataTable.Teams[t].TeamIdentifier != m_AvatarController.Team.TeamIdentifier)
                {
                    opponents = m_DataTable.Teams[t];
                }
            }
            for (int i = 0; i < centers.Length; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    playerDistances[j] = (centers[i] - opponents.Avatars[j].Position).magnitude;
                }
                distances[i] = Mathf.Min(playerDistances);
            }
            return distances;
        }

        /// <summary>
        /// Returns an index into this team's Avatars, not an avatar id. The result is the teammate
        /// nearest the target, skipping the one whose AvatarID equals avatarId. Index 0 is returned
        /// when every avatar is skipped.
        /// </summary>
        protected int GetTargetedAvatarID(Vector3 target, int avatarId)
        {
            AvatarController[] avatars = m_AvatarController.Team.Avatars;
            float current = 0.0f;
            float best = float.PositiveInfinity;
            int bestIndex = 0;

            for (int i = 0; i < avatars.Length; i++)
            {
                if (avatars[i].AvatarID == avatarId)
                {
                    continue;
                }
                current = (target - avatars[i].Position).magnitude;
                if (current < best)
                {
                    best = current;
                    bestIndex = i;
                }
            }

            return bestIndex;
        }

        /// <summary>
        /// After a pause, rebuilds the state if the machine's current state class differs from
        /// m_CurrentState, which happens when SetState ran while disabled. Shoot, Pass and Service
        /// are checked only for CPU players, since human-controlled avatars never run those states.
        /// </summary>
        private void CheckAndSetStateAtResume()
        {
            bool resetState = false;
            switch (m_CurrentState)
            {
                case EState.ReplaceDef:
                    if (m_FSM.CurrentState.GetType() != typeof(ReplaceDefState))
                    {
                        resetState = true;
                    }
                    break;
                case EState.ReplaceOff:
                    if (m_FSM.CurrentState.GetType() != typeof(ReplaceOffState))
                    {
                        resetState = true;
                    }
                    break;
                case EState.Shoot:
                    if (m_CPUPlayer && m_FSM.CurrentState.GetType() != typeof(ShootState))
                    {
                        resetState = true;
                    }
                    break;
                case EState.Pass:
                    if (m_CPUPlayer && m_FSM.CurrentState.GetType() != typeof(PassState))
                    {
                        resetState = true;
                    }
                    break;
                case EState.Service:
                    if (m_CPUPlayer && m_FSM.CurrentState.GetType() != typeof(ServiceState))
                    {
                        resetState = true;
                    }
                    break;
            }

            if (resetState)
            {
                SetState(m_CurrentState);
            }
        }


        #region IUpdatable
        public void Register(object layer)
        {
            Singleton<JalbeVio.Pause.PauseManager>.Instance.RegisterObject(this, layer);
        }

        public void Unregister()
        {
            Singleton<JalbeVio.Pause.PauseManager>.Instance.UnregisterObject(this);
        }
        #endregion

        #region IPausable
        /// <summary>
        /// Saves the enabled flag as the only element of the returned array and disables the AI.
        /// This stops machine updates and defers state changes.
        /// </summary>
        public object[] Pause(object layer)
        {
            List<object> param = new List<object>();

            param.Add(m_Enabled);
            m_Enabled = false;

            return param.ToArray();
        }

        /// <summary>
        /// A null array leaves the AI disabled. Otherwise the saved flag is restored before the
        /// state check, so a reapplied state actually reaches the machine.
        /// </summary>
        public void Resume(object[] param, object layer)
        {
            if (param == null)
            {
                return;
            }
            m_Enabled = (bool)param[0];
            CheckAndSetStateAtResume();
        }
        #endregion

        /// <summary>
        /// Expects three arguments, the second a boxed team identifier. A shot by this team sends
        /// the avatar back to ReplaceDef. A shot by the other team makes each avatar compare its
        /// DotDiff with its teammates'.
        /// </summary>
        public void BallShot( object[] args )
        {
            if(args == null || args.Length != 3)
            {
                return;
            }

            if ((int)args[1] != m_AvatarController.Team.TeamIdentifier )
            {
                //Determine most rear player, in case it's this one, disable "enable pass" and do ai replacement
                int i;
                float best = float.PositiveInfinity;
                float current = 0.0f;
                for( i = 0; i < m_TeamMates.Length; i++ )
                {
                    current = m_TeamMates[i].AvatarController.DotDiff();
                    if( current < best )
                    {
                        best = current;
                    }
                }
                // Only an avatar whose DotDiff is strictly lower than every value among
                // m_TeamMates acts on the shot. As a CPU it anticipates and picks an action; as a
                // human it moves to ReplaceOff. Every other avatar also moves to ReplaceOff.
                if( best > m_AvatarController.DotDiff() )
                {
                    if( m_CPUPlayer )
                    {
                        m_AvatarController.AnticipateAction();
                        DetermineAction();
                    }
                    else
                    {
                        SetState(EState.ReplaceOff);
                    }
                }
                else
                {
                    SetState( EState.ReplaceOff );
                }
            }
            else
            {
                SetState( EState.ReplaceDef );
            }
        }

        /// <summary>
        /// Expects two boxed ints: the passing team's identifier and an avatar id to exclude.
        /// Passes by the other team are ignored. For this team's passes, the receiver is the
        /// teammate nearest the ball's target. A CPU avatar that is the receiver anticipates and
        /// chooses an action; every other avatar moves to ReplaceOff.
        /// </summary>
        public void PassDone( object[] args )
        {
            if(args == null || args.Length != 2)
            {
                return;
            }

            AvatarController receiver = null;
            int idx = GetTargetedAvatarID(m_DataTable.Ball.Target, (int)args[1] );
            receiver = m_AvatarController.Team.Avatars[idx];
            if( (int)args[0] == m_AvatarController.Team.TeamIdentifier )
            {
                if( receiver == m_AvatarController && m_CPUPlayer )
                {
                    m_AvatarController.AnticipateAction();
                    DetermineAction();
                }
                else
                {
                    SetState(EState.ReplaceOff);
                }
            }
        }
    }
}
