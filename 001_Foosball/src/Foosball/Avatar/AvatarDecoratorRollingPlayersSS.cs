/*
 * Adds the RollingPlayers team's special skill on top of the shoot special skill. It triggers
 * start and end particle effects and sounds from animation curves and slows the whole game while
 * the animator reports slow motion. The constructor activates both FX objects, raises the camera
 * zoom target 3 units and attaches three CurveEventDetector components. While the skill phase
 * updates, Time.timeScale is set every frame, and it is reset to 1 when the phase is left.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.DecoratableBehaviour;
using static MelvoNia.Constants.Game;
using JalbeVio.Anim;
using Foosball.Avatar;

namespace Foosball.Avatar
{
	public class AvatarDecoratorRollingPlayersSS : AvatarDecoratorShootSS<AvatarDecoratorRollingPlayersSS>
	{
		public class Builder : AAvatarDecoratorBase<AvatarDecoratorRollingPlayersSS>.Builder<AvatarDecoratorRollingPlayersSS.Builder>
		{
			private Builder() { }
			
			public new static TalreVia CreateInstance()
			{
			    // Returns the instance SingletonConstructor already holds. Otherwise it registers
			    // itself as the creator when none is registered, logging a warning, and returns a
			    // new Builder without storing it.
			    if (SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorRollingPlayersSS.Builder)))
			        return SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorRollingPlayersSS.Builder));

			    if (!SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorRollingPlayersSS.Builder)))
			    {
			        Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                    SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorRollingPlayersSS.Builder), CreateInstance);
			    }
			
			    return new AvatarDecoratorRollingPlayersSS.Builder();
			}

			public override AAvatarDecoratorBase<AvatarDecoratorRollingPlayersSS> Build(IAvatarComponent component)
			{
				// The `as` cast passes null to the constructor when the component is not of the
				// typed interface.
				return new AvatarDecoratorRollingPlayersSS(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
			}
		}
		
		/// <summary>
		/// The timeScale applied during slow motion. At 0.1, one real second advances game time by
		/// 0.1 s, so Time.deltaTime-based timers move ten times slower.
		/// </summary>
		private const float c_ShootSlowMotionTime = 0.1f;
		
		#region Constructor
		
		public AvatarDecoratorRollingPlayersSS(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent)
			: base(ETeam.RollingPlayers, internalComponent)
		{
	        this.Avatar.ActivateSkillObject(ESpecialSkillObject.FoosballRollingPlayersSSFXStart, true);
	        this.Avatar.ActivateSkillObject(ESpecialSkillObject.FoosballRollingPlayersSSFXEnd, true);
	        
			// Raises the zoom target 3 units above the avatar.
			m_ZoomTargetOffset = Vector3.up * 3.0f;
			
			CurveEventDetector rollFxStartCED = this.Avatar.GameObject.AddComponent<CurveEventDetector>();
			rollFxStartCED.m_CurveName = "GFX_specialSkill2";
			rollFxStartCED.m_CurveValue = 0.5f;
			// The start effect is anchored at the avatar root, while the end effect and the sound
			// are anchored at the ball node.
			rollFxStartCED.m_AffectedNode = this.Avatar.transform;
			rollFxStartCED.m_ParticlesAnimators = new ParticlesAnimator[1];
			rollFxStartCED.m_ParticlesAnimators[0] = new ParticlesAnimator();
			rollFxStartCED.m_ParticlesAnimators[0].m_InstantiateParticles = false;
			rollFxStartCED.m_ParticlesAnimators[0].m_StopAtLeave = true;
			GameObject rollFxStartGameObject = this.Avatar.GetSpecialSkillObject(ESpecialSkillObject.FoosballRollingPlayersSSFXStart);
			if(rollFxStartGameObject.IsValid("AvatarDecoratorRollingPlayers.SSFXStart"))
			{
				rollFxStartCED.m_ParticlesAnimators[0].m_ObjectWithParticles = rollFxStartGameObject;
			}
			// The start detector plays ImpactBall together with its particles when
			// GFX_specialSkill2 reaches 0.5.
			rollFxStartCED.m_SoundEffects = new SoundEffect[1];
			rollFxStartCED.m_SoundEffects[0] = new SoundEffect();
			rollFxStartCED.m_SoundEffects[0].m_RandomSound = true;
			rollFxStartCED.m_SoundEffects[0].m_SoundId = "ImpactBall";
			rollFxStartCED.SoundsInterface = this.Avatar; 
			
			CurveEventDetector rollFxEndCED = this.Avatar.GameObject.AddComponent<CurveEventDetector>();
			rollFxEndCED.m_CurveName = "GFX_specialSkill";
			rollFxEndCED.m_CurveValue = 0.4f;
			rollFxEndCED.m_AffectedNode = Finder.FindTransform(this.Avatar.Transform, "Ball_Node_Translate");
			rollFxEndCED.m_ParticlesAnimators = new ParticlesAnimator[1];
			rollFxEndCED.m_ParticlesAnimators[0] = new ParticlesAnimator();
			rollFxEndCED.m_ParticlesAnimators[0].m_InstantiateParticles = false;
			rollFxEndCED.m_ParticlesAnimators[0].m_StopAtLeave = true;
			GameObject rollFxEndGameObject = this.Avatar.GetSpecialSkillObject(ESpecialSkillObject.FoosballRollingPlayersSSFXEnd);
			if(rollFxEndGameObject.IsValid("AvatarDecoratorRollingPlayers.SSFXEnd"))
			{
				rollFxEndCED.m_ParticlesAnimators[0].m_ObjectWithParticles = rollFxEndGameObject;
			}
			rollFxEndCED.m_SoundEffects = new SoundEffect[1];
			rollFxEndCED.m_SoundEffects[0] = new SoundEffect();
			// This detector gets one SoundEffect, but no sound id or random flag is set on it
			// here.
			rollFxEndCED.SoundsInterface = this.Avatar;
			
			CurveEventDetector rollSfxCED = this.Avatar.GameObject.AddComponent<CurveEventDetector>();
			rollSfxCED.m_CurveName = "SFX_SpecialSkill";
			rollSfxCED.m_CurveValue = 0.2f;
			rollSfxCED.m_AffectedNode = Finder.FindTransform(this.Avatar.Transform, "Ball_Node_Translate");
			// Sound-only detector: it gets an empty particle array and a random
			// SpecialSkill_Effect sound at curve value 0.2.
			rollSfxCED.m_ParticlesAnimators = new ParticlesAnimator[0];
			rollSfxCED.m_SoundEffects = new SoundEffect[1];
			rollSfxCED.m_SoundEffects[0] = new SoundEffect();
			rollSfxCED.m_SoundEffects[0].m_RandomSound = true;
			rollSfxCED.m_SoundEffects[0].m_SoundId = "SpecialSkill_Effect";
			rollSfxCED.SoundsInterface = this.Avatar;
		}
		
		#endregion
		
		#region AAvatarDecoratorINTERNAL implementation
		
		protected override void UpdateSpecialSkill()
		{
			base.UpdateSpecialSkill();

			// Time.timeScale is global in Unity, so this slows every scaled system in the game,
			// not just this avatar. It is rewritten each frame from IsAnimatorSlowMotion and is
			// not gated by the skill's active state.
			Time.timeScale = IsAnimatorSlowMotion() ? c_ShootSlowMotionTime : 1.0f;
		}
		
		protected override void ExitFromSpecialSkill ()
		{
			base.ExitFromSpecialSkill();
			
			// Without this reset, a phase that ends during slow motion would leave the whole game
			// at 0.1 speed.
			Time.timeScale = 1.0f;
		}
		
		#endregion
	}
}
