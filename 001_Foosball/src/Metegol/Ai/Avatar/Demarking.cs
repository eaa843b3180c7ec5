/*
 * Keeps an avatar whose team has the ball moving clear of trouble. While CanShareBallWith for the
 * ball holder, or CanShootToGoal, returns an avatar, it periodically steps away from that avatar's
 * position and otherwise faces the ball. Update leaves for the default state as soon as the team
 * loses the ball and gives ReflexPass the first say. It then runs the base update and returns to
 * the default state once m_ActionDone is set. Exit resets the brain's Demark clock.
 */
using System;
using Metegol.Steering;
using UnityEngine;

namespace Metegol.Ai.Avatar
{
    class Demarking : ActionState
    {
        /// <summary>
        /// Time spent in the unobstructed branch of MakeAction; it is reset only on Enter, so it
        /// sums such frames even when other branches interrupt them.
        /// </summary>
        float m_DemarkedTimer = 0;
        /// <summary>
        /// Countdown between avoidance moves; Enter sets it to zero, so the first obstructed frame
        /// calls Avoid at once.
        /// </summary>
        float m_WaitTimer = 0.5f;
        float m_WaitDuration = 0.5f;
        public Demarking()
            : base()
        {
        }

        public override void Enter()
        {
            base.Enter();
            m_DemarkedTimer = 0;
            m_WaitTimer = 0;
        }

        public override void Update()
        {
            if (!TeamHasBall()) // if team loses ball, abort
            {
                Brain.DefaultState();
                return;
            }
            if (ReflexPass())
                return;

            base.Update();

            if (m_ActionDone)
                Brain.DefaultState();
        }

        public override void Exit()
        {
            base.Exit();
            Brain.ResetClock(AiAvatar.EClockName.Demark);
        }


        /// <summary>
        /// Returns true once the avatar has spent longer than the DemarkingDuration constant with
        /// neither CanShareBallWith nor CanShootToGoal reporting an avatar.
        /// </summary>
        public override bool MakeAction()
        {
            TrySprint();

            if (BallHolder != null && Brain.CanShareBallWith(BallHolder) != null)
            {
                m_WaitTimer -= Time.deltaTime;
                if (m_WaitTimer < 0)
                {
                    // Avoid starts only when no seek steer is running, so a move already under way
                    // is not replaced.
                    if (!Brain.SeekSteer.Active)
                    {
                        var otherAvatar = Brain.CanShareBallWith(BallHolder);
                        if (otherAvatar != null)
                        {
                            Avoid(otherAvatar.Position);
                        }
                    }
                    // After each check the countdown restarts at a random value between
                    // m_WaitDuration and twice it, 0.5 to 1 second with the default.
                    m_WaitTimer = UnityEngine.Random.Range(m_WaitDuration, m_WaitDuration * 2);
                }
                else if (!Brain.SeekSteer.Active)
                {
                    LookAt(Ball.Position);
                }
            }
            else if (Brain.CanShootToGoal() != null)
            {
                m_WaitTimer -= Time.deltaTime;
                if (m_WaitTimer < 0)
                {
                    if (!Brain.SeekSteer.Active)
                    {
                        var otherAvatar = Brain.CanShootToGoal();
                        if (otherAvatar != null)
                        {
                            Avoid(otherAvatar.Position);
                        }
                    }
                    m_WaitTimer = UnityEngine.Random.Range(m_WaitDuration, m_WaitDuration * 2);
                }
                else if (!Brain.SeekSteer.Active)
                {
                    LookAt(Ball.Position);
                }
            }
            else
            {
                if (!Brain.SeekSteer.Active) LookAt(Ball.Position);
                m_DemarkedTimer += Time.deltaTime;
                if (m_DemarkedTimer > Brain.GetConstant("DemarkingDuration"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Moves toward home first. Once GoToPosition reports true for the 6 squared argument, it
        /// picks a direction sideways to the given position in the avatar's own frame and flees
        /// along it; otherwise it calls GoToPosition with 1.5.
        /// </summary>
        private void Avoid(Vector3 EnnemyPosition)
        {
            if (GoToPosition(Brain.HomePosition, 6.0f * 6.0f))
            {
                Vector3 dirFromEnnemyToMe;
                // Negating the local position gives the vector from that position toward the
                // avatar, in the avatar's frame.
                dirFromEnnemyToMe = -AvatarControlled.Transform.worldToLocalMatrix.MultiplyPoint(EnnemyPosition); // in local field coordinates
                // Multiplying a Vector3 by the matrix converts it to a Vector4 with w of zero, so
                // only rotation and scale apply and the result stays a direction.
                dirFromEnnemyToMe = AvatarControlled.Transform.localToWorldMatrix * dirFromEnnemyToMe.NoY().NoZ(); // in world coordinates
                dirFromEnnemyToMe = dirFromEnnemyToMe.NormalizedSafe();

                // If a 4-unit step along the direction would leave the field, the direction is
                // reversed. If neither 4-unit step leaves the field, distance to the goal decides
                // instead.
                if (Field.IsOutOfField((Position + dirFromEnnemyToMe * 4)))
                {
                    dirFromEnnemyToMe *= -1;
                }
                else if (Field.IsOutOfField((Position - dirFromEnnemyToMe * 4)) == false)
                {
                    // distToFrontRightGoal measures from Position - dir*4 and distToBackRightGoal
                    // from Position + dir*4, both squared. The direction turns toward Position -
                    // dir*4 when that point is nearer the goal and within 6 units, or when
                    // Position + dir*4 is nearer but still more than 6 units away.
                    float distToFrontRightGoal = (Goal.Position - Position + dirFromEnnemyToMe * 4).sqrMagnitude;
                    float distToBackRightGoal = (Goal.Position - Position - dirFromEnnemyToMe * 4).sqrMagnitude;
                    if (distToBackRightGoal > distToFrontRightGoal && distToFrontRightGoal < 6.0f * 6.0f)
                    {
                        // toward goal is much better!
                        dirFromEnnemyToMe *= -1;
                    }
                    else if (distToBackRightGoal < distToFrontRightGoal && distToBackRightGoal > 6.0f * 6.0f)
                    {
                        dirFromEnnemyToMe *= -1;
                    }
                }

                // Fleeing from a point one unit behind along the direction moves the avatar along
                // the direction.
                FleeFrom(Position - dirFromEnnemyToMe, 4.0f * 4.0f);
            }
            else
            {
                GoToPosition(Brain.HomePosition, 1.5f);
            }
        }
    }
}
