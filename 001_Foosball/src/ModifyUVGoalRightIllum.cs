/*
 * Configures ModifyOffsetUV on _Illum in Linear style with a negative x modifier of -2.3, set in
 * the private constructor.
 */
using JalbeVio.Graphics;
using UnityEngine;

public class ModifyUVGoalRightIllum : ModifyOffsetUV {

	//--FIELDS--
	#region Fields

	#endregion

	//--CONSTRUCTORS--
	#region Constructors

	private ModifyUVGoalRightIllum() {
		m_OffsetModifier = new Vector3(-2.3f, 0f, 0f);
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
