using JalbeVio.Graphics;
using UnityEngine;

/// <summary>
/// Middle field belt rotation, faster
/// </summary>
public class ModifyUVBeltIllumFast : ModifyOffsetUV
{
    private ModifyUVBeltIllumFast()
    {
        // Scrolls _Illum by 0.4 along U, faster than the slow belt's 0.3.
        m_OffsetModifier = new Vector3(0.4f, 0.0f, 0.0f);
        m_Style = EStyle.Linear;
        m_TextureName = "_Illum";
    }
}
