/*
 * Moves an AI team's avatars into the formation for a game phase and decides when that formation
 * counts as reached. Enter fixes the ball position, picks a formation by phase, gives each avatar
 * a home position and post, and registers an end-of-move callback on each avatar. The callbacks
 * lower m_PlayerInMove, and Update watches it together with the base-class timer. When the counter
 * reaches zero and the minimum time has passed, FormationMatched hands the ball to the phase's
 * holder and notifies the team. TimeOut snaps the avatars to their home positions, and Abort stops
 * Update from doing either.
 */
using MelvoNia.Config;
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;
using MelvoNia.Formation;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;

namespace Foosball.Ai.Team
{
    internal class MatchToFormation : TimedTeamState
    {

        /// <summary>
        /// The ball height is zeroed so positions are compared on the ground plane. s_MinTime is
        /// read from the AI config only by the first instance constructed, and every later instance
        /// shares that value.
        /// </summary>
        public MatchToFormation(EGamePhase phase, Vector3 ballPosition, bool isFool)
        {
            m_Phase = phase;
            m_BallPosition = ballPosition;
            m_BallPosition.y = 0;
            m_IsFool = isFool;
            if (!s_Initialized)
            {
                var config = Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Ai) as ConfigAi;
                s_MinTime = config.TryGetvalue("MatchToFormationMinDuration");
                s_Initialized = true;
            }
        }

        /// <summary>
        /// Defaults to 1 until the config is read. Update declares a match only once m_Time has
        /// fallen at least this far below m_TimeOut.
        /// </summary>
        private static float s_MinTime = 1f;
        public override void Enter()
        {
            base.Enter();
            // In fool mode the ball is clamped inside the field. Field bounds hold z in their y
            // component. Otherwise the ball keeps its x and snaps to the touchline on its side, so
            // z = -3 becomes BottomLeftBound.y.
            if (m_IsFool)
            {
                m_BallPosition.x = Mathf.Clamp(m_BallPosition.x, Field.BottomLeftBound.x, Field.TopRightBound.x);
                m_BallPosition.z = Mathf.Clamp(m_BallPosition.z, Field.BottomLeftBound.y, Field.TopRightBound.y);
            }
            else if (m_BallPosition.z < 0)
                m_BallPosition.z = Field.BottomLeftBound.y;
            else
                m_BallPosition.z = Field.TopRightBound.y;
            // Must precede SetFormation, which switches on AiTeam.CurrentPhase.
            AiTeam.CurrentPhase = m_Phase;
            SetFormation();
            // Reset before SetEvents adds one for each avatar whose arrival must be reported.
            m_PlayerInMove = 0;
            foreach (var entry in AvatarsAi)
            {
                entry.SetInstantHomePosition();
                SetEvents(entry);
            }
        }

        public override void Update()
        {
            // The timer keeps running after Abort; only the reactions below stop.
            m_Time -= Time.deltaTime;
            if (!m_IsAborted)
            {
                // TimeOut zeroes the counter, so the check below can fire in the same frame.
                if (m_Time < 0)
                    TimeOut();
                if (m_PlayerInMove <= 0 && m_Time <= m_TimeOut - s_MinTime)
                {
                    FormationMatched();
                    m_PlayerInMove--;
                }
            }
        }

        /// <summary>
        /// Clears the team lock on every avatar, including the goalkeeper.
        /// </summary>
        public override void Exit()
        {
            base.Exit();
            foreach (var entry in AvatarsAi)
                entry.LockedByTeam = false;
        }

        /// <summary>
        /// Fills formation slot index with the nearest suitable avatar left in the pool and removes
        /// that avatar from the pool. A slot flagged as ball holder at start assigns nobody and
        /// leaves the pool unchanged.
        /// </summary>
        protected override void SetFormationToAI(ref List<AiAvatar> avatars, int index)
        {
            var player = Team.GetAvatarFormation(index);
            Vector3 pos = player.GetFieldPosition(Team.IsLeftSide, 0f);
            AiAvatar candidate = null;
            if (!player.IsBallHolderAtStart)
                candidate = GetMatchingAvatar(ref avatars, pos, player.Post);
            if (candidate != null)
            {
                candidate.AvatarControlled.Post = player.Post;
                candidate.HomePosition = pos;
            }
        }

