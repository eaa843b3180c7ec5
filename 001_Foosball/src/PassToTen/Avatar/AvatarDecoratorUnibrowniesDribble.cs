using UnityEngine;
using JalbeVio.DecoratableBehaviour;
using JalbeVio.Anim;

using static MelvoNia.Constants.Game;

namespace PassToTen.Avatar
{
    /// <summary>
    /// Class to define an avatar decorator for the special skill dribble of Unibrownies.
    /// </summary>
    public class AvatarDecoratorUnibrowniesDribble : AvatarDecoratorDribble<AvatarDecoratorUnibrowniesDribble> {
        #region Builders
        /// <summary>
        /// Class to build an avatar decorator for dribble special skill of AvatarDecoratorUnibrowniesDribble. The constructor of Avatar is protected so it is necessary to use a builder. 
        /// Inherited from XKSingleton.
        /// </summary>
        public class Builder : AAvatarDecoratorBase<AvatarDecoratorUnibrowniesDribble>.Builder<AvatarDecoratorUnibrowniesDribble.Builder>
        {
          #region Factory_Singleton
            /// <summary>
            /// Method 'CreateInstance'. This method is used by the singleton creation process and by derived classes if any.
            /// </summary>
            public static new JalbeVio.TalreVia CreateInstance()
            {
                // A builder already registered for this type is returned as is, so there is one
                // builder per decorator type.
                if (JalbeVio.SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorUnibrowniesDribble.Builder)))
                {
                    return JalbeVio.SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorUnibrowniesDribble.Builder));
                }

                // If no creator is registered, this method is registered as the creator after the
                // warning, so later lookups find it in the table.
                if (!JalbeVio.SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorUnibrowniesDribble.Builder)))
                {
                    // THIS MUST BE OVERRIDED IN DERIVED CLASSES
                    JalbeVio.Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                    JalbeVio.SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorUnibrowniesDribble.Builder), AvatarDecoratorUnibrowniesDribble.Builder.CreateInstance);
                }

                return new AvatarDecoratorUnibrowniesDribble.Builder();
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
            /// Build an AvatarDecoratorUnibrowniesDribble with the given parameters.
            /// </summary>
            public override AAvatarDecoratorBase<AvatarDecoratorUnibrowniesDribble> Build(IAvatarComponent component)
            {
                return new AvatarDecoratorUnibrowniesDribble(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
            }
            #endregion // Public_Methods
        }
        #endregion // Builders

        #region Private_Members
        /// <summary>
        /// Animator hash of "CommonFloat". It is -1 until the constructor assigns it, and readonly
        /// so nothing else can change it.
        /// </summary>
        private readonly int c_Animator_CommonFloatVar = -1;
        #endregion // Private_Members

        #region Constructor
        public AvatarDecoratorUnibrowniesDribble(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent):
            base(ETeam.Unibrownies, internalComponent)
        {
            // Hashing once here avoids hashing the name on every SetFloat call.
            c_Animator_CommonFloatVar = Mecanimator.StringToHash("CommonFloat");
        }
        #endregion // Constructor

        #region Public_Methods
        /// <summary>
        /// Dribble function to override
        /// </summary>
        public override void Dribble(UnityEngine.Vector3 direction)
        {
            // The base runs first so that IsDribbling reflects any state change the base made on
            // this call.
            base.Dribble(direction);

            if (IsDribbling())
            {
                /// At the beginning of the animation, set the additive animation branch
                AnimatorStateInfo animatorState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
                // The side is only chosen during the first 26% of the dribble animation. Later
                // calls leave the branch untouched, so the side stays fixed for the rest of the
                // move.
                if (animatorState.IsTag("Dribble") && animatorState.normalizedTime <= 0.26f)
                {
                    // The Y of forward × direction gives the side. With forward (0,0,1) and
                    // direction (1,0,0), y = 1*1 - 0*0 = 1, which selects branch 1. Straight
                    // ahead, straight behind or a zero direction give 0, which selects branch 0.
                    float directionCross = UnityEngine.Vector3.Cross(Avatar.Forward, direction.normalized).y;
                    if (directionCross > 0)
                    {
                        SetAnimatorCommonFloat(1f);
                    }
                    else
                    {
                        SetAnimatorCommonFloat(0f);
                    }
                }
            }
        }
        /// <summary>
        /// Return is avatar is invincible because is dribbleing.
        /// </summary>
        public override bool IsDribbleInvincible()
        {
            // The invincible window is 15% to 60% of the Dribble animation, earlier than the exit
            // threshold of 0.56.
            if (IsDribbling())
            {
                AnimatorStateInfo animatorState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
                return animatorState.IsTag("Dribble") && 
                    animatorState.normalizedTime >= 0.15f &&
                    animatorState.normalizedTime <= 0.6f;
            }

            return false;
        }
        #endregion // Public_Methods

        #region Private_methods
        /// <summary>
        /// Execute action cause avatar exit the dribbling.
        /// </summary>
        protected override void ExitFromDribble()
        {
            // The base exit runs first, then the branch is reset to 0 so the next dribble or idle
            // does not keep the last side.
            base.ExitFromDribble();

            // Then reset the animation branch for stillness
            SetAnimatorCommonFloat(0f);
        }
        /// <summary>
        /// Return if avatar can exit the state.
        /// </summary>
        protected override bool ShouldExitDribble()
        {
            bool bShouldExit = base.ShouldExitDribble();

            AnimatorStateInfo animatorState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
            // Exit is allowed from 56% of the animation on, which overlaps the invincible window
            // between 0.56 and 0.6.
            bShouldExit &= animatorState.IsTag("Dribble") && animatorState.normalizedTime >= 0.56f;

            return bShouldExit;
        }

        /// <summary>
        /// Set the value of the animator common float parameter to manage correctly the direction of the dribble.
        /// </summary>
        private void SetAnimatorCommonFloat(float value)
        {
            m_Animator.SetFloat(c_Animator_CommonFloatVar, value);
        }
        #endregion // Private_methods
    }
}
