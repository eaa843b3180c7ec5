/*
 * Adds a special-skill flow to avatar decorators built on it, in which the Dribble action counts
 * as the special skill and a run starts through PrepareSpecialSkillAction. Each run is tracked by
 * a local copy of the active flag. Preparing clears only the base flag, while the local flag stays
 * true so the prepare and skill hooks still act. Leaving the finish phase restores both flags. The
 * prepare phase cannot end until a subclass sets m_ReadyToSpecialSkill.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using JalbeVio.DecoratableBehaviour;

namespace Foosball.Avatar
{
	/**
	 * @brief Base 'Special Skill' extension for a 'Avatar' started by an action.
	 */ 
	public class AvatarDecoratorActionSS<SubclassType> : AvatarDecoratorSpecialSkill<SubclassType>
		where SubclassType:AvatarDecoratorActionSS<SubclassType> {
		#region Constructor
		public AvatarDecoratorActionSS(ETeam team, IxteFenTypedComponentInterface<Avatar,IAvatarPrivate,IAvatarComponent> internalComponent)
			: base(team, internalComponent)
		{
		}
		#endregion

		#region Methods
		/// <summary>
		/// Dribble is always reported as a special skill here; any other action is left to the
		/// base.
		/// </summary>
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
			
			// For Dribble the avatar must hold the ball and not be turning back; the checks are
			// ANDed, so either one failing gives false.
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

		public override void PrepareSpecialSkillAction()
		{
			if(m_IsSpecialSkillActive)
			{
				// This calls the base setter directly rather than this class's override, so
				// m_IsSpecialSkillActive stays true for the rest of the run while the base sees
				// the skill as off.
				base.SetSpecialSkillActive(false);
			}
			base.PrepareSpecialSkillAction();
		}

		protected override void EnterInPrepareSpecialSkill()
		{
			base.EnterInPrepareSpecialSkill();
			// Cleared on entry, so ShouldExitPrepareSpecialSkill keeps the run in prepare until a
			// subclass sets the flag true.
			if(m_IsSpecialSkillActive)
			{
				m_ReadyToSpecialSkill					= false;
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

		public override void SpecialSkillActionDone()
		{
			base.SpecialSkillActionDone();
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
			// Goes through the override, so the base flag and the local flag both become true
			// again for the next run.
			SetSpecialSkillActive(true);
		}
		#endregion

		#region Attributes
		// Attributes

		protected bool				m_ReadyToSpecialSkill					= false;
		protected bool				m_IsSpecialSkillActive					= true;
		#endregion
	}
}
