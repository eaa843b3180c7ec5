/*
 * Runs a per-frame contact rule for a ball game. UpdateRule sorts avatars into tacklers and tackle
 * targets, and ApplyRule then tests each tackler–target pair for contact, decides fouls and falls,
 * and lets a tackler take the ball from its holder. The tackler and target arrays are sized once
 * in Initialize and refilled every update, with counters marking how many entries are valid, so
 * ApplyRule relies on UpdateRule having run first in the same frame. Fouls are sent through the
 * notifier manager and to action-result observers, and each team is registered as one of those
 * observers.
 */
using System;
using System.Collections;

using UnityEngine;

using Sports.Observation;
using PassToTen.Observation;
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Layer;
using PassToTen.Avatar;
using PassToTen.Ball;
using PassToTen.Team;
using JalbeVio;

namespace PassToTen.Rules{
	public class ContactRule : Ruler {
		public ContactRule(DataTable dataTable) : base(dataTable) {
			m_DataTable = dataTable;
		}

		public override void Initialize() {
			base.Initialize();

			m_Avatars = m_DataTable.Avatars;
			// Each avatar goes into at most one of the two arrays per update, so neither counter
			// can pass the avatar count.
			m_Tacklers = new IAvatar[m_Avatars.Length];
			m_Tackleds = new IAvatar[m_Avatars.Length];
			m_Ball = m_DataTable.Ball;
			m_NotifierManager = Singleton<NotifierManager>.Instance;

			if(DebugComponent_Actor.DebugTackle) {
				m_DebugTackleObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
				m_DebugTackleObject.transform.localScale = new Vector3(m_Ball.Radius, m_Ball.Radius, m_Ball.Radius);
			}

			m_ActionResult = new ActionResultObservable();

			foreach (ITeam team in m_DataTable.Teams) {
				AddActionResultObserver (team);
			}
		}

		public override void Shutdown() {
			base.Shutdown();
		}

		public override void UpdateRule() {
			SelectTacklers();
		}

		public override void ApplyRule() {
			ManageFoulAndFall();
			ManageTackleBallCatch();
		}

		public void AddActionResultObserver(IObjectObserver<ActionResultEvent> actionResultObserver) {
			m_ActionResult.AddObserver(actionResultObserver);
		}

		private void SelectTacklers() {
			m_TacklerCount = 0;
			m_TackledCount = 0;

			for(int i = 0; i < m_Avatars.Length; ++i) {
				IAvatar avatar = m_Avatars[i];
				// An avatar that fouled stays out of both lists until its tackle ends. It is then
				// removed from the table and is sorted again from the next update.
				if(m_AfterTackle.ContainsKey(avatar)) {
					if(!avatar.IsTackling()) {
						m_AfterTackle.Remove(avatar);
					}
				}
				else {
					if(avatar.IsTackling()) {
						// A tackling avatar whose tackle is not dangerous is neither a tackler nor
						// a target. An avatar controlling the ball is also treated as a tackler.
						if(avatar.IsTackleDangerous()) {
							m_Tacklers[m_TacklerCount++] = avatar;
						}
					}
					else if(avatar.IsControllingBall()) {
						m_Tacklers[m_TacklerCount++] = avatar;
					}
					else if(IsTacklable(avatar)) {
						m_Tackleds[m_TackledCount++] = avatar;
					}
				}
			}
		}

		private void NotifyFoul(IAvatar tackler, IAvatar tackled) {
			Logger.LogWithContext("Foul", "NotifyFoul - tackler", tackler.GameObject);
			Logger.LogWithContext("Foul", "NotifyFoul - tackled", tackled.GameObject);
			object[] infos = {tackler, tackled, tackled.Position};
			Singleton<NotifierManager>.Instance.SendEvent(EEvent.Foul, infos);

			m_ActionResult.Event.Action = EAction.MakeFoul;
			m_ActionResult.Event.Value = ActionResultEvent.EValue.Success;
			m_ActionResult.Event.Avatar = tackler;
			m_ActionResult.NotifyObserversOnEvent();
		}

		private void ManageFoulAndFall() {
			// Every tackler is tested against every target, so one tackler can knock down several
			// avatars in a frame, teammates included.
			for(int tacklerIt = 0; tacklerIt < m_TacklerCount; ++tacklerIt) {
				for(int tackledIt = 0; tackledIt < m_TackledCount; ++tackledIt) {
					IAvatar tackler = m_Tacklers[tacklerIt];
					IAvatar tackled = m_Tackleds[tackledIt];
					if(IsTackled(tackler, tackled)) {
						m_NotifierManager.SendEvent(EEvent.Stats_Tackle, tackler, tackled);

						// A foul always makes the target fall. A contact that is not a foul causes
						// a fall only by chance.
						if(FoulOnTackle(tackler, tackled)) {
							m_AfterTackle[tackler] = tackled;
							Fall(tackled);
						}
						else if(ShouldFall(tackler, tackled)) {
							Fall(tackled);
						}
					}
				}
			}
		}

		private bool AreCloseEnough(IAvatar tackler, IAvatar tackled, ref Vector3 tackledDir) {
			// The contact radius scales with frame time relative to 0.016 s. For example, at 0.032
			// s the radius becomes 0.8, and its square, 0.64, is compared against the squared
			// horizontal distance.
			float rateFactor = Time.smoothDeltaTime / 0.016f;
			float close = c_MaxContactDistance * rateFactor;
			close *= close;

			tackledDir = tackled.Position - tackler.Position;
			tackledDir.y = 0.0f;

			return (tackledDir.sqrMagnitude < close);
		}

		private bool AreInSameDirection(IAvatar tackler, IAvatar tackled) {
			return (Vector3.Dot(tackler.Forward, tackled.Forward) > 0.0f);
		}

