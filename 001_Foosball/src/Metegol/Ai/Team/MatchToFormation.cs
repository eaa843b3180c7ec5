/*
 * Moves an AI team into a set-piece formation before play resumes. The constructor fixes the
 * target phase and reads a shared minimum duration once from the AI config. Enter sets the phase,
 * assigns home positions and registers an end-of-action callback on each avatar that counts it
 * into place. Update counts down on its own, reports the matched formation once every avatar is in
 * place and the minimum time has passed, and on timeout teleports every avatar home. Abort freezes
 * both checks, and Exit releases every avatar from the team lock.
 */
using static MelvoNia.Constants.Game;
using MelvoNia.Config;
using JalbeVio;
using UnityEngine;

namespace Metegol.Ai.Team
{
    class MatchToFormation : TimedTeamState
    {
        private int m_PlayerInMove;
        private EGamePhase m_Phase;
        private Vector3 m_BallPosition;
        private bool m_IsFool;
        private bool m_IsAborted;

        private static float s_MinTime =1f;
        private static bool s_Initialized;

        public MatchToFormation(EGamePhase phase, Vector3 ballPosition, bool isFool)
        {
            m_Phase = phase;
            m_BallPosition = ballPosition;
            m_BallPosition.y = 0;
            m_IsFool = isFool;
            // The minimum duration is static, so only the first instance reads it and later
            // instances reuse that value.
            if (!s_Initialized)
            {
                ConfigAi config = Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Ai) as ConfigAi;
                s_MinTime = config.TryGetvalue("MatchToFormationMinDuration");
                s_Initialized = true;
            }
        }

        public override void Enter()
        {
            base.Enter();

            if (m_BallPosition.z < 0)
            {
                // Field bounds keep depth in their y component, so the ball's z snaps to the near
                // or far edge by its sign.
                m_BallPosition.z = Field.BottomLeftBound.y;
            }
            else
            {
                m_BallPosition.z = Field.TopRightBound.y;
            }

            AiTeam.CurrentPhase = m_Phase;

            SetFormation();

            // Counts avatars still moving: SetEvents adds one per avatar and each InPlace callback
            // removes one.
            m_PlayerInMove = 0;
            foreach (AiAvatar avatarItem in AvatarsAi)
            {
                avatarItem.SetInstantHomePosition();
                SetEvents(avatarItem);
            }
        }

        public override void Update()
        {
            // Counts down here instead of calling base.Update, so no ball catching or situation
            // evaluation runs while the formation forms.
            m_Time -= Time.deltaTime;

            if (!m_IsAborted)
            {
                if (m_Time < 0)
                {
                    TimeOut();
                }

                // Requires at least s_MinTime since Enter: with a timeout of 5 and a minimum of 1,
                // m_Time must have fallen to 4.
                if (m_PlayerInMove <= 0 && m_Time <= m_TimeOut - s_MinTime)
                {
                    FormationMatched();
                    m_PlayerInMove--;
                }
            }
        }

        public override void Exit()
        {
            base.Exit();

            foreach (AiAvatar avatarItem in AvatarsAi)
            {
                avatarItem.LockedByTeam = false;
            }
        }

        protected override void TimeOut()
        {
            if (!m_IsAborted)
            {
                foreach (AiAvatar avatarItem in AvatarsAi)
                {
                    // Snaps each avatar to its home and sends a zero move; zeroing the counter
                    // afterwards lets the match check in the same update pass, since m_Time is
                    // already below the minimum-time threshold.
                    avatarItem.AvatarControlled.Transform.position = avatarItem.HomePosition;
                    avatarItem.AvatarControlled.Move(Vector3.zero, EMoveType.NormalWithoutTurnBack);
                }

                m_PlayerInMove = 0;
            }
        }

        public void Abort()
        {
            m_IsAborted = true;
        }

        private void UpdateGoalKick()
        {
            for (int i = 0; i < AvatarsAi.Count; i++)
            {
                if (Team.TeamIdentifier == (int)EGoal.Left)
                {
                    // Spreads avatars on a 7-unit arc mirrored on x per side: for the left team i
                    // 0, 1 and 2 give about (-4.95, 0, -4.95), (-7, 0, 0) and (-4.95, 0, 4.95).
                    AvatarsAi[i].HomePosition = new Vector3(-1, 0, -1 + i).NormalizedSafe() * 7;
                }
                else
                {
                    AvatarsAi[i].HomePosition = new Vector3(1, 0, -1 + i).NormalizedSafe() * 7;
                }

                AvatarsAi[i].SetInstantHomePosition();
            }
        }

        private void UpdateFool()
        {

        }

        private void InPlace()
        {
            m_PlayerInMove--;
        }

        private void SetFormation()
        {
            // Only kickoff and goal kick phases get positions here; corners and non-fool attack or
            // defense only log a warning and leave home positions unchanged.
            switch (AiTeam.CurrentPhase)
            {
                case EGamePhase.Attack:
                case EGamePhase.Defense:
                    if (m_IsFool)
                    {
                        UpdateFool();
                    }
                    else
                    {
                        this.LogWarning("Bad formation request : " + AiTeam.CurrentPhase);
                    }
                    break;
                case EGamePhase.LeftCornerAttack:
                case EGamePhase.LeftCornerDefense:
                case EGamePhase.RightCornerAttack:
                case EGamePhase.RightCornerDefense:
                    this.LogWarning("Bad formation request : " + AiTeam.CurrentPhase);
                    break;
                case EGamePhase.KickOff:
                case EGamePhase.KickOffVersus:
                case EGamePhase.GoalKick:
                case EGamePhase.GoalKickVersus:
                    UpdateGoalKick();
                    break;
                default:
                    break;
            }
        }

        private void FormationMatched()
        {
            AiTeam.OnFormationMatched(false);
        }

        private void SetEvents(AiAvatar avatar)
        {
            // Registers InPlace as the avatar's end-of-action callback; the counter goes up once
            // per registration and InPlace brings it back down.
            avatar.EndAction(new JalbeVio.Event.EventVV(InPlace), false);

            m_PlayerInMove++;
        }
    }
}
