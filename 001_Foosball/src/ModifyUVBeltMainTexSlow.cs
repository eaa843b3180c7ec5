/*
 * Sets up ModifyOffsetUV for _MainTex in Linear style with a modifier of (0.3, 0, 0), all fixed in
 * the private constructor.
 */
using JalbeVio.Graphics;
using UnityEngine;

public class ModifyUVBeltMainTexSlow : ModifyOffsetUV {

	//--FIELDS--
	#region Fields

	#endregion

	//--CONSTRUCTORS--
	#region Constructors

	private ModifyUVBeltMainTexSlow() {
		m_OffsetModifier = new Vector3(0.3f, 0f, 0f);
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
