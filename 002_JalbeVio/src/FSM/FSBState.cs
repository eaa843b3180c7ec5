using System;
using UnityEngine;
namespace JalbeVio.FSM
{
/// <summary>
/// This is a version of FSMState with UnityService functions
/// </summary>
[Serializable]
public class FSBState : FSMState, IFSMState 
{
    #region Unity Implementation
    /// <summary>
    /// Empty overrides let states opt into these Unity steps individually.
    /// </summary>
    public override void FixedUpdate() {}
    public override void LateUpdate() {}
    #endregion
}
}
