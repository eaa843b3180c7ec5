using UnityEngine;

namespace JalbeVio.Steering
{
    /// <summary>
    /// Dodge dynamic-wide obstacles using a spherecast
    /// </summary>
    public class SteerForSphericalObstacleAvoidance : Steer
    {
        /// <summary>
        /// Layers tested by the raycast
        /// </summary>
        [SerializeField]
        private LayerMask m_TestedLayers = ~0;
        /// <summary>
        /// Time before detection at current speed
        /// </summary>
        [SerializeField]
        private float m_PredictionTime = 0.0f;

        /// <summary>
        /// Layers tested by the raycast
        /// </summary>
        public LayerMask TestedLayers
        {
            get
            {
                return m_TestedLayers;
            }

            set
            {
                m_TestedLayers = value;
            }
        }

        /// <summary>
        /// Time before detection at current speed
        /// </summary>
        public float PredictionTime
        {
            get
            {
                return m_PredictionTime;
            }

            set
            {
                m_PredictionTime = value;
            }
        }

        /// <summary>
        /// Compute the steering behavior depending on the collisions and the vehicle states
        /// </summary>
        /// <returns>Weighted directions</returns>
        protected override Vector3 CalculateForce()
        {
            Vector3 vehicleSpeed = Vector3.zero;

            Ray ray = new Ray(this.Vehicle.Position, transform.forward);
            RaycastHit raycastHit;
            // The cast length is speed times PredictionTime but never shorter than the radius, so
            // a stopped vehicle still probes one radius along transform.forward. Example: speed 4,
            // time 0.5, radius 1 gives 2.
            if (UnityEngine.Physics.SphereCast(ray, this.Vehicle.Radius, out raycastHit, Mathf.Max(this.Vehicle.Radius, this.Vehicle.Speed * m_PredictionTime), m_TestedLayers))
            {
                // compute the direction from the obstacle center to the hit point
                Vector3 pointToRay = raycastHit.point - raycastHit.collider.bounds.center;
                // The push runs from the obstacle's bounds centre to the hit point and is not
                // normalized. Its strength therefore grows with that distance as well as with
                // MaxSpeed.
                vehicleSpeed = pointToRay;

                // scale to max speed
                vehicleSpeed *= this.Vehicle.MaxSpeed;
            }
            else
            {
                // When nothing is hit, this reports success and applies no force.
                Success();
                return Vector3.zero;
            }

            if (this.Vehicle.DrawForce)
            {
                Debug.DrawLine(this.Vehicle.Position, this.Vehicle.Position + vehicleSpeed, new Color(0.0f, 255.0f, 0.0f));
            }

            return this.Vehicle.GetForceToTargetVelocity(vehicleSpeed);
        }
    }
}
