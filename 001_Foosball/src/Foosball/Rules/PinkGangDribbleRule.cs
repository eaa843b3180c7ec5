/*
 * Stuns opposing avatars close to the dribbler when an avatar whose GetDribble returns PinkGang
 * dribbles, and reports the result to the teams. Avatar action events arrive through
 * ProceedControllerChange. A Start time clears the touch and dodge flags. An Event time runs
 * ProceedDribble, which sets those flags. An End time runs SpecialSkillIncrease, which reads the
 * flags and then clears them. Stunned avatars are kept with their remaining seconds, and ApplyRule
 * counts these down each frame.
 */
using Foosball.Avatar;
using Foosball.Observation;
using Foosball.Team;
using Sports.Observation;
using System;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;

namespace Foosball.Rules
{
	public class PinkGangDribbleRule : Ruler, IObjectObserver<AvatarActionEvent>
	{
		#region Private Classes Variables
		private const float c_PinkGangDribbleRadius = 1.2f;
		/// <summary>
		/// 1.2 * 1.2 = 1.44; ProceedDribble compares this against sqrMagnitude, so no square root
		/// is taken.
		/// </summary>
		private readonly float c_PinkGangDribbleSqrRadius;
		/// <summary>
		/// Takes the value of the radius constant, so ApplyRule counts each stun down from 1.2
		/// seconds.
		/// </summary>
		private readonly float c_PinkGangDribbleStunDuration;
		private readonly float c_PinkGangDribbleAngle;
		/// <summary>
		/// While true, ProceedDribble skips the facing-cone test, so c_PinkGangDribbleAngle is
		/// never read.
		/// </summary>
		private readonly bool c_Consider360;

		/// <summary>
		/// Stunned avatar mapped to its remaining stun seconds; ProceedDribble adds entries and
		/// ApplyRule decrements and removes them.
		/// </summary>
		private Dictionary<IAvatar, float> m_StunnedAvatars;
		/// <summary>
		/// Scratch collections for ApplyRule, which cannot change m_StunnedAvatars while it
		/// enumerates the keys.
		/// </summary>
		private Dictionary<IAvatar, float> m_StunnedAvatarsUpdate;
		private List<IAvatar> m_ToUnstun;

		private NotifierManager m_NotifierManager;

		private ActionResultObservable m_ActionResult;
		/// <summary>
		/// Set during the Event time of a dribble and read then cleared at its End time.
		/// </summary>
		private bool m_HasTouched;
		private bool m_Dodged;
		#endregion Private Classes Variables

		#region Public Methods
		public PinkGangDribbleRule(DataTable dataTable) : base(dataTable)
		{
			c_PinkGangDribbleSqrRadius = PinkGangDribbleRule.c_PinkGangDribbleRadius * PinkGangDribbleRule.c_PinkGangDribbleRadius;
			c_PinkGangDribbleStunDuration = PinkGangDribbleRule.c_PinkGangDribbleRadius;
			c_PinkGangDribbleAngle = 30.0f;
			c_Consider360 = true;

			// Subscribes to the action events of every avatar in the table.
			foreach (IAvatar avatar in m_DataTable.Avatars)
			{
				avatar.AddAvatarActionObserver(this);
			}

			m_StunnedAvatars = new Dictionary<IAvatar, float>();
			m_StunnedAvatarsUpdate = new Dictionary<IAvatar, float>();
			m_ToUnstun = new List<IAvatar>();

			m_NotifierManager = Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);

			m_ActionResult = new ActionResultObservable();

			// Each team receives the Dribble or DodgeTackle results sent by SpecialSkillIncrease.
			foreach (ITeam team in m_DataTable.Teams)
			{
				this.AddActionResultObserver(team);
			}

		}

		public override void UpdateRule()
		{

		}

		public override void ApplyRule()
		{
			// Example: 0.05 s left with a deltaTime of 0.1 gives -0.05, so the avatar is
			// unstunned; 0.5 s left gives 0.4, which is kept.
			foreach (IAvatar avatar in m_StunnedAvatars.Keys)
			{
				float timeLeft = m_StunnedAvatars[avatar] - Time.deltaTime;
				if (timeLeft <= 0.0f)
				{
					m_ToUnstun.Add(avatar);
				}
				else
				{
					// Deferred, because assigning into m_StunnedAvatars during this loop would
					// invalidate its enumerator.
					m_StunnedAvatarsUpdate.Add(avatar, timeLeft);
				}
			}

			foreach (IAvatar avatar in m_ToUnstun)
			{
				m_StunnedAvatars.Remove(avatar);
				// Reset is called only when an avatar's stun time has run out.
				avatar.Reset();
			}

			foreach (IAvatar avatar in m_StunnedAvatarsUpdate.Keys)
			{
				m_StunnedAvatars[avatar] = m_StunnedAvatarsUpdate[avatar];
			}
			// Both scratch collections are emptied so the next frame starts clean.
			m_StunnedAvatarsUpdate.Clear();
			m_ToUnstun.Clear();
		}

