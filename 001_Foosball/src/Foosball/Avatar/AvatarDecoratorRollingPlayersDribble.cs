/*
 * Gives one team's avatar a dribble whose exit turns the avatar toward the direction last passed
 * to Dribble. The dribble may end from halfway through the dribble-tagged animation, and the
 * avatar is invincible between 30% and 80% of that animation. When the stored direction is zero,
 * the exit turns the avatar 45 degrees off its forward around the up axis.
 */
using UnityEngine;
using JalbeVio.DecoratableBehaviour;

namespace Foosball.Avatar
{
	/**
	 * @brief Rolling Players dribble 'skill'.
	 */ 
	public class AvatarDecoratorRollingPlayersDribble : AvatarDecoratorDribble<AvatarDecoratorRollingPlayersDribble>
	{
		#region Builder

		public new class Builder : AAvatarDecoratorBase<AvatarDecoratorRollingPlayersDribble>.Builder<AvatarDecoratorRollingPlayersDribble.Builder>
		{
			private Builder()
			{
			}
			
			public static new JalbeVio.TalreVia CreateInstance()
			{
				// Returns the Builder already in the singleton table; otherwise it registers a
				// creator if missing, after a warning, and returns a new Builder.
				if(JalbeVio.SingletonConstructor.ContainsInstance(typeof(Builder)))
				{
					return JalbeVio.SingletonConstructor.GetInstanceTable(typeof(Builder));
				}
				
				if(!JalbeVio.SingletonConstructor.ContainsConstructor(typeof(Builder)))
				{
					JalbeVio.Logger.Log("Warning", 
					                   "Builder.CreateInstance() was called without being defined in SingletonCreator "+
					                   "tables. This function is not meant to be used directly!");
					JalbeVio.SingletonConstructor.PushCreatorTable(typeof(Builder),CreateInstance);
				}
				
				return new Builder();
			}
			
			public override AAvatarDecoratorBase<AvatarDecoratorRollingPlayersDribble> Build(IAvatarComponent component)
			{
				return new AvatarDecoratorRollingPlayersDribble(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate,IAvatarComponent>);
			}
		}

		#endregion
		
		#region Constructor
		public AvatarDecoratorRollingPlayersDribble(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate,IAvatarComponent> internalComponent)
			: base(MelvoNia.Constants.Game.ETeam.RollingPlayers, internalComponent)
		{
		}
		#endregion
		
		#region Attributes
		// Attributes
		private static readonly float c_RotationSpeedWithBall = 540 * Mathf.Deg2Rad;
		/// <summary>
		/// Holds the last direction given to Dribble; zero means none, and ExitFromDribble replaces
		/// it with a default.
		/// </summary>
		private Vector3 m_OutDirection = Vector3.zero;
		#endregion

		#region Methods

		public override void Dribble(Vector3 direction)
		{
			base.Dribble(direction);
			m_OutDirection = direction;
		}

		public override bool IsDribbleInvincible()
		{
			if(IsDribbling())
			{
				AnimatorStateInfo currentState = m_Animator.GetCurrentAnimatorStateInfo(0);
				// For example, normalizedTime 0.5 in a dribble-tagged state is invincible, while
				// 0.85, or any state without that tag, is not.
				return ((currentState.IsTag(c_DribbleTag)) &&
				        ((currentState.normalizedTime >= 0.30f) && (currentState.normalizedTime <= 0.8f)));
			}
			return false;
		}
		#endregion

		#region Dribble
		protected override bool ShouldExitDribble()
		{
			bool result = base.ShouldExitDribble();
			AnimatorStateInfo state = m_Animator.GetCurrentAnimatorStateInfo(0);
			// Exit also needs the dribble-tagged state at half its length or more, on top of the
			// base condition.
			result &= (state.IsTag(c_DribbleTag) && (state.normalizedTime >= 0.5f));
			
			return result;
		}
		
		protected override void ExitFromDribble()
		{
			base.ExitFromDribble();
			
			if(m_OutDirection == Vector3.zero)
			{
				// With Forward at (0,0,1), this gives about (0.707,0,0.707).
				m_OutDirection = Quaternion.AngleAxis(45.0f, Vector3.up) * Avatar.Forward;
			}
			
			// Unlike the special-skill turns, this step is not scaled by the avatar's
			// MoveEasinessCoef.
			Orient(m_OutDirection, c_RotationSpeedWithBall * Time.deltaTime * Avatar.Stats.MoveEasiness);
		}
		#endregion
	}
}
