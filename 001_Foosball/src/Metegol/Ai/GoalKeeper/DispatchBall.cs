/*
 * Goalkeeper state for while the keeper holds the ball. Enter picks a random kick spot within 6
 * units of the goal, on its negative-z side. Each Update walks the keeper to that spot. Once
 * there, the keeper either runs from a close opponent or stands still sweeping its gaze until a
 * short timeout calls Brain.Clearing. If the keeper loses the ball, control goes back to
 * Brain.DefaultState, and Exit restores the movement flag that the gaze sweep turns off.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Steering;
using System;
using Metegol.Avatar;

namespace Metegol.Ai.GoalKeeper
{
    internal class DispatchBall : GoalState
    {
        /// <summary>
        /// Seconds for one sweep of the gaze from one diagonal to the other, since m_LookTime runs
        /// between 0 and this value.
        /// </summary>
        const float c_LookPeriod = 0.5f;
        const float c_MaxLookDuration = 1.0f;

        /// <summary>
        /// World-space spot the keeper walks to before dispatching; it is chosen once in each
        /// Enter.
        /// </summary>
        private Vector3 m_KickPosition; 
        private bool m_Blocked = false;
        /// <summary>
        /// Adds up time while CurrentSpeed is negative and is never cleared when speed recovers, so
        /// the 3-second limit in CheckBlocking counts the total since Enter.
        /// </summary>
        private float m_BlockedTimer = 0f;
        /// <summary>
        /// Counts down only in the branch where no opponent is within 3 units; once it drops below
        /// zero Brain.Clearing is called.
        /// </summary>
        private float m_ClearTimeOut;
        private float m_LookTime = 0f;
        /// <summary>
        /// Together with m_LookTime this makes the gaze swing back and forth: the flag flips each
        /// time m_LookTime reaches 0 or c_LookPeriod.
        /// </summary>
        private bool m_LookToRight = true;

        public DispatchBall()
            : base()
        { 
        }

        public override void Enter()
        {
            base.Enter();
            Brain.Containment = false;
            m_Blocked = false;
            m_BlockedTimer = 0f;

            // A random direction scaled to 2.5–6 units; for example (0.6, 0, 0.8) times 4 gives
            // (2.4, 0, 3.2).
            m_KickPosition = UnityEngineExtensions.NormalizedSafe(UnityEngine.Random.insideUnitSphere.NoY()) * UnityEngine.Random.Range(2.5f, 6.0f);
            // Forces z to -1.5 or below; the example becomes (2.4, 0, -3.2), and a small z such as
            // 0.6 becomes -1.5.
            m_KickPosition.z = Mathf.Min(-1.5f, -Mathf.Abs(m_KickPosition.z));
            // Raising z to 1.5 can lengthen the offset past 6, so the offset is clamped back
            // before it is moved to the goal.
            m_KickPosition = Vector3.ClampMagnitude(m_KickPosition, 6.0f);
            m_KickPosition += Goal.Position;

            // Starting at half the period gives a weight of 0.5, so the first look points midway
            // between the two diagonals.
            m_LookTime = c_LookPeriod / 2f;

            // Both bounds are 1.0, so the keeper waits one second before clearing.
            m_ClearTimeOut = UnityEngine.Random.Range(1.0f, 1.0f);
        }

        public override void Update()
        {
            base.Update();

            if (IsBallHolder())
            {
                // This is a squared distance, so the 2.1 threshold means the keeper dispatches
                // within about 1.45 units of the kick spot.
                float dist = (m_KickPosition - Position).sqrMagnitude;
                bool ItsADefenderThere = false;


                // The first uncontrolled avatar inside the keeper zone whose brain is not IsGoal
                // makes the keeper hold off dispatching.
                foreach (IAvatar anAvatar in DataTable.Avatars)
                {
                    if (anAvatar.AiBrain.IsGoal) continue;

                    if (Goal.IsInGoalKeeperZone(anAvatar.Position) && !anAvatar.IsControlled)
                    {
                        ItsADefenderThere = true;
                        break;
                    }
                }

                // The keeper dispatches when close enough or when flagged as blocked, and only
                // with the zone clear. Both steers are turned off so that the flee and look calls
                // below drive the avatar.
                if ((dist <= 2.1f || m_Blocked) && !ItsADefenderThere)
                {
                    Brain.ArrivalSteer.Disable();
                    Brain.SeekSteer.Disable();

                    DecideWhatToDoWithBall();

                }
                else
                {
                    // The keeper keeps walking unless CheckBlocking has just flagged it as
                    // blocked; from the next frame the dispatch branch takes over.
                    if (!CheckBlocking())
                    {
                        MoveToKickPosition();
                    }
                }
            }
            else
            {
                Brain.DefaultState();
            }
        }

        public override void Exit()
        {
            base.Exit();
            // DecideWhatToDoWithBall sets CanMove to false during the gaze sweep, so it is turned
            // back on for whatever state comes next.
            AvatarVehicle.CanMove = true;
        }

        private void MoveToKickPosition()
        { 
            // Within 0.5 units of a post (0.25 squared), the keeper flees a point 0.1 units
            // forward of that post and then still steers toward the kick spot.
            if ((Position - Goal.LeftPost).sqrMagnitude < 0.25f)
            {
                FleeFrom(Goal.LeftPost + (Vector3.forward * 0.1f), 1.0f);
            }
            else if ((Position - Goal.RightPost).sqrMagnitude < 0.25f)
            {
                FleeFrom(Goal.RightPost + (Vector3.forward * 0.1f), 1.0f);
            }

            GoToPosition(m_KickPosition, 2.0f);
        }

        private bool CheckBlocking()
        {
            if (AvatarControlled.CurrentSpeed < 0)
            {
                m_BlockedTimer += UnityEngine.Time.deltaTime;
                if (m_BlockedTimer > 3)
                {
                    m_Blocked = true;
                    return true;
                }
            }

            return false;
        }

        private void DecideWhatToDoWithBall()
        {
            // Closest enemy within 3 units (9 squared). The branch flees and returns before the
            // clear timer is touched, so the countdown pauses while threatened.
            if ((Brain.ClosestEnnemy.Position - Position).sqrMagnitude < 9.0f)
            {
                if(Mathf.Abs(Brain.ClosestEnnemy.Position.x - Position.x) < 2.0f)
                {
                    // When the enemy is within 2 units in x, the keeper flees a point on its own x
                    // at the enemy's z, so it moves only along z. Otherwise it flees the enemy
                    // directly.
                    FleeFrom(new Vector3(Position.x, 0f, Brain.ClosestEnnemy.Position.z), 9.0f);
                }
                else
                {
                    FleeFrom(Brain.ClosestEnnemy.Position, 9.0f);
                }
                 AvatarVehicle.LookEnabled = false;
                 AvatarVehicle.CanMove = true;
                 return;
            }
            else
            {
                // The gaze sweep and the movement freeze happen only once the keeper has stopped
                // and LookTo reports success.
                if (Matht.MoreOrLessEquals(AvatarVehicle.Speed, 0f))
                {
                    Brain.FleeSteer.Disable();

                    if (LookTo(UnityEngineExtensions.NormalizedSafe(Position - Goal.Position)))
                    {
                        // Trace: m_LookTime starts at 0.25, rises to 0.5 and flips, then falls to
                        // 0 and flips again, so fWeight = t / 0.5 moves smoothly between 0 and 1.
                        if (m_LookToRight)
                        {
                            m_LookTime += UnityEngine.Time.deltaTime;
                            if (m_LookTime > c_LookPeriod)
                            {
                                m_LookTime = c_LookPeriod;
                                m_LookToRight = false;
                            }
                        }
                        else
                        {
                            m_LookTime -= UnityEngine.Time.deltaTime;
                            if (m_LookTime < 0.0f)
                            {
                                m_LookTime = 0.0f;
                                m_LookToRight = true;
                            }
                        }

                        float fWeight = m_LookTime / (c_LookPeriod);

                        // The two diagonals are forward minus right and forward plus right, about
                        // 45° either side of forward, and Slerp blends between them by fWeight.
                        Vector3 lookToRight = UnityEngineExtensions.NormalizedSafe(AvatarControlled.Forward - AvatarControlled.Transform.right);
                        Vector3 lookToLeft = UnityEngineExtensions.NormalizedSafe(AvatarControlled.Forward + AvatarControlled.Transform.right);
                        AvatarVehicle.LookDir = Vector3.Slerp(lookToRight, lookToLeft, fWeight);
                        AvatarVehicle.LookEnabled = true;
                        AvatarVehicle.CanMove = false;
                    }
                }

                // The countdown keeps running even when the keeper has not stopped yet.
                m_ClearTimeOut -= UnityEngine.Time.deltaTime;
                if (m_ClearTimeOut < 0.0d)
                {
                    Brain.Clearing();
                }
            }
        }
    }
}
