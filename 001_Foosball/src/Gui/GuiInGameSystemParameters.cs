/*
 * Sets up the in-game system parameters panel. It loads its prefab at the middle-left anchor and
 * scales it by the screen modifier. On ratio replacement it moves the panel 29 times the modifier
 * along x and 1 down along y, for example 43.5 to the right for a modifier of 1.5.
 */
namespace Gui {
using UnityEngine;


#region parameters states

public class GuiInGameSystemParameters : GuiState
{
	public GuiInGameSystemParameters() : base("GuiInGameSystemParameters")
	{
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////
	
	public override void Enter()
	{
		base.Enter();
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////
	
	protected override void LoadPrefab()
	{
		LoadPrefab("GuiStates/GuiInGameSystemParameters", GuiManager.Anchors.AnchorMiddleLeft.ToString());

		if(m_ScreenPrefab != null)
		{				
			m_ScreenPrefab.transform.localScale *= m_CamAnchors.m_ScreenModifier;
		}
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////
	
	protected override void ReplaceScreenElementsToRatio()	
	{
		m_ScreenPrefab.transform.position += new Vector3(29 * m_CamAnchors.m_ScreenModifier, -1, 0.0f);
	}
}
	
#endregion
}
