/*
 * Alignment steering: each neighbor contributes its facing direction, so SteerGroup's average
 * gives the mean heading scaled by MaxSpeed. Opposing headings shorten or cancel the result.
 */
using UnityEngine;
using JalbeVio;

namespace JalbeVio.Steering
{
	[AddComponentMenu("FenmetraTools/Steering/SteerGroup/SteerForAlignment")]
	[RequireComponent(typeof(Vehicle))]
	public class SteerForAlignment : SteerGroup
	{
		protected override Vector3 CalculateNeighborContribution(Vehicle other)
		{
			return other.transform.forward;
		}
	}
}
