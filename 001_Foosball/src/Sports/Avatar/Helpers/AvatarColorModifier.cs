/*
 * Gives an avatar's body parts copies of their shared materials and tints all of them with one
 * static color. FindMaterials looks for a child named "_" plus each body part and swaps that
 * child's shared material for a copy. The copies are kept in a static table keyed by the original
 * material and cached on the component. SetColor runs the lookup on first use, then sets the color
 * of every cached material to SelfIllumColor.
 */
using JalbeVio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static MelvoNia.Constants.Game;

namespace Sports.Avatar.Helpers
{
	public class AvatarColorModifier : IxteFen
	{
		private Material[] m_Materials;
		
		private static Hashtable s_MaterialInstances	= new Hashtable();
		private static Color s_SelfIllumColor			= Color.white;
		
		protected override void Start()
		{
			base.Start();
		
			SetColor();
		}
		
		private void FindMaterials()
		{
			List<Material> materials = new List<Material>();

			Material material = null;
			
			GameObject part = null;

			// The loop covers each body part from Body up to, but not including, Count.
			for (EBodyPart bodyPart = EBodyPart.Body; bodyPart < EBodyPart.Count; bodyPart++)
			{
				string bodyName = "_" + bodyPart.ToString();
				part = Finder.FindGameObjectC(transform, bodyName);
				
				if (part != null && part.renderer != null)
				{
					material = part.renderer.sharedMaterial;
				
					// The table is static, so every avatar that uses the same original material
					// shares one copy, and tinting it tints them all.
					if (!s_MaterialInstances.ContainsKey(material))
					{
						s_MaterialInstances.Add(material, Instantiate(material));
					}
				
					material = (Material)s_MaterialInstances[material];
				
					part.renderer.sharedMaterial = material;
				
					materials.Add(material);
				}
			}

			m_Materials = materials.ToArray();
		}
		
		public void SetColor()
		{
			if (m_Materials == null)
			{
				FindMaterials();
			}
		
			foreach (Material material in m_Materials)
			{
				material.color = SelfIllumColor;
			}
		}
		
		public static Color SelfIllumColor
		{
			get
			{
				return s_SelfIllumColor;
			}
			// Setting the color only stores it; materials change on the next SetColor call.
			set
			{
				s_SelfIllumColor = value;
			}
		}
	}
}
