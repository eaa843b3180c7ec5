using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using static MelvoNia.Constants.Game;

/// <summary>
/// The bodies' animator controller that the match helpers give their avatar prefabs (engine data):
/// a state for each value of the avatar's animatorState, a row each: its clip's name, tag and
/// length, then the curves it raises from 40% of the clip on ("parameter@0.3" from another point).
/// The first two, idle and run, loop; the run's root goes 7 m/s at full runningSpeed. The teams'
/// effects under the bodies are given here too.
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

	/// <summary>
	/// The controller played through transitions, for clips that follow one another: first its
	/// links, "from>to" at the end of the from state's clip, "from>to@value" as soon as animatorState
	/// holds that value; then each state as its condition holds, from any state but those it goes on
	/// to at the end of its clips (the chain plays on) and those that a link on its value enters
	/// (a clip played on the way to it is not cut short).
	/// </summary>
	public static RuntimeAnimatorController Linked(RuntimeAnimatorController controller, params string[] links)
	{
		foreach (string link in links)
		{
			string[] ends = link.Split('>', '@');
			RuntimeAnimatorController.Transition transition = new RuntimeAnimatorController.Transition { from = State(controller, ends[0]), to = State(controller, ends[1]), exitTime = ends.Length < 3 };
			if (!transition.exitTime)
			{
				transition.parameter = "animatorState";
				transition.value = int.Parse(ends[2], CultureInfo.InvariantCulture);
			}
			controller.transitions.Add(transition);
		}
		List<RuntimeAnimatorController.Transition> linked = new List<RuntimeAnimatorController.Transition>(controller.transitions);
		foreach (RuntimeAnimatorController.State to in controller.states)
		{
			List<RuntimeAnimatorController.State> kept = new List<RuntimeAnimatorController.State> { to };
			for (RuntimeAnimatorController.State next = Next(linked, to); next != null && !kept.Contains(next); next = Next(linked, next)) kept.Add(next);
			foreach (RuntimeAnimatorController.Transition link in linked)
				if (link.parameter != null && link.value == to.conditionValue)
					for (RuntimeAnimatorController.State on = link.to; on != null && !kept.Contains(on); on = Next(linked, on)) kept.Add(on);
			foreach (RuntimeAnimatorController.State from in controller.states)
				if (!kept.Contains(from))
					controller.transitions.Add(new RuntimeAnimatorController.Transition { from = from, to = to, parameter = to.conditionParameter, value = to.conditionValue });
		}
		return controller;
	}

	static RuntimeAnimatorController.State State(RuntimeAnimatorController controller, string name)
	{
		return controller.states.Find(state => state.name == name);
	}

	// The state that this one goes on to at the end of its clip, if any.
	static RuntimeAnimatorController.State Next(List<RuntimeAnimatorController.Transition> links, RuntimeAnimatorController.State state)
	{
		foreach (RuntimeAnimatorController.Transition link in links)
			if (link.from == state && link.exitTime) return link.to;
		return null;
	}

	/// <summary>
	/// What the teams' dribbles and special skills read of their effects, in every mode: the PinkGang
	/// dribble's plan, the renderer it fades in; the EasternIceCubes' ice plane under the man, its
	/// material and the mode's script that grows it; the Granates' ball and trail.
	/// </summary>
	public static void TeamEffects<TIce>(GameObject dribbles, GameObject skills) where TIce : Component
	{
		dribbles.transform.Find(EDribbleObject.FoosballPinkGangDRFXPlan.ToString()).gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Particles/Additive"));
		GameObject ice = skills.transform.Find(ESpecialSkillObject.FoosballEasternIceCubesSSFXPlaneMan.ToString()).gameObject;
		ice.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Transparent/Cutout/Diffuse"));
		ice.AddComponent<TIce>();
		Transform granates = skills.transform.Find(ESpecialSkillObject.FoosballGranatesSSFX.ToString());
		foreach (string piece in new[] { "Ball", "Trail" }) new GameObject(piece).transform.parent = granates;
	}
}
