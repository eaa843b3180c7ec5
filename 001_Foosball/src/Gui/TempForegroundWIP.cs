/*
 * A GUI state flagged as foreground in its constructor whose lifecycle overrides only call the
 * base class; its one real work is loading a prefab anchored at lower center and raising it.
 */
using JalbeVio;
using XInputDotNetPure;
using UnityEngine;


namespace Gui
{
public class TempForegroundWIP : GuiState
{
	public TempForegroundWIP()
	: base("TempForegroundWIP")
	{
		m_IsForeGround = true;
	}
	public override void Enter()
	{
		base.Enter();
	}
	
    // Exit
    public override void Exit()
    {
		base.Exit();
		
    }
    
    // OnDelete
    public override void OnDelete()
    {
		base.OnDelete();
    }
	
    // Update
    public override void Update()
    {
		base.Update();
    }

	// FixedUpdate
	public override void FixedUpdate()
	{
		base.FixedUpdate();
	}

    public override void LateUpdate()
    {
		base.LateUpdate();
	}

	protected override void LoadPrefab()
	{
		LoadPrefab("TempViews/TempForeGroundMenu", GuiManager.Anchors.AnchorLowerCenter.ToString());		
		// The prefab is moved 6 units up in world y after loading; when m_ScreenPrefab is null the
		// shift is skipped.
		if (m_ScreenPrefab != null)
        {
            m_ScreenPrefab.transform.position = m_ScreenPrefab.transform.position + new Vector3(0f, 6f, 0f);
        }
	}
	
	
    
}
};//namespace Gui
