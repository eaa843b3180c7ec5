/*
 * Hooks that a component attached to an IxteFen behaviour implements: initialization, per-frame
 * update with a time value, fixed and late updates, visibility changes, and access to its owning
 * behaviour.
 */
using UnityEngine;

using JalbeVio.Event;
using JalbeVio.Pause;

namespace JalbeVio.DecoratableBehaviour
{
    public interface IxteFenComponentInterface
	{
        void			Initialize();
        void			OnUpdate( float updateTime );
        void			OnFixedUpdate();
        void			OnLateUpdate();
        void			OnBecameVisible();
        void			OnBecameInvisible();


		/////////////////////////// PROPERTIES ///////////////////////////
		IxteFen		Behaviour	{ get; }
	}
}
