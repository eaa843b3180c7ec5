using UnityEngine;
using JalbeVio;
using PassToTen.Rules;

namespace PassToTen.Avatar.Tools 
{
	public class PinkGangParfum : IxteFen 
	{
		private PinkGangSpecialSkillRule m_OwnerRule;

		private IAvatar m_Owner;

		private float m_Timer;




		/// <summary>
		/// Only an Avatar on the collider's own object counts, and teammates of the owner are
		/// ignored. Owner and OwnerRule must be set before any trigger fires.
		/// </summary>
		void OnTriggerEnter(Collider collider)
		{
			Avatar avatar = collider.GetComponent<Avatar>();

			if (avatar != null)
			{
				// If avatar is not in owner team.
				if (avatar.Team != Owner.Team)
				{
					m_OwnerRule.VanishAvatar(avatar);

				}
			}

		}

		protected override void Update()
		{
			base.Update();

			// A timer left at zero removes the trigger on the first update; RemoveTrigger is
			// called on every frame the timer stays at or below zero.
			m_Timer -= Time.deltaTime;
			if (m_Timer <= 0.0f)
			{
				m_OwnerRule.RemoveTrigger(gameObject);
			}
		}

		public IAvatar Owner
		{
			get
			{
				return m_Owner;
			}
			set
			{
				m_Owner = value;
			}
		}


		public PinkGangSpecialSkillRule OwnerRule
		{
			get
			{
				return m_OwnerRule;
			}
			set
			{
				m_OwnerRule = value;
			}

		}


		/// <summary>
		/// Remaining lifetime of the trigger; it is removed once this runs out.
		/// </summary>
		/// <value>The timer.</value>
		public float Timer
		{
			get
			{
				return m_Timer;
			}

			set
			{
				m_Timer = value;
			}

		}

	}



}
