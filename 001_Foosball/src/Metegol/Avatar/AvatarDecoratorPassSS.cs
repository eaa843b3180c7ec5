/*
 * Generic base for special skills built on a pass. It claims EAction.Pass and allows preparation
 * only while holding the ball and not turning back. PrepareSpecialSkillPass stores the target and
 * gauge so SpecialSkillPassDone can replace the pass parameters with that target at full gauge.
 * The skill state waits for the animator's "passed" float, and leaving the finish state re-arms
 * the skill. m_IsSpecialSkillActive follows SetSpecialSkillActive and gates each override.
 */
using JalbeVio;
using JalbeVio.Anim;
using static MelvoNia.Constants.Game;
using UnityEngine;

namespace Metegol.Avatar
{
	public class AvatarDecoratorPassSS<SubclassType> : AvatarDecoratorSpecialSkill<SubclassType> where SubclassType : AvatarDecoratorPassSS<SubclassType>
	{
		#region Configuration
		private const float c_RotationSpeedWithBall = 540.0f * Mathf.Deg2Rad; // 540º/1sec
		#endregion

		#region Private Members
		/// <summary>
		/// Gates ShouldExitPrepareSpecialSkill; set true on entering preparation while the skill is
		/// active.
		/// </summary>
		protected bool m_ReadyToSpecialSkill = false;
		private IAvatar m_PassDestination;
		protected float m_SS_GaugePercent = 0.0f;
		protected bool m_IsSpecialSkillActive = true;
		#endregion
		
		#region Animator States and Variables "hash"
		/// <summary>
		/// Stays -1 until the constructor hashes "passed" into it.
		/// </summary>
		protected readonly int c_Animator_PassedVar = -1;
		#endregion

		#region Constructors
		public AvatarDecoratorPassSS(ETeam team, JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(team, internalComponent)
		{
			c_Animator_PassedVar = JalbeVio.Anim.Mecanimator.StringToHash("passed");
			m_ZoomInDistance = 1.5f;
			// With a zoom distance of 1.5 this gives (1.5 + 1) / 2 = 1.25.
			m_ReducedZoomInDistance = (m_ZoomInDistance+1)/2;
		}
		#endregion
		
		#region Abstract methods implementation (mostly class hierarchy ready methods)

		public override bool HasSpecialSkill(EAction skill)
		{
			if(skill == EAction.Pass) return true;
			return base.HasSpecialSkill(skill);
		}

		public override void SetSpecialSkillActive(bool active)
		{
			base.SetSpecialSkillActive(active);
			m_IsSpecialSkillActive = active;
		}
		
		public override bool IsReadyToPrepareSpecialSkill(EAction skill)
		{
			bool ready = true;
			// For a pass both checks must hold; any other skill is left to the base.
			if(skill == EAction.Pass) {
				ready &= HasTheBall();
				ready &= !IsTurningBack();
			} else {
				ready = base.IsReadyToPrepareSpecialSkill(skill);
			}
			return ready;
		}
		
		public override void PrepareSpecialSkillPass(IAvatar passDestination, float gaugePercent, bool center)
		{
			if(m_IsSpecialSkillActive) {
				// Calls the base version directly, so m_IsSpecialSkillActive stays true and this
				// class's overrides keep running the skill path.
				base.SetSpecialSkillActive(false);
				m_SS_GaugePercent = gaugePercent;
				m_PassDestination = passDestination;
			}
			// The base runs whether or not the skill is active.
			base.PrepareSpecialSkillPass(passDestination, gaugePercent, center);
		}
		
		protected override void EnterInPrepareSpecialSkill()
		{
			base.EnterInPrepareSpecialSkill();
			
			if(m_IsSpecialSkillActive) {
				m_ReadyToSpecialSkill = true;
			}
		}

		protected override void UpdatePrepareSpecialSkill()
		{
			base.UpdatePrepareSpecialSkill();
		}
		
		protected override bool ShouldExitPrepareSpecialSkill()
		{
			bool shouldExit = base.ShouldExitPrepareSpecialSkill();
			shouldExit &= m_ReadyToSpecialSkill;
			return shouldExit;
		}

		public override void SpecialSkillPassDone(ref IAvatar passDestination, ref Vector3 passDirection, ref float time, ref float gaugePercent, ref float minSpeed, ref bool center)
		{
			base.SpecialSkillPassDone(ref passDestination, ref passDirection, ref time, ref gaugePercent, ref minSpeed, ref center);
			
			if(m_IsSpecialSkillActive) {
				passDestination = m_PassDestination;
				// With a target, the direction runs between the two catch positions, so its length
				// is their distance; without one it is 10 units along Forward.
				if(passDestination != null)
					passDirection = passDestination.CatchPosition - Avatar.CatchPosition;
				else
					passDirection = 10 * Avatar.Forward;
				// The gauge is reported as full, whatever was stored in m_SS_GaugePercent.
				gaugePercent = 1.0f;
			}
		}
		
		protected override void EnterInSpecialSkill()
		{
			base.EnterInSpecialSkill();
			
			if(m_IsSpecialSkillActive) {
				SetAnimatorTeam();
				SetAnimatorState(EAnimatorState.SpecialSkill);
			}
		}
		
		protected override bool ShouldExitSpecialSkill()
		{
			bool shouldExit = base.ShouldExitSpecialSkill();
			
			if(m_IsSpecialSkillActive) {
				// The state waits for the animator to report the pass.
				shouldExit &= IsAnimatorPassed();
			}
			
			return shouldExit;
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
			
			// A virtual call, so subclass overrides also run and m_IsSpecialSkillActive returns to
			// true for the next use.
			SetSpecialSkillActive(true);
		}
		
		#endregion

		#region Additional Methods
		
		protected bool IsAnimatorPassed()
		{
			// True once the animator's "passed" float reaches 0.05.
			bool passed = (m_Animator.GetFloat(c_Animator_PassedVar) >= 0.05f);
			return passed;
		}
		
		protected float SpecialSkillGaugePercent
		{
			get	{return m_SS_GaugePercent;}
			set {m_SS_GaugePercent = value;}
		}
		#endregion
		
	}//AvatarDecoratorPassSS



}