        /// <summary>
        /// Teleports every avatar to its home position and issues a zero move. It then zeroes the
        /// counter so Update can declare the match.
        /// </summary>
        protected override void TimeOut()
        {
            if (!m_IsAborted)
            {

                foreach (var entry in AvatarsAi)
                {
                    entry.AvatarControlled.Transform.position = entry.HomePosition;
                    entry.AvatarControlled.Move(Vector3.zero, MelvoNia.Constants.Game.EMoveType.NormalWithoutTurnBack);
                }
                m_PlayerInMove = 0;
            }
        }

        /// <summary>
        /// After this call Update neither times out nor matches.
        /// </summary>
        public void Abort()
        {
            m_IsAborted = true;
        }

        /// <summary>
        /// Used for Attack and Defense. The goalkeeper leaves the pool and is homed on its own
        /// goal, with x clamped to [-18, 18]. In Attack the avatar closest to the ball becomes ball
        /// holder and is taken out before the four slots are filled.
        /// </summary>
        private void UpdateFormationTouch()
        {
            Team.SetFormation(AiTeam.CurrentPhase, m_BallPosition);
            List<AiAvatar> avatars = new List<AiAvatar>();
            avatars.AddRange(AvatarsAi);
            if (AiTeam.GoalKeeper != null)
            {
                avatars.Remove(AiTeam.GoalKeeper);
                AiTeam.GoalKeeper.HomePosition = new Vector3(Mathf.Clamp(Team.OwnGoal.Position.x, -18f, 18f), Team.OwnGoal.Position.y, Team.OwnGoal.Position.z);
                AiTeam.GoalKeeper.AvatarControlled.Post = EPost.Goalkeeper;
            }

            AiAvatar ballHolder = null;
            if (m_Phase == EGamePhase.Attack)
            {
                ballHolder = AiTeam.GetClosestAvatar(ref avatars, m_BallPosition);
                m_BallHolder = ballHolder;
                avatars.Remove(ballHolder);
            }

            // Four outfield slots, 0 to 3; the goalkeeper was handled above.
            for (int i = 0; i < 4; i++)
                SetFormationToAI(ref avatars, i);

            if (m_Phase == EGamePhase.Attack)
            {
                // The ball holder is pushed horizontally away from the average target home of the
                // other outfield avatars. For example, ball (0,0,10) and average (0,0,4) give
                // direction (0,0,1), so the holder's home becomes (0,0,10.7), or (0,0,11.4) in
                // fool mode.
                Vector3 averagePos = Vector3.zero;
                int count = 0;
                foreach (var entry in AvatarsAi)
                {
                    if (entry.IsGoal) continue;
                    if (entry.AvatarControlled.HasTheBall()) continue;
                    averagePos += entry.TargetHomePosition;
                    count++;
                }
                averagePos /= count;
               
                if (!m_IsFool)
                    m_BallPosition += (m_BallPosition - averagePos).NormalizedSafe().NoY() * 0.7f;
                else
                    m_BallPosition += (m_BallPosition - averagePos).NormalizedSafe().NoY() * 1.4f;
                ballHolder.HomePosition = m_BallPosition;
            }
        }

