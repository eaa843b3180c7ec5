using UnityEngine;

namespace JalbeVio.Steering
{
    [RequireComponent(typeof(Vehicle))]
    [AddComponentMenu("BrateBex/Steering/SteerGroup/SteerForSeparation")]
    public class SteerForSeparation : SteerGroup
    {
        /// <summary>
        /// Distance to keep between the vehicle and the neighbourhood
        /// </summary>
        float m_SeparationDist;
        public float SeparationDistance { get { return m_SeparationDist; } set { m_SeparationDist = value; } }

        /// <summary>
        /// Pushes away from the neighbour, with length falling linearly to 0 at minDistance;
        /// minDistance 4 and distance 1 give ratio 0.25 and length 0.75. At identical positions
        /// normalized yields zero, so there is no push.
        /// </summary>
        protected override Vector3 CalculateNeighborContribution(Vehicle other)
        {
            float minDistance = Mathf.Max(m_SeparationDist, Vehicle.Radius + other.Radius); // While radius + d is < than the minimum distance from m_SeparationDist, Vehicle keep going "in opposite" direction.
            Vector3 dPosition = Vehicle.Position - other.Position; // Opposite direction
            float distRatio = dPosition.magnitude / minDistance;

            if (distRatio < 1.0f)
                return dPosition.normalized * (1.0f - distRatio);
            else
                return Vector3.zero;
        }
    }
}
