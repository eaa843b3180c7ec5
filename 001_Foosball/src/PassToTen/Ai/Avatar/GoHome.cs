/*
 * AI state that returns an avatar to its home spot once play stops, then invokes the in-place
 * event and goes idle. Each Update first calls CheckTeleport, which moves an avatar that has
 * fallen below the pitch or is off screen. Away from home it steers there, and if it stays stopped
 * past the GoHomeBlockedTimeOut constant it is marked blocked. Within 0.5 units of home, or once
 * blocked, it halts, eases onto the spot and turns toward a look target; when both are done it
 * fires the event and idles. Exit stops movement, sends the event if still pending and releases
 * the team lock.
 */
using UnityEngine;

using PassToTen.Avatar;
using PassToTen.Steering;

using static MelvoNia.Constants.Game;

using JalbeVio.Event;

namespace PassToTen.Ai.Avatar
{
    using Camera = UnityEngine.Camera;
    public class GoHome : TimedAvatarState
    {
        private JalbeVio.Event.Event m_InPlaceEvent;
        /// <summary>
        /// Grows by 0.1 per SmoothAdjustPosition call; above 0.9 the avatar snaps home, and above
        /// 1.0 its position counts as adjusted.
        /// </summary>
        private float m_SlerpFactor = 0.1f;
        /// <summary>
        /// Set by a debug or screen teleport, so CheckTeleport applies those moves at most once per
        /// state instance.
        /// </summary>
        private bool m_Teleported = false;
        /// <summary>
        /// Total time spent stopped while walking home; it is never reset, so separate stops add
        /// up.
        /// </summary>
        private float m_BlockedTimer = 0.0f;

        private bool m_PositionAdjusted = false;
        private bool m_Blocked = false;

        public GoHome(JalbeVio.Event.Event inPlaceEvent)
        {
            m_InPlaceEvent = inPlaceEvent;
        }

        public override void Enter()
        {
            base.Enter();
        
            Brain.LockedByEvent = false;
            // The team lock taken here is released in Exit.
            Brain.LockedByTeam = true;

            Brain.Avoidance = true;
            Brain.AvoidMask = RadarPTT.EFilterMask.AllPlayer;

            Brain.Containment = false;
            AvatarVehicle.LookEnabled = false;

            // Checked on entry so an off-screen avatar is placed before it starts running.
            CheckTeleport();

            Brain.Run();
        }


        public override void Update()
        {
            CheckTeleport();

            float sqrDistanceToHomePosition = (Brain.HomePosition - Position).sqrMagnitude;
            // 0.25 is 0.5 squared, so this is within half a unit of home.
            if (sqrDistanceToHomePosition < 0.25f || m_Blocked)
            {
                Brain.ArrivalSteer.Disable();
                Brain.SeekSteer.Disable();
                Brain.AvatarControlled.Move(
                    Vector3.zero,
                    MelvoNia.Constants.Game.EMoveType.NormalWithoutTurnBack);

                // Position and facing are adjusted only after the zero move has actually stopped
                // the avatar.
                if (!Brain.AvatarControlled.IsMoving())
                {
                    SmoothAdjustPosition();

                    // SmoothAdjustLookAt is true only once both facing and position (or the
                    // blocked flag) are settled, so the event and Idle come only after the avatar
                    // is in place.
                    if (SmoothAdjustLookAt())
                    {
                        SendEvent();
                        Brain.Idle();
                    }
                }
            }
            else
            {
                // The frame that detects blocking returns without moving; later frames take the
                // settle branch because m_Blocked stays set.
                if (CheckBlocking())
                    return;

                MoveToHomeBase();
            }

        }

        public override void Exit()
        {
            Brain.AvatarControlled.Move(
                           Vector3.zero,
                           MelvoNia.Constants.Game.EMoveType.NormalWithoutTurnBack);

            // Sending here as well notifies listeners when the state is left early; SendEvent
            // clears the event, so it is never sent twice.
            SendEvent();

            Brain.LockedByTeam = false;
        }


        /// <summary>
        /// Skips the walk entirely by snapping home, facing the look target, firing the event and
        /// going idle.
        /// </summary>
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
         
