/*
 * Turns a human player's stick and button input into offensive actions for the controlled avatar
 * (m_Controllable): aiming, dribbling and gauge-based passing. Holding button A fills a timer that
 * Pass(bool,bool) turns into a gauge percentage. Each held call retargets through PreparePass and
 * GetAvatarPassToInDirection, and the pass is thrown on release or automatically once the gauge is
 * full. The same targeting aims the avatar in MoveAxis and picks where an incoming ball goes next
 * in ReceivePass. RestrictToContext starts a free-kick countdown that Update turns into an
 * automatic short pass unless button A is pressed first.
 */
using System.Collections.Generic;
using UnityEngine;
using PassToTen;
using PassToTen.Avatar;
using PassToTen.Team;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;
using MelvoNia.HumanPlayer;

namespace PassToTen.HumanPlayer {
	public class OffensiveController : BaseController
	{
		/// <summary>
		/// Seconds the pass button has been held while the gauge belongs to the pass; divided by
		/// c_MaxGaugeTimeForPass to give the gauge percentage, and reset to zero by Pass().
		/// </summary>
		protected float m_GaugeTimer = 0.0f;

		// Useful to release Pass Action when we have already released it once
		protected bool m_NeedToDesarmGaugeShoot = false;
		/// <summary>
		/// Set when the gauge fired the pass at full charge, so the release that follows does not
		/// pass a second time; that release clears it again.
		/// </summary>
		protected bool m_NeedToDesarmGaugePass = false;

		protected bool m_GaugeShootEngaged = false;
		/// <summary>
		/// Becomes true only on a press edge and false on release, so a button that was already
		/// held when input arrived never charges the gauge.
		/// </summary>
		protected bool m_GaugePassEngaged = false;

		// Used to decide what type of the pass should happen
		private EPassType m_PassType;

		/// <summary>
		/// Last target picked while charging; cleared after each pass and used by
		/// GetAvatarPassToInDirection as its last fallback.
		/// </summary>
		private IAvatar m_AvatarSelectedForPass = null;

		/// <summary>
		/// Gauge ownership: the pass charges only while this is None or Pass, and Pass() puts it
		/// back to None.
		/// </summary>
		protected EGaugeUsedBy m_GaugeUsedBy = EGaugeUsedBy.None;

		/// <summary>
		/// Free-kick countdown in seconds; any value at or below zero means no countdown is
		/// running.
		/// </summary>
		private float m_ContextRestrictionTime = -1;

		/// <summary>
		/// Seconds a free kick waits for input before Update passes automatically.
		/// </summary>
		private readonly float c_ContextWaitingTime = 10;
		/// <summary>
		/// Only teammates within this many units can become pass candidates.
		/// </summary>
		private readonly float c_PassDistanceMax = 30.0f;
		private readonly float c_PassDistanceMin = 3.0f;
		/// <summary>
		/// Holding the pass this long in seconds fires it automatically; it is also the 100% point
		/// of the gauge, so holding 0.175 s gives 0.5.
		/// </summary>
		private readonly float c_MaxGaugeTimeForPass = 0.35f;
		private readonly float c_MaxGaugeTimeForShoot = 0.9f;
		/// <summary>
		/// Compared with the dot product of two unit vectors, so it acts as a cosine: 0.5 accepts
		/// teammates up to 60 degrees off the aimed direction. The constructor replaces it with the
		/// PassConeAngle config value.
		/// </summary>
		private readonly float c_PassConeAngle = 0.5f;

		private readonly float c_CenterZoneHorizontal = 0.32f;
		private readonly float c_CenterZoneVertical = 0.15f;
		private readonly float c_CenterSqrMinDistance = 25.0f;
		/// <summary>
		/// When true, the best-aligned teammate outside the cone is remembered as a fallback
		/// target.
		/// </summary>
		private readonly bool  c_Consider360 = true;

		public OffensiveController( HumanPlayer<IAvatar, ITeam> humanPlayer ) : base(humanPlayer) {
			JalbeVio.ConfigFile configFile = JalbeVio.Singleton<JalbeVio.ConfigManager>.Instance.GetConfigFile(EConfigFile.Game) as JalbeVio.ConfigFile;
			c_PassConeAngle = configFile.GetPropertyAsFloat("PassConeAngle");
		}
//end OffensiveController()

