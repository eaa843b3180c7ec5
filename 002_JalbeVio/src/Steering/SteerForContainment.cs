using UnityEngine;

namespace JalbeVio.Steering
{
	/// <summary>
	/// Applies a Steering force containing the Vehicle inside a rectangular 
    /// area on the XZ-Plane
	/// </summary>
    [RequireComponent(typeof(Vehicle))]
    [AddComponentMenu("FenmetraTools/Steering/Steer/SteerForContainment")]
    public class SteerForContainment : Steer
	{
        #region Fields

        /// <summary>
        /// The bounds defining the containment area
        /// </summary>
        [SerializeField]
        Vector2 m_MinBounds;
        
        ///<summary>
        /// The bounds defining the containment area
        /// </summary>
        [SerializeField]
        Vector2 m_MaxBounds;
        /// <summary>
        /// When the Vehicle says inside that margin, it is considered
        /// outside and containment forces respond
        /// </summary>
        [SerializeField]
        float m_Margin = 1;
        /// <summary>
        /// The time we project the velocity to predict where it will land
        /// </summary>
        [SerializeField]
        float m_PredictionTime = 0.25f;

        #endregion

        #region Properties
        /// <summary>
        /// The x of each bound is world X and the y is world Z. For example, MinBounds.y limits Z.
        /// </summary>
        public Vector2 MinBounds { get { return m_MinBounds; } set { m_MinBounds = value; } }
        public Vector2 MaxBounds { get { return m_MaxBounds; } set { m_MaxBounds = value; } }
        /// <summary>
        /// distance away from wall at which steering will occur to keep the 
        /// vehicle contained by these walls
        /// </summary>
        public float Margin { get { return m_Margin; } set { m_Margin = value; } }
        /// <summary>
        /// Time in seconds to extrapolate a predicted future position
        /// </summary>
        public float PredictionTime { get { return m_PredictionTime; } set { m_PredictionTime = value; } }
        #endregion

        #region Steer Implementation
        protected override Vector3 CalculateForce()
        {
            // Extrapolates the position PredictionTime seconds ahead, 0.25 by default.
            Vector3 futurePosition = Vehicle.PredictFuturePosition(m_PredictionTime);
            Vector3 steeringForce = Vector3.zero;

            if (futurePosition.x < m_MinBounds.x + m_Margin && Vehicle.Position.x > m_MaxBounds.x - m_Margin)
            {
                steeringForce += Vehicle.GetSeekForce(new Vector3(m_MinBounds.x + m_Margin, 
                                                                    futurePosition.y, futurePosition.z), float.MinValue);
            }
            else if (futurePosition.x > m_MaxBounds.x - m_Margin && Vehicle.Position.x < m_MinBounds.x + m_Margin)
            {
                steeringForce += Vehicle.GetSeekForce(new Vector3(m_MaxBounds.x - m_Margin,
                                                                    futurePosition.y, futurePosition.z), float.MinValue);
            }

            if (futurePosition.z < m_MinBounds.y + m_Margin && Vehicle.Position.z > m_MaxBounds.y - m_Margin)
            {
                steeringForce += Vehicle.GetSeekForce(new Vector3(futurePosition.x, futurePosition.y, m_MinBounds.y + m_Margin), float.MinValue);
            }
            else if (futurePosition.z > m_MaxBounds.y - m_Margin && Vehicle.Position.z < m_MinBounds.y + m_Margin)
            {
                steeringForce += Vehicle.GetSeekForce(new Vector3(futurePosition.x, futurePosition.y, m_MaxBounds.y - m_Margin), float.MinValue);
            }

            // A squared magnitude under 0.01 means a force smaller than 0.1. Subtracting
            // Vector3.zero leaves the vector unchanged.
            if((steeringForce - Vector3.zero).sqrMagnitude < 0.01f)
            {
                Success();
            }
			return steeringForce;
		}
		#endregion

		#region GUI

		public override void DrawGUI () { }

		#endregion

		#region Gizmos

		public override void DrawGizmos () {
			// The box is drawn flat at y = 0. With min (-5,-5) and max (5,15), the midpoint is
			// (0,0,5) and the size is (10,0,20).
			Vector3 midPoint = new Vector3((m_MaxBounds.x + m_MinBounds.x) * 0.5f, 0f,
					(m_MaxBounds.y + m_MinBounds.y) * 0.5f);
			Vector3 size = new Vector3(m_MaxBounds.x - m_MinBounds.x, 0f,
					m_MaxBounds.y-m_MinBounds.y);

			Gizmos.color = Color.yellow;
			Gizmos.DrawWireCube(midPoint, size);
		}

		#endregion
    }
}
