/*
 * Gives one team's avatar a dribble-started special skill that turns the avatar with the ball and
 * shows ball and trail effects for a fixed time. The constructor activates the team's skill
 * object, hides its Ball and Trail children, and adds two curve detectors: one drives the object's
 * particles at the ball node, the other plays a sound at the right hand. Preparing starts the
 * skill animation and waits for 60% of the start clip. The skill phase then runs 0.625 seconds at
 * animation speed 1.625. The finish waits for 70% of the end clip before speed 1.0 is restored.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using JalbeVio.DecoratableBehaviour;

namespace Foosball.Avatar
{
	/**
	 * @brief 'Special Skill' extension for a 'Avatar'.
	 */
	public class AvatarDecoratorGranatesSS : AvatarDecoratorDribbleSS<AvatarDecoratorGranatesSS>
	{
		#region Builder

		public new class Builder : AAvatarDecoratorBase<AvatarDecoratorGranatesSS>.Builder<AvatarDecoratorGranatesSS.Builder>
		{
			private Builder()
			{
			}
			
			/// <summary>
			/// Reuses the Builder held in the singleton table if there is one; otherwise it ensures
			/// a creator is registered, warning first, and returns a new Builder.
			/// </summary>
			public static new JalbeVio.TalreVia CreateInstance()
			{
				if(JalbeVio.SingletonConstructor.ContainsInstance(typeof(Builder)))
				{
					return JalbeVio.SingletonConstructor.GetInstanceTable(typeof(Builder));
				}
				
				if(!JalbeVio.SingletonConstructor.ContainsConstructor(typeof(Builder)))
				{
					JalbeVio.Logger.Log("Warning", 
					                   "Builder.CreateInstance() was called without being defined in SingletonCreator "+
					                   "tables. This function is not meant to be used directly!");
					JalbeVio.SingletonConstructor.PushCreatorTable(typeof(Builder),CreateInstance);
				}
				
				return new Builder();
			}
			
			public override AAvatarDecoratorBase<AvatarDecoratorGranatesSS> Build(IAvatarComponent component)
			{
				// A component that does not implement the typed interface reaches the constructor
				// as null through the 'as' cast.
				return new AvatarDecoratorGranatesSS(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate,IAvatarComponent>);
			}
		}

		#endregion
		
		#region Constructor
		public AvatarDecoratorGranatesSS(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate,IAvatarComponent> internalComponent)
			: base(ETeam.Granates, internalComponent)
		{
			
			Avatar.ActivateSkillObject(ESpecialSkillObject.FoosballGranatesSSFX, true);
			
			CurveEventDetector ssStart = Avatar.GameObject.AddComponent<CurveEventDetector>();
			ssStart.m_CurveName = "GFX_specialSkill";
			ssStart.m_CurveValue = 0.3f;
			// Particles follow the ball node once the GFX_specialSkill curve reaches 0.3; the
			// particle object is attached only when the skill object is valid.
			ssStart.m_AffectedNode = JalbeVio.Finder.FindTransform(Avatar.Transform, "Ball_Node_Translate", false);
			ssStart.m_ParticlesAnimators = new ParticlesAnimator[1];
			ssStart.m_ParticlesAnimators[0] = new ParticlesAnimator();
			ssStart.m_ParticlesAnimators[0].m_InstantiateParticles = false;
			ssStart.m_ParticlesAnimators[0].m_StopAtLeave = true;
			GameObject ballFX = Avatar.GetSpecialSkillObject(ESpecialSkillObject.FoosballGranatesSSFX);
			if(ballFX.IsValid("AvatarDecoratorGranates.SSFX"))
			{
				ssStart.m_ParticlesAnimators[0].m_ObjectWithParticles = ballFX;
				m_BallFX = JalbeVio.Finder.FindGameObject(ballFX, "Ball", false);
				if(m_BallFX != null)
				{
					m_BallFX.SetActive(false); // Disable ball fx
				}
				m_Trail = JalbeVio.Finder.FindGameObject(ballFX, "Trail", false);
				if(m_Trail != null)
				{
					m_Trail.SetActive(false); // Disable trail fx
				}
			}

			// This detector is given no sounds; the second detector below handles audio.
			ssStart.m_SoundEffects = new SoundEffect[0];


			CurveEventDetector sndStart = Avatar.GameObject.AddComponent<CurveEventDetector>();
			sndStart.m_CurveName = "SFX_SpecialSkill";
			sndStart.m_CurveValue = 0.2f;
			sndStart.m_AffectedNode = JalbeVio.Finder.FindTransform(Avatar.Transform, "BipedMan R Hand", false);
			sndStart.m_SoundEffects = new SoundEffect[1];
			sndStart.m_SoundEffects[0] = new SoundEffect();
			sndStart.m_SoundEffects[0].m_RandomSound = true;
			sndStart.m_SoundEffects[0].m_SoundId = "SpecialSkill_Effect";
			sndStart.SoundsInterface = Avatar;
		}
		#endregion

		#region Methods
		public override IAvatarComponent RemoveDecorator()
		{
			// The ball effect is hidden before the decorator is taken off, so it is not left
			// showing on the avatar.
			if(m_BallFX != null)
			{
				m_BallFX.SetActive(false);
			}
			return base.RemoveDecorator();
		}

		public override bool IsDribbleInvincible()
		{
			return base.IsDribbleInvincible();
		}

		protected override void UpdatePrepareSpecialSkill()
		{
			
			base.UpdatePrepareSpecialSkill();
			if(m_IsSpecialSkillActive)
			{
				AnimatorStateInfo state = m_Animator.GetCurrentAnimatorStateInfo(0);
				// Recomputed on every prepare update, so readiness follows the animation and is
				// true only while the SSStart-tagged state is at 60% or later.
				m_ReadyToSpecialSkill					= (state.IsTag(c_SSStartTag) && (state.normalizedTime >= 0.6f));
			}
		}

		protected override void EnterInPrepareSpecialSkill()
		{
			base.EnterInPrepareSpecialSkill();
			if(m_IsSpecialSkillActive)
			{
				// Animation and sound start already in prepare, so the start clip that
				// UpdatePrepareSpecialSkill watches is playing.
				SetAnimatorTeam();
				SetAnimatorState(EAnimatorState.SpecialSkill);
				Avatar.PlaySound("SpecialSkill_Effect", true, 1.0f, Avatar.Transform);
			}
		}

		public override void SpecialSkill(Vector3 direction)
		{
			if(m_IsSpecialSkillActive)
			{
				// An input whose squared length is at most 1e-5 (length about 0.0032 or less)
				// counts as none, and the avatar turns toward its own forward instead.
				if(direction.sqrMagnitude <= 1E-5)
				{
					direction								= Avatar.Forward;
				}
				// The step is 540 degrees per second in radians, scaled by frame time and both
				// ease factors. At 60 fps with the ease factors at 1, that is about 0.157 radians,
				// or 9 degrees, per frame.
				Orient(direction, c_RotationSpeedWithBall *
				                    Time.deltaTime * Avatar.Stats.MoveEasiness * Avatar.MoveEasinessCoef);
			}
			base.SpecialSkill(direction);
		}

		protected override void EnterInSpecialSkill()
		{
			base.EnterInSpecialSkill();

			if(m_IsSpecialSkillActive)
			{
				if(m_BallFX != null)
				{
					m_BallFX.SetActive(true);
				}
				if(m_Trail != null)
				{
					m_Trail.SetActive(true);
				}
				
				// Start the dribble movement and animation
				m_Animator.AnimSpeed						= 1.625f;
				// The timer restarts on each skill entry, so every run lasts the full duration.
				m_DribbleTime							= 0;
			}
		}

		protected override void ExitFromSpecialSkill()
		{
			base.ExitFromSpecialSkill();
			SetAnimatorState(EAnimatorState.Idle);

			if(m_BallFX != null)
			{
				m_BallFX.SetActive(false);
			}
			if(m_Trail != null)
			{
				m_Trail.SetActive(false);
			}
		}

		protected override void UpdateSpecialSkill()
		{
			base.UpdateSpecialSkill();
			if(m_IsSpecialSkillActive)
			{
				// Update the timer while the dribble is done
				m_DribbleTime 						+= Time.deltaTime;
			}
		}

		protected override bool ShouldExitSpecialSkill()
		{
			bool result = base.ShouldExitSpecialSkill();
			if(m_IsSpecialSkillActive)
			{
				// With c_DribbleDuration at 0.625 and 60 fps, this first holds on about the 38th
				// skill update.
				result &= (m_DribbleTime >= c_DribbleDuration);
			}
			return result;
		}

		protected override void ExitFromFinishSpecialSkill()
		{
			// Undoes the 1.625 animation speed set on entering the skill.
			base.ExitFromFinishSpecialSkill();
			
			// Stop the dribble movement and animation
			m_Animator.AnimSpeed						= 1.0f;
		}
		
		protected override bool ShouldExitFinishSpecialSkill()
		{
			bool result = base.ShouldExitFinishSpecialSkill();
			if(m_IsSpecialSkillActive)
			{
				AnimatorStateInfo state = m_Animator.GetCurrentAnimatorStateInfo(0);
				// The finish ends once the SSEnd-tagged state reaches 70%.
				result &= (state.IsTag(c_SSEndTag) && (state.normalizedTime >= 0.7f));
			}
			return result;
		}
		#endregion

		#region Attributes
		// Attributes
		private static readonly float c_RotationSpeedWithBall = 540 * Mathf.Deg2Rad;
		private static readonly float c_DribbleDuration = 0.625f; // The number of seconds that are considered dribbling, after that the special skill is over
		private static readonly float c_AnimatorSpeed = 1.625f; // This value depends on the animation setup.
		
		private float m_DribbleTime 							= 0;    // The timer used to check if the dribble is over
		private GameObject m_BallFX								= null; // The fx to use when doing the dribbling
		private GameObject m_Trail								= null; // The fx to use when doing the dribbling
		#endregion
	}
}