		public override void Update() {
			base.Update();
			// Counts down only while a free-kick restriction is active; the value crosses zero
			// once, so the automatic pass fires a single time.
			if(m_ContextRestrictionTime > 0) {
				m_ContextRestrictionTime -= Time.deltaTime;
				if(m_ContextRestrictionTime <= 0 && m_Controllable != null) {
					// Target is the teammate nearest to a point 5 units ahead of the controlled
					// avatar, first leaving goalkeepers out; the second search lets them in.
					IAvatar avatarPassTo = GetClosestAvatarInFrontOfControllable(5.0f, false);
					if(avatarPassTo == null) {
						avatarPassTo = GetClosestAvatarInFrontOfControllable(5.0f, true);
					}// So that the ball won't pass to people in other side of the field when nobody is directly at sight
					// Uses a low gauge value of 0.1 and the Normal type; the target is passed by
					// ref, so the avatar may replace it.
					m_Controllable.PreparePass(ref avatarPassTo, 0.1f, EPassType.Normal);
					m_Controllable.Pass();
				}
			}
		}
//end Update()

		public override void RestrictToContext(HumanPlayer.EContext context)
		{
			base.RestrictToContext(context);
			// Contexts not listed here leave any running countdown untouched.
			switch(context)
			{
			case HumanPlayer.EContext.KickOff:
			case HumanPlayer.EContext.ReceivePass:
			case HumanPlayer.EContext.FreeKickWait:
			case HumanPlayer.EContext.NoInput:
			case HumanPlayer.EContext.AllInput:
				m_ContextRestrictionTime = -1;
				break;
			case HumanPlayer.EContext.FreeKick:
				// Starts the countdown that Update turns into an automatic pass.
				m_ContextRestrictionTime = c_ContextWaitingTime;
				break;
			}
		}
//end RestrictToContext()

		public override void MoveAxis( Vector3 axis)
		{
			if(IsControllerValid() == false) {
				return;
			}// end if
			base.MoveAxis(axis);
			m_Controllable.Vehicle.LookEnabled = false; // To avoid any bugs with the blender while shooting and running in a center line
			// The stick aims only when moving is forbidden but turning is allowed: the avatar then
			// faces the teammate a pass in the stick direction would pick, otherwise looking stays
			// disabled.
			if(CanDo(HumanPlayer.ECommand.Move) == false && CanDo(HumanPlayer.ECommand.Orient)) {
				IAvatar avatarPassTo = PossiblePassTarget(m_Controllable);
				if (avatarPassTo != null) {
					m_Controllable.Vehicle.LookEnabled = true;
					m_Controllable.Vehicle.LookDir = (avatarPassTo.Position - m_Controllable.Position).NormalizedSafe();
				}
			}//end if
			// Each stick change steers a dribble that is already running.
			if(Controllable.IsDribbling())
				Controllable.Dribble(axis.NormalizedSafe());
		}
//end MoveAxis()

		public override void ButtonA( bool pressed, bool transit ) {
			if(IsControllerValid() == false) {
				return;
			}// end if
			if(CanDo(HumanPlayer.ECommand.Pass) == false) {
				return;
			}
			// A fresh press during a free kick cancels the automatic pass, so the player's own
			// pass takes over.
			if(m_ContextRestrictionTime > 0 && pressed && transit) {
				m_ContextRestrictionTime = -1;
			}
			Pass(pressed,transit);
		}
//end ButtonA()

		public override void ButtonB( bool pressed, bool transit ) {
			if(IsControllerValid() == false) {
				return;
			}// end if
			if(CanDo(HumanPlayer.ECommand.Shoot) == false) {
				return;
			}
		}
//end ButtonB()

		public override void ButtonX( bool pressed, bool transit ) {
			if(IsControllerValid() == false) {
				return;
			}// end if
			if(CanDo(HumanPlayer.ECommand.Dribble) == false) {
				return;
			}
			// Only the press edge starts a dribble, aimed along the last stick direction.
			if(pressed && transit) {
				m_Controllable.Dribble(m_LastAxis.NormalizedSafe());
			}// end if
		}
//end ButtonX()

