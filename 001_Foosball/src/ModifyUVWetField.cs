using UnityEngine;
using JalbeVio.Graphics;

/// <summary>
/// Script to move the UVs on the texture of the flood.
/// </summary>
public class ModifyUVWetField : ModifyOffsetUV
{
    #region Initialize
    /// <summary>
    /// Only configures the base class: the "_BumpMap" offset is driven by time with modifier (0, 2,
    /// 0).
    /// </summary>
    private ModifyUVWetField()
    {
        m_OffsetModifier = new Vector3(0, 2, 0);
        m_Style = EStyle.Linear;

        m_TextureName = "_BumpMap";
    }
    #endregion
}
