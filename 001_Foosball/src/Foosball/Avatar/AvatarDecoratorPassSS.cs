/*
 * Generic base for pass-type special skills. It uses a self-referencing type parameter so that
 * subclasses get builders and decorators typed to themselves. For the Pass action, the skill is
 * only offered while holding the ball and not turning back. When the skill is active,
 * PrepareSpecialSkillPass captures the target and gauge, and SpecialSkillPassDone later rewrites
 * the pass outputs with them at full gauge. The skill phase ends when the animator's "passed"
 * parameter reaches 0.05, and finishing switches the skill back on through
 * SetSpecialSkillActive(true).
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.DecoratableBehaviour;
using static MelvoNia.Constants.Game;
using JalbeVio.Anim;

namespace Foosball.Avatar
{
	public class AvatarDecoratorPassSS<SubclassType> : AvatarDecoratorSpecialSkill<SubclassType>
			where SubclassType : AvatarDecoratorPassSS<SubclassType>
	{
		private const float c_RotationSpeedWithBall = 9.424778f;
		
        protected bool m_ReadyToSpecialSkill;
        private IAvatar m_PassDestination;
		protected float m_SS_GaugePercent;
		/// <summary>
		/// Local copy of the active state. PrepareSpecialSkillPass turns off only the base state
		/// and leaves this flag true until the finish phase.
		/// </summary>
		protected bool m_IsSpecialSkillActive = true;
		
		/// <summary>
		/// The -1 initializer is replaced in the constructor by the hash of "passed".
		/// </summary>
		protected readonly int c_Animator_PassedVar = -1;
		
		#region Constructor
		
		public AvatarDecoratorPassSS(ETeam team, IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent)
			: base(team, internalComponent)
		{
			c_Animator_PassedVar = JalbeVio.Anim.Mecanimator.StringToHash("passed");
			
			m_ZoomInDistance = 1.5f;
			// Halfway between the zoom distance and 1: (1.5 + 1.0) / 2 = 1.25.
			m_ReducedZoomInDistance = (m_ZoomInDistance+1.0f)/2.0f;
		}
		
		#endregion
		#region Specialization
		
        public override bool HasSpecialSkill(EAction skill)
		{			
            if(skill == EAction.Pass)
            {
                 return true;
            }
            return base.HasSpecialSkill(skill);
		}
		
		public override void SetSpecialSkillActive(bool active)
		{
			base.SetSpecialSkillActive (active);
			
			m_IsSpecialSkillActive = active;
		}
		
		public override bool IsReadyToPrepareSpecialSkill(EAction skill)
		{
			bool result = true;
			
			if(skill == EAction.Pass)
			{
				// For Pass, the base check is skipped entirely. Both holding the ball and not
				// turning back must be true, starting from true.
				result &= HasTheBall();
				result &= !IsTurningBack();
			}
			else
			{
				result = base.IsReadyToPrepareSpecialSkill(skill);
			}
			
			return result;
		}
		
		public override void PrepareSpecialSkillPass(IAvatar passDestination, float gaugePercent, bool center)
		{
			if (m_IsSpecialSkillActive)
			{
				// Only the base is switched off here, so m_IsSpecialSkillActive stays true for the
				// rest of this skill's phases.
				base.SetSpecialSkillActive(false);
				
				m_SS_GaugePercent = gaugePercent;
				m_PassDestination = passDestination;
			}

            base.PrepareSpecialSkillPass(passDestination, gaugePercent, center);
		}
		
        protected override void EnterInPrepareSpecialSkill()
        {
            base.EnterInPrepareSpecialSkill();
			
			if(m_IsSpecialSkillActive)
			{
				// Ready at once, so leaving the prepare phase depends only on the base condition
				// unless a subclass resets this flag.
				m_ReadyToSpecialSkill = true;
			}
        }

        protected override void UpdatePrepareSpecialSkill()
        {
        	base.UpdatePrepareSpecialSkill();
        }
        
        protected override bool ShouldExitPrepareSpecialSkill()
        {
        	bool result = base.ShouldExitPrepareSpecialSkill();
        	
        	result &= m_ReadyToSpecialSkill;
        	
        	return result;
        }
				
		public override void SpecialSkillPassDone (ref IAvatar passDestination, ref Vector3 passDirection, ref float time, ref float gaugePercent, ref float minSpeed, ref bool center)
		{
			// The base fills the ref outputs first, and the active skill then overwrites the
			// destination, direction and gauge.
			base.SpecialSkillPassDone (ref passDestination, ref passDirection, ref time, ref gaugePercent, ref minSpeed, ref center);
			
			if (m_IsSpecialSkillActive)
			{
				passDestination = m_PassDestination;
				if(passDestination != null)
				{
					// This is an unnormalized vector between the two catch positions, so its
					// length is the distance to the receiver.
					passDirection = passDestination.CatchPosition - Avatar.CatchPosition;
				}
				else
				{
					// With no receiver, the pass goes straight ahead with a fixed length of 10.
					passDirection = 10f*Avatar.Forward;
				}
				// Forced to full strength, whatever gauge was captured in PrepareSpecialSkillPass.
				gaugePercent = 1.0f;
			}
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
        
        protected override bool ShouldExitSpecialSkill()
        {
			bool result = base.ShouldExitSpecialSkill();
			
			if (m_IsSpecialSkillActive)
			{
				result &= IsAnimatorPassed();
			}
			
			return result;
        }
		
        protected override void ExitFromSpecialSkill()
        {
			base.ExitFromSpecialSkill();
        }
				
		protected override void EnterInFinishSpecialSkill ()
		{
			base.EnterInFinishSpecialSkill ();
		}

		protected override void UpdateFinishSpecialSkill ()
		{
			base.UpdateFinishSpecialSkill ();
		}
		
		protected override void ExitFromFinishSpecialSkill ()
		{
			base.ExitFromFinishSpecialSkill ();
			
			// Sets the base state and the local flag back to true, undoing the base-only
			// switch-off made in PrepareSpecialSkillPass.
			SetSpecialSkillActive(true);
		}

		#endregion
		#region Helpers
		
		protected bool IsAnimatorPassed()
		{
			bool result;
			
			// The threshold 0.05 on the "passed" float decides the end of the skill phase in
			// ShouldExitSpecialSkill.
			result = m_Animator.GetFloat(c_Animator_PassedVar) >= 0.05f;
			
			return result;
		}
		
		#endregion
		
		#region Accessors
		
		protected float SpecialSkillGaugePercent
		{
			get
			{
				return m_SS_GaugePercent;
			}
			set
			{
				m_SS_GaugePercent = value;
			}
		}
		
		#endregion
	}
}
