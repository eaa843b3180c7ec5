/*
 * Dribble decorator for the PinkGang team: the constructor activates heart and kiss effects and
 * gives them, and a separate plan object, a render queue of 3006. It also adds two curve-event
 * detectors on the right hand that play the heart at curve value 0.3 and the kiss at 0.4. The plan
 * is shown only during a dribble: entering activates it at zero alpha, each update raises its
 * alpha up to a cap, and exiting clears the alpha and deactivates it. The avatar is invincible for
 * the whole dribble, every dribble event check returns true, and the state may end from normalized
 * time 0.5.
 */
using UnityEngine;

using PassToTen.Observation;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;

using JalbeVio.Anim;
using JalbeVio.DecoratableBehaviour;

using JalbeVio;


namespace PassToTen.Avatar
{
	public class AvatarDecoratorPinkGangDribble : AvatarDecoratorDribble<AvatarDecoratorPinkGangDribble>
    {
        /* Members */
        private GameObject              m_DribblePlan           = null;
        /// <summary>
        /// Found once in the constructor; the dribble hooks recolour its material to fade the plan
        /// in and out.
        /// </summary>
        private Renderer                m_DribblePlanRenderer   = null;
        /// <summary>
        /// Seconds since the dribble began, reset to 0 on entry and exit; updates stop adding to it
        /// once it passes m_DribblePlanScaleDuration.
        /// </summary>
        private float                   m_DribblePlanScaler     = 0.0f;
        /// <summary>
        /// Time base for the fade: alpha equals elapsed seconds divided by 0.3, before the cap in
        /// UpdateDribble.
        /// </summary>
        private float                   m_DribblePlanScaleDuration              = 0.3f;


        public AvatarDecoratorPinkGangDribble(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(MelvoNia.Constants.Game.ETeam.PinkGang, internalComponent)
        {
            /* BIPED */
            Avatar.ActivateDribbleObject(EDribbleObject.FoosballPinkGangDRFXHeart, true);
            Avatar.ActivateDribbleObject(EDribbleObject.FoosballPinkGangDRFXKiss, true);
            m_DribblePlan = Avatar.GetDribbleObject(EDribbleObject.FoosballPinkGangDRFXPlan);
            // The plan is activated before its renderer is searched, because
            // GetComponentInChildren skips inactive objects by default, and it is switched off
            // again right after so it stays hidden until a dribble starts.
            Avatar.ActivateDribbleObject(EDribbleObject.FoosballPinkGangDRFXPlan, true);
            if (m_DribblePlan.IsValid("PinkGang Dribble Plan"))
            {
                m_DribblePlanRenderer = m_DribblePlan.GetComponentInChildren<Renderer>();
                if (m_DribblePlanRenderer.IsValid("PinkGang Dribble Plan Renderer"))
                    m_DribblePlanRenderer.material.renderQueue = 3006;
            }
            Avatar.ActivateDribbleObject(EDribbleObject.FoosballPinkGangDRFXPlan, false);


            /* GameEvents */
            CurveEventDetector Drib = Avatar.GameObject.AddComponent<CurveEventDetector>();
            Drib.m_CurveName                                    = "GFX_Dribble";
            Drib.m_CurveValue                                   = 0.3f;
            Drib.m_AffectedNode                                 = JalbeVio.Finder.FindTransform(Avatar.Transform, "BipedMan R Hand", false);

            Drib.m_ParticlesAnimators                           = new ParticlesAnimator[1];
            Drib.m_ParticlesAnimators[ 0 ]                      = new ParticlesAnimator();
            Drib.m_ParticlesAnimators[ 0 ].m_InstantiateParticles = false;
            Drib.m_ParticlesAnimators[ 0 ].m_StopAtLeave        = true;
            Drib.m_ParticlesAnimators[ 0 ].m_ResetPosition      = true;
            GameObject fxStart                                  = Avatar.GetDribbleObject(EDribbleObject.FoosballPinkGangDRFXHeart);
            if (fxStart.IsValid("AvatarDecoratorPinkGang.DRFXHeart"))
            {
                // Every renderer under the heart gets queue 3006, the same as the plan and the
                // kiss, before the object is handed to the detector.
                Renderer[] pinkGangRenderers = fxStart.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in pinkGangRenderers)
                    r.material.renderQueue = 3006;
                
                Drib.m_ParticlesAnimators[ 0 ].m_ObjectWithParticles = fxStart;
            }

            Drib.m_SoundEffects                                 = new SoundEffect[0];


            CurveEventDetector Kick = Avatar.GameObject.AddComponent<CurveEventDetector>();
            Kick.m_CurveName                                    = "GFX_Dribble";
            Kick.m_CurveValue                                   = 0.4f;
            Kick.m_AffectedNode                                 = JalbeVio.Finder.FindTransform(Avatar.Transform, "BipedMan R Hand", false);

            Kick.m_ParticlesAnimators                           = new ParticlesAnimator[1];
            Kick.m_ParticlesAnimators[ 0 ]                      = new ParticlesAnimator();
            Kick.m_ParticlesAnimators[ 0 ].m_InstantiateParticles = false;
            Kick.m_ParticlesAnimators[ 0 ].m_StopAtLeave        = true;
            Kick.m_ParticlesAnimators[ 0 ].m_ResetPosition      = true;
            GameObject fxImpact                                 = Avatar.GetDribbleObject(EDribbleObject.FoosballPinkGangDRFXKiss);
            if (fxImpact.IsValid("AvatarDecoratorPinkGang.DRFXKiss"))
            {
                Renderer[] pinkGangRenderers = fxImpact.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in pinkGangRenderers)
                    r.material.renderQueue = 3006;

                Kick.m_ParticlesAnimators[ 0 ].m_ObjectWithParticles = fxImpact;
            }

