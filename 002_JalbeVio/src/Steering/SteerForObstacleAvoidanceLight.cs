using UnityEngine;

namespace JalbeVio.Steering
{
    /// <summary>
    /// Steers around one sphere given by Obstacle and SqrRadiusObstacle. Obstacle is not
    /// serialized, so it must be set from code.
    /// </summary>
    public class SteerForObstacleAvoidanceLight : Steer
    {
        //-----------------------------
        #region FIELD/PROPERTIES
        /// <summary>
        /// Position of center of obstacle sphere
        /// </summary>
        private Vector3 m_Obstacle;
        /// <summary>
        /// Radius of obstacle
        /// </summary>
        [SerializeField]
        private float m_SqrRadiusObstacle;

        /// <summary>
        /// Predict position of the vehicle in X seconds
        /// </summary>
        [SerializeField]
        private float m_PredictionTime;

        /// <summary>
        /// Predict position of the vehicle in X seconds
        /// </summary>
        public float PredictionTime
        {
            get { return m_PredictionTime; }
            set { m_PredictionTime = value; }
        }

        /// <summary>
        /// Position of center of obstacle sphere
        /// </summary>
        public Vector3 Obstacle
        {
            get { return m_Obstacle; }
            set { m_Obstacle = value; }
        }

        /// <summary>
        /// Radius of obstacle
        /// </summary>
        public float SqrRadiusObstacle
        {
            get { return m_SqrRadiusObstacle; }
            set { m_SqrRadiusObstacle = value; }
        }
        #endregion
        //-----------------------------
        #region PUBLIC_METHODS

        protected override Vector3 CalculateForce()
        {
            // Uses the current Obstacle on every call, so a moving obstacle only needs the
            // property updated.
            return this.Vehicle.GetAvoidanceForce(m_Obstacle, m_SqrRadiusObstacle);
        }

        #endregion
    }
}
