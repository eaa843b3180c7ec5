using System;
using UnityEngine;
namespace JalbeVio.GenericFSM
{
/// <summary>
/// This is a version of FSMState with UnityService functions
/// </summary>
[Serializable]
public class FSBState<T> : FSMState<T>, IFSMState, IFSMState<T>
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
