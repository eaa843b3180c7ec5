/*
 * Adds defensive buttons to the base controller: A swaps the controlled teammate and B tackles.
 * Repeated A presses less than 0.4 seconds apart step through a ranked list of candidates, scored
 * by distance to the ball and by how far they lie along the ball's travel direction; a press after
 * a longer gap rebuilds the ranking. The chosen avatar goes to the human player's SetControllable
 * instead of being set here directly.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using JalbeVio;
using Foosball.Avatar;
using Foosball.Ball;

namespace Foosball.HumanPlayer
{
    public class DefensiveController : BaseController
    {
        public DefensiveController(MelvoNia.HumanPlayer.HumanPlayer<IAvatar, Foosball.Team.ITeam> humanPlayer)
            : base(humanPlayer)
        {
        }

        public override void ButtonA(bool pressed, bool transit)
        {
            if (!IsControllerValid())
            {
                return;
            }

            if (!CanDo(HumanPlayer.ECommand.Swap))
            {
                return;
            }
            
            // Only the press edge swaps; holding A does not repeat.
            if (pressed && transit)
            {
                DataTable dataTable = m_HumanPlayer.DataTable as DataTable;
                IAvatar avatar = SelectAvatar(m_HumanPlayer.Team.Avatars, dataTable.Ball);
                if (avatar != null)
                {
                    // Goes through the human player rather than this controller's own
                    // SetControllable.
                    m_HumanPlayer.SetControllable(avatar);
                }
            }
        }
        public override void ButtonB(bool pressed, bool transit)
        {
            if (!CanDo(HumanPlayer.ECommand.Tackle))
            {
                return;
            }

            if (transit && pressed)
            {
                // Tackles along the last stick direction, or along the avatar's facing when the
                // stick was near neutral (squared length under 0.0001).
                Vector3 tackleDir = m_LastAxis.NormalizedSafe();
                if (tackleDir.sqrMagnitude < 0.0001f)
                {
                    tackleDir = m_Controllable.Forward;
                }
                m_Controllable.Tackle(tackleDir);
            }
        }

        #region Private
        private IAvatar SelectAvatar(IAvatar[] avatars, IBall ball)
        {
            // A gap longer than c_CycleTime restarts from the best candidate; quicker presses
            // continue the current cycle.
            if (Time.time - m_LastButtonATime > c_CycleTime)
            {
                /* Restart the selection order */
                m_Avatars.Clear();
            }
            m_LastButtonATime = Time.time;

            if (m_Avatars.Count == 0)
            {
                FillAvatarList(avatars, ball);
                m_AvatarIndex = 0;
                if (m_Avatars.Count > 0)
                {
                    return m_Avatars[m_AvatarIndex].A;
                }
            }
            else
            {
                // Wraps to the top after the last entry; a one-entry list is rebuilt on the wrap,
                // so a teammate who became eligible can appear.
                if (++m_AvatarIndex >= m_Avatars.Count)
                {
                    if (m_Avatars.Count == 1)
                    {
                        FillAvatarList(avatars, ball);
                    }
                    m_AvatarIndex = 0;
                }
                if (m_AvatarIndex < m_Avatars.Count)
                {
                    return m_Avatars[m_AvatarIndex].A;
                }
            }

            // Reached when no teammate qualifies, e.g. all are goalkeepers, busy, holding the ball
            // or controlled by another player.
            Logger.Log("Error", "DefensiveController.SelectAvatar failed choosing a player");
            return null;
        }
        private void FillAvatarList(IAvatar[] avatars, IBall ball)
        {
            Pair<IAvatar, float> pair;
            // Ball direction normalized by hand; a still ball leaves a zero vector.
            Vector3 nDir = ball.Velocity;
            float mag = nDir.magnitude;
            if (mag > 0f)
            {
                nDir /= mag;
            }

            m_Avatars.Clear();
            for (int i = 0; i < avatars.Length; i++)
            {
                // don't consider the goalkeeper
                if (avatars[i].IsGoalKeeper())
                {
                    continue;
                }
                // don't select a player that holds the ball
                if (avatars[i].HasTheBall())
                {
                    continue;
                }
                // don't select a player already controlled by another controller
                if (avatars[i].IsControlled && m_Controllable != avatars[i])
                {
                    continue;
                }
                // dont select a player that is doing something else
                if (avatars[i].IsPerformingAction() ||
                    avatars[i].IsTackling() ||
                    avatars[i].IsDribbling() ||
                    avatars[i].IsFalling() ||
                    avatars[i].IsVanished() ||
                    avatars[i].IsStunned())
                {
                    continue;
                }

                // Each qualifying teammate is inserted so the list stays sorted by descending
                // score.
                float d = ComputeSelectionValue(avatars[i], ball, nDir, mag);
                pair = new Pair<IAvatar, float>(avatars[i], d);
                InsertPairToList(ref m_Avatars, pair);
            }
        }
        /// <summary>
        /// Score = (50 - distance) + 1.5 * (1 + dot), where dot compares the ball-to-avatar
        /// direction with the ball's travel direction, or is 0 for a nearly still ball. Example: 10
        /// units away directly ahead of a moving ball scores 40 + 3 = 43, directly behind 40 + 0 =
        /// 40. The currently controlled avatar scores -1, below any teammate within 51 units.
        /// </summary>
        private float ComputeSelectionValue(IAvatar avatar, IBall ball, Vector3 ballDir, float ballVelocity)
        {
            Vector3 nAvatarBall = avatar.Position - ball.Position;
            float avatarBallDist = nAvatarBall.magnitude;
            if (avatarBallDist > 0.0001f)
            {
                nAvatarBall /= avatarBallDist;
            }

            float ballAvatarAngle = 0f;
            if (m_Controllable == avatar)
            {
                return -1f;
            }

            if (ballVelocity > 0.001f)
            {
                ballAvatarAngle = Vector3.Dot(nAvatarBall, ballDir);
            }

            float distFactor = 50f - avatarBallDist;
            ballAvatarAngle++;
            const float angleFactor = 1.5f;
            ballAvatarAngle *= angleFactor;

            return distFactor + ballAvatarAngle;
        }
        /// <summary>
        /// Inserts before the first entry with an equal or lower score, keeping highest first and
        /// placing a tie ahead of older pairs; e.g. [43, 40] plus a new 40 becomes [43, new 40,
        /// 40].
        /// </summary>
        private void InsertPairToList(ref List<Pair<IAvatar, float>> lst, Pair<IAvatar, float> pair)
        {
            int i;
            bool notInserted = true;
            for (i = 0; notInserted && i < lst.Count; i++)
            {
                if (pair.B >= lst[i].B)
                {
                    lst.Insert(i, pair);
                    notInserted = false;
                    break;
                }
            }
            if (notInserted)
            {
                lst.Add(pair);
            }
        }
        private void SelectDirectionForTackle(ref Vector3 tackleDir)
        {
            DataTable dataTable = m_HumanPlayer.DataTable as DataTable;
            IBall ball = dataTable.Ball;
            Vector3 ballPos = ball.Position;
            Vector3 avatarBall = ballPos - m_Controllable.Position;
            float sqrMag = avatarBall.sqrMagnitude;

            if (sqrMag < 12f)
            {
                Vector3 ballVelocity = ball.Velocity;
                float mag = Mathf.Sqrt(sqrMag) / 4f;
                if (ball.Holder != null)
                {
                    ballVelocity = ball.Holder.Forward * ball.Holder.CurrentSpeed;
                }
                ballPos += ballVelocity * mag * 0.5f;
                avatarBall = ballPos - m_Controllable.Position;
                avatarBall = avatarBall.NormalizedSafe();
                /* If the direction the avatar is going is almost the same as the direction he want to tackle
                 * Then make sure both direction are the same to avoid flipping between tackle direction */
                if (Vector3.Dot(avatarBall, tackleDir) > (1f - m_Controllable.Stats.Defense))
                {
                    tackleDir = avatarBall;
                }
            }
        }
        #endregion

        #region ConstVariables
        /// <summary>
        /// Longest gap in seconds between A presses that still continues the same cycle.
        /// </summary>
        private const float c_CycleTime = 0.4f;
        private float m_LastButtonATime;
        private int m_AvatarIndex;
        /// <summary>
        /// Candidates from best to worst score; cleared when the cycle times out.
        /// </summary>
        private List<Pair<IAvatar, float>> m_Avatars = new List<Pair<IAvatar, float>>();
        #endregion
    }
}
