/*
 * Merges the meshes of registered MeshFilters into one mesh drawn by a SkinnedMeshRenderer that is
 * added to this game object, with each source mesh following its own bone. AddMeshFilter keeps a
 * vertex budget and queues a refresh. Update then runs MergeMeshes once per pending request.
 * MergeMeshes first rebuilds the list of active filters, then counts, allocates and copies their
 * triangles, vertices, normals and UVs into shared arrays. Initialize must run before merging,
 * since it creates the mesh and the renderer; Start calls it, and so do the MergedMeshesCount and
 * MeshRenderer getters.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace JalbeVio
{
    public class MeshMerger : IxteFen
    {
        /// <summary>
        /// Lower values take priority in AskForRefresh, so MeshFilters (0) overrides None (1) and
        /// is never downgraded by a later None request.
        /// </summary>
        public enum ERefresh
        {
            MeshFilters = 0,
            None,
        }

        // **************************************************************************************************** //
        // MEMBERS                                                                                              //
        // **************************************************************************************************** //
        #region Private members
        private const string c_Tag = "MeshMerger";
        /// <summary>
        /// AddMeshFilter accepts a mesh only while the running total stays strictly below this
        /// value: with 64000 counted, a 1000-vertex mesh is refused because 65000 is not below
        /// 65000.
        /// </summary>
        private const int c_VertexLimit = 65000;
        #endregion

        /// <summary>
        /// Every filter accepted by AddMeshFilter; m_ActiveMeshFilters is the subset rebuilt from
        /// it on refresh, holding only live filters on active objects.
        /// </summary>
        private List<MeshFilter> m_MeshFilters = new List<MeshFilter>();
        private List<MeshFilter> m_ActiveMeshFilters = new List<MeshFilter>();
        private bool m_IsStatic; // to show/hide members from inspector panel
        private bool m_IsInitialized; // to show/hide members from inspector panel
        /// <summary>
        /// Pending refresh request; Update consumes it and resets it to None after merging.
        /// </summary>
        private ERefresh m_Refresh = ERefresh.None; // to know what we should refresh 

        /// <summary>
        /// Created in Initialize; its sharedMesh is m_MergedMesh, and its bones are set on each
        /// merge.
        /// </summary>
        protected SkinnedMeshRenderer m_MeshRenderer;
        private Mesh m_MergedMesh;
        /// <summary>
        /// Taken from the renderer of the first filter added after it was last null; the merged
        /// mesh is drawn with this single material.
        /// </summary>
        protected Material m_MeshMaterial;
        /// <summary>
        /// Sum of sharedMesh vertex counts of accepted filters; AddMeshFilter adds to it and
        /// RemoveMeshFilter subtracts from it.
        /// </summary>
        private int m_VertexCount;
        /// <summary>
        /// Number of meshes actually copied by the last merge, which can be smaller than the filter
        /// count when filters are inactive or share a "root:" mesh name.
        /// </summary>
        private int m_MergedMeshesCount;

        protected override void Start()
        {
            base.Start();
            // Creates the renderer and mesh without merging; a refresh queued by AddMeshFilter is
            // merged by the next Update.
            Initialize(false);
        }

        protected override void Update()
        {
            base.Update();
            // MergeMeshes can return early when the renderer, mesh or material is missing, yet the
            // request is still reset below, so a new AskForRefresh is needed to merge later.
            if (m_Refresh != ERefresh.None)
            {
                Logger.Log(c_Tag, gameObject.name + ": MergeMeshes - " + m_Refresh);

                MergeMeshes();
                m_Refresh = ERefresh.None;
            }
        }

        public void AskForRefresh(ERefresh resfreshType)
        {
            // Keeps the smaller enum value, so a pending MeshFilters request survives any later
            // call.
            if ((int)m_Refresh > (int)resfreshType)
                m_Refresh = resfreshType;
        }

        public void Clear()
        {
            m_MeshMaterial = null;
            m_MergedMesh.Clear();
            m_MeshFilters.Clear();
            m_ActiveMeshFilters.Clear();
            m_VertexCount = 0;
        }

        /// <summary>
        /// Check if we have room for adding meshes and can add it
        /// </summary> 
        public bool AddMeshFilter(MeshFilter mf)
        {
            // check referenced meshes
            if (m_MeshFilters.Contains(mf))
                return true;

            // The budget is checked against sharedMesh.
            if (m_VertexCount + mf.sharedMesh.vertices.Length < c_VertexLimit)
            {
                // The budget counts sharedMesh vertices, while MergeMeshes counts the vertices of
                // mf.mesh.
                m_VertexCount += mf.sharedMesh.vertices.Length;
                m_MeshFilters.Add(mf);
                if (m_MeshMaterial == null)
                    m_MeshMaterial = mf.renderer.sharedMaterial;
                // The merge is deferred to Update, so several additions in one frame cause a
                // single rebuild.
                AskForRefresh(ERefresh.MeshFilters);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Remove a meshfilter from the merging list.
        /// </summary>
        public void RemoveMeshFilter(MeshFilter mf)
        {
            // The vertex count is only reduced for a filter that was in the list and still has a
            // mesh. No refresh is requested here, so the merged mesh keeps the removed geometry
            // until another refresh runs.
            if (m_MeshFilters.Remove(mf) && mf != null && mf.sharedMesh != null)
                m_VertexCount -= mf.sharedMesh.vertices.Length;
        }

        #region Setters - Getters
        /// <summary>
        /// (show/hide attribute in inspector) Is the merger of static type?
        /// </summary>
        public bool IsStatic
        {
            get {return m_IsStatic; }
            set { m_IsStatic = value; }
        }

        /// <summary>
        /// (show/hide attribute in inspector) Is the mesh merged and its renderer initialized?
        /// </summary>
        public bool IsInitialized
        {
            get { return m_IsInitialized; }
        }

        /// <summary>
        /// (show/hide attribute in inspector) Give the number of meshes merged by this class. 
        /// </summary>
        public int MergedMeshesCount
        {
            get
            {
                // Passing true runs Update, so a pending merge happens before the count is read.
                Initialize(true);
                return m_MergedMeshesCount;
            }
        }

        /// <summary>
        /// (show/hide attribute in inspector) Give the number of vertexes to be processed by this class ( max value:65000).
        /// </summary>
        public int VertexCount
        {
            get { return m_VertexCount; }
        }

        /// <summary>
        /// Get the meshrenderer of the mesh.
        /// </summary>
        public SkinnedMeshRenderer MeshRenderer
        {
            get
            {
                // Ensures the renderer exists and any pending merge is applied before it is
                // returned.
                Initialize(true);
                return m_MeshRenderer;
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Setup runs once, guarded by m_IsInitialized. Passing true also runs Update, which merges
        /// only if a refresh is pending.
        /// </summary>
        private void Initialize(bool merge)
        {
            if (!m_IsInitialized)
            {
                m_IsInitialized = true;
                m_MergedMesh = new Mesh();
                // Adds a new SkinnedMeshRenderer component, which is why this setup must not run
                // twice on the same object.
                m_MeshRenderer = gameObject.AddComponent<SkinnedMeshRenderer>();
                m_MeshRenderer.castShadows = false;
                m_MeshRenderer.receiveShadows = false;
                // Keeps skinning bounds updated even when the object is off screen.
                m_MeshRenderer.updateWhenOffscreen = true; 
                m_MeshRenderer.sharedMesh = m_MergedMesh;
            }
            if (merge)
            {
                Update();
            }
        }
        
        /// <summary>
        /// Remove all elements that has been deactivated
        /// </summary>
        private void ResfreshActiveMeshFilters()
        {
            // Rebuilt from scratch, so filters that were deactivated or destroyed since the last
            // merge drop out.
            m_ActiveMeshFilters.Clear();
            for (int mfIndex = 0; mfIndex < m_MeshFilters.Count; ++mfIndex)
            {
                MeshFilter mesh = m_MeshFilters[mfIndex];
                // The implicit bool conversion of a Unity object is false for destroyed filters.
                // activeSelf checks only the object's own flag, not its parents'.
                if (mesh != false && mesh.gameObject.activeSelf == true)
                {
                    m_ActiveMeshFilters.Add(mesh);
                }
            }
        }

        private void MergeMeshes()
        {
            // Without a renderer, a mesh or a material from a filter, nothing is merged and the
            // previous merged mesh stays as it was.
            if (m_MeshRenderer == null
                || m_MergedMesh == null
                || m_MeshMaterial == null )
                return;

            List<String> namesExplored = new List<String>();
            List<Transform> meshesTransform = new List<Transform>();
            List<MeshFilter> drawedMeshRenderers = new List<MeshFilter>();
            int vertexCount = 0;
            int normalCount = 0;
            int indicesCount = 0;
            int uvCount = 0;

            int[] indices = null;
            Vector3[] vertices = null;
            Vector3[] normals = null;
            Vector2[] uv = null;
            Transform[] bones = null;
            Matrix4x4[] bindPoses = null;
            BoneWeight[] weights = null;

            // increment vars
            int vertexIncer = 0;
            int normalIncer = 0;
            int indicesIncer = 0;
            int uvIncer = 0;
            int boneIncer = 0;

            // Runs while m_Refresh still holds the request, because Update resets it only after
            // MergeMeshes returns.
            Refresh();

            m_MergedMeshesCount = 0;

            // count totals
            for (int mfIndex = 0; mfIndex < m_ActiveMeshFilters.Count; ++mfIndex)
            {
                MeshFilter mf = m_ActiveMeshFilters[mfIndex];
                // A mesh whose name contains "root:" is merged once per name. Later filters with
                // the same name are skipped entirely, and the merged copy is bound to this
                // merger's transform instead of the filter's.
                if (mf.sharedMesh.name.Contains("root:"))
                {
                    if (namesExplored.Contains(mf.sharedMesh.name))
                        continue;

                    namesExplored.Add(mf.sharedMesh.name);
                    meshesTransform.Add(transform);
                }
                else
                    meshesTransform.Add(mf.transform);

                // Each counted filter adds one entry to meshesTransform and to
                // drawedMeshRenderers, so index i matches in both lists in the copy loop.
                indicesCount		+= mf.mesh.triangles.Length;
                vertexCount			+= mf.mesh.vertices.Length;
                normalCount			+= mf.mesh.normals.Length;
                uvCount				+= mf.mesh.uv.Length;
                m_MergedMeshesCount++;
                drawedMeshRenderers.Add(mf);
            }
            namesExplored.Clear();

            // allocate arrays
            indices = new int[indicesCount];
            vertices = new Vector3[vertexCount];
            // Normals, UVs and weights are sized by the vertex count so that they line up with the
            // vertices one to one.
            normals = new Vector3[vertexCount];
            uv = new Vector2[vertexCount];
            bones = new Transform[m_MergedMeshesCount];
            bindPoses = new Matrix4x4[m_MergedMeshesCount];
            weights = new BoneWeight[vertexCount];

            for (int i = 0; i < drawedMeshRenderers.Count; i++)
            {
                MeshFilter mf = drawedMeshRenderers[i];

                int[] meshIndices = mf.mesh.triangles;
                // Triangle indices are offset by the vertices already copied: if the first mesh
                // has 4 vertices, index 0 of the second mesh becomes 4.
                for (int ind = 0; ind < meshIndices.Length; ++ind)
                    indices[indicesIncer++] = meshIndices[ind] + vertexIncer;

                Vector3[] meshVerts = mf.mesh.vertices;
                for (int ind = 0; ind < meshVerts.Length; ++ind)
                {
                    // Every vertex gets full weight on one bone, whose index equals the position
                    // of its source mesh, so each piece moves rigidly with its transform.
                    weights[vertexIncer].weight0 = 1;
                    weights[vertexIncer].boneIndex0 = boneIncer;
                    vertices[vertexIncer++] = meshVerts[ind];
                }

                // Normals and UVs use their own counters, realigned with the vertices after each
                // mesh, so a mesh without normals or UVs leaves zeros for its vertices.
                Vector3[] meshNormals = mf.mesh.normals;
                for (int ind = 0; ind < meshNormals.Length; ++ind)
                    normals[normalIncer++] = meshNormals[ind];
                normalIncer = vertexIncer;

                Vector2[] meshUVs = mf.mesh.uv;
                for (int u = 0; u < meshUVs.Length; ++u)
                    uv[uvIncer++] = meshUVs[u];
                uvIncer = vertexIncer;

                // Identity bind poses mean the vertices are taken as already in each bone's local
                // space.
                bones[boneIncer] = meshesTransform[i];
                bindPoses[boneIncer] = Matrix4x4.identity;
                ++boneIncer;
            }

            Debug.Log("verts.Length: " + vertices.Length + " - " + this.name);

            // set mesh attributes
            m_MergedMesh.Clear();
            // The mesh is cleared before the new arrays are assigned, so old triangle indices
            // never refer past a shorter vertex array.
            m_MergedMesh.name = gameObject.name;
            m_MergedMesh.vertices    = vertices;
            m_MergedMesh.normals     = normals;
            m_MergedMesh.uv          = uv;
            m_MergedMesh.triangles   = indices;
            m_MergedMesh.boneWeights = weights;
            m_MergedMesh.bindposes   = bindPoses;

            // set sharedMesh of the smr
            m_MeshRenderer.sharedMesh = m_MergedMesh;

            // set bones on smr, clear and set material
            m_MeshRenderer.bones = bones;
            // All merged pieces share one material.
            m_MeshRenderer.sharedMaterial = m_MeshMaterial;
        }
        #endregion
        protected virtual void Refresh()
        {
            // Rebuilds the active list only for a MeshFilters request; subclasses can override
            // this to add other refresh work.
            if (m_Refresh == ERefresh.MeshFilters)
                ResfreshActiveMeshFilters();
        }
    }
}
