/*
 * Turns a Transform's local scale into vertex positions, so an object keeps its size while its
 * Transform scale goes back to one. AdaptTransformScaleToMesh reads the scale and passes it to
 * ScaleMesh, which fetches the MeshFilter's mesh and moves its first four vertices outward along X
 * and Z; Y is not used. The mesh is only edited in play mode.
 */
using UnityEngine;

namespace JalbeVio.Graphics
{
    public static class MeshScaler
    {
        /// <summary>
        /// Indexes of the four quad corners in the mesh's vertex array; left and right differ in X,
        /// bottom and top differ in Z.
        /// </summary>
        public enum EVertex
        {
            BottomLeft = 0,
            BottomRight,
            TopLeft,
            TopRight,
        }

        /// <summary>
        /// Half the side of a unit quad, so the corners start at plus or minus 0.5.
        /// </summary>
        private const float c_DefaultVertexDecal = 0.5f;

        public static void AdaptTransformScaleToMesh(Transform transform)
        {
            Vector3 scale = transform.localScale;
            if (scale != Vector3.one)
            {
                // The scale is reset to one only in play mode, and ScaleMesh refuses to run
                // outside it, so in edit mode the Transform keeps its scale.
                if (Application.isPlaying)
                    transform.localScale = Vector3.one;
                ScaleMesh(transform, scale);
            }
        }

        public static void ScaleMesh(Transform transform, Vector3 scale)
        {
            if (!Application.isPlaying)
            {
                Logger.Log("Error", "You cannot scale a mesh in edit mode since you need it to be instanciated!");
                return;
            }
            MeshFilter meshFilter = transform.gameObject.GetComponent<MeshFilter>();

            if (meshFilter == null)
            {
                Logger.Log("Error", string.Format("MeshScaler :: ScaleMesh -> {0} has no meshfilter attached", transform.name));
                return;
            }

            // In Unity, reading MeshFilter.mesh gives the filter its own mesh copy, so the shared
            // asset is not edited.
            ScaleMesh(meshFilter.mesh, scale);
        }

        public static void ScaleMesh(Mesh mesh, Vector3 scale)
        {
            mesh.IsValid("MeshScale.ScaleMesh.mesh");
            Vector3[] vertices = mesh.vertices;

            // Example: scale.x = 3 gives coefX = 1, so the left corners go to x = -1.5 and the
            // right corners to 1.5, a quad three units wide, which is plus or minus scale/2.
            float coefX = (scale.x - 1.0f) * c_DefaultVertexDecal;
            float coefZ = (scale.z - 1.0f) * c_DefaultVertexDecal;
            // An axis whose coefficient counts as zero keeps its vertices as they are.
            if (!Matht.MoreOrLessEquals(coefX, 0.0f))
            {
                vertices[(int)EVertex.BottomLeft].x = -(c_DefaultVertexDecal + coefX);
                vertices[(int)EVertex.TopLeft].x = -(c_DefaultVertexDecal + coefX);

                vertices[(int)EVertex.BottomRight].x = c_DefaultVertexDecal + coefX;
                vertices[(int)EVertex.TopRight].x = c_DefaultVertexDecal + coefX;
            }

            if (!Matht.MoreOrLessEquals(coefZ, 0.0f))
            {
                vertices[(int)EVertex.BottomLeft].z = -(c_DefaultVertexDecal + coefZ);
                vertices[(int)EVertex.BottomRight].z = -(c_DefaultVertexDecal + coefZ);

                vertices[(int)EVertex.TopLeft].z = c_DefaultVertexDecal + coefZ;
                vertices[(int)EVertex.TopRight].z = c_DefaultVertexDecal + coefZ;
            }
            mesh.vertices = vertices;
            mesh.RecalculateBounds();
        }
    }
}
