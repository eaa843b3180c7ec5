/*
 * Debug state that keeps the camera trailing the ball each frame; F+B returns to the main state
 * and F+C switches to free flight.
 */
using UnityEngine;
using JalbeVio.Pause;
using Sports.Camera;

namespace Foosball.Camera
{
    class FollowBall : CameraState
    {
        protected DataTable m_DataTable;

        public FollowBall(DataTable datatable)
            : base(datatable.Ball.Transform)
        {
            m_DataTable = datatable;
            m_DataTable.IsValid("CameraMainState.DataTable");
        }

        public override void Enter()
        {
            base.Enter();
        }

        public override void Update()
        {
            base.Update();

            if (Input.GetKey(KeyCode.F) && Input.GetKeyDown(KeyCode.B))
            {
                // Returning skips this frame's positioning once a switch has been requested.
                m_CameraManager.FoosballMainState(m_DataTable);
                return;
            }
            else if (Input.GetKey(KeyCode.F) && Input.GetKeyDown(KeyCode.C))
            {
                m_CameraManager.FlyCamera(m_DataTable);
                return;
            }

            // The camera sits at a fifth of the manager's offset from the ball and uses five times
            // the usual smoothing coefficient.
            Vector3 nextPosition = m_DataTable.Ball.Position + (m_CameraManager.Offset * 0.2f);
            m_CameraManager.cameraManager.SetSmoothedPosition3D(nextPosition, m_CameraManager.cameraManager.SmoothCoef * 5);
        }

        public override void Exit()
        {
            base.Exit();
        }
    }
}
