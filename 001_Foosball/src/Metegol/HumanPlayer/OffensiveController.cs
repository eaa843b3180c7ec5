/*
 * Turns a human player's pad input into attacking actions for the controlled avatar: passes,
 * shots, dribbles and facing. Buttons A and B charge gauges. While a button is held, the shared
 * m_GaugeTimer grows each call and the action is prepared with the gauge fraction. The action
 * fires on release, or by itself once the gauge is full; a desarm flag then swallows the release
 * that follows. m_GaugeUsedBy lets only one action own the timer at a time. Pass targets are
 * teammates inside a cone around the stick direction, ranked by how well their relative distance
 * matches the gauge fraction.
 */
using UnityEngine;
using System.Collections.Generic;
using Metegol.Avatar;
using static Metegol.HumanPlayer.HumanPlayer;
using MelvoNia.HumanPlayer;
using Metegol.Ai.Avatar;

using JalbeVio;

namespace Metegol.HumanPlayer
{
	public class OffensiveController : BaseController
	{
		/// <summary>
		/// Teammates farther than this are never pass candidates in GetAvatarPassToInDirection.
		/// </summary>
		private const float c_PassDistanceMax = 30.0f;
		private const float c_PassDistanceMin = 3.0f;
		/// <summary>
		/// Hold time in seconds at which a pass fires by itself; the gauge fraction is m_GaugeTimer
		/// divided by this, so 0.175 s gives 0.5.
		/// </summary>
		private const float c_MaxGaugeTimeForPass = 0.35f;
		/// <summary>
		/// Hold time at which a shot fires by itself; shot power is the timer over this, capped at
		/// 1, so 0.45 s gives 0.5.
		/// </summary>
		private const float c_MaxGaugeTimeForShoot = 0.9f;

		private const float c_CenterZoneHorizontal = 0.45f;
		private const float c_CenterZoneVertical = 0.15f;
		private const float c_CenterSqrMinDistance = 25.0f;

		/// <summary>
		/// Seconds a FreeKick context waits for input before Update passes automatically.
		/// </summary>
		private const float c_ContextWaitingTime = 10.0f;

		/// <summary>
		/// Hold time shared by pass and shoot; Pass() and Shoot() reset it to zero.
		/// </summary>
		protected float m_GaugeTimer;
		/// <summary>
		/// Set when a full gauge has already fired the shot, so the following release does not
		/// shoot again; cleared on release and on a fresh press.
		/// </summary>
		protected bool m_NeedToDesarmGaugeShoot;
		protected bool m_NeedToDesarmGaugePass;
		/// <summary>
		/// Which action currently owns m_GaugeTimer; a charge only proceeds while this is None or
		/// its own value, and it returns to None after firing.
		/// </summary>
		protected BaseController.EGaugeUsedBy m_GaugeUsedBy = BaseController.EGaugeUsedBy.None;
		/// <summary>
		/// Becomes true only on a press edge (pressed with transit), so a button already held down
		/// cannot start charging; cleared on release.
		/// </summary>
		protected bool m_GaugeShootEngaged;
		protected bool m_GaugePassEngaged;

		/// <summary>
		/// Target chosen while a pass charges; cleared after the pass and when a Center pass is
		/// detected.
		/// </summary>
		private IAvatar m_AvatarSelectedForPass;
		/// <summary>
		/// Sideways aim offset handed to PrepareShoot: accumulated from the stick for normal shots,
		/// drawn at random for special-skill shots.
		/// </summary>
		private float m_ShootTargetDelta;


		private enum EPassType
		{
			None = -1,
			Normal = 0,
			Center,
		};