		#endregion Public Methods

		#region Private Methods

		public void AddActionResultObserver(IObjectObserver<ActionResultEvent> actionResultObserver)
		{
			m_ActionResult.AddObserver(actionResultObserver);
		}

		private void ProceedDribble(IAvatar catcher)
		{
			// Stun ennemi
			IAvatar[] avatars = catcher.Team.OpponentTeam.Avatars;

			// Starts at index 1, so the first avatar in the opponent array is never tested.
			for (int ii = 1; ii < avatars.Length; ++ii)
			{
				IAvatar avatar = avatars[ii];

				// Shifts the centre 0.55 toward the opponent. Example: an opponent 1.7 away is
				// 1.15 from the centre, and 1.3225 <= 1.44, so it is in range. The reach along
				// that line is therefore 1.75.
				Vector3 catcherRadiusCenter = catcher.Position + (avatar.Position - catcher.Position).NormalizedSafe() * 0.55f;

				float distance = (avatar.Position - catcherRadiusCenter).sqrMagnitude;

				if (distance <= c_PinkGangDribbleSqrRadius)
				{
					bool toStun = true;

					// The cone test rejects opponents behind the dribbler (negative dot) and
					// opponents at 30 degrees or more. catcherDirection is 1.4 times Forward, so
					// it points along Forward.
					if (!c_Consider360)
					{
						Vector3 catchedAvatarDirection = avatar.Position - catcher.Position;

						Vector3 forwardPoint1 = catcher.Position + catcher.Forward;
						Vector3 forwardPoint2 = catcher.Position - catcher.Forward * 0.4f;

						Vector3 catcherDirection = forwardPoint1 - forwardPoint2;

						float angle = Mathf.Abs(Vector3.Angle(catchedAvatarDirection, catcherDirection));

						float dot = Vector3.Dot(catchedAvatarDirection.NormalizedSafe(), catcher.Forward);

						if (dot < 0.0f || angle >= c_PinkGangDribbleAngle)
						{
							toStun = false;
						}
					}

					if (toStun)
					{
						// An opponent in range that is tackling turns the result into a dodge.
						if (avatar.IsTackling())
						{
							m_Dodged = true;
						}

						// An already stunned opponent keeps its timer, but it still counts as
						// touched.
						if (!m_StunnedAvatars.ContainsKey(avatar))
						{
							avatar.Curtsy();
							m_StunnedAvatars.Add(avatar, c_PinkGangDribbleStunDuration);
						}

						m_HasTouched = true;
					}
				}
			}

		}

		private void SpecialSkillIncrease(IAvatar catcher)
		{
			
			// Nothing is sent when no opponent was in range.
			if (m_HasTouched)
			{
				if (m_Dodged)
				{
					m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_Dodge, catcher);
					m_ActionResult.Event.Action = MelvoNia.Constants.Game.EAction.DodgeTackle;
				}
				else
				{
					m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_Dribble, catcher);
					m_ActionResult.Event.Action = MelvoNia.Constants.Game.EAction.Dribble;
				}

				m_ActionResult.Event.Value = ActionResultEvent.EValue.Success;
				m_ActionResult.Event.Avatar = catcher;

				m_ActionResult.NotifyObserversOnEvent();
			}
			

			// Cleared whether or not a result was sent.
			m_Dodged = false;
			m_HasTouched = false;
		}
		#endregion Private Methods

		#region IObjectObserver methods

		public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{

		}

		public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{

		}

		public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.RegisterToEvent(this, ProceedControllerChange);
		}

		public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.UnregisterFromEvent(this, ProceedControllerChange);
		}

		private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
		{
			switch (evt.m_Action)
			{
				case AvatarActionEvent.EValue.Dribble:
					if (evt.m_AvatarCaller.GetDribble() == MelvoNia.Constants.Game.ETeam.PinkGang)
					{
						switch (evt.m_Time)
						{
							case AvatarActionEvent.ETime.Start:
								m_Dodged = m_HasTouched = false;
								break;

							case AvatarActionEvent.ETime.Event:
								ProceedDribble(evt.m_AvatarCaller);
								break;

							case AvatarActionEvent.ETime.End:
								SpecialSkillIncrease(evt.m_AvatarCaller);
								break;

						}
					}

					break;

			}

		}


		#endregion IObjectObserver methods
	}
}
