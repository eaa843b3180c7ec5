/*
 * Judges whether a dribble succeeded by listening to every avatar's action events and reporting to
 * each team through an action-result observable. A Dribble Start records the dribbler and sets a
 * pending flag. The first matching outcome settles it and clears the flag: either a CatchBall End,
 * or the dribbler's own Dribble End. Tackle Start/End events keep a live list of tacklers, which
 * decides whether the result is reported as a dodged tackle or a plain dribble. Only one dribble
 * is tracked at a time, and a new Dribble Start replaces the pending dribbler.
 */
namespace Foosball.Rules
{
using Foosball.Avatar;
using Foosball.Observation;
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;
using Sports.Observation;
using System.Collections.Generic;
using Vector3 = UnityEngine.Vector3;
using JalbeVio;


public class
	DribbleSuccessRule :
	Ruler,
	IObjectObserver<AvatarActionEvent>
{
	public
		DribbleSuccessRule(DataTable dataTable)
		: base (dataTable)
		{
		m_Tacklers = new List<IAvatar>();

		m_ActionResult = new ActionResultObservable();

		foreach (IAvatar avatar in m_DataTable.Avatars)
			{ avatar.AddAvatarActionObserver(this); }

		foreach (Foosball.Team.ITeam team in m_DataTable.Teams)
			{ AddActionResultObserver(team); }

		Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);
		}


	public override void
		UpdateRule()
		{
		}


	public override void
		ApplyRule()
		{
		}


	////////////////////////////////////////////////////////////////////////

	private void
		RegisterDribble(IAvatar dribbler)
		{
		// This overwrites any dribble still pending, so an unsettled earlier dribble is never
		// reported.
		m_Dribbler = dribbler;
		m_CheckDribble = true;
		}


	private void
		CheckCatcher(IAvatar catcher)
		{
		if (!m_CheckDribble)
			{ return; }

		// A catch by anyone other than the dribbler, whether teammate or opponent, counts as a
		// failed dribble.
		if (catcher != m_Dribbler)
			{ SendResult(false); }
		else
			{ SendResult(true); }

		m_CheckDribble = false;
		}


	private void
		SendResult(bool success)
		{
		// The dribble stat is sent before the team-style check, so EasternIceCubes and PinkGang
		// dribblers are counted in stats but get no action result.
		m_NotifierManager.SendEvent(EEvent.Stats_Dribble, m_Dribbler);

		if (m_Dribbler.GetDribble() == ETeam.EasternIceCubes
			||
			m_Dribbler.GetDribble() == ETeam.PinkGang)
			{
			return;
			}

		// A dodge is judged by whether a tackler is near when the result is settled, not when the
		// dribble started.
		if (this.CheckTackle())
			{
			m_ActionResult.Event.Action = EAction.DodgeTackle;
			if (success)
				{
				m_ActionResult.Event.Value = ActionResultEvent.EValue.Success;
				// Only a successful dodge adds the dodge stat; a failed one is reported without
				// it.
				m_NotifierManager.SendEvent(EEvent.Stats_Dodge, m_Dribbler);
				}
			else
				{
				m_ActionResult.Event.Value = ActionResultEvent.EValue.Fail;
				}
			}
		else
			{
			m_ActionResult.Event.Action = EAction.Dribble;
			if (success)
				{ m_ActionResult.Event.Value = ActionResultEvent.EValue.Success; }
			else
				{ m_ActionResult.Event.Value = ActionResultEvent.EValue.Fail; }
			}

		m_ActionResult.Event.Avatar = m_Dribbler;
		m_ActionResult.NotifyObserversOnEvent();
		}


	private void
		CheckEnd(IAvatar avatar)
		{
		// The avatar check ignores Dribble End events from anyone but the registered dribbler.
		if (m_CheckDribble && m_Dribbler == avatar)
			{
			// Success here means the dribbler's team holds the ball when the dribble ends, even if
			// a teammate has it.
			if (m_Dribbler.Team.HasTheBall())
				{ SendResult(true); }
			else
				{ SendResult(false); }

			m_CheckDribble = false;
			}
		}