		/// <summary>
		/// When true, a teammate outside the cone with the best alignment is kept as a fallback
		/// target in GetAvatarPassToInDirection.
		/// </summary>
		private bool c_Consider360 = false;
		private OffensiveController.EPassType m_PassType = OffensiveController.EPassType.None;
		/// <summary>
		/// Countdown in seconds toward the automatic free-kick pass; any negative value means no
		/// countdown is running.
		/// </summary>
		private float m_ContextRestrictionTime = -1.0f;
		/// <summary>
		/// Minimum dot product between the aim direction and the unit vector to a teammate. The
		/// default 0.5 allows about 60 degrees on either side, and the constructor can replace it
		/// from config.
		/// </summary>
		private readonly float c_PassConeAngle = 0.5f;

		public OffensiveController(MelvoNia.HumanPlayer.HumanPlayer<IAvatar, Metegol.Team.ITeam> humanPlayer) : base(humanPlayer)
		{
			// PassConeAngle is read from the game config only when both the manager and the file
			// exist; otherwise the default stays.
			ConfigManager configManager = Singleton<ConfigManager>.Instance;
			ConfigFile gameConfigFile;

			if (configManager != null)
			{
				gameConfigFile = configManager.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.Game) as ConfigFile;

				if (gameConfigFile != null)
				{
					c_PassConeAngle = gameConfigFile.GetPropertyAsFloat("PassConeAngle");
				}
			}
			
		}

		public override void Update()
		{
			base.Update();

			// Runs once per countdown: after it crosses zero the time stays non-positive until
			// RestrictToContext or ButtonA sets it again.
			if (m_ContextRestrictionTime > 0.0f)
			{
				m_ContextRestrictionTime -= Time.deltaTime;

				if (m_ContextRestrictionTime <= 0.0f)
				{
					if (m_Controllable != null)
					{
						// Prefers the field teammate nearest a point 5 units ahead, and allows the
						// goalkeeper only when no one else qualifies. The pass is prepared with a
						// small 0.1 gauge and then released at once.
						IAvatar avatarPassTo = GetClosestAvatarInFrontOfControllable(5.0f, false);

						if (avatarPassTo == null)
						{
							avatarPassTo = GetClosestAvatarInFrontOfControllable(5.0f, true);
						}

						m_Controllable.PreparePass(avatarPassTo, 0.1f, false);
						m_Controllable.Pass();
					}
				}
			}
		}

		public override void RestrictToContext(EContext context)
		{
			base.RestrictToContext(context);

			// Only FreeKick starts the countdown; every other listed context cancels a pending
			// automatic pass.
			switch (context)
			{
				case EContext.KickOff:
				case EContext.ReceivePass:
				case EContext.FreeKickWait:
					m_ContextRestrictionTime = -1.0f;
					break;
				case EContext.FreeKick:
					m_ContextRestrictionTime = c_ContextWaitingTime;
					break;
				case EContext.NoInput:
					m_ContextRestrictionTime = -1.0f;
					break;
				case EContext.AllInput:
					m_ContextRestrictionTime = -1.0f;
					break;
			}
		}

		public override void MoveAxis(Vector3 axis)
		{
			if (!IsControllerValid())
			{
				return;
			}

			base.MoveAxis(axis);
			// Facing is switched off on every call and turned back on only in the case below, so
			// the avatar stops looking at a target once its condition no longer holds.
			m_Controllable.Vehicle.LookEnabled = false;

			// When moving is forbidden but turning is allowed, the stick instead turns the avatar
			// toward the teammate it points at.
			if (!CanDo(ECommand.Move) && CanDo(ECommand.Orient))
			{
				IAvatar avatarPassTo = PossiblePassTarget(m_Controllable);

				if (avatarPassTo != null)
				{
					m_Controllable.Vehicle.LookEnabled = true;
					m_Controllable.Vehicle.LookDir = (avatarPassTo.Position - m_Controllable.Position).NormalizedSafe();
				}
			}

			if (Controllable.IsDribbling())
			{
				Controllable.Dribble(axis.NormalizedSafe());
			}
		}

