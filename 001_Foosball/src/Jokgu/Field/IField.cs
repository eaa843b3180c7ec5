using UnityEngine;
using static MelvoNia.Constants.Game;

namespace Jokgu.Field
{
    /// <summary>
    /// Court read from named child markers: corners, free zones, start spots, service limits and
    /// the net position.
    /// </summary>
    public interface IField : Sports.Field.IField
    {
        #region public method
        /// <summary>
        /// Left, Right or Middle of the court along z.
        /// </summary>
        ESide GetSideOfPosition(Vector3 position);
        /// <summary>
        /// Deactivates the props of the given field that are in the players' way.
        /// </summary>
        void RemoveCumbersomeObjects(ETeam field);
        #endregion
        #region Setter/Getter
        Transform BottomLeftCorner { get; }
        Transform TopRightCorner { get; }
        Vector3 OverNetPos { get; }
        Vector3[] StartPosLeft { get; }
        Vector3[] StartPosRight { get; }
        Vector3[] ServiceLimits { get; }
        float NetXPos { get; }
        Vector2 BottomLeftFreeZone { get; }
        Vector2 TopRightFreeZone { get; }
        #endregion
    }
}
