/*
 * Destroys its GameObject once RemainingTime, reduced by each frame's deltaTime, reaches zero; a
 * start value of zero or less destroys it on the first Update.
 */
using UnityEngine;

namespace JalbeVio.SimpleMoves
{
	[AddComponentMenu("FenmetraTools/SimpleMoves/TimedAutoDestructor")]
	public sealed class TimedAutoDestructor : IxteFen
	{
		public float RemainingTime = 0;
		
		protected override void Update()
		{
			base.Update();
			
			RemainingTime -= Time.deltaTime;
			if( RemainingTime <= 0 )
				Destroy( gameObject );
		}
	}
}// Namespace: SimpleMoves
