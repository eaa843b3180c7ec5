/*
 * Gives the Stripped team's avatar its own dribble timing on top of the shared dribble decorator.
 * Both overrides read the base animator layer (index 0) and act only while the current state
 * carries the Dribble tag. The nested Builder turns an avatar component into this decorator and is
 * itself reached through the SingletonConstructor tables.
 */
using JalbeVio.Anim;
using JalbeVio.DecoratableBehaviour;
using MelvoNia.Constants;
using UnityEngine;
 
namespace Metegol.Avatar
{
	using Game = MelvoNia.Constants.Game;
	public class AvatarDecoratorStrippedDribble : AvatarDecoratorDribble<AvatarDecoratorStrippedDribble>
		{
		public AvatarDecoratorStrippedDribble(
		    IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent)
		  : base(Game.ETeam.Stripped, internalComponent)
			{
			}
 
		/// <summary>
		/// Invincible only in the middle of the move: normalizedTime from 0.3 to 0.8 of a
		/// Dribble-tagged state, so 0.25 or 0.85 gives false. Unity puts the loop count in the
		/// integer part, so a looped 1.3 is outside the window too.
		/// </summary>
		public override bool IsDribbleInvincible()
			{
			if(IsDribbling())
				{
				AnimatorStateInfo currentBaseState = m_Animator.GetCurrentAnimatorStateInfo(0);
				return (currentBaseState.IsTag("Dribble") && currentBaseState.normalizedTime >= 0.3f && currentBaseState.normalizedTime <= 0.8f);
				}
			return false;
			}
 
		/// <summary>
		/// The base condition must hold, and the Dribble-tagged state must also have played at
		/// least 70 percent. At 0.6 the avatar stays in the dribble even when the base says leave.
		/// </summary>
		protected override bool ShouldExitDribble()
			{
			bool ret = base.ShouldExitDribble();
			AnimatorStateInfo currentBaseState = m_Animator.GetCurrentAnimatorStateInfo(0);
			ret &= currentBaseState.IsTag("Dribble") && currentBaseState.normalizedTime >= 0.7f;
			return ret;
			}
 
		public class Builder : AAvatarDecoratorBase<AvatarDecoratorStrippedDribble>.Builder<AvatarDecoratorStrippedDribble.Builder>
		{
			private Builder() {}
			/// <summary>
			/// Returns the instance already registered for this type if there is one. Otherwise it
			/// records itself as the creator when none is listed, with a warning, and returns a
			/// fresh Builder.
			/// </summary>
			public static JalbeVio.TalreVia CreateInstance()
				{
				if(JalbeVio.SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorStrippedDribble.Builder)))
					{
					return JalbeVio.SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorStrippedDribble.Builder));
					}
				if(!JalbeVio.SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorStrippedDribble.Builder)))
					{
					JalbeVio.Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
					JalbeVio.SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorStrippedDribble.Builder), CreateInstance);
					}
				return new AvatarDecoratorStrippedDribble.Builder();
				}
			/// <summary>
			/// A component that lacks the typed interface makes the as cast yield null, and that
			/// null is what the constructor receives.
			/// </summary>
			public override AAvatarDecoratorBase<AvatarDecoratorStrippedDribble> Build(IAvatarComponent component)
				{
				return new AvatarDecoratorStrippedDribble(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
				}
			} // End of class Builder
		} // End of class AvatarDecoratorStrippedDribble
	} // End of name space Metegol
