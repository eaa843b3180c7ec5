using UnityEngine;

namespace PassToTen.Field
{
    /// <summary>
    /// The round pitch: a circle of Radius around the world origin.
    /// </summary>
    public interface IField : Sports.Field.IField
    {
        #region public method
        bool IsPositionOutField(Vector3 position);
        Vector3 ClampPositionInField(Vector3 position);
        /// <summary>
        /// The margin overload clamps to the radius less margin.
        /// </summary>
        Vector3 ClampPositionInField(Vector3 position, float margin);
        #endregion
        #region Setter/Getter
        float Radius { get; }
        #endregion
    }
}
