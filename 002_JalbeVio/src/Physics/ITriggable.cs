/*
 * Receives trigger enter and exit notifications with the other Collider, the trigger counterpart
 * of ICollidable's collision callbacks.
 */
using UnityEngine;


namespace JalbeVio.Physics
{
    /*******************************************************************************
     * ITriggable declarations
     *******************************************************************************/
    public interface ITriggable
    {
        void OnEnterTriggable( Collider collider );
        void OnExitTriggable(Collider collider);
    }
}
