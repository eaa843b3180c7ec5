/*
 * Timed state that moves a team into a set-piece formation before play resumes. Entry sets the
 * phase and computes home positions, either for a touch (ball projected onto the field edge) or
 * for a kick-off (fixed slots on the team's side). It then snaps avatars there and counts each one
 * as moving, and callbacks registered through EndAction count them back down. Once none are moving
 * and a minimum time has passed, the attacking ball holder gets the ball and
 * AiTeam.OnFormationMatched is called. Abort freezes the state.
 */
using PassToTen.Ai.Avatar;
using MelvoNia.Config;
using static MelvoNia.Constants.Game;
using UnityEngine;
using JalbeVio;
using JalbeVio.Event;

namespace PassToTen.Ai.Team
{
    internal class MatchToFormation : TimedTeamState
    {
        /// <summary>
        /// Shared by all instances and read once from the Ai config under
        /// "MatchToFormationMinDuration", guarded by s_Initialized.
        /// </summary>
        private static float s_MinTime = 1.0f;

        private static float c_Margin = 0.5f;

        /// <summary>
        /// Number of avatars not yet reported in place; each InPlace call lowers it, and it keeps
        /// falling below zero after matching.
        /// </summary>
        private int m_PlayerInMove;

        private EGamePhase m_Phase;
        private Vector3 m_BallPosition;
        private bool m_IsAborted;

        private AiAvatar m_BallHolder;

        private static bool s_Initialized;

        public MatchToFormation(EGamePhase phase, Vector3 ballPosition)
        {
            m_Phase = phase;
            m_BallPosition = ballPosition;
            // Flattened so that the edge projection in UpdateFormationTouch works in the
            // horizontal plane.
            m_BallPosition.y = 0f;

            if (!s_Initialized)
            {
                var config = Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Ai) as ConfigAi;
                s_MinTime = config.TryGetvalue("MatchToFormationMinDuration");

                s_Initialized = true;
            }
        }

        public override void Enter()
        {
            base.Enter();

            AiTeam.CurrentPhase = m_Phase;
            SetFormation();

            m_PlayerInMove = 0;
            foreach (AiAvatar avatar in AvatarsAi)
            {
                avatar.SetInstantHomePosition();
                SetEvents(avatar);
            }
        }

        public override void Update()
        {
            // Replaces the base update, so no formation refresh or ball catch runs here;
            // DataTable.IsGameOver also triggers the time-out early.
            m_Time -= Time.deltaTime;

            if (!m_IsAborted)
            {
                if (m_Time < 0f || DataTable.IsGameOver())
                {
                    TimeOut();
                }
                // Requires at least s_MinTime since Enter: with m_TimeOut 3 and s_MinTime 1,
                // matching can start once m_Time is 2 or less.
                if (m_PlayerInMove <= 0 && m_Time <= (m_TimeOut - s_MinTime))
                {
                    FormationMatched();
                    // Decrementing on each matched frame drives the count down from 0;
                    // FormationMatched passes true only once it has reached -10.
                    m_PlayerInMove--;
                }
            }
        }

        public override void Exit()
        {
            base.Exit();

            foreach (AiAvatar avatar in AvatarsAi)
            {
                avatar.LockedByTeam = false;
            }
        }

        protected override void TimeOut()
        {
            if (!m_IsAborted)
            {
                foreach (AiAvatar avatar in AvatarsAi)
                {
                    // Teleports each avatar to its home and issues a zero move.
                    avatar.AvatarControlled.Transform.position = avatar.HomePosition;
                    avatar.AvatarControlled.Move(Vector3.zero, EMoveType.NormalWithoutTurnBack);
                }

                m_PlayerInMove = 0;
            }
        }

        public void Abort()
        {
            m_IsAborted = true;
        }

        private void UpdateFormationTouch()
        {
            AiAvatar avatarToCatch = null;
            // A ball at (3,0,4) with Radius 10 becomes (0.6,0,0.8) * 10.5 = (6.3,0,8.4), just
            // beyond the edge.
            m_BallPosition = m_BallPosition.NormalizedSafe() * (Field.Radius + 0.5f);

            if (m_Phase == EGamePhase.Attack)
            {
                avatarToCatch = AiTeam.GetClosestAvatar(m_BallPosition, null);
                avatarToCatch.HomePosition = m_BallPosition;
                m_BallHolder = avatarToCatch;
            }

            for (int i = 0; i < AvatarsAi.Count; i++)
            {
                if (avatarToCatch != AvatarsAi[i])
                {
                    Vector3 deltaPos = AvatarsAi[i].Position - m_BallPosition;
                    // An avatar within 5 units (squared 25) of the touch point is pushed out to
                    // exactly 5 units along its own direction; farther ones keep their spot.
                    if (deltaPos.sqrMagnitude < 25f)
                    {
                        AvatarsAi[i].HomePosition = m_BallPosition + deltaPos.NormalizedSafe() * 5f;
                    }
                    else
                    {
                        AvatarsAi[i].HomePosition = AvatarsAi[i].Position;
                    }
                }
            }
        }

        private void UpdateFormationKickOff()
        {
            for (int i = 0; i < AvatarsAi.Count; i++)
            {
                if (Team.IsLeftSide)
                {
                    // For i = 0, 1, 2 the directions are (-1,0,-1), (-1,0,0) and (-1,0,1),
                    // normalized and placed at Radius plus the margin; the right side mirrors x.
                    AvatarsAi[i].HomePosition = new Vector3(-1f, 0f, -1f + i).NormalizedSafe() * (Field.Radius + c_Margin);
                }
                else
                {
                    AvatarsAi[i].HomePosition = new Vector3(1f, 0f, -1f + i).NormalizedSafe() * (Field.Radius + c_Margin);
                }

                AvatarsAi[i].SetInstantHomePosition();
            }
        }

        private void InPlace()
        {
            m_PlayerInMove--;
        }

        private void SetFormation()
        {
            switch (AiTeam.CurrentPhase)
            {
                case EGamePhase.Defense:
                case EGamePhase.Attack:
                    UpdateFormationTouch();
                    break;

                case EGamePhase.KickOff:
                case EGamePhase.KickOffVersus:
                    UpdateFormationKickOff();
                    break;

                default:
                    break;
            }
        }

        private void FormationMatched()
        {
            foreach (AiAvatar avatar in AvatarsAi)
            {
                switch (m_Phase)
                {
                    case EGamePhase.Attack:
                    {
                        if (avatar == m_BallHolder)
                        {
                            AiTeam.GiveBallToAvatar(avatar);
                        }

                        break;
                    }
                }
            }

            if (m_PlayerInMove <= -10)
            {
                AiTeam.OnFormationMatched(true);
            }
            else
            {
                AiTeam.OnFormationMatched(false);
            }
        }

        private void SetEvents(AiAvatar avatar)
        {
            // Registers InPlace as the end-of-action callback and counts the avatar as moving
            // until it reports back.
            avatar.EndAction(new EventVV(InPlace), false);
            m_PlayerInMove++;
        }
    }
}
