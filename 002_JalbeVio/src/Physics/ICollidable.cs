/*
 * Receives collision enter and exit notifications carrying Unity Collision data.
 */
using UnityEngine;

namespace JalbeVio.Physics
{    
	public interface ICollidable
	{
		void OnEnterCollidable( Collision collision );
        void OnExitCollidable(Collision collision);
	}
}
