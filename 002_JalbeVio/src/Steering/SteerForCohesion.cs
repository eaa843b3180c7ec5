using UnityEngine;
using JalbeVio.Steering;

namespace JalbeVio.Steering
{
	/// <summary>
	/// Steer group base cohesion : Approach forward neighbours
	/// </summary>
	[AddComponentMenu("FenmetraTools/Steering/SteerGroup/SteerForCohesion")]
	[RequireComponent(typeof(Vehicle))]
	public class SteerForCohesion : SteerGroup
	{
		//========================================
		// Methods
		//========================================
		
		protected override Vector3 CalculateNeighborContribution(Vehicle other)
		{
			// Each neighbour contributes its absolute position, not an offset from this vehicle.
			return other.Position;
		}
	}
}
