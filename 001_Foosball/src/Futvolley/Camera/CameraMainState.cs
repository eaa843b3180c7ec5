/*
 * Places the 3D camera at a fixed pose, with a vertical field of view scaled to the screen shape.
 * Each fixed step then slides it along x and turns it about y to follow the target's x position.
 * Enter must run before FixedUpdate assigns anything, because m_Camera is set there.
 */
using UnityEngine;
using JalbeVio;

namespace Futvolley.Camera
{
    public class CameraMainState : Sports.Camera.CameraState
    {
        private const float c_ScreenRatio = 16.0f / 9.0f;
        private const float c_FOV = 30.0f;
        private static readonly Vector3 c_CamPos = new Vector3(0.0f, 11.0f, -17.0f);
        private static readonly Vector3 c_CamRot = new Vector3(34.0f, 0.0f, 0.0f);
        private const float c_ballMoveMin = -9f;
        private const float c_ballMoveMax = 9f;
        private const float c_camMoveMin = -2.5f;
        private const float c_camMoveMax = 2.5f;
        private const float c_camAngleMin = 355;
        private const float c_camAngleMax = 5;


        public CameraMainState(Transform target) : base(target)
        {
        }

        public override void Enter()
        {
            base.Enter();

            float screenRatio = (float)Screen.width / (float)Screen.height;
            float ratio = c_ScreenRatio / screenRatio;
            // Keeps the 16:9 framing: on 16:9 the FOV stays 30, and on 4:3 the ratio is
            // 1.778/1.333 = 1.333, giving a FOV of 40.
            float FOV = c_FOV * ratio;

            m_Camera = m_CameraManager.cameraManager.Camera3D;
            m_Camera.transform.position = c_CamPos;
            m_Camera.transform.rotation = Quaternion.Euler(c_CamRot);

            m_Camera.fieldOfView = FOV;
        }

        public override void Update()
        {
            base.Update();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (m_Camera != null && m_Target != null)
            {
                // Target x is clamped to -9..9 and mapped onto camera x in -2.5..2.5, with the
                // blend factor from Matht.GetMu.
                float posX = Mathf.Clamp(m_Target.position.x, c_ballMoveMin, c_ballMoveMax);
                float mu = Matht.GetMu(c_ballMoveMin, c_ballMoveMax, posX);
                posX = Mathf.Lerp(c_camMoveMin, c_camMoveMax, mu);

                Vector3 tmpPos = m_Camera.transform.position;
                tmpPos.x = posX;
                m_Camera.transform.position = tmpPos;

                float camAngleY;

                if (posX < 0f)
                {
                    camAngleY = Mathf.Lerp(5, -5, mu);
                }
                else if (posX > 0f)
                {
                    // 365 and 355 are the same angles as 5 and -5, so both branches turn from +5
                    // toward -5 degrees across the field. Only the y angle changes.
                    camAngleY = Mathf.Lerp(365, c_camAngleMin, mu);
                }
                else
                {
                    camAngleY = 0f;
                }

                Vector3 tmpAngle = m_Camera.transform.localEulerAngles;
                tmpAngle.y = camAngleY;

                m_Camera.transform.localRotation = Quaternion.Euler(tmpAngle);
            }
        }
    }
}
