/*
 * Keeps the 3D camera following the ball while this state is active. Enter fixes the pitch and
 * field of view, reads the field's bounds and an offset 1.5 times the manager's, and registers
 * shake and zoom events; Exit restores the field of view and unregisters them. The target is
 * recomputed in Update while someone holds the ball and in FixedUpdate while it is free. Each
 * recompute takes the wanted position from the ball, clamps it to the bounds, adds shake and zoom,
 * then hands it plus any step-back to the camera manager for smoothing.
 */
using MelvoNia;
using MelvoNia.Constants.Event;
using Sports.Camera;
using UnityEngine;
using JalbeVio;
using JalbeVio.CameraBehaviour;
using JalbeVio.DecoratableBehaviour;

namespace PassToTen.Camera
{
    public class CameraMainState : CameraState
    {
        private const string c_Tag = "Camera";

        /// <summary>
        /// The DataTable must already hold a Ball, since its transform goes to the base state.
        /// </summary>
        public CameraMainState(DataTable datatable) : base(datatable.Ball.Transform)
        {
            m_DataTable = datatable;
            m_DataTable.IsValid("CameraMainState.DataTable");
        }

        public override void Enter()
        {
            base.Enter();

            // System Init
            if (m_CameraManager.IsValid("CameraManager"))
            {
                m_Camera = m_CameraManager.cameraManager.Camera3D;

                if (m_Camera.IsValid("CameraMainState.Camera"))
                {
                    m_Camera.transform.eulerAngles = new Vector3(c_CameraXAngle, 0, 0);
                    // Saved so Exit can restore it; Exit assumes Enter found the camera.
                    m_PreviousFov = m_Camera.fieldOfView;
                    m_Camera.fieldOfView = c_Fov;

                    m_CameraSmooth = c_CameraSmoothMax;
                }
            }

            m_BoundMin = m_DataTable.Field.CameraBoundMin;
            m_BoundMax = m_DataTable.Field.CameraBoundMax;

            m_Offset = m_CameraManager.Offset * 1.5f;

            m_WantedPosition = m_Offset;

            RegisterEvents();
        }

        public override void Update()
        {
            base.Update();

            if (m_DataTable.BallHolder != null)
                UpdateCamera();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (m_DataTable.BallHolder == null)
                UpdateCamera();
        }

        /// <summary>
        /// Lets the offset, bounds and step-back threshold be edited live; new values are used on
        /// the next recompute.
        /// </summary>
        public override void OnGUI()
        {
            GUILayout.BeginHorizontal(GUILayout.Height(25));

            m_Offset = GUILayoutTools.VectorField("Offset", m_Offset);
            m_BoundMin = GUILayoutTools.VectorField("CoordMin", m_BoundMin);
            m_BoundMax = GUILayoutTools.VectorField("CoordMax", m_BoundMax);
            m_StepBack = GUILayoutTools.FloatField("StepBack Mod", m_StepBack);

            GUILayout.EndHorizontal();
        }

        public override void OnDrawGizmos()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            Gizmos.color = Color.yellow;
            // Draws the bounds box with their midpoint as centre and their extent as size.
            Vector3 center = m_BoundMin + m_BoundMax;
            Gizmos.DrawWireCube(center / 2, m_BoundMax - m_BoundMin);
        }

        public override void Exit()
        {
            m_Camera.fieldOfView = m_PreviousFov;

            UnregisterEvents();

            base.Exit();
        }

        private void UpdateCamera()
        {
            // While paused nothing is recomputed; in fly mode the FlyCamera component moves the
            // camera instead.
            if (!m_PauseManager.IsPaused(this))
            {
                // Only a development build has the debug toggles; the camera follows in any build.
                if (Main.IsDevBuild)
                {
                    ToggleCameraDebug();
                }

                if (!m_FlyCamera)
                {
                    ComputeWantedPosition();
                    ComputeStepBack();
                    ClampWantedPosition();
                    ComputeShaking();
                    ComputeZoom();

                    SmoothCameraPosition();
                }
            }
        }

