/*
 * Scales and offsets a mesh's current UVs into the rectangle uvPos/uvSize in one pass, without
 * undoing earlier calls, so repeated calls compound. A non-skinned mesh is fetched through
 * MeshFilter only when running in the Windows or macOS editor; elsewhere it is not found and a
 * message is logged.
 */
using UnityEngine;

namespace JalbeVio.Graphics
{
	public class ModifyUVForTk2DAtlas : IxteFen
	{
		public void ModifyUV(Vector2 uvPos, Vector2 uvSize)
		{
			Mesh _Mesh = null;
			if(renderer.GetType() == typeof(SkinnedMeshRenderer))
			{
				_Mesh = (renderer as SkinnedMeshRenderer).sharedMesh;
			}
			else if(Application.platform == RuntimePlatform.WindowsEditor
				|| Application.platform == RuntimePlatform.OSXEditor)
			{
				if(!Application.isPlaying)
				{
					_Mesh =	GetComponent<MeshFilter>().sharedMesh;
				} else {
					_Mesh =	GetComponent<MeshFilter>().mesh;
				}
			}
			
			if(_Mesh == null)
			{
				Logger.LogRed("Mesh not found on " + name);
				return;
			}
			
			Vector2[] _UVs = _Mesh.uv;
			for (int i = 0; i < _UVs.Length; ++i)
			{
				_UVs[i] = uvPos + new Vector2(_UVs[i].x * uvSize.x, _UVs[i].y * uvSize.y);
			}
			_Mesh.uv = _UVs;
		}
	}
}