            AvatarControlled.Transform.LookAt(
                    GetLookTarget(Ball.Position.NoY()), Vector3.up);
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
            // Below -0.5 on y counts as having fallen through the pitch, and this reset runs on
            // every call, even after a teleport.
            if (AvatarControlled.Transform.position.y < -0.5f)
            {
                AvatarControlled.Transform.position = Brain.HomePosition;
            }

            if (m_Teleported)
                return;


            if (DebugComponent_AI.InstantReplacement)
            {
                AvatarControlled.Transform.position = Brain.HomePosition;
                m_Teleported = true;
            }


            // If neither the avatar nor its home is visible, the avatar jumps straight home. If
            // home is visible, the avatar is placed at the left or right screen edge and then
            // pushed one world unit further out, so it walks in from there. Only viewport x is
            // clamped, and z keeps the depth. Example: viewport x -0.3 becomes 0, and the result
            // is shifted by -1 on world x.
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
                    Vector3 pos = Camera.main.WorldToViewportPoint(Position);
                    Vector3 tout = Vector3.zero;

                    if (pos.x < 0)
                    {
                        pos.x = 0;
                        tout.x = -1;
                    }
                    else if (pos.x > 1)
                    {
                        pos.x = 1;
                        tout.x = 1;
                    }

                    tout += Camera.main.ViewportToWorldPoint(pos);
                    AvatarControlled.Transform.position = tout;
                    m_Teleported = true;
                }
            }
        }

        private void SmoothAdjustPosition()
        {
            if (m_Blocked)
                return;

            if (Position != Brain.HomePosition)
            {
                // Each call slerps a growing fraction of the way home; after about ten calls the
                // avatar snaps onto the spot and is marked adjusted.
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
                // Already on its spot, as a teleport or the formation's time-out leaves it.
                m_PositionAdjusted = true;
            }
          
        }
        

        private bool SmoothAdjustLookAt()
        {
            Vector3 ballPosition = Ball.Position.NoY();
            Vector3 lookPoint = GetLookTarget(ballPosition).NoY();
            // Facing must be reached first; the position flag or the blocked flag then decides
            // completion.
            if (LookAt(lookPoint, 0.05f))
            {
                if (m_PositionAdjusted || m_Blocked)
                    return true;
            }

            return false;
        }

        private bool CheckBlocking()
        {
            // Time counts only while the avatar is not moving.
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
            // Once GoToPosition with 1.0 returns true, the avatar re-targets with 0.01. If home is
            // not ahead within 0.99, it turns in place; otherwise it faces home directly and
            // scales its speed by the remaining distance.
            if (GoToPosition(Brain.HomePosition, 1.0f))
            {
                GoToPosition(Brain.HomePosition, 0.01f);
                if( !AvatarVehicle.isAhead(Brain.HomePosition, 0.99f ))
                {
                    Brain.JustTurnYourself();
                }
                else
                {
                    Vector3 target = new Vector3(Brain.HomePosition.x, AvatarControlled.Transform.position.y, Brain.HomePosition.z);
                    AvatarControlled.Transform.LookAt(target, Vector3.up);

                    ModulateSpeed((Brain.HomePosition - Position).magnitude, 1.0f);
                }
            }
        }

        private Vector3 GetLookPoint()
        {
            Vector3 lookPoint = Vector3.zero;
            int validCount = 0;

            // Averages the team's target home positions, leaving out whoever has the ball.
            // Example: homes at (0,0,0) and (4,0,2) give (2,0,1).
            foreach (var agent in Brain.AiTeam.AvatarsAi)
            {
                if (agent.AvatarControlled.HasTheBall())
                    continue;

                lookPoint += agent.TargetHomePosition.NoY();
                ++validCount;
            }

            
            lookPoint /= validCount;
            return lookPoint.NoY();
        }

        private Vector3 GetLookTarget(Vector3 ballPosition)
        {
            // At kick-off the avatar faces the world origin.
            if (Brain.AiTeam.CurrentPhase == EGamePhase.KickOff)
                return Vector3.zero;

            // Ball holders, avatars within 2 units of the ball (4 is 2 squared) and avatars whose
            // home is off the field face the team's average home instead of the ball.
            if (IsBallHolder() || ((ballPosition.NoY() - Position.NoY()).sqrMagnitude < 4.0f
                || Field.IsPositionOutField(Brain.HomePosition)))
                return GetLookPoint();

            return ballPosition.NoY();
        }


    }
}
