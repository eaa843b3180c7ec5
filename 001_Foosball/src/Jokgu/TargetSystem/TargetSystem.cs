/*
 * Drives an on-field target marker and a second "bounce" marker through a finite state machine
 * whose states are rebuilt on every SetState call. Start hides both markers, detaches the child
 * named BounceTarget so it no longer moves with the target, and gives it its own material copy.
 * Start then enters NoAction and subscribes to ball-touched and ball-hit-ground notifications,
 * which OnDestroy removes. Update ticks the machine each frame and StreamAxis hands input axes to
 * the active state. Assigning AvatarController precomputes 27 shoot-zone centres on that avatar's
 * half, and both ball events can drop the target back to NoAction.
 */
namespace Jokgu.TargetSystem
{
    using UnityEngine;
    using JalbeVio;
    using JalbeVio.FSM;
    using Jokgu.Avatar;
    using MelvoNia.Constants.Event;
    using Jokgu.Ball;

    /// <summary>
    /// Manage target display, rotation, feedback
    /// </summary>
    public class TargetSystem : MonoBehaviour
    {
        public TargetSystem() { }

        public enum EState
        {
            /// <summary>
            /// NoAction is the zero value, so m_CurrentState and m_LastState both hold it before
            /// Start runs.
            /// </summary>
            NoAction = 0,
            DisplayAndFade,
            Service,
            Pass,
            Shoot,
            Count
        }

        #region Public properties
        public EState CurrentState
        {
            get
            {
                return m_CurrentState;
            }
        }

        /// <summary>
        /// Holds whatever CurrentState was just before the most recent SetState call, so after
        /// Start's first call both properties read NoAction.
        /// </summary>
        public EState LastState
        {
            get
            {
                return m_LastState;
            }
        }

        /// <summary>
        /// Set target color function (ex : metegol display), color based on target
        /// </summary>
        /// <param name="color"></param>
        public void SetTargetColor(Color color)
        {
            // Target and bounce marker receive the same colour; the bounce material is a separate
            // copy made in Start, so each write lands on its own material.
            TargetMat.color = color;
            BounceMat.color = color;
        }

        /// <summary>
        /// Set target color function (ex : metegol display), color based on target
        /// </summary>
        public void SetTargetColor()
        {
            // Reads the controller's GGIColor through Color, so AvatarController must be assigned
            // before calling this overload.
            SetTargetColor(Color);
        }
        #endregion

        #region Public Accessor

        public DataTable DataTable
        {
            get
            {
                return m_DataTable;
            }
            set
            {
                m_DataTable = value;
            }
        }

        public AvatarController AvatarController
        {
            get
            {
                return m_Controller;
            }
            set
            {
                m_Controller = value;
                // The shoot zones read m_DataTable.Field, so DataTable has to be assigned before
                // AvatarController; assigning a new controller recomputes the zones for its side.
                ComputeShootZone(m_Controller.IsLeftSide);
            }
        }

        public Color Color
        {
            get
            {
                return m_Controller.GGIColor;
            }
        }

        public Vector3 Position
        {
            get
            {
                return transform.position;
            }
            set
            {
                transform.position = value;
            }
        }

        public Quaternion Rotation
        {
            get
            {
                return gameObject.transform.rotation;
            }
            set
            {
                gameObject.transform.rotation = value;
            }
        }

        public Vector3 Scale
        {
            get
            {
                return gameObject.transform.localScale;
            }
            set
            {
                gameObject.transform.localScale = value;
            }
        }

        /// <summary>
        /// This and the other Bounce accessors go through m_BounceTarget or m_BounceRenderer, which
        /// are only set once Start has found the BounceTarget child.
        /// </summary>
        public Vector3 BounceScale
        {
            get
            {
                return m_BounceTarget.transform.localScale;
            }
            set
            {
                m_BounceTarget.transform.localScale = value;
            }
        }

        public float Gauge
        {
            get
            {
                return m_Gauge;
            }
            set
            {
                m_Gauge = value;
            }
        }

        public bool GaugeUsed
        {
            get
            {
                return m_GaugeUsed;
            }
            set
            {
                m_GaugeUsed = value;
            }
        }

        public bool AIEnabled
        {
            get
            {
                return m_AIEnabled;
            }
            set
            {
                m_AIEnabled = value;
            }
        }

