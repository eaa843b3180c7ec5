/*
 * Drives a player's aiming marker. Its renderer starts hidden, and its behaviour is handed to one
 * state object at a time in a finite state machine that Update ticks every frame. SetState builds
 * a fresh state from this component and the shared DataTable, and StreamAxis forwards input axes
 * to whichever state is current. Assigning the AvatarController precomputes a 3 by 9 grid of
 * shoot-zone centres on that avatar's side. Ball notifications return the marker to NoAction.
 */
using UnityEngine;
using JalbeVio.FSM;
using JalbeVio;
using Futvolley.Field;
using MelvoNia.Constants.Event;

namespace Futvolley.TargetSystem
{
    public class TargetSystem : MonoBehaviour
    {
        public enum EState
        {
            NoAction,
            DisplayAndFade,
            Service,
            Pass,
            Shoot,
            Counter,
            Count
        }
        private DataTable m_DataTable;

        /// <summary>
        /// Writes the colour into the material's "_Color" shader property. Reading
        /// renderer.material gives this renderer its own material instance, so other objects
        /// sharing the asset keep their colour.
        /// </summary>
        public void SetTargetColor(Color color)
        {
            renderer.material.SetColor("_Color", color);
        }

        /// <summary>
        /// Uses the owning avatar's colour, so AvatarController must be set before this is called.
        /// </summary>
        public void SetTargetColor()
        {
            SetTargetColor(this.Color);
        }

        #region Getters/Setters

        public DataTable DataTable
        {
            set { m_DataTable = value; }
            get { return m_DataTable; }
        }

        //Avatar
        private Futvolley.Avatar.AvatarController m_Controller;

        public Futvolley.Avatar.AvatarController AvatarController
        {
            // DataTable must be assigned before this setter runs, because ComputeShootZone reads
            // its Field at once. Each assignment rebuilds the grid for the new avatar's side.
            set 
            { 
                m_Controller = value;
                ComputeShootZone(m_Controller.IsLeftSide);
            }
            get { return m_Controller; }
        }

        public Color Color
        {
            get { return AvatarController.GGIColor; }
        }

        //Transform
        public Vector3 Position
        {
            set { this.transform.position = value; }
            get { return this.transform.position; }
        }

        public Quaternion Rotation
        {
            set { gameObject.transform.rotation = value; }
            get { return gameObject.transform.rotation; }
        }

        public Vector3 Scale
        {
            set { gameObject.transform.localScale = value; }
            get { return gameObject.transform.localScale; }
        }

        //Gauge
        private float m_Gauge;

        public float Gauge
        {
            set { m_Gauge = value; }
            get { return m_Gauge; }
        }

        //Gauge's usage
        private bool m_GaugeUsed = false;

        public bool GaugeUsed
        {
            set { m_GaugeUsed = value; }
            get { return m_GaugeUsed; }
        }

        //AI Enabled
        private bool m_AIEnabled = false;

        public bool AIEnabled
        {
            set { m_AIEnabled = value; }
            get { return m_AIEnabled; }
        }

        private Vector3[] m_ShootZoneCenters;

        public Vector3[] ShootZoneCenters { get { return m_ShootZoneCenters; } }

        private float m_RotationAngle = 0.045f;

        public float RotationAngle { get { return m_RotationAngle; } }

        private float m_ShootScaleFactor = 0.07f;

        /// <summary>
        /// Reading this getter also makes the pass factor the value reported by CurrentScaleFactor.
        /// ShootScaleFactor does the same for shooting, so whichever getter was read last wins.
        /// </summary>
        public float PassScaleFactor { get { m_CurrentScaleFactor = m_PassScaleFactor; return m_PassScaleFactor; } }

        private float m_PassScaleFactor = 0.09f;

        public float ShootScaleFactor { get { m_CurrentScaleFactor = m_ShootScaleFactor; return m_ShootScaleFactor;} }

        private float m_CurrentScaleFactor = 0.07f;

        public float CurrentScaleFactor { get { return m_CurrentScaleFactor; } }

        private JalbeVio.FSM.FiniteStateMachine m_FSM = new JalbeVio.FSM.FiniteStateMachine();

