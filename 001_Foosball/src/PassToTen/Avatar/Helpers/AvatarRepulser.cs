/*
 * Specializes the generic avatar repulser for PassToTen avatars. Every pair of repulsers may
 * collide, and the base collision handling always runs first. The owning avatar hears about the
 * other avatar only once notification has been switched on through the write-only property.
 */
using JalbeVio;
using UnityEngine;

using Sports.Avatar.Helpers;
using Sports.Field;
using Sports.Game;

namespace PassToTen.Avatar.Helpers
{
	/// <summary>
	/// Avatar repulser private.
	/// </summary>
	public class AvatarRepulser : Sports.Avatar.Helpers.AvatarRepulser<PassToTen.Avatar.Avatar>
	{
		/// <summary>
		/// Off by default, so collisions get only the base handling until a caller sets
		/// NotifyCollisionToParent.
		/// </summary>
		private bool m_NotifyCollisionToParent = false;

		public AvatarRepulser()
		{

		}

		protected override PassToTen.Avatar.Avatar GetAvatarParent()
		{
			PassToTen.Avatar.Avatar avatar = m_Parent.GetComponent<PassToTen.Avatar.Avatar>();
			avatar.IsValid("AvatarRepulser.Avatar");
			return (avatar);
		}

		protected override bool ShouldCollide(Sports.Avatar.Helpers.AvatarRepulser<PassToTen.Avatar.Avatar> other)
		{
			return (true);
		}

		protected override void ManageCollision(Sports.Avatar.Helpers.AvatarRepulser<PassToTen.Avatar.Avatar> other)
		{
			base.ManageCollision(other);

			if (m_NotifyCollisionToParent == true)
			{
				m_Avatar.CollisionWithAvatar(other.Avatar);
			}
		}


		/***********************/
		// Properties
		/***********************/
		public bool NotifyCollisionToParent
		{
			set
			{
				m_NotifyCollisionToParent = value;
			}
		}
	}
}
