/*
 * Brings an avatar back to its home position and fires an in-place event once it has settled
 * there. Enter locks the avatar by team, enables avoidance of all players and disables looking and
 * containment. It may relocate the avatar if it is off screen, then calls Run. Each Update first
 * checks for relocation. Away from home the avatar walks there. Once within half a unit, or judged
 * blocked, it stops steering and waits until the avatar stands still. It then slides the avatar
 * onto home, turns it toward a look target, and when both are done fires the event and goes Idle.
 * FallBack and Teleport place it at home immediately.
 */
using Metegol.Steering;
using static MelvoNia.Constants.Game;
using UnityEngine;
using JalbeVio;
using JalbeVio.Event;

namespace Metegol.Ai.Avatar
{
    using Camera = UnityEngine.Camera;
    public class GoHome : TimedAvatarState
    {
        /// <summary>
        /// Invoked and then cleared by SendEvent, so the event fires once, from whichever of
        /// Update, Exit, FallBack or Teleport reaches it first.
        /// </summary>
        JalbeVio.Event.Event m_InPlaceEvent;
        /// <summary>
        /// Interpolation factor for SmoothAdjustPosition; it grows by 0.1 per call.
        /// </summary>
        float m_SlerpFactor = 0.1f;
        /// <summary>
        /// Limits the off-screen and debug relocation in CheckTeleport to once per state instance.
        /// </summary>
        private bool m_Teleported = false;
        private float m_BlockedTimer = 0;
        private bool m_PositionAdjusted;
        private bool m_Blocked;

        public GoHome(JalbeVio.Event.Event inPlaceEvent)
            : base()
        {
            m_InPlaceEvent = inPlaceEvent;
        }

        public override void Enter()
        {
            base.Enter();
            Brain.LockedByEvent = false;
            Brain.LockedByTeam = true;
            Brain.Avoidance = true;
            Brain.AvoidMask = RadarME.EFilterMask.AllPlayer;
            Brain.Containment = false;
            AvatarVehicle.LookEnabled = false;
            CheckTeleport();
            Brain.Run();
        }

        public override void Update()
        {
            CheckTeleport();
            float dist = (Brain.HomePosition - Position).sqrMagnitude;
            // Being blocked takes the same stopping path as arriving, but SmoothAdjustPosition
            // then skips the slide, so the avatar settles where it stands.
            if (dist < 0.5f * 0.5f || m_Blocked)
            {
                Brain.ArrivalSteer.Disable();
                Brain.SeekSteer.Disable();

                Brain.AvatarControlled.Move(Vector3.zero, EMoveType.NormalWithoutTurnBack);
                if (!Brain.AvatarControlled.IsMoving())
                {
                    SmoothAdjustPosition();
                    if (SmoothAdjustLookAt())
                    {
                        SendEvent();
                        Brain.Idle();
                    }
                }
            }
            else
            {
                if (CheckBlocking()) return;

                MoveToHomeBase();
            }
        }

        private bool CheckBlocking()
        {
            // m_BlockedTimer sums every frame the avatar is not moving and is not reset when it
            // moves again, so short stalls add up toward GoHomeBlockedTimeOut.
            if (!Brain.AvatarControlled.IsMoving())
            {
                m_BlockedTimer += Time.deltaTime;
                if (m_BlockedTimer > Brain.GetConstant("GoHomeBlockedTimeOut"))
                {
                    m_Blocked = true;
                    return true;
                }
            }
            return false;
        }

        private void MoveToHomeBase()
        {
            Vector3 lookTarget;

            // When the first GoToPosition call reports true, the second call with 0.01 is issued.
            // If home is not ahead within the 0.99 tolerance, the avatar turns in place. Otherwise
            // it faces home on its own height plane and modulates speed by the remaining distance.
            if (GoToPosition(Brain.HomePosition, 1.0f))
            {
                GoToPosition(Brain.HomePosition, 0.01f);
                if (!AvatarVehicle.isAhead(Brain.HomePosition, 99.0f / 100.0f))
                {
                    Brain.JustTurnYourself();
                }
                else
                {
                    lookTarget = new Vector3(Brain.HomePosition.x, AvatarControlled.Transform.position.y, Brain.HomePosition.z);
                    AvatarControlled.Transform.LookAt(lookTarget, UnityEngine.Vector3.up);
                    ModulateSpeed((Brain.HomePosition - Position).magnitude, 1);
                }
            }
        }

        public override void Exit()
        {
            Brain.AvatarControlled.Move(Vector3.zero, EMoveType.NormalWithoutTurnBack);
            SendEvent();
            Brain.LockedByTeam = false;
        }

        // has to make sure that the situation has improved
        // default: go Idle
        public override void FallBack()
        {
            AvatarControlled.Transform.position = Brain.HomePosition;
            AvatarControlled.Transform.LookAt(GetLookTarget(Ball.Position), Vector3.up);
            SendEvent();
            Brain.Idle();
        }