        /// <summary>
        /// For corner attacks, slot 0 is the taker. Its home is moved 0.7 units further from the
        /// origin along the same direction, so (30,0,20), at about 36.06, goes to about 36.76. That
        /// avatar becomes m_BallHolder, and slots 1 to 3 are filled normally.
        /// </summary>
        private void UpdateFormationCorner()
        {
            Team.SetFormation(AiTeam.CurrentPhase, m_BallPosition);
            List<AiAvatar> avatars = new List<AiAvatar>();
            avatars.AddRange(AvatarsAi);
            if (AiTeam.GoalKeeper != null)
            {
                avatars.Remove(AiTeam.GoalKeeper);
                AiTeam.GoalKeeper.HomePosition = new Vector3(Mathf.Clamp(Team.OwnGoal.Position.x, -18f, 18f), Team.OwnGoal.Position.y, Team.OwnGoal.Position.z);
                AiTeam.GoalKeeper.AvatarControlled.Post = EPost.Goalkeeper;
            }

            var player = Team.GetAvatarFormation(0);
            Vector3 pos = player.GetFieldPosition(Team.IsLeftSide, 0f);
            AiAvatar candidate = null;
            if (!player.IsBallHolderAtStart)
                candidate = GetMatchingAvatar(ref avatars, pos, player.Post);
            if (candidate != null)
            {
                candidate.AvatarControlled.Post = player.Post;
                candidate.HomePosition = pos.NormalizedSafe() * (pos.magnitude + 0.7f);
                m_BallHolder = candidate;
            }

            for (int i = 1; i < 4; i++)
                SetFormationToAI(ref avatars, i);
        }

        /// <summary>
        /// For a goal kick, the goalkeeper is homed at the 6m point of the goal on its own side,
        /// and all four outfield slots are filled.
        /// </summary>
        private void UpdateGoalKick()
        {
            Team.SetFormation(AiTeam.CurrentPhase, m_BallPosition);
            List<AiAvatar> avatars = new List<AiAvatar>();
            avatars.AddRange(AvatarsAi);
            if (AiTeam.GoalKeeper != null)
            {
                avatars.Remove(AiTeam.GoalKeeper);
                if (Team.IsLeftSide)
                    AiTeam.GoalKeeper.HomePosition = Field.LeftGoal6m.position;
                else
                    AiTeam.GoalKeeper.HomePosition = Field.RightGoal6m.position;
                AiTeam.GoalKeeper.AvatarControlled.Post = EPost.Goalkeeper;
            }

            for (int i = 0; i < 4; i++)
                SetFormationToAI(ref avatars, i);
        }

        /// <summary>
        /// Callback for an ordinary avatar reaching its spot.
        /// </summary>
        private void InPlace()
        {
            m_PlayerInMove--;
        }

        /// <summary>
        /// Outside KickOff, the ball holder's arrival sets the counter to -10. This satisfies
        /// Update's check even if others are still moving, and makes FormationMatched report true.
        /// </summary>
        private void BallHolderInPlace()
        {
            if (m_Phase != EGamePhase.KickOff)
                m_PlayerInMove = -10;
            else
                m_PlayerInMove--;
        }

        /// <summary>
        /// Phases not listed here leave the formation unchanged. KickOff also marks the striker as
        /// the future ball holder.
        /// </summary>
        private void SetFormation()
        {
            switch (AiTeam.CurrentPhase)
            {
                case EGamePhase.Attack:
                case EGamePhase.Defense:
                    UpdateFormationTouch();
                    break;

                case EGamePhase.KickOff:
                    UpdateFormation(true, 0f);
                    AiTeam.FuturBallHolder = AvatarsAi.Find((T) => T.AvatarControlled.Post == EPost.Striker);
                    break;

                case EGamePhase.KickOffVersus:
                case EGamePhase.GoalKickVersus:
                case EGamePhase.LeftCornerDefense:
                case EGamePhase.RightCornerDefense:
                    UpdateFormation(true, 0f);
                    break;

                case EGamePhase.LeftCornerAttack:
                case EGamePhase.RightCornerAttack:
                    UpdateFormationCorner();
                    break;

                case EGamePhase.GoalKick:
                    UpdateGoalKick();
                    break;
            }
        }
        /// <summary>
        /// Gives the ball according to phase: the goalkeeper on a goal kick, m_BallHolder in Attack
        /// and corner attacks, and the striker at kick-off. It then reports true only if the
        /// counter has reached -10.
        /// </summary>
        private void FormationMatched()
        {
            foreach (var entry in AvatarsAi)
            {
                switch (m_Phase)
                {
                    case EGamePhase.GoalKick:
                        if (entry.IsGoal)
                            AiTeam.GiveBallToAvatar(entry);
                        break;

                    case EGamePhase.Attack:
                        if (entry == m_BallHolder)
                            AiTeam.GiveBallToAvatar(entry);
                        break;

                    case EGamePhase.KickOff:
                        if (entry.AvatarControlled.Post == EPost.Striker)
                            AiTeam.GiveBallToAvatar(entry);
                        break;

                    case EGamePhase.LeftCornerAttack:
                    case EGamePhase.RightCornerAttack:
                        if (entry == m_BallHolder)
                            AiTeam.GiveBallToAvatar(entry);
                        break;
                }
            }
            if (m_PlayerInMove <= -10)
                AiTeam.OnFormationMatched(true);
            else
                AiTeam.OnFormationMatched(false);
        }

