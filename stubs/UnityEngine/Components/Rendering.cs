// Stand-in for the Unity engine: renderers, materials, shaders, lights and the render and quality settings.
// Nothing is drawn: each holds what it is given and answers from it.
using System.Collections.Generic;

namespace UnityEngine
{
	#region Renderers
	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		bool[] m_Instanced = new bool[0];

		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { SetSlot(0, value, false); }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = (Material[])value.Clone(); m_Instanced = new bool[value.Length]; }
		}

		// The renderer's own copy of its first material, made on first use, as the engine does.
		public Material material
		{
			get { return m_Materials.Length > 0 ? Instance(0) : null; }
			set { SetSlot(0, value, false); }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_Materials.Length; ++i) Instance(i);
				return (Material[])m_Materials.Clone();
			}
			set { m_Materials = (Material[])value.Clone(); m_Instanced = new bool[value.Length]; }
		}

		Material Instance(int index)
		{
			if (!m_Instanced[index] && m_Materials[index] != null)
			{
				Material copy = new Material(m_Materials[index]);
				copy.name = m_Materials[index].name + " (Instance)";
				m_Materials[index] = copy;
			}
			m_Instanced[index] = true;
			return m_Materials[index];
		}

		void SetSlot(int index, Material value, bool instanced)
		{
			if (m_Materials.Length <= index)
			{
				System.Array.Resize(ref m_Materials, index + 1);
				System.Array.Resize(ref m_Instanced, index + 1);
			}
			m_Materials[index] = value;
			m_Instanced[index] = instanced;
		}

		// The world box around what the renderer draws: its mesh's box placed by the transform.
		public Bounds bounds { get { return WorldBounds(LocalBounds, transform.localToWorldMatrix); } }

		internal virtual Bounds LocalBounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
			}
		}

		internal static Bounds WorldBounds(Bounds local, Matrix4x4 toWorld)
		{
			Vector3 min = local.min, max = local.max;
			Vector3[] corners = new Vector3[8];
			for (int i = 0; i < 8; ++i)
				corners[i] = toWorld.MultiplyPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z));
			return BoundsOf(corners);
		}

		// The smallest box that holds every point.
		internal static Bounds BoundsOf(Vector3[] points)
		{
			if (points.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
			Vector3 min = points[0], max = points[0];
			foreach (Vector3 p in points)
			{
				min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
				max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}

		// Seen by a live camera: a corner or the centre of its box falls in that camera's view.
		public bool isVisible
		{
			get
			{
				if (!enabled || !gameObject.activeInHierarchy) return false;
				Bounds b = bounds;
				foreach (Camera cam in Camera.allCameras)
				{
					for (int i = 0; i < 9; ++i)
					{
						Vector3 p = i == 8 ? b.center : new Vector3((i & 1) != 0 ? b.max.x : b.min.x, (i & 2) != 0 ? b.max.y : b.min.y, (i & 4) != 0 ? b.max.z : b.min.z);
						Vector3 v = cam.WorldToViewportPoint(p);
						if (v.z > 0f && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f) return true;
					}
				}
				return false;
			}
		}

		internal override Component CloneFor(GameObject owner)
		{
			Renderer copy = (Renderer)base.CloneFor(owner);
			copy.m_Materials = (Material[])m_Materials.Clone();
			copy.m_Instanced = new bool[m_Materials.Length];
			return copy;
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public bool updateWhenOffscreen { get; set; }

		internal override Bounds LocalBounds { get { return sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero); } }
	}

	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[0];
		internal float m_StartWidth = 1f, m_EndWidth = 1f;
		internal Color m_StartColor = Color.white, m_EndColor = Color.white;

		public void SetVertexCount(int count) { System.Array.Resize(ref m_Positions, count); }
		public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
		public void SetWidth(float start, float end) { m_StartWidth = start; m_EndWidth = end; }
		public void SetColors(Color start, Color end) { m_StartColor = start; m_EndColor = end; }

		/// <summary>
		/// The box is built from the positions taken as local points placed by the transform, and
		/// the line's width is left out; Unity's LineRenderer takes its positions in world space by
		/// default and counts the width in its bounds.
		/// </summary>
		internal override Bounds LocalBounds { get { return BoundsOf(m_Positions); } }

		internal override Component CloneFor(GameObject owner)
		{
			LineRenderer copy = (LineRenderer)base.CloneFor(owner);
			copy.m_Positions = (Vector3[])m_Positions.Clone();
			return copy;
		}
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
	}

	public class ClothRenderer : Renderer
	{
		public bool pauseWhenNotVisible { get; set; }
	}
	#endregion

	#region Materials and shaders
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		// Every shader counts as built in: the one of that name, made on first request.
		public static Shader Find(string name)
		{
			Shader shader;
			if (!s_Shaders.TryGetValue(name, out shader) || !shader)
			{
				shader = new Shader();
				shader.name = name;
				s_Shaders[name] = shader;
			}
			return shader;
		}
	}

	public class Material : Object
	{
		// Replaced, not changed in place, so that a copy made by Instantiate keeps its own values.
		Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;

		internal Material() : this(Shader.Find("Diffuse")) { }

		// A new material starts with the main colour, white, as the built-in shaders do.
		public Material(Shader shader)
		{
			this.shader = shader;
			m_Colors["_Color"] = Color.white;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			renderQueue = source.renderQueue;
			m_Floats = new Dictionary<string, float>(source.m_Floats);
			m_Colors = new Dictionary<string, Color>(source.m_Colors);
			m_Textures = new Dictionary<string, Texture>(source.m_Textures);
			m_Offsets = new Dictionary<string, Vector2>(source.m_Offsets);
			m_Scales = new Dictionary<string, Vector2>(source.m_Scales);
		}

		// A material from shader source: the shader is the one that the source names.
		public Material(string contents)
		{
			string shaderName = contents;
			int open = contents.IndexOf('"');
			int close = open < 0 ? -1 : contents.IndexOf('"', open + 1);
			if (close > open) shaderName = contents.Substring(open + 1, close - open - 1);
			shader = Shader.Find(shaderName);
			m_Colors["_Color"] = Color.white;
		}

		static Dictionary<string, T> With<T>(Dictionary<string, T> table, string key, T value)
		{
			Dictionary<string, T> copy = new Dictionary<string, T>(table);
			copy[key] = value;
			return copy;
		}

		static T Get<T>(Dictionary<string, T> table, string key, T fallback)
		{
			T value;
			return table.TryGetValue(key, out value) ? value : fallback;
		}

		/// <summary>
		/// Only a name given a float, colour or texture on this material counts here, so a shader
		/// property that was never set gives false; Unity instead asks whether the material's
		/// shader declares the property.
		/// </summary>
		public bool HasProperty(string propertyName)
		{
			return m_Floats.ContainsKey(propertyName) || m_Colors.ContainsKey(propertyName) || m_Textures.ContainsKey(propertyName);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return Get(m_Textures, "_MainTex", null); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return Get(m_Offsets, "_MainTex", Vector2.zero); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return Get(m_Scales, "_MainTex", Vector2.one); } set { SetTextureScale("_MainTex", value); } }

		public Color GetColor(string propertyName) { return Get(m_Colors, propertyName, Color.white); }
		public void SetColor(string propertyName, Color color) { m_Colors = With(m_Colors, propertyName, color); }
		public float GetFloat(string propertyName) { return Get(m_Floats, propertyName, 0f); }
		public void SetFloat(string propertyName, float value) { m_Floats = With(m_Floats, propertyName, value); }
		public void SetTexture(string propertyName, Texture texture) { m_Textures = With(m_Textures, propertyName, texture); }
		public Vector2 GetTextureOffset(string propertyName) { return Get(m_Offsets, propertyName, Vector2.zero); }
		public void SetTextureOffset(string propertyName, Vector2 offset) { m_Offsets = With(m_Offsets, propertyName, offset); }
		public void SetTextureScale(string propertyName, Vector2 scale) { m_Scales = With(m_Scales, propertyName, scale); }

		// No renderer: there is no pass to activate.
		public bool SetPass(int pass) { return true; }
	}
	#endregion

	#region Lights and settings
	public class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
		public LightShadows shadows { get; set; } = LightShadows.None;
	}

	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogDensity { get; set; } = 0.01f;
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	// The quality levels of a default project: Fastest, Fast, Simple, Good, Beautiful, Fantastic.
	public static class QualitySettings
	{
		const int c_LevelCount = 6;
		static int s_Level = 3;

		public static int antiAliasing { get; set; }
		public static int vSyncCount { get; set; } = 1;

		public static int GetQualityLevel() { return s_Level; }
		public static void SetQualityLevel(int index) { s_Level = Mathf.Clamp(index, 0, c_LevelCount - 1); }
	}

	// Immediate-mode drawing: there is no renderer, so the calls draw nothing.
	public static class GL
	{
		public const int LINES = 1;

		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void Vertex3(float x, float y, float z) { }
	}
	#endregion
}
