/*
 * Gives the Unibrownies team's avatar its dribble timing and picks a left or right dribble
 * animation. Early in a Dribble-tagged state, Dribble writes a side value into the animator float
 * "CommonFloat". ExitFromDribble puts that value back to 0. The invincibility and exit checks use
 * earlier thresholds than the other team decorators. The Builder follows the same singleton-table
 * pattern.
 */
using JalbeVio.Anim;
using JalbeVio.DecoratableBehaviour;
using MelvoNia.Constants;
using UnityEngine;
 
namespace Metegol.Avatar
{
	using Game = MelvoNia.Constants.Game;
	public class AvatarDecoratorUnibrowniesDribble : AvatarDecoratorDribble<AvatarDecoratorUnibrowniesDribble>
		{
		/// <summary>
		/// Holds the animator parameter id. The constructor overwrites the -1 start value with the
		/// hash of "CommonFloat", so each SetFloat call passes an int instead of a name.
		/// </summary>
		private readonly int c_Animator_CommonFloatVar = -1;
 
		public AvatarDecoratorUnibrowniesDribble(
		    IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent)
		  : base(Game.ETeam.Unibrownies, internalComponent)
			{
			c_Animator_CommonFloatVar = Mecanimator.StringToHash("CommonFloat");
			}
 
		/// <summary>
		/// Runs the base dribble first, so IsDribbling reflects any dribble it has just started.
		/// The side is only written in the first 26 percent of the Dribble-tagged state, so later
		/// calls leave the chosen animation alone.
		/// </summary>
		public override void Dribble(Vector3 direction)
			{
			base.Dribble(direction);
			if(IsDribbling())
				{
				AnimatorStateInfo currentBaseState = m_Animator.GetCurrentAnimatorStateInfo(0);
				if(currentBaseState.IsTag("Dribble") && currentBaseState.normalizedTime <= 0.26f)
					{
					// With Unity's left-handed axes, forward (0,0,1) and direction (1,0,0) give y
					// = 1, so the value is 1. A direction of (-1,0,0), straight ahead or a zero
					// vector gives y <= 0, so the value is 0.
					float side = Vector3.Cross(Avatar.Forward, direction.normalized).y;
					if(side > 0f)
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
		/// The invincibility window runs from normalizedTime 0.15 to 0.6. It ends after the 0.56
		/// exit threshold below.
		/// </summary>
		public override bool IsDribbleInvincible()
			{
			if(IsDribbling())
				{
				AnimatorStateInfo currentBaseState = m_Animator.GetCurrentAnimatorStateInfo(0);
				return (currentBaseState.IsTag("Dribble") && currentBaseState.normalizedTime >= 0.15f && currentBaseState.normalizedTime <= 0.6f);
				}
			return false;
			}
 
		/// <summary>
		/// The side value is reset after the base exit, so the next dribble starts from 0 unless
		/// Dribble sets it again.
		/// </summary>
		protected override void ExitFromDribble()
			{
			base.ExitFromDribble();
			SetAnimatorCommonFloat(0f);
			}
 
		/// <summary>
		/// The avatar may leave once the base agrees and the Dribble-tagged state reaches 56
		/// percent.
		/// </summary>
		protected override bool ShouldExitDribble()
			{
			bool ret = base.ShouldExitDribble();
			AnimatorStateInfo currentBaseState = m_Animator.GetCurrentAnimatorStateInfo(0);
			ret &= currentBaseState.IsTag("Dribble") && currentBaseState.normalizedTime >= 0.56f;
			return ret;
			}
 
		private void SetAnimatorCommonFloat(float value)
			{
			m_Animator.SetFloat(c_Animator_CommonFloatVar, value);
			}
 
		public class Builder : AAvatarDecoratorBase<AvatarDecoratorUnibrowniesDribble>.Builder<AvatarDecoratorUnibrowniesDribble.Builder>
		{
			private Builder() {}
			public static JalbeVio.TalreVia CreateInstance()
				{
				if(JalbeVio.SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorUnibrowniesDribble.Builder)))
					{
					return JalbeVio.SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorUnibrowniesDribble.Builder));
					}
				if(!JalbeVio.SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorUnibrowniesDribble.Builder)))
					{
					JalbeVio.Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
					JalbeVio.SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorUnibrowniesDribble.Builder), CreateInstance);
					}
				return new AvatarDecoratorUnibrowniesDribble.Builder();
				}
			public override AAvatarDecoratorBase<AvatarDecoratorUnibrowniesDribble> Build(IAvatarComponent component)
				{
				return new AvatarDecoratorUnibrowniesDribble(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
				}
			} // End of class Builder
		} // End of class AvatarDecoratorUnibrowniesDribble
	} // End of name space Metegol
