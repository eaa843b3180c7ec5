/*
 * Sets the object's rotation once, at Start, to a random Euler angle drawn per axis between
 * MinRotation and MaxRotation. The angle either replaces or adds to the current angles, in local
 * or world space.
 */
using UnityEngine;

namespace JalbeVio.SimpleMoves
{
	[AddComponentMenu("FenmetraTools/SimpleMoves/RandomRotation")]
	public sealed class RandomRotation : IxteFen
	{
		public Vector3 MinRotation = Vector3.zero;
		public Vector3 MaxRotation = Vector3.zero;
		public bool Additive = false;
		public Space SpaceOfOperation = Space.Self;
		
		protected override void Start()
		{
			base.Start();
			
			Vector3 rot = Vector3.zero;
			// Ordering the bounds per axis lets Min exceed Max. Equal bounds give that exact
			// angle, so zero bounds leave an axis at 0.
			if( MaxRotation.x > MinRotation.x )
				rot.x = UnityEngine.Random.Range( MinRotation.x, MaxRotation.x );
			else
				rot.x = UnityEngine.Random.Range( MaxRotation.x, MinRotation.x );
			
			if( MaxRotation.y > MinRotation.y )
				rot.y = UnityEngine.Random.Range( MinRotation.y, MaxRotation.y );
			else
				rot.y = UnityEngine.Random.Range( MaxRotation.y, MinRotation.y );
			
			if( MaxRotation.z > MinRotation.z )
				rot.z = UnityEngine.Random.Range( MinRotation.z, MaxRotation.z );
			else
				rot.z = UnityEngine.Random.Range( MaxRotation.z, MinRotation.z );
			
			if( SpaceOfOperation == Space.Self )
			{
				if( Additive )
					transform.localEulerAngles += rot;
				else
					transform.localEulerAngles = rot;
			}
			else
			{
				if( Additive )
					transform.eulerAngles += rot;
				else
					transform.eulerAngles = rot;
			}
		}
	}
}
