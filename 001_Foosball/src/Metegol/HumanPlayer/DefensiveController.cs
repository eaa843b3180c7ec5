/*
 * Adds swapping and tackling on top of the base controller's input handling. Pressing A ranks
 * eligible teammates by distance to the ball and by whether the ball is heading their way, then
 * selects the best; further presses within 0.4 seconds step down that same ranking, and a slower
 * press builds a fresh one. Pressing B tackles along the last stick direction, or along the
 * avatar's facing when the stick is idle.
 */
using UnityEngine;
using System.Collections.Generic;
using MelvoNia.HumanPlayer;
using Metegol.Avatar;
using Metegol.Ball;

namespace Metegol.HumanPlayer
{
    //================================================================================================//
    public class DefensiveController : BaseController
    {
        //------------------------------------------------------------------------------------------------------------//
        public DefensiveController(MelvoNia.HumanPlayer.HumanPlayer<IAvatar, Team.ITeam> humanPlayer)
            : base(humanPlayer)
        {
        }

        //------------------------------------------------------------------------------------------------------------//
        public override void ButtonA(bool pressed, bool transit)
        {
            if (!IsControllerValid()) {
                return;
            }

            // Swap can be withheld by the current context even while the controller is valid.
            if (!CanDo(HumanPlayer.ECommand.Swap)) {
                return;
            }

            if (pressed && transit)
            {
                // Control is changed through the human player rather than directly, so the human
                // player's own SetControllable path handles the hand-over.
                DataTable dataTable = m_HumanPlayer.DataTable as DataTable;
                IAvatar avatar = SelectAvatar(m_HumanPlayer.Team.Avatars, dataTable.Ball);

                if (avatar != null)
                {
                    m_HumanPlayer.SetControllable(avatar);
                }
            }
        }

        //------------------------------------------------------------------------------------------------------------//
        public override void ButtonB(bool pressed, bool transit)
        {
            if (!CanDo(HumanPlayer.ECommand.Tackle)) {
                return;
            }

            if (transit && pressed)
            {
                // The stored axis can be zero after the reversal filter or an idle stick, so a
                // near-zero direction falls back to the avatar's facing.
                Vector3 tackleDir = m_LastAxis.NormalizedSafe();
                if (tackleDir.sqrMagnitude < 0.0001f)
                {
                    tackleDir = m_Controllable.Forward;
                }

                m_Controllable.Tackle(tackleDir);
            }
        }

        //------------------------------------------------------------------------------------------------------------//
        //
        // ATTRIBUTES
        //
        private const float c_CycleTime = 0.4f;
        /// <summary>
        /// Ranked swap candidates, highest score first; m_AvatarIndex is the one last returned and
        /// m_LastButtonATime the time of the last A press.
        /// </summary>
        private List<JalbeVio.Pair<IAvatar, float>> m_Avatars = new List<JalbeVio.Pair<IAvatar, float>>();
        private float m_LastButtonATime;
        private int m_AvatarIndex;