        private Transform m_Root;
        public Transform Root
        {
            set { m_Root = value; }
            get { return m_Root; }
        }

        #endregion

        /// <summary>
        /// The marker is hidden from the start and begins in NoAction. The two ball events are
        /// subscribed here and released in OnDestroy.
        /// </summary>
        void Start()
        {
            UnityEngineExtensions.IsValid(renderer, "TargetSystem.renderer");
            renderer.enabled = false;

            renderer.material.renderQueue = 3004;

            SetState(EState.NoAction);

            Singleton<NotifierManager>.Instance.RegisterDelegate(new NotifierManager.EventReceiver(BallTouched), EEvent.BallTouched);
            Singleton<NotifierManager>.Instance.RegisterDelegate(new NotifierManager.EventReceiver(BallHitTheGround), EEvent.BallHitTheGround);
        }

        void OnDestroy()
        {
            Singleton<NotifierManager>.Instance.UnregisterDelegate(new NotifierManager.EventReceiver(BallTouched), EEvent.BallTouched);
            Singleton<NotifierManager>.Instance.UnregisterDelegate(new NotifierManager.EventReceiver(BallHitTheGround), EEvent.BallHitTheGround);
        }

        void Update()
        {
            m_FSM.Update();
        }

        /// <summary>
        /// Assumes the machine's current state is a BaseState, which holds for every state SetState
        /// creates.
        /// </summary>
        public void StreamAxis(Vector3 axis)
        {
            ((BaseState)m_FSM.CurrentState).StreamAxis(axis);
        }

        /// <summary>
        /// Always builds a new state object, even when the requested state is already active, so
        /// re-entering a state restarts it.
        /// </summary>
        public void SetState(EState state)
        {
            BaseState myState = null;
            switch (state)
            {
                case EState.NoAction:
                    myState = new NoActionState(this, m_DataTable);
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
                case EState.DisplayAndFade:
                    myState = new DisplayState(this, m_DataTable);
                    break;
                case EState.Counter:
                    myState = new CounterState(this, m_DataTable);
                    break;
            }
            m_FSM.ChangeState(myState);
        }

        /// <summary>
        /// Lays out 27 points as 3 columns of 9 rows, stored at row + column * 9. The y range of
        /// the field bounds is split into nine bands, which become z. The span from 0 to the
        /// absolute value of TopRightBound.x is split into three, which becomes x, negated when
        /// leftSide is false. Example: y bounds -9 and 9 with TopRightBound.x 6 give dx 2 and dz 2.
        /// Rows land at z -8, -6 … 8, and columns at x 1, 3, 5, or at -1, -3, -5 otherwise.
        /// </summary>
        private void ComputeShootZone(bool leftSide)
        {
            m_ShootZoneCenters = new Vector3[27];
            int column, row;
            IField field = m_DataTable.Field;
            float dx = (field.TopRightBound.y - field.BottomLeftBound.y) / 9f;
            float dz = Mathf.Abs(field.TopRightBound.x) / 3f;
            float ix = dz / 2f;
            float iz = field.BottomLeftBound.y + dx / 2f;

            if (!leftSide)
            {
                ix *= -1;
                dz *= -1;
            }

            
            for (column = 0; column < 3; column++)
            {
                for (row = 0; row < 9; row++)
                {
                    m_ShootZoneCenters[row + (column * 9)] = new Vector3(ix + (column * dz), (float)0.01, iz + (row * dx));
                }
            }
        }

        /// <summary>
        /// Expects one boxed int avatar id. A touch by any other avatar ends DisplayState by
        /// switching to NoAction. Touches by this avatar, or touches in any other state, change
        /// nothing.
        /// </summary>
        public void BallTouched(object[] args)
        {
            if (args == null)
            {
                return;
            }
            if (args.Length == 1 && (int)args[0] != m_Controller.AvatarID && m_FSM.CurrentState.GetType() == typeof(DisplayState) )
            {
                SetState(EState.NoAction);
            }
        }

        /// <summary>
        /// Any ground contact resets the marker to NoAction, whatever the arguments or the current
        /// state.
        /// </summary>
        public void BallHitTheGround(object[] args)
        {
            SetState(EState.NoAction);
        }
    }
}
