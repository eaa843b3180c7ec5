/*
 * Defensive-phase controller that adds two actions to the base input handling. A swaps the human
 * to another teammate, and B tackles. Swap candidates are ranked by distance to the ball and by
 * how well they sit along its path. Presses less than 0.4 seconds apart step through that ranking,
 * and a slower press rebuilds it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;
using EPlayerId = MelvoNia.Constants.Game.EPlayerId;
using Debug = JalbeVio.Logger;

namespace PassToTen.HumanPlayer
{
    //---------------------------------------------------------------------
    public class DefensiveController : BaseController
    {
        //---------------------------------------------------------------------
        public DefensiveController( MelvoNia.HumanPlayer.HumanPlayer< PassToTen.Avatar.IAvatar, PassToTen.Team.ITeam > humanPlayer )
            : base(humanPlayer)
        {
        }
        /// <summary>
        /// Acts on the press edge with Swap permission. The change goes through the human player's
        /// SetControllable, not this controller's directly.
        /// </summary>
        public override void ButtonA( bool pressed, bool transit ) 
        {
            if( !IsControllerValid() )
            {
                return;
            }

            if (!CanDo(HumanPlayer.ECommand.Swap))
            {
                return;
            }

            if (pressed && transit)
            {
                DataTable dataTable = m_HumanPlayer.DataTable as DataTable;
                PassToTen.Avatar.IAvatar avatar = SelectAvatar( m_HumanPlayer.Team.Avatars, dataTable.Ball );
                if (avatar != null)
                {
                    m_HumanPlayer.SetControllable( avatar );
                }
            }
        }

        //---------------------------------------------------------------------
        public override void ButtonB( bool pressed, bool transit )
        {
            // The tackle direction is the last stick direction. If the stick was idle, the
            // avatar's facing is used instead.
            if (!CanDo(HumanPlayer.ECommand.Tackle))
            {
                return;
            }

            if (transit && pressed)
            {
                Vector3 dir = m_LastAxis.NormalizedSafe();
                if(dir.sqrMagnitude < 0.0001f)
                {
                    dir = m_Controllable.Forward;
                }

                m_Controllable.Tackle(dir);
            }    
        }

        #region private stuff
        //---------------------------------------------------------------------
        PassToTen.Avatar.IAvatar SelectAvatar( PassToTen.Avatar.IAvatar[] avatars, PassToTen.Ball.IBall ball )
        {
            // Any press more than 0.4 seconds after the previous one discards the ranking. The
            // timestamp updates on every call, so presses kept under 0.4 seconds apart keep
            // cycling the same list.
            if ((Time.time - m_LastButtonATime) > c_CycleTime)
            {
                m_Avatars.Clear();
            }
            m_LastButtonATime = Time.time;

            // N.B: if this is too slow, we can cache this info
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
                // Steps to the next candidate and wraps to the first. The list is rebuilt on wrap
                // only when it held a single entry, so a lone candidate is refreshed while a
                // longer cycle keeps its order.
                m_AvatarIndex++;
                if (m_AvatarIndex >= m_Avatars.Count)
                {
                    // refresh only if we have needed, otherwise we couldn't see the change of
                    // the try to change the current one
                    if(m_Avatars.Count == 1)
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

            Debug.Log("Error", "DefensiveController.SelectAvatar failed choosing a player");
            return null;
        }

        //---------------------------------------------------------------------
        private void FillAvatarList(PassToTen.Avatar.IAvatar[] avatars, PassToTen.Ball.IBall ball)
        {
            // The ball velocity is reduced to a unit direction. A still ball keeps a zero
            // direction, which later gives a dot of 0.
            Pair<PassToTen.Avatar.IAvatar, float> pair;
            Vector3 ballDir = ball.Velocity;
            float ballMag = ballDir.magnitude;
            if (ballMag > 0.0f)
            {
                ballDir /= ballMag;
            }
            m_Avatars.Clear();
            foreach (PassToTen.Avatar.IAvatar avatar in avatars)
            {
                // NOTE: 
                //  * We don't let the user to control the goalkeeper
                //  * We discard the player that has the ball
                //  * We discard if player is controller by other human or not
                if (avatar.Post == MelvoNia.Constants.Game.EPost.Goalkeeper) { continue; }
                if (avatar.HasTheBall()) { continue; }
                // Skips avatars held by another controller, while the avatar this controller
                // already holds stays eligible.
                if (avatar.IsControlled && m_Controllable != avatar) { continue; }

                if( avatar.IsPerformingAction() 
                    || avatar.IsTackling() 
                    || avatar.IsDribbling() 
                    || avatar.IsFalling() 
                    || avatar.IsVanished() 
                    || avatar.IsStunned()
                  ) 
                { 
                    continue; 
                }

                // Each remaining avatar is scored and inserted in order, so the list stays sorted
                // from best to worst.
                float val = ComputeSelectionValue(avatar, ball, ballDir, ballMag);
                pair = new Pair<PassToTen.Avatar.IAvatar, float>(avatar, val);
                InsertPairToList(ref m_Avatars, pair);
            }
        }

        //---------------------------------------------------------------------
        private float ComputeSelectionValue(PassToTen.Avatar.IAvatar avatar, PassToTen.Ball.IBall ball, Vector3 ballDir, float ballVelocity)
        {
            // The score is (50 - distance) + 1.5 * (dot + 1), where dot is the cosine between the
            // ball-to-avatar direction and the ball heading. Example at 10 units: directly ahead
            // of a moving ball scores 40 + 3 = 43, directly behind scores 40 + 0 = 40, and a still
            // ball gives 40 + 1.5 = 41.5.
            Vector3 dir = avatar.Position - ball.Position;
            float dist = dir.magnitude;
            
            if (dist > 0.0001f)
            	dir /= dist;

            float dot = 0;
            // NOTE: we want to consider the already selected player away
            if (avatar == m_Controllable)
            {
                return -1;
            }
            if (ballVelocity > 0.001f)
            {
                dot = Vector3.Dot(dir, ballDir);
            }
            float distValue = 50f - dist;
            dot++;
            dot *= 1.5f;

            return (distValue + dot);
        }

        //---------------------------------------------------------------------
        private void InsertPairToList(ref List<Pair<PassToTen.Avatar.IAvatar, float>> lst, Pair<PassToTen.Avatar.IAvatar, float> pair)
        {
            // Inserts before the first entry whose score is less than or equal to the new one,
            // keeping descending order. A tie places the newer pair ahead. A pair lower than all
            // entries is appended.
            int i = 0;
            bool keepLooping = true;
            for (; keepLooping && i < lst.Count; ++i)
            {
                if (pair.B >= lst[i].B)
                {
                    lst.Insert(i, pair);
                    keepLooping = false;
                }
            }
            if (keepLooping)
            {
                lst.Add(pair);
            }
        }

        /// <summary>
        /// Window in seconds within which repeated A presses cycle the ranking instead of
        /// rebuilding it.
        /// </summary>
        const float c_CycleTime = 0.4f;
        float m_LastButtonATime = 0;
        List<Pair<PassToTen.Avatar.IAvatar, float>> m_Avatars = new List<Pair<PassToTen.Avatar.IAvatar, float>>();
        int m_AvatarIndex;
        #endregion //private stuff
    }
}