	/// <summary>
	/// Scans tacklers in order and stops at the first opponent within range. For example, a tackler
	/// 2 units away gives a squared distance of 4, which is below 5 and counts; at 2.3 units the
	/// value is 5.29 and does not.
	/// </summary>
	private bool
		CheckTackle()
		{
		int tackler = 0;
		bool result = false;
		while (tackler < m_Tacklers.Count && !result)
			{
			IAvatar t = m_Tacklers[tackler];
			if (t.Team.TeamIdentifier != m_Dribbler.Team.TeamIdentifier)
				{
				if ((t.Position - m_Dribbler.Position).sqrMagnitude < 5.0f)
					{ result = true; }
				}

			if (!result)
				{ ++tackler; }
			}

		return result;
		}


	private void
		AddTackler(IAvatar tackler)
		{
		// The same avatar can be added twice if Tackle Start repeats, and each Remove drops only
		// one entry.
		m_Tacklers.Add(tackler);
		}


	private void
		RemoveTackler(IAvatar tackler)
		{
		if (m_Tacklers.Contains(tackler))
			{ m_Tacklers.Remove(tackler); }
		}


	public void
		AddActionResultObserver
			(IObjectObserver<ActionResultEvent> actionResultObserver)
		{ m_ActionResult.AddObserver(actionResultObserver); }


	////////////////////////////////////////////////////////////////////////

	#region IObjectObserver implementation

	public void
		NotifyObserverAdded
			(IObjectObserver<AvatarActionEvent>		objectObserver,
			 AObservableObject<AvatarActionEvent>	observableObject)
		{ }


	public void
		NotifyObserverRemoved
			(IObjectObserver<AvatarActionEvent>		objectObserver,
			 AObservableObject<AvatarActionEvent>	observableObject)
		{ }


	public void
		NotifyEventRegisterNeeded
			(AObservableObject<AvatarActionEvent> observableObject)
		{
		// This registers ProceedControllerChange as the handler, which is how avatar actions reach
		// this rule.
		observableObject.RegisterToEvent
			(this, ProceedControllerChange);
		}


	public void
		NotifyEventUnregisterNeeded
			(AObservableObject<AvatarActionEvent> observableObject)
		{
		observableObject.UnregisterFromEvent
			(this, ProceedControllerChange);
		}


	private void
		ProceedControllerChange
			(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
		{
		switch (evt.m_Action)
			{
			case AvatarActionEvent.EValue.Dribble:
				{
				switch (evt.m_Time)
					{
					case AvatarActionEvent.ETime.Start:
						{
						this.RegisterDribble(evt.m_AvatarCaller);
						break;
						}

					case AvatarActionEvent.ETime.End:
						{
						this.CheckEnd(evt.m_AvatarCaller);
						break;
						}

					default:
						break;
					}

				break;
				}

			case AvatarActionEvent.EValue.Tackle:
				{
				switch (evt.m_Time)
					{
					case AvatarActionEvent.ETime.Start:
						{
						this.AddTackler(evt.m_AvatarCaller);
						break;
						}

					case AvatarActionEvent.ETime.End:
						{
						this.RemoveTackler(evt.m_AvatarCaller);
						break;
						}

					default:
						break;
					}

				break;
				}

			case AvatarActionEvent.EValue.CatchBall:
				{
				switch (evt.m_Time)
					{
					case AvatarActionEvent.ETime.End:
						{
						// The catcher is read from the event parameter, not from the caller.
						this.CheckCatcher(evt.m_AvatarParam);
						break;
						}

					default:
						break;
					}

				break;
				}

			default:
				break;
			}
		}

	#endregion


	////////////////////////////////////////////////////////////////////////
	#region Attributes

	private IAvatar					m_Dribbler;
	private bool					m_CheckDribble;
	private ActionResultObservable	m_ActionResult;
	private NotifierManager			m_NotifierManager;
	private List<IAvatar>			m_Tacklers;

	#endregion
}
}
