/*
 * Runs the same special-skill flow as the action-started variant, but a run starts from
 * PrepareSpecialSkillDribble with a direction, and the avatar is also marked as dribbling. When an
 * active run enters its prepare phase, m_IsDribbling is set and one dribble is added to the
 * avatar's stats. Leaving the finish phase clears it. IsDribbling reports this mark ORed with the
 * base. Preparing clears only the base active flag, keeps the local flag for the run, and the
 * finish exit restores both.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using JalbeVio.DecoratableBehaviour;

namespace Foosball.Avatar
{
	/**
	 * @brief Base 'Special Skill' extension for a 'Avatar' started by a dribble.
	 */ 
	public class AvatarDecoratorDribbleSS<SubclassType> : AvatarDecoratorSpecialSkill<SubclassType>
		where SubclassType:AvatarDecoratorDribbleSS<SubclassType> {
		#region Constructor
		public AvatarDecoratorDribbleSS(ETeam team, IxteFenTypedComponentInterface<Avatar,IAvatarPrivate,IAvatarComponent> internalComponent)
			: base(team, internalComponent)
		{
		}
		#endregion

		#region Methods
		public override bool IsDribbling()
		{
			// True while the base reports dribbling or while this decorator is between entering
			// prepare and leaving finish.
			return base.IsDribbling() || m_IsDribbling;
		}

		public override bool HasSpecialSkill(EAction skill)
		{
			if(skill == EAction.Dribble)
			{
				return true;
			}
			return base.HasSpecialSkill(skill);
		}

		public override void SetSpecialSkillActive(bool active)
		{
			base.SetSpecialSkillActive(active);
			m_IsSpecialSkillActive						= active;
		}

		public override bool IsReadyToPrepareSpecialSkill(EAction skill)
		{
			bool result = true;
			
			if(skill == EAction.Dribble)
			{
				result &= HasTheBall();
				result &= !IsTurningBack();
			}
			else
			{
				result = base.IsReadyToPrepareSpecialSkill(skill);
			}
			return result;
		}

		public override void PrepareSpecialSkillDribble(Vector3 direction)
		{
			if(m_IsSpecialSkillActive)
			{
				// The base setter is used directly, so the local flag keeps the hooks below active
				// for this run.
				base.SetSpecialSkillActive(false);
			}
			base.PrepareSpecialSkillDribble(direction);
		}

		protected override void EnterInPrepareSpecialSkill()
		{
			base.EnterInPrepareSpecialSkill();
			if(m_IsSpecialSkillActive)
			{
				// Only an active run does this: prepare now waits for a subclass to set the ready
				// flag, and the stats gain exactly one dribble per run.
				m_ReadyToSpecialSkill					= false;
				m_IsDribbling							= true;
				Avatar.Stats.Dribble();
			}
		}

		protected override bool ShouldExitPrepareSpecialSkill()
		{
			bool result = base.ShouldExitPrepareSpecialSkill();
			if(m_IsSpecialSkillActive)
			{
				result &= m_ReadyToSpecialSkill;
			}
			
			return result;
		}

		public override void SpecialSkillDribbleDone()
		{
			base.SpecialSkillDribbleDone();
		}

		protected override void EnterInSpecialSkill()
		{
			base.EnterInSpecialSkill();
			if(m_IsSpecialSkillActive)
			{
				SetAnimatorTeam();
				SetAnimatorState(EAnimatorState.SpecialSkill);
			}
		}

		protected override void ExitFromSpecialSkill()
		{
			base.ExitFromSpecialSkill();
		}

		protected override void EnterInFinishSpecialSkill()
		{
			base.EnterInFinishSpecialSkill();
		}

		protected override void UpdateFinishSpecialSkill()
		{
			base.UpdateFinishSpecialSkill();
		}

		protected override void ExitFromFinishSpecialSkill()
		{
			base.ExitFromFinishSpecialSkill();
			SetSpecialSkillActive(true);
			// Cleared after re-enabling, so IsDribbling falls back to the base alone once the run
			// is over.
			m_IsDribbling = false;
		}
		#endregion

		#region Attributes
		// Attributes

		protected bool				m_IsDribbling							= false;
		protected bool				m_ReadyToSpecialSkill					= false;
		protected bool				m_IsSpecialSkillActive					= true;
		#endregion
	}
}
