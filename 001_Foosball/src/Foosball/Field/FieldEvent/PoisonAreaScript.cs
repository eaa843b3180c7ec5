/*
 * Forwards trigger enter and stay events from this child collider to the PoisonFlowerScript on its
 * parent, where the spray timing and direction checks decide who is poisoned.
 */
using UnityEngine;
using JalbeVio;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;

namespace Foosball.Field.FieldEvent
{
	public class PoisonAreaScript: IxteFen
	{
		private PoisonFlowerScript m_PoisonManager;
		
		private bool m_CanPoison;
		
		public PoisonAreaScript()
		{
		}
		
		protected override void Start()
		{
			base.Start();
			Transform parent = this.transform.parent;
			if(parent != null)
			{
				m_PoisonManager = parent.GetComponent<PoisonFlowerScript>();
				if(m_PoisonManager != null)
				{
					// Stays false when there is no parent or the parent lacks that component, so
					// the trigger callbacks then do nothing.
					m_CanPoison = true;
				}
			}
		}
		
		private void OnTriggerEnter(Collider other)
		{
			if(m_CanPoison)
			{
				m_PoisonManager.OnTriggerEnter(other);
			}
		}
		
		private void OnTriggerStay(Collider other)
		{
			if(m_CanPoison)
			{
				m_PoisonManager.OnTriggerStay(other);
			}
		}
	}
}
