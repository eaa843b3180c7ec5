/*
 * Sets up the PinkGang team's dribble special skill. The constructor turns on the team's effect
 * object and adds three curve detectors anchored to the right hand. One drives particles from
 * "GFX_specialSkill" at 2.1. The other two read "SFX_SpecialSkill" at 0.2 and 0.3 and play an
 * effect and a voice. While the skill is active, preparation is ready at once. The skill state
 * then raises three animator layers to full weight and lasts at least c_DribbleDuration while
 * SpecialSkill turns the avatar toward the input. Exiting drops those layers and resets the team's
 * special skill component once the team's skill is no longer enabled.
 */
using System;
using JalbeVio;
using JalbeVio.Anim;
using JalbeVio.DecoratableBehaviour;
using static MelvoNia.Constants.Game;
using Metegol.Observation;
using UnityEngine;

namespace Metegol.Avatar
{

	public class AvatarDecoratorPinkGangSS : AvatarDecoratorDribbleSS<AvatarDecoratorPinkGangSS>
	{
		#region Configuration
		/// <summary>
		/// Minimum seconds in the skill state while active; about 78 frames at 60 frames per
		/// second.
		/// </summary>
		private const float c_DribbleDuration = 1.3f;
		/// <summary>
		/// 540 degrees per second in radians, about 9.42, scaled per frame in SpecialSkill.
		/// </summary>
		private const float c_RotationSpeedWithBall = 540.0f * Mathf.Deg2Rad; // 540º/1sec
		#endregion

		#region Private Members
		private float m_DribbleTime;
		#endregion
		
		#region Animator States and Variables "hash"
		/// <summary>
		/// Animator layer indices set to weight 1 on entering the skill state and back to 0 on
		/// exiting it.
		/// </summary>
		protected const int c_Animator_LArmLayer = 1;
		protected const int c_Animator_RArmLayer = 2;
		protected const int c_Animator_ChestLayer = 3;
		#endregion

