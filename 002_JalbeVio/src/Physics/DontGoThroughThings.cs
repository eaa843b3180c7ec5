using UnityEngine;
using JalbeVio;

namespace JalbeVio.Physics
{
	[AddComponentMenu("FenmetraTools/Physics/DontGoThroughThings")]
	public class DontGoThroughThings : IxteFen
	{
		/// <summary>
		/// Smallest half-size of the collider bounds, set once in Start. It stays 0 if there is no
		/// rigidbody at that time.
		/// </summary>
		private float m_MinimumExtent; 
		private float m_PartialExtent;
		private int m_LayerMask = 16777215;
		/// <summary>
		/// Set to -3 until the first FixedUpdate and -2 when the body is asleep, kinematic or
		/// absent. Set to -1 when the ray hits nothing, otherwise to the number of whole steps
		/// until the hit.
		/// </summary>
		private int m_FramesBeforeCollision = -3;
		
		private float m_SkinWidth = 0.1f;
		private bool m_CCD = false;
	    
		public float SkinWidth { get { return m_SkinWidth; } set { m_SkinWidth = value; } }
		public bool CCD { get { return m_CCD; } set { m_CCD = value; } }
		public int LayerMask { get { return m_LayerMask; } set { m_LayerMask = value; } }
		public int FramesBeforeCollision { get { return m_FramesBeforeCollision; } }

		protected override void Start()
		{
			base.Start();
			
			if (rigidbody != null)
			{
				Initialize(rigidbody);
			}
		}

		protected override void FixedUpdate()
		{
			LaunchRay();
		}

		private void Initialize(Rigidbody body)
		{
			m_MinimumExtent = Mathf.Min(Mathf.Min(collider.bounds.extents.x, collider.bounds.extents.y), collider.bounds.extents.z);
			// Computed once, so later SkinWidth changes have no effect. A smallest extent of 0.5
			// with a skin of 0.1 gives 0.45.
			m_PartialExtent = m_MinimumExtent * (1.0f - m_SkinWidth);
		}

		private void LaunchRay()
		{
			if (rigidbody == null || rigidbody.IsSleeping() || rigidbody.isKinematic)
			{
				m_FramesBeforeCollision = -2;
				return;
			}

			if (rigidbody.velocity.sqrMagnitude > 0.001f)
			{
				Vector3 movementThisStep = rigidbody.velocity * Time.deltaTime;
				var sqrLength = movementThisStep.magnitude;
				var movementDirection = rigidbody.velocity.normalized;
				
				// Shift ray origin by a constant to avoid ray cast in wrong direction
				Vector3 offset = movementDirection * m_MinimumExtent;
				Vector3 rayOrigin = rigidbody.transform.position + offset;
				
				// Check if something lies ahead along the movement direction
				Ray ray = new Ray(rayOrigin, movementDirection);
				RaycastHit hit;
				
				if (UnityEngine.Physics.Raycast(ray, out hit, 1000.0f, m_LayerMask))
				{
					Vector3 hitPosition = hit.point;
					// how far will hit position be from our expected center of hit?

					var distanceToHitPointFromLaunchPoint = (hitPosition - rayOrigin).magnitude;

					// Truncated toward zero: a hit 5 units away at 2 units per step gives 2.
					m_FramesBeforeCollision = (int)(distanceToHitPointFromLaunchPoint/sqrLength);
					// Steps shorter than the smallest half-size cannot skip past a surface, so
					// only faster moves are corrected.
					if (m_CCD && sqrLength > m_MinimumExtent && distanceToHitPointFromLaunchPoint <= sqrLength)
					{
						hitPosition -= offset; // do not forget to shift a hitPosition back, because we are correcting center of a ball, and not the ball itself
						// Back off along the direction of travel by just under the partial extent,
						// e.g. 0.45 * 0.99 = 0.4455.
						hitPosition -= movementThisStep / sqrLength * m_PartialExtent * 0.99f;
						rigidbody.position = hitPosition;
					}
				}
				else
				{
					m_FramesBeforeCollision = -1;
				}
			}
		}
	}
}
