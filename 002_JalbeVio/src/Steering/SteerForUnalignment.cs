using UnityEngine;

namespace JalbeVio.Steering
{
    /// <summary>
    /// Steering behavior to avoid a vehicle in front of the current vehicle
    /// </summary>
    [RequireComponent(typeof(Vehicle))]
    [AddComponentMenu("FenmetraTools/Steering/Steer/SteerForUnalignment")]
    public class SteerForUnalignment : Steer
    {
        //-----------------------------
        #region FIELD/PROPERTIES
        /// <summary>
        /// PredictionTime for current speed
        /// </summary>
        [SerializeField]
        private float m_PredictionTime;

        /// <summary>
        /// Postion of the target
        /// </summary>
        [SerializeField]
        private Vector3 m_Target = Vector3.zero;

        /// <summary>
        /// Transform of the target (can be null)
        /// </summary>
        [SerializeField]
        private Transform m_TargetTransform = null;

        /// <summary>
        /// Vehicle to evade
        /// </summary>
        [SerializeField]
        private Vehicle m_Menace = null;

        /// <summary>
        /// Safe distance added to the sum radius of the two vehicles
        /// </summary>
		[SerializeField]
		private float m_SafeDistance;

        /// <summary>
        /// PredictionTime for current speed
        /// </summary>
        public float PredictionTime
        {
            get { return m_PredictionTime; }
            set { m_PredictionTime = value; }
        }

        /// <summary>
        /// Postion of the target
        /// </summary>
        public Vector3 Target
        {
            // A set TargetTransform takes priority. Setting Target has no visible effect while
            // TargetTransform is non-null.
            get { return (m_TargetTransform != null ? m_TargetTransform.position : m_Target); }
            set { m_Target = value; }
        }

        /// <summary>
        /// Transform of the target (can be null)
        /// </summary>
        public Transform TargetTransform
        {
            get { return m_TargetTransform; }
            set { m_TargetTransform = value; }
        }

        /// <summary>
        /// Vehicle to evade
        /// </summary>
        public Vehicle Menace
        {
            get { return m_Menace; }
            set { m_Menace = value; }
        }

        /// <summary>
        /// Safe distance added to the sum radius of the two vehicles
        /// </summary>
        public float SafeDistance
        {
            get { return m_SafeDistance; }
            // Clamped to at least 0.01 here. The serialized field itself is not clamped.
            set { m_SafeDistance = Mathf.Clamp(value, 0.01f, float.MaxValue); }
        }
        #endregion
        //-----------------------------
        #region PUBLIC_METHODS

        /// <summary>
        /// Test if the vehicle is aligned, by predicting the future position of the menace vehicle
        /// </summary>
        /// <returns>The force depending or not if the vehicle must dodge</returns>
		protected override Vector3 CalculateForce()
        {
            Vector3 force = Vector3.zero;

            // With no menace nothing is dodged, and Success is not reported.
            if (Menace == null)
            {
                return force;
            }

            // All three points go through ApplyIgnorance so they are compared in the same terms.
            Vector3 vehiclePredictedFuturePosition = this.Vehicle.ApplyIgnorance(Menace.PredictFuturePosition(m_PredictionTime));
            Vector3 vehiclePosition = this.Vehicle.ApplyIgnorance(this.Vehicle.Position);
            Vector3 targetPosition = this.Vehicle.ApplyIgnorance(Target);

            Vector3 predictedLocalPosition = vehiclePredictedFuturePosition - vehiclePosition;
            float distance = (targetPosition - vehiclePosition).magnitude;
            // If the vehicle is exactly at the target, distance is 0 and this direction is NaN.
            // proj is then NaN, no dodge happens, and Success is reported.
            Vector3 normalizedDirection = (targetPosition - vehiclePosition) / distance;

            // proj is how far along the path to the target the menace's predicted position lies.
            // Only a menace ahead (proj > 0) is considered.
            float proj = Vector3.Dot(predictedLocalPosition, normalizedDirection);
            // The clearance is the larger of SafeDistance and the summed radii, not their sum.
            // Example: radii 1 and 1.5 with SafeDistance 2 give 2.5.
            float safeDistance = Mathf.Max(m_SafeDistance, Menace.Radius + this.Vehicle.Radius);
            if (proj > 0.0f)
            {
                // This vector runs from the predicted position to its nearest point on the path,
                // and its length is the predicted miss distance. Example: direction (0,0,1) and
                // predicted (1,0,5) give proj 5 and a vector of (-1,0,0), a miss of 1.
                Vector3 dodgingDirectionPotential = normalizedDirection * proj - predictedLocalPosition;

                if (dodgingDirectionPotential.sqrMagnitude < safeDistance * safeDistance)
                {
                    // The seek point is safeDistance from the vehicle, on the side away from the
                    // menace. If the menace sits exactly on the path, normalized yields zero and
                    // the seek point is the vehicle's own position.
                    dodgingDirectionPotential = dodgingDirectionPotential.normalized * safeDistance;
                    dodgingDirectionPotential += vehiclePosition;

                    force = this.Vehicle.GetSeekForce(dodgingDirectionPotential);
                }
            }

            // Success is reported whenever no dodge is needed, including when the menace is behind
            // or already clear.
            if (force == Vector3.zero)
            {
                Success();
            }

            return force;
        }

