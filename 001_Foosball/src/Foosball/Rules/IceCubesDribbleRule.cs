/*
 * Knocks down nearby opponents when an EasternIceCubes player performs its dribble, then slides
 * each fallen avatar along its fall direction every frame until it stops falling. Avatar action
 * events come in through ProceedControllerChange and reach ProceedDribble, which picks each
 * victim's fall direction and marks it as falling. UpdateRule reads and updates that shared
 * falling state. A successful dribble also sends a stat event and an action result to the teams.
 */
using System.Collections.Generic;
using UnityEngine;

using Foosball.Avatar;
using Foosball.Observation;
using MelvoNia.Constants.Event;
using Sports.Observation;
using JalbeVio;

namespace Foosball.Rules
{

/**
* Class that implements the behaviour of a rule.
*/
public class
	IceCubesDribbleRule :
	Ruler,
	IObjectObserver<AvatarActionEvent>
{

	////////////////////////////////////////////////////////////////////////
	#region Constructors
	/**
	* Constructor.
	* 
	* @param	the Data Table.
	*/
	public
		IceCubesDribbleRule(DataTable dataTable) : base (dataTable)
		{
		// The squared radius is computed once so distance checks can compare squared magnitudes:
		// 2.5 × 2.5 = 6.25.
		this.c_EasternIceCubesDribbleSqrRadius =
			c_EasternIceCubesDribbleRadius * c_EasternIceCubesDribbleRadius;

		m_Falling = new Dictionary<IAvatar, bool>();
		m_NextFalling = new Dictionary<IAvatar, bool>();
		m_FallDirection = new Dictionary<IAvatar, Vector3>();

		foreach (IAvatar avatar in m_DataTable.Avatars)
			{
			avatar.AddAvatarActionObserver(this);
			m_Falling[avatar] = false;
			// Every avatar starts with its own forward as a placeholder direction, so UpdateRule
			// always finds an entry.
			m_FallDirection[avatar] = avatar.Forward;
			}

		JalbeVio.Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);

		m_ActionResult = new ActionResultObservable();
		foreach (Foosball.Team.ITeam team in m_DataTable.Teams)
			{ AddActionResultObserver(team); }
		}
	#endregion
	////////////////////////////////////////////////////////////////////////
	

	////////////////////////////////////////////////////////////////////////
	#region Rule functionality
	
	public override void
		UpdateRule()
		{
		// While an avatar stays falling and projectable, it moves 5 units per second along its
		// stored direction, for example 0.1 units in a 0.02 s frame.
		foreach (IAvatar avatar in m_Falling.Keys)
			{
			if (m_Falling[avatar])
				{
				bool falling = avatar.IsFalling() && avatar.IsProjectable();

				if (falling)
					{
					avatar.Transform.position +=
						m_FallDirection[avatar] * c_ProjectionSpeed * Time.deltaTime;
					}


				// New states are buffered here rather than written to m_Falling directly. Writing
				// m_Falling while enumerating its keys can invalidate the enumerator.
				m_NextFalling[avatar] = falling;
				}
			}

		foreach (IAvatar avatar in m_NextFalling.Keys)
			{
			// Once an avatar's state becomes false, it is skipped until ProceedDribble marks it
			// falling again.
			m_Falling[avatar] = m_NextFalling[avatar];
			}
		m_NextFalling.Clear();
		}


	public override void
		ApplyRule()
		{ }
		

