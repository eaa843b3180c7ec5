using UnityEngine;
using static MelvoNia.Constants.Game;

namespace Futvolley.Field
{
    /// <summary>
    /// Court read from named child transforms: corners, start positions, service positions and
    /// the over-net point.
    /// </summary>
    public interface IField : Sports.Field.IField
    {
        #region public method
        /// <summary>
        /// Left, Right or Middle of the court along z.
        /// </summary>
        ESide GetSideOfPosition(Vector3 position);
        #endregion
        #region Setter/Getter
        Transform BottomLeftCorner { get; }
        Transform TopRightCorner { get; }
        Vector3 OverNetPos { get; }
        Vector3[] StartPosLeft { get; }
        Vector3[] StartPosRight { get; }
        Vector3[] ServicePos { get; }
        float NetXPos { get; }
        #endregion
    }
}
