/*
 * Copies local scale, position and rotation from one transform tree onto another of the same
 * shape, pairing children by index.
 */
using UnityEngine;

namespace JalbeVio.Anim
{
	public static class AnimationCopier 
	{
		public static void CopyHierarchyRecursively(Transform from, Transform to)
		{
			to.localScale = from.localScale;
			to.localPosition = from.localPosition;
			to.localRotation = from.localRotation;
			
			int from_childCount = from.childCount;
			
			// A count mismatch stops this branch after the node itself was copied.
			if(to.childCount != from_childCount)
			{
				Logger.Log("Error","from.transform.GetChildCount("+from_childCount+") != to.transform.GetChildCount("+to.childCount+")");
				return;
			}
			
			for(int i=0; i< from_childCount;++i)
				CopyHierarchyRecursively(from.GetChild(i), to.GetChild(i));
			
		}
	}
}