		public override void ButtonA(bool pressed, bool transit)
		{
			if (!IsControllerValid())
			{
				return;
			}

			if (!CanDo(ECommand.Pass))
			{
				return;
			}

			// A fresh press during the free-kick countdown cancels the automatic pass so the
			// player's own pass takes over.
			if (m_ContextRestrictionTime > 0.0f && pressed && transit)
			{
				m_ContextRestrictionTime = -1.0f;
			}

			Pass(pressed, transit);
		}

		public override void ButtonB(bool pressed, bool transit)
		{
			if (!IsControllerValid())
			{
				return;
			}

			if (!CanDo(ECommand.Shoot))
			{
				return;
			}

			Shoot(pressed, transit);
		}

		public override void ButtonX(bool pressed, bool transit)
		{
			if (!IsControllerValid())
			{
				return;
			}

			if (!CanDo(ECommand.Dribble))
			{
				return;
			}

			// Dribbles only on the press edge, in the last stick direction.
			if (pressed && transit)
			{
				m_Controllable.Dribble(m_LastAxis.NormalizedSafe());
			}
		}

		public IAvatar PossiblePassTarget(IAvatar passer)
		{
			IAvatar avatarPassTo = null;

			// A stick deflection of length 0.01 or less counts as neutral and yields no target;
			// otherwise the search uses a fixed 0.75 gauge fraction.
			if (m_LastAxis.sqrMagnitude > 0.0001f)
			{
				avatarPassTo = GetAvatarPassToInDirection(passer, m_LastAxis.NormalizedSafe(), 0.75f);
			}

			return avatarPassTo;
		}

		private void Pass(bool pressed, bool transit)
		{
			// The engaged flag needs a press edge; holding the button keeps it, and releasing
			// clears it.
			if (pressed && !m_GaugePassEngaged)
			{
				if (transit)
				{
					m_GaugePassEngaged = true;
				}
			}
			else if (!pressed) //Remember 'pressed' is already false inside this block
			{
				m_GaugePassEngaged = false;
			}

			// In the ReceivePass context a press picks the onward pass target through the AI state
			// and skips the gauge entirely.
			if (ReceivePass(pressed, transit))
			{
				return;
			}

			// Charging step, run every call while held: advance the timer, refresh the pass type,
			// re-prepare the target. At 0.35 s the pass fires and the desarm flag blocks the
			// release from firing again.
			if (m_Controllable != null && pressed && m_GaugePassEngaged && !m_NeedToDesarmGaugePass)
			{
				if (m_GaugeUsedBy == BaseController.EGaugeUsedBy.None || m_GaugeUsedBy == BaseController.EGaugeUsedBy.Pass)
				{
					m_GaugeUsedBy = BaseController.EGaugeUsedBy.Pass;

					m_GaugeTimer += Time.deltaTime;

					UpdatePassType();

					PreparePass();

					if (m_GaugeTimer >= OffensiveController.c_MaxGaugeTimeForPass)
					{
						Pass();
						m_NeedToDesarmGaugePass = true;
					}
				}
			}

			// Release edge: fires the pass unless the full gauge already fired it, then re-arms
			// for the next press.
			if (!pressed && transit) //Remember 'pressed' is already false inside this block
			{
				if (!m_NeedToDesarmGaugePass)
				{
					Pass();
				}

				m_NeedToDesarmGaugePass = false;
			}
		}

