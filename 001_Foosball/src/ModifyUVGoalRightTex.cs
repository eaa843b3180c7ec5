/*
 * Configures ModifyOffsetUV on _MainTex in Linear style with an x modifier of -2.5, so the offset
 * runs the opposite way.
 */
using JalbeVio.Graphics;
using UnityEngine;

public class ModifyUVGoalRightTex : ModifyOffsetUV {

	//--FIELDS--
	#region Fields

	#endregion

	//--CONSTRUCTORS--
	#region Constructors

	private ModifyUVGoalRightTex() {
		m_OffsetModifier = new Vector3(-2.5f, 0f, 0f);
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
