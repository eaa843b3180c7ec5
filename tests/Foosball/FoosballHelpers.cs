using System.Collections.Generic;
using Foosball.Avatar;
using Foosball.Observation;
using Sports.Observation;
using static MelvoNia.Constants.Game;

/// <summary>
/// Records the action results a rule reports, as the teams that observe it receive them.
/// </summary>
public class FoosballResults : IObjectObserver<ActionResultEvent>
{
	public readonly List<string> m_Heard = new List<string>();

	public void NotifyObserverAdded(IObjectObserver<ActionResultEvent> o, AObservableObject<ActionResultEvent> s) { }
	public void NotifyObserverRemoved(IObjectObserver<ActionResultEvent> o, AObservableObject<ActionResultEvent> s) { }
	public void NotifyEventRegisterNeeded(AObservableObject<ActionResultEvent> s) { s.RegisterToEvent(this, Heard); }
	public void NotifyEventUnregisterNeeded(AObservableObject<ActionResultEvent> s) { s.UnregisterFromEvent(this, Heard); }

	/// <summary>
	/// Team and place in the team, e.g. "0.3" for the home team's fourth avatar.
	/// </summary>
	public static string Name(IAvatar avatar)
	{
		return avatar.Team.TeamIdentifier + "." + System.Array.IndexOf(avatar.Team.Avatars, avatar);
	}

	void Heard(AObservableObject<ActionResultEvent> s, ActionResultEvent e)
	{
		// Only a tackle names a target; the event object is shared, so others keep an old one.
		m_Heard.Add(e.Action + " " + e.Value + " " + Name(e.Avatar) + (e.Action == EAction.Tackle ? " on " + Name(e.Target) : ""));
	}
}

/// <summary>
/// Reports avatars' finished actions the way an avatar's director does (AvatarDirector.Passed,
/// Shooted, ...), to the rules that observe it, without the animations that lead there.
/// </summary>
public class FoosballReports : AvatarFinishedActionObservable
{
	public void Report(AvatarActionEvent.EValue action, AvatarActionEvent.ETime time, IAvatar caller, IAvatar param, float value)
	{
		Event.m_Action = action;
		Event.m_Time = time;
		Event.m_AvatarCaller = caller;
		Event.m_AvatarParam = param;
		Event.m_FloatParam1 = value;
		NotifyObserversOnEvent();
	}
}
