/*
 * Objects register on a layer, and the values Pause returns are handed back to Resume.
 */
using System;
using UnityEngine;

namespace JalbeVio.Pause
{
	public interface IPausable
	{
		void Register( System.Object layer );
		void Unregister();
		
		object[] Pause( System.Object layer );
		void Resume( object[] param, System.Object layer );		
	}	
}