		private void Shoot(bool pressed, bool transit)
		{
			if (pressed && !m_GaugeShootEngaged)
			{
				if (transit)
				{
					m_GaugeShootEngaged = true;
				}
			}
			else if (!pressed) //Remember 'pressed' is already false inside this block
			{
				m_GaugeShootEngaged = false;
			}

			// While receiving a pass, a press tells the current receive state to shoot on arrival
			// instead of charging a shot.
			if (m_RestrictionContext == EContext.ReceivePass && pressed && transit)
			{
			    if(m_Controllable.AiBrain.CurrentState is ReceivePass)
			    {
			        ((ReceivePass)m_Controllable.AiBrain.CurrentState).ChooseShoot();
			    }
                else if(m_Controllable.AiBrain.CurrentState is ReceiveCenter)
                {
                    ((ReceiveCenter)m_Controllable.AiBrain.CurrentState).ChooseShoot();
                }
				
				return;
			}

			// A fresh press re-arms the gauge and recentres the aim before charging starts.
			if (pressed && transit)
			{
				m_NeedToDesarmGaugeShoot = false;
				m_ShootTargetDelta = 0;
			}

			if (m_Controllable != null && pressed && m_GaugeShootEngaged && !m_NeedToDesarmGaugeShoot)
			{
				if (m_GaugeUsedBy == BaseController.EGaugeUsedBy.None || m_GaugeUsedBy == BaseController.EGaugeUsedBy.Shoot)
				{                    
					m_GaugeUsedBy = BaseController.EGaugeUsedBy.Shoot;

					m_GaugeTimer += Time.deltaTime;

                    Vector3 padDirection = m_LastAxis;
                    // A zero stick is left as zero, so the normal aim does not drift.
                    if (padDirection.sqrMagnitude > 0.0f)
                    {
                        padDirection = padDirection.NormalizedSafe();
                    }

				    if (Controllable.Team.SpecialSkillEnabled && Controllable.HasSpecialSkill(MelvoNia.Constants.Game.EAction.Shoot))
				    {
                        ComputeSpecialSkillShootDirection(padDirection);
				    }
				    else
				    {
				        ComputeNormalShootDirection(padDirection);
				    }

					// Power passed on is the gauge fraction capped at 1; the aim offset is
					// recomputed every held call.
					m_Controllable.PrepareShoot(m_ShootTargetDelta, Mathf.Min(m_GaugeTimer / OffensiveController.c_MaxGaugeTimeForShoot, 1.0f));

					if (m_GaugeTimer >= OffensiveController.c_MaxGaugeTimeForShoot)
					{
						Shoot();
						m_NeedToDesarmGaugeShoot = true;
					}
				}
			}

			if (!pressed && transit) //Remember 'pressed' is already false inside this block
			{
				if (!m_NeedToDesarmGaugeShoot)
				{
					Shoot();
				}

				m_NeedToDesarmGaugeShoot = false;
			}
		}

		private void Pass()
		{
			if (m_Controllable != null)
			{
				m_Controllable.Pass();
			}

			m_GaugeTimer = 0.0f;
			m_AvatarSelectedForPass = null;
			m_GaugeUsedBy = BaseController.EGaugeUsedBy.None;
			m_PassType = EPassType.None;

			// Every pass, manual or automatic, broadcasts BallInPlay right away.
			Singleton<NotifierManager>.Instance.ForceSendEvent(MelvoNia.Constants.Event.EEvent.BallInPlay);
		}

		private void Shoot()
		{
			if (m_Controllable != null)
			{
				m_Controllable.Shoot();
			}

			m_GaugeTimer = 0.0f;
			m_GaugeUsedBy = BaseController.EGaugeUsedBy.None;
			m_ShootTargetDelta = 0;
		}

		/// <summary>
		/// Returns Center when the avatar is within 7 units (squared distance 49) of a point on the
		/// ground. That point takes its x from the field's BottomLeftBound and its z from
		/// TopRightCorner; any other position returns Normal.
		/// </summary>
		private OffensiveController.EPassType CheckPassType()
		{
			IAvatar avatar = m_Controllable;
			Metegol.Field.IField field = (m_HumanPlayer.DataTable as DataTable).Field;
			Vector3 cornerCoordinate = field.TopRightCorner.position;
			cornerCoordinate.y = 0.0f;

			Vector3 center = cornerCoordinate;
			center.x = field.BottomLeftBound.x;

			if (avatar.Position.x < 0.0f)
			{
				if ((center - avatar.Position).sqrMagnitude < 49.0f)
				{
                    return OffensiveController.EPassType.Center;
				}
			}
			else
			{
				if ((center - avatar.Position).sqrMagnitude < 49.0f)
				{
				    return OffensiveController.EPassType.Center;
				}
			}
			return OffensiveController.EPassType.Normal;
		}

