// Stand-in for the Unity engine: the camera, with its projection between world, viewport and screen worked out
// from its transform, field of view (or orthographic size) and the screen's aspect. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		const float c_NearClipPlane = 0.3f;

		public float fieldOfView { get; set; } = 60f;
		public bool isOrthoGraphic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public int cullingMask { get; set; } = -1;
		public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
		public RenderTexture targetTexture { get; set; }

		// The first enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera cam in Live())
					if (cam.CompareTag("MainCamera")) return cam;
				return null;
			}
		}

		public static Camera[] allCameras { get { return Live().ToArray(); } }

		static List<Camera> Live()
		{
			List<Camera> list = new List<Camera>();
			foreach (GameObject go in PlayerLoop.GameObjects)
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.m_Components)
				{
					Camera cam = c as Camera;
					if (cam != null && cam.enabled) list.Add(cam);
				}
			}
			return list;
		}

		float PixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		float PixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		float Aspect { get { return PixelHeight > 0f ? PixelWidth / PixelHeight : 1f; } }

		// Half the height of the view at a distance along the camera's forward axis.
		float HalfHeight(float depth)
		{
			return isOrthoGraphic ? orthographicSize : depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		#region Projection
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = HalfHeight(local.z);
			if (halfHeight == 0f) return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3(0.5f + local.x / (2f * halfHeight * Aspect), 0.5f + local.y / (2f * halfHeight), local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfHeight = HalfHeight(position.z);
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfHeight * Aspect, (position.y - 0.5f) * 2f * halfHeight, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * PixelWidth, v.y * PixelHeight, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / PixelWidth, position.y / PixelHeight, position.z));
		}

		// The ray starts on the near plane and goes through the screen point.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 viewport = new Vector3(position.x / PixelWidth, position.y / PixelHeight, c_NearClipPlane);
			Vector3 origin = ViewportToWorldPoint(viewport);
			if (isOrthoGraphic) return new Ray(origin, transform.forward);
			viewport.z = 1f;
			return new Ray(origin, (ViewportToWorldPoint(viewport) - transform.position).normalized);
		}
		#endregion

		// No renderer: the target texture is left as it is.
		public void Render() { }
	}
}
