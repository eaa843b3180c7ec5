/*
 * Dribble decorator for the RollingPlayers team: it keeps the last direction given to Dribble and,
 * when the dribble state ends, turns the avatar toward it by one rotation step. If no direction
 * was ever given, the avatar's forward rotated 45 degrees about the up axis is used instead.
 * Invincibility covers normalized time 0.3 to 0.8 of the Dribble-tagged state, and the state may
 * end from 0.5 on.
 */
using UnityEngine;

using static MelvoNia.Constants.Game;
using JalbeVio;
using JalbeVio.Anim;
using JalbeVio.DecoratableBehaviour;

namespace PassToTen.Avatar
{
	public class AvatarDecoratorRollingPlayersDribble : AvatarDecoratorDribble<AvatarDecoratorRollingPlayersDribble>
    {
        /* Consts */
        private const float c_RotationSpeedWithBall = 540.0f * Mathf.Deg2Rad;


        /* Members */
        private Vector3 m_OutDirection = Vector3.zero;


        public AvatarDecoratorRollingPlayersDribble(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(MelvoNia.Constants.Game.ETeam.RollingPlayers, internalComponent)
        {
        }


        #region AvatarDecorator

        /// <summary>
        /// Stores the direction after the base call; it stays set across dribbles until the next
        /// call replaces it.
        /// </summary>
        public override void Dribble(Vector3 direction)
        {
            /* Base behaviour */
            base.Dribble(direction);


            /* Utility training behaviour */
            m_OutDirection = direction;
        }


        public override bool IsDribbleInvincible()
        {
            if (IsDribbling())
            {
                AnimatorStateInfo stateInfo = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
				
				// Inclusive window from 0.3 to 0.8 of the tagged animation.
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

            // Exit is allowed once half of the Dribble-tagged animation has played.
            shouldExit &= stateInfo.IsTag("Dribble") && stateInfo.normalizedTime >= 0.5f;


            return shouldExit;
        }

        /// <summary>
        /// The zero-vector fallback writes into m_OutDirection, so later exits reuse that turned
        /// direction until Dribble sets a new one.
        /// </summary>
        protected override void ExitFromDribble()
        {
            /* Base behaviour */
            base.ExitFromDribble();


            /* Update rotation */
            if (m_OutDirection == Vector3.zero)
                m_OutDirection = Quaternion.AngleAxis(45, Vector3.up) * Avatar.Forward;

            // Step size is 540 degrees per second in radians, times frame time, times
            // MoveEasiness; for example, at 0.02 s and MoveEasiness 1 that is about 9.42 × 0.02 ≈
            // 0.188 rad, roughly 10.8 degrees. It is applied once, on exit.
            Orient(m_OutDirection, c_RotationSpeedWithBall * Time.deltaTime * Avatar.Stats.MoveEasiness);
        }


        #endregion


        #region Builder

        public new class Builder : AAvatarDecoratorBase<AvatarDecoratorRollingPlayersDribble>.Builder<AvatarDecoratorRollingPlayersDribble.Builder>
        {
            private Builder() 
            {

            }


            /// <summary>
            /// Hands back SingletonConstructor's instance when present; otherwise it may log a
            /// warning and register itself before returning a new Builder.
            /// </summary>
            public new static TalreVia CreateInstance()
            {
                if (SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorRollingPlayersDribble.Builder)))
                    return SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorRollingPlayersDribble.Builder));

                if (SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorRollingPlayersDribble.Builder)) == false)
                {
                    JalbeVio.Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                    SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorRollingPlayersDribble.Builder), new SingletonConstructor.Construct(AvatarDecoratorRollingPlayersDribble.Builder.CreateInstance));
                }

                return new AvatarDecoratorRollingPlayersDribble.Builder();
            }


            /* Methods */
            public override AAvatarDecoratorBase<AvatarDecoratorRollingPlayersDribble> Build(IAvatarComponent component)
            {
                return new AvatarDecoratorRollingPlayersDribble(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
            }
        }
    
        #endregion
    }
}
