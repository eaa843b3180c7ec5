/*
 * A trigger that vanishes opposing avatars. An entering collider that has an Avatar component
 * whose Team differs from Owner's is handed to OwnerRule.VanishAvatar. Update counts Timer down by
 * frame time and asks OwnerRule to remove this object once Timer reaches zero. Owner, OwnerRule
 * and Timer are assigned from outside.
 */
namespace Foosball.Avatar.Tools
{
	using UnityEngine;
	
	using JalbeVio;
	using JalbeVio.Steering;
	using XInputDotNetPure;
	
	using Foosball.Ball;
	using Foosball.Rules;
	
	using Foosball.Observation;

	public class PinkGangParfum : IxteFen
	{
		#region Attributes

		private PinkGangSpecialSkillRule	m_OwnerRule = null;

		private IAvatar						m_Owner = null;
		private float						m_Timer = 0;

		#endregion

		#region UnityCallbacks

		private void OnTriggerEnter(Collider collider)
		{
			Avatar avatar = collider.GetComponent<Avatar>();

			if(avatar != null && avatar.Team != Owner.Team)
			{
				m_OwnerRule.VanishAvatar(avatar);
			}
		}

		protected override void Update()
		{
			base.Update();

			m_Timer -= Time.deltaTime;
			if(m_Timer <= 0)
			{
				m_OwnerRule.RemoveTrigger(this.gameObject);
			}
		}

		#endregion

		#region properties

		public IAvatar Owner
		{
			get	{ return m_Owner; }
			set	{ m_Owner = value; }
		}

		public float Timer
		{
			get	{ return m_Timer; }
			set	{ m_Timer = value; }
		}

		public PinkGangSpecialSkillRule OwnerRule
		{
			get	{ return m_OwnerRule; }
			set	{ m_OwnerRule = value; }
		}

		#endregion
	}
}
