/*
 * The Unibrownies team's special skill, built on AvatarDecoratorPassSS rather than the shot base.
 * At construction it enables the start-FX object, ties "GFX_specialSkill" at 0.1 to those
 * particles, adds a second detector that plays a random "SpecialSkill_Effect" sound at
 * "SFX_SpecialSkill" 0.2, and caches the end-FX particle system. On every controller state update
 * it hides the end-FX object once those particles have stopped. While the skill is enabled,
 * FinishSpecialSkill lasts until the tagged animation is 67% through.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using JalbeVio;
using JalbeVio.DecoratableBehaviour;

namespace Foosball.Avatar
{
public class AvatarDecoratorUnibrowniesSS : AvatarDecoratorPassSS<AvatarDecoratorUnibrowniesSS>
{
    #region PRIVATE ATTRIBUTES

    /// <summary>
    /// Stays null when the end-FX object fails IsValid, which turns off the stopped-particle check.
    /// </summary>
    private ParticleSystem m_ParticlesFXEnd = null;

    #endregion

    #region CONSTRUCTOR

    public AvatarDecoratorUnibrowniesSS( IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent)
                                       : base(ETeam.Unibrownies, internalComponent)
    {
        //预制GFX与SFX
        Avatar.ActivateSkillObject(ESpecialSkillObject.FoosballUnibrowniesSSFXStart, true);
        CurveEventDetector detector  = Avatar.GameObject.AddComponent<CurveEventDetector>();
        detector.m_CurveName         = "GFX_specialSkill";
        detector.m_CurveValue        = 0.1f;
        detector.m_AffectedNode      = Finder.FindTransform(Avatar.Transform, "Ball_Node_Translate"); // Cheat to get "EffectsNode"
        detector.m_ParticlesAnimators= new ParticlesAnimator[1];
        detector.m_ParticlesAnimators[0] = new ParticlesAnimator();
        detector.m_ParticlesAnimators[0].m_InstantiateParticles = false;
        detector.m_ParticlesAnimators[0].m_StopAtLeave = true;
        GameObject obj = Avatar.GetSpecialSkillObject(ESpecialSkillObject.FoosballUnibrowniesSSFXStart);
        if (obj.IsValid("AvatarDecoratorUnibrownies.SSFXStart"))
        {
            detector.m_ParticlesAnimators[0].m_ObjectWithParticles = obj;
        }
        // An empty array, so this detector plays no sound, and its SoundsInterface is never set.
        detector.m_SoundEffects      = new SoundEffect[0];

        CurveEventDetector detector2  = Avatar.GameObject.AddComponent<CurveEventDetector>();
        detector2.m_CurveName         = "SFX_SpecialSkill";
        detector2.m_CurveValue        = 0.2f;
        detector2.m_AffectedNode      = Finder.FindTransform(Avatar.Transform, "Ball_Node_Translate"); // Cheat to get "EffectsNode"
        detector2.m_ParticlesAnimators= new ParticlesAnimator[0];
        detector2.m_SoundEffects      = new SoundEffect[1];
        detector2.m_SoundEffects[0]   = new SoundEffect();
        detector2.m_SoundEffects[0].m_RandomSound = true;
        detector2.m_SoundEffects[0].m_SoundId = "SpecialSkill_Effect";
        detector2.SoundsInterface = Avatar;

        // Only the particle system is kept here; this code doesn't activate the end object.
        obj = Avatar.GetSpecialSkillObject(ESpecialSkillObject.FoosballUnibrowniesSSFXEnd);
        if (obj.IsValid("AvatarDecoratorUnibrownies.SSFXEnd"))
        {
            m_ParticlesFXEnd = obj.GetComponent<ParticleSystem>();
        }

    }

    #endregion

    #region PUBLIC FUNCTIONS ( Controller's FSM Callbacks )

    public override void OnControllerStateUpdate(int stateIdentifier)
    {
        base.OnControllerStateUpdate(stateIdentifier);
        // Runs for any state after the base, so the end FX is hidden whenever its particles
        // finish, not only during the special skill.
        if((m_ParticlesFXEnd != null) && m_ParticlesFXEnd.isStopped)
        {
            Avatar.ActivateSkillObject(ESpecialSkillObject.FoosballUnibrowniesSSFXEnd, false);
        }
    }

    #endregion
    
    #region PROTECTED FUNCTIONS ( FSM Callbacks )

    protected override bool ShouldExitFinishSpecialSkill()
    {
        bool should = base.ShouldExitFinishSpecialSkill();
        // When the skill is disabled, only the base decides. Otherwise the state on the default
        // layer must carry the "SpecialSkill" tag and be past 0.67 of its normalized time.
        if(m_IsSpecialSkillActive)
        {
            var info = m_Animator.GetCurrentAnimatorStateInfo(AvatarDecoratorSpecialSkill<AvatarDecoratorUnibrowniesSS>.c_AnimatorDefaultLayer);
            should &= (info.IsTag("SpecialSkill") && (info.normalizedTime >= 0.67f));
        }
        return should;
    }

    #endregion

    #region BUILDER
    public class Builder : AAvatarDecoratorBase<AvatarDecoratorUnibrowniesSS>.Builder<Builder>
    {
        #region CONSTRUCTOR
        private Builder() {}

        /// <summary>
        /// Returns the stored singleton instance if the table has one; otherwise it registers this
        /// method as the constructor when none exists and returns a new Builder.
        /// </summary>
        public new static TalreVia CreateInstance()
        {
            if(SingletonConstructor.ContainsInstance(typeof(Builder)))
            {
                return SingletonConstructor.GetInstanceTable(typeof(Builder));
            }
            else
            {
                if(!SingletonConstructor.ContainsConstructor(typeof(Builder)))
                {
                    JalbeVio.Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                    SingletonConstructor.Construct constructor = CreateInstance;
                    SingletonConstructor.PushCreatorTable(typeof(Builder), constructor);
                }
        
                return new Builder();
            }
        }
        #endregion

        #region INTERFACE IMPLEMENTATION

        public override AAvatarDecoratorBase<AvatarDecoratorUnibrowniesSS> Build(IAvatarComponent component)
        {
            // A component that isn't the typed interface reaches the constructor as null through
            // "as".
            return new AvatarDecoratorUnibrowniesSS(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
        }

        #endregion
    }
    #endregion
}

}
