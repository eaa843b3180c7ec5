/*
 * Drives the match camera each frame through the CameraHelper.CameraUpdater hook it joins in
 * Enter. It picks a target from the loose ball or its holder, shifts it toward the holder's side,
 * and scales it. It then clamps it to the field's camera bounds and layers event-driven shake and
 * zoom on top before handing the result to the camera manager's smoother. Enter and Exit must
 * pair: Enter subscribes the per-frame handler and the notifier events and changes the field of
 * view, and Exit undoes all three. Per-frame state carries over between frames in fields, so the
 * compute steps must run in the order UpdateCamera calls them.
 */
using JalbeVio;
using JalbeVio.CameraBehaviour;
using JalbeVio.Pause;
using JalbeVio.Sound;
using Foosball.Avatar;
using Sports.Camera;
using UnityEngine;
using MelvoNia;
using MelvoNia.Constants.Event;

namespace Foosball.Camera
{
    public class CameraMainState : CameraState
    {
        private const string c_Tag = "Camera";

        private const float c_Fov = 24f;
        private const float c_CameraXAngle = 35f;
        private const float c_CameraSmoothMax = 0.2f;
        /// <summary>
        /// Fraction of the base offset added as pull-back when the wanted x passes m_StepBack; an
        /// offset of (0, 20, -30) adds (0, 4.4, -6.6).
        /// </summary>
        private const float c_StepBackOffset = 0.22f;
        private const float c_ShakingDuration = 0.3f;

        protected DataTable m_DataTable;
        protected Vector3 m_BoundMin = Vector3.zero;
        protected Vector3 m_BoundMax = Vector3.zero;
        /// <summary>
        /// Half-width in x beyond which ComputeStepBack pulls the camera back; editable live from
        /// OnGUI.
        /// </summary>
        protected float m_StepBack = 16;

        // Whole Camera Manager needs a review regarding all the calculation and affectation in it.
        // This class is the main problem of the CameraManager for now, doesn't matter where the code will be moved after review
        // It's too dirty.

        private float m_PreviousFov;
        /// <summary>
        /// Set to c_CameraSmoothMax in Enter, dropped to 0.04 while stepped back, then eased back
        /// up in ComputeStepBack.
        /// </summary>
        private float m_CameraSmooth;

        /// <summary>
        /// Base offset copied from the manager in Enter; its y and z set the wanted height and
        /// depth.
        /// </summary>
        private Vector3 m_Offset = Vector3.zero;

        private Vector3 m_TargetPosition = Vector3.zero;
        private Vector3 m_WantedPosition = Vector3.zero;
        private Vector3 m_WantedStepBack = Vector3.zero;

        /// <summary>
        /// Seconds of zoom left; zero or below means no zoom is applied.
        /// </summary>
        private float m_ZoomTimer = -1;
        /// <summary>
        /// Action owning the current zoom; Count means none, and only an equal or lower value may
        /// take over.
        /// </summary>
        private EZoomAction m_ZoomAction = EZoomAction.Count;
        private Transform m_ZoomAt;
        /// <summary>
        /// Scale on the camera's distance to the zoom point: 1 leaves it unchanged, 0.5 halves it.
        /// </summary>
        private float m_ZoomDistance = 1;
        private Vector3 m_ZoomOffset = Vector3.zero;

        private float m_MidLineOffset;
        private float m_MidLineOffsetMax;
        /// <summary>
        /// Per-axis multipliers on the target: ComputeWantedPosition scales x by 1.2 and z by 0.7.
        /// </summary>
        private readonly Vector2 c_Anticipation = new Vector2(1.2f, 0.7f);

        /// <summary>
        /// Cap, in units per second, on how fast m_MidLineOffset moves.
        /// </summary>
        private float c_MidLineMoveSpeed = 2f;

        private AudioListener m_AudioListener;

        private bool m_Shaking;
        private float m_ShakingTimer;

