using UnityEngine;

namespace Futvolley.Field
{
    /// <summary>
    /// Court read from named child transforms: start positions, service positions and the
    /// over-net point.
    /// </summary>
    public interface IField : Sports.Field.IField
    {
        #region Setter/Getter
        Vector3 OverNetPos { get; }
        Vector3[] StartPosLeft { get; }
        Vector3[] StartPosRight { get; }
        Vector3[] ServicePos { get; }
        #endregion
    }
}
