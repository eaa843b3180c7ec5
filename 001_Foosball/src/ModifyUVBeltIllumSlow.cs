using JalbeVio.Graphics;
using UnityEngine;

/// <summary>
/// Middle field belt rotation, slower
/// </summary>
public class ModifyUVBeltIllumSlow : ModifyOffsetUV
{
    private ModifyUVBeltIllumSlow()
    {
        // Scrolls _Illum by 0.3 along U, slower than the fast belt's 0.4.
        m_OffsetModifier = new Vector3(0.3f, 0.0f, 0.0f);
        m_Style = EStyle.Linear;
        m_TextureName = "_Illum";
    }
}
