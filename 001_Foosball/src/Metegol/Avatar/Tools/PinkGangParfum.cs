/*
 * Trigger volume that calls OwnerRule.VanishAvatar for every avatar of another team that enters
 * it. It asks OwnerRule to remove it once Timer counts down to zero. Whoever spawns it must set
 * Owner, OwnerRule and Timer; Timer starts at 0, so an unset timer expires on the first Update.
 */
using UnityEngine;
using JalbeVio;
using Metegol.Rules;
using Metegol.Avatar;

namespace Metegol.Avatar.Tools
{
	public class PinkGangParfum : IxteFen
	{
		private PinkGangSpecialSkillRule m_OwnerRule = null;
		private IAvatar m_Owner = null;
		
		private float m_Timer = 0;
		
		private void OnTriggerEnter(Collider collider)
		{
			Avatar avatar = collider.GetComponent<Avatar>();
			if ((avatar != null) && (avatar.Team != this.Owner.Team))
			{
				this.m_OwnerRule.VanishAvatar(avatar);
			}
		}
		
		protected override void Update()
		{
			base.Update();
			this.m_Timer -= Time.deltaTime;
			
			if (this.m_Timer <= 0)
			{
				this.OwnerRule.RemoveTrigger(this.gameObject);
			}
		}
		
		// ACCESSEURS ============================================================
		public IAvatar Owner 
		{
			get { return this.m_Owner; }
			set { this.m_Owner = value; }
		}
		
		public float Timer
		{
			get { return this.m_Timer; }
			set { this.m_Timer = value; }
		}
		
		public PinkGangSpecialSkillRule OwnerRule
		{
			get { return this.m_OwnerRule; }
			set { this.m_OwnerRule = value; }
		}
	}
}
