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
			// Each neighbour contributes its offset from this vehicle, so the mean points toward them.
			return other.Position - Vehicle.Position;
		}
	}
}
