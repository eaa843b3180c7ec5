/*
 * Base class for group steering. CalculateForce sums CalculateNeighborContribution over the
 * neighbors, averages the sum, scales it by the vehicle's MaxSpeed and draws debug lines when
 * Active and DrawForce are both set. Subclasses override only the per-neighbor contribution; the
 * base contribution is zero.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using JalbeVio.Performance;

namespace JalbeVio.Steering
{
	public class SteerGroup : Steer
	{
		[SerializeField] protected List<Vehicle> m_OverrideNeighbors;
		[SerializeField] private Color m_InfluenceColor = Color.green;

		public List<Vehicle> Neighbors
		{
			get
			{
				// A null override falls back to the Vehicle's list, whereas an empty non-null list
				// means no neighbors at all.
				if (m_OverrideNeighbors == null)
				{
					return Vehicle.Neighbors;
				}
				else
				{
					return m_OverrideNeighbors;
				}
			}
			set
			{
				m_OverrideNeighbors = value;
			}
		}

		protected override Vector3 CalculateForce()
		{
			Vector3 steeringForce = Vector3.zero;

			if (Neighbors.Count > 0)
			{
				for (int i = 0; i < Neighbors.Count; i++)
				{
					Vehicle v = Neighbors[i];
					Vector3 contribution = CalculateNeighborContribution(v);
					if (Active && Vehicle.DrawForce)
					{
						if (contribution == Vector3.zero)
						{
							Debug.DrawLine(Vehicle.Position, v.Position, Color.gray);
						}
						else
						{
							Debug.DrawLine(Vehicle.Position, v.Position, Color.black);
						}
					}
					steeringForce += contribution;
				}
				// Two neighbors facing (1,0,0) and (0,0,1) average to (0.5,0,0.5); with MaxSpeed 4
				// the force becomes (2,0,2).
				steeringForce /= Neighbors.Count;
			}

			// With no neighbors the force stays zero, because the average step is skipped.
			steeringForce *= Vehicle.MaxSpeed;

			if (Active && Vehicle.DrawForce)
			{
				Debug.DrawLine(Vehicle.Position, Vehicle.Position + steeringForce, m_InfluenceColor);
			}

			return steeringForce;
		}

		public override void DrawGUI()
		{
			// Keeps only the last segment of the type name, so
			// "JalbeVio.Steering.SteerForAlignment" becomes "SteerForAlignment".
			string renamed = GetType().ToString();
			if (renamed.Contains("."))
			{
				string[] name = renamed.Split(new char[]{'.'});
				renamed = name[name.Length-1];
			}
			
			GUI.color = m_InfluenceColor;
			Vector3 PositionScreen = Camera.main.WorldToScreenPoint(Vehicle.Position);
			// GUI coordinates start at the top-left while screen points start at the bottom-left,
			// hence the flipped y.
			GUI.Label(new Rect(PositionScreen.x, Screen.height - PositionScreen.y, 250, 30), renamed);
			GUI.color = Color.white;
		}

		public override void DrawGizmos()
		{
		}

		protected virtual Vector3 CalculateNeighborContribution(Vehicle other)
		{
			return Vector3.zero;
		}
	}
}
