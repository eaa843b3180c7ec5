/*
 * Dribble decorator for the Stripped team with no extra effects, keeping the base zoom and
 * animator handling. It reads the Dribble-tagged state's normalized time on layer 0 to grant
 * invincibility from 0.3 to 0.8 and to allow leaving the dribble from 0.7 on.
 */
using UnityEngine;

using MelvoNia.Constants.Event;
using JalbeVio;
using JalbeVio.Anim;
using JalbeVio.DecoratableBehaviour;



namespace PassToTen.Avatar
{
	public class AvatarDecoratorStrippedDribble : AvatarDecoratorDribble<AvatarDecoratorStrippedDribble>
    {
        /* Constructor */
        public AvatarDecoratorStrippedDribble(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(MelvoNia.Constants.Game.ETeam.Stripped, internalComponent)
        {

        }

        #region AvatarDecorator

        public override bool IsDribbleInvincible()
        {
            if (IsDribbling())
            {
                AnimatorStateInfo stateInfo = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

				// Inclusive bounds; outside a dribble the animator is not read and the result is
				// false.
				return stateInfo.IsTag("Dribble") && stateInfo.normalizedTime >= 0.3f && stateInfo.normalizedTime <= 0.8f;
            }


            return false;
        }

        #endregion


        #region Helper Functions

        protected override bool ShouldExitDribble()
        {
            bool shouldExit = base.ShouldExitDribble();

            AnimatorStateInfo stateInfo = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

            // Unlike the 0.5 used by Granates, this team holds the dribble until 0.7 of the tagged
            // animation.
            shouldExit &= stateInfo.IsTag("Dribble") && stateInfo.normalizedTime >= 0.7f;


            return shouldExit;
        }

        #endregion


        #region Builder

        public new class Builder : AAvatarDecoratorBase<AvatarDecoratorStrippedDribble>.Builder<AvatarDecoratorStrippedDribble.Builder>
        {
            private Builder() 
            {

            }


            /// <summary>
            /// Returns the instance SingletonConstructor already holds; if there is none and no
            /// constructor is registered, it logs a warning and registers this method, then returns
            /// a new Builder.
            /// </summary>
            public new static TalreVia CreateInstance()
            {
                if (SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorStrippedDribble.Builder)))
                    return SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorStrippedDribble.Builder));

                if (SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorStrippedDribble.Builder)) == false)
                {
                    JalbeVio.Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                    SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorStrippedDribble.Builder), new SingletonConstructor.Construct(AvatarDecoratorStrippedDribble.Builder.CreateInstance));
                }
                return new AvatarDecoratorStrippedDribble.Builder();
            }


            /* Methods */
            public override AAvatarDecoratorBase<AvatarDecoratorStrippedDribble> Build(IAvatarComponent component)
            {
                // The as cast hands null to the constructor for a component of any other type.
                return new AvatarDecoratorStrippedDribble(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
            }
        }
    
        #endregion
    }
}
