// Stand-in for the Unity engine: meshes (vertex, normal, uv, colour, skin and triangle arrays, sub-meshes,
// bounds) and the mesh filter that holds one.
namespace UnityEngine
{
	public struct BoneWeight
	{
		public int boneIndex0 { get; set; }
		public float weight0 { get; set; }
	}

	// Arrays are handed out and taken in as copies, as the engine does, and never changed in place.
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector2[] m_Uv = new Vector2[0];
		Vector2[] m_Uv2 = new Vector2[0];
		Color[] m_Colors = new Color[0];
		BoneWeight[] m_BoneWeights = new BoneWeight[0];
		Matrix4x4[] m_Bindposes = new Matrix4x4[0];
		int[][] m_SubMeshes = { new int[0] };

		public Mesh() { }

		public Bounds bounds { get; set; }
		public int vertexCount { get { return m_Vertices.Length; } }

		public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = Checked(value, m_Normals); } }
		public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = Checked(value, m_Uv); } }
		public Vector2[] uv2 { get { return (Vector2[])m_Uv2.Clone(); } set { m_Uv2 = Checked(value, m_Uv2); } }
		public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = Checked(value, m_Colors); } }
		public BoneWeight[] boneWeights { get { return (BoneWeight[])m_BoneWeights.Clone(); } set { m_BoneWeights = Checked(value, m_BoneWeights); } }
		public Matrix4x4[] bindposes { get { return (Matrix4x4[])m_Bindposes.Clone(); } set { m_Bindposes = (Matrix4x4[])value.Clone(); } }

		// A per-vertex array must match the vertex count (or be empty), else the engine refuses it.
		T[] Checked<T>(T[] value, T[] current)
		{
			if (value.Length != 0 && value.Length != m_Vertices.Length)
			{
				Debug.LogError("Mesh: the supplied array needs to be the same size as the Mesh.vertices array.");
				return current;
			}
			return (T[])value.Clone();
		}

		public int subMeshCount
		{
			get { return m_SubMeshes.Length; }
			set
			{
				int[][] resized = new int[value][];
				for (int i = 0; i < value; ++i) resized[i] = i < m_SubMeshes.Length ? m_SubMeshes[i] : new int[0];
				m_SubMeshes = resized;
			}
		}

		// Every sub-mesh's triangles in one list; setting it leaves a single sub-mesh.
		public int[] triangles
		{
			get
			{
				int count = 0;
				foreach (int[] s in m_SubMeshes) count += s.Length;
				int[] all = new int[count];
				count = 0;
				foreach (int[] s in m_SubMeshes) { s.CopyTo(all, count); count += s.Length; }
				return all;
			}
			set
			{
				if (!IndicesValid(value)) return;
				m_SubMeshes = new int[][] { (int[])value.Clone() };
				RecalculateBounds();
			}
		}

		public int[] GetTriangles(int submesh) { return (int[])m_SubMeshes[submesh].Clone(); }

		bool IndicesValid(int[] indices)
		{
			foreach (int i in indices)
			{
				if (i < 0 || i >= m_Vertices.Length)
				{
					Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
					return false;
				}
			}
			return true;
		}

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Uv = new Vector2[0];
			m_Uv2 = new Vector2[0];
			m_Colors = new Color[0];
			m_BoneWeights = new BoneWeight[0];
			m_SubMeshes = new int[][] { new int[0] };
			bounds = new Bounds();
		}

		public void RecalculateBounds() { bounds = Renderer.BoundsOf(m_Vertices); }
	}

	public class MeshFilter : Component
	{
		bool m_Instanced;
		Mesh m_Mesh;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_Instanced = false; } }

		// The filter's own copy of its mesh (a new one if it has none), made on first use, as the engine does.
		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null) m_Mesh = new Mesh();
				else if (!m_Instanced)
				{
					Mesh copy = (Mesh)Instantiate(m_Mesh);
					copy.name = m_Mesh.name + " Instance";
					m_Mesh = copy;
				}
				m_Instanced = true;
				return m_Mesh;
			}
			set { m_Mesh = value; m_Instanced = false; }
		}

		internal override Component CloneFor(GameObject owner)
		{
			MeshFilter copy = (MeshFilter)base.CloneFor(owner);
			copy.m_Instanced = false;
			return copy;
		}
	}
}
