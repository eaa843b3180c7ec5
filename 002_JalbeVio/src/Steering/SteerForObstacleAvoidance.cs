/*
 * Produces a sideways steering force when a sphere the size of the vehicle, swept forward along
 * its facing up to PredictionDistance, hits a collider in TestedLayers. With no hit, it adds no
 * force.
 */
using UnityEngine;

namespace JalbeVio.Steering
{
	[AddComponentMenu("FenmetraTools/Steering/Steer/SteerForObstacleAvoidance")]
	[RequireComponent(typeof(Vehicle))]
	public class SteerForObstacleAvoidance : Steer
	{
		[SerializeField]
		float m_PredictionDistance;
		public float PredictionDistance { get { return m_PredictionDistance; } set { m_PredictionDistance = value; } }

		[SerializeField]
		LayerMask m_TestedLayers;
		public LayerMask TestedLayers { get { return m_TestedLayers; } set { m_TestedLayers = value; } }
		
		protected override Vector3 CalculateForce()
		{
			Vector3 velocity = Vector3.zero;
			Ray ray = new Ray(Vehicle.Position, transform.forward);
			RaycastHit hit;

			if (UnityEngine.Physics.SphereCast(ray, Vehicle.Radius, out hit, m_PredictionDistance, m_TestedLayers))
			{
				// In local space with z cleared, only the obstacle's lateral offset remains. For
				// example, local (0.5, 0, 3) becomes (0.5, 0, 0), which is negated and scaled to
				// (-0.5·MaxSpeed, 0, 0), steering away from the obstacle. The Vector3 is
				// multiplied by the matrix as a direction, so the vehicle's position is not added.
				velocity = transform.worldToLocalMatrix.MultiplyPoint(hit.transform.position);
				velocity.z = 0f;
				velocity = transform.localToWorldMatrix * -velocity * Vehicle.MaxSpeed;
			}
			else
			{
				return Vector3.zero;
			}

			return Vehicle.GetForceToTargetVelocity(velocity);
		}
	}
}