		private bool AreInDifferentTeams(IAvatar tackler, IAvatar tackled) {
			return (tackler.Team.TeamIdentifier != tackled.Team.TeamIdentifier);
		}

		private bool IsDangerous(IAvatar tackler, ref Vector3 tackledDir) {
			tackledDir = tackledDir.NormalizedSafe();
			// A dot product above 0.8 means the target lies within about 37 degrees of the
			// tackler's forward direction.
			return (Vector3.Dot(tackler.Forward, tackledDir) > 0.8f);
		}

		private bool IsTacklable(IAvatar tackled) {
			if(tackled.IsFalling()) {
				return false;
			}

			if(tackled.IsDribbleInvincible())
				return false;

			return true;
		}

		private bool IsTackled(IAvatar tackler, IAvatar tackled) {
			Vector3 tackledDir = Vector3.zero;
			return (AreCloseEnough(tackler, tackled, ref tackledDir) &&
					IsDangerous(tackler, ref tackledDir));
		}

		private bool FoulOnTackle(IAvatar tackler, IAvatar tackled) {
			return (AreInDifferentTeams(tackler, tackled) &&
					AreInSameDirection(tackler, tackled));
		}

		private bool ShouldFall(IAvatar tackler, IAvatar tackled) {
			// With Cleanliness at 0.7, the target falls only when the random draw exceeds 0.7,
			// which happens about 30% of the time.
			return (UnityEngine.Random.Range(0.0f, 1.0f) > tackler.Stats.Cleanliness);
		}

		private void Fall(IAvatar faller) {
			// The ball velocity is read before the fall and the drop event, so the branches below
			// work from the speed it had before the contact.
			Vector3 ballVelocity = m_Ball.Velocity;
			faller.FallOnContact(faller.Forward);
			m_NotifierManager.SendEvent(EBallEvent.DropFromFall, faller);

			if(m_Ball != null && !m_Ball.RigidBody.isKinematic) {
				// A ball moving faster than 2 units per second is halved. Otherwise, it gets a
				// random push along the faller's forward and right axes, each between 1.5 and 3
				// with a random sign.
				if(ballVelocity.sqrMagnitude > 4.0f) {
					m_Ball.RigidBody.velocity = ballVelocity * 0.5f;
				}
				else {
					ballVelocity = faller.Transform.forward * UnityEngine.Random.Range(0.5f, 1.0f) * (UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f ? -1.0f : 1.0f);
					ballVelocity += faller.Transform.right * UnityEngine.Random.Range(0.5f, 1.0f) * (UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f ? -1.0f : 1.0f);
					m_Ball.RigidBody.velocity = ballVelocity * 3.0f;
				}

				m_Ball.SetLayer(ELayer.BallThrough, 3);
			}
		}

		private void ManageTackleBallCatch() {
			IAvatar ballHolder = m_DataTable.BallHolder;

			for(int i = 0; i < m_TacklerCount; ++i) {
				IAvatar tackler = m_Tacklers[i];

				// A holder of null means the ball is loose, and CanDropBall then allows the catch.
				// The loop does not stop after a catch, so each qualifying tackler sends its own
				// catch event.
				if(tackler != ballHolder &&
				   CanTakeBall(tackler) &&
				   CanDropBall(ballHolder)) {
					CatchBall(tackler);

					if(ballHolder != null) {
						ballHolder.Reset();
					}
				}
			}
		}

		private bool CanTakeBall(IAvatar tackler) {
			// The reference point is the right foot plus the tackle offset plus one ball radius
			// forward.
			Vector3 between = tackler.RightFoot.position;
			between += tackler.GetTacklePositionOffest();
			between += tackler.Forward * m_Ball.Radius;

			Vector3 toBall = m_Ball.Position - between;

			// The direction check is skipped within 0.1 units, where the direction would be
			// unstable. A dot product below 0.2 rejects a ball that is off to the side or behind.
			if(toBall.sqrMagnitude > 0.01f) {
				float angle = Vector3.Dot(toBall.NormalizedSafe(), tackler.Forward);
	
				if(angle < 0.2f)
					return false;
			}

			// The factor equals 1 at 60 frames per second. At 30 frames per second, the catch
			// radius grows to 0.8.
			float rateFactor = Time.smoothDeltaTime * 60.0f;
			float close = c_MinCatchDistance * rateFactor;
			close *= close;
	
			return (toBall.sqrMagnitude < close);
		}

		private bool CanDropBall(IAvatar ballHolder) {
			if(ballHolder != null) {
				// The holder keeps the ball while invincibly dribbling, while holding it in hand,
				// or while a special skill is active.
				if(ballHolder.IsDribbling() && ballHolder.IsDribbleInvincible())
					return false;

				if(ballHolder.HasBallInHands())
					return false;

				if(ballHolder.SpecialSkillActive())
					return false;
			}

			return true;
		}

		private void CatchBall(IAvatar catcher) {
			m_NotifierManager.SendEvent(EBallEvent.CatchFromTackle, new object[] { catcher });
		}

		private const float c_MaxContactDistance = 0.4f;
		private const float c_MinCatchDistance = 0.4f;

		private IAvatar[] m_Avatars;
		private IAvatar[] m_Tacklers;
		private IAvatar[] m_Tackleds;
		private IBall m_Ball;
		/// <summary>
		/// Keys are avatars that fouled, and each value is the avatar they fouled.
		/// </summary>
		private Hashtable m_AfterTackle = new Hashtable();

		private int m_TacklerCount;
		private int m_TackledCount;

		private GameObject m_DebugTackleObject;
		private NotifierManager m_NotifierManager;

		//OBSERVERS
		private ActionResultObservable m_ActionResult;   
	}
}
