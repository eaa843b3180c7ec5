/*
 * Runs the IntentionalFoolers special skill: between the Start and End events of a special skill
 * whose caller reports IntentionalFoolers, that caller knocks down opponents that come near its
 * front and slides them along a fall direction. The constructor subscribes to every avatar's
 * action events and seeds a falling flag and fall direction for each. Each UpdateRule first tests
 * the opponents against the current fooler, then moves every avatar marked as falling while it is
 * still falling and projectable, and finally copies the new flags back.
 */
using JalbeVio.Graphics;
using Metegol.Avatar;
using Metegol.Observation;
using Metegol.Team;
using MelvoNia.Constants;
using Sports.Observation;
using UnityEngine;
using System.Collections.Generic;
using JalbeVio.FSM;
using Metegol.Ball;
using JalbeVio;

namespace Metegol.Rules
{
    public class IntentionalFoolersSpecialSkillRule : Ruler , IObjectObserver< AvatarActionEvent >
    {
		/// <summary>
		/// Slide speed in world units per second for a projected avatar.
		/// </summary>
		private const float c_ProjectionSpeed = 5f;
		/// <summary>
		/// Compared squared, so opponents within 2 units of the fooler (squared distance 4) are in
		/// reach.
		/// </summary>
		private const float c_ProjectionRadius = 2f;
		
		/// <summary>
		/// Avatars whose slide is still running, keyed by the avatars the constructor saw.
		/// </summary>
		private Dictionary <IAvatar, bool> m_Falling;
		private Dictionary <IAvatar, Vector3> m_FallDirection;
		/// <summary>
		/// Flags computed while m_Falling is iterated, copied back after the loop.
		/// </summary>
		private Dictionary <IAvatar, bool> m_NextFalling;
		
		/// <summary>
		/// Avatar whose skill is active; null outside a Start/End pair.
		/// </summary>
		private IAvatar m_Fooler;
		
		public IntentionalFoolersSpecialSkillRule(DataTable dataTable) : base(dataTable)
		{
			m_Falling = new Dictionary <IAvatar, bool>();
			m_NextFalling= new Dictionary <IAvatar, bool>();
			m_FallDirection= new Dictionary <IAvatar, Vector3>();
			foreach(IAvatar avatar in m_DataTable.Avatars)
			{
				avatar.AddAvatarActionObserver(this);
				m_Falling[avatar] = false;
				// This is the fall direction an avatar keeps until a fall sets it.
				m_FallDirection[avatar] = avatar.Forward;
			}
		}
		
        public override void UpdateRule()
        {
			if (m_Fooler!=null)
			{
				IAvatar[] opponents = m_Fooler.Team.OpponentTeam.Avatars;
				
				for(int i = 0; i < opponents.Length ; i++)
				{
					IAvatar avatar = opponents[i];
					float distance = (avatar.Position-m_Fooler.Position).sqrMagnitude;
					if (distance<=c_ProjectionRadius*c_ProjectionRadius)
					{
						Vector3 dir = (avatar.Position - m_Fooler.Position).NormalizedSafe();
						// Only opponents in the half-space the fooler faces (dot ≥ 0) fall; the
						// test repeats every update, so an opponent that stays in range is hit
						// again each frame.
						if ( Vector3.Dot( m_Fooler.Forward, dir ) >= 0f )
						{
							m_Falling[avatar] = true;
							// A tackling opponent falls backwards along its own facing.
							if (avatar.IsTackling())
							{	
								avatar.FallOnContact(-avatar.Forward);
								m_FallDirection[avatar] = -avatar.Forward;
							}
							else
							{
								// Otherwise it falls forward when the fooler is behind it (dot ≥
								// 0) and backward when the fooler is in front, so either way it is
								// pushed away from the fooler.
								float dot = Vector3.Dot ((avatar.Position - m_Fooler.Position).NormalizedSafe(),avatar.Forward);
								if (dot>=0)
								{
									avatar.FallOnContact(avatar.Forward);
									m_FallDirection[avatar] = avatar.Forward;
								}
								else
								{
									avatar.FallOnContact(-avatar.Forward);
									m_FallDirection[avatar] = -avatar.Forward;
								}
							}
						}
					}
				}
			}
			foreach (IAvatar avatar in m_Falling.Keys)
			{
				if (m_Falling[avatar])
				{
					// The slide lasts only while the avatar is both falling and projectable; the
					// first update where either is false ends it.
					bool down = avatar.IsFalling() && avatar.IsProjectable();
					if (down)
					{
						// Moves c_ProjectionSpeed * deltaTime per frame, e.g. 5 * 0.02 = 0.1 units
						// at 50 fps.
						avatar.Transform.position = avatar.Transform.position + m_FallDirection[avatar] * c_ProjectionSpeed * Time.deltaTime;
					}
					m_NextFalling[avatar] = down;
				}
			}
			// Applying the buffered flags after the first loop avoids writing to m_Falling while
			// its Keys are enumerated, which can invalidate the enumerator.
			foreach (IAvatar avatar in m_NextFalling.Keys)
			{
				m_Falling[avatar] = m_NextFalling[avatar];
			}
			m_NextFalling.Clear();
        }
		
		public override void ApplyRule()
		{
		}
		private void ProceedEvent(IAvatar foolers, IAvatar faller)
		{
			IAvatar avatar = faller;
			{
				if (avatar.IsTackling())
				{
					avatar.FallOnContact(-avatar.Forward);
				}
				else
				{
					float dot = Vector3.Dot ((avatar.Position - foolers.Position).NormalizedSafe(),avatar.Forward);
					if (dot>=0)
					{
						avatar.FallOnContact(avatar.Forward);
						m_FallDirection[avatar] = avatar.Forward;
					}
					else
					{
						avatar.FallOnContact(-avatar.Forward);
						m_FallDirection[avatar] = -avatar.Forward;
					}
				}
				m_Falling[avatar] = true;
			}
		}
		
		private void ProceedStartEvent(IAvatar fooler)
		{
			m_Fooler = fooler;
		}
		
		private void ProceedEndEvent(IAvatar fooler)
		{
			// An End from a different avatar leaves the current fooler in place.
			if (fooler==m_Fooler)
			{
				m_Fooler = null;
			}
		}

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
			switch(evt.m_Action)
			{
			case AvatarActionEvent.EValue.SpecialSkill:
				{
					// Start and End of the same skill bracket the period in which UpdateRule
					// knocks opponents down.
					if ( evt.m_AvatarCaller.SpecialSkillAvailable()==MelvoNia.Constants.Game.ETeam.IntentionalFoolers)
					{
						if (evt.m_Time == AvatarActionEvent.ETime.Start)
						{
							ProceedStartEvent(evt.m_AvatarCaller);
						}
						if (evt.m_Time == AvatarActionEvent.ETime.End)
						{
							ProceedEndEvent(evt.m_AvatarCaller);
						}
					}
					break;
				}
			default:
				break;
			}	
		}
    }
}
