using System.Globalization;
using UnityEngine;

/// <summary>
/// The bodies' animator controller that the match helpers give their avatar prefabs (engine data):
/// a state for each value of the avatar's animatorState, a row each: its clip's name, tag and
/// length, then the curves it raises from 40% of the clip on ("parameter@0.3" from another point).
/// The first two, idle and run, loop; the run's root goes 7 m/s at full runningSpeed.
/// </summary>
public static class BodyControllers
{
	public static RuntimeAnimatorController FromStates(params string[][] states)
	{
		RuntimeAnimatorController controller = new RuntimeAnimatorController();
		for (int i = 0; i < states.Length; ++i)
		{
			RuntimeAnimatorController.State state = new RuntimeAnimatorController.State
			{
				name = states[i][0], tag = states[i][1], length = float.Parse(states[i][2], CultureInfo.InvariantCulture),
				conditionParameter = "animatorState", conditionValue = i, loop = i < 2,
			};
			if (i == 1)
			{
				state.speedParameter = "runningSpeed";
				state.rootSpeed = 7;
			}
			for (int curve = 3; curve < states[i].Length; ++curve)
			{
				string[] parameter = states[i][curve].Split('@');
				float start = parameter.Length > 1 ? float.Parse(parameter[1], CultureInfo.InvariantCulture) : 0.4f;
				state.curves.Add(new RuntimeAnimatorController.Curve { parameter = parameter[0], start = start, end = 1 });
			}
			controller.states.Add(state);
		}
		return controller;
	}
}
