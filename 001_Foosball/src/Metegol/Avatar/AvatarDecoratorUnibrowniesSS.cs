/*
 * Gives the Unibrownies team a pass-based special skill, with start effects driven by animation
 * curves and an end particle object that is hidden once its particles stop. The constructor
 * activates the start effect object and adds one detector for start particles on
 * "GFX_specialSkill". It adds a second detector for a random effect sound on "SFX_SpecialSkill"
 * and caches the end ParticleSystem. Every controller update, in any state, checks that system and
 * deactivates the end object after it has stopped. While the skill is active, FinishSpecialSkill
 * also waits for the tagged animation to pass 67% of its time.
 */
using UnityEngine;

using Sports.Actor;
using MelvoNia.Constants;
using static MelvoNia.Constants.Game;
using Metegol.Field;
using JalbeVio.DecoratableBehaviour;
using JalbeVio;

//-----------------------------------------------------------------------------

namespace Metegol.Avatar
{
	//-------------------------------------------------------------------------
	public class AvatarDecoratorUnibrowniesSS : AvatarDecoratorPassSS<AvatarDecoratorUnibrowniesSS>
	{
		// Data & Attributes - - - - - - - - - - - - - - - - - - - - - - -
		
		private ParticleSystem m_ParticlesFXEnd;

		// Public Methods and Accessors - - - - - - - - - - - - - - - - - -

		public AvatarDecoratorUnibrowniesSS( IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent )
			: base( ETeam.Unibrownies, internalComponent )
		{
			Avatar.ActivateSkillObject( ESpecialSkillObject.FoosballUnibrowniesSSFXStart, true );
			
			CurveEventDetector t_CurveEventDet = Avatar.GameObject.AddComponent<CurveEventDetector>();
			t_CurveEventDet.m_CurveName = "GFX_specialSkill";
			// Threshold 0.1 on the GFX curve; this detector carries particles only, and its sound
			// array is set empty below.
			t_CurveEventDet.m_CurveValue = 0.1f;
			t_CurveEventDet.m_AffectedNode = Finder.FindTransform( Avatar.Transform, "Ball_Node_Translate" );
			t_CurveEventDet.m_ParticlesAnimators = new ParticlesAnimator[ 1 ];
			t_CurveEventDet.m_ParticlesAnimators[ 0 ] = new ParticlesAnimator();
			t_CurveEventDet.m_ParticlesAnimators[0].m_InstantiateParticles = false;
			t_CurveEventDet.m_ParticlesAnimators[0].m_StopAtLeave = true;
			
			GameObject particlesObject = Avatar.GetSpecialSkillObject( ESpecialSkillObject.FoosballUnibrowniesSSFXStart );
			if(particlesObject.IsValid("AvatarDecoratorUnibrownies.SSFXStart"))
			{
				t_CurveEventDet.m_ParticlesAnimators[0].m_ObjectWithParticles = particlesObject;
			}

			t_CurveEventDet.m_SoundEffects = new SoundEffect[ 0 ];

			CurveEventDetector t_CurveEventDetector_2 = Avatar.GameObject.AddComponent<CurveEventDetector>();
			t_CurveEventDetector_2.m_CurveName = "SFX_SpecialSkill";
			// Threshold 0.2 on the SFX curve, with no particles and one random
			// "SpecialSkill_Effect" sound played through the avatar.
			t_CurveEventDetector_2.m_CurveValue = 0.2f;
			t_CurveEventDetector_2.m_AffectedNode = Finder.FindTransform( Avatar.Transform, "Ball_Node_Translate" );
			t_CurveEventDetector_2.m_ParticlesAnimators = new ParticlesAnimator[ 0 ];
			t_CurveEventDetector_2.m_SoundEffects = new SoundEffect[ 1 ];
			t_CurveEventDetector_2.m_SoundEffects[ 0 ] = new SoundEffect();
			t_CurveEventDetector_2.m_SoundEffects[ 0 ].m_RandomSound = true;
			t_CurveEventDetector_2.m_SoundEffects[ 0 ].m_SoundId = "SpecialSkill_Effect";
			t_CurveEventDetector_2.SoundsInterface = Avatar;
			
			// The same local is reused for the end object; m_ParticlesFXEnd stays null if the
			// object fails validation or has no ParticleSystem, which turns off the check in
			// OnControllerStateUpdate.
			particlesObject = Avatar.GetSpecialSkillObject( ESpecialSkillObject.FoosballUnibrowniesSSFXEnd );
			if( particlesObject.IsValid("AvatarDecoratorUnibrownies.SSFXEnd"))
			{
				m_ParticlesFXEnd = particlesObject.GetComponent<ParticleSystem>();
			}
		}
		
		public override void OnControllerStateUpdate( int stateIdentifier )
		{
			base.OnControllerStateUpdate( stateIdentifier );

			// Runs after the base for every state id, not only the special-skill states, and
			// deactivates again on each update while the system stays stopped.
			if( m_ParticlesFXEnd != null && m_ParticlesFXEnd.isStopped )
			{
				Avatar.ActivateSkillObject( ESpecialSkillObject.FoosballUnibrowniesSSFXEnd, false );
			}
		}

		protected override bool ShouldExitFinishSpecialSkill()
		{
			bool exit = base.ShouldExitFinishSpecialSkill();

			// When the skill is inactive only the base decides; otherwise the default layer must
			// play a "SpecialSkill" tagged state past 0.67 of its normalized time.
			if( m_IsSpecialSkillActive )
			{
				AnimatorStateInfo stateInfo = m_Animator.GetCurrentAnimatorStateInfo( c_AnimatorDefaultLayer );

				exit &= stateInfo.IsTag("SpecialSkill")
					&& stateInfo.normalizedTime >= 0.67f;
			}

			return exit;
		}

		// Builder Class - - - - - - - - - - - - - - - - - - - - - - - - -

		public class Builder : Builder<Builder>
		{
			private Builder()
				: base()
			{

			}

			public static TalreVia CreateInstance()
			{
				// Returns the registered instance table if present; with no constructor registered
				// it warns and registers CreateInstance, then returns a new Builder.
				if( SingletonConstructor.ContainsInstance(typeof(Builder)) )
				{
					return SingletonConstructor.GetInstanceTable(typeof(Builder));
				}
				else if( SingletonConstructor.ContainsConstructor(typeof(Builder)) == false )
				{
					Logger.Log( "Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!" );
					SingletonConstructor.PushCreatorTable( typeof(Builder), CreateInstance );
				}

				return new Builder();
			}
			
			public override AAvatarDecoratorBase<AvatarDecoratorUnibrowniesSS> Build( IAvatarComponent component )
			{
				// The as cast passes null to the constructor when the component lacks the typed
				// interface.
				return new AvatarDecoratorUnibrowniesSS(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> );
			}
		} // class Builder
		
		// Protected and Private Methods and Accessors - - - - - - - - - - - -
		
		// --- Unity inspector
				
		// --- Animator
		
	} // class AvatarDecoratorUnibrowniesSS

} // namespace Metegol.Avatar
