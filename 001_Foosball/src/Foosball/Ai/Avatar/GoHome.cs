/*
 * Brings an avatar back to Brain.HomePosition under a team lock, then turns it toward a look
 * target, fires the in-place event once and switches it to Idle. Every frame CheckTeleport first
 * puts back avatars that have dropped below the field. At most once per state it also moves an
 * off-screen avatar: straight home when home is also off-screen, otherwise to the nearest side of
 * the view. Away from home the avatar steers there, and if it stays stopped longer than
 * GoHomeBlockedTimeOut it counts as blocked. Within 0.5 units of home, or once blocked, it halts,
 * nudges onto home over several frames and finishes when the look-at converges.
 */
using UnityEngine;
using JalbeVio;
using Xk = JalbeVio;
using JalbeVio.Steering;
using Foosball.Avatar;
using static Foosball.Steering.RadarFB;
using MelvoNia.Constants;
using Constants = MelvoNia.Constants;

namespace Foosball.Ai.Avatar
{
    using Camera = UnityEngine.Camera;
    public class GoHome : TimedAvatarState
    {
        /// <summary>
        /// Fraction used by SmoothAdjustPosition; it starts at 0.1 and grows by 0.1 per adjusting
        /// frame.
        /// </summary>
        private float m_SlerpFactor = 0.1f;
        private Xk.Event.Event  m_InPlaceEvent;
        
        /// <summary>
        /// Limits the debug and camera-based jumps in CheckTeleport to one per state instance; the
        /// fall-below-ground reset is not limited by it.
        /// </summary>
        private bool m_Teleported;
        
        /// <summary>
        /// Adds up time spent not moving while away from home; nothing in this state resets it.
        /// </summary>
        private float m_BlockedTimer;
        private bool m_PositionAdjusted;
        private bool m_Blocked;

        /// <summary>
        /// When set, GetLookTarget faces the team's average home instead of the ball.
        /// </summary>
        private bool m_IsFool;
        
        public GoHome(Xk.Event.Event inPlaceEvent, bool isFool)
        {
            m_InPlaceEvent = inPlaceEvent;
            m_IsFool = isFool;
        }
        
        public override void Enter()
        {
            base.Enter();
            Brain.LockedByEvent = false;
            Brain.LockedByTeam = true;
            
            Brain.Avoidance = true;
            Brain.AvoidMask = EFilterMask.AllPlayer;
            Brain.Containment = false;
            
            AvatarVehicle.LookEnabled = false;
                        
            // Checked before Run so an off-screen avatar is repositioned before it starts moving.
            CheckTeleport();
            
            Brain.Run();
        }
        
        public override void Update()
        {
            CheckTeleport();
            
            // The squared distance 0.25 means within 0.5 units of home.
            float distBetweenHomeBase = (Brain.HomePosition - Position).sqrMagnitude;
            if (distBetweenHomeBase < 0.25f || m_Blocked)
            {
                Brain.ArrivalSteer.Disable();
                Brain.SeekSteer.Disable();
                // A zero move request stops the avatar; position and facing are adjusted only
                // after IsMoving reports false.
                Brain.AvatarControlled.Move(Vector3.zero, Constants.Game.EMoveType.NormalWithoutTurnBack);

                if (!Brain.AvatarControlled.IsMoving())
                {
                    SmoothAdjustPosition();
                    if (SmoothAdjustLookAt())
                    {
                        SendEvent();
                        // SendEvent runs before Idle, so the event has already been cleared when
                        // Exit calls SendEvent again.
                        Brain.Idle();
                    }
                }
            }
            else
            {
                //go home base
                if (!CheckBlocking())
                {    
                    MoveToHomeBase();
                }
            }
        }
        
        public override void Exit()
        {
            // Stops movement, fires the in-place event if it has not fired yet, and releases the
            // team lock taken in Enter.
            Brain.AvatarControlled.Move(Vector3.zero, Constants.Game.EMoveType.NormalWithoutTurnBack);
            SendEvent();
            Brain.LockedByTeam = false;            
        }
        