		/// <summary>
		/// Scans teammates in a cone around the direction and picks one. With several candidates at
		/// different distances, each distance is normalised to 0..1 between the nearest and
		/// farthest, and the candidate closest to gaugePercentage wins. For example, candidates at
		/// 5 and 15 with a gauge of 0.75 score 0.75 and 0.25, so the one at 15 is chosen.
		/// </summary>
		private IAvatar GetAvatarPassToInDirection(IAvatar passer, Vector3 direction, float gaugePercentage)
		{
			int i;
			float minDistance = -1.0f;
			float maxDistance = -1.0f;
			float maxAngleNo360 = -1.0f;
			IAvatar avatarPassTo = null;
			IAvatar avatarPassToNo360 = null;
			IAvatar avatarTemp;
			List<IAvatar> avatarsList = new List<IAvatar>();
			List<float> avatarsListAngle = new List<float>();
			List<float> avatarsListDistance = new List<float>();

			IAvatar[] friendsList = passer.Team.Avatars;

            // A near-zero direction falls back to the passer's facing.
            if (direction.sqrMagnitude < 0.01f)
            {
                direction = passer.Forward;
            }

            direction = direction.NormalizedSafe();

			float checkDistance = 5.0f;

			// The minimum distance steps 3, then 1, then -1, where the last accepts any distance.
			// The loop stops early once a field player (not a goalkeeper) is found, and breaks
			// after the -1 pass.
			while((avatarPassTo == null || avatarPassTo.IsGoalKeeper()) && checkDistance >= 1.0f)
			{
				checkDistance -= 2.0f;

				foreach (IAvatar friend in friendsList)
				{
					// Teammates that are busy, vanished, stunned or the passer itself are never
					// targets.
					if (friend == passer || friend.IsTackling() || friend.IsTurningBack() || friend.IsFalling() ||
                        friend.IsPerformingAction() || friend.IsVanished()  || friend.IsStunned())
					{
						continue;
					}

					float distance;
					Vector3 vectorFriend = friend.Position - passer.Position;
					

					distance = vectorFriend.magnitude;
					if (distance > 0.0001f)
					{
						vectorFriend = vectorFriend.NormalizedSafe();
					}

					float angle = Vector3.Dot(direction, vectorFriend);

					if (angle >= c_PassConeAngle &&
						distance <= OffensiveController.c_PassDistanceMax &&
						distance >= checkDistance)
					{
						avatarsListAngle.Add(angle);
						avatarsListDistance.Add(distance);
						avatarsList.Add(friend);
						if (minDistance < 0 || minDistance > distance)
						{
							minDistance = distance;
						}

						if (maxDistance < 0 || maxDistance < distance)
						{
							maxDistance = distance;
						}
					}	
					else if (c_Consider360 && maxAngleNo360 < angle)
					{
						maxAngleNo360 = angle;
						avatarPassToNo360 = friend;
					}
				}

				if (avatarsList.Count > 1 && maxDistance - minDistance > 0.0001f)
				{
					avatarTemp = null;
					float localFactor = 0.0f;
					float realFactor = 0.0f;
					float epsilon = 0.0f;
					float targetEpsilon = -1.0f;

					for (i = 0; i < avatarsList.Count; i++)
					{
						avatarTemp = avatarsList[i];
						// Goalkeepers never win the ranked choice.
						if (avatarTemp.IsGoalKeeper())
						{
							continue;
						}

						localFactor = avatarsListDistance[i];
						localFactor -= minDistance;
						localFactor /= (maxDistance - minDistance);
						epsilon = Mathf.Abs(localFactor - gaugePercentage);

						realFactor = avatarsListAngle[i];
						// Well-aligned candidates (dot above 0.85) get their error shrunk by
						// 0.85*(2-dot): a dot of 1 scales it by 0.85 and 0.9 by 0.935, favouring
						// teammates straight ahead.
						if (realFactor > 0.85f)
						{
							epsilon *= 0.85f * (2.0f - realFactor);
						}

						if (targetEpsilon < 0 || epsilon < targetEpsilon)
						{
							targetEpsilon = epsilon;
							avatarPassTo = avatarTemp;
						}
					}
				}
				else if (avatarsList.Count > 0)
				{
					// With one candidate, or all at the same distance, the first in the list is
					// taken even if it is the goalkeeper, which lets the outer loop try a shorter
					// minimum distance.
					avatarPassTo = avatarsList[0];
				}
				else if (c_Consider360)
				{
					avatarPassTo = avatarPassToNo360;
					
					if (avatarPassTo == null)
					{
						JalbeVio.Logger.Log("Error", "OffensiveController.GetAvatarPassToInDirection: avatarPassTo == null");

						avatarPassTo = m_AvatarSelectedForPass;
					}
				}

				if (checkDistance <= 0.0f)
				{
					break;
				}
			}

			return avatarPassTo;
		}

