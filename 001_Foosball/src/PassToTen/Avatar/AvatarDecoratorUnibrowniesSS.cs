/*
 * Adds the Unibrownies team's passing special skill to an avatar. The constructor activates the
 * start-effect object and attaches two CurveEventDetector components. The first reacts to
 * "GFX_specialSkill" at 0.1 and drives the start-effect particles with no sound. The second reacts
 * to "SFX_SpecialSkill" at 0.2 and plays a random "SpecialSkill_Effect". The constructor also
 * caches the end effect's ParticleSystem, and every controller state update switches the
 * end-effect object off once that system has stopped. Leaving the finishing phase additionally
 * waits for the animator to be far enough into its special-skill animation.
 */
using static MelvoNia.Constants.Game;
using UnityEngine;
using JalbeVio;
using DecoratableBehaviour = JalbeVio.DecoratableBehaviour;

namespace PassToTen.Avatar
{
    public class AvatarDecoratorUnibrowniesSS : AvatarDecoratorPassSS<AvatarDecoratorUnibrowniesSS>
    {
        /// <summary>
        /// Stays null when the end-effect object fails its check or carries no ParticleSystem,
        /// since GetComponent returns null in that case; the update then skips the deactivation.
        /// </summary>
        private ParticleSystem m_ParticlesFXEnd = null;

        public AvatarDecoratorUnibrowniesSS(DecoratableBehaviour.IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent)
            : base(ETeam.Unibrownies, internalComponent)
        {
            Avatar.ActivateSkillObject(ESpecialSkillObject.FoosballUnibrowniesSSFXStart, true); // Activate 1/2

            CurveEventDetector lCurveEvent = Avatar.GameObject.AddComponent<CurveEventDetector>();
            lCurveEvent.m_CurveName = "GFX_specialSkill";
            lCurveEvent.m_CurveValue = .1f;
            lCurveEvent.m_AffectedNode = Finder.FindTransform(Avatar.Transform, "Ball_Node_Translate");
            lCurveEvent.m_ParticlesAnimators = new ParticlesAnimator[1];
            lCurveEvent.m_ParticlesAnimators[0] = new ParticlesAnimator();
            lCurveEvent.m_ParticlesAnimators[0].m_InstantiateParticles = false;
            lCurveEvent.m_ParticlesAnimators[0].m_StopAtLeave = true;
            GameObject lFX = Avatar.GetSpecialSkillObject(ESpecialSkillObject.FoosballUnibrowniesSSFXStart); // Activate 2/2
            // When the check fails, the animator has no particle object and this detector does
            // nothing visible.
            if (lFX.IsValid("AvatarDecoratorUnibrownies.SSFXStart"))
            {
                lCurveEvent.m_ParticlesAnimators[0].m_ObjectWithParticles = lFX;
            }

            // An empty array: this detector only drives particles.
            lCurveEvent.m_SoundEffects = new SoundEffect[0];

            CurveEventDetector lShootCurveEvent = Avatar.GameObject.AddComponent<CurveEventDetector>();
            lShootCurveEvent.m_CurveName = "SFX_SpecialSkill";
            lShootCurveEvent.m_CurveValue = .2f;
            lShootCurveEvent.m_AffectedNode = Finder.FindTransform(Avatar.Transform, "Ball_Node_Translate");
            lShootCurveEvent.m_ParticlesAnimators = new ParticlesAnimator[0];
            lShootCurveEvent.m_SoundEffects = new SoundEffect[1];
            lShootCurveEvent.m_SoundEffects[0] = new SoundEffect();
            lShootCurveEvent.m_SoundEffects[0].m_RandomSound = true;
            lShootCurveEvent.m_SoundEffects[0].m_SoundId = "SpecialSkill_Effect";
            lShootCurveEvent.SoundsInterface = Avatar;

            // The variable is reused for the end effect, which is only looked up here and not
            // activated; it is cached so its particles can be watched.
            lFX = Avatar.GetSpecialSkillObject(ESpecialSkillObject.FoosballUnibrowniesSSFXEnd);
            if (lFX.IsValid("AvatarDecoratorUnibrownies.SSFXEnd"))
            {
                m_ParticlesFXEnd = lFX.GetComponent<ParticleSystem>();
            }
        }

        public override void OnControllerStateUpdate(int stateIdentifier)
        {
            base.OnControllerStateUpdate(stateIdentifier);

            // Runs on every controller state update, so while the system stays stopped the
            // deactivation is requested again on each call.
            if (m_ParticlesFXEnd != null && m_ParticlesFXEnd.isStopped)
            {
                Avatar.ActivateSkillObject(ESpecialSkillObject.FoosballUnibrowniesSSFXEnd, false);
            }
        }

        protected override bool ShouldExitFinishSpecialSkill()
        {
            // The base result can only be narrowed below, never forced to true.
            bool lShouldExitSkill = base.ShouldExitFinishSpecialSkill();

            if (m_IsSpecialSkillActive)
            {
                AnimatorStateInfo lAnimatorState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
                // Exit needs the base condition and a SpecialSkill-tagged animator state at least
                // 0.67 through. For example, normalizedTime 0.5 gives false; 0.7 keeps the base
                // value. Unity's normalizedTime keeps growing past 1 on loops, so later loops also
                // pass.
                lShouldExitSkill &= (lAnimatorState.IsTag("SpecialSkill") && lAnimatorState.normalizedTime >= .67f);
            }

            return lShouldExitSkill;
        }

        public new class Builder : AAvatarDecoratorBase<AvatarDecoratorUnibrowniesSS>.Builder<AvatarDecoratorUnibrowniesSS.Builder>
        {
            private Builder()
            { }

            /// <summary>
            /// Returns the registered instance when one exists. Otherwise, if no constructor is
            /// registered, it logs a warning and registers this method as the creator. Either way
            /// it then returns a fresh Builder.
            /// </summary>
            public new static TalreVia CreateInstance()
            {
                if (SingletonConstructor.ContainsInstance(typeof(Builder)))
                {
                    return SingletonConstructor.GetInstanceTable(typeof(Builder));
                }

                if (!SingletonConstructor.ContainsConstructor(typeof(Builder)))
                {
                    Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");

                    SingletonConstructor.PushCreatorTable(typeof(Builder), CreateInstance);
                }

                return new Builder();
            }

            public override AAvatarDecoratorBase<AvatarDecoratorUnibrowniesSS> Build(IAvatarComponent component)
            {
                // The as-cast gives null when the component does not implement that interface.
                return new AvatarDecoratorUnibrowniesSS(component as DecoratableBehaviour.IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
            }
        }
    }
}
