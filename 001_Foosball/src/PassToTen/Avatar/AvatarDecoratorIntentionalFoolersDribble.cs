/*
 * Dribble decorator for the IntentionalFoolers team: the constructor activates one impact effect
 * and adds a curve-event detector that plays it at the ball node when the GFX_Dribble curve
 * reaches 0.5. During the dribble, each update sets the animation speed to 0.6 while the
 * animator's slowMotion parameter is at least 0.05, and to 1.0 otherwise. Invincibility spans
 * normalized time 0.4 to 0.9 of the Dribble-tagged state, and the state may end from 0.7 on.
 * Dribble events are left to the base.
 */
using UnityEngine;

using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;

using PassToTen.Observation;
using JalbeVio;
using JalbeVio.Anim;
using JalbeVio.DecoratableBehaviour;
using MelvoNia;


namespace PassToTen.Avatar
{
	public class AvatarDecoratorIntentionalFoolersDribble : AvatarDecoratorDribble<AvatarDecoratorIntentionalFoolersDribble>
    {
        /* Constructor */
        public AvatarDecoratorIntentionalFoolersDribble(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(MelvoNia.Constants.Game.ETeam.IntentionalFoolers, internalComponent) 
        {
            /* BIPED */
            Avatar.ActivateDribbleObject(EDribbleObject.FoosballIntentionalFoolersDRFXImpact, true);



            CurveEventDetector Kick = Avatar.GameObject.AddComponent<CurveEventDetector>();
            Kick.m_CurveName                                    = "GFX_Dribble";
            Kick.m_CurveValue                                   = 0.5f;
            // Unlike the hand-anchored detectors of the other teams, this one is placed on the
            // Ball_Node_Translate transform.
            Kick.m_AffectedNode                                 = JalbeVio.Finder.FindTransform(Avatar.Transform, "Ball_Node_Translate", false);

            Kick.m_ParticlesAnimators                           = new ParticlesAnimator[1];
            Kick.m_ParticlesAnimators[ 0 ]                      = new ParticlesAnimator();
            Kick.m_ParticlesAnimators[ 0 ].m_InstantiateParticles = false;
            Kick.m_ParticlesAnimators[ 0 ].m_ResetPosition      = true;
            Kick.m_ParticlesAnimators[ 0 ].m_StopAtLeave        = true;
            GameObject fxImpact                                = Avatar.GetDribbleObject(EDribbleObject.FoosballIntentionalFoolersDRFXImpact);
            // The particle object is assigned only when IsValid accepts it, and the sound list
            // below is left empty.
            if (fxImpact.IsValid("AvatarDecoratorIntentionalFooloers.DRFXImpact"))
                Kick.m_ParticlesAnimators[ 0 ].m_ObjectWithParticles = fxImpact;

            Kick.m_SoundEffects                                 = new SoundEffect[0];
        }


        #region AvatarDecorator

        public override bool IsDribbleInvincible()
        {
            if (IsDribbling())
            {
                AnimatorStateInfo stateInfo = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

				// Both ends are inclusive; for example, 0.9 is still invincible and 0.91 is not.
				return stateInfo.IsTag("Dribble") && stateInfo.normalizedTime >= 0.4f && stateInfo.normalizedTime <= 0.9f;
            }

            return false;
        }

        public override bool IsDribbleEvent(AvatarFinishedActionObservable observableObject)
        {
            // The base decision is returned unchanged.
            bool isDribbleEvent = base.IsDribbleEvent(observableObject);
  
            if (IsDribbling())
            {
            }

            return isDribbleEvent;
        }
        
        #endregion


        #region Helper Functions

        protected override bool ShouldExitDribble()
        {
            bool shouldExit = base.ShouldExitDribble();

            AnimatorStateInfo stateInfo = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

            // Requires the Dribble tag and at least 0.7 of normalized time, on top of the base's
            // true.
            shouldExit &= stateInfo.IsTag("Dribble") && stateInfo.normalizedTime >= 0.7f;


            return shouldExit;
        }




        protected override void UpdateDribble()
        {
            base.UpdateDribble();


            // Runs on every update of the Dribble state, so speed follows the parameter frame by
            // frame; for example, a slowMotion value of 0.3 gives 0.6, and 0.0 restores 1.0.
            m_Animator.AnimSpeed = IsAnimatorSlowMotion() ? 0.6f : 1.0f;
		}
        #endregion



        #region Builder 

        public new class Builder : AAvatarDecoratorBase<AvatarDecoratorIntentionalFoolersDribble>.Builder<AvatarDecoratorIntentionalFoolersDribble.Builder>
        {
            private Builder() 
            {

            }


            /// <summary>
            /// Returns SingletonConstructor's instance when it holds one; if no constructor is
            /// registered, it logs a warning, registers this method and returns a new Builder.
            /// </summary>
            public new static TalreVia CreateInstance()
            {
                if (SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorIntentionalFoolersDribble.Builder)))
                    return SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorIntentionalFoolersDribble.Builder));

                if (SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorIntentionalFoolersDribble.Builder)) == false)
                {
                    JalbeVio.Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                    SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorIntentionalFoolersDribble.Builder), new SingletonConstructor.Construct(AvatarDecoratorIntentionalFoolersDribble.Builder.CreateInstance));
                }

                return new AvatarDecoratorIntentionalFoolersDribble.Builder();
            }


            /* Methods */
            public override AAvatarDecoratorBase<AvatarDecoratorIntentionalFoolersDribble> Build(IAvatarComponent component)
            {
                // Passes null to the constructor when the component is not the typed interface.
                return new AvatarDecoratorIntentionalFoolersDribble(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
            }
        }

        #endregion
    }
}
