/*
 * Keeps a flat shadow object under this object. Start instantiates a shadow prefab, makes it a
 * child and places it at the collider's center. Each LateUpdate puts it back on the parent, turns
 * its up axis to world up, pins it just above height 0, and sets its X and Z scale to m_Radius.
 * The shadow is hidden while m_IsVisible is false or the parent is below y = -0.30.
 */
using UnityEngine;
using JalbeVio;

public class BlobShadow : IxteFen
{
	public  float        m_Radius    = 1.0f;
	public  bool         m_IsVisible = true;
	private const float  c_FloorSeparation = 0.025f;

	private GameObject   m_ShadowGO;
	private Vector3      m_Scale= Vector3.one;    
    
	#region Behaviour Daemons
	protected override void   Start()
	{ 
		CreateShadowGO();
	}

	protected override void   LateUpdate()
	{
		if(m_ShadowGO != null)
		{
			if(!m_IsVisible || m_ShadowGO.transform.parent.position.y<-0.30f)
			{
				m_ShadowGO.renderer.enabled = false;
                return;
			}

			m_ShadowGO.transform.localPosition = Vector3.zero;
			m_ShadowGO.transform.up            = Vector3.up;

			Vector3 newPos = m_ShadowGO.transform.position;
            newPos.y = c_FloorSeparation;
			m_ShadowGO.transform.position = newPos;

			// Y keeps the prefab's own scale, and only X and Z take m_Radius.
			m_Scale = m_ShadowGO.transform.localScale;
			m_Scale.x = m_Radius;
			m_Scale.z = m_Radius;
			m_ShadowGO.transform.localScale = m_Scale;
            m_ShadowGO.renderer.enabled = true;
        }
	}
	#endregion

	#region Auxiliary methods
	private void CreateShadowGO()
	{
		m_ShadowGO           = Instantiate(Resources.Load("Prefabs/Gameplay/Fx/BlobShadow")) as GameObject;
		m_ShadowGO.name      = "BlobShadow";
		m_ShadowGO.transform.parent   = transform;
		m_ShadowGO.transform.position = gameObject.collider.bounds.center;
		m_ShadowGO.transform.rotation = transform.rotation;
	}
	#endregion
}