        /// <summary>
        /// Display informations on the unalignement target onScreen
        /// </summary>
		public override void DrawGUI()
        {
            GUI.color = Color.Lerp(Color.green, Color.magenta, 0.75f);

            // GUI y runs from the top while screen points run from the bottom, hence Screen.height
            // - point.y.
            Vector3 point = Camera.main.WorldToScreenPoint(this.Vehicle.Position);
            GUI.Label(new Rect(point.x, Screen.height - point.y - 15.0f, 250.0f, 30.0f), "Unalignment");

            GUI.color = Color.white;
        }

        /// <summary>
        /// Draw cubes movement prediction
        /// </summary>
		public override void DrawGizmos()
        {
            if (Menace == null)
            {
                return;
            }

            Gizmos.color = Color.Lerp(Color.green, Color.magenta, 0.75f);
            // Mirrors the geometry in CalculateForce, so changes to one should be copied to the
            // other.
            Vector3 vehiclePredictedFuturePosition = this.Vehicle.ApplyIgnorance(Menace.PredictFuturePosition(m_PredictionTime));
            Vector3 vehiclePosition = this.Vehicle.ApplyIgnorance(this.Vehicle.Position);
            Vector3 targetPosition = this.Vehicle.ApplyIgnorance(Target);

            Vector3 predictedLocalPosition = vehiclePredictedFuturePosition - vehiclePosition;
            float distance = (targetPosition - vehiclePosition).magnitude;
            Vector3 normalizedDirection = (targetPosition - vehiclePosition) / distance;

            float proj = Vector3.Dot(predictedLocalPosition, normalizedDirection);
            float safeDistance = Mathf.Max(m_SafeDistance, Menace.Radius + this.Vehicle.Radius);
            if (proj > 0.0f)
            {
                // determine the potential vehicle pos to dodge the future placement
                Vector3 dodgingDirectionPotential = normalizedDirection * proj - predictedLocalPosition;

                {
                    Vector3 dodgingDirectionPotentialNormalized = dodgingDirectionPotential.normalized;

                    // The two lines mark the corridor safeDistance either side of the path, offset
                    // along the dodge direction.
                    Gizmos.DrawLine(this.Vehicle.Position + dodgingDirectionPotentialNormalized * safeDistance, Target + dodgingDirectionPotentialNormalized * safeDistance);
                    Gizmos.DrawLine(this.Vehicle.Position - dodgingDirectionPotentialNormalized * safeDistance, Target - dodgingDirectionPotentialNormalized * safeDistance);

                    if (dodgingDirectionPotential.sqrMagnitude < safeDistance * safeDistance)
                    {
                        dodgingDirectionPotential = dodgingDirectionPotential.normalized * safeDistance;
                        dodgingDirectionPotential += vehiclePosition;

                        // draw the position to dodge
                        Gizmos.color = Color.Lerp(Color.green, Color.magenta, 0.25f);
                        Gizmos.DrawLine(vehiclePosition, dodgingDirectionPotential);
                    }
                }
            }
        }
        #endregion
    }
}
