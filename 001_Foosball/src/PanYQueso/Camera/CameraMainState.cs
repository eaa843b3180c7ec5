/*
 * Camera state that fixes the 3D camera to a set position, rotation and field of view when
 * entered. On request it moves the camera once to a higher position further back. A caller sets
 * IsSelectingPlayers, and the next Update applies the move and clears the flag, so each request
 * moves the camera only once.
 */
using Sports.Camera;
using UnityEngine;

namespace PanYQueso.Camera
{
    public class CameraMainState : CameraState
    {
        private const float c_FOV = 30;
        private static Vector3 c_CamPos = new Vector3(0.0f, 4.5f, -7.0f);
        /// <summary>
        /// Used by Update instead of c_CamPos; only the position changes, so the pitch from
        /// c_CamRot stays.
        /// </summary>
        private static Vector3 c_CamSelectingPos = new Vector3(0.0f, 12.0f, -15.0f);
        private static Vector3 c_CamRot = new Vector3(34.0f, 0.0f, 0.0f);
        private const float c_camAngleMin = 355.0f;
        private const float c_camAngleMax = 5.0f;

        #region Member

        private bool m_IsSelectingPlayers;

        #endregion Member

        #region Constructor

        public CameraMainState(Transform target)
            : base(target) { }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// One-shot request: Update resets it to false after applying the move, so it must be set
        /// again for each move.
        /// </summary>
        public bool IsSelectingPlayers
        {
            get
            {
                return m_IsSelectingPlayers;
            }

            set
            {
                m_IsSelectingPlayers = value;
            }
        }

        #endregion Properties

        #region Methods

        public override void Enter()
        {
            base.Enter();

            // Set a fix position to have a good view of the avatar selection
            m_Camera = m_CameraManager.cameraManager.Camera3D;
            m_Camera.transform.position = c_CamPos;
            m_Camera.transform.rotation = Quaternion.Euler(c_CamRot);
            // Unity's fieldOfView is the vertical view angle in degrees.
            m_Camera.fieldOfView = c_FOV;
        }

        public override void Update()
        {
            base.Update();

            if (this.IsSelectingPlayers)
            {
                m_Camera.transform.position = c_CamSelectingPos;
                this.IsSelectingPlayers = false;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

        }

        #endregion Methods
    }
}
