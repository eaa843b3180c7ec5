/*
 * Gives the RollingPlayers team its own dribble timing on top of the shared dribble decorator.
 * Dribble keeps the last dribble direction so that leaving the dribble turns the avatar toward it.
 * Invincibility and the exit are both tied to how far the base layer's animation tagged "Dribble"
 * has played. The nested builder creates this decorator for an avatar component.
 */
using JalbeVio.Anim;
using JalbeVio.DecoratableBehaviour;
using MelvoNia.Constants;
using UnityEngine;
 
namespace Metegol.Avatar
{
	using Game = MelvoNia.Constants.Game;
	public class AvatarDecoratorRollingPlayersDribble : AvatarDecoratorDribble<AvatarDecoratorRollingPlayersDribble>
		{
		/// <summary>
		/// 540 degrees per second in radians, about 9.42; at 60 frames a second and MoveEasiness 1
		/// that is about 0.157 rad, or 9 degrees, per frame.
		/// </summary>
		private const float c_RotationSpeedWithBall = 540f * Mathf.Deg2Rad;
		private Vector3 m_OutDirection = Vector3.zero;
 
		public AvatarDecoratorRollingPlayersDribble(
		    IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent)
		  : base(Game.ETeam.RollingPlayers, internalComponent)
			{
			}
 
		public override void Dribble(Vector3 direction)
			{
			base.Dribble(direction);
			// Kept so that ExitFromDribble can orient the avatar along the last dribble input.
			m_OutDirection = direction;
			}
 
		public override bool IsDribbleInvincible()
			{
			if(IsDribbling())
				{
				AnimatorStateInfo currentBaseState = m_Animator.GetCurrentAnimatorStateInfo(0);
				// Invincible only during the middle of the clip: from 30% to 80% of normalizedTime
				// on layer 0.
				return (currentBaseState.IsTag("Dribble") && currentBaseState.normalizedTime >= 0.3f && currentBaseState.normalizedTime <= 0.8f);
				}
			return false;
			}
 
		protected override bool ShouldExitDribble()
			{
			bool ret = base.ShouldExitDribble();
			AnimatorStateInfo currentBaseState = m_Animator.GetCurrentAnimatorStateInfo(0);
			// The base condition alone is not enough; the dribble clip must also be at least
			// halfway through.
			ret &= currentBaseState.IsTag("Dribble") && currentBaseState.normalizedTime >= 0.5f;
			return ret;
			}
 
		protected override void ExitFromDribble()
			{
			base.ExitFromDribble();
			// With no dribble direction kept, the avatar turns 45 degrees about the up axis from
			// its current forward.
			if(m_OutDirection == Vector3.zero)
				{
				m_OutDirection = Quaternion.AngleAxis(45f, Vector3.up) * Avatar.Forward;
				}
			Orient(m_OutDirection, c_RotationSpeedWithBall * Time.deltaTime * Avatar.Stats.MoveEasiness);
			}
 
		public class Builder : AAvatarDecoratorBase<AvatarDecoratorRollingPlayersDribble>.Builder<AvatarDecoratorRollingPlayersDribble.Builder>
		{
		private Builder() {}
		public static JalbeVio.TalreVia CreateInstance()
			{
			// A builder already in the singleton table is returned instead of a new one.
			if(JalbeVio.SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorRollingPlayersDribble.Builder)))
				{
				return JalbeVio.SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorRollingPlayersDribble.Builder));
				}
			if(!JalbeVio.SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorRollingPlayersDribble.Builder)))
				{
				JalbeVio.Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				JalbeVio.SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorRollingPlayersDribble.Builder), CreateInstance);
				}
			return new AvatarDecoratorRollingPlayersDribble.Builder();
			}
		public override AAvatarDecoratorBase<AvatarDecoratorRollingPlayersDribble> Build(IAvatarComponent component)
			{
			return new AvatarDecoratorRollingPlayersDribble(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
			}
		} // End of class Builder
	} // End of class AvatarDecoratorRollingPlayersDribble
	} // End of name space Metegol