		#region Constructors
		public AvatarDecoratorPinkGangSS(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(ETeam.PinkGang, internalComponent)
		{
			Avatar.ActivateSkillObject(ESpecialSkillObject.FoosballPinkGangSSFX, true);
			
			CurveEventDetector curveParticles = Avatar.GameObject.AddComponent<CurveEventDetector>();
			curveParticles.m_CurveName = "GFX_specialSkill";
			curveParticles.m_CurveValue = 2.1f;
			curveParticles.m_AffectedNode = JalbeVio.Finder.FindTransform(Avatar.Transform, "BipedMan R Hand");
			curveParticles.m_ParticlesAnimators = new ParticlesAnimator[1];
			curveParticles.m_ParticlesAnimators[0] = new ParticlesAnimator();
			curveParticles.m_ParticlesAnimators[0].m_InstantiateParticles = false;
			curveParticles.m_ParticlesAnimators[0].m_StopAtLeave = true;
			// The particle position is reset each time, unlike the sound detectors below.
			curveParticles.m_ParticlesAnimators[0].m_ResetPosition = true;
			
			GameObject particles = Avatar.GetSpecialSkillObject(ESpecialSkillObject.FoosballPinkGangSSFX);
			if(particles.IsValid("AvatarDecoratorPinkGang.SSFX")) {
				curveParticles.m_ParticlesAnimators[0].m_ObjectWithParticles = particles;
			}
			
			CurveEventDetector curveSoundEffect = Avatar.GameObject.AddComponent<CurveEventDetector>();
			curveSoundEffect.m_CurveName = "SFX_SpecialSkill";
			curveSoundEffect.m_CurveValue = 0.2f;
			curveSoundEffect.m_AffectedNode = JalbeVio.Finder.FindTransform(Avatar.Transform, "BipedMan R Hand");
			
			curveSoundEffect.m_SoundEffects = new SoundEffect[1];
			curveSoundEffect.m_SoundEffects[0] = new SoundEffect();
			curveSoundEffect.m_SoundEffects[0].m_RandomSound = true;
			curveSoundEffect.m_SoundEffects[0].m_SoundId = "SpecialSkill_Effect";
			
			curveSoundEffect.SoundsInterface = Avatar;
			
			// A second detector on the same curve at threshold 0.3 plays the voice. Both
			// detectors are given a SoundsInterface.
			CurveEventDetector curveSoundVoice = Avatar.GameObject.AddComponent<CurveEventDetector>();
			curveSoundVoice.m_CurveName = "SFX_SpecialSkill";
			curveSoundVoice.m_CurveValue = 0.3f;
			curveSoundVoice.m_AffectedNode = JalbeVio.Finder.FindTransform(Avatar.Transform, "BipedMan R Hand");
			
			curveSoundVoice.m_SoundEffects = new SoundEffect[1];
			curveSoundVoice.m_SoundEffects[0] = new SoundEffect();
			curveSoundVoice.m_SoundEffects[0].m_RandomSound = true;
			curveSoundVoice.m_SoundEffects[0].m_SoundId = "SpecialSkill_Voice";
			
			curveSoundVoice.SoundsInterface = Avatar;
		}
		#endregion
		
		#region Abstract methods implementation

		public override bool IsDribbleEvent(AvatarFinishedActionObservable observableObject)
		{
			// Every finished action counts as a dribble event, and the base check is not
			// consulted.
			return true;
		}
		
		protected override void EnterInPrepareSpecialSkill()
		{
			base.EnterInPrepareSpecialSkill();
			
			if(m_IsSpecialSkillActive) {
				// Preparation is ready at once, without waiting for an animation.
				m_ReadyToSpecialSkill = true;
			}
		}
		
		public override void SpecialSkill(Vector3 direction)
		{
			base.SpecialSkill(direction);
			
			// A direction with squared length up to 0.00001, a length of about 0.0032, falls back
			// to Forward so Orient always gets a usable heading.
			if(direction.sqrMagnitude <= 0.00001) direction = Avatar.Forward;			
			// The maximum turn this frame; for example 9.42 rad/s × 0.016 s ≈ 0.15 rad, then
			// scaled by the avatar's move easiness stat and coefficient.
			Orient(direction, c_RotationSpeedWithBall * Time.deltaTime * Avatar.Stats.MoveEasiness * Avatar.MoveEasinessCoef);
		}
		
		public override void SpecialSkillDribbleDone()
		{
			base.SpecialSkillDribbleDone();
		}
		
		protected override void EnterInSpecialSkill()
		{
			base.EnterInSpecialSkill();
			
			if(m_IsSpecialSkillActive) {
				// Restarts the timer that ShouldExitSpecialSkill compares with c_DribbleDuration.
				m_DribbleTime = 0.0f;
				// Full weight on the arm and chest layers lets them play over the base layer for
				// the length of the skill.
				m_Animator.animator.SetLayerWeight(c_Animator_LArmLayer, 1.0f);
				m_Animator.animator.SetLayerWeight(c_Animator_RArmLayer, 1.0f);
				m_Animator.animator.SetLayerWeight(c_Animator_ChestLayer, 1.0f);
				SetAnimatorTeam();
				SetAnimatorState(EAnimatorState.SpecialSkill);
			}
		}

		protected override void UpdateSpecialSkill()
		{
			base.UpdateSpecialSkill();
			
			if(m_IsSpecialSkillActive) m_DribbleTime += Time.deltaTime;
		}
		
		protected override void ExitFromSpecialSkill()
		{
			base.ExitFromSpecialSkill();
			
			if(m_IsSpecialSkillActive) {
				// Cleared only when the skill is active, matching where EnterInSpecialSkill raised
				// them.
				m_Animator.animator.SetLayerWeight(c_Animator_LArmLayer, 0.0f);
				m_Animator.animator.SetLayerWeight(c_Animator_RArmLayer, 0.0f);
				m_Animator.animator.SetLayerWeight(c_Animator_ChestLayer, 0.0f);
			}
			
			// Runs whether or not the skill was active.
			if(!Avatar.Team.IsSpecialSkillEnabled()) {
				Avatar.Team.ResetSpecialSkillComponent();
			}
		}
		
		protected override bool ShouldExitSpecialSkill()
		{
			bool should = base.ShouldExitSpecialSkill();
			
			if (m_IsSpecialSkillActive) {
				// Both must hold; if the base agrees at 1.0 s, the exit still waits until 1.3 s.
				should &= (m_DribbleTime >= c_DribbleDuration);
			}
			
			return should;
		}

		public override bool IsInSpecialSkill()
		{
			// In the skill from its prepare until its finish ends, the span m_IsDribbling covers.
			return m_IsDribbling;
		}
		
		#endregion
		
		#region Builder-like object to work with decorators

		new public class Builder: AAvatarDecoratorBase<AvatarDecoratorPinkGangSS>.Builder<AvatarDecoratorPinkGangSS.Builder>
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

			public override AAvatarDecoratorBase<AvatarDecoratorPinkGangSS> Build(IAvatarComponent component)
			{
				// The "as" cast gives null when the component does not implement the typed
				// interface, and that null reaches the constructor.
				return new AvatarDecoratorPinkGangSS(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
			}
			
			#endregion
		}
		#endregion
	
	}
}
