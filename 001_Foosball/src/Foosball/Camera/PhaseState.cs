/*
 * Follows the same per-frame pipeline as the main match camera: target, mid-line shift, scaling,
 * step-back, clamp and smoothing. It runs from the CameraHelper.CameraUpdater hook, joined in
 * Enter and left in Exit. The target is a blend of the ball holder's position and the average
 * position of its AI team-mates. The camera pulls 20% further out when the holder starts beyond
 * the field's top-right bound in z. There is no shake, zoom or notifier event handling, and Exit
 * undoes the field-of-view change.
 */
using JalbeVio;
using JalbeVio.CameraBehaviour;
using JalbeVio.Pause;
using JalbeVio.Sound;
using Foosball.Avatar;
using Sports.Camera;
using UnityEngine;
using MelvoNia;
using Foosball.Ai;

namespace Foosball.Camera
{
    class PhaseState : CameraState
    {
        private const string c_Tag = "Camera";

        private const float c_Fov = 24f;
        private const float c_CameraXAngle = 35f;
        private const float c_CameraSmoothMax = 0.2f;
        private const float c_StepBackOffset = 0.22f;
        private const float c_ShakingDuration = 0.3f;

        protected DataTable m_DataTable;
        protected Vector3 m_BoundMin = Vector3.zero;
        protected Vector3 m_BoundMax = Vector3.zero;
        protected float m_StepBack = 16;

        // Whole Camera Manager needs a review regarding all the calculation and affectation in it.
        // This class is the main problem of the CameraManager for now, doesn't matter where the code will be moved after review
        // It's too dirty.

        private float m_PreviousFov;
        private float m_CameraSmooth;

        private Vector3 m_Offset = Vector3.zero;

        private Vector3 m_TargetPosition = Vector3.zero;
        private Vector3 m_WantedPosition = Vector3.zero;
        private Vector3 m_WantedStepBack = Vector3.zero;

        private float m_MidLineOffset;
        private float m_MidLineOffsetMax;
        private readonly Vector2 c_Anticipation = new Vector2(1.2f, 0.7f);

        private float c_MidLineMoveSpeed = 2f;

        private AudioListener m_AudioListener;

        public PhaseState(DataTable datatable)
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
                    m_Camera.transform.eulerAngles = new Vector3(c_CameraXAngle, 0, 0);
                    // Saved so Exit can put the camera's field of view back.
                    m_PreviousFov = m_Camera.fieldOfView;
                    m_Camera.fieldOfView = c_Fov;
                    m_CameraSmooth = c_CameraSmoothMax;
                }
            }

            // BEGINNING
            m_BoundMin = m_DataTable.Field.CameraBoundMin;
            m_BoundMax = m_DataTable.Field.CameraBoundMax;
            m_Offset = m_CameraManager.Offset;
            // A holder whose z passes TopRightBound.y scales the whole offset by 1.2 for the rest
            // of the state; (0, 20, -30) becomes (0, 24, -36).
            if (m_DataTable.BallHolder.Position.z > m_DataTable.Field.TopRightBound.y)
            {
                m_Offset *= 1.2f;
            }
            m_WantedPosition = m_Offset;

            // One tenth of the bounds' width caps the mid-line shift.
            m_MidLineOffsetMax = (m_BoundMax.x - (m_BoundMin.x)) / 10;

            m_AudioListener = SoundManager.Instance.AudioListener;
            // This should go back to CameraManager so there is only 1 manager and everyone inherit from it.
            m_AudioListener.transform.parent = m_Camera.transform;
            m_AudioListener.transform.localPosition = Vector3.zero;

            // UpdateCamera runs on each CameraUpdater call until Exit removes it.
            CameraHelper.CameraUpdater += UpdateCamera;
        }

        public override void Exit()
        {
            //Camera setting
            m_Camera.fieldOfView = m_PreviousFov;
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
            // Paused frames leave the camera where it is.
            if (m_DataTable != null && !m_PauseManager.IsPaused(this))
            {
                ComputeTargetPosition();
                ComputeMidLinePosition();

                ComputeWantedPosition();
                ComputeStepBack();

                // No shake or zoom stage here; the clamped position goes straight to the smoother.
                ClampWantedPosition();

                SmoothCameraPosition();
            }
        }

        private void ToggleCameraDebug()
        {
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
            // Without an AI ball holder, the target keeps its value from the last frame.
            if (m_DataTable.AiBallHolder != null)
            {
                Vector3 tmpFormation = Vector3.zero;
                int totalAvatar = 0;
                // Averages the team's avatars, skipping those flagged IsGoal and the one holding
                // the ball.
                foreach (AiAvatar avatarAi in m_DataTable.AiBallHolder.AiTeam.AvatarsAi)
                {
                    // Check if is Goal
                    if (avatarAi.IsGoal)
                        continue;

                    // Check if the avatar has the ball
                    if (avatarAi.AvatarControlled.HasTheBall())
                        continue;

                    tmpFormation += avatarAi.Position;
                    totalAvatar++;
                }
                tmpFormation /= totalAvatar;

                // Uses the same z test as Enter. Past it, the target leans 40% toward the
                // formation; otherwise it sits halfway. Holder (10, 0, 5) and formation (0, 0, -5)
                // give (6, 0, 1) and (5, 0, 0) respectively.
                if (m_DataTable.BallHolder.Position.z > m_DataTable.Field.TopRightBound.y)
                {
                    m_TargetPosition = Vector3.Lerp(m_DataTable.BallHolder.Position, tmpFormation, 0.4f);
                }
                else
                {
                    m_TargetPosition = Vector3.Lerp(m_DataTable.BallHolder.Position, tmpFormation, 0.5f);
                }
            }
        }

        private void ComputeMidLinePosition()
        {
            float midLineOffset = 0;
            IAvatar holder = null;

            holder = m_DataTable.BallHolder;
            if (holder != null)
            {
                // The shift is positive for a left-side team, negative otherwise, and zero with no
                // holder.
                midLineOffset = m_MidLineOffsetMax;

                if (!holder.Team.IsLeftSide)
                {
                    midLineOffset *= -1;
                }
            }

            // The remaining gap, capped at ±2 per second, sets how fast the shift moves.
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
            // Beyond ±m_StepBack the camera pulls back by 22% of the offset; inside, the pull-back
            // is dropped at once.
            if (m_WantedPosition.x < -m_StepBack || m_WantedPosition.x > m_StepBack)
            {
                m_CameraSmooth = 0.04f;
                m_WantedStepBack = m_Offset * c_StepBackOffset;
            }
            else
            {
                if (m_CameraSmooth != c_CameraSmoothMax)
                {
                    // Closes 1.4% of the gap to c_CameraSmoothMax each frame.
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

        private void SmoothCameraPosition()
        {
            // The step-back is added after the clamp, so the final position can exceed the bounds
            // by that amount.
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
    }
}