        private void ToggleCameraDebug()
        {
            // Hold F and press B or C to flip the toggles.
            if (Input.GetKey(KeyCode.F) && Input.GetKeyDown(KeyCode.B))
            {
                m_FollowBall = !m_FollowBall;
            }

            if (Input.GetKey(KeyCode.F) && Input.GetKeyDown(KeyCode.C))
            {
                m_FlyCamera = !m_FlyCamera;

                if (m_FlyCamera)
                {
                    // Saved so leaving fly mode restores the original look direction.
                    m_FlyForward = m_Camera.transform.forward;

                    m_Camera.gameObject.AddComponent<FlyCamera>();
                }
                else
                {
                    Object.DestroyImmediate(m_Camera.gameObject.GetComponent<FlyCamera>());

                    m_Camera.transform.forward = m_FlyForward;
                }
            }
        }

        private void ComputeWantedPosition()
        {
            // The stored ball position only follows once the NoY difference is longer than 0.1
            // (0.01 squared), so smaller moves leave the target still.
            if ((m_LastBallPosition - m_DataTable.Ball.Position).NoY().sqrMagnitude > 0.01f)
                m_LastBallPosition = m_DataTable.Ball.Position;

            // The ball position is clamped to 4 units from the origin first: a ball at (8, 0, 0)
            // counts as (4, 0, 0).
            m_WantedPosition = Vector3.ClampMagnitude(m_LastBallPosition, 4f) + m_Offset;
        }

        private void ComputeStepBack()
        {
            // Past ±m_StepBack on x (16 by default), the smoothing value drops to 0.04 and the
            // camera backs off by 0.22 of the offset, so offset (0, 10, -20) gives (0, 2.2, -4.4).
            // Otherwise smoothing closes 1.4% of its gap to 0.2 per call.
            if (m_WantedPosition.x < -m_StepBack || m_WantedPosition.x > m_StepBack)
            {
                m_CameraSmooth = 0.04f;

                m_WantedStepBack = m_Offset * c_StepBackOffset;
            }
            else
            {
                if (m_CameraSmooth != c_CameraSmoothMax)
                    m_CameraSmooth += (c_CameraSmoothMax - m_CameraSmooth) * 0.014f;

                m_WantedStepBack = Vector3.zero;
            }
        }

        private void ClampWantedPosition()
        {
            // Per-axis clamp; each BoundMin axis should not exceed the matching BoundMax axis.
            m_WantedPosition.x = Mathf.Clamp(m_WantedPosition.x, m_BoundMin.x, m_BoundMax.x);
            m_WantedPosition.y = Mathf.Clamp(m_WantedPosition.y, m_BoundMin.y, m_BoundMax.y);
            m_WantedPosition.z = Mathf.Clamp(m_WantedPosition.z, m_BoundMin.z, m_BoundMax.z);
        }

        private void ComputeShaking()
        {
            if (!m_Shaking)
                return;

            // Up to 1 unit of random offset per axis on each recompute, for 0.3 s from the latest
            // Shake event; it is added after the clamp.
            m_WantedPosition += new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
            m_ShakingTimer += Time.deltaTime;

            if (m_ShakingTimer >= c_ShakingDuration)
            {
                m_ShakingTimer = 0f;
                m_Shaking = false;
            }
        }

        private void ComputeZoom()
        {
            if (m_ZoomTimer <= 0f)
                return;

            // Scales the target's distance from the zoom point by m_ZoomDistance: 0.5 halves it, 1
            // leaves it. The timer runs down even without a zoom transform.
            if (m_ZoomAt != null)
            {
                Vector3 zoomPos = m_ZoomAt.position + m_ZoomOffset;
                Vector3 temp = m_WantedPosition - zoomPos;
                m_WantedPosition = zoomPos + (temp * m_ZoomDistance);
            }

            m_ZoomTimer -= Time.deltaTime;
        }

        private void SmoothCameraPosition()
        {
            // Step-back is added here, after clamping, so it can take the target past the bounds.
            m_CameraManager.cameraManager.SetSmoothedPosition3D(m_WantedPosition + m_WantedStepBack);
        }

        private void SmoothCameraLook()
        {
            var ballPos = m_DataTable.BallHolder != null ? m_DataTable.BallHolder.Position : m_DataTable.Ball.Position;

            ballPos = m_DataTable.Ball.Position / 3f;
            ballPos = Vector3.ClampMagnitude(ballPos, m_DataTable.Field.Radius / 3f);

            m_CameraManager.cameraManager.Camera3D.transform.SmoothLookAt(
                ballPos, Mathf.Deg2Rad * 15f);
        }