		/// <summary>
		/// Returns the AI brain's closest teammate when that teammate stands in the goal's center
		/// receive zone, otherwise null.
		/// </summary>
		private IAvatar GetAvatarInCenterZone(float gaugePercentage, bool crossBack)
		{
            IAvatar closestFriend = m_Controllable.AiBrain.ClosestFriend.AvatarControlled;

            if (!closestFriend.AiBrain.DataTable.Goal.IsInCenterReceiveZone(closestFriend.Position))
            {
                return null;
            }

            return closestFriend;
		}

		/// <summary>
		/// Nearest teammate to a point the given distance ahead of the avatar, skipping itself,
		/// busy avatars and, unless allowed, goalkeepers; null when none qualify.
		/// </summary>
		private IAvatar GetClosestAvatarInFrontOfControllable(float distanceFromControllable, bool considerGoalKeeper)
		{
			Vector3 frontPoint = m_Controllable.Position + m_Controllable.Forward * distanceFromControllable;

			IAvatar closestAvatar = null;
			float minDistance = -1.0f;
			float distance = -1.0f;

			foreach (IAvatar avatar in m_Controllable.Team.Avatars)
			{
				if (avatar == m_Controllable)
				{
					continue;
				}

				if (avatar.IsGoalKeeper() && !considerGoalKeeper)
				{
					continue;
				}

				if (avatar.IsPerformingAction())
				{
					continue;
				}

				distance = (avatar.Position - frontPoint).magnitude;

				if (minDistance < 0 || distance < minDistance)
				{
					closestAvatar = avatar;
					minDistance = distance;
				}
			}

			return closestAvatar;
		}

	    private void ComputeNormalShootDirection(Vector3 padDirection)
	    {
            Vector3 onesPostPosition1;
            Vector3 onesPostPosition2;
            Vector3 goalKeeperPosition;
            float cameraOffset = 1.0f;

	        float shootCone = m_Controllable.ComputeShootCone(out onesPostPosition1, out onesPostPosition2, out goalKeeperPosition, out cameraOffset);

            if (onesPostPosition1 != Vector3.zero)
            {
                // Each held call nudges the aim by the stick's x. The sign follows the side of the
                // first post (its z sign) and the step is scaled by the camera offset. The result
                // is clamped to half the cone, so a cone of 20 keeps the aim within -10 to 10. A
                // zero post position resets the aim to centre.
                m_ShootTargetDelta += padDirection.x * (onesPostPosition1.z / Mathf.Abs(onesPostPosition1.z)) * cameraOffset;
                m_ShootTargetDelta = Mathf.Clamp(m_ShootTargetDelta, -shootCone * 0.5f, shootCone * 0.5f);
            }
            else
            {
                m_ShootTargetDelta = 0;
            }
        }

