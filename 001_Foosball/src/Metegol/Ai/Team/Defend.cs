/*
 * Runs an AI team without the ball. Each update hands off to attack when the team gets the ball,
 * samples whether the opposing carrier is idle or shooting, and refreshes the formation and shared
 * pass. It then sends the carrier's closest non-goal opponent to tackle, block or press, and sets
 * that avatar's closest friend to mark the carrier's closest friend.
 */
using System.Linq;
using UnityEngine;

namespace Metegol.Ai.Team
{
    class Defend : TeamState
    {
        private bool m_BallHolderDontMove;
        private bool m_BallHolderIsShooting;

        public Defend()
        {
            
        }

        public override void Enter()
        {
            AiTeam.CurrentPhase = MelvoNia.Constants.Game.EGamePhase.Defense;

            base.Enter();

            SetCurrentCenterCaller(null);
        }

        public override void Update()
        {
            // Switches to attack but does not return, so the rest of this update still runs.
            if (Team.HasTheBall())
            {
                AiTeam.Attack();
            }

            UpdateBallHolderStatus();

            UpdateFormation(false);

            base.Update();

            UpdateDefense();


        }

        public override void OnDrawGizmos()
        {
        }

        protected void UpdateDefense()
        {
            if (OpponentTeam.HasTheBall() && Team.HasTheBall())
            {
                this.LogDebug("problem still there");
            }


            if (OpponentTeam.HasTheBall())
            {
                // First throws when every entry is a goal avatar, so at least one non-goal avatar
                // must be listed, and AiBallHolder must be set whenever the opponent has the ball.
                AiAvatar closestToBallHolder = AiBallHolder.ClosestEnnemies.First(T => !T.Value.IsGoal).Value;

                if (m_BallHolderDontMove || m_BallHolderIsShooting)
                {
                    if (AiBallHolder != closestToBallHolder)
                        closestToBallHolder.Tackling(AiBallHolder);
                }
                else if (AiBallHolder.Position.z > closestToBallHolder.Position.z)
                {
                    SetCurrentBlocker(closestToBallHolder);
                }
                else
                {
                    SetCurrentPresser(closestToBallHolder);
                }

                SetCurrentMarker(closestToBallHolder.ClosestFriend, AiBallHolder.ClosestFriend);
            }
        }

        protected void UpdateBallHolderStatus()
        {
            if (BallHolder == null)
            {
                m_BallHolderDontMove = false;
                m_BallHolderIsShooting = false;
                return;
            }

            m_BallHolderDontMove = AiBallHolder.IsInIdle();
            m_BallHolderIsShooting = AiBallHolder.IsShooting();
        }
    }
}
