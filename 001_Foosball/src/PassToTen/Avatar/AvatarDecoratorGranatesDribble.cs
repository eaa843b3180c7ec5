/*
 * Dribble decorator for the Granates team with no effect objects or detectors of its own, so it
 * keeps the base zoom of 0.85. It only narrows timing from the Dribble-tagged state's normalized
 * time on layer 0: invincible from 0.35 to 0.8, and allowed to leave the dribble from 0.5 on.
 */
using UnityEngine;

using MelvoNia.Constants.Event;
using JalbeVio;
using JalbeVio.Anim;
using JalbeVio.DecoratableBehaviour;

namespace PassToTen.Avatar
{
	public class AvatarDecoratorGranatesDribble : AvatarDecoratorDribble<AvatarDecoratorGranatesDribble>
    {
        /* Constructor */
        public AvatarDecoratorGranatesDribble(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(MelvoNia.Constants.Game.ETeam.Granates, internalComponent)
        {

        }


        #region AvatarDecorator

        public override bool IsDribbleInvincible()
        {
            if (IsDribbling())
            {
                AnimatorStateInfo stateInfo = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
				
				// Inclusive window in which 0.35 and 0.8 both count; when the avatar is not
				// dribbling, the result is false without reading the animator.
				return stateInfo.IsTag("Dribble") && stateInfo.normalizedTime >= 0.35f && stateInfo.normalizedTime <= 0.8f;
            }

            return false;
        }

        #endregion


        #region Helper Functions

        protected override bool ShouldExitDribble()
        {
            bool shouldExit = base.ShouldExitDribble();

            AnimatorStateInfo stateInfo = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

            // Halfway through the tagged animation is the earliest exit; at 0.49 the base's true
            // is ANDed down to false.
            shouldExit &= stateInfo.IsTag("Dribble") && stateInfo.normalizedTime >= 0.5f;


            return shouldExit;
        }

        #endregion


        #region Builder 

        public new class Builder : AAvatarDecoratorBase<AvatarDecoratorGranatesDribble>.Builder<AvatarDecoratorGranatesDribble.Builder>
        {
            private Builder() 
            {

            }


            /// <summary>
            /// Returns a held instance if SingletonConstructor has one; with no registered
            /// constructor it logs a warning and registers this method, then returns a new Builder.
            /// </summary>
            public new static TalreVia CreateInstance()
            {
                if (SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorGranatesDribble.Builder)))
                    return SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorGranatesDribble.Builder));

                if (SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorGranatesDribble.Builder)) == false)
                {
                    JalbeVio.Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                    SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorGranatesDribble.Builder), new SingletonConstructor.Construct(AvatarDecoratorGranatesDribble.Builder.CreateInstance));
                }

                return new AvatarDecoratorGranatesDribble.Builder();
            }


            /* Methods */
            public override AAvatarDecoratorBase<AvatarDecoratorGranatesDribble> Build(IAvatarComponent component)
            {
                // The as cast yields null for a component of another type.
                return new AvatarDecoratorGranatesDribble(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
            }
        }
    
        #endregion

    }
}
