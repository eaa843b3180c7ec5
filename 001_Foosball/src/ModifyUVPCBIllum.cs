/*
 * Configures ModifyOffsetUV in Linear style with a small x modifier of 0.04, applied to the
 * _MainTex texture.
 */
using JalbeVio.Graphics;
using UnityEngine;

public class ModifyUVPCBIllum : ModifyOffsetUV {

	//--FIELDS--
	#region Fields

	#endregion

	//--CONSTRUCTORS--
	#region Constructors

	private ModifyUVPCBIllum() {
		m_OffsetModifier = new Vector3(0.04f, 0f, 0f);
		m_Style = EStyle.Linear;
		m_TextureName = "_MainTex";
	}

	#endregion

	//--PROPERTIES--
	#region Properties

	#endregion

	//--METHODS--
	#region Methods

	#endregion

}
