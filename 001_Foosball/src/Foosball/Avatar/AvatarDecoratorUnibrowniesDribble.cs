/*
 * Gives one team's avatar a dribble that picks a side animation from the input direction early in
 * the dribble. The constructor hashes the CommonFloat animator parameter once. Dribble writes that
 * parameter as 1 or 0 only during the first 26% of the dribble-tagged state; after that, the last
 * value set is kept until leaving the dribble resets it to 0. The avatar is invincible from 15% to
 * 60% of the clip, and the dribble may end from 56%.
 */
using UnityEngine;
using JalbeVio.DecoratableBehaviour;
using static MelvoNia.Constants.Game;
using JalbeVio.Anim;

namespace Foosball.Avatar
{
	/**
	 * @brief Unibrownies dribble 'skill'.
	 */ 
	public class AvatarDecoratorUnibrowniesDribble : AvatarDecoratorDribble<AvatarDecoratorUnibrowniesDribble>
	{
		#region Builder

		public new class Builder : AAvatarDecoratorBase<AvatarDecoratorUnibrowniesDribble>.Builder<AvatarDecoratorUnibrowniesDribble.Builder>
		{
			private Builder()
			{
			}
			
			public static new JalbeVio.TalreVia CreateInstance()
			{
				// Returns the Builder already held in the singleton table; otherwise it logs a
				// warning, registers a creator if missing, and returns a new Builder.
				if(JalbeVio.SingletonConstructor.ContainsInstance(typeof(Builder)))
				{
					return JalbeVio.SingletonConstructor.GetInstanceTable(typeof(Builder));
				}
				
				if(!JalbeVio.SingletonConstructor.ContainsConstructor(typeof(Builder)))
				{
					JalbeVio.Logger.Log("Warning", 
					                   "Builder.CreateInstance() was called without being defined in SingletonCreator tables. " +
					                   "This function is not meant to be used directly!");
					JalbeVio.SingletonConstructor.PushCreatorTable(typeof(Builder),CreateInstance);
				}
				
				return new Builder();
			}
			
			public override AAvatarDecoratorBase<AvatarDecoratorUnibrowniesDribble> Build(IAvatarComponent component)
			{
				return new AvatarDecoratorUnibrowniesDribble(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate,IAvatarComponent>);
			}
		}

		#endregion
		
		#region Constructor
		public AvatarDecoratorUnibrowniesDribble(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate,IAvatarComponent> internalComponent)
			: base(MelvoNia.Constants.Game.ETeam.Unibrownies, internalComponent)
		{
			// Set here because the field is readonly and can only be assigned in a constructor.
			c_Animator_CommonFloatVar						= Mecanimator.StringToHash("CommonFloat");
		}
		#endregion

		public override void Dribble(Vector3 direction)
		{
			base.Dribble(direction);
			if(IsDribbling())
			{
				AnimatorStateInfo state = m_Animator.GetCurrentAnimatorStateInfo(0);
				// The side is chosen only while the clip is early, so later input during the same
				// dribble does not change it.
				if(state.IsTag(c_DribbleTag) && state.normalizedTime <= 0.26f)
				{
					// The y of forward crossed with direction is positive when the direction lies
					// to the right. Forward (0,0,1) with direction (1,0,0) gives y 1 and so 1.0;
					// direction (-1,0,0) gives -1, and straight ahead gives 0, both setting 0.0.
					float dir = Vector3.Cross(Avatar.Forward, direction.normalized).y;
					if(dir > 0)
					{
						SetAnimatorCommonFloat(1.0f);
					}
					else
					{
						SetAnimatorCommonFloat(0.0f);
					}
				}
			}
		}

		#region Methods
		public override bool IsDribbleInvincible()
		{
			if(IsDribbling())
			{
				AnimatorStateInfo currentState = m_Animator.GetCurrentAnimatorStateInfo(0);
				// The window here is earlier and shorter than the other dribbles': 15% to 60% of
				// the dribble-tagged clip.
				return ((currentState.IsTag(c_DribbleTag)) &&
				        ((currentState.normalizedTime >= 0.15f) && (currentState.normalizedTime <= 0.6f)));
			}
			return false;
		}
		#endregion

		#region Dribble

		protected override void ExitFromDribble()
		{
			base.ExitFromDribble();
			
			// Reset so the next dribble starts from 0 until the direction check sets it again.
			SetAnimatorCommonFloat(0.0f);			
		}


		protected override bool ShouldExitDribble()
		{
			bool result = base.ShouldExitDribble();
			AnimatorStateInfo state = m_Animator.GetCurrentAnimatorStateInfo(0);
			// The dribble may end from 56%, while invincibility still lasts to 60%.
			result &= (state.IsTag(c_DribbleTag) && (state.normalizedTime >= 0.56f));
			
			return result;
		}

		private void SetAnimatorCommonFloat(float value)
		{
			// Writes through the hash taken in the constructor, not the parameter name.
			m_Animator.SetFloat(c_Animator_CommonFloatVar, value);
		}

		// Attributes

		private readonly int	c_Animator_CommonFloatVar							= -1;
		#endregion
	}
}
