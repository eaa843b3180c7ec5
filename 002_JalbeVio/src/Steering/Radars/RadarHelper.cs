/*
 * Keeps its transform pinned to its parent's origin and forwards the colliders from trigger enter
 * and exit to an assigned ITriggable.
 */
using UnityEngine;
using JalbeVio.Physics;

namespace JalbeVio.Steering.Radars
{
	public class RadarHelper : IxteFen 
	{
		ITriggable m_Triggable;
	
		protected override void Update()
		{
			base.Update ();

			// Reset every Update, cancelling any local offset applied elsewhere; with no Triggable
			// set, trigger events are ignored.
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
		}
		
		void OnTriggerEnter(Collider collider)
		{
			if(m_Triggable != null)
				m_Triggable.OnEnterTriggable(collider);
		}
		
		void OnTriggerExit(Collider collider)
		{
			if(m_Triggable != null)
				m_Triggable.OnExitTriggable(collider);						
		}

		public ITriggable Triggable 
		{ 
			get { return m_Triggable; } 
			set { m_Triggable = value; }
		}
	}
}
