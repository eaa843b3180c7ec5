/*
 * Ruler with empty update and apply steps; it only forwards the data table.
 */
using UnityEngine;

namespace PassToTen.Rules
{
	public class DebugRule : Ruler
	{
		public DebugRule(DataTable dataTable)
			: base(dataTable)
		{
		}

		public override void	UpdateRule()
		{
		}

		public override void	ApplyRule()
		{
		}
	}
}
