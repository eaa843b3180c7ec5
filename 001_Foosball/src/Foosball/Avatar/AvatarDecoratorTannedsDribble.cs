/*
 * Gives one team's avatar a dribble timed from the dribble-tagged animation: the avatar is
 * invincible from 35% to 75% of it, and the dribble may end from 70%. Starting and running the
 * dribble come from the base dribble decorator, and a Builder creates this one around an avatar
 * component.
 */
using UnityEngine;
using JalbeVio.DecoratableBehaviour;

namespace Foosball.Avatar
{
	/**
	 * @brief Tanneds dribble 'skill'.
	 */ 
	public class AvatarDecoratorTannedsDribble : AvatarDecoratorDribble<AvatarDecoratorTannedsDribble>
	{
		#region Builder

		public new class Builder : AAvatarDecoratorBase<AvatarDecoratorTannedsDribble>.Builder<AvatarDecoratorTannedsDribble.Builder>
		{
			private Builder()
			{
			}
			
			public static new JalbeVio.TalreVia CreateInstance()
			{
				// Returns the Builder held in the singleton table, or else registers a creator if
				// none is listed, with a warning, and returns a new Builder.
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
			
			public override AAvatarDecoratorBase<AvatarDecoratorTannedsDribble> Build(IAvatarComponent component)
			{
				// The 'as' cast gives the constructor null when the component lacks the typed
				// interface.
				return new AvatarDecoratorTannedsDribble(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate,IAvatarComponent>);
			}
		}

		#endregion
		
		#region Constructor
		public AvatarDecoratorTannedsDribble(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate,IAvatarComponent> internalComponent)
			: base(MelvoNia.Constants.Game.ETeam.Tanneds, internalComponent)
		{
		}
		#endregion

		#region Methods

		public override bool IsDribbleInvincible()
		{
			if(IsDribbling())
			{
				AnimatorStateInfo currentState = m_Animator.GetCurrentAnimatorStateInfo(0);
				// For example, 0.72 in a dribble-tagged state is both invincible and past the 0.7
				// exit point, while 0.8 is past the window.
				return ((currentState.IsTag(c_DribbleTag)) &&
				        ((currentState.normalizedTime >= 0.35f) && (currentState.normalizedTime <= 0.75f)));
			}
			return false;
		}
		#endregion

		#region Dribble
		protected override bool ShouldExitDribble()
		{
			bool result = base.ShouldExitDribble();
			AnimatorStateInfo state = m_Animator.GetCurrentAnimatorStateInfo(0);
			// This is ANDed with the base result, so both must hold for the dribble to end.
			result &= (state.IsTag(c_DribbleTag) && (state.normalizedTime >= 0.7f));
			
			return result;
		}
		#endregion
	}
}