        public override void FallBack()
        {
            // Places the avatar at home and faces it in one step, without resetting the avatar or
            // its steering, unlike Teleport.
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

        private void CheckTeleport()
        {
            // An avatar below −0.5 in y has fallen off the ground and is put back home on every
            // check.
            if (AvatarControlled.Transform.position.y < -0.5f)
            {
                AvatarControlled.Transform.position = Brain.HomePosition;
            }
            if (m_Teleported)
            {
                return;
            }
            
            if (DebugComponent_AI.InstantReplacement)
            {
                AvatarControlled.Transform.position = Brain.HomePosition;
                m_Teleported = true;
            }
            
            // Camera.main.CanView decides visibility. An avatar jumps straight home only when its
            // current spot and its home are both out of view.
            if (!Camera.main.CanView(Position))
            {
                if (!Camera.main.CanView(Brain.HomePosition))
                {
                    AvatarControlled.Transform.position = Brain.HomePosition;
                    AvatarControlled.Reset();
                    Brain.SteersOff();
                    m_Teleported = true;
                }
                else
                {
                    // Example: viewport x of −0.3 is clamped to 0. The viewport depth is kept, so
                    // the avatar lands on the left edge at its own depth, then moves one more unit
                    // along world −x. Viewport y is not clamped.
                    Vector3 pos = Camera.main.WorldToViewportPoint(Position);
                    Vector3 OffsetByCameraSide = Vector3.zero;
                    if (pos.x < 0.0f)
                    {
                        pos.x = 0.0f;
                        OffsetByCameraSide.x = -1.0f;
                    }
                    else if (pos.x > 1.0f)
                    {
                        pos.x = 1.0f;
                        OffsetByCameraSide.x = 1.0f;
                    }
                    OffsetByCameraSide += Camera.main.ViewportToWorldPoint(pos);
            
                    AvatarControlled.Transform.position = OffsetByCameraSide;
                    m_Teleported = true;
                }
            }
        }

        private void SmoothAdjustPosition()
        {
            // A blocked avatar is left where it got stuck; SmoothAdjustLookAt alone finishes the
            // state.
            if (m_Blocked)
            {
                return;
            }

            // Each frame moves a growing fraction of the way home (0.1, 0.2, ...). Past 0.9 it
            // snaps exactly onto home, and the adjusted flag is set once the factor exceeds 1 or
            // the avatar is already exactly home.
            if (Position != Brain.HomePosition)
            {
                if (m_SlerpFactor > 0.9f)
                {
                    AvatarControlled.Transform.position = Brain.HomePosition;
                }
                else
                {
                    AvatarControlled.Transform.position = Vector3.Slerp(Position, Brain.HomePosition, m_SlerpFactor);
                }
                m_SlerpFactor += 0.1f;
                
                if (m_SlerpFactor > 1.0f)
                {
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
            // Both the ball and the returned target are flattened, so the avatar only turns around
            // the vertical axis.
            Vector3 lookTargetPos = GetLookTarget(Ball.Position.NoY()).NoY();
            if (LookAt(lookTargetPos, 0.05f))
            {
                // Facing within the 0.05 tolerance is not enough on its own; position adjustment
                // must also be done, unless the avatar is blocked.
                if (m_PositionAdjusted || m_Blocked)
                {
                    return true;
                }
            }
            return false;
        }

        private bool CheckBlocking()
        {
            // Only frames without movement count toward the timeout, and crossing it makes Update
            // take the stop-and-adjust branch.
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
            // First GoToPosition call uses a 1.0 radius. When it returns true, a second call uses
            // 0.01. If home is not ahead by the 0.99 test, the avatar turns in place; otherwise it
            // snaps to face home at its own height and scales speed by the remaining distance.
            if (GoToPosition(Brain.HomePosition, 1.0f))
            {
                GoToPosition(Brain.HomePosition, 0.01f);

                if (!AvatarVehicle.isAhead(Brain.HomePosition, 0.99f))
                {
                    Brain.JustTurnYourself();
                }
                else
                {
                    Vector3 pointToLook = new Vector3(Brain.HomePosition.x, AvatarControlled.Transform.position.y, Brain.HomePosition.z);
                    AvatarControlled.Transform.LookAt(pointToLook, Vector3.up);
                    ModulateSpeed((Brain.HomePosition - Position).magnitude, 1.0f);
                }
            }
        }

        /// <summary>
        /// Averages the flattened TargetHomePosition of teammates that are neither goalkeepers nor
        /// holding the ball. For example, homes (0,0,2), (0,0,4) and (6,0,0) give (2,0,2).
        /// </summary>
        private Vector3 GetLookPoint()
        {
            Vector3 homePosition = Vector3.zero;
            int counter = 0;
            foreach (AiAvatar ai in Brain.AiTeam.AvatarsAi)
            {
                if (ai.IsGoal)
                    continue;
                if (ai.AvatarControlled.HasTheBall())
                    continue;
                homePosition += ai.TargetHomePosition.NoY();
                counter++;
            }
            homePosition /= (float)counter;
            return homePosition.NoY();
        }

        /// <summary>
        /// At kickoff, the holder or the future holder looks 50 units along world +z on the left
        /// side and −z on the right, and everyone else looks at the world origin. Otherwise the
        /// avatar faces the team's average home if it holds the ball, the ball is within 2 units,
        /// its home is off the field, it is a goalkeeper or it is the fool; if not, it faces the
        /// ball on the ground.
        /// </summary>
        private Vector3 GetLookTarget(Vector3 ballPosition)
        {
            if (Brain.AiTeam.CurrentPhase == Constants.Game.EGamePhase.KickOff)
            {
                if (IsBallHolder() || Brain.AiTeam.FuturBallHolder == Brain)
                {
                    if (Team.IsLeftSide)
                    {
                        return Position + Vector3.forward * 50.0f;
                    }
                    else
                    {
                        return Position - Vector3.forward * 50.0f;
                    }
                }
                else
                {
                    return Vector3.zero;
                }
            }
            if (IsBallHolder()
                || ((ballPosition.NoY() - Position.NoY()).sqrMagnitude < 4.0f)
                || Field.IsOutOfField(Brain.HomePosition) || Brain.IsGoal || m_IsFool)
            {
                return GetLookPoint();
            }
            else
            {
                return ballPosition.NoY();
            }
        }
    }
}
