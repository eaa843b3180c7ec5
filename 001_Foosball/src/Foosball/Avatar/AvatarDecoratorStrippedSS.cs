/*
 * The Stripped team's shot special skill. At construction it switches on the team's end-FX object
 * and attaches a CurveEventDetector that ties the "GFX_specialSkill" curve at 0.6 to those
 * particles and to a random "ImpactBall" sound. Entering SpecialSkill turns the team skill on and
 * plays the activation sound, and leaving SpecialSkill turns the skill off again. The nested
 * Builder is the factory registered with SingletonConstructor that creates this decorator for a
 * component.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using JalbeVio;
using JalbeVio.DecoratableBehaviour;

namespace Foosball.Avatar
{
    public class AvatarDecoratorStrippedSS : AvatarDecoratorShootSS<AvatarDecoratorStrippedSS>
    {
        #region CONSTRUCTOR

        public AvatarDecoratorStrippedSS(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(ETeam.Stripped, internalComponent)
        {
            //预制GFX与SFX
            Avatar.ActivateSkillObject(ESpecialSkillObject.FoosballStrippedSSFXEnd, true);
            // A new detector component is added to the avatar's GameObject each time this
            // decorator is built.
            CurveEventDetector detector = Avatar.GameObject.AddComponent<CurveEventDetector>();
            detector.m_CurveName        = "GFX_specialSkill";
            detector.m_CurveValue       = 0.6f;
            detector.m_AffectedNode     = Finder.FindTransform(Avatar.Transform, "Ball_Node_Translate"); // Cheat to get "EffectsNode"
            detector.m_ParticlesAnimators = new ParticlesAnimator[1];
            detector.m_ParticlesAnimators[0] = new ParticlesAnimator();
            detector.m_ParticlesAnimators[0].m_InstantiateParticles = false;
            detector.m_ParticlesAnimators[0].m_StopAtLeave = true;
            GameObject obj = Avatar.GetSpecialSkillObject(ESpecialSkillObject.FoosballStrippedSSFXEnd);
            // If the object fails IsValid, the particle animator is left with no particle object.
            if (obj.IsValid("AvatarDecoratorStripped.SSFXEnd"))
            {
                detector.m_ParticlesAnimators[0].m_ObjectWithParticles = obj;
            }
            detector.m_SoundEffects = new SoundEffect[1];
            detector.m_SoundEffects[0] = new SoundEffect();
            detector.m_SoundEffects[0].m_RandomSound = true;
            detector.m_SoundEffects[0].m_SoundId = "ImpactBall";
            // The avatar is the sound interface that the detector plays its sounds through.
            detector.SoundsInterface = Avatar;
        }

        #endregion
        
        #region PROTECTED FUNCTIONS ( FSM Callbacks )

        protected override void EnterInSpecialSkill()
        {
            base.EnterInSpecialSkill();
            // Skipped while the skill is disabled, and the matching deactivation in
            // ExitFromSpecialSkill is skipped under the same check.
            if( m_IsSpecialSkillActive )
            {
                Avatar.ActivateSkill(m_Team, true);
            }

            Avatar.PlaySound("SpecialSkill_Activation", false, 2.5f, Avatar.transform);
        }

        protected override void ExitFromSpecialSkill()
        {
            base.ExitFromSpecialSkill();
            if(m_IsSpecialSkillActive)
            {
                Avatar.ActivateSkill(m_Team, false);
            }
        }

        #endregion
        
        #region BUILDER
        public class Builder : AAvatarDecoratorBase<AvatarDecoratorStrippedSS>.Builder<Builder>
        {
            #region CONSTRUCTOR
            private Builder() {}
            
            /// <summary>
            /// Returns the instance already held in the singleton table when one exists. Otherwise
            /// it logs a warning and registers this method as the constructor if none is
            /// registered, then returns a new Builder.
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

            public override AAvatarDecoratorBase<AvatarDecoratorStrippedSS> Build(IAvatarComponent component)
            {
                // The "as" cast gives null when the component isn't that typed interface, and the
                // null is then passed to the constructor.
                return new AvatarDecoratorStrippedSS(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
            }

            #endregion
        }
        #endregion
    }
}