        /// <summary>
        /// The base call reads datatable.Ball, so a null datatable fails before the IsValid check
        /// runs.
        /// </summary>
        public CameraMainState(DataTable datatable)
            : base(datatable.Ball.Transform)
        {
            m_DataTable = datatable;
            m_DataTable.IsValid("CameraMainState.DataTable");
        }

        public override void Enter()
        {
            base.Enter();

            //Camera Setting
            if (m_CameraManager.IsValid("CameraManager"))
            {
                m_Camera = m_CameraManager.cameraManager.Camera3D;
                if (m_Camera.IsValid("CameraMainState.Camera"))
                {
                    // Fixed 35° downward pitch with no yaw or roll; afterwards only the position
                    // changes.
                    m_Camera.transform.eulerAngles = new Vector3(c_CameraXAngle, 0, 0);
                    // Saved so Exit can restore the field of view the camera had before this
                    // state.
                    m_PreviousFov = m_Camera.fieldOfView;
                    m_Camera.fieldOfView = c_Fov;
                    m_CameraSmooth = c_CameraSmoothMax;
                }
            }

            // BEGINNING
            m_BoundMin = m_DataTable.Field.CameraBoundMin;
            m_BoundMax = m_DataTable.Field.CameraBoundMax;
            m_Offset = m_CameraManager.Offset;
            m_WantedPosition = m_Offset;

            // One tenth of the bounds' width: x bounds of -20 to 20 give a maximum mid-line shift
            // of 4.
            m_MidLineOffsetMax = (m_BoundMax.x - (m_BoundMin.x)) / 10;

            RegisterEvents();

            m_AudioListener = SoundManager.Instance.AudioListener;
            // This should go back to CameraManager so there is only 1 manager and everyone inherit from it.
            m_AudioListener.transform.parent = m_Camera.transform;
            // Parenting at the local origin makes the listener follow the camera.
            m_AudioListener.transform.localPosition = Vector3.zero;

            // From here UpdateCamera runs on each CameraUpdater call; Exit must remove it, or this
            // state keeps moving the camera.
            CameraHelper.CameraUpdater += UpdateCamera;
        }

        public override void OnGUI()
        {
            //debug GUILayout
            GUILayout.BeginHorizontal(GUILayout.Height(25));

            // These debug fields edit the live values, and changes last until the next Enter
            // reloads offset and bounds.
            m_Offset = GUILayoutTools.VectorField("Offset", m_Offset);
            m_BoundMin = GUILayoutTools.VectorField("CoordMin", m_BoundMin);
            m_BoundMax = GUILayoutTools.VectorField("CoordMax", m_BoundMax);
            m_StepBack = GUILayoutTools.FloatField("StepBack Mod", m_StepBack);

            GUILayout.EndHorizontal();
        }

        public override void OnDrawGizmos()
        {
            if (!Application.isPlaying)
                return;

            // displays a yellow frame where the camera is blocked
            Gizmos.color = Color.yellow;

            // The box is centred on the midpoint of the two corners, and its size is their
            // difference.
            Vector3 center = m_BoundMin + m_BoundMax;
            Gizmos.DrawWireCube(center / 2, m_BoundMax - m_BoundMin);
        }

        public override void Exit()
        {
            //Camera setting
            m_Camera.fieldOfView = m_PreviousFov;

            // Matches RegisterEvents in Enter, so no shake or zoom reaches this state after it has
            // left.
            UnregisterEvents();

            CameraHelper.CameraUpdater -= UpdateCamera;

            //exit
            base.Exit();
        }

        public override void Update()
        {
            base.Update();

            // Debug key toggles run only in development builds and not while paused.
            if (Main.IsDevBuild && !m_PauseManager.IsPaused(this))
            {
                ToggleCameraDebug();
            }
        }
        /* ********************** */

        private void UpdateCamera()
        {
            // Nothing moves while paused, so the shake and zoom timers also stop counting.
            if (m_DataTable != null && !m_PauseManager.IsPaused(this))
            {
                ComputeTargetPosition();
                ComputeMidLinePosition();

                // Uses this frame's target and mid-line offset, so both must be computed first.
                ComputeWantedPosition();
                // Reads the unclamped x, so it reacts before clamping pulls the position back in.
                ComputeStepBack();

                ClampWantedPosition();
                // Shake and zoom come after the clamp, so they can push the camera beyond the
                // bounds.
                ComputeShaking();
                ComputeZoom();

                SmoothCameraPosition();
            }
        }

