/*
 * The Tanneds team's shot special skill, which adds slow motion and a trail to the shared shot
 * flow. Two CurveEventDetectors are attached at construction: "GFX_specialSkill" at 0.7 drives the
 * end-FX particles with a random impact sound, and "SFX_SpecialSkill" at c_ShootSlowMotionTime
 * plays the activation sound. While in SpecialSkill, Time.timeScale follows the animator's
 * slow-motion float, and leaving that state restores it to 1 and hides the trail. The team skill
 * stays on until FinishSpecialSkill ends.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using JalbeVio;
using JalbeVio.DecoratableBehaviour;
using JalbeVio.Anim;
using MelvoNia.Constants.Event;

namespace Foosball.Avatar
{
    public class AvatarDecoratorTannedsSS : AvatarDecoratorShootSS<AvatarDecoratorTannedsSS>
    {
        #region CONSTANTS

        /// <summary>
        /// Used only as the curve value of the sound detector in the constructor.
        /// </summary>
        private const float c_ShootSlowMotionTime = 0.1f;

        #endregion

        #region PRIVATE ATTRIBUTES

        /// <summary>
        /// Looked up by name in the constructor and can stay null, so every use checks it first.
        /// </summary>
        private GameObject m_Trail = null;

        #endregion

        #region CONSTRUCTOR

        public AvatarDecoratorTannedsSS(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(ETeam.Tanneds, internalComponent)
        {
            //预制GFX与SFX
            Avatar.ActivateSkillObject(ESpecialSkillObject.FoosballTannedsSSFXEnd , true);
            CurveEventDetector detector = Avatar.GameObject.AddComponent<CurveEventDetector>();
            detector.m_CurveName        = "GFX_specialSkill";
            detector.m_CurveValue       = 0.7f;
            detector.m_AffectedNode     = Finder.FindTransform(Avatar.Transform, "Ball_Node_Translate"); // Cheat to get "EffectsNode"
            detector.m_ParticlesAnimators = new ParticlesAnimator[1];
            detector.m_ParticlesAnimators[0] = new ParticlesAnimator();
            detector.m_ParticlesAnimators[0].m_InstantiateParticles = false;
            detector.m_ParticlesAnimators[0].m_StopAtLeave = true;
            GameObject obj = Avatar.GetSpecialSkillObject(ESpecialSkillObject.FoosballTannedsSSFXEnd);
            if (obj.IsValid("AvatarDecoratorTanneds.SSFXEnd"))
            {
                detector.m_ParticlesAnimators[0].m_ObjectWithParticles = obj;
            }
            detector.m_SoundEffects = new SoundEffect[1];
            detector.m_SoundEffects[0] = new SoundEffect();
            detector.m_SoundEffects[0].m_RandomSound = true;
            detector.m_SoundEffects[0].m_SoundId = "ImpactBall";
            detector.SoundsInterface = Avatar;

            // This second detector has no particles, only a non-random activation sound.
            CurveEventDetector detector2  = Avatar.GameObject.AddComponent<CurveEventDetector>();
            detector2.m_CurveName         = "SFX_SpecialSkill";
            detector2.m_CurveValue        = c_ShootSlowMotionTime;
            detector2.m_AffectedNode      = Finder.FindTransform(Avatar.Transform, "Ball_Node_Translate"); // Cheat to get "EffectsNode"
            detector2.m_ParticlesAnimators= new ParticlesAnimator[0];
            detector2.m_SoundEffects      = new SoundEffect[1];
            detector2.m_SoundEffects[0]   = new SoundEffect();
            detector2.m_SoundEffects[0].m_RandomSound = false;
            detector2.m_SoundEffects[0].m_SoundId = "SpecialSkill_Activation";
            detector2.SoundsInterface = Avatar;

            m_Trail                 = Finder.FindGameObject(Avatar.GameObject, "FoosballTannedsSSFXTrail", true);
        }

        #endregion

        #region PUBLIC FUNCTIONS ( Control )

        /// <summary>
        /// Hides the trail before the base restores time scale and switches the skill off.
        /// </summary>
        public override IAvatarComponent RemoveDecorator()
        {
            if(m_Trail != null)
            {
                m_Trail.SetActive(false);
            }

            return base.RemoveDecorator();
        }

        #endregion

        #region PROTECTED FUNCTIONS ( FSM Callbacks )

        protected override void EnterInSpecialSkill()
        {
            base.EnterInSpecialSkill();
            if(m_IsSpecialSkillActive)
            {
                // Turned on only while the skill is enabled, and turned off in
                // ExitFromFinishSpecialSkill under the same check.
                Avatar.ActivateSkill(m_Team, true);
            }
        }

        protected override void ExitFromSpecialSkill()
        {
            base.ExitFromSpecialSkill();
            // Restores normal speed here, so the slow motion never carries over into
            // FinishSpecialSkill.
            Time.timeScale = 1.0f;

            if(m_Trail != null)
            {
                m_Trail.SetActive(false);
            }
        }

        protected override void ExitFromFinishSpecialSkill()
        {
            base.ExitFromFinishSpecialSkill();
            // Deactivation waits for the finish state, unlike the Stripped skill, which turns off
            // when SpecialSkill ends.
            if(m_IsSpecialSkillActive)
            {
                Avatar.ActivateSkill(m_Team, false);
            }
        }

        protected override void UpdateSpecialSkill()
        {
            base.UpdateSpecialSkill();
            // The game speed copies the animator float while it is at least 0.05 and is 1
            // otherwise. A value of 0.3 slows play to 0.3, while a value of 0.02 leaves it at 1.
            Time.timeScale = IsAnimatorSlowMotion() ? m_Animator.GetFloat(c_Animator_SlowMotionVar) : 1.0f;
        }
        

        #endregion

        #region BUILDER
        public class Builder : AAvatarDecoratorBase<AvatarDecoratorTannedsSS>.Builder<Builder>
        {
            #region CONSTRUCTOR
            private Builder() {}

            /// <summary>
            /// Same lookup-or-register flow as the other builders: it returns a stored instance
            /// when the table has one, or else a new Builder.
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

            public override AAvatarDecoratorBase<AvatarDecoratorTannedsSS> Build(IAvatarComponent component)
            {
                // The "as" cast passes null to the constructor when the component isn't the typed
                // interface.
                return new AvatarDecoratorTannedsSS(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
            }

            #endregion
        }
        #endregion


    }
}
