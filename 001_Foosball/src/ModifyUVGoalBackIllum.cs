/*
 * Sets up ModifyOffsetUV for the _Illum texture in Linear style with modifier (0.1, 0, 0), fixed
 * in the private constructor.
 */
using JalbeVio.Graphics;
using UnityEngine;

public class ModifyUVGoalBackIllum : ModifyOffsetUV {

	//--FIELDS--
	#region Fields

	#endregion

	//--CONSTRUCTORS--
	#region Constructors

	private ModifyUVGoalBackIllum() {
		m_OffsetModifier = new Vector3(0.1f, 0f, 0f);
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
