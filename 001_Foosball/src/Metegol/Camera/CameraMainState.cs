/*
 * Drives the main 3D match camera so it follows the ball, or whoever holds it, inside the field
 * bounds. Enter tilts the camera, narrows its field of view, copies bounds and offset, subscribes
 * to the shake and zoom notifications, attaches the audio listener to the camera and hooks
 * UpdateCamera into CameraHelper.CameraUpdater. Exit restores the field of view and removes the
 * notifications and the hook. Each update runs private steps in a fixed order, all writing the
 * shared m_WantedPosition. The last step passes that position, plus any step-back offset, to the
 * camera manager for smoothing.
 */
using System;

using UnityEngine;

using JalbeVio;

using Metegol;

namespace Metegol.Camera
{
	public class CameraMainState : Sports.Camera.CameraState
	{
		const string c_Tag = "Camera";

		protected DataTable m_DataTable;

		const float c_Fov = 24.0f;
		const float c_CameraXAngle = 35.0f;
		const float c_CameraSmoothMax = 0.2f;

		const float c_StepBackOffset = 0.22f;

		protected Vector3 m_BoundMin = Vector3.zero;
		protected Vector3 m_BoundMax = Vector3.zero;
		protected float m_StepBack = 16.0f;

		/// <summary>
		/// Scales the target's x by 1.2 and its z by 0.7 when the wanted position is built; y is
		/// not used.
		/// </summary>
		readonly Vector2 c_Anticipation = new Vector2(1.2f, 0.7f);

		const float c_ShakingDuration = 0.3f;

		Vector3 m_Offset = Vector3.zero;

		Vector3 m_TargetPosition = Vector3.zero;
		Vector3 m_WantedPosition = Vector3.zero;
		Vector3 m_WantedStepBack = Vector3.zero;
		/// <summary>
		/// Set to 0.2 on Enter, dropped to 0.04 while the camera is past the step-back range, and
		/// eased back toward 0.2 otherwise.
		/// </summary>
		float m_CameraSmooth;

		float m_PreviousFov;
		float m_ShakingTimer;
		bool m_Shaking;

		/// <summary>
		/// Remaining zoom time; zero or less means no zoom is applied. ZoomAt sets it together with
		/// m_ZoomAt, m_ZoomAction, m_ZoomDistance and m_ZoomOffset, and ZoomCancel clears it.
		/// </summary>
		float m_ZoomTimer = -1;
		Transform m_ZoomAt = null;
		/// <summary>
		/// Priority of the current zoom; starting from Count, ZoomAt accepts any request whose
		/// action value is at most the stored one.
		/// </summary>
		MelvoNia.Constants.Event.EZoomAction m_ZoomAction = MelvoNia.Constants.Event.EZoomAction.Count;
		float m_ZoomDistance = 1.0f;
		Vector3 m_ZoomOffset = Vector3.zero;

		AudioListener m_AudioListener;

		/// <summary>
		/// The ball's transform goes to the base state, so datatable must already hold a ball: it
		/// is dereferenced before the constructor body runs.
		/// </summary>
		public CameraMainState(DataTable datatable) : base(datatable.Ball.Transform)
		{
			m_DataTable = datatable;
			UnityEngineExtensions.IsValid(m_DataTable, "CameraMainState.DataTable");
		}