        public void Teleport()
        {
            AvatarControlled.Transform.position = Brain.HomePosition;
            AvatarControlled.Reset();
            Brain.SteersOff();
            AvatarControlled.Transform.LookAt(GetLookTarget(Ball.Position), Vector3.up);
            SendEvent();
            Brain.Idle();
        }

        public void SendEvent()
        {
            if (m_InPlaceEvent != null)
            {
                m_InPlaceEvent.Invoke();
                m_InPlaceEvent = null;
            }
        }

        /// <summary>
        /// Falling below -0.5 on y always resets the avatar to home, even after a relocation has
        /// already happened.
        /// </summary>
        private void CheckTeleport()
        {
            if (AvatarControlled.Transform.position.y < -0.5)
            {
                AvatarControlled.Transform.position = Brain.HomePosition;
            }
            if (m_Teleported) return;

            if (DebugComponent_AI.InstantReplacement)
            {
                AvatarControlled.Transform.position = Brain.HomePosition;
                m_Teleported = true;
            }

            // If the avatar and its home are both off screen, it is placed at home with its
            // steering reset. If home is visible, it is moved to the nearest horizontal screen
            // edge instead, so it walks in from view.
            if (Camera.main.CanView(Position) == false)
            {
                if (Camera.main.CanView(Brain.HomePosition) == false)
                {
                    AvatarControlled.Transform.position = Brain.HomePosition;
                    AvatarControlled.Reset();
                    Brain.SteersOff();
                    m_Teleported = true;
                }
                else
                {
                    var viewportCoord = Camera.main.WorldToViewportPoint(Position);
                    var offset = Vector3.zero;
                    // Example: a viewport x of -0.3 is clamped to 0. The world point at the left
                    // edge, at the same viewport y and depth, is taken, and one world unit is
                    // subtracted from its x.
                    if (viewportCoord.x < 0)
                    {
                        viewportCoord.x = 0;
                        offset.x = -1;
                    }
                    else if (viewportCoord.x > 1.0f)
                    {
                        viewportCoord.x = 1.0f;
                        offset.x = 1;
                    }
                    offset += Camera.main.ViewportToWorldPoint(viewportCoord);
                    AvatarControlled.Transform.position = offset;
                    m_Teleported = true;
                }
            }
        }

        private void SmoothAdjustPosition()
        {
            if (m_Blocked)
                return;
            // Unity's Vector3 equality is approximate, so tiny differences count as already home.
            if (Position != Brain.HomePosition)
            {
                // Once the factor passes 0.9 the avatar snaps exactly to home. The adjusted flag
                // is set once the incremented factor exceeds 1.0.
                if (m_SlerpFactor > 0.9f)
                {
                    AvatarControlled.Transform.position = Brain.HomePosition;
                }
                else
                {
                    // reposition itno the real world position
                    AvatarControlled.Transform.position = UnityEngine.Vector3.Slerp(Position, Brain.HomePosition, m_SlerpFactor);
                }
                m_SlerpFactor += 0.1f;
                if (m_SlerpFactor > 1.0f)
                {
                    // m_PositionAdjusted is set here once the slide finishes, or below when already home.
                    m_PositionAdjusted = true;
                }
            }
            else
            {
                m_PositionAdjusted = true;
            }
        }

        private bool SmoothAdjustLookAt()
        {
            var lookTarget = GetLookTarget(Ball.Position.NoY()).NoY();
            // The turn counts as finished only when LookAt reports the 0.05 tolerance met and the
            // position is settled or the avatar is blocked.
            if (LookAt(lookTarget, 0.05f))
            {
                if (m_PositionAdjusted || m_Blocked)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Averages the flattened target home positions of teammates that are neither goal avatars
        /// nor holding the ball.
        /// </summary>
        Vector3 GetLookPoint()
        {
            Vector3 point = Vector3.zero;
            int totalCount = 0;
            foreach (var player in Brain.AiTeam.AvatarsAi)
            {
                if (player.IsGoal)
                    continue;
                if (player.AvatarControlled.HasTheBall())
                    continue;
                point += player.TargetHomePosition.NoY();
                ++totalCount;
            }
            point /= totalCount;
            return point.NoY();
        }

        /// <summary>
        /// During kickoff the target is the world origin. If the avatar holds the ball, the ball
        /// lies within 2 units horizontally, or home is outside the field, the teammates' average
        /// from GetLookPoint is used. Otherwise the target is the flattened ball position.
        /// </summary>
        Vector3 GetLookTarget(Vector3 ballPosition)
        {
            if (this.Brain.AiTeam.CurrentPhase == EGamePhase.KickOff)
                return Vector3.zero;
            if (IsBallHolder() || ((ballPosition.NoY() - Position.NoY()).sqrMagnitude < 2.0f * 2.0f || Field.IsOutOfField(Brain.HomePosition)))
                return GetLookPoint();
            return ballPosition.NoY();
        }
    }
}
