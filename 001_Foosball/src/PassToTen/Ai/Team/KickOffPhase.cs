/*
 * Kick-off behaviour for one team, driven by the PhaseTeamState cycle. Entry picks a random
 * catcher and sets everyone else to marking. Each update compares the two teams' catchers'
 * distances to the ball and retunes the supporting roles only when the expected outcome changes.
 * The phase ends as soon as anyone holds the ball, and the team and its avatars then return to
 * their default states.
 */
using PassToTen.Ai.Avatar;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PassToTen.Ai.Team
{
    internal class KickOffPhase : PhaseTeamState
    {
        /// <summary>
        /// Expected kick-off outcome for this team; None covers the case where either team still
        /// lacks a catcher.
        /// </summary>
        private enum ESituation
        {
            WillGetBall,
            WillLostBall,
            Draw,
            None
        }

        private AiAvatar m_Catcher;

        /// <summary>
        /// Starts at None, so the first update in which both catchers exist counts as a change and
        /// applies a tactic.
        /// </summary>
        private ESituation m_CurrentSituation = ESituation.None;

        public KickOffPhase(bool offensive)
            : base(offensive)
        {
        }

        protected override bool EnterInAttackPhase()
        {
            // Random.Range with int arguments excludes the upper bound, so every index of
            // AvatarsAi can be picked.
            m_Catcher = AvatarsAi[Random.Range(0, AvatarsAi.Count)];
            SetCurrentBallCatcher(m_Catcher);

            foreach (AiAvatar ava in AvatarsAi)
            {
                if (ava == m_Catcher)
                {
                    continue;
                }

                ava.Marking();
            }

            return true;
        }

        /// <summary>
        /// Same setup as the attack entry: the side does not change how the kick-off catcher is
        /// chosen.
        /// </summary>
        protected override bool EnterInDefendPhase()
        {
            m_Catcher = AvatarsAi[Random.Range(0, AvatarsAi.Count)];
            SetCurrentBallCatcher(m_Catcher);

            foreach (AiAvatar ava in AvatarsAi)
            {
                if (ava == m_Catcher)
                {
                    continue;
                }

                ava.Marking();
            }

            return true;
        }

        /// <summary>
        /// Replaces the ball-movement test: the kick-off lasts until some avatar holds the ball.
        /// </summary>
        protected override bool DoesExitPhase()
        {
            return (BallHolder != null);
        }

        protected override void UpdateAttackPhase()
        {
            UpdateTactic();
        }

        protected override void UpdateDefendPhase()
        {
            UpdateTactic();
        }

        protected override void ExitAttackPhase()
        {
            AiTeam.DefaultState();

            foreach (AiAvatar ava in AvatarsAi)
            {
                ava.DefaultState();
            }
        }

        protected override void ExitDefendPhase()
        {
            AiTeam.DefaultState();

            foreach (AiAvatar ava in AvatarsAi)
            {
                ava.DefaultState();
            }
        }

        private void UpdateTactic()
        {
            // If a catcher is missing, the result is None, and ApplyTactic has no case for it.
            var sit = ESituation.None;
            var changed = false;

            if (OpponentTeam.AiBrain.BallCatcher != null && AiTeam.BallCatcher != null)
            {
                var opponentDistance = (OpponentTeam.AiBrain.BallCatcher.Position - Ball.Position).sqrMagnitude;
                var teamDistance = (AiTeam.BallCatcher.Position - Ball.Position).sqrMagnitude;

                // Squared distances are compared. Team 9 against opponent 10 differs by 1 and
                // gives Draw; team 4 against opponent 16 gives WillGetBall.
                if (Mathf.Abs(opponentDistance - teamDistance) < 2f)
                {
                    sit = ESituation.Draw;
                }
                else if (teamDistance < opponentDistance)
                {
                    sit = ESituation.WillGetBall;
                }
                else
                {
                    sit = ESituation.WillLostBall;
                }
            }

            // Tactics are reapplied only on a change, so avatars keep their roles between frames.
            if (sit != m_CurrentSituation)
            {
                changed = true;
                m_CurrentSituation = sit;
            }

            if (changed)
            {
                ApplyTactic();
            }
        }

        private void ApplyTactic()
        {
            switch (m_CurrentSituation)
            {
                // In a draw, each supporter has an even chance to demark relative to the catcher's
                // controlled avatar or to mark.
                case ESituation.Draw:
                {
                    foreach (AiAvatar avatar in AvatarsAi)
                    {
                        if (avatar == AiTeam.BallCatcher)
                        {
                            continue;
                        }

                        if (Random.value > 0.5f)
                        {
                            if (AiTeam.BallCatcher.AvatarControlled != null)
                            {
                                avatar.Demarking(AiTeam.BallCatcher.AvatarControlled);
                            }
                        }
                        else
                        {
                            avatar.Marking();
                        }
                    }

                    break;
                }

                // When the team expects the ball, every supporter demarks relative to the catcher;
                // with no controlled avatar they are left as they are.
                case ESituation.WillGetBall:
                {
                    foreach (AiAvatar avatar in AvatarsAi)
                    {
                        if (avatar == AiTeam.BallCatcher)
                        {
                            continue;
                        }

                        if (AiTeam.BallCatcher.AvatarControlled != null)
                        {
                            avatar.Demarking(AiTeam.BallCatcher.AvatarControlled);
                        }
                    }

                    break;
                }

                // When the team expects to lose the ball, every supporter marks.
                case ESituation.WillLostBall:
                {
                    foreach (AiAvatar avatar in AvatarsAi)
                    {
                        if (avatar == AiTeam.BallCatcher)
                        {
                            continue;
                        }

                        avatar.Marking();
                    }

                    break;
                }
            }
        }
    }
}