		public override void Enter()
		{
			base.Enter();
			if (m_CameraManager.IsValid("CameraManager"))
			{
				m_Camera = m_CameraManager.cameraManager.Camera3D;
				if (m_Camera.IsValid("CameraMainState.Camera"))
				{
					m_Camera.transform.eulerAngles = new Vector3(c_CameraXAngle, 0.0f, 0.0f);
					m_PreviousFov = m_Camera.fieldOfView;
					m_Camera.fieldOfView = c_Fov;
					m_CameraSmooth = c_CameraSmoothMax;
				}
			}
			m_BoundMin = m_DataTable.Field.CameraBoundMin;
			m_BoundMax = m_DataTable.Field.CameraBoundMax;
			// Bounds and offset are copied once here; edits made later in OnGUI change only these
			// copies.
			m_Offset = m_CameraManager.Offset;
			m_WantedPosition = m_Offset;
			RegisterEvents();
			m_AudioListener = Singleton<JalbeVio.Sound.SoundManager>.Instance.AudioListener;
			// Parenting the listener to the camera at local zero makes heard sound follow the
			// camera.
			m_AudioListener.transform.parent = m_Camera.transform;
			m_AudioListener.transform.localPosition = Vector3.zero;

			// UpdateCamera runs only while subscribed here; Exit removes the same delegate.
			CameraHelper.CameraUpdater += UpdateCamera;
		}
		public override void OnGUI()
		{
			GUILayout.BeginHorizontal(GUILayout.Height(25.0f));
			{
				// These fields edit the live values, and UpdateCamera reads them on its next run.
				m_Offset = GUILayoutTools.VectorField("Offset", m_Offset);
				m_BoundMin = GUILayoutTools.VectorField("CoordMin", m_BoundMin);
				m_BoundMax = GUILayoutTools.VectorField("CoordMax", m_BoundMax);
				m_StepBack = GUILayoutTools.FloatField("StepBack Mod", m_StepBack);
			}
			GUILayout.EndHorizontal();
		}
		public override void OnDrawGizmos()
		{
			if (!Application.isPlaying)
			{
				return;
			}
			Gizmos.color = Color.yellow;

			// The sum is halved for the box center, and the size is max minus min; e.g. min
			// (-10,0,-5) and max (10,4,5) draw a 20x4x10 box centred at (0,2,0).
			Vector3 center = m_BoundMin + m_BoundMax;
			Gizmos.DrawWireCube(center / 2.0f, m_BoundMax - m_BoundMin);
		}
		public override void Exit()
		{
			// Restores the field of view saved on Enter before unsubscribing.
			m_Camera.fieldOfView = m_PreviousFov;
			UnregisterEvents();

			CameraHelper.CameraUpdater -= UpdateCamera;

			base.Exit();
		}
		public override void Update()
		{
			base.Update();
		}
		private void UpdateCamera()
		{
			// Order matters: clamping happens before shaking, zoom and the step-back offset, so
			// those three can move the camera outside the bounds.
			if (m_DataTable != null && !m_PauseManager.IsPaused(this))
			{
				ComputeTargetPosition();
				ComputeWantedPosition();
				ComputeStepBack();
				ClampWantedPosition();
				ComputeShaking();
				ComputeZoom();
				SmoothCameraPosition();
			}
		}
		private void ComputeTargetPosition()
		{
			if (m_DataTable.BallHolder == null)
			{
				// A loose ball is led by a quarter second of its velocity and flattened to y 0;
				// e.g. position x 2 with velocity x 4 gives target x 3. A held ball uses the
				// holder's position as it is.
				m_TargetPosition = m_DataTable.Ball.Position;
				m_TargetPosition += m_DataTable.Ball.RigidBody.velocity * 0.25f;
				m_TargetPosition.y = 0.0f;
			}
			else
			{
				m_TargetPosition = m_DataTable.BallHolder.Position;
			}
		}
		private void ComputeWantedPosition()
		{
			// Height comes only from the offset; e.g. target x 5 and z 10 give wanted x 6 and z
			// offset.z + 7.
			m_WantedPosition.y = m_Offset.y;
			m_WantedPosition.x = m_TargetPosition.x * c_Anticipation.x;
			m_WantedPosition.z = m_Offset.z + (m_TargetPosition.z * c_Anticipation.y);
		}
		private void ComputeStepBack()
		{
			// With m_StepBack at 16, a wanted x beyond ±16 pulls the camera back by 22% of the
			// offset and sets m_CameraSmooth to 0.04.
			if(m_WantedPosition.x < -m_StepBack || m_WantedPosition.x > m_StepBack)
			{
				m_CameraSmooth = c_CameraSmoothMax * 0.2f;
				m_WantedStepBack = m_Offset * c_StepBackOffset;
			}
			else
			{
				if (m_CameraSmooth != c_CameraSmoothMax)
				{
					// m_CameraSmooth closes 1.4% of its gap to 0.2 per update; e.g. from 0.04 it
					// rises to 0.04224.
					m_CameraSmooth += (c_CameraSmoothMax - m_CameraSmooth) * 0.014f;
				}
				m_WantedStepBack = Vector3.zero;
			}
		}
		private void ClampWantedPosition()
		{
			m_WantedPosition.x = Mathf.Clamp(m_WantedPosition.x, m_BoundMin.x, m_BoundMax.x);
			m_WantedPosition.y = Mathf.Clamp(m_WantedPosition.y, m_BoundMin.y, m_BoundMax.y);
			m_WantedPosition.z = Mathf.Clamp(m_WantedPosition.z, m_BoundMin.z, m_BoundMax.z);
		}
		private void ComputeShaking()
		{
			if (!m_Shaking)
				return;

			// Each update adds a fresh random offset in [-1, 1] on each axis until 0.3 seconds of
			// frame time have built up; a new Shake restarts the timer.
			m_WantedPosition += new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
			m_ShakingTimer += Time.deltaTime;
			if (m_ShakingTimer >= c_ShakingDuration)
			{
				m_ShakingTimer = 0.0f;
				m_Shaking = false;
			}
		}
		private void ComputeZoom()
		{
			if (m_ZoomTimer <= 0.0f)
				return;

			if (m_ZoomAt != null)
			{
				// Scales the wanted position's distance from the zoom anchor; e.g. distance 0.5
				// with the anchor at the origin turns wanted (4,6,-8) into (2,3,-4), and distance
				// 1 leaves it unchanged.
				Vector3 zoomOffset = m_ZoomAt.position + m_ZoomOffset;
				Vector3 zoom = m_WantedPosition - zoomOffset;
				m_WantedPosition = zoomOffset + zoom * m_ZoomDistance;
			}
			// The timer runs down even without an anchor. When it expires the zoom stops, but
			// m_ZoomAction is kept, so ZoomAt still compares new requests against it until
			// ZoomCancel runs.
			m_ZoomTimer -= Time.deltaTime;
		}
		private void SmoothCameraPosition()
		{
			// The step-back offset is added after clamping and is not clamped itself.
			m_CameraManager.cameraManager.SetSmoothedPosition3D(m_WantedPosition + m_WantedStepBack);
		}

