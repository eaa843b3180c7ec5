/*
 * Sets up ModifyOffsetUV to drive the _MainTex offset in Linear style with modifier (0.4, 0, 0),
 * assigned in the private constructor.
 */
using JalbeVio.Graphics;
using UnityEngine;

public class ModifyUVBeltMainTexFast : ModifyOffsetUV {

	//--FIELDS--
	#region Fields

	#endregion

	//--CONSTRUCTORS--
	#region Constructors

	private ModifyUVBeltMainTexFast() {
		m_OffsetModifier = new Vector3(0.4f, 0f, 0f);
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
