/*
 * Configures ModifyOffsetUV to act on _MainTex in Linear style with an x modifier of 2.5 and zero
 * y and z.
 */
using JalbeVio.Graphics;
using UnityEngine;

public class ModifyUVGoalLeftTex : ModifyOffsetUV {

	//--FIELDS--
	#region Fields

	#endregion

	//--CONSTRUCTORS--
	#region Constructors

	private ModifyUVGoalLeftTex() {
		m_OffsetModifier = new Vector3(2.5f, 0f, 0f);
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