        private void ToggleCameraDebug()
        {
            // Holding F and pressing B switches to the ball-following state; F with C switches to
            // free flight.
            if (Input.GetKey(KeyCode.F) && Input.GetKeyDown(KeyCode.B))
            {
                m_CameraManager.FollowBall(m_DataTable);
            }
            if (Input.GetKey(KeyCode.F) && Input.GetKeyDown(KeyCode.C))
            {
                m_CameraManager.FlyCamera(m_DataTable);
            }
        }

        private void ComputeTargetPosition()
        {
            if (m_DataTable.BallHolder == null)
            {
                // A loose ball is led by a quarter second of its velocity and flattened to y 0: at
                // (2, 0.1, 3) moving (8, 0, -4), the target is (4, 0, 2).
                m_TargetPosition = m_DataTable.Ball.Position;
                m_TargetPosition += m_DataTable.Ball.RigidBody.velocity * 0.25f;
                m_TargetPosition.y = 0;
            }
            else
            {
                // A held ball is followed through its holder's position, with no lead.
                m_TargetPosition = m_DataTable.BallHolder.Position;
            }
        }

        private void ComputeMidLinePosition()
        {
            float midLineOffset = 0;
            IAvatar holder = null;

            holder = m_DataTable.BallHolder;

            if (holder != null)
            {
                // The shift is positive for a left-side team and negative otherwise; it returns to
                // zero when nobody holds the ball.
                midLineOffset = m_MidLineOffsetMax;

                if (!holder.Team.IsLeftSide)
                {
                    midLineOffset *= -1;
                }
            }

            // The speed is the remaining gap capped at ±2 per second, so far gaps close at a
            // constant rate and near ones ease in. From 0 toward 4, a 0.02 s frame moves 2 × 0.02
            // = 0.04.
            float midLineMoveSpeed = (midLineOffset - m_MidLineOffset);
            if (midLineMoveSpeed > c_MidLineMoveSpeed)
            {
                midLineMoveSpeed = c_MidLineMoveSpeed;
            }
            else if (midLineMoveSpeed < -c_MidLineMoveSpeed)
            {
                midLineMoveSpeed = -c_MidLineMoveSpeed;
            }

            m_MidLineOffset += midLineMoveSpeed * Time.deltaTime;
        }

        private void ComputeWantedPosition()
        {
            m_WantedPosition.y = m_Offset.y;
            m_WantedPosition.x = (m_TargetPosition.x + m_MidLineOffset) * c_Anticipation.x;
            m_WantedPosition.z = m_Offset.z + (m_TargetPosition.z * c_Anticipation.y);
        }

        // Stepback the camera so the ball holder is centered vertically
        private void ComputeStepBack()
        {
            // Beyond ±m_StepBack (16 by default) the camera pulls back by a fraction of the base
            // offset; back inside, the pull-back is removed at once.
            if (m_WantedPosition.x < -m_StepBack || m_WantedPosition.x > m_StepBack)
            {
                m_CameraSmooth = 0.04f;
                m_WantedStepBack = m_Offset * c_StepBackOffset;
            }
            else
            {
                if (m_CameraSmooth != c_CameraSmoothMax)
                {
                    // Closes 1.4% of the remaining gap each frame: from 0.04, the first step gives
                    // 0.04 + 0.16 × 0.014 ≈ 0.0422.
                    m_CameraSmooth += (c_CameraSmoothMax - m_CameraSmooth) * 0.014f;
                }

                m_WantedStepBack = Vector3.zero;
            }
        }

