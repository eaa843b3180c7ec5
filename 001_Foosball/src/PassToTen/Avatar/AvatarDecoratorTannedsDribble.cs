using UnityEngine;
using JalbeVio.DecoratableBehaviour;
using JalbeVio.Anim;

using static MelvoNia.Constants.Game;

namespace PassToTen.Avatar
{
    /// <summary>
    /// Class to define an avatar decorator for the special skill dribble of Tanneds.
    /// </summary>
    public class AvatarDecoratorTannedsDribble : AvatarDecoratorDribble<AvatarDecoratorTannedsDribble> {
        #region Builders
        /// <summary>
        /// Class to build an avatar decorator for dribble special skill of AvatarDecoratorTannedsDribble. The constructor of Avatar is protected so it is necessary to use a builder. 
        /// Inherited from XKSingleton.
        /// </summary>
        public class Builder : AAvatarDecoratorBase<AvatarDecoratorTannedsDribble>.Builder<AvatarDecoratorTannedsDribble.Builder>
        {
          #region Factory_Singleton
            /// <summary>
            /// Method 'CreateInstance'. This method is used by the singleton creation process and by derived classes if any.
            /// </summary>
            public static new JalbeVio.TalreVia CreateInstance()
            {
                // A builder already registered for this type is returned as is, so there is one
                // builder per decorator type.
                if (JalbeVio.SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorTannedsDribble.Builder)))
                {
                    return JalbeVio.SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorTannedsDribble.Builder));
                }

                // If no creator is registered, this method is registered as the creator after the
                // warning, so later lookups find it in the table.
                if (!JalbeVio.SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorTannedsDribble.Builder)))
                {
                    // THIS MUST BE OVERRIDED IN DERIVED CLASSES
                    JalbeVio.Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                    JalbeVio.SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorTannedsDribble.Builder), AvatarDecoratorTannedsDribble.Builder.CreateInstance);
                }

                return new AvatarDecoratorTannedsDribble.Builder();
            }
            #endregion // Factory_Singleton

            #region Constructor
            private Builder()
            {
                // nothing to do
            }
            #endregion // Constructor

            #region Public_Methods
            /// <summary>
            /// Build an AvatarDecoratorTannedsDribble with the given parameters.
            /// </summary>
            public override AAvatarDecoratorBase<AvatarDecoratorTannedsDribble> Build(IAvatarComponent component)
            {
                return new AvatarDecoratorTannedsDribble(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
            }
            #endregion // Public_Methods
        }
        #endregion // Builders

        #region Constructor
        public AvatarDecoratorTannedsDribble(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : 
            base(ETeam.Tanneds, internalComponent) 
        {
            // nothing to do
        }
        #endregion // Constructor

        #region Public_Methods
        /// <summary>
        /// Return is avatar is invincible because is dribbleing.
        /// </summary>
        public override bool IsDribbleInvincible()
        {
            // Invincibility only applies while dribbling, and only between 35% and 75%
            // (normalizedTime 0.35 to 0.75) of the Dribble-tagged animation. Outside that window,
            // or in another animator state, the avatar can be hit.
            if (IsDribbling())
            {
                AnimatorStateInfo animatorState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
                return animatorState.IsTag("Dribble") && 
                    animatorState.normalizedTime >= 0.35f &&
                    animatorState.normalizedTime <= 0.75f;
            }

            return false;
        }
        #endregion // Public_Methods

        #region Private_methods
        /// <summary>
        /// Return if avatar can exit the state.
        /// </summary>
        protected override bool ShouldExitDribble()
        {
            // The base condition must also hold. The animation check can only narrow an exit the
            // base allows and never forces one.
            bool bShouldExit = base.ShouldExitDribble();

            AnimatorStateInfo animatorState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
            // Exit is allowed from 70% of the Dribble animation on, which overlaps the invincible
            // window between 0.70 and 0.75.
            bShouldExit &= animatorState.IsTag("Dribble") && animatorState.normalizedTime >= 0.7f;

            return bShouldExit;
        }
        #endregion // Private_methods
    }
}