        /// <summary>
        /// Logs and returns false at the first of data table, camera or ball found missing.
        /// </summary>
        private bool IsCameraValid()
        {
            if (m_DataTable == null)
            {
                Logger.Log("Error", "CameraMainState : Datatable Lost");
                return false;
            }

            if (m_Camera == null)
            {
                Logger.Log("Error", "CameraMainState : Camera Lost");
                return false;
            }

            if (m_DataTable.Ball == null)
            {
                Logger.Log("Error", "CameraMainState : Ball Unset");
                return false;
            }

            return true;
        }

        private void Shake(params object[] args)
        {
            // A new shake restarts the full 0.3 s.
            m_Shaking = true;
            m_ShakingTimer = 0f;
        }

        /// <summary>
        /// Args must be EZoomAction, Transform, Vector3 offset, float duration and float distance
        /// factor, in that order; unboxing needs exact types, so an int duration throws. A request
        /// replaces the active zoom only if its action is at or below the active one; with none
        /// active that is Count.
        /// </summary>
        private void ZoomAt(params object[] args)
        {
            var actionZoom = (EZoomAction)args[0];

            if (actionZoom <= m_ZoomAction)
            {
                m_ZoomAction = (EZoomAction)args[0];

                m_ZoomAt = (Transform)args[1];
                m_ZoomOffset = (Vector3)args[2];
                m_ZoomTimer = (float)args[3];
                m_ZoomDistance = (float)args[4];
            }
        }

        private void ZoomCancel(params object[] args)
        {
            // Only the action that owns the active zoom can cancel it; resetting to Count lets any
            // request up to Count in again.
            if (m_ZoomAction == (EZoomAction)args[0])
            {
                m_ZoomAt = null;
                m_ZoomTimer = -1f;
                m_ZoomAction = EZoomAction.Count;
            }
        }

        private void RegisterEvents()
        {
            // Enter registers and Exit unregisters, each with new delegates on the same methods.
            Singleton<NotifierManager>.Instance.RegisterDelegate(new NotifierManager.EventReceiver(Shake), EEvent.Camera_Shaking);
            Singleton<NotifierManager>.Instance.RegisterDelegate(new NotifierManager.EventReceiver(ZoomAt), EEvent.Camera_ZoomAt);
            Singleton<NotifierManager>.Instance.RegisterDelegate(new NotifierManager.EventReceiver(ZoomCancel), EEvent.Camera_ZoomCancel);
        }

        private void UnregisterEvents()
        {
            Singleton<NotifierManager>.Instance.UnregisterDelegate(new NotifierManager.EventReceiver(Shake), EEvent.Camera_Shaking);
            Singleton<NotifierManager>.Instance.UnregisterDelegate(new NotifierManager.EventReceiver(ZoomAt), EEvent.Camera_ZoomAt);
            Singleton<NotifierManager>.Instance.UnregisterDelegate(new NotifierManager.EventReceiver(ZoomCancel), EEvent.Camera_ZoomCancel);
        }

        protected DataTable m_DataTable;

        private float m_PreviousFov = 0f;
        protected float m_StepBack = 16f;
        private float m_CameraSmooth = 0f;
        private bool m_FollowBall = false;
        private bool m_FlyCamera = false;
        private float m_ShakingTimer = 0f;
        private bool m_Shaking = false;
        protected Vector3 m_BoundMin = Vector3.zero;
        protected Vector3 m_BoundMax = Vector3.zero;
        private Vector3 m_Offset = Vector3.zero;
        private Vector3 m_LastBallPosition = Vector3.zero;
        private Vector3 m_WantedPosition = Vector3.zero;
        private Vector3 m_WantedStepBack = Vector3.zero;
        private Vector3 m_FlyForward = Vector3.zero;
        private float m_ZoomTimer = -1f;
        /// <summary>
        /// Count marks that no zoom is active.
        /// </summary>
        private EZoomAction m_ZoomAction = EZoomAction.Count;
        private Transform m_ZoomAt = null;
        private float m_ZoomDistance = 1f;
        private Vector3 m_ZoomOffset = Vector3.zero;

        private const float c_Fov = 24f;
        private const float c_CameraXAngle = 35f;
        private const float c_CameraSmoothMax = 0.2f;
        private const float c_StepBackOffset = 0.22f;
        private const float c_ShakingDuration = 0.3f;
    }
}
