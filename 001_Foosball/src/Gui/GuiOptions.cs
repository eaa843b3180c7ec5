/*
 * Defines the options menu state, which adds no behaviour of its own. Every lifecycle override it
 * declares only calls the GuiState version, so entering, updating, deleting and prefab loading all
 * follow the base class under the state name GuiOptions.
 */
namespace Gui {
using UnityEngine;


#region options menu state

public class GuiOptions : GuiState
{
	public GuiOptions() : base("GuiOptions")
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
	
	public override void Exit()
	{
		base.Exit();
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////
	
	public override void OnDelete()
	{
		base.OnDelete();
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////
	
	public override void Update()
	{
		base.Update();
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////
	
	public override void FixedUpdate()
	{
		base.FixedUpdate();
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////
	
	public override void LateUpdate()
	{
		base.LateUpdate();
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////
	
	protected override void LoadPrefab()
	{
		// Uses the base prefab loading instead of passing an explicit prefab path and anchor, as
		// GuiInGameSystemParameters does.
		base.LoadPrefab();
	}
}
#endregion
}