		public IAvatar PossiblePassTarget(IAvatar passer)
		{
			// Below this tiny deflection the stick counts as centered and no target is returned;
			// the 0.75 gauge leans the choice toward the farther teammates in range.
			if(m_LastAxis.sqrMagnitude > 0.0001f)
			{
				return GetAvatarPassToInDirection(passer,m_LastAxis.NormalizedSafe(), 0.75f);
			}
			return null;
		}

		private void Pass(bool pressed, bool transit) {
		if(pressed && m_GaugePassEngaged == false) {
				if(transit == true) {
					m_GaugePassEngaged = true;
				}// end if
			} else if(!pressed) {
				m_GaugePassEngaged = false;
			}// end if

			// In the receive-pass context a press edge chooses the next target for the incoming
			// ball and is consumed here.
			if(ReceivePass(pressed,transit))
				return;

			// Charging runs while the button is held, the gauge is engaged and it has not fired
			// yet; every call retargets, so the chosen teammate follows both the stick and the
			// gauge.
			if(m_Controllable != null && pressed == true && m_GaugePassEngaged == true && m_NeedToDesarmGaugePass == false) {
				if(m_GaugeUsedBy == EGaugeUsedBy.None || m_GaugeUsedBy == EGaugeUsedBy.Pass) {
					m_GaugeUsedBy = EGaugeUsedBy.Pass;
					// Each call while held adds Time.deltaTime, so the gauge grows with the frames
					// the button stays down.
					m_GaugeTimer += Time.deltaTime;

					UpdatePassType();
					PreparePass();

					// Example: once 0.35 s has been held, the pass fires without waiting for
					// release, and the disarm flag swallows the release that follows.
					if(m_GaugeTimer >= c_MaxGaugeTimeForPass) {
						Pass();
						m_NeedToDesarmGaugePass = true;
					}//end if
				}// end if
			}//end if

			// Release edge: a tap or a partial hold passes here.
			if(pressed == false && transit == true) {
				if(m_NeedToDesarmGaugePass == false) {
					Pass();
				}//end if
				m_NeedToDesarmGaugePass = false;
			}// end if
		}
//end Pass()

		private void Pass() {
			if(m_Controllable != null) {
				m_Controllable.Pass();
			}// end if
			// Resets every gauge field, so the next press starts from zero with a Normal pass
			// type.
			m_GaugeTimer = 0.0f;
			m_AvatarSelectedForPass = null;
			m_GaugeUsedBy = EGaugeUsedBy.None;
			m_PassType = EPassType.Normal;

			// Annouce the Jogo has started!!!
			JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance.ForceSendEvent(EEvent.BallInPlay);
		}
//end Pass()

