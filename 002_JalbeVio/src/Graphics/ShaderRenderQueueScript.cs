/*
 * A Unity behaviour that gives its renderer a per-object material and applies a stored render
 * queue and color to it at Start. The setters and ChangeMat keep the stored values and the live
 * material in step, so a value set before Start or before a material swap is applied once a
 * material exists.
 */
using UnityEngine;
using JalbeVio;

namespace JalbeVio.Graphics
{
	public class ShaderRenderQueueScript : IxteFen 
	{
		
		// Use this for initialization
		protected override void Start () 
		{	base.Start();
			// Renderer.material hands this renderer its own material instance, so queue and color
			// changes do not reach other objects that share the asset.
			Renderer rend = gameObject.renderer;
			m_Mat = null;
			if (rend) m_Mat = rend.material;
			if (m_Mat)
			{	m_Mat.renderQueue = m_InitialRenderQueue;
				m_Mat.color = m_InitialColor;
			}
				
		}
		
		// Update is called once per frame
		protected override void Update () 
		{	base.Update();
			// An inspector toggle: when it is set, the material's current queue is copied into
			// m_ActualRenderQueue once and the toggle clears itself.
			if (m_ActualizeRenderQueue) {	m_ActualizeRenderQueue = false;		m_ActualRenderQueue = m_Mat.renderQueue;	}
		}
		
		//DIRTY FOR PARTICLES SPAWNING WITH A SPECIFIC RENDERQUEUE
		public void SetRenderQueue(int renderQueue) {	if (m_Mat) m_Mat.renderQueue = renderQueue;		m_InitialRenderQueue = renderQueue;	}
		/// <summary>
		/// Both setters also store the value as the initial one so that Start and ChangeMat reapply
		/// it; called while m_Mat is null, they only store it.
		/// </summary>
		public void SetColor(Color color) {	if (m_Mat) m_Mat.color = color;		m_InitialColor = color;	}
		
		public int m_InitialRenderQueue = 2000;
		[SerializeField] private int m_ActualRenderQueue = 2000;
		
		public Color m_InitialColor = Color.white;
		
		private Material m_Mat; 
		
		[SerializeField] private bool m_ActualizeRenderQueue;
		
		public void ChangeMat(Material mat)
		{
			Renderer renderer = gameObject.renderer;
			renderer.material = mat;
			// Reads renderer.material back so m_Mat is the instance the renderer actually uses,
			// then reapplies the stored color and queue.
			m_Mat = renderer.material;
			if (m_Mat) 
			{
				m_Mat.color = m_InitialColor;
				m_Mat.renderQueue = m_InitialRenderQueue;
			}
		}	

	}
}
