/*
 * Dribble decorator for the EasternIceCubes team: the constructor activates two effect objects,
 * sets a closer zoom of 0.6 and adds two curve-event detectors on the BipedMan R Hand node that
 * play those effects from the GFX_Dribble animation curve. While dribbling, timing comes from the
 * normalized time of the Dribble-tagged state on layer 0. Invincibility lasts from 0.16 to 0.62,
 * the dribble event fires once past 0.257, and the state may end from 0.7 on. A flag, reset on
 * every enter and exit, keeps the event from firing twice in one dribble.
 */
using UnityEngine;

using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;

using JalbeVio;
using JalbeVio.Anim;
using JalbeVio.DecoratableBehaviour;
using PassToTen.Observation;

namespace PassToTen.Avatar
{
	public class AvatarDecoratorEasternIceCubesDribble : AvatarDecoratorDribble<AvatarDecoratorEasternIceCubesDribble>
    {
        /* Members */
        private bool m_IsDribbleEventTriggered = false;


        /* Constructor */
        public AvatarDecoratorEasternIceCubesDribble(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(ETeam.EasternIceCubes, internalComponent)
        {
            /* BIPED */
            Avatar.ActivateDribbleObject(EDribbleObject.FoosballEasternIceCubesDRFXImpact, true);
            Avatar.ActivateDribbleObject(EDribbleObject.FoosballEasternIceCubesDRFXStart, true);

			// Overrides the base 0.85, so EnterInDribble zooms this team to 0.6.
			m_ZoomDistance = 0.6f;


            /* GameEvents */
            CurveEventDetector Impact = Avatar.GameObject.AddComponent<CurveEventDetector>();
            Impact.m_CurveName                                  = "GFX_Dribble";
            // Fires at curve value 0.1; the Kick detector below uses 0.2 on the same curve and
            // node.
            Impact.m_CurveValue                                 = 0.1f;
            Impact.m_AffectedNode                               = JalbeVio.Finder.FindTransform(Avatar.Transform, "BipedMan R Hand", false);

            Impact.m_ParticlesAnimators                         = new ParticlesAnimator[1];
            Impact.m_ParticlesAnimators[ 0 ]                    = new ParticlesAnimator();
            Impact.m_ParticlesAnimators[ 0 ].m_InstantiateParticles = false;
            Impact.m_ParticlesAnimators[ 0 ].m_ResetPosition    = true;
            Impact.m_ParticlesAnimators[ 0 ].m_StopAtLeave      = true;
            GameObject fxStart                                  = Avatar.GetDribbleObject(EDribbleObject.FoosballEasternIceCubesDRFXStart);
            // This detector, named Impact, plays the DRFXStart object, and Kick below plays
            // DRFXImpact; if the lookup fails IsValid, no particle object is assigned here.
            if (fxStart.IsValid("AvatarDecoratorEasternIceCubes.DRFXStart"))
                Impact.m_ParticlesAnimators[ 0 ].m_ObjectWithParticles = fxStart;

            Impact.m_SoundEffects                               = new SoundEffect[0];


            CurveEventDetector Kick = Avatar.GameObject.AddComponent<CurveEventDetector>();
            Kick.m_CurveName                                    = "GFX_Dribble";
            Kick.m_CurveValue                                   = 0.2f;
            Kick.m_AffectedNode                                 = JalbeVio.Finder.FindTransform(Avatar.Transform, "BipedMan R Hand", false);

            Kick.m_ParticlesAnimators                           = new ParticlesAnimator[1];
            Kick.m_ParticlesAnimators[ 0 ]                      = new ParticlesAnimator();
            Kick.m_ParticlesAnimators[ 0 ].m_InstantiateParticles = false;
            Kick.m_ParticlesAnimators[ 0 ].m_ResetPosition      = true;
            Kick.m_ParticlesAnimators[ 0 ].m_StopAtLeave        = true;
            GameObject fxImpact                                = Avatar.GetDribbleObject(EDribbleObject.FoosballEasternIceCubesDRFXImpact);
            if (fxImpact.IsValid("AvatarDecoratorEasternIceCubes.DRFXImpact"))
                Kick.m_ParticlesAnimators[ 0 ].m_ObjectWithParticles = fxImpact;

            Kick.m_SoundEffects                                 = new SoundEffect[0];
        }


        #region AvatarDecorator

        
        public override bool IsDribbleEvent(AvatarFinishedActionObservable observableObject)
        {
            bool isDribbleEvent = base.IsDribbleEvent(observableObject);


            if (IsDribbling())
            {
                AnimatorStateInfo stateInfo = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
                // While dribbling, the base result is replaced: true only in the Dribble-tagged
                // state at or after 0.257, and only on the first such call. For example, calls at
                // 0.20, 0.26 and 0.40 give false, true and false, because the second call sets
                // m_IsDribbleEventTriggered. Outside a dribble the base result passes through.
                isDribbleEvent = stateInfo.IsTag("Dribble") && stateInfo.normalizedTime >= 0.257f && m_IsDribbleEventTriggered == false;
                if (isDribbleEvent)
                    m_IsDribbleEventTriggered = true;
            }

            return isDribbleEvent;
        }

        
        public override bool IsDribbleInvincible()
        {
            if (IsDribbling())
            {
                AnimatorStateInfo stateInfo = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

				// Both bounds are inclusive: 0.16 and 0.62 count as invincible, 0.63 does not, and
				// any untagged state gives false.
				return stateInfo.IsTag("Dribble") && stateInfo.normalizedTime >= 0.16f && stateInfo.normalizedTime <= 0.62f;
            }

            return false;
        }

        #endregion


        #region Helper Functions

        /// <summary>
        /// Clears the one-shot event flag after the base setup, so each new dribble can fire its
        /// event again.
        /// </summary>
        protected override void EnterInDribble()
        {
            /* Base behaviour */
            base.EnterInDribble();
            

            /* Utility training behaviour */
            m_IsDribbleEventTriggered = false;
        }
        protected override void ExitFromDribble()
        {
            /* Base behaviour */
            base.ExitFromDribble();


            /* Utility training behaviour */
            m_IsDribbleEventTriggered = false;
        }
        
        
        protected override bool ShouldExitDribble()
        {
            bool shouldExit = base.ShouldExitDribble();

            AnimatorStateInfo stateInfo = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

            // Exit is refused while the current state is not tagged Dribble and until 0.7 of it
            // has played; normalizedTime keeps rising past 1 when a state loops, so the check
            // stays true after that.
            shouldExit &= stateInfo.IsTag("Dribble") && stateInfo.normalizedTime >= 0.7f;


            return shouldExit;
        }

        #endregion


        #region Builder


        public new class Builder : AAvatarDecoratorBase<AvatarDecoratorEasternIceCubesDribble>.Builder<AvatarDecoratorEasternIceCubesDribble.Builder>
        {
            /// <summary>
            /// Private, so builders are made only through CreateInstance.
            /// </summary>
            private Builder() 
            {

            }


            public new static TalreVia CreateInstance()
            {
                // An instance already held by SingletonConstructor is returned as it is;
                // otherwise, if no constructor is registered for this type, a warning is logged
                // and CreateInstance registers itself before a new Builder is returned.
                if (SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorEasternIceCubesDribble.Builder)))
                    return SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorEasternIceCubesDribble.Builder));

                if (SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorEasternIceCubesDribble.Builder)) == false)
                {
                    JalbeVio.Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                    SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorEasternIceCubesDribble.Builder), new SingletonConstructor.Construct(AvatarDecoratorEasternIceCubesDribble.Builder.CreateInstance));
                }

                return new AvatarDecoratorEasternIceCubesDribble.Builder();
            }


            /* Methods */
            public override AAvatarDecoratorBase<AvatarDecoratorEasternIceCubesDribble> Build(IAvatarComponent component)
            {
                // A component that is not of the typed interface reaches the constructor as null.
                return new AvatarDecoratorEasternIceCubesDribble(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
            }
        }
    
        #endregion
    }
}
