/*
 * Sets up the IntentionalFoolers team's dribble special skill. The constructor turns on the team's
 * effect object and adds two curve detectors to the avatar: one drives particles on "Man_Body" and
 * one plays a sound from the right hand. It also looks up a repulser component on the pelvis node.
 * While the skill is active, each state hook extends the base dribble state machine. Preparing
 * switches the animator to the skill state and enables repulser notification. The skill runs for
 * at least c_DribbleDuration at c_AnimatorSpeed, and finishing waits for the end animation. A
 * collision stored by CollisionWithAvatar turns into a dribble event in IsDribbleEvent, and
 * leaving the finish state restores speed, clears the collision and disables notification.
 */
using System;
using JalbeVio;
using JalbeVio.Anim;
using JalbeVio.DecoratableBehaviour;
using static MelvoNia.Constants.Game;
using Metegol.Avatar.Helpers;
using Metegol.Observation;
using UnityEngine;

namespace Metegol.Avatar
{

	public class AvatarDecoratorIntentionalFoolersSS : AvatarDecoratorDribbleSS<AvatarDecoratorIntentionalFoolersSS>
	{
		#region Configuration
		/// <summary>
		/// 540 degrees per second expressed in radians per second, which is 3π, about 9.42.
		/// </summary>
		private const float c_RotationSpeedWithBall = 540.0f * Mathf.Deg2Rad; // 540º/1sec
		/// <summary>
		/// Minimum seconds the skill state lasts while active, checked against m_DribbleTime in
		/// ShouldExitSpecialSkill; at 60 frames per second that is about 9 frames.
		/// </summary>
		private const float c_DribbleDuration = 0.15f;
		/// <summary>
		/// Applied on entering the skill state and put back to 1.0 when the finish state exits.
		/// </summary>
		private const float c_AnimatorSpeed = 1.5f;//m_Animator.AnimSpeed

		#endregion

		#region Private Members
		/// <summary>
		/// Taken from the "BipedMan Pelvis" node and left null if that node is not valid, so each
		/// use checks for null.
		/// </summary>
		private Metegol.Avatar.Helpers.AvatarRepulser m_Repulser;
		private float m_DribbleTime;
		/// <summary>
		/// Latest avatar collided with; IsDribbleEvent consumes it and ExitFromFinishSpecialSkill
		/// clears it.
		/// </summary>
		private Avatar m_CollideWith;
		#endregion
		
