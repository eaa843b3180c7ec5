/*
 * Adds the IntentionalFoolers team's special skill on top of the dribble special skill: a short
 * dribble during which touching another avatar is recorded and reported as that avatar's dribble
 * event. The constructor attaches a particle detector and a sound detector to the avatar and looks
 * up an AvatarRepulser under the pelvis bone. Entering the prepare phase switches the animator to
 * the special skill state and sets the repulser's NotifyCollisionToParent flag.
 * CollisionWithAvatar stores the other avatar, and IsDribbleEvent hands it out once. The skill
 * phase lasts c_DribbleDuration seconds at 1.5x animator speed, and finishing restores the speed
 * and clears the collision and the flag.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.DecoratableBehaviour;
using static MelvoNia.Constants.Game;
using JalbeVio.Anim;
using Foosball.Avatar;
using Foosball.Avatar.Helpers;

namespace Foosball.Avatar
{
	public class AvatarDecoratorIntentionalFoolersSS : AvatarDecoratorDribbleSS<AvatarDecoratorIntentionalFoolersSS>
	{
		public class Builder : AAvatarDecoratorBase<AvatarDecoratorIntentionalFoolersSS>.Builder<AvatarDecoratorIntentionalFoolersSS.Builder>
		{
			private Builder() { }
			
			/// <summary>
			/// Returns the instance already held by SingletonConstructor if there is one.
			/// Otherwise, when no creator is registered for this type, it logs a warning and
			/// registers itself as the creator before returning a new Builder; this method does not
			/// store that new Builder.
			/// </summary>
			public new static TalreVia CreateInstance()
			{
			    if (SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorIntentionalFoolersSS.Builder)))
			        return SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorIntentionalFoolersSS.Builder));

			    if (!SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorIntentionalFoolersSS.Builder)))
			    {
			        Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                    SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorIntentionalFoolersSS.Builder), CreateInstance);
			    }
			
			    return new AvatarDecoratorIntentionalFoolersSS.Builder();
			}

			public override AAvatarDecoratorBase<AvatarDecoratorIntentionalFoolersSS> Build(IAvatarComponent component)
			{
				// The `as` cast passes null to the constructor when the component is not of the
				// typed interface.
				return new AvatarDecoratorIntentionalFoolersSS(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
			}
		}
		
		private const float c_RotationSpeedWithBall = 9.424778f;
		
		/// <summary>
		/// Used twice: as the curve value that both detectors react to, and as the length of the
		/// skill phase in ShouldExitSpecialSkill.
		/// </summary>
		private const float c_DribbleDuration = 0.2f;
		
		private const float c_AnimatorSpeed = 1.5f;
				
		/// <summary>
		/// Stays null when the pelvis object is not valid, so every use is null-checked.
		/// </summary>
		private Foosball.Avatar.Helpers.AvatarRepulser m_Repulser;
				
		private float m_DribbleTime;
				
		/// <summary>
		/// Last avatar touched; set by CollisionWithAvatar and cleared by IsDribbleEvent or by
		/// ExitFromFinishSpecialSkill.
		/// </summary>
		private Avatar m_CollideWith;
		
		#region Constructor
		
		public AvatarDecoratorIntentionalFoolersSS(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent)
			: base(ETeam.IntentionalFoolers, internalComponent)
		{
	        this.Avatar.ActivateSkillObject(ESpecialSkillObject.FoosballIntentionalFoolersSSFX, true);

			CurveEventDetector foolersFXCED = this.Avatar.GameObject.AddComponent<CurveEventDetector>();
			foolersFXCED.m_CurveName = "GFX_specialSkill";
			foolersFXCED.m_CurveValue = c_DribbleDuration;
			foolersFXCED.m_AffectedNode = Finder.FindTransform(this.Avatar.Transform, "Man_Body");
			foolersFXCED.m_ParticlesAnimators = new ParticlesAnimator[1];
			foolersFXCED.m_ParticlesAnimators[0] = new ParticlesAnimator();
			foolersFXCED.m_ParticlesAnimators[0].m_InstantiateParticles = false;
			foolersFXCED.m_ParticlesAnimators[0].m_ResetPosition = false;
			foolersFXCED.m_ParticlesAnimators[0].m_StopAtLeave = true;
			GameObject foolersFXGameObject = this.Avatar.GetSpecialSkillObject(ESpecialSkillObject.FoosballIntentionalFoolersSSFX);
			// If the FX object is missing, the detector is left with no particle object, but it is
			// still added.
			if (foolersFXGameObject.IsValid("AvatarDecoratorIntentionalFoolers.SSFX"))
			{
				foolersFXCED.m_ParticlesAnimators[0].m_ObjectWithParticles = foolersFXGameObject;
			}
			foolersFXCED.m_SoundEffects = new SoundEffect[0];

			CurveEventDetector foolersSfxCED = this.Avatar.GameObject.AddComponent<CurveEventDetector>();
			foolersSfxCED.m_CurveName = "SFX_SpecialSkill";
			foolersSfxCED.m_CurveValue = c_DribbleDuration;
			foolersSfxCED.m_AffectedNode = Finder.FindTransform(this.Avatar.Transform, "BipedMan R Hand");
			foolersSfxCED.m_SoundEffects = new SoundEffect[1];
			foolersSfxCED.m_SoundEffects[0] = new SoundEffect();
			foolersSfxCED.m_SoundEffects[0].m_RandomSound = true;
			foolersSfxCED.m_SoundEffects[0].m_SoundId = "SpecialSkill_Effect";
			foolersSfxCED.SoundsInterface = this.Avatar;

			GameObject repulse = Finder.FindGameObject(this.Avatar.transform, "BipedMan Pelvis");
			if(repulse.IsValid("AvatarDecoratorIntentionalFoolers.Repulser"))
			{
				m_Repulser = repulse.GetComponent<AvatarRepulser>();
			}
		}
		
		#endregion
		
		public override IAvatarComponent RemoveDecorator ()
		{
			if(m_Repulser != null)
			{
				// Clears the flag before base removal, so it is not left set when the decorator is
				// removed in the middle of a skill.
				m_Repulser.NotifyCollisionToParent = false;			
			}
			
			return base.RemoveDecorator ();
		}

		#region Specialization
		
		public override bool IsDribbleInvincible ()
		{
			// While the skill is active the avatar cannot be dribbled, whatever the base decides.
			if(m_IsSpecialSkillActive)
			{
				return true;
			}
			return base.IsDribbleInvincible ();
		}
		
		public override bool IsDribbleEvent(Foosball.Observation.AvatarFinishedActionObservable observableObject)
		{
			bool result = base.IsDribbleEvent (observableObject);
			
			// The stored collision is consumed: the first call reports the touched avatar's
			// Director and returns true, and later calls fall back to the base result until
			// another collision is stored.
			if(m_IsSpecialSkillActive && m_CollideWith != null)
			{
				observableObject.Event.m_AvatarParam = m_CollideWith.Director;
				result = true;
				
				m_CollideWith = null;
			}
			
			return result;
		}
		
		protected override void UpdatePrepareSpecialSkill()
		{
			base.UpdatePrepareSpecialSkill();
			
			if(m_IsSpecialSkillActive)
			{
				AnimatorStateInfo animState = m_Animator.GetCurrentAnimatorStateInfo(0);
				// Recomputed every frame. It becomes true only once a StartSpecialSkill-tagged
				// state on layer 0 reaches 75% of its clip. For example, normalizedTime 0.8 gives
				// true, and 0.7 or an untagged state gives false.
				m_ReadyToSpecialSkill = animState.IsTag("StartSpecialSkill") && animState.normalizedTime >= 0.75f;
			}
		}
		
		protected override void EnterInPrepareSpecialSkill()
		{
			base.EnterInPrepareSpecialSkill();
			
			if(m_IsSpecialSkillActive)
			{
				SetAnimatorTeam();
				SetAnimatorState(EAnimatorState.SpecialSkill);
				
				if(m_Repulser != null)
				{
					m_Repulser.NotifyCollisionToParent = true;
				}
				
				// Plays SpecialSkill_Effect directly, in addition to the detector on the same
				// sound id, which fires off the animation curve.
				Avatar.PlaySound("SpecialSkill_Effect", true, 1.0f, Avatar.Transform);
			}
		}
		
		protected override void EnterInSpecialSkill()
		{
			base.EnterInSpecialSkill();
			
			if(m_IsSpecialSkillActive)
			{
				m_Animator.AnimSpeed = c_AnimatorSpeed;
				// Restarts the timer that ShouldExitSpecialSkill compares with c_DribbleDuration.
				m_DribbleTime = 0.0f;
			}
		}
		
		protected override void ExitFromSpecialSkill()
		{
			base.ExitFromSpecialSkill();
		
			// Runs even when the skill is inactive, so the animator always returns to Idle here.
			SetAnimatorState(EAnimatorState.Idle);
		}
		
		protected override void UpdateSpecialSkill()
		{
			base.UpdateSpecialSkill();
			
			if(m_IsSpecialSkillActive)
			{
				// Time.deltaTime is scaled by Time.timeScale, so the timer slows down with the
				// game clock. At an unscaled 60 fps, 0.2 s is reached after about 12 frames.
				m_DribbleTime += Time.deltaTime;
			}
		}
		
		protected override bool ShouldExitSpecialSkill()
		{
			bool result = base.ShouldExitSpecialSkill();
			
			if(m_IsSpecialSkillActive)
			{
				// The base can only be narrowed here: both the base condition and the elapsed time
				// must agree.
				result &= m_DribbleTime >= c_DribbleDuration;
			}
			
			if(result)
			{
				// Side effect inside a query: Idle is requested as soon as exit is decided,
				// including when the skill is inactive and the base alone says exit.
				SetAnimatorState(EAnimatorState.Idle);	
			}
			
			return result;
		}
		
		protected override void ExitFromFinishSpecialSkill()
		{
		    base.ExitFromFinishSpecialSkill();
			
			// Resets the speed unconditionally, although it is raised only when the skill is
			// active.
			m_Animator.AnimSpeed = 1.0f;
			// Clearing here stops a collision from this skill from being reported by a later
			// IsDribbleEvent.
			m_CollideWith = null;
			
			if(m_Repulser != null)
			{
				m_Repulser.NotifyCollisionToParent = false;			
			}
		}
		
		protected override bool ShouldExitFinishSpecialSkill()
		{
			bool result = base.ShouldExitFinishSpecialSkill();
			
			if(m_IsSpecialSkillActive)
			{
				AnimatorStateInfo animState = m_Animator.GetCurrentAnimatorStateInfo(0);
				// Same 75% rule as the prepare phase, applied to an EndSpecialSkill-tagged state.
				result &= animState.IsTag("EndSpecialSkill") && animState.normalizedTime >= 0.75f;
			}
			
			return result;
		}
		
		public override void CollisionWithAvatar (Avatar otherAvatar)
		{
			base.CollisionWithAvatar (otherAvatar);
		
			// Stored even outside the skill; a later collision overwrites an earlier one until
			// IsDribbleEvent consumes it or the skill finishes.
			m_CollideWith = otherAvatar;
		}
		
		#endregion
	}
}