        private void ComputeSpecialSkillShootDirection(Vector3 padDirection)
	    {
	        Vector3 onesPostPosition1;
	        Vector3 onesPostPosition2;
	        Vector3 goalKeeperPosition;
            float cameraOffset = 1.0f;

	        float shootCone = m_Controllable.ComputeShootCone(out onesPostPosition1, out onesPostPosition2, out goalKeeperPosition, out cameraOffset);
            
            Vector3 toGoal = m_Controllable.AiBrain.Goal.Position - m_Controllable.Position;
            toGoal.y = 0.0f;
            Vector3 toGK = m_Controllable.AiBrain.DataTable.GoalKeeper.Position - m_Controllable.Position;
            toGK.y = 0.0f;
            // Holds the angle in degrees between the directions to the goal and to the goalkeeper;
            // the cross product's y sign tells which side the keeper stands on.
            float cosine = Mathf.Acos(Vector3.Dot(toGoal.NormalizedSafe(), toGK.NormalizedSafe())) * Mathf.Rad2Deg;

            Vector3 cross = Vector3.Cross(toGoal.NormalizedSafe(), toGK.NormalizedSafe());
            float crossSign = cross.y;
            crossSign /= Mathf.Abs(crossSign);
            
            float shootConeFracion = shootCone * 0.25f;
            float minAngle = 0.0f;
            float maxAngle = 0.0f;

            // If the keeper is within a quarter cone of the goal line, a coin flip picks one half
            // of the cone or the part beyond the keeper. Otherwise the range runs between the
            // keeper angle and a cone edge. For example, with a cone of 40, a positive sign and
            // the keeper at 5 degrees, the draw is from -20..0 or 5..20.
            if(crossSign < 0.0f)
	        {
                if (cosine <= shootConeFracion)
	            {
                    float randomOption = UnityEngine.Random.Range(0.0f, 2f);
	                if (randomOption <= 1)
	                {
	                    minAngle = 0.0f;
                        maxAngle =  shootCone * 0.5f;
	                }
	                else
	                {
	                    minAngle = -shootCone * 0.5f;
                        maxAngle = -cosine;
                    }
	            }
                else
                {
                    minAngle = -cosine;
                    maxAngle = shootCone * 0.5f;                
                }
	        }
            else
            {
                if (cosine <= shootConeFracion)
                {
                    float randomOption = UnityEngine.Random.Range(0.0f, 2f);
                    if (randomOption <= 1)
                    {
                        minAngle = -shootCone * 0.5f;
                        maxAngle = 0.0f;
                    }
                    else
                    {
                        minAngle = cosine;
                        maxAngle = shootCone * 0.5f;
                    }
                }
                else
                {
                    minAngle = -shootCone * 0.5f;
                    maxAngle = cosine;
                }
            }

            m_ShootTargetDelta = UnityEngine.Random.Range(minAngle, maxAngle); ;
        }

        /// <summary>
        /// Returns true for any fresh press in the ReceivePass context, even when the AI state is
        /// not ReceivePass, so Pass skips its gauge. The target uses the stick or, if neutral, the
        /// facing direction.
        /// </summary>
        private bool ReceivePass(bool pressed, bool transit)
		{
			if (m_RestrictionContext == EContext.ReceivePass && pressed && transit)
			{
				ReceivePass cast = m_Controllable.AiBrain.CurrentState as ReceivePass;
				if (cast != null)
				{
					Vector3 padDirection = m_LastAxis;
					if (padDirection.sqrMagnitude < 0.0001f)
					{
						padDirection = m_Controllable.Forward;
					}
					else
					{
						padDirection = padDirection.NormalizedSafe();
					}

					IAvatar avatarPassTo = GetAvatarPassToInDirection(m_Controllable, padDirection, 0.75f);
					cast.ChoosePass(avatarPassTo);
				}

				return true;
			}

			return false;
		}