		#region Constructors
		public AvatarDecoratorIntentionalFoolersSS(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(ETeam.IntentionalFoolers, internalComponent)
		{
			Avatar.ActivateSkillObject(ESpecialSkillObject.FoosballIntentionalFoolersSSFX, true);
			
			// Particle detector on the animation curve "GFX_specialSkill" with value 0.2, anchored
			// to the "Man_Body" transform.
			CurveEventDetector curveParticles = Avatar.GameObject.AddComponent<CurveEventDetector>();
			curveParticles.m_CurveName = "GFX_specialSkill";
			curveParticles.m_CurveValue = 0.2f;
			curveParticles.m_AffectedNode = JalbeVio.Finder.FindTransform(Avatar.Transform, "Man_Body");
			curveParticles.m_ParticlesAnimators = new ParticlesAnimator[1];
			curveParticles.m_ParticlesAnimators[0] = new ParticlesAnimator();
			curveParticles.m_ParticlesAnimators[0].m_InstantiateParticles = false;
			curveParticles.m_ParticlesAnimators[0].m_ResetPosition = false;
			curveParticles.m_ParticlesAnimators[0].m_StopAtLeave = true;
			
			GameObject particles = Avatar.GetSpecialSkillObject(ESpecialSkillObject.FoosballIntentionalFoolersSSFX);
			// If the effect object is not valid, the particle animator is left without an object.
			if(particles.IsValid("AvatarDecoratorIntentionalFoolers.SSFX")) {
				curveParticles.m_ParticlesAnimators[0].m_ObjectWithParticles = particles;
			}
			
			// An empty sound list keeps this detector to particles only.
			curveParticles.m_SoundEffects = new SoundEffect[0];
			
			// Separate detector on the "SFX_SpecialSkill" curve that only plays the
			// "SpecialSkill_Effect" sound.
			CurveEventDetector curveSounds = Avatar.GameObject.AddComponent<CurveEventDetector>();
			curveSounds.m_CurveName = "SFX_SpecialSkill";
			curveSounds.m_CurveValue = 0.2f;
			curveSounds.m_AffectedNode = JalbeVio.Finder.FindTransform(Avatar.Transform, "BipedMan R Hand");
			
			curveSounds.m_SoundEffects = new SoundEffect[1];
			curveSounds.m_SoundEffects[0] = new SoundEffect();
			curveSounds.m_SoundEffects[0].m_RandomSound = true;
			curveSounds.m_SoundEffects[0].m_SoundId = "SpecialSkill_Effect";
			curveSounds.SoundsInterface = Avatar;
			
			GameObject repulserNode = JalbeVio.Finder.FindGameObject(Avatar.transform, "BipedMan Pelvis");
			if(repulserNode.IsValid("AvatarDecoratorIntentionalFoolers.Repulser")) m_Repulser = repulserNode.GetComponent<Helpers.AvatarRepulser>();

		}
		#endregion
		
		#region Abstract methods implementation
		
		public override bool IsDribbleInvincible()
		{
			// While the skill is active, the dribble reports invincible whatever the base says.
			if(m_IsSpecialSkillActive) return true;
			return base.IsDribbleInvincible();
		}
		
		public override bool IsDribbleEvent(AvatarFinishedActionObservable observableObject)
		{
			bool shouldHandle = base.IsDribbleEvent(observableObject);
			
			// A stored collision during the active skill forces the event to be handled and hands
			// over the other avatar's Director as its avatar parameter; clearing it makes each
			// collision produce one event.
			if(m_IsSpecialSkillActive && m_CollideWith != null) {
				observableObject.Event.m_AvatarParam = m_CollideWith.Director;
				shouldHandle = true;
				m_CollideWith = null;
			}
			
			return shouldHandle;
		}
		
		protected override void UpdatePrepareSpecialSkill()
		{
			base.UpdatePrepareSpecialSkill();
			
			if(m_IsSpecialSkillActive) {
				AnimatorStateInfo state = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
				// Ready only once the animator is in a state tagged "StartSpecialSkill" and at
				// least 75% through it; for example 0.7 stays false and 0.8 passes.
				m_ReadyToSpecialSkill = state.IsTag("StartSpecialSkill") && state.normalizedTime >= 0.75f;
			}
		}
		
		protected override void EnterInPrepareSpecialSkill()
		{
			base.EnterInPrepareSpecialSkill();
			
			if(m_IsSpecialSkillActive) {
				SetAnimatorTeam();
				SetAnimatorState(EAnimatorState.SpecialSkill);
				// Collision notification stays on from preparation until
				// ExitFromFinishSpecialSkill turns it off.
				if(m_Repulser != null) m_Repulser.NotifyCollisionToParent = true;
				Avatar.PlaySound("SpecialSkill_Effect", true, 1.0f, Avatar.Transform);
			}
		}
		
		protected override void EnterInSpecialSkill()
		{
			base.EnterInSpecialSkill();
			
			if(m_IsSpecialSkillActive) {
				m_Animator.AnimSpeed = c_AnimatorSpeed;
				// Restarts the timer that ShouldExitSpecialSkill compares with c_DribbleDuration.
				m_DribbleTime = 0.0f;
			}
		}
		
		protected override void ExitFromSpecialSkill()
		{
			base.ExitFromSpecialSkill();
			
			// Idle is set even when the skill is not active.
			SetAnimatorState(EAnimatorState.Idle);
		}
		
		protected override void UpdateSpecialSkill()
		{
			base.UpdateSpecialSkill();
			
			if(m_IsSpecialSkillActive) m_DribbleTime += Time.deltaTime;
		}
		
		protected override bool ShouldExitSpecialSkill()
		{
			bool should = base.ShouldExitSpecialSkill();
			
			if (m_IsSpecialSkillActive) {
				// Both must hold; if the base agrees at 0.1 s, the exit still waits until 0.15 s
				// has passed.
				should &= (m_DribbleTime >= c_DribbleDuration);
			}
			
			// The animator goes idle as soon as the exit is decided, before ExitFromSpecialSkill
			// sets it again.
			if(should) SetAnimatorState(EAnimatorState.Idle);
			
			return should;
		}
		
		protected override void ExitFromFinishSpecialSkill()
		{
			base.ExitFromFinishSpecialSkill();
			
			// Undoes c_AnimatorSpeed whether or not the skill was active.
			m_Animator.AnimSpeed = 1.0f;
			m_CollideWith = null;
			
			if(m_Repulser != null) m_Repulser.NotifyCollisionToParent = false;
		}
		
		protected override bool ShouldExitFinishSpecialSkill()
		{
			bool should = base.ShouldExitFinishSpecialSkill();
			
			if(m_IsSpecialSkillActive) {
				AnimatorStateInfo state = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
				// Same 75% rule as preparation, on the "EndSpecialSkill" tag.
				should &= (state.IsTag("EndSpecialSkill") && state.normalizedTime >= 0.75f);
			}
			
			return should;
		}
		
		public override void CollisionWithAvatar(Avatar otherAvatar)
		{
			base.CollisionWithAvatar(otherAvatar);
			// Only the latest collision is kept. It stays until IsDribbleEvent consumes it while
			// the skill is active, or until the skill finishes.
			m_CollideWith = otherAvatar;
		}
		
		#endregion
		
		#region Builder-like object to work with decorators

		new public class Builder: AAvatarDecoratorBase<AvatarDecoratorIntentionalFoolersSS>.Builder<AvatarDecoratorIntentionalFoolersSS.Builder>
		{
			#region Constructors and Singleton Implementation
			
			private Builder() { }
			
			/// <summary>
			/// Returns the instance SingletonConstructor already holds. Otherwise, if no creator is
			/// registered, it logs a warning and registers this method, then returns a fresh
			/// Builder that is not stored here.
			/// </summary>
			public static TalreVia CreateInstance()
			{
				Type me = typeof(Builder);
				if(SingletonConstructor.ContainsInstance(me)) {
					return  SingletonConstructor.GetInstanceTable(me);
				}
				if(!SingletonConstructor.ContainsConstructor(me)) {
					Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
					SingletonConstructor.PushCreatorTable(me, CreateInstance);
				}
				
				TalreVia ret = new Builder();
				return ret;
			}
			
			#endregion
			
			#region Public Methods for the builder

			public override AAvatarDecoratorBase<AvatarDecoratorIntentionalFoolersSS> Build(IAvatarComponent component)
			{
				// The "as" cast gives null when the component does not implement the typed
				// interface, and that null reaches the constructor.
				return new AvatarDecoratorIntentionalFoolersSS(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
			}
			
			#endregion
		}
		
		#endregion
	
	}
}
