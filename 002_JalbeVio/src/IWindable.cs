/*
 * Objects affected by wind strength and by a world wind direction vector.
 */
using UnityEngine;

namespace JalbeVio
{
    public interface IWindable
	{ 
		void UpdateWind(float force);
		
		void ComputeValueVector(Vector3 windDirectionVector);
	}
}
