/*
 * Moves the object once on Start by a random offset whose components are each drawn between
 * MinTranslation and MaxTranslation, either in local space or in world space.
 */
using System;
using UnityEngine;
using JalbeVio;

namespace JalbeVio.SimpleMoves
{
	[AddComponentMenu("FenmetraTools/SimpleMoves/RandomTranslation")]
	public sealed class RandomTranslation : IxteFen
	{
		#region Attributs
		public bool Additive = false;
		public Vector3 MinTranslation = Vector3.zero;
		public Vector3 MaxTranslation = Vector3.zero;
		public Space SpaceOfOperation = Space.Self;
		#endregion
		
		#region Unity Interface
		protected override void Start()
		{
			base.Start();
			
			Vector3 translation = Vector3.zero;
			// Each axis orders its two bounds before drawing, so a minimum greater than its
			// maximum still gives a value between them; equal bounds give that same value.
			if(MaxTranslation.x > MinTranslation.x)
			{
				translation.x = UnityEngine.Random.Range(MinTranslation.x,MaxTranslation.x);
			}
			else
			{
				translation.x = UnityEngine.Random.Range(MaxTranslation.x,MinTranslation.x);
			}
			
			if(MaxTranslation.y > MinTranslation.y)
			{
				translation.y = UnityEngine.Random.Range(MinTranslation.y,MaxTranslation.y);
			}
			else
			{
				translation.y = UnityEngine.Random.Range(MaxTranslation.y,MinTranslation.y);
			}
			
			if(MaxTranslation.z > MinTranslation.z)
			{
				translation.z = UnityEngine.Random.Range(MinTranslation.z,MaxTranslation.z);
			}
			else
			{
				translation.z = UnityEngine.Random.Range(MaxTranslation.z,MinTranslation.z);
			}
			
			// Self writes localPosition and any other space writes world position; Additive adds
			// the offset, otherwise the offset replaces the position.
			if (SpaceOfOperation == Space.Self)
			{
				if (Additive)
				{
					transform.localPosition += translation;
				}
				else
				{
					transform.localPosition = translation;
				}
			}
			else
			{
				if (Additive)
				{
					transform.position += translation;
				}
				else
				{
					transform.position = translation;
				}
			}
		}
		#endregion
	}
}
