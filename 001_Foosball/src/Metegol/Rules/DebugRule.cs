/*
 * Declares a rule over the DataTable whose update and apply steps both do nothing, so adding it
 * changes no game state.
 */
using UnityEngine;
using Metegol;
using Metegol.Avatar;
using Metegol.Ball;
using Metegol.Team;
using Metegol.Ai;
using Metegol.HumanPlayer;
using static MelvoNia.Constants.Game;
using JalbeVio;
using Metegol.Observation;

namespace Metegol.Rules
{
	public class DebugRule : Ruler
	{		
		public DebugRule(DataTable dataTable)
		: base(dataTable)
		{
		}

		public override void UpdateRule()
		{
		}
		
		public override void ApplyRule()
		{
		}
	}
}