        public Vector3[] ShootZoneCenters
        {
            get
            {
                return m_ShootZoneCenters;
            }
        }

        public float RotationAngle
        {
            get
            {
                return m_RotationAngle;
            }
        }

        public float ScaleFactor
        {
            get
            {
                return m_ScaleFactor;
            }
        }

        public GameObject BounceTarget
        {
            get
            {
                return m_BounceTarget;
            }
        }

        public Renderer BounceRenderer
        {
            get
            {
                return m_BounceRenderer;
            }
            set
            {
                m_BounceRenderer = value;
            }
        }

        public Vector3 BounceTargetPos
        {
            get
            {
                return m_BounceTarget.transform.position;
            }
            set
            {
                m_BounceTarget.transform.position = value;
            }
        }

        /// <summary>
        /// Unity's renderer.material hands back this renderer's own material instance, so changes
        /// here do not reach other objects sharing the asset.
        /// </summary>
        public Material BounceMat
        {
            get
            {
                return m_BounceRenderer.material;
            }
            set
            {
                m_BounceRenderer.material = value;
            }
        }

        public Material TargetMat
        {
            get
            {
                return renderer.material;
            }
            set
            {
                renderer.material = value;
            }
        }
        #endregion

        private void Start()
        {
            renderer.IsValid("TargetSystem.renderer");

            // Both markers start hidden; nothing in this class turns the renderers back on.
            renderer.enabled = false;
            
            Transform bounceTargetT = transform.FindChild("BounceTarget");
            if (bounceTargetT.IsValid())
            {
                // Moving the child up to the target's parent keeps it at the same hierarchy level
                // but stops it from inheriting the target's position, rotation and scale.
                bounceTargetT.parent = transform.parent;
                m_BounceTarget = bounceTargetT.gameObject;
                // Prefixing the owner's name gives each TargetSystem's detached bounce marker a
                // distinct name.
                m_BounceTarget.name = "Bounce" + name;
                m_BounceRenderer = m_BounceTarget.renderer;
                if (m_BounceRenderer.IsValid())
                {
                    m_BounceRenderer.enabled = false;
                    // The bounce marker starts with a copy of the target's material, so it looks
                    // the same but can be recoloured or re-queued on its own.
                    m_BounceRenderer.material = Material.Instantiate(renderer.material) as Material;
                }
            }

            // Queue 4000 is Unity's Overlay queue, drawn after opaque and transparent geometry, so
            // both markers render on top of the scene.
            TargetMat.renderQueue = 4000;
            BounceMat.renderQueue = 4000;

            // Entering NoAction here gives the FSM a current state before Update or StreamAxis
            // touch it.
            SetState(EState.NoAction);

            // register to observer to catch ball hitted event
            Singleton<NotifierManager>.Instance.RegisterDelegate(BallTouched, EEvent.BallTouched);
            Singleton<NotifierManager>.Instance.RegisterDelegate(BallHitTheGround, EEvent.BallHitTheGround);
        }

        private void OnDestroy()
        {
            // Removing both delegates stops the notifier from calling into this component after it
            // is destroyed.
            Singleton<NotifierManager>.Instance.UnregisterDelegate(BallTouched, EEvent.BallTouched);
            Singleton<NotifierManager>.Instance.UnregisterDelegate(BallHitTheGround, EEvent.BallHitTheGround);
        }

        private void Update()
        {
            m_FSM.Update();
        }

        /// <summary>
        /// Called in GameInput, forward axis to current state
        /// </summary>
        /// <param name="axis"></param>
        public void StreamAxis(Vector3 axis)
        {
            ((BaseState)m_FSM.CurrentState).StreamAxis(axis);
        }

        /// <summary>
        /// Set state, new state from EState enum
        /// </summary>
        /// <param name="state"></param>
        public void SetState(EState state)
        {
            BaseState newState = null;
            // The previous value is saved before the switch, so LastState reflects the state being
            // left.
            m_LastState = m_CurrentState;
            switch (state)
            {
                case EState.NoAction:
                    newState = new NoActionState(this, m_DataTable);
                    break;

                case EState.Shoot:
                    newState = new ShootState(this, m_DataTable);
                    break;

                case EState.Pass:
                    newState = new PassState(this, m_DataTable);
                    break;

                case EState.Service:
                    newState = new ServiceState(this, m_DataTable);
                    break;

                case EState.DisplayAndFade:
                    newState = new DisplayState(this, m_DataTable);
                    break;
            }

            // A fresh state object is built on every call, even when the requested state matches
            // the current one, so state-local data starts over.
            m_FSM.ChangeState(newState);
            m_CurrentState = state;
        }

