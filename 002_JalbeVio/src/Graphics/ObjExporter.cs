/*
 * Serializes a Unity mesh into Wavefront OBJ text and can write that text to a file. The public
 * overloads take a MeshFilter or a SkinnedMeshRenderer, read its shared mesh, shared materials and
 * name, and pass them to one of two private builders. Both builders emit the same layout: a group
 * line, then vertex positions, normals and texture coordinates, then one material block of faces
 * per submesh. The skinned builder also moves each vertex and normal through a bone's world
 * matrix.
 */
using System.Text;
using System.IO;
using System.Globalization;
using UnityEngine;

namespace JalbeVio.Graphics
{
	/// <summary>
	/// Script used to export meshes into .obj files from the Editor.
	/// </summary>
	public static class ObjExporter
	{

		public static string MeshToString(MeshFilter mf)
		{
			return MeshToString(mf.sharedMesh, mf.renderer.sharedMaterials, mf.name);
		}

		public static string MeshToString(SkinnedMeshRenderer smr)
		{
			return MeshToString(smr, smr.sharedMesh, smr.sharedMaterials, smr.name);
		}

		public static void MeshToFile(MeshFilter mf, string filename)
		{
			// The StreamWriter replaces any existing file, and disposing it at the end of the
			// using block flushes the text.
			using (StreamWriter sw = new StreamWriter(filename)) 
			{
				sw.Write(MeshToString(mf));
			}
		}

		public static void MeshToFile(SkinnedMeshRenderer smr, string filename)
		{
			using (StreamWriter sw = new StreamWriter(filename)) 
			{
				sw.Write(MeshToString(smr));
			}
		}

		private static string MeshToString(Mesh m, Material[] mats, string name)
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append("g ").Append(name).Append("\n");
			
			if (m.vertices != null)
			{
				foreach (Vector3 vertexPos in m.vertices)
				{
					// Positions are written in mesh local space; invariant culture keeps the
					// decimal separator a dot whatever the machine locale.
					sb.Append(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}\n", vertexPos.x, vertexPos.y, vertexPos.z));
				}
				
				sb.Append("\n");
			}

			if (m.normals != null)
			{
				foreach (Vector3 normal in m.normals)
				{
					sb.Append(string.Format(CultureInfo.InvariantCulture, "vn {0} {1} {2}\n", normal.x, normal.y, normal.z));
				}
				
				sb.Append("\n");
			}

			if (m.uv != null)
			{
				foreach (Vector2 uv in m.uv)
				{
					// The Vector2 widens to a Vector3 with zero z, and only x and y are written.
					Vector3 uV = uv;
					sb.Append(string.Format(CultureInfo.InvariantCulture, "vt {0} {1}\n", uV.x, uV.y));
				}
			}

			for (int materialIndex = 0; materialIndex < m.subMeshCount; ++materialIndex)
			{
				sb.Append("\n");
				// Requires mats to hold at least subMeshCount entries, one per submesh index.
				sb.Append("usemtl ").Append(mats[materialIndex].name).Append("\n");
				sb.Append("usemap ").Append(mats[materialIndex].name).Append("\n");

				int[] triangles = m.GetTriangles(materialIndex);

				for (int trianglesIndex = 0; trianglesIndex < triangles.Length; trianglesIndex += 3)
				{
					// OBJ indices are one-based, and the same index addresses position, texture
					// and normal: triangle 0,1,2 becomes "f 1/1/1 2/2/2 3/3/3".
					sb.Append(string.Format("f {0}/{0}/{0} {1}/{1}/{1} {2}/{2}/{2}\n", triangles[trianglesIndex] + 1, triangles[trianglesIndex + 1] + 1, triangles[trianglesIndex + 2] + 1));
				}
			}
			
			return sb.ToString();
		}

		private static string MeshToString(SkinnedMeshRenderer smr, Mesh m, Material[] mats, string name)
		{
			StringBuilder stringBuilder = new StringBuilder();
			
			stringBuilder.Append("g ").Append(name).Append("\n");

			if (m.vertices != null)
			{
				for (int i = 0; i < m.vertices.Length; i++)
				{
					// Only the first bone influence of each vertex is applied, so boneWeights must
					// be as long as vertices.
					Matrix4x4 localToWorldMatrix = smr.bones[m.boneWeights[i].boneIndex0].localToWorldMatrix;

					Vector3 vertexPos = localToWorldMatrix.MultiplyPoint(m.vertices[i]);

					// Components are written in z, y, x order, unlike the MeshFilter path.
					stringBuilder.Append(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}\n", vertexPos.z, vertexPos.y, vertexPos.x));
				}
				
				stringBuilder.Append("\n");
			}
			
			if (m.normals != null)
			{
				for (int i = 0; i < m.normals.Length; i++)
				{
					// MultiplyVector ignores the bone's translation; normals use the same index i
					// into boneWeights.
					Vector3 normal = smr.bones[m.boneWeights[i].boneIndex0].localToWorldMatrix.MultiplyVector(m.normals[i]);

					stringBuilder.Append(string.Format(CultureInfo.InvariantCulture, "vn {0} {1} {2}\n", normal.z, normal.y, normal.x));
				}
				
				stringBuilder.Append("\n");
			}

			if (m.uv != null)
			{
				foreach (Vector3 uv in m.uv)
				{
					Vector3 uV = uv;
					stringBuilder.Append(string.Format(CultureInfo.InvariantCulture, "vt {0} {1}\n", uV.x, uV.y));
				}
			}

			for (int materialIndex = 0; materialIndex < m.subMeshCount; ++materialIndex)
			{
				stringBuilder.Append("\n");
				stringBuilder.Append("usemtl ").Append(mats[materialIndex].name).Append("\n");
				stringBuilder.Append("usemap ").Append(mats[materialIndex].name).Append("\n");

				int[] triangles = m.GetTriangles(materialIndex);
				
				for (int trianglesIndex = 0; trianglesIndex < triangles.Length; trianglesIndex += 3)
				{
					stringBuilder.Append(string.Format("f {0}/{0}/{0} {1}/{1}/{1} {2}/{2}/{2}\n", triangles[trianglesIndex] + 1, triangles[trianglesIndex + 1] + 1, triangles[trianglesIndex + 2] + 1));
				}
			}
			
			return stringBuilder.ToString();
		}
		
	} // Class ObjExporter
} // Namespace JalbeVio.Graphics