		/// <summary>
		/// Checks the data table, the camera and the ball in that order, logging and returning
		/// false at the first one that is missing.
		/// </summary>
		private bool IsCameraValid()
		{
			if (m_DataTable == null)
			{
				JalbeVio.Logger.Log("Error", "CameraMainState : Datatable Lost");
				return false;
			}
			if (m_Camera == null)
			{
				JalbeVio.Logger.Log("Error", "CameraMainState : Camera Lost");
				return false;
			}
			if (m_DataTable.Ball == null)
			{
				JalbeVio.Logger.Log("Error", "CameraMainState : Ball Unset");
				return false;
			}
			return true;
		}

		void Shake(object[] args)
		{
			m_Shaking = true;
			m_ShakingTimer = 0.0f;
		}
		private void ZoomAt(object[] args)
		{
			// args holds action, anchor transform, anchor offset, duration and distance, in that
			// order. A request replaces the current zoom only when its action value is less than
			// or equal to the stored one.
			if ((MelvoNia.Constants.Event.EZoomAction)args[0] <= m_ZoomAction)
			{
				m_ZoomAction = (MelvoNia.Constants.Event.EZoomAction)args[0];
				m_ZoomAt = (Transform)args[1];
				m_ZoomOffset = (Vector3)args[2];
				m_ZoomTimer = (float)args[3];
				m_ZoomDistance = (float)args[4];
			}
		}
		private void ZoomCancel(object[] args)
		{
			// Only a cancel for the active action clears the zoom. The stored action goes back to
			// Count, so later requests are compared against Count again.
			if (m_ZoomAction == (MelvoNia.Constants.Event.EZoomAction)args[0])
			{
				m_ZoomAt = null;
				m_ZoomTimer = -1;
				m_ZoomAction = MelvoNia.Constants.Event.EZoomAction.Count;
			}
		}
		private void RegisterEvents()
		{
			// Each delegate registered here is removed in UnregisterEvents with the same event,
			// which Exit calls.
			Singleton<NotifierManager>.Instance.RegisterDelegate(Shake, MelvoNia.Constants.Event.EEvent.Camera_Shaking);
			Singleton<NotifierManager>.Instance.RegisterDelegate(ZoomAt, MelvoNia.Constants.Event.EEvent.Camera_ZoomAt);
			Singleton<NotifierManager>.Instance.RegisterDelegate(ZoomCancel, MelvoNia.Constants.Event.EEvent.Camera_ZoomCancel);
		}
		private void UnregisterEvents()
		{
			Singleton<NotifierManager>.Instance.UnregisterDelegate(Shake, MelvoNia.Constants.Event.EEvent.Camera_Shaking);
			Singleton<NotifierManager>.Instance.UnregisterDelegate(ZoomAt, MelvoNia.Constants.Event.EEvent.Camera_ZoomAt);
			Singleton<NotifierManager>.Instance.UnregisterDelegate(ZoomCancel, MelvoNia.Constants.Event.EEvent.Camera_ZoomCancel);
		}
	}
}
