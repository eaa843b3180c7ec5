/*
 * Configures ModifyOffsetUV to act on _Illum in Linear style with a positive x modifier of 2.5,
 * set in the private constructor.
 */
using JalbeVio.Graphics;
using UnityEngine;

public class ModifyUVGoalLeftIllum : ModifyOffsetUV {

	//--FIELDS--
	#region Fields

	#endregion

	//--CONSTRUCTORS--
	#region Constructors

	private ModifyUVGoalLeftIllum() {
		m_OffsetModifier = new Vector3(2.5f, 0f, 0f);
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
