/*
 * Gives the Tanneds team its shoot special skill, with two curve-driven effect detectors and
 * animator-driven slow motion. One detector fires impact particles and sound from the
 * "GFX_specialSkill" curve, and the other plays the activation sound from "SFX_SpecialSkill". The
 * team skill is switched on when SpecialSkill starts and off only when FinishSpecialSkill ends.
 * While SpecialSkill updates, the global time scale follows the animator's "slowMotion" value. The
 * nested Builder uses the same SingletonConstructor registration as the other team decorators.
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
	public class AvatarDecoratorTannedsSS : AvatarDecoratorShootSS<AvatarDecoratorTannedsSS>
	{
		// Data & Attributes - - - - - - - - - - - - - - - - - - - - - - -
		
		private const float c_ShootSlowMotionTime = 0.1f;

		// Public Methods and Accessors - - - - - - - - - - - - - - - - - -

		public AvatarDecoratorTannedsSS( IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent )
			: base( ETeam.Tanneds, internalComponent )
		{
			Avatar.ActivateSkillObject( ESpecialSkillObject.FoosballTannedsSSFXEnd, true );
			
			CurveEventDetector t_CurveEventDet = Avatar.GameObject.AddComponent<CurveEventDetector>();
			t_CurveEventDet.m_CurveName = "GFX_specialSkill";
			// Threshold 0.7 on the GFX curve; the particle object is reused rather than
			// instantiated and stops when the curve leaves the threshold.
			t_CurveEventDet.m_CurveValue = 0.7f;
			t_CurveEventDet.m_AffectedNode = Finder.FindTransform( Avatar.Transform, "Ball_Node_Translate" );
			t_CurveEventDet.m_ParticlesAnimators = new ParticlesAnimator[ 1 ];
			t_CurveEventDet.m_ParticlesAnimators[ 0 ] = new ParticlesAnimator();
			t_CurveEventDet.m_ParticlesAnimators[0].m_InstantiateParticles = false;
			t_CurveEventDet.m_ParticlesAnimators[0].m_StopAtLeave = true;
			
			GameObject particlesObject = Avatar.GetSpecialSkillObject( ESpecialSkillObject.FoosballTannedsSSFXEnd );
			if( particlesObject.IsValid("AvatarDecoratorTanneds.SSFXEnd") )
			{
				t_CurveEventDet.m_ParticlesAnimators[0].m_ObjectWithParticles = particlesObject;
			}

			t_CurveEventDet.m_SoundEffects = new SoundEffect[ 1 ];
			t_CurveEventDet.m_SoundEffects[ 0 ] = new SoundEffect();
			t_CurveEventDet.m_SoundEffects[ 0 ].m_RandomSound = true;
			t_CurveEventDet.m_SoundEffects[ 0 ].m_SoundId = "ImpactBall";
			t_CurveEventDet.SoundsInterface = Avatar;

			// The second detector has no particles and a fixed, non-random activation sound,
			// triggered at c_ShootSlowMotionTime on the "SFX_SpecialSkill" curve.
			CurveEventDetector t_CurveEventDetector_2 = Avatar.GameObject.AddComponent<CurveEventDetector>();
			t_CurveEventDetector_2.m_CurveName = "SFX_SpecialSkill";
			t_CurveEventDetector_2.m_CurveValue = c_ShootSlowMotionTime;
			t_CurveEventDetector_2.m_AffectedNode = Finder.FindTransform( Avatar.Transform, "Ball_Node_Translate" );
			t_CurveEventDetector_2.m_ParticlesAnimators = new ParticlesAnimator[ 0 ];
			t_CurveEventDetector_2.m_SoundEffects = new SoundEffect[ 1 ];
			t_CurveEventDetector_2.m_SoundEffects[ 0 ] = new SoundEffect();
			t_CurveEventDetector_2.m_SoundEffects[ 0 ].m_RandomSound = false;
			t_CurveEventDetector_2.m_SoundEffects[ 0 ].m_SoundId = "SpecialSkill_Activation";
			t_CurveEventDetector_2.SoundsInterface = Avatar;
		}

		protected override void EnterInSpecialSkill()
		{
			base.EnterInSpecialSkill();

			// Runs after the base zoom and animator setup, and only while m_IsSpecialSkillActive
			// holds.
			if( m_IsSpecialSkillActive )
			{
				Avatar.ActivateSkill( m_Team, true );
			}
		}

		protected override void ExitFromFinishSpecialSkill()
		{
			base.ExitFromFinishSpecialSkill();

			// The base has just set m_IsSpecialSkillActive back to true through
			// SetSpecialSkillActive, so this branch is taken on every exit from
			// FinishSpecialSkill.
			if( m_IsSpecialSkillActive )
			{
				Avatar.ActivateSkill( m_Team, false );
			}
		}

		protected override void UpdateSpecialSkill()
		{
			base.UpdateSpecialSkill();

			// Time.timeScale is global, so the whole game slows while this runs; a "slowMotion" of
			// 0.2 runs time at a fifth of normal speed, while 0.03 falls under the 0.05 threshold
			// and restores 1. The value is written only while SpecialSkill updates.
			Time.timeScale = IsAnimatorSlowMotion() ? m_Animator.GetFloat(c_Animator_SlowMotionVar ) : 1.0f;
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
				// Returns the registered instance table if one exists; otherwise it registers
				// itself only when no constructor is known, and then builds a new Builder.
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
			
			public override AAvatarDecoratorBase<AvatarDecoratorTannedsSS> Build( IAvatarComponent component )
			{
				// A component without the typed interface becomes null through the as cast and is
				// passed on unchanged.
				return new AvatarDecoratorTannedsSS(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> );
			}
		} // class Builder
		
		// Protected and Private Methods and Accessors - - - - - - - - - - - -
		
		// --- Unity inspector
				
		// --- Animator
		
	} // class AvatarDecoratorTannedsSS

} // namespace Metegol.Avatar
