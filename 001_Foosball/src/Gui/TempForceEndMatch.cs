/*
 * A GUI state that holds the game paused while it is active: Enter pauses it and Exit unpauses it,
 * then removes the state from the GUI state machine by its own name. The prefab is anchored at
 * middle center, and the state fills in no navigable items.
 */
using JalbeVio;
using XInputDotNetPure;


namespace Gui
{
public class TempForceEndMatch : GuiState
{
	public TempForceEndMatch()
	: base("TempForceEndMatch")
	{
		m_MovibleButtons = false;
	}
	
	public override void Enter()
	{
		base.Enter();
		
		m_GuiManager.JustPauseGame();
	}
	
    // Exit
    public override void Exit()
    {
		base.Exit();
		
		m_GuiManager.JustUnPauseGame();
		
		// This runs after base.Exit and the unpause, so the state is removed only once it has
		// finished exiting.
		m_GuiFSM.RemoveState(Name);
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
		LoadPrefab("TempViews/TempForceEndMatch", GuiManager.Anchors.AnchorMiddleCenter.ToString());
	}
	
	public override void SetNavigableItemsTextAndCam()
	{
		
	}
    
}
};//namespace Gui
