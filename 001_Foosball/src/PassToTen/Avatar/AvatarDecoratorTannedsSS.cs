/*
 * Adds the Tanneds team's shooting special skill to an avatar. The constructor activates the
 * end-effect object and attaches two CurveEventDetector components to the avatar's GameObject. The
 * first reacts to the "GFX_specialSkill" curve at 0.7, driving the end-effect particles and a
 * random "ImpactBall" sound. The second reacts to the "SFX_SpecialSkill" curve at 0.1 and plays
 * "SpecialSkill_Activation". The enter and exit hooks switch the avatar's team skill on and off
 * while the skill is active, and each special-skill update sets Unity's global Time.timeScale. The
 * nested Builder hands out instances through the SingletonConstructor tables.
 */
using static MelvoNia.Constants.Game;
using UnityEngine;
using JalbeVio;
using DecoratableBehaviour = JalbeVio.DecoratableBehaviour;

namespace PassToTen.Avatar
{
    public class AvatarDecoratorTannedsSS : AvatarDecoratorShootSS<AvatarDecoratorTannedsSS>
    {
        /// <summary>
        /// Used only as the curve threshold of the second detector, so its sound fires at 0.1 on
        /// "SFX_SpecialSkill"; it does not touch Time.timeScale.
        /// </summary>
        private const float c_ShootSlowMotionTime = 0.1f;

        public AvatarDecoratorTannedsSS(DecoratableBehaviour.IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent)
            : base(ETeam.Tanneds, internalComponent)
        {
            // Activated before the lookup further down fetches the same object, which then becomes
            // the first detector's particle object.
            Avatar.ActivateSkillObject(ESpecialSkillObject.FoosballTannedsSSFXEnd, true); // Activate 1/2

            // AddComponent always adds a new component, so building this decorator twice on one
            // avatar leaves duplicate detectors on it.
            CurveEventDetector lCurveEvent = Avatar.GameObject.AddComponent<CurveEventDetector>();
            lCurveEvent.m_CurveName = "GFX_specialSkill";
            lCurveEvent.m_CurveValue = .7f;
            lCurveEvent.m_AffectedNode = Finder.FindTransform(Avatar.Transform, "Ball_Node_Translate");
            lCurveEvent.m_ParticlesAnimators = new ParticlesAnimator[1];
            lCurveEvent.m_ParticlesAnimators[0] = new ParticlesAnimator();
            lCurveEvent.m_ParticlesAnimators[0].m_InstantiateParticles = false;
            lCurveEvent.m_ParticlesAnimators[0].m_StopAtLeave = true;

            GameObject lFXEnd = Avatar.GetSpecialSkillObject(ESpecialSkillObject.FoosballTannedsSSFXEnd); // Activate 2/2
            // When the check fails, the particle animator keeps no object to drive, but the
            // detector still gets its sound setup.
            if (lFXEnd.IsValid("AvatarDecoratorTanneds.SSFXEnd"))
            {
                lCurveEvent.m_ParticlesAnimators[0].m_ObjectWithParticles = lFXEnd;
            }

            lCurveEvent.m_SoundEffects = new SoundEffect[1];
            lCurveEvent.m_SoundEffects[0] = new SoundEffect();
            lCurveEvent.m_SoundEffects[0].m_RandomSound = true;
            lCurveEvent.m_SoundEffects[0].m_SoundId = "ImpactBall";
            // Both detectors play their sounds through the avatar itself.
            lCurveEvent.SoundsInterface = Avatar;

            CurveEventDetector lShootCurveEvent = Avatar.GameObject.AddComponent<CurveEventDetector>();
            lShootCurveEvent.m_CurveName = "SFX_SpecialSkill";
            lShootCurveEvent.m_CurveValue = c_ShootSlowMotionTime;
            lShootCurveEvent.m_AffectedNode = Finder.FindTransform(Avatar.Transform, "Ball_Node_Translate");
            // An empty array rather than null: this detector only plays a sound and drives no
            // particles.
            lShootCurveEvent.m_ParticlesAnimators = new ParticlesAnimator[0];
            lShootCurveEvent.m_SoundEffects = new SoundEffect[1];
            lShootCurveEvent.m_SoundEffects[0] = new SoundEffect();
            lShootCurveEvent.m_SoundEffects[0].m_RandomSound = false;
            lShootCurveEvent.m_SoundEffects[0].m_SoundId = "SpecialSkill_Activation";
            lShootCurveEvent.SoundsInterface = Avatar;
        }

        protected override void EnterInSpecialSkill()
        {
            base.EnterInSpecialSkill();

            // Tested after the base hook runs, so the flag the base may have just set decides
            // whether the team skill is switched on.
            if ( m_IsSpecialSkillActive)
            {
                Avatar.ActivateSkill(m_Team, true);
            }
        }

        protected override void ExitFromFinishSpecialSkill()
        {
            base.ExitFromFinishSpecialSkill();

            if (m_IsSpecialSkillActive)
            {
                Avatar.ActivateSkill(m_Team, false);
            }
        }

        protected override void UpdateSpecialSkill()
        {
            base.UpdateSpecialSkill();

            // Time.timeScale is global, so it slows the whole game, not just this avatar. For
            // example, an animator slow-motion value of 0.25 runs everything at a quarter speed.
            // Any update where IsAnimatorSlowMotion is false puts the scale back to 1.
            Time.timeScale = (IsAnimatorSlowMotion()) ? (m_Animator.GetFloat(c_Animator_SlowMotionVar)) : 1;
        }

        public new class Builder : AAvatarDecoratorBase<AvatarDecoratorTannedsSS>.Builder<AvatarDecoratorTannedsSS.Builder>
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

            public override AAvatarDecoratorBase<AvatarDecoratorTannedsSS> Build(IAvatarComponent component)
            {
                // The as-cast gives null when the component does not implement that interface, and
                // the constructor then receives null.
                return new AvatarDecoratorTannedsSS(component as DecoratableBehaviour.IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
            }
        }
    }
}
