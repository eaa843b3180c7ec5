/*
 * Configures ModifyOffsetUV on _Illum in Linear style with modifier (0.5, 0, 0), set in the
 * private constructor.
 */
using JalbeVio.Graphics;
using UnityEngine;

public class ModifyUVTargetHaloIllum : ModifyOffsetUV {

	//--FIELDS--
	#region Fields

	#endregion

	//--CONSTRUCTORS--
	#region Constructors

	private ModifyUVTargetHaloIllum() {
		m_OffsetModifier = new Vector3(0.5f, 0f, 0f);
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