        //------------------------------------------------------------------------------------------------------------//
        private IAvatar SelectAvatar(IAvatar[] avatars, IBall ball)
        {
            // The time is refreshed on every press, so a chain of presses each under 0.4 seconds
            // apart keeps stepping through one ranking.
            if ((Time.time - m_LastButtonATime) > c_CycleTime)
            {
                m_Avatars.Clear();
            }

            m_LastButtonATime = Time.time;

            if (m_Avatars.Count == 0)
            {
                // The first press of a chain returns the top-ranked candidate.
                FillAvatarList(avatars, ball);
                m_AvatarIndex = 0;
                
                if (m_Avatars.Count > 0)
                {
                    return m_Avatars[m_AvatarIndex].A;
                }
            }
            else
            {
                // Wrapping past the end returns to the top; with a single candidate the list is
                // rebuilt first, so a newly eligible teammate can appear. Example: list [X], next
                // press makes the index 1, rebuild, index 0.
                if ((++m_AvatarIndex) >= m_Avatars.Count)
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

            // Reached when every teammate was filtered out; ButtonA then keeps the current avatar.
            JalbeVio.Logger.Log("Error", "DefensiveController.SelectAvatar failed choosing a player");
            return null;
        }

        //------------------------------------------------------------------------------------------------------------//
        private void FillAvatarList(IAvatar[] avatars, IBall ball)
        {
            // Ball direction is normalized when moving and stays zero when still.
            Vector3 ballDir = ball.Velocity;
            float ballVelocity = ballDir.magnitude;
            if (ballVelocity > 0.0f)
            {
                ballDir /= ballVelocity;
            }

            m_Avatars.Clear();

            foreach (IAvatar avatar in avatars)
            {
                if (avatar.IsGoalKeeper())
                {
                    continue;
                }

                if (avatar.HasTheBall())
                {
                    continue;
                }

                // Teammates held by another human are skipped, but the avatar this controller
                // drives is kept and scored -1.
                if (avatar.IsControlled && m_Controllable != avatar)
                {
                    continue;
                }

                // Avatars busy with an action, tackling, dribbling, falling, vanished or stunned
                // cannot be swapped to.
                if (avatar.IsPerformingAction() || avatar.IsTackling() || avatar.IsDribbling() || avatar.IsFalling() || avatar.IsVanished() || avatar.IsStunned())
                {
                    continue;
                }

                float selectionValue = ComputeSelectionValue(avatar, ball, ballDir, ballVelocity);
                JalbeVio.Pair<IAvatar, float> pair = new JalbeVio.Pair<IAvatar, float>(avatar, selectionValue);
                InsertPairToList(ref m_Avatars, pair);
            }
        }

        //------------------------------------------------------------------------------------------------------------//
        private float ComputeSelectionValue(IAvatar avatar, IBall ball, Vector3 ballDir, float ballVelocity)
        {
            Vector3 avatar_ball_Dir = avatar.Position - ball.Position;
            float avatar_ball_Length = avatar_ball_Dir.magnitude;

            if (avatar_ball_Length > 0.0001f)
            {
                avatar_ball_Dir /= avatar_ball_Length;
            }

            float selectionValue = 0.0f;

            if (avatar == m_Controllable)
            {
                // The current avatar scores -1, which normally ranks it last so a swap moves away
                // from it.
                return -1.0f;
            }

            // Score is 1.5 × (dot + 1) + (50 − distance), so distance dominates and direction adds
            // at most 3. Example: 10 units away with the ball heading at the avatar gives 3 + 40 =
            // 43; 8 units away with the ball heading away gives 0 + 42 = 42. A still ball gives
            // every avatar 1.5.
            if (ballVelocity > 0.001f)
            {
                selectionValue = Vector3.Dot(avatar_ball_Dir, ballDir);
            }

            float distanceValue = 50.0f - avatar_ball_Length;
            selectionValue++;
            selectionValue *= 1.5f;
            selectionValue += distanceValue;

            return selectionValue;
        }

        //------------------------------------------------------------------------------------------------------------//
        private void InsertPairToList(ref List<JalbeVio.Pair<IAvatar, float>> lst, JalbeVio.Pair<IAvatar, float> pair)
        {
            int i = 0;
            bool notYetInserted = true;
            for (; notYetInserted && i < lst.Count; i++)
            {
                // Keeps descending order; an equal score goes before the existing entry, so later
                // teammates win ties.
                if (pair.B >= lst[i].B)
                {
                    lst.Insert(i, pair);
                    notYetInserted = false;
                    break;
                }
            }

            if (notYetInserted)
            {
                lst.Add(pair);
            }
        }

        //------------------------------------------------------------------------------------------------------------//
        private void SelectDirectionForTackle(ref Vector3 tackleDir)
        {
            DataTable dataTable = m_HumanPlayer.DataTable as DataTable;
            IBall ball = dataTable.Ball;
            Vector3 ballPos = ball.Position;
            // Within a squared distance of 12 (about 3.46 units) the target is a predicted ball
            // position, and the given tackle direction snaps to it when close enough in angle.
            Vector3 avatarDir = ballPos - m_Controllable.Position;

            float sqrDist = avatarDir.sqrMagnitude;
            const float c_MaxDistSq = 12f;
            if (sqrDist < c_MaxDistSq)
            {
                Vector3 ballVelocity = ball.Velocity;
                // sqrDist is reused to hold distance / 4; with distance 3 the ball is projected
                // 0.75 × 0.5 = 0.375 seconds of velocity ahead.
                sqrDist = Mathf.Sqrt(sqrDist) / 4;
                if (ball.Holder != null)
                {
                    // A held ball is predicted from its holder's facing and current speed.
                    ballVelocity = ball.Holder.Forward * ball.Holder.CurrentSpeed;
                }
                ballPos += ballVelocity * sqrDist * 0.5f;

                avatarDir = ballPos - m_Controllable.Position;
                avatarDir = avatarDir.NormalizedSafe();
                // Higher Defense widens the snap cone: Defense 0.3 requires a dot above 0.7, about
                // 45.6 degrees either side.
                if (Vector3.Dot(avatarDir, tackleDir) > 1f - m_Controllable.Stats.Defense)
                {
                    tackleDir = avatarDir;
                }
            }
        }
    }
}