		private IAvatar GetAvatarPassToInDirection( IAvatar passer, Vector3 direction, float gaugePercentage )
		{
			// Picks a teammate of passer inside a cone around direction, skipping teammates that
			// are tackling, turning back, falling, acting, vanished or stunned. Each candidate's
			// distance is scaled to 0..1 between the nearest and farthest candidate, and the one
			// closest to gaugePercentage wins, so a low gauge favors near teammates and a high
			// gauge far ones. With no candidate, the best-aligned teammate outside the cone is
			// used, then m_AvatarSelectedForPass.
			int i;
			float minDistance = -1.0f;
			float maxDistance = -1.0f;
			float tmpCloserAngle = -1.0f;
			float maxDeviation = -1.0f;
			IAvatar avatarPass = null;
			IAvatar avatarWithCloserAngle = null;
			IAvatar[] avatars = passer.Team.Avatars;
			List<IAvatar> candidates = new List<IAvatar>();
			List<float> dotValues = new List<float>();
			List<float> distances = new List<float>();
			// A near-zero direction falls back to the passer's facing.
			if(direction.sqrMagnitude < 0.01f) {
				direction = passer.Forward;
			}// end if
			direction = direction.NormalizedSafe();
			
			float minDistanceDynamic = 5.0f;
            // Retries while no target, or only a goalkeeper, was found, lowering the minimum
            // distance each time: the passes run with 3, then 1, then -1 (no minimum), and the
            // break below ends the loop after the -1 pass.
            while(( avatarPass == null || avatarPass.IsGoalKeeper() == true ) && minDistanceDynamic >= 1.0f)
            {
                minDistanceDynamic -= 2.0f;
				foreach( IAvatar avatar in avatars ) {
					if( avatar == passer || avatar.IsTackling() || avatar.IsTurningBack() || avatar.IsFalling() || avatar.IsPerformingAction() || avatar.IsVanished() || avatar.IsStunned() )
					{
						continue;
					}
					Vector3 offset = avatar.Position - passer.Position;
					float distance = offset.magnitude;
					if( distance > 0.0001f )
						offset = offset.NormalizedSafe();
					float dot = Vector3.Dot(direction,offset);
					// Candidate test: inside the cone (dot at least c_PassConeAngle) and between
					// the current minimum distance and c_PassDistanceMax.
					if(dot >= c_PassConeAngle && distance <= c_PassDistanceMax && distance >= minDistanceDynamic) {
						dotValues.Add(dot);
						distances.Add(distance);
						candidates.Add(avatar);
						if(minDistance < 0.0f || minDistance > distance)
							minDistance = distance;
						if(maxDistance < 0.0f || maxDistance < distance)
							maxDistance = distance;
					} else {//end if
						if(c_Consider360 == true && maxDeviation < dot) {
							maxDeviation = dot;
							avatarWithCloserAngle = avatar;
						}//end if
					}//end else
				}// end foreach
				// Scoring needs at least two candidates at different distances, otherwise the
				// normalization below would divide by zero.
				if(candidates.Count > 1 && (maxDistance - minDistance) > 0.0001f) {
					IAvatar candidate = null;
					float normalizedDistance = 0.0f;
					float dot = 0.0f;
					float gaugeDistance = 0.0f;
					float minGauge = -1.0f;
					for(i=0; i< candidates.Count; i++) {
						candidate = candidates[i];
						// Scoring never picks a goalkeeper; if every candidate is a keeper, this
						// loop leaves avatarPass unchanged.
						if(candidate.IsGoalKeeper() == true) {
							continue;
						}// end if
						normalizedDistance = distances[i];
						normalizedDistance -= minDistance;
						// Example: candidates at 5 and 25 units with gauge 0.75 normalize to 0 and
						// 1 and score 0.75 and 0.25, so the farther teammate wins.
						normalizedDistance /= maxDistance - minDistance;
						gaugeDistance = Mathf.Abs(normalizedDistance - gaugePercentage);
						dot = dotValues[i];
						// Teammates well inside the aim get their score scaled by 0.85*(2-dot):
						// 0.85 at dot 1 and about 0.98 just above 0.85, so good alignment decides
						// near-ties.
						if(dot > 0.85f) {
							gaugeDistance *= 0.85f * (2 - dot);
						}//end if
						if(minGauge < 0.0f || gaugeDistance < minGauge) {
							minGauge = gaugeDistance;
							avatarPass = candidate;
						}
					}//end for
				}else {
					// A single candidate is taken as it is, goalkeeper or not; the outer loop then
					// retries if it is a keeper.
					if(candidates.Count > 0) {
						avatarPass = candidates[0];
					} else {
						if(c_Consider360 == true) {
							avatarPass = avatarWithCloserAngle;
							if(avatarPass == null) {
								JalbeVio.Logger.Log("Error","OffensiveController.GetAvatarPassToInDirection: avatarPassTo == null");
								// Falls back to the target picked on an earlier charging frame,
								// which may itself be null.
								avatarPass = m_AvatarSelectedForPass;
							}// end if
						}//end if
					}//end else
				}//end else
                if (minDistanceDynamic <= 0)
                {
                    break;
                }

            }

			return avatarPass;
		}
//end GetAvatarPassToInDirection()

