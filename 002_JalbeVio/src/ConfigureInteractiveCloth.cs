/*
 * Turns a plain mesh object into an interactive cloth during its first physics step. It hides the
 * existing renderer and adds InteractiveCloth and ClothRenderer components that reuse the object's
 * shared mesh and material, with fixed cloth settings. It then attaches the cloth to each direct
 * child that has a collider. ConfigureGameObject must run first, because
 * AttachCollidersToInteractionCloth looks up the cloth component it adds.
 */
using UnityEngine;

namespace JalbeVio
{
public class ConfigureInteractiveCloth : IxteFen 
{
	public bool m_Tearable;
	public bool m_TwoWayInteraction;
	
	protected override void FixedUpdate()
	{
		base.FixedUpdate();
		ConfigureGameObject();
		AttachCollidersToInteractionCloth();
		// Removing the component after one pass stops later physics steps from adding a second
		// cloth and renderer.
		DestroyImmediate(this);
	}
	private void ConfigureGameObject()
	{
		Mesh sharedMesh 				= null;
		Material sharedMat				= null;
		MeshFilter meshFilter 	= gameObject.GetComponent<MeshFilter>();

		if(meshFilter != null)
		{
			sharedMesh = meshFilter.sharedMesh;
		}
		if(gameObject.renderer != null)
		{
			sharedMat = gameObject.renderer.sharedMaterial;
			gameObject.renderer.enabled = false;
		}
		
		InteractiveCloth cloth 			= gameObject.AddComponent<InteractiveCloth>();
		ClothRenderer renderer 			= gameObject.AddComponent<ClothRenderer>();

		
		if(sharedMesh != null)
		{
			cloth.mesh = sharedMesh;
		}
		
		cloth.useGravity				= true;
		cloth.friction					= 0.5f;
		cloth.collisionResponse			= 0.05f;
        cloth.attachmentResponse		= 0.2f;
		
		if(sharedMat != null)
		{
			renderer.material = sharedMat;
		}
        renderer.pauseWhenNotVisible = true;
	}
	private void AttachCollidersToInteractionCloth()
	{
		InteractiveCloth cloth 	= gameObject.GetComponent<InteractiveCloth>();
		
		if(cloth != null)
		{
			int i;
			Transform t = transform;
			
			for(i = 0; i < t.childCount; ++i)
			{
				Transform child = t.GetChild(i);
				
				if(child.collider != null)
				{
					cloth.AttachToCollider(child.collider, m_Tearable, m_TwoWayInteraction);
				}
			}
		}
	}
}
}
