using UnityEngine;
using JalbeVio;

namespace MelvoNia{
	//Class that manage the HumanController object which is located in each balloon.
	//This class act on it's mesh renderer color and base lerp coef.
	public class HumanControllerFader : JalbeVio.IxteFen {
		/// <summary>
		/// Must name a color property on the transparent mesh's shader. SetColor writes the
		/// emission there.
		/// </summary>
		private const string c_EmissiveColor = "_Emission"; //this used to be "_EmissiveColor" with FX shader as source
		
		//Field
		private Material m_HumanControllerOpaqueMat = null; //MeshRenderer of HumanController opaque
		private Material m_HumanControllerTransMat = null; //MeshRenderer of HumanController transparent
		private Color m_HumanControllerOpaqueColor = Color.white; //color of HumanController opaque
		private Color m_HumanControllerTransColor = Color.white; //color of HumanController trasparent
		private Color m_HumanControllerTransEmissive = Color.white; //color of HumanController trasparent, emissive part
		private Transform m_BipedMan = null; //Transform of Biped Man in HumanController tree
		private Vector3 m_WantedPosition = Vector3.zero; //BipedMan position relative to HumanController
		private Vector3 m_BipedManStartPosition = Vector3.zero; //start position of BipedMan, relative to HumanController
		
		//Public parameter
		public float m_SmoothCoef = 0.1f; //float value used for lerp delta (how fast the balloon is back to base position)

		protected override void Awake()
		{
			base.Awake();
			GameObject humanController = null;

			//HumanController is the opaque mesh
			humanController = Finder.FindGameObject(this.transform, "HumanController", false);
			if (humanController != null)
			{
				// Reading renderer.material gives this renderer its own material instance, so
				// tinting changes only this marker.
				m_HumanControllerOpaqueMat = humanController.renderer.material;
				humanController.renderer.material = m_HumanControllerOpaqueMat;
				// The base color is captured once. SetColor multiplies from it, so repeated calls
				// don't compound, and white restores the original.
				m_HumanControllerOpaqueColor = m_HumanControllerOpaqueMat.color;
			}

			//HumanControllerTrans is the transparent mesh
			humanController = Finder.FindGameObject(this.transform, "HumanControllerTrans", false);
			if (humanController != null)
			{
				m_HumanControllerTransMat = humanController.renderer.material;
				humanController.renderer.material = m_HumanControllerTransMat;
				m_HumanControllerTransColor = m_HumanControllerTransMat.color;
				// The emissive base is white, so the emission equals the color passed to SetColor.
				m_HumanControllerTransEmissive = Color.white;
			}

			if (transform.parent.IsValid("HumanController.transform.parent"))
			{
				m_BipedMan = Finder.FindTransform(transform.parent, "BipedMan", false);
				if(m_BipedMan.IsValid("HumanController.BipedMan"))
				{
					// Baseline for ManagePosition. The marker follows BipedMan's offset from here.
					m_BipedManStartPosition = m_BipedMan.localPosition;
				}
			}
		}
		
		protected override void LateUpdate()
		{
			base.LateUpdate();
			ManagePosition();
		}

		//Smooth lerp position
		private void ManagePosition()
		{
			// Without BipedMan the target stays zero, and the marker eases to its parent's origin.
			if (m_BipedMan != null)
				m_WantedPosition = m_BipedMan.localPosition - m_BipedManStartPosition;
			// A fixed fraction per frame, so the speed depends on frame rate. At 0.1, a 1-unit gap
			// shrinks to 0.9 after one frame and about 0.35 after ten.
			transform.localPosition = Vector3.Lerp(transform.localPosition, m_WantedPosition, m_SmoothCoef);
		}

		//Disables/Enables the game object
		public void Activate(bool b)
		{
			gameObject.SetActive(b);
		}
		//Set the HumanController meshes color
		//Called by SoccerBalloon.BalloonColor
		public void SetColor(Color controllerColor)
		{
			if (m_HumanControllerOpaqueMat != null)
				m_HumanControllerOpaqueMat.color = controllerColor * m_HumanControllerOpaqueColor;
			if (m_HumanControllerTransMat != null)
			{
				m_HumanControllerTransMat.color = controllerColor * m_HumanControllerTransColor;
				m_HumanControllerTransMat.SetColor(c_EmissiveColor, controllerColor * m_HumanControllerTransEmissive);
			}
		}
	}
	
}