        /// <summary>
        /// Compute shoot zones
        /// </summary>
        /// <param name="leftSide"></param>
        private void ComputeShootZone(bool leftSide)
        {
            // 27 centres = 3 columns across x by 9 rows along z, stored at index row + column * 9,
            // so column 0 fills indices 0 to 8.
            m_ShootZoneCenters = new Vector3[27];

            int column, row;
            Field.IField field = m_DataTable.Field;
            // The field's 2D y axis maps to world z. For example, bounds from y -9 to 9 give
            // zoneSpaceZ = 18 / 9 = 2, and TopRightBound.x = 6 gives zoneSpaceX = 6 / 3 = 2.
            float zoneSpaceZ = (field.TopRightBound.y - field.BottomLeftBound.y) / 9.0f;
            float zoneSpaceX = Mathf.Abs(field.TopRightBound.x) / 3.0f;
            float firstCenterX = zoneSpaceX / 2.0f;
            // Each zone's centre sits half a zone in. With the example bounds, firstCenterX = 1 and
            // firstCenterZ = -9 + 1 = -8.
            float firstCenterZ = field.BottomLeftBound.y + zoneSpaceZ / 2.0f;

            // For the right side both the first centre and the step change sign, so with the
            // example bounds the columns sit at x = -1, -3, -5 instead of 1, 3, 5.
            if (!leftSide)
            {
                firstCenterX = -firstCenterX;
                zoneSpaceX = -zoneSpaceX;
            }

            for (column = 0; column < 3; column++)
            {
                for (row = 0; row < 9; row++)
                {
                    // With the example bounds, index 10 is column 1, row 1: (1 + 2, 0.01, -8 + 2)
                    // = (3, 0.01, -6).
                    m_ShootZoneCenters[row + column * 9] = new Vector3(firstCenterX + column * zoneSpaceX, 0.01f, firstCenterZ + row * zoneSpaceZ);
                }
            }
        }

        /// <summary>
        /// Called when a ball is touched, if  Not = avatar Id and current state is displayAndFade then we fade target
        /// </summary>
        public void BallTouched(object[] args)
        {
            if (args == null)
            {
                return;
            }

            // The single argument is the touching avatar's id. Only a touch by a different avatar,
            // while the FSM really holds a DisplayState, sends the target back to NoAction.
            if (args.Length == 1 && 
                (int)args[0] != m_Controller.AvatarID && m_FSM.CurrentState.GetType() == typeof(DisplayState))
            {
                SetState(EState.NoAction);
            }
        }

        public void BallHitTheGround(object[] args)
        {
            // Only a payload whose first element is exactly BallHitGroundInfos is handled;
            // anything else is ignored.
            if (args == null || args[0].GetType() != typeof(Ball.BallHitGroundInfos))
            {
                return;
            }

            Ball.BallHitGroundInfos info = (Ball.BallHitGroundInfos)args[0];
            // Resets to NoAction from any current state when HitInARow is 2 or more, HitTheGround
            // is 3 or more, or CourtTouchedOnce is false.
            if (info.HitInARow >= 2 || info.HitTheGround >= 3 || !info.CourtTouchedOnce)
            {
                SetState(EState.NoAction);
            }
        }

        #region Private data
        private DataTable       m_DataTable;
        /// <summary>
        /// Created with the component so SetState in Start can hand it a first state.
        /// </summary>
        private FiniteStateMachine m_FSM = new FiniteStateMachine();
        private AvatarController m_Controller;
        /// <summary>
        /// RotationAngle and ScaleFactor expose these two fixed defaults read-only; nothing here
        /// changes them.
        /// </summary>
        private float           m_RotationAngle = 0.045f;
        private float           m_ScaleFactor = 0.075f;
        private float           m_Gauge;
        private bool            m_GaugeUsed;
        private bool            m_AIEnabled;
        private Vector3[]       m_ShootZoneCenters;
        private GameObject      m_BounceTarget;
        private Renderer        m_BounceRenderer;
        private EState          m_CurrentState;
        private EState          m_LastState;
        #endregion
    }
}