	public void
		AddActionResultObserver
			(IObjectObserver<ActionResultEvent> actionResultObserver)
		{ m_ActionResult.AddObserver(actionResultObserver); }
		
		
	/**
	* Checks if the avatar is near the catcher to make it fell, applying physical forces.
	* 
	* @param	Avatar that catches the ball.
	*/
	private void
		ProceedDribble(IAvatar catcher)
		{
		Foosball.Avatar.IAvatar[] avatars = catcher.Team.OpponentTeam.Avatars;
		bool hasDribbled = false;
		bool isTackling = false;

		// The loop starts at index 1, so the first avatar in the opponent array is never knocked
		// down.
		for (int i = 1; i < avatars.Length; i++)
			{
			Foosball.Avatar.IAvatar fainted = avatars[i];
			float sqrDist = (fainted.Position - catcher.Position).sqrMagnitude;

			if (sqrDist <= c_EasternIceCubesDribbleSqrRadius)
				{
				if (fainted.IsTackling())
					{
					// A tackling opponent is always thrown backward, whichever way the catcher
					// stands.
					fainted.FallOnContact(-fainted.Forward);
					m_FallDirection[fainted] = -fainted.Forward;
					isTackling = true;
					}
				else
					{
					// The dot product picks the sign that pushes the victim away from the catcher
					// along its own forward axis. With the catcher at the origin and the victim at
					// (1,0,0), a victim facing +x gives dot 1 and falls along +x. A victim facing
					// -x gives dot -1 and falls along -(-x) = +x.
					float dot =
						Vector3.Dot
							((fainted.Position-catcher.Position).NormalizedSafe(),
							 fainted.Forward);

					if (dot >= 0.0f)
						{
						fainted.FallOnContact(fainted.Forward);
						m_FallDirection[fainted] = fainted.Forward;
						}
					else
						{
						fainted.FallOnContact(-fainted.Forward);
						m_FallDirection[fainted] = -fainted.Forward;
						}
					}

				m_Falling[fainted] = true;
				hasDribbled = true;
				}
			}

		if (hasDribbled)
			{
			// If any victim in range was tackling, the whole dribble is reported as a dodged
			// tackle.
			if (isTackling)
				{
				m_NotifierManager.SendEvent(EEvent.Stats_Dribble, catcher);
				m_ActionResult.Event.Action = MelvoNia.Constants.Game.EAction.DodgeTackle;
				}
			else
				{
				m_NotifierManager.SendEvent(EEvent.Stats_Dribble, catcher);
				m_ActionResult.Event.Action = MelvoNia.Constants.Game.EAction.Dribble;
				}

			// The result is always a success, and nothing is reported when no opponent was in
			// range.
			m_ActionResult.Event.Value =
				ActionResultEvent.EValue.Success;
			m_ActionResult.Event.Avatar = catcher;
			m_ActionResult.NotifyObserversOnEvent();
			}
		}
	#endregion
	////////////////////////////////////////////////////////////////////////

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
				// Only the dribble's Event moment from an EasternIceCubes dribbler triggers the
				// knockdown. Start and End events are ignored here.
				if	(	evt.m_AvatarCaller.GetDribble()
						== MelvoNia.Constants.Game.ETeam.EasternIceCubes
					&& evt.m_Time == AvatarActionEvent.ETime.Event)
					{
					this.ProceedDribble(evt.m_AvatarCaller);
					}
				break;
				}
				
			default:
				break;
				}
		}
	#endregion
	////////////////////////////////////////////////////////////////////////
	
	// Radius used for the radial attack of the Eastern Ice Cubes team.
	private const float			c_EasternIceCubesDribbleRadius = 2.5f;
	// Speed with which tackle projects fainted players.
	private const float			c_ProjectionSpeed = 5.0f;
	private readonly float		c_EasternIceCubesDribbleSqrRadius;

	// Map that stores if an avatar is falling (true) or not (false).
	private Dictionary<IAvatar, bool> m_Falling;
	/// <summary>
	/// These keys are only the avatars seen in the constructor. Victims come from the opponent
	/// team's array.
	/// </summary>
	private Dictionary<IAvatar, Vector3> m_FallDirection;
	/// <summary>
	/// This is a scratch map used by UpdateRule and cleared at the end of every update.
	/// </summary>
	private Dictionary<IAvatar, bool> m_NextFalling;

	private NotifierManager			m_NotifierManager;
	private ActionResultObservable	m_ActionResult;
}
}
