/*
 * Steering behaviour that returns the same stored vector as its force on every call, whatever the
 * vehicle's state.
 */
using UnityEngine;

namespace JalbeVio.Steering
{
    /// <summary>
    /// Applies a Constant Steering force
    /// </summary>
    [RequireComponent(typeof(Vehicle))]
    [AddComponentMenu("FenmetraTools/Steering/Steer/SteerForConstantForce")]
    public class SteerForConstantForce : Steer
    {
        #region Fields

        [SerializeField]
        Vector3 m_ConstantForce;

        #endregion

        #region Properties
        public Vector3 ConstantForce
        {
            get { return m_ConstantForce; }
            set { m_ConstantForce = value; }
        }
        #endregion

        #region Steer Implementation

        /// <summary>
        /// The field is read on every call, so setting ConstantForce at runtime takes effect on the
        /// next force calculation.
        /// </summary>
        protected override Vector3 CalculateForce()
		{
			return m_ConstantForce;
		}
		#endregion
    }
}
