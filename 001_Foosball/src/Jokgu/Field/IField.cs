using UnityEngine;

namespace Jokgu.Field
{
    /// <summary>
    /// Court read from named child markers: free zones, start spots, service limits and the point
    /// over the net.
    /// </summary>
    public interface IField : Sports.Field.IField
    {
        #region Setter/Getter
        Vector3 OverNetPos { get; }
        Vector3[] StartPosLeft { get; }
        Vector3[] StartPosRight { get; }
        Vector3[] ServiceLimits { get; }
        Vector2 BottomLeftFreeZone { get; }
        Vector2 TopRightFreeZone { get; }
        #endregion
    }
}
