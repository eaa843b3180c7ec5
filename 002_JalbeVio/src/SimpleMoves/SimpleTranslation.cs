/*
 * Moves the object at a constant velocity, chosen randomly per axis at Start. It translates only
 * in the update phase picked by OperationTime and only when UpdateControl allows it.
 */
using UnityEngine;

namespace JalbeVio.SimpleMoves
{
	[AddComponentMenu("FenmetraTools/SimpleMoves/SimpleTranslation")]
	public sealed class SimpleTranslation : SimpleMove
	{
		public Vector3 SpeedMin = Vector3.zero;
		public Vector3 SpeedMax = Vector3.zero;
		public Space SpaceOfOperation = Space.Self;
		
		private Vector3 Speed = Vector3.zero;
		
		protected override void Start()
		{
			base.Start();
			
			Speed.x = UnityEngine.Random.Range( SpeedMin.x, SpeedMax.x );
			Speed.y = UnityEngine.Random.Range( SpeedMin.y, SpeedMax.y );
			Speed.z = UnityEngine.Random.Range( SpeedMin.z, SpeedMax.z );
		}
		
		protected override void FixedUpdate()
		{
			base.FixedUpdate();

			if( OperationTime == EUpdateMode.FixedUpdate )
			{
				if( !UpdateControl.CanUpdate() )
					return;
				Move();
			}
		}
		
		protected override void Update()
		{
			base.Update();
			
			if( OperationTime == EUpdateMode.Update )
			{
				if( !UpdateControl.CanUpdate() )
					return;
				Move();
			}
		}
		
		protected override void LateUpdate()
		{
			base.LateUpdate();
			
			if( OperationTime == EUpdateMode.LateUpdate )
			{
				if( !UpdateControl.CanUpdate() )
					return;
				Move();
			}
		}
		
		private void Move()
		{
			if( Speed != Vector3.zero )
			{
				// Speed is in units per second: with Speed (0, 2, 0) and a 0.02 s step, the object
				// moves 0.04 units per step. Inside FixedUpdate, Time.deltaTime returns the fixed
				// step.
				transform.Translate( Speed * Time.deltaTime, SpaceOfOperation );
			}
		}
	}
}