		private void UpdatePassType()
		{
			// The type is only re-evaluated while None or Normal, so a Center pass keeps that type
			// for the rest of the charge; Center can only arise in the AllInput context.
			if (m_PassType == OffensiveController.EPassType.None || m_PassType == OffensiveController.EPassType.Normal)
			{
				if (m_RestrictionContext == EContext.AllInput)
				{
					m_PassType = CheckPassType();
				}
				else
				{
					m_PassType = OffensiveController.EPassType.Normal;
				}

				if (m_PassType == EPassType.Center)
				{
					m_AvatarSelectedForPass = null;
				}
			}
		}

		private void PreparePass()
		{
			bool specialPass = true;
			float percentage = m_GaugeTimer / c_MaxGaugeTimeForPass;
            bool shootSpecialSkill = m_Controllable.HasSpecialSkill(MelvoNia.Constants.Game.EAction.Pass) && m_Controllable.Team.SpecialSkillEnabled;
			bool hasToGetNormalPassTarget = true;
		    
		    Vector3 padDirection = m_LastAxis;
            if (padDirection.sqrMagnitude < 0.0001f)
            {
                padDirection = m_Controllable.Forward;
            }
            else
            {
                padDirection = padDirection.NormalizedSafe();
            }

			// A Center pass needs a teammate in the center receive zone. When none is found, the
			// type drops to Normal and the zone is queried again; the normal directional search
			// then runs only if that second query also returns null.
			if (m_PassType == OffensiveController.EPassType.Center)
			{
				m_AvatarSelectedForPass = GetAvatarInCenterZone(0.3f, false);
				if (m_AvatarSelectedForPass == null)
				{
					m_PassType = OffensiveController.EPassType.Normal;
					m_AvatarSelectedForPass = GetAvatarInCenterZone(0.3f, true);
					hasToGetNormalPassTarget = m_AvatarSelectedForPass == null;
				}
			}

			if (m_PassType == OffensiveController.EPassType.Normal || shootSpecialSkill)
			{
				if (hasToGetNormalPassTarget)
				{
					m_AvatarSelectedForPass = GetAvatarPassToInDirection(m_Controllable, padDirection, percentage);

					// With the pass special skill active, a found target gets a special-skill pass
					// and the plain PreparePass below is skipped.
					if (shootSpecialSkill && m_AvatarSelectedForPass != null)
					{
						m_Controllable.PrepareSpecialSkillPass(m_AvatarSelectedForPass, percentage, false);
						specialPass = false;
					}
				}
			}

			if (specialPass)
			{
				m_Controllable.PreparePass(m_AvatarSelectedForPass, percentage, m_PassType == EPassType.Center);
			}
		}

		/// <summary>
		/// Picks a pass target by the same rules as PreparePass without preparing anything; returns
		/// null when the type is neither Center with a zone receiver nor Normal and no special
		/// skill applies.
		/// </summary>
		private IAvatar GetPassTarget(Vector3 direction, float gaugePercentage)
		{
			bool shootSpecialSkill = m_Controllable.HasSpecialSkill(MelvoNia.Constants.Game.EAction.Pass) && m_Controllable.Team.SpecialSkillEnabled;
			if (m_PassType == OffensiveController.EPassType.Center)
			{
				m_AvatarSelectedForPass = GetAvatarInCenterZone(0.3f, false);
				if (m_AvatarSelectedForPass == null)
				{
					m_PassType = OffensiveController.EPassType.Normal;
					IAvatar avatar = GetAvatarInCenterZone(0.3f, true);
					if (avatar != null)
					{
						return avatar;
					}
				}
			}

			if (m_PassType == OffensiveController.EPassType.Normal || shootSpecialSkill)
			{
				return GetAvatarPassToInDirection(m_Controllable, direction, gaugePercentage);
			}

			return null;
		}
	}
}
