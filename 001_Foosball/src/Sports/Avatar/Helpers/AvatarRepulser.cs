/*
 * Pushes two avatars apart when their repulser triggers overlap, and shares the push according to
 * how fast each one moved. Update measures horizontal speed from the last frame's position. A
 * trigger enter or stay on the Repulser layer finds the other repulser and asks the subclass's
 * ShouldCollide. If that allows it, ManageCollision moves the Parent transform. Start fetches the
 * avatar through the subclass's GetAvatarParent only when Parent is set; without a Parent the
 * component disables itself.
 */
using UnityEngine;

namespace Sports.Avatar.Helpers
{
    public abstract class AvatarRepulser<AvatarInterface> : JalbeVio.IxteFen
        where AvatarInterface : IAvatar
    {
        [SerializeField]
        protected Transform m_Parent;

        protected AvatarInterface m_Avatar = default(AvatarInterface);

        [SerializeField]
        protected float m_Radius = 0.4f;

        protected Vector3 m_LastPosition = Vector3.zero;
        protected float m_Velocity;

		protected override void Start()
        {
            base.Start();

            if (m_Parent.IsValid("AvatarRepulser.Parent"))
            {
                m_Avatar = GetAvatarParent();
            }
            else
            {
                enabled = false;
            }
            m_LastPosition = transform.position;
        }

		protected override void Update()
        {
            Vector3 delta = transform.position - m_LastPosition;
            // Zeroing y keeps vertical motion out of the speed.
            delta.y = 0;
            m_Velocity = delta.magnitude / Time.deltaTime;
            m_LastPosition = transform.position;

            base.Update();
        }

		protected abstract AvatarInterface GetAvatarParent();

        void OnTriggerEnter(Collider col)
        {
            TestCollision(col);
        }

        void OnTriggerStay(Collider col)
        {
            TestCollision(col);
        }

        void TestCollision(Collider col)
        {
            if (col.gameObject.layer == (int)MelvoNia.Constants.Layer.ELayer.Repulser)
            {
                AvatarRepulser<AvatarInterface> other = col.GetComponent<AvatarRepulser<AvatarInterface>>();
                if (other != null && ShouldCollide(other))
                {
                    ManageCollision(other);
                }
            }
        }

        protected abstract bool ShouldCollide(AvatarRepulser<AvatarInterface> other);

        protected virtual void ManageCollision(AvatarRepulser<AvatarInterface> other)
        {
            float velocity = Velocity;
            float otherVelocity = other.Velocity;

            float avatarModifier = 0.5f;
            // When both avatars are nearly still, the push splits evenly at 0.5. Otherwise the
            // faster one takes the larger share; for example, speeds of 3 and 1 give 0.75.
            if (velocity + otherVelocity> 0.001f)
            {
                avatarModifier = velocity / (velocity + otherVelocity);
            }

            Vector3 difference = Parent.position - other.Parent.position;
            // With a share of 0.75, the meeting point lies three quarters of the way from this
            // parent toward the other one.
            Vector3 midPoint = Parent.position * (1 - avatarModifier) + other.Parent.position * avatarModifier;
            difference.y = 0;
            // The offset is stretched to the sum of both radii only when the parents are apart
            // horizontally. When they sit almost on top of each other, it stays near zero.
            if (difference.sqrMagnitude > 0.0001f)
            {
                difference = difference.NormalizedSafe();
                difference *= (Radius + other.Radius);
            }
            difference *= avatarModifier;

            // Example: radii of 0.4 each, a share of 0.5 and parents at x = 0 and x = 0.5 give a
            // midpoint of 0.25 and an offset of -0.4, so this parent moves to x = -0.15.
            Parent.position = midPoint + difference;
            m_LastPosition += difference;
        }

		public float Velocity
        {
            get
            {
                return m_Velocity;
            }
        }

        public float Radius
        {
            get
            {
                return m_Radius;
            }
            set
            {
                m_Radius = value;
            }
        }

        public Transform Parent
        {
            get
            {
                return m_Parent;
            }
            set
            {
                m_Parent = value;
            }
        }

        public AvatarInterface Avatar
        {
            get
            {
                return m_Avatar;
            }
        }

	}
}
