/*
 * Adapts the shared avatar repulser to foosball avatars. It looks up the Avatar on the parent
 * object and turns repulsion off while either avatar is tackling or falling. After the base
 * collision handling, it can report the contact to its own avatar.
 */
using JalbeVio;
using UnityEngine;
using Sports.Avatar.Helpers;
using Sports.Avatar;

namespace Metegol.Avatar.Helpers
{
	public class AvatarRepulser : Sports.Avatar.Helpers.AvatarRepulser<Avatar>
	{
		/// <summary>
		/// Stays false until NotifyCollisionToParent sets it, so by default collisions are not
		/// reported to the avatar.
		/// </summary>
		private bool m_NotifyCollisionToParent;

		public AvatarRepulser()
		{
			
		}
		
		protected override Avatar GetAvatarParent()
		{
			Avatar l_Avatar = m_Parent.GetComponent<Avatar>();
			l_Avatar.IsValid("AvatarRepulser.Avatar");
			return l_Avatar;
		}
		
		protected override bool ShouldCollide(AvatarRepulser<Avatar> other)
		{
			if (m_Avatar.IsTackling() || other.Avatar.IsTackling())
			{
				return false;
			}
			if (m_Avatar.IsFalling() || other.Avatar.IsFalling())
			{
				return false;
			}
			return true;	
		}
		
		protected override void ManageCollision(AvatarRepulser<Avatar> other)
		{
			base.ManageCollision(other);
			
			if (m_NotifyCollisionToParent)
			{
				m_Avatar.CollisionWithAvatar(other.Avatar);
			}
		}
		
		public bool				NotifyCollisionToParent
		{ set { m_NotifyCollisionToParent = value; } }
	}
}