        // Clamp the camera positon so it doesn't go too far out
        private void ClampWantedPosition()
        {
            // Each axis is clamped on its own to the field's camera box.
            m_WantedPosition.x = Mathf.Clamp(m_WantedPosition.x, m_BoundMin.x, m_BoundMax.x);
            m_WantedPosition.y = Mathf.Clamp(m_WantedPosition.y, m_BoundMin.y, m_BoundMax.y);
            m_WantedPosition.z = Mathf.Clamp(m_WantedPosition.z, m_BoundMin.z, m_BoundMax.z);
        }

        // Camera shaking
        private void ComputeShaking()
        {
            if (!m_Shaking)
            {
                return;
            }

            // Each frame of shaking adds a fresh random jolt of up to one unit on each axis.
            m_WantedPosition += new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));

            m_ShakingTimer += Time.deltaTime;
            // After 0.3 s of unpaused time the shake ends and the timer resets for the next one.
            if (m_ShakingTimer >= c_ShakingDuration)
            {
                m_ShakingTimer = 0;
                m_Shaking = false;
            }
        }

        // Camera zoom in
        private void ComputeZoom()
        {
            // Running out of time does not clear m_ZoomAction, so only a matching ZoomCancel
            // reopens the slot to higher-valued actions.
            if (m_ZoomTimer <= 0)
            {
                return;
            }

            // With no zoom transform the timer still counts down, but the position is left as it
            // is.
            if (m_ZoomAt != null)
            {
                Vector3 ZoomPos = m_ZoomAt.position + m_ZoomOffset;
                Vector3 vector = m_WantedPosition - ZoomPos;
                // Scales the camera's vector from the zoom point: wanted (0, 10, -20), a zoom
                // point at the origin and distance 0.5 give (0, 5, -10).
                m_WantedPosition = ZoomPos + (vector * m_ZoomDistance);
            }

            m_ZoomTimer -= Time.deltaTime;
        }

        private void SmoothCameraPosition()
        {
            // The step-back is added here, after the clamp, so the final position can exceed the
            // bounds by that amount.
            m_CameraManager.cameraManager.SetSmoothedPosition3D(m_WantedPosition + m_WantedStepBack);
        }

        /// <summary>
        /// Returns false and logs which of the data table, camera or ball is missing.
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

        private void Shake(object[] args)
        {
            m_Shaking = true;
            // Triggering again during a shake restarts the 0.3 s window.
            m_ShakingTimer = 0;
        }

        private void ZoomAt(object[] args)
        {
            // Arguments are read in order as action id, zoom transform, offset from that
            // transform, duration in seconds and distance scale. A request replaces the current
            // zoom only if its action value is equal or lower.
            EZoomAction action = (EZoomAction)(int)args[0];
            if (action <= m_ZoomAction)
            {
                m_ZoomAction = (EZoomAction)(int)args[0];
                m_ZoomAt = (Transform)args[1];
                m_ZoomOffset = (Vector3)args[2];
                m_ZoomTimer = (float)args[3];
                m_ZoomDistance = (float)args[4];
            }
        }

        private void ZoomCancel(object[] args)
        {
            // Cancels only when the id matches the zoom in progress; a cancel for another action
            // leaves it running.
            if ((int)m_ZoomAction == (int)args[0])
            {
                m_ZoomAt = null;
                m_ZoomTimer = -1;
                m_ZoomAction = EZoomAction.Count;
            }
        }

        private void RegisterEvents()
        {
            // Each registration here must have a matching UnregisterDelegate call in Exit.
            NotifierManager.Instance.RegisterDelegate(Shake, EEvent.Camera_Shaking);
            NotifierManager.Instance.RegisterDelegate(ZoomAt, EEvent.Camera_ZoomAt);
            NotifierManager.Instance.RegisterDelegate(ZoomCancel, EEvent.Camera_ZoomCancel);
        }

        private void UnregisterEvents()
        {
            NotifierManager.Instance.UnregisterDelegate(Shake, EEvent.Camera_Shaking);
            NotifierManager.Instance.UnregisterDelegate(ZoomAt, EEvent.Camera_ZoomAt);
            NotifierManager.Instance.UnregisterDelegate(ZoomCancel, EEvent.Camera_ZoomCancel);
        }
    }
}