        /// <summary>
        /// The phase's ball holder is counted and gets BallHolderInPlace, then the method returns
        /// early. Other goalkeepers get no callback and are not counted. Every remaining avatar is
        /// counted and gets InPlace.
        /// </summary>
        private void SetEvents(AiAvatar avatar)
        {
            switch (m_Phase)
            {
                case EGamePhase.GoalKick:
                    if (avatar.IsGoal)
                    {
                        m_PlayerInMove++;
                        avatar.EndAction(new JalbeVio.Event.EventVV(BallHolderInPlace));
                        return;
                    }
                    break;

                case EGamePhase.Attack:
                    if (avatar == m_BallHolder)
                    {
                        m_PlayerInMove++;
                        avatar.EndAction(new JalbeVio.Event.EventVV(BallHolderInPlace),false, m_IsFool);
                        return;
                    }
                    break;

                case EGamePhase.LeftCornerAttack:
                case EGamePhase.RightCornerAttack:
                    if (avatar == m_BallHolder)
                    {
                        m_PlayerInMove++;
                        avatar.EndAction(new JalbeVio.Event.EventVV(BallHolderInPlace));
                        return;
                    }
                    break;
            }


            if (avatar.IsGoal)
                avatar.EndAction(null);
            else
            {
                avatar.EndAction(new JalbeVio.Event.EventVV(InPlace));
                m_PlayerInMove++;
            }
        }

        /// <summary>
        /// Picks the avatar with the smallest squared distance, dividing it by 100 when its stats
        /// match the post. A matching avatar therefore wins unless it is more than ten times
        /// further away: at 20 units it scores 400/100 = 4, beating a non-matching avatar at 3
        /// units, which scores 9. An empty pool yields null.
        /// </summary>
        private AiAvatar GetMatchingAvatar(ref List<AiAvatar> avatars, Vector3 position, EPost post)
        {
            float minDistance = float.MaxValue;
            AiAvatar ret = null;
            foreach (var entry in avatars)
            {
                float distance = (entry.Position - position).sqrMagnitude;
                if (entry.AvatarControlled.Stats.IsMatchingPost(post))
                    distance /= 100;
                if (distance < minDistance)
                {
                    minDistance = distance;
                    ret = entry;
                }
            }
            avatars.Remove(ret);
            return ret;
        }

        /// <summary>
        /// Number of pending arrival callbacks; -10 marks that the ball holder arrived.
        /// </summary>
        private int m_PlayerInMove;
        private EGamePhase m_Phase;
        private Vector3 m_BallPosition;
        private bool m_IsFool;
        private bool m_IsAborted;
        /// <summary>
        /// Set only by the Attack and corner-attack formations.
        /// </summary>
        private AiAvatar m_BallHolder;
        private static bool s_Initialized;
    }
}
