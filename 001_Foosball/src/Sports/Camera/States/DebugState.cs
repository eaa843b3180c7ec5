/*
 * Free-fly camera for debugging. Each Update moves the camera along its own right, forward and up
 * axes using the arrow keys and scroll wheel. Mouse motion yaws it around world up and pitches it
 * around its own right axis. Its gizmos draw the field's camera bounds, the offset line from the
 * target and the desired-distance sphere.
 */
using UnityEngine;

namespace Sports.Camera.States
{
	internal class DebugState : CameraState
	{
		private Vector3 c_CameraSpeed = new Vector3(1.0f, 1.0f, 1.0f);
		/// <summary>
		/// Once multiplied by Rad2Deg in Update, each unit of mouse axis turns the camera by about
		/// 0.5 degrees. The negative y value inverts the pitch direction.
		/// </summary>
		private Vector2 c_CameraRotationSpeed = new Vector2(0.008726646f, -0.008726646f);

		public DebugState( Transform target ) : base (target)
		{
		}

		public override void Update ()
		{
			Transform cameraTransform = m_Camera.transform;

			// Movement is applied per frame and is not scaled by the frame time.
			cameraTransform.position += Input.GetAxis("ArrowsHorizontal") * cameraTransform.right * c_CameraSpeed.x;
			cameraTransform.position += Input.GetAxis("ArrowsVertical") * cameraTransform.forward * c_CameraSpeed.y;
			cameraTransform.position += Input.GetAxis("Mouse_ScrollWheel") * cameraTransform.up * c_CameraSpeed.z;

			cameraTransform.Rotate(Vector3.up, Input.GetAxis("Mouse_X") * c_CameraRotationSpeed.x * Mathf.Rad2Deg);
			cameraTransform.Rotate(cameraTransform.right, Input.GetAxis("Mouse_Y") * c_CameraRotationSpeed.y * Mathf.Rad2Deg);
		}

		public override void OnGUI ()
		{
			GUILayout.BeginHorizontal(GUILayout.Height(20));
				GUILayout.TextArea("Utilisez les fleches du clavier ainsi que la souris et sa molette pour se deplacer...");
			GUILayout.EndHorizontal();
		}

		public override void OnDrawGizmos ()
		{
			if( !Application.isPlaying )
				return;

			Gizmos.color = Color.yellow;
			Vector3 boundsSum = m_CameraManager.Field.CameraBoundMax + m_CameraManager.Field.CameraBoundMin;
			// The box is centred halfway between the bounds and sized by their difference; for
			// example, min (-10, 0, -5) and max (10, 4, 5) give a centre of (0, 2, 0) and a size
			// of (20, 4, 10).
			Gizmos.DrawWireCube(boundsSum / 2.0f, m_CameraManager.Field.CameraBoundMax - m_CameraManager.Field.CameraBoundMin);

			Gizmos.color = Color.green;
			Gizmos.DrawLine(m_Target.position, m_Target.position + m_CameraManager.Offset);

			Gizmos.color = Color.magenta;
			Gizmos.DrawWireSphere(m_Target.position, m_CameraManager.DesiredDistance);
		}
	}
}
