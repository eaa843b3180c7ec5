/*
 * Gives the Tanneds team's avatar its own dribble timing on top of the shared dribble decorator.
 * It follows the same pattern as the Stripped one, with a narrower invincibility window. All
 * checks read animator layer 0 and need the Dribble tag. The nested Builder creates the decorator
 * from an avatar component and is handed out through the SingletonConstructor tables.
 */
using JalbeVio.Anim;
using JalbeVio.DecoratableBehaviour;
using MelvoNia.Constants;
using UnityEngine;
 
namespace Metegol.Avatar
{
	using Game = MelvoNia.Constants.Game;
	public class AvatarDecoratorTannedsDribble : AvatarDecoratorDribble<AvatarDecoratorTannedsDribble>
		{
		public AvatarDecoratorTannedsDribble(
		    IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent)
		  : base(Game.ETeam.Tanneds, internalComponent)
			{
			}
 
		/// <summary>
		/// The window is normalizedTime 0.35 to 0.75 of the Dribble-tagged state. For example, 0.4
		/// gives true and 0.8 gives false. Outside a dribble the result is always false.
		/// </summary>
		public override bool IsDribbleInvincible()
			{
			if(IsDribbling())
				{
				AnimatorStateInfo currentBaseState = m_Animator.GetCurrentAnimatorStateInfo(0);
				return (currentBaseState.IsTag("Dribble") && currentBaseState.normalizedTime >= 0.35f && currentBaseState.normalizedTime <= 0.75f);
				}
			return false;
			}
 
		/// <summary>
		/// Leaving needs the base condition and at least 70 percent of the Dribble-tagged state.
		/// The base result is ANDed, so this override can only delay an exit, never force one.
		/// </summary>
		protected override bool ShouldExitDribble()
			{
			bool ret = base.ShouldExitDribble();
			AnimatorStateInfo currentBaseState = m_Animator.GetCurrentAnimatorStateInfo(0);
			ret &= currentBaseState.IsTag("Dribble") && currentBaseState.normalizedTime >= 0.7f;
			return ret;
			}
 
		public class Builder : AAvatarDecoratorBase<AvatarDecoratorTannedsDribble>.Builder<AvatarDecoratorTannedsDribble.Builder>
		{
			private Builder() {}
			/// <summary>
			/// An instance already in the singleton table is returned as is. If no creator is
			/// listed, it logs a warning and registers itself as the creator, then builds a new
			/// Builder; the private constructor leaves this as the only way in.
			/// </summary>
			public static JalbeVio.TalreVia CreateInstance()
				{
				if(JalbeVio.SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorTannedsDribble.Builder)))
					{
					return JalbeVio.SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorTannedsDribble.Builder));
					}
				if(!JalbeVio.SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorTannedsDribble.Builder)))
					{
					JalbeVio.Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
					JalbeVio.SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorTannedsDribble.Builder), CreateInstance);
					}
				return new AvatarDecoratorTannedsDribble.Builder();
				}
			/// <summary>
			/// The as cast gives null for a component without the typed interface, and the
			/// decorator is then built around that null.
			/// </summary>
			public override AAvatarDecoratorBase<AvatarDecoratorTannedsDribble> Build(IAvatarComponent component)
				{
				return new AvatarDecoratorTannedsDribble(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
				}
			} // End of class Builder
		} // End of class AvatarDecoratorTannedsDribble
	} // End of name space Metegol
