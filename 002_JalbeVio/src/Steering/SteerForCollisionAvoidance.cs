/*
 * Turns each nearby vehicle into an avoidance vector for the SteerGroup. It predicts both
 * vehicles' positions PredictionTime ahead and pushes away when they come closer than a safe
 * radius; a vehicle that is standing still gets no contribution.
 */
using UnityEngine;
using JalbeVio;

namespace JalbeVio.Steering
{
	[AddComponentMenu("FenmetraTools/Steering/SteerGroup/SteerForCollisionAvoidance")]
	[RequireComponent(typeof(Vehicle))]
	public class SteerForCollisionAvoidance : SteerGroup
	{
		#region MemberData

		[SerializeField] private float m_PredictionTime;
		[SerializeField] private float m_SqrMinSafeDistance;
		[SerializeField] private float m_MinSafeDistance;

		#endregion

		#region Methods

		protected override Vector3 CalculateNeighborContribution(Vehicle other)
		{
			Vector3 fleeing = Vector3.zero;

			// A stationary vehicle returns the zero vector for every neighbour.
			if ( Vehicle.Velocity != Vector3.zero )
			{
				Vector3 predictedPosition = Vehicle.PredictFuturePosition(m_PredictionTime);

				if (other.Velocity == Vector3.zero)
				{
					// The threshold is squared: the larger of the squared safe distance and the
					// sum of the two squared radii, matching the squared distance it is compared
					// against.
					float combinedRadius = Mathf.Max(m_SqrMinSafeDistance, Vehicle.Radius * Vehicle.Radius + other.Radius * other.Radius);
					fleeing = Vehicle.GetFleeForce(other.Position, combinedRadius);
				}
				else
				{
					Vector3 otherPredictedPosition = other.PredictFuturePosition(m_PredictionTime);

					bool intersect;
					float ratio;
					Vector3 closestPoint;
					
					float predictedDist = Matht.GetSqrDistance(Vehicle.Position, predictedPosition, otherPredictedPosition, out intersect, out ratio, out closestPoint);
					
					float combinedRadius = Mathf.Max(m_SqrMinSafeDistance, Vehicle.Radius * Vehicle.Radius + other.Radius * other.Radius);
					
					if (predictedDist < combinedRadius)
					{
						// The push is the raw difference of predicted positions, pointing from the
						// other vehicle toward this one, and is not normalized.
						fleeing = (predictedPosition - otherPredictedPosition);
					}
				}
			}

			return fleeing;
		}
		
		#endregion

		#region Accessors

		/// <summary>
		/// Gets or sets the prediction time.
		/// </summary>
		/// <value>The prediction time.</value>
		public float PredictionTime
		{
			get { return m_PredictionTime; }
			set { m_PredictionTime = value; }
		}

		/// <summary>
		/// Gets or sets the SafeDistance.
		/// </summary>
		/// <value>The flee radius.</value>
		public float SafeDistance
		{
			get { return m_MinSafeDistance; }
			set 
			{ 
				// The safe distance is never below the vehicle's own radius, and its square is
				// cached for the comparisons above.
				m_MinSafeDistance = Mathf.Clamp(value, Vehicle.Radius, float.MaxValue);
				m_SqrMinSafeDistance = m_MinSafeDistance * m_MinSafeDistance; 
			}
		}
		
		#endregion

	}
}
