/*
 * Sets up the RollingPlayers team's shoot special skill. The constructor turns on the start and
 * end effect objects and lifts the zoom target 3 units. It adds three curve detectors.
 * "GFX_specialSkill2" at 0.5 drives the start particles on the avatar root and plays "ImpactBall".
 * "GFX_specialSkill" at 0.4 drives the end particles on "Ball_Node_Translate". "SFX_SpecialSkill"
 * at 0.2 plays "SpecialSkill_Effect". During the skill state the global time scale follows the
 * animator's slow-motion flag, and exiting the state restores normal time.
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

	public class AvatarDecoratorRollingPlayersSS : AvatarDecoratorShootSS<AvatarDecoratorRollingPlayersSS>
	{
		#region Configuration
		/// <summary>
		/// A time scale of 0.1 runs the game at one tenth speed, so one real second advances game
		/// time by 0.1 s.
		/// </summary>
		private const float c_ShootSlowMotionTime = 0.1f;
		#endregion
		
		#region Constructors
		public AvatarDecoratorRollingPlayersSS(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(ETeam.RollingPlayers, internalComponent)
		{
			Avatar.ActivateSkillObject(ESpecialSkillObject.FoosballRollingPlayersSSFXStart, true);
			Avatar.ActivateSkillObject(ESpecialSkillObject.FoosballRollingPlayersSSFXEnd, true);
			// The zoom aims 3 units above its usual target.
			m_ZoomTargetOffset = Vector3.up * 3;
			
			CurveEventDetector curveParticlesStart = Avatar.GameObject.AddComponent<CurveEventDetector>();
			curveParticlesStart.m_CurveName = "GFX_specialSkill2";
			curveParticlesStart.m_CurveValue = 0.5f;
			// The start effect follows the avatar's root transform rather than a bone.
			curveParticlesStart.m_AffectedNode = this.Avatar.transform;
			curveParticlesStart.m_ParticlesAnimators = new ParticlesAnimator[1];
			curveParticlesStart.m_ParticlesAnimators[0] = new ParticlesAnimator();
			curveParticlesStart.m_ParticlesAnimators[0].m_InstantiateParticles = false;
			curveParticlesStart.m_ParticlesAnimators[0].m_StopAtLeave = true;
			
			GameObject particlesStart = Avatar.GetSpecialSkillObject(ESpecialSkillObject.FoosballRollingPlayersSSFXStart);
			// If the start object is not valid, its particle animator is left without an object.
			if(particlesStart.IsValid("AvatarDecoratorRollingPlayers.SSFXStart")) {
				curveParticlesStart.m_ParticlesAnimators[0].m_ObjectWithParticles = particlesStart;
			}
			curveParticlesStart.m_SoundEffects = new SoundEffect[1];
			curveParticlesStart.m_SoundEffects[0] = new SoundEffect();
			curveParticlesStart.m_SoundEffects[0].m_RandomSound = true;
			curveParticlesStart.m_SoundEffects[0].m_SoundId = "ImpactBall";
			curveParticlesStart.SoundsInterface = Avatar;
			
			CurveEventDetector curveParticlesEnd = Avatar.GameObject.AddComponent<CurveEventDetector>();
			curveParticlesEnd.m_CurveName = "GFX_specialSkill";
			curveParticlesEnd.m_CurveValue = 0.4f;
			curveParticlesEnd.m_AffectedNode = JalbeVio.Finder.FindTransform(Avatar.Transform, "Ball_Node_Translate");
			curveParticlesEnd.m_ParticlesAnimators = new ParticlesAnimator[1];
			curveParticlesEnd.m_ParticlesAnimators[0] = new ParticlesAnimator();
			curveParticlesEnd.m_ParticlesAnimators[0].m_InstantiateParticles = false;
			curveParticlesEnd.m_ParticlesAnimators[0].m_StopAtLeave = true;
			
			// The variable is reused to hold the end effect object.
			particlesStart = Avatar.GetSpecialSkillObject(ESpecialSkillObject.FoosballRollingPlayersSSFXEnd);
			if(particlesStart.IsValid("AvatarDecoratorRollingPlayers.SSFXEnd")) {
				curveParticlesEnd.m_ParticlesAnimators[0].m_ObjectWithParticles = particlesStart;
			}
			
			curveParticlesEnd.m_SoundEffects = new SoundEffect[1];
			curveParticlesEnd.m_SoundEffects[0] = new SoundEffect();
			curveParticlesEnd.SoundsInterface = Avatar;
			
			CurveEventDetector curveSoundEffect = Avatar.GameObject.AddComponent<CurveEventDetector>();
			curveSoundEffect.m_CurveName = "SFX_SpecialSkill";
			curveSoundEffect.m_CurveValue = 0.2f;
			curveSoundEffect.m_AffectedNode = JalbeVio.Finder.FindTransform(Avatar.Transform, "Ball_Node_Translate");
			// An empty particle list keeps this detector to sound only.
			curveSoundEffect.m_ParticlesAnimators = new ParticlesAnimator[0];
			curveSoundEffect.m_SoundEffects = new SoundEffect[1];
			curveSoundEffect.m_SoundEffects[0] = new SoundEffect();
			curveSoundEffect.m_SoundEffects[0].m_RandomSound = true;
			curveSoundEffect.m_SoundEffects[0].m_SoundId = "SpecialSkill_Effect";
			curveSoundEffect.SoundsInterface = Avatar;
		}
		#endregion
		
		#region Abstract methods implementation

		protected override void UpdateSpecialSkill()
		{
			base.UpdateSpecialSkill();
			// Time.timeScale is global, so it slows the whole game and Time.deltaTime with it. It
			// is recomputed every update of the skill, so it returns to 1.0 on the first update
			// after the flag clears, or when the skill state exits.
			Time.timeScale = IsAnimatorSlowMotion() ? c_ShootSlowMotionTime : 1.0f;
		}

		protected override void ExitFromSpecialSkill()
		{
			base.ExitFromSpecialSkill();
			// No later update of the skill resets it, so a state that exits in slow motion would
			// leave the whole game slowed.
			Time.timeScale = 1.0f;
		}

		#endregion
		
		#region Builder-like object to work with decorators

		new public class Builder: AAvatarDecoratorBase<AvatarDecoratorRollingPlayersSS>.Builder<AvatarDecoratorRollingPlayersSS.Builder>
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

			public override AAvatarDecoratorBase<AvatarDecoratorRollingPlayersSS> Build(IAvatarComponent component)
			{
				// The "as" cast gives null when the component does not implement the typed
				// interface, and that null reaches the constructor.
				return new AvatarDecoratorRollingPlayersSS(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
			}
			
			#endregion
		}
		#endregion
	
	}
}
