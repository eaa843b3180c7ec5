/*
 * Debug free-fly camera state: Enter remembers the camera's forward direction and attaches a
 * fly-control behaviour. Update watches F+C and F+B to switch back to the main state or to ball
 * following. Exit removes the behaviour and restores the direction.
 */
using UnityEngine;
using JalbeVio.Pause;
using Sports.Camera;
using JalbeVio.CameraBehaviour;

namespace Foosball.Camera
{
    class FlyCamera : CameraState
    {
        protected DataTable m_DataTable;
        private Vector3 m_FlyForward = Vector3.zero;

        public FlyCamera(DataTable datatable)
            : base(datatable.Ball.Transform)
        {
            m_DataTable = datatable;
            m_DataTable.IsValid("CameraMainState.DataTable");
        }

        public override void Enter()
        {
            base.Enter();

            m_FlyForward = m_Camera.transform.forward;
            // Exit destroys this component, so each Enter relies on a later Exit to remove it.
            m_Camera.gameObject.AddComponent<JalbeVio.CameraBehaviour.FlyCamera>();
        }

        public override void Update()
        {
            base.Update();

            if (Input.GetKey(KeyCode.F) && Input.GetKeyDown(KeyCode.C))
            {
                m_CameraManager.FoosballMainState(m_DataTable);
                return;
            }
            else if (Input.GetKey(KeyCode.F) && Input.GetKeyDown(KeyCode.B))
            {
                m_CameraManager.FollowBall(m_DataTable);
                return;
            }
        }

        public override void Exit()
        {
            base.Exit();

            // Careful DestroyImmediate
            GameObject.DestroyImmediate(m_Camera.gameObject.GetComponent<JalbeVio.CameraBehaviour.FlyCamera>());
            // Puts back the heading saved in Enter after the fly controls have turned the camera.
            m_Camera.transform.forward = m_FlyForward;
        }
    }
}
