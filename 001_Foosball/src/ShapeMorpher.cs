/*
 * Clones the renderer's shared mesh in Start, so that vertex writes go to the copy rather than the
 * asset. It then checks the From and To meshes against the copy's vertex count and caches their
 * vertices. LateUpdate computes a 0 to 1 value from the sine of time each frame and passes it to
 * MorphShape, which assigns the m_Vertices buffer to the cloned mesh.
 */
using System;
using UnityEngine;
using JalbeVio;
using Object = UnityEngine.Object;

public class ShapeMorpher : IxteFen
{
    public SkinnedMeshRenderer m_ToModify;
    public Mesh m_From;
    public Mesh m_To;
    private Vector3[] m_FromVertices;
    private Vector3[] m_ToVertices;
    private Vector3[] m_Vertices;
    private int m_VertexCount;
    bool m_IsValid = true;
    
    protected override void Start()
    {
        base.Start();
        // Any missing reference clears m_IsValid and leaves Start before the mesh is cloned, so
        // LateUpdate does nothing.
        if (!m_ToModify.IsValid("ShapeMorpher: ToModify is null"))
        {
            m_IsValid = false;
            return;
        }
        if (!m_From.IsValid("ShapeMorpher: From is null"))
        {
            m_IsValid = false;
            return;
        }
        if (!m_To.IsValid("ShapeMorpher: To is null"))
        {
            m_IsValid = false;
            return;
        }
        // After this, sharedMesh refers to the private copy, and every later vertex write lands
        // there.
        m_ToModify.sharedMesh = (Mesh)Mesh.Instantiate(m_ToModify.sharedMesh);
        m_VertexCount = m_ToModify.sharedMesh.vertices.Length;
        m_Vertices = new Vector3[m_VertexCount];
        m_IsValid &= Scene.CheckAssertion(m_From.vertexCount == m_VertexCount, "ShapeMorpher: From is invalid: " + m_From.vertexCount + " / " + m_VertexCount);
        m_IsValid &= Scene.CheckAssertion(m_To.vertexCount == m_VertexCount, "ShapeMorpher: To is invalid: " + m_To.vertexCount + " / " + m_VertexCount);

        m_FromVertices = m_From.vertices;
        m_ToVertices = m_To.vertices;

        // Reaching here sets m_IsValid to true whatever the two assertions returned. m_VertexCount
        // becomes the smallest of the three vertex arrays: 500, 480 and 500 give 480.
        if (m_To != null && m_From != null)
        {
            m_VertexCount = Mathf.Min(m_FromVertices.Length, m_ToVertices.Length);
            m_VertexCount = Mathf.Min(m_VertexCount, m_Vertices.Length);
            m_IsValid = true;
        }
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
        if (m_IsValid)
        {
            // Sine mapped into 0 to 1: 0.5 at time 0, 1 at pi/2 seconds, 0 at 3pi/2, repeating
            // every 2pi seconds.
            float t = Mathf.Sin(Time.time) * 0.5f + 0.5f;
            MorphShape(t);
        }
    }

    void MorphShape(float t)
    {
        m_ToModify.sharedMesh.vertices = m_Vertices;
    }

}
