/*
 * AI state that places a defender between the opposing ball holder and that holder's two nearest
 * teammates, to cut off a pass. Enter registers the avatar as the team's blocker and computes a
 * first interception point. Update counts down a randomized refresh timer and, each time the base
 * action reports done, recomputes the point if that timer has run out. MakeAction steers toward
 * the point, faces the holder depending on which friend's direction the blocker lies in, and
 * switches to tackling when the chance appears. Exit clears the blocker slot.
 */
using System.Linq;
using UnityEngine;

using PassToTen.Avatar;
using PassToTen.Steering;

using JalbeVio.Event;
using static MelvoNia.Constants.Game;


namespace PassToTen.Ai.Avatar
{
    public class Blocking : ActionState
    {
        /// <summary>
        /// Target point passed to GoToPosition in MakeAction and drawn as a gizmo; only
        /// ComputeInterceptionPosition writes it.
        /// </summary>
        private Vector3 m_InterceptionPosition = Vector3.zero;

        private float m_BlockingPredictionRefreshClock;
        /// <summary>
        /// Counts down every frame in Update; a new interception point is computed only when it is
        /// below zero at the moment the action reports done.
        /// </summary>
        private float m_BlockingTimer;
        /// <summary>
        /// The 0.25 default is replaced in Enter by the BlockingPredictionTime constant.
        /// </summary>
        private float m_BlockingPredictionTime = 0.25f;


        public Blocking()
        {
            
        }

        public override void Enter()
        {
            base.Enter();

            ComputeInterceptionPosition();

            // The team holds a single blocker slot, so this overwrites any earlier blocker; Exit
            // sets it back to null.
            Brain.AiTeam.Blocker = Brain;

            Brain.Avoidance = true;
            Brain.AvoidMask = RadarPTT.EFilterMask.AllPlayer;

            m_BlockingPredictionRefreshClock = Brain.GetConstant("BlockingPredictionRefreshClock");
            m_BlockingPredictionTime = Brain.GetConstant("BlockingPredictionTime");

            Brain.Separation = false;
            Brain.Containment = false;
        }


        public override void Update()
        {
            // Checked before base.Update so the action never runs once this team has the ball or
            // nobody holds it.
            if (TeamHasBall() || BallHolder == null)
            {
                Brain.DefaultState();
                return;
            }


            base.Update();

            m_BlockingTimer -= Time.deltaTime;

            // Clearing the done flag and action timer keeps the state running; Blocking ends only
            // through the checks at the top of Update.
            if (m_ActionDone)
            {
                // compute another interception position
                if (m_BlockingTimer < 0.0f)
                {
                    ComputeInterceptionPosition();
                }

                m_ActionDone = false;
                m_ActionTimer = 0.0f;
            }
        }


        public override void Exit()
        {
            base.Exit();

            Brain.AiTeam.Blocker = null;
            AvatarVehicle.LookEnabled = false;
        }


        public override bool MakeAction()
        {
            // ElementAt(0) and ElementAt(1) require the holder to have at least two entries in
            // ClosestFriends.
            Vector3 closestFriend = AiBallHolder.ClosestFriends.ElementAt(0).Value.Position - AiBallHolder.Position;
            closestFriend = closestFriend.NormalizedSafe();
            Vector3 secondClosestFriend = AiBallHolder.ClosestFriends.ElementAt(1).Value.Position - AiBallHolder.Position;
            secondClosestFriend = secondClosestFriend.NormalizedSafe();
            Vector3 currentToBall = (Position - AiBallHolder.Position).NormalizedSafe();

            // Compares how well the holder-to-blocker direction lines up with each friend.
            // Example: holder at the origin, closest friend on +x, second on +z, blocker at
            // (0,0,3): the dots are 0 and 1, so 0 <= 1 and the blocker turns to face the holder.
            if (Vector3.Dot(currentToBall, closestFriend) <= Vector3.Dot(currentToBall, secondClosestFriend))
            {
                AvatarVehicle.LookDir = BallHolder.Position - Position;
                AvatarVehicle.LookEnabled = true;
            }
            else
            {
                AvatarVehicle.LookEnabled = false;
            }

            TrySprint();

            // A tackle is tried only when the ball is more than 0.5 units past the blocker on x,
            // or the holder is stunned, vanished or idle, and CanTackle also agrees.
            if (Ball.Position.x > Position.x + 0.5f
                || BallHolder.IsStunned() || BallHolder.IsVanished() || AiBallHolder.IsInIdle())
            {
                if (CanTackle())
                {
                    Brain.Tackling(DataTable.AiBallHolder);
                    return true;
                }
            }


            // Reaching the interception point makes MakeAction return true.
            if (GoToPosition(m_InterceptionPosition))
            {
                return true;
            }

            return false;
        }


        public override void OnDrawGizmos()
        {
            if (BallHolder == null)
                return;

            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(m_InterceptionPosition, 0.5f);
        }


        private void ComputeInterceptionPosition()
        {

            // Next refresh falls between 75% and 125% of the refresh clock, e.g. a clock of 2
            // seconds gives 1.5 to 2.5 seconds.
            m_BlockingTimer = Random.Range(
                 m_BlockingPredictionRefreshClock * 0.75f,
                  m_BlockingPredictionRefreshClock * 1.25f);


            // predict ball position

            m_InterceptionPosition = Ball.Vehicle.PredictFuturePosition(m_BlockingPredictionTime);

            // Midpoint of the holder's two closest friends, the pass targets being covered.
            Vector3 playerBarycentre = AiBallHolder.ClosestFriend.Position + AiBallHolder.ClosestFriends.ElementAt(1).Value.Position;
            playerBarycentre /= 2.0f;


            Vector3 BarycentreToBall = playerBarycentre - m_InterceptionPosition;

            float nextDistance = 0.5f;


            // The longer the holder keeps the ball, the closer the point stays to the predicted
            // ball. Example: held for 4 seconds gives nextDistance (10 - 4) / 2 = 3, so the point
            // moves at most 3 units toward the midpoint, is flattened and is clamped to the field
            // radius. From 10 seconds on, the point is the ball itself.
            if (AiBallHolder.TimeSinceHasTheBall() < 10.0f)
            {
                nextDistance = (10.0f - AiBallHolder.TimeSinceHasTheBall()) / 2.0f;
                m_InterceptionPosition +=
                    Vector3.ClampMagnitude(BarycentreToBall, nextDistance);

                m_InterceptionPosition = Vector3.ClampMagnitude(m_InterceptionPosition.NoY(), Field.Radius);
            }
            else
            {
                m_InterceptionPosition = Ball.Position;
            }
        }
    
    }
}
