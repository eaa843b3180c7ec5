/*
 * Configures ModifyOffsetUV in Linear style with an x modifier of 0.04, applied to the _Illum
 * texture property.
 */
using JalbeVio.Graphics;
using UnityEngine;

public class ModifyUVPCBMainTex : ModifyOffsetUV {

	//--FIELDS--
	#region Fields

	#endregion

	//--CONSTRUCTORS--
	#region Constructors

	private ModifyUVPCBMainTex() {
		m_OffsetModifier = new Vector3(0.04f, 0f, 0f);
		m_Style = EStyle.Linear;
		m_TextureName = "_Illum";
	}

	#endregion

	//--PROPERTIES--
	#region Properties

	#endregion

	//--METHODS--
	#region Methods

	#endregion

}