            Kick.m_SoundEffects                                 = new SoundEffect[0];
        }


        #region Helper Functions        


        protected override void EnterInDribble()
        {
            base.EnterInDribble();


            // Activation comes first so the plan is visible as it fades in from alpha 0.
            Avatar.ActivateDribbleObject(EDribbleObject.FoosballPinkGangDRFXPlan, true);
            if (m_DribblePlan != null)
            {
                m_DribblePlanRenderer.material.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                m_DribblePlanScaler = 0.0f;
            }
        }

        protected override void UpdateDribble()
        {
            base.UpdateDribble();

            // The fade advances only while at most 0.3 s have elapsed; the frame that carries the
            // scaler past 0.3 is the last to write a colour.
            if (m_DribblePlan != null && m_DribblePlanScaler <= m_DribblePlanScaleDuration)
            {
                m_DribblePlanScaler += Time.deltaTime;
                // Alpha is elapsed / 0.3, clamped to 0..0.234375: after 0.03 s it is 0.1, and from
                // 0.0703125 s on it stays at the cap, so the plan never becomes fully opaque.
                float alpha = Mathf.Clamp( (m_DribblePlanScaler * (1.0f/m_DribblePlanScaleDuration)), 0.0f, 0.234375f);
                m_DribblePlanRenderer.material.color = new Color(1.0f, 1.0f, 1.0f, alpha);
            }
        }

        protected override void ExitFromDribble()
        {
            base.ExitFromDribble();

            if (m_DribblePlan != null)
            {
                // Alpha goes back to 0 and the scaler is reset before the plan is deactivated
                // below, so a later dribble starts its fade from the beginning.
                m_DribblePlanRenderer.material.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                m_DribblePlanScaler = 0.0f;
            }
            Avatar.ActivateDribbleObject(EDribbleObject.FoosballPinkGangDRFXPlan, false);
        }

		#endregion

        #region AvatarDecorator

        public override bool IsDribbleInvincible()
        {
            // Invincible for the whole dribble, regardless of animation time.
            return IsDribbling();
        }

        protected override bool ShouldExitDribble()
        {
            bool shouldExit = base.ShouldExitDribble();

            AnimatorStateInfo stateInfo = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

            // Requires the Dribble tag and at least half of its normalized time.
            shouldExit &= stateInfo.IsTag("Dribble") && stateInfo.normalizedTime >= 0.5f;


            return shouldExit;
        }

        public override bool IsDribbleEvent(AvatarFinishedActionObservable observableObject)
        {
			// Every call returns true, whether or not the avatar is dribbling and without
			// consulting the base.
			return true;

        }

        #endregion 


        #region Builder 

        public new class Builder : AAvatarDecoratorBase<AvatarDecoratorPinkGangDribble>.Builder<AvatarDecoratorPinkGangDribble.Builder>
        {
            private Builder() 
            {

            }


            /// <summary>
            /// Gives back SingletonConstructor's stored instance if there is one; when no
            /// constructor is registered, it logs a warning and registers this method, then returns
            /// a new Builder.
            /// </summary>
            public new static TalreVia CreateInstance()
            {
                if (SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorPinkGangDribble.Builder)))
                    return SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorPinkGangDribble.Builder));

                if (SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorPinkGangDribble.Builder)) == false)
                {
                    JalbeVio.Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                    SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorPinkGangDribble.Builder), new SingletonConstructor.Construct(AvatarDecoratorPinkGangDribble.Builder.CreateInstance));
                }

                return new AvatarDecoratorPinkGangDribble.Builder();
            }


            /* Methods */
            public override AAvatarDecoratorBase<AvatarDecoratorPinkGangDribble> Build(IAvatarComponent component)
            {
                // A component of another type is turned into null by the as cast.
                return new AvatarDecoratorPinkGangDribble(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
            }
        }
    
        #endregion
    }
}
