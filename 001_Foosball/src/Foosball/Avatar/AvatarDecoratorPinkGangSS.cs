/*
 * Adds the PinkGang team's special skill on top of the dribble special skill: a dribble of fixed
 * length, during which the avatar can still be steered and three extra animator layers are fully
 * weighted. The constructor attaches three CurveEventDetector components: a particle effect on the
 * right hand, an effect sound and a voice sound, all on the right hand. Entering the skill resets
 * a timer, raises the arm and chest layers to weight 1 and switches the animator state. Each
 * update adds frame time, and the skill may end after 1.3 s. Leaving the skill, or removing the
 * decorator, drops the layer weights back to 0.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.DecoratableBehaviour;
using static MelvoNia.Constants.Game;
using JalbeVio.Anim;
using Foosball.Avatar;

namespace Foosball.Avatar
{
	public class AvatarDecoratorPinkGangSS : AvatarDecoratorDribbleSS<AvatarDecoratorPinkGangSS>
	{
		public class Builder : AAvatarDecoratorBase<AvatarDecoratorPinkGangSS>.Builder<AvatarDecoratorPinkGangSS.Builder>
		{
			private Builder() { }
			
			public new static TalreVia CreateInstance()
			{
			    // Returns the instance SingletonConstructor already holds. Otherwise it registers
			    // itself as the creator when none is registered, logging a warning, and returns a
			    // new Builder without storing it.
			    if (SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorPinkGangSS.Builder)))
			        return SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorPinkGangSS.Builder));

			    if (!SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorPinkGangSS.Builder)))
			    {
			        Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                    SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorPinkGangSS.Builder), CreateInstance);
			    }
			
			    return new AvatarDecoratorPinkGangSS.Builder();
			}

			public override AAvatarDecoratorBase<AvatarDecoratorPinkGangSS> Build(IAvatarComponent component)
			{
				// The `as` cast passes null to the constructor when the component is not of the
				// typed interface.
				return new AvatarDecoratorPinkGangSS(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
			}
		}
		
		private const float c_DribbleDuration = 1.3f;

		private const float c_RotationSpeedWithBall = 9.424778f;
		
		/// <summary>
		/// Animator layer indices for the left arm, right arm and chest overlays; all three are
		/// always set together.
		/// </summary>
		protected const int c_Animator_LArmLayer = 1;
		protected const int c_Animator_RArmLayer = 2;
		protected const int c_Animator_ChestLayer = 3;
		
		private float m_DribbleTime;

		#region Constructor
		
		public AvatarDecoratorPinkGangSS(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent)
			: base(MelvoNia.Constants.Game.ETeam.PinkGang, internalComponent)
		{
	        this.Avatar.ActivateSkillObject(ESpecialSkillObject.FoosballPinkGangSSFX, true);
	        			
			CurveEventDetector pinkGangFXCED = this.Avatar.GameObject.AddComponent<CurveEventDetector>();
			pinkGangFXCED.m_CurveName = "GFX_specialSkill";
			pinkGangFXCED.m_CurveValue = 2.1f;
			pinkGangFXCED.m_AffectedNode = Finder.FindTransform(this.Avatar.Transform, "BipedMan R Hand");
			pinkGangFXCED.m_ParticlesAnimators = new ParticlesAnimator[1];
			pinkGangFXCED.m_ParticlesAnimators[0] = new ParticlesAnimator();
			pinkGangFXCED.m_ParticlesAnimators[0].m_InstantiateParticles = false;
			pinkGangFXCED.m_ParticlesAnimators[0].m_StopAtLeave = true;
			// Unlike the IntentionalFoolers effect, this particle animator resets its position.
			pinkGangFXCED.m_ParticlesAnimators[0].m_ResetPosition = true;
			GameObject pinkGangFXGameObject = this.Avatar.GetSpecialSkillObject(ESpecialSkillObject.FoosballPinkGangSSFX);
			if (pinkGangFXGameObject.IsValid("AvatarDecoratorPinkGang.SSFX"))
			{
				pinkGangFXCED.m_ParticlesAnimators[0].m_ObjectWithParticles = pinkGangFXGameObject;
			}
			
			CurveEventDetector pinkGangSfxCED = this.Avatar.GameObject.AddComponent<CurveEventDetector>();
			pinkGangSfxCED.m_CurveName = "SFX_SpecialSkill";
			// Both sound detectors listen to the same SFX_SpecialSkill curve: the effect sound
			// reacts at value 0.2 and the voice at 0.3.
			pinkGangSfxCED.m_CurveValue = 0.2f;
			pinkGangSfxCED.m_AffectedNode = Finder.FindTransform(this.Avatar.Transform, "BipedMan R Hand");
			pinkGangSfxCED.m_SoundEffects = new SoundEffect[1];
			pinkGangSfxCED.m_SoundEffects[0] = new SoundEffect();
			pinkGangSfxCED.m_SoundEffects[0].m_RandomSound = true;
			pinkGangSfxCED.m_SoundEffects[0].m_SoundId = "SpecialSkill_Effect";
			pinkGangSfxCED.SoundsInterface = this.Avatar;
			
			CurveEventDetector pinkGangVoicesSFXCED = this.Avatar.GameObject.AddComponent<CurveEventDetector>();
			pinkGangVoicesSFXCED.m_CurveName = "SFX_SpecialSkill";
			pinkGangVoicesSFXCED.m_CurveValue = 0.3f;
			pinkGangVoicesSFXCED.m_AffectedNode = Finder.FindTransform(this.Avatar.Transform, "BipedMan R Hand");
			pinkGangVoicesSFXCED.m_SoundEffects = new SoundEffect[1];
			pinkGangVoicesSFXCED.m_SoundEffects[0] = new SoundEffect();
			pinkGangVoicesSFXCED.m_SoundEffects[0].m_RandomSound = true;
			pinkGangVoicesSFXCED.m_SoundEffects[0].m_SoundId = "SpecialSkill_Voice";
			pinkGangVoicesSFXCED.SoundsInterface = this.Avatar;
		}
		
		#endregion

		public override IAvatarComponent RemoveDecorator ()
		{
			// Zeroing the weights before base removal keeps the overlay layers from staying at
			// weight 1 if the decorator is removed mid-skill.
			m_Animator.animator.SetLayerWeight(c_Animator_LArmLayer, 0.0f);
			m_Animator.animator.SetLayerWeight(c_Animator_RArmLayer, 0.0f);
			m_Animator.animator.SetLayerWeight(c_Animator_ChestLayer, 0.0f);
		
			return base.RemoveDecorator ();
		}
		
		#region Specialization
		
		public override bool IsDribbleEvent(Foosball.Observation.AvatarFinishedActionObservable observableObject)
		{
			// Every finished action counts as a dribble event; the base check is not used.
			return true;
		}
		
		#endregion

        protected override void EnterInPrepareSpecialSkill()
        {
            base.EnterInPrepareSpecialSkill();

            if (m_IsSpecialSkillActive)
            {
                // Ready as soon as prepare is entered, so nothing in this class holds the avatar
                // in the prepare phase.
                m_ReadyToSpecialSkill = true;
            }
        }
		
		#region AAvatarDecorator implementation

		public override void SpecialSkill (Vector3 direction)
		{
			base.SpecialSkill(direction);
			
		    // A squared length of 1e-05 or less (a length of about 0.0032 or less) counts as no
		    // input, so the avatar keeps facing forward instead of orienting toward a zero vector.
		    if (direction.sqrMagnitude <= 1e-05f)
		    {
		        direction = Avatar.Forward;
		    }
			
			// The turn step scales with frame time and with the avatar's move stats. For example,
			// with MoveEasiness 1, a coefficient of 1 and deltaTime 0.02, the step is 9.424778 ×
			// 0.02 ≈ 0.1885.
			Orient(direction, c_RotationSpeedWithBall * Time.deltaTime * Avatar.Stats.MoveEasiness * Avatar.MoveEasinessCoef);			
		}

		public override void SpecialSkillDribbleDone ()
		{
			base.SpecialSkillDribbleDone ();
		}
		
		protected override void EnterInSpecialSkill ()
		{
			base.EnterInSpecialSkill ();

			if (m_IsSpecialSkillActive)
			{
				// Restarts the 1.3 s count used by ShouldExitSpecialSkill.
				m_DribbleTime = 0.0f;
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
			
			if (m_IsSpecialSkillActive)
			{
				// Scaled game time, so a slowed timeScale lengthens the skill in real time.
				m_DribbleTime += Time.deltaTime;
			}
        }
		
		protected override void ExitFromSpecialSkill ()
		{
			base.ExitFromSpecialSkill ();
			
			if (m_IsSpecialSkillActive)
			{
				m_Animator.animator.SetLayerWeight(c_Animator_LArmLayer, 0.0f);
				m_Animator.animator.SetLayerWeight(c_Animator_RArmLayer, 0.0f);
				m_Animator.animator.SetLayerWeight(c_Animator_ChestLayer, 0.0f);
			}
			
			// Runs whether or not the skill was active: if the team's special skill is no longer
			// enabled, its special skill component is reset.
			if(!Avatar.Team.IsSpecialSkillEnabled())
			{
				Avatar.Team.ResetSpecialSkillComponent();
			}
		}
		
		protected override bool ShouldExitSpecialSkill ()
		{
			bool result = base.ShouldExitSpecialSkill();
			
			if(m_IsSpecialSkillActive)
			{
				// Both the base condition and c_DribbleDuration must agree. At an unscaled 60 fps,
				// 1.3 s is about 78 frames.
				result &= m_DribbleTime >= c_DribbleDuration;
			}
			
			return result;
		}
				
		#endregion
	}
}
