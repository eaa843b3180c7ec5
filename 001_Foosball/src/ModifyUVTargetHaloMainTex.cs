/*
 * Configures ModifyOffsetUV on _MainTex in Linear style with modifier (0.5, 0, 0), set in the
 * private constructor.
 */
using JalbeVio.Graphics;
using UnityEngine;

public class ModifyUVTargetHaloMainTex : ModifyOffsetUV {

	//--FIELDS--
	#region Fields

	#endregion

	//--CONSTRUCTORS--
	#region Constructors

	private ModifyUVTargetHaloMainTex() {
		m_OffsetModifier = new Vector3(0.5f, 0f, 0f);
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
