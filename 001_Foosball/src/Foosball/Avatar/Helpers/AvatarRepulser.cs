using UnityEngine;

using Sports.Avatar.Helpers;

/// <summary>
/// Avatar Repulser : repulse Avatar which are colliding with him.
/// </summary>
/// 

namespace Foosball.Avatar.Helpers
{
    /// <summary>
    /// Pushes this figure's Avatar apart from colliding figures and can report each contact to that
    /// Avatar.
    /// </summary>
    public class AvatarRepulser : Sports.Avatar.Helpers.AvatarRepulser<Avatar>
    {
        //============================================
        // Member data
        //============================================
        private bool        m_NotifyCollisionToParent;

        /// <summary>
        /// Constructor
        /// </summary>
        public AvatarRepulser()
        {
        }

        /// <summary>
        /// Retrieve the parent's Avatar
        /// </summary>
        /// <returns>Parent's Avatar</returns>
        protected override Avatar GetAvatarParent()
        {
            // Unity's GetComponent returns null when m_Parent has no Avatar attached.
            Avatar avatar = m_Parent.GetComponent<Avatar>();
            avatar.IsValid("AvatarRepulser.Avatar");
            return avatar;
        }

        /// <summary>
        /// Check if the current avatar should collide with this avatar.
        /// </summary>
        /// <param name="other">Repulser to test</param>
        /// <returns>True if should collide else False</returns>
        protected override bool ShouldCollide(AvatarRepulser<Avatar> other)
        {
            // Check if should collide
            if (m_Avatar.IsTackling() || other.Avatar.IsTackling())
                return false;
            // Together with the tackling test above, either figure tackling or falling makes the
            // pair exempt, whichever of the two repulsers runs the test.
            if (m_Avatar.IsFalling() || other.Avatar.IsFalling())
                return false;

            return true;
        }

        /// <summary>
        /// Manage the repulsion
        /// </summary>
        /// <param name="other">Repulser to test</param>
        protected override void ManageCollision(AvatarRepulser<Avatar> other)
        {
            // Manage base repulsion
            base.ManageCollision(other);

            // Notify
            if (m_NotifyCollisionToParent)
            {
                // Reported only after the base repulsion has run, and only when this repulser's
                // flag is set. The flag defaults to false and has no getter, so each side reports
                // only if its own repulser was told to.
                m_Avatar.CollisionWithAvatar(other.Avatar);
            }
        }

        //============================================
        // Accessors
        //============================================
        public bool NotifyCollisionToParent { set { m_NotifyCollisionToParent = value; } }
    }
}
