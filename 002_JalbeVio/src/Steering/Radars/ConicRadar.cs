using UnityEngine;

namespace JalbeVio.Steering.Radars
{
    /// <summary>
    /// Classe dérivée utilisée comme radar conique
    /// </summary>
    [AddComponentMenu("FenmetraTools/Steering/ConicRadar")]
    public class ConicRadar : Radar
    {
        /// <summary>
        /// Radii are stored squared, so the default max of 9 is a radius of 3. m_AngleCos is a
        /// cosine threshold; AngleDeg converts it both ways.
        /// </summary>
        [SerializeField]
        float m_SqrMinRadius;
        [SerializeField]
        float m_SqrMaxRadius = 9;
        [SerializeField]
        float m_AngleCos = 0.7f; //arround 45°
        

        protected override void Start()
        {
            base.Start();
            // Set after base.Start(), so a value assigned during the base start-up does not
            // replace it.
            m_CheckInside = true;
        }

        public override void AddNeighboor(Vehicle vehicle)
        {
            // Only vehicles between the two radii and inside the cone reach the base list.
            if (Vehicle.IsInNeighborhood(vehicle, m_SqrMinRadius, m_SqrMaxRadius, m_AngleCos))
                base.AddNeighboor(vehicle);
        }

        protected override bool ShouldRemoveNeighboor(Vehicle vehicle)
        {
            // Returns true when the base check removes the vehicle or the vehicle has left the
            // cone. Every other case returns false.
            if (base.ShouldRemoveNeighboor(vehicle) || !Vehicle.IsInNeighborhood(vehicle, m_SqrMinRadius, m_SqrMaxRadius, m_AngleCos))
                return true;

            return false;
        }

        public float AngleDeg { get { return Utility.DegreesFromCos(m_AngleCos); } set { m_AngleCos = Utility.CosFromDegrees(value); } }
        public float SqrMinRadius { get { return m_SqrMinRadius; } set { m_SqrMinRadius = value; } }
        public float SqrMaxRadius { get { return m_SqrMaxRadius; } set { m_SqrMaxRadius = value; } }
    }
}