		private IAvatar GetClosestAvatarInFrontOfControllable( float distanceFromControllable, bool considerGoalKeeper ) {
			// Reference point lies distanceFromControllable units along the controlled avatar's
			// facing; the teammate nearest to it is returned, or null when every teammate is
			// excluded.
			Vector3 targetPos = (m_Controllable.Position + (m_Controllable.Forward * distanceFromControllable));
			IAvatar closestAvatar = null;
			float minDistance = -1;
			float distance = -1;
			foreach(IAvatar avatar in m_Controllable.Team.Avatars) {
				if(avatar == m_Controllable) {
					continue;
				}// end if
				if(avatar.IsGoalKeeper() == true && considerGoalKeeper == false) {
					continue;
				}// end if
				if(avatar.IsPerformingAction()) {
					continue;
				}// end if
				distance = (avatar.Position - targetPos).magnitude;
				if(minDistance < 0 || distance < minDistance) {
					closestAvatar = avatar;
					minDistance = distance;
				}
			}// end foreach
			return closestAvatar;
		}
//end GetClosestAvatarInFrontOfControllable()

		private bool ReceivePass( bool pressed, bool transit ) {
			// Only a press edge in the ReceivePass context is handled; returning true makes Pass
			// skip charging even when the AI is in neither receive state.
			if(m_RestrictionContext == HumanPlayer.EContext.ReceivePass && pressed && transit) {
				PassToTen.Ai.Avatar.ReceivePass state = m_Controllable.AiBrain.CurrentState as PassToTen.Ai.Avatar.ReceivePass;
				PassToTen.Ai.Avatar.ReceiveCenter stateCenter = m_Controllable.AiBrain.CurrentState as PassToTen.Ai.Avatar.ReceiveCenter;
				// The stick direction, or the facing when the stick is centered, picks where the
				// incoming ball goes next, using the same 0.75 gauge as PossiblePassTarget.
				if(state != null || stateCenter != null) {
					Vector3 direction = m_LastAxis;
					if(direction.sqrMagnitude < 0.0001f) {
						direction = m_Controllable.Forward;
					} else {
						direction = direction.NormalizedSafe();
					}//end if
					IAvatar passDestination = GetAvatarPassToInDirection(m_Controllable,direction,0.75f);
					if(state != null) {
						state.ChoosePass(passDestination);
					} else if(stateCenter != null) {
						stateCenter.ChoosePass(passDestination);
					}//end else
				}//end if
				return true;
			}//end if
			return false;
		}
//end ReceivePass()

		private void UpdatePassType() {
			float passPercentage = 0;

			// Example: holding 0.2 s gives 0.2/0.35 ≈ 0.57, which is past 0.5, so the pass becomes
			// Center; the type never returns to Normal during the same hold, and only Pass()
			// resets it.
			passPercentage = m_GaugeTimer / c_MaxGaugeTimeForPass;

			// PassTypes
			if(passPercentage > 0.5f) {
				m_PassType = EPassType.Center;
			}
		}
//end UpdatePassType()

		private void PreparePass()
		{
			bool prepare = true;
			float passPercentage = m_GaugeTimer / c_MaxGaugeTimeForPass;
			// The special-skill pass is used only when the avatar has the pass skill, the team has
			// skills enabled and a target was found; otherwise the ordinary pass is prepared.
			bool specialSkillAvailable = m_Controllable.HasSpecialSkill(EAction.Pass) && m_Controllable.Team.SpecialSkillEnabled;

			Vector3 direction = m_LastAxis;
			if(direction.sqrMagnitude < 0.0001f)
			{
				direction = m_Controllable.Forward;
			}
			else
			{
				direction = direction.NormalizedSafe();
			}
			m_AvatarSelectedForPass = GetAvatarPassToInDirection(m_Controllable, direction, passPercentage);

			if(specialSkillAvailable == true && m_AvatarSelectedForPass != null)
			{
				m_Controllable.PrepareSpecialSkillPass(m_AvatarSelectedForPass, passPercentage, false);
				prepare = false;
			}
			if(prepare)
			{
				// The target is passed by ref, so the avatar's PreparePass may replace the
				// selected target.
				m_Controllable.PreparePass(ref m_AvatarSelectedForPass, passPercentage, m_PassType);
			}

		}
//end PreparePass()

		private IAvatar GetPassTarget(Vector3 direction, float gaugePercentage)
		{
			return GetAvatarPassToInDirection(m_Controllable, direction, gaugePercentage);
		}
//end GetPassTarget()

	}
}
