/*
 * Steers a vehicle along an ordered list of keys, following the segment from the current key to
 * the next and advancing m_CurrentIndex as keys are reached. A key with zero Radius is a plain
 * waypoint to seek. Otherwise the segment is treated as a corridor of that radius, and the force
 * pushes the predicted position back into it or along it. Once the current key is the last one,
 * Success is called on every update and no force is returned.
 */
using UnityEngine;
using System.Collections.Generic;

namespace JalbeVio.Steering
{
	[RequireComponent(typeof(Vehicle))]
	[AddComponentMenu("FenmetraTools/Steering/Steer/SteerForPathFollow")]
	public class SteerForPathFollow : Steer
	{
		[System.Serializable]
		public class PathKey : TalreVia
		{
			[SerializeField] public float Radius;
			[SerializeField] public Transform Transform;
		}

		//////////////////////////////////////////////////////////////////////////
		// DATA

		[SerializeField]
		List<PathKey> m_Path;
		public List<PathKey> Path { get { return m_Path; } set { m_Path = value; } }

		//-----------------------
		int m_CurrentIndex = 0;

		[SerializeField]
		float m_PredictionTime;
		public float PredictionTime { get { return m_PredictionTime; } set { m_PredictionTime = value; } }
		//////////////////////////////////////////////////////////////////////////
		// METHODS

		protected override Vector3 CalculateForce()
		{
			// At least two keys are needed to form a segment.
			if (m_Path == null || m_Path.Count < 2)
				return Vector3.zero;

			Vector3 velocity = Vector3.zero;
			int nextIndex = m_CurrentIndex + 1;
			
			if (nextIndex >= m_Path.Count)
			{
				Success();
				return velocity;
			}

			if (m_Path[m_CurrentIndex].Radius == 0f)
			{
				Vector3 segment = m_Path[nextIndex].Transform.position - m_Path[m_CurrentIndex].Transform.position;
				// The dot product becomes zero or negative once the vehicle passes the plane
				// through the next key perpendicular to the segment, which counts as reaching that
				// key.
				if (Vector3.Dot(m_Path[nextIndex].Transform.position - Vehicle.Position, segment) <= 0f)
				{
					m_CurrentIndex = nextIndex;
				}
				return Vehicle.GetSeekForce(m_Path[nextIndex].Transform.position, 0f);
			}

			Vector3 predictedPosition = Vehicle.PredictFuturePosition(m_PredictionTime);
			Vector3 path = m_Path[nextIndex].Transform.position - m_Path[m_CurrentIndex].Transform.position;
			
			Vector3 pathNormalized = path.normalized;
			Vector3 predictedPositionOnCurrentIndex = predictedPosition - m_Path[m_CurrentIndex].Transform.position;
			float pathSqrMagnitude = path.sqrMagnitude;
			// This is the projection of the predicted position onto the segment, measured from the
			// current key. A negative value means it lies behind the key; a value whose square
			// exceeds the squared segment length means it lies past the next key.
			float distanceOnPathFromCurrentIndex = Vector3.Dot(predictedPositionOnCurrentIndex, pathNormalized);
			
			float distanceFromPathSqr;
			{
				Vector3 deltaV = predictedPosition - (m_Path[m_CurrentIndex].Transform.position + (distanceOnPathFromCurrentIndex * pathNormalized));
				distanceFromPathSqr = deltaV.sqrMagnitude;
			}

			// Behind the start, steer toward the point one Radius along the segment from the
			// current key.
			if (distanceOnPathFromCurrentIndex < 0f)
			{
				Vector3 op = m_Path[m_CurrentIndex].Transform.position + (pathNormalized * m_Path[m_CurrentIndex].Radius) - predictedPosition;
				velocity = op.normalized * Vehicle.MaxSpeed;
			}
			else if (distanceOnPathFromCurrentIndex * distanceOnPathFromCurrentIndex > pathSqrMagnitude)
			{
				Vector3 op = m_Path[nextIndex].Transform.position - predictedPosition;
				velocity = op.normalized * Vehicle.MaxSpeed;
			}
			else if (distanceFromPathSqr > m_Path[m_CurrentIndex].Radius * m_Path[m_CurrentIndex].Radius)
			{
				// Outside the corridor, aim at the projection pushed 10% further along. For
				// example, with segment (0,0,0)-(10,0,0), Radius 1 and predicted position (4,2,0),
				// the distance along is 4 and the squared deviation is 4 > 1, so the target is
				// (4.4,0,0) and the velocity points toward (0.4,-2,0) at MaxSpeed.
				velocity = m_Path[m_CurrentIndex].Transform.position + (pathNormalized * (distanceOnPathFromCurrentIndex * 1.1f));
				velocity -= predictedPosition;
				velocity = velocity.normalized * Vehicle.MaxSpeed;
			}
			else
			{
				// Inside the corridor, simply travel along the segment at full speed.
				velocity = pathNormalized * Vehicle.MaxSpeed;
			}
			
			
			// Advancing measures the actual position, not the predicted one, against the current
			// key's Radius around the next key.
			if ((m_Path[nextIndex].Transform.position - Vehicle.Position).sqrMagnitude < m_Path[m_CurrentIndex].Radius * m_Path[m_CurrentIndex].Radius)
			{
				m_CurrentIndex = nextIndex;
			}
			
			return Vehicle.GetForceToTargetVelocity(velocity);
		}
	}
}
