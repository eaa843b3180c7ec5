/*
 * Gives the Stripped team its shoot special skill. The constructor attaches a curve-driven effect
 * detector with impact particles and sound. The SpecialSkill state hooks switch the team skill on
 * and off around the base behaviour. A nested Builder creates the decorator for an avatar
 * component and registers itself with SingletonConstructor when first called directly.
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
	public class AvatarDecoratorStrippedSS : AvatarDecoratorShootSS<AvatarDecoratorStrippedSS>
	{
		// Data & Attributes - - - - - - - - - - - - - - - - - - - - - - -
		
		// Public Methods and Accessors - - - - - - - - - - - - - - - - - -

		public AvatarDecoratorStrippedSS( IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent )
			: base( ETeam.Stripped, internalComponent )
		{
			// Each construction adds a new CurveEventDetector to the avatar's GameObject, fired by
			// the "GFX_specialSkill" curve at 0.6 on the ball node.
			Avatar.ActivateSkillObject( ESpecialSkillObject.FoosballStrippedSSFXEnd, true );
			
			CurveEventDetector ced = Avatar.GameObject.AddComponent<CurveEventDetector>();
			ced.m_CurveName = "GFX_specialSkill";
			ced.m_CurveValue = 0.6f;
			ced.m_AffectedNode = Finder.FindTransform( Avatar.Transform, "Ball_Node_Translate" );
			ced.m_ParticlesAnimators = new ParticlesAnimator[ 1 ];
			ced.m_ParticlesAnimators[ 0 ] = new ParticlesAnimator();
			ced.m_ParticlesAnimators[ 0 ].m_InstantiateParticles = false;
			ced.m_ParticlesAnimators[ 0 ].m_StopAtLeave = true;
			
			GameObject particlesObject = Avatar.GetSpecialSkillObject( ESpecialSkillObject.FoosballStrippedSSFXEnd );
			// When validation fails, the particles animator keeps no object, while the sound
			// effect below is still configured.
			if( particlesObject.IsValid("AvatarDecoratorStripped.SSFXEnd") )
			{
				ced.m_ParticlesAnimators[0].m_ObjectWithParticles = particlesObject;
			}
			
			ced.m_SoundEffects = new SoundEffect[ 1 ];
			ced.m_SoundEffects[ 0 ] = new SoundEffect();
			ced.m_SoundEffects[ 0 ].m_RandomSound = true;
			ced.m_SoundEffects[ 0 ].m_SoundId = "ImpactBall";
			ced.SoundsInterface = Avatar;
		}
		
		protected override void EnterInSpecialSkill()
		{
			base.EnterInSpecialSkill();

			if( m_IsSpecialSkillActive )
			{
				// Runs after the base so zoom and animator state are set first; the skill is
				// switched on only while m_IsSpecialSkillActive holds.
				Avatar.ActivateSkill( m_Team, true );
			}

			// Plays whether or not the skill is active.
			Avatar.PlaySound( "SpecialSkill_Activation", false, 2.5f, Avatar.transform );
		}

		protected override void ExitFromSpecialSkill()
		{
			base.ExitFromSpecialSkill();

			if( m_IsSpecialSkillActive )
			{
				// Switched off when SpecialSkill ends, before the finish phase runs.
				Avatar.ActivateSkill( m_Team, false );
			}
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
				// An existing instance table wins; otherwise, when no constructor is registered,
				// this method warns and registers itself, and it returns a fresh Builder in both
				// remaining cases.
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
			
			public override AAvatarDecoratorBase<AvatarDecoratorStrippedSS> Build( IAvatarComponent component )
			{
				// The as cast yields null when the component lacks the typed interface, and that
				// null is passed on to the constructor.
				return new AvatarDecoratorStrippedSS(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> );
			}
		} // class Builder
		
		// Protected and Private Methods and Accessors - - - - - - - - - - - -
		
		// --- Unity inspector
				
		// --- Animator

	} // class AvatarDecoratorStrippedSS

} // namespace Metegol.Avatar
