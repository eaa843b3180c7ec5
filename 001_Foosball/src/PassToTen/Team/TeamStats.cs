/*
 * Keeps a team's special-skill gauge and its gain rates per action, its fair-play value, and the
 * time the ball spends on each side of the field. From those times it derives usage percentages
 * and a suggested side. The owning team loads the rates through SetStats and calls the gauge
 * methods each frame. Writes to the gauge are clamped to 0..1.
 */
using System;
using PassToTen.Ai;
using MelvoNia.Config;
using static MelvoNia.Constants.Game;
using UnityEngine;
using JalbeVio;

namespace PassToTen.Team {
    [Serializable]
    public class TeamStats {
        private PassToTen.Team.ITeam m_Owner;
        [SerializeField]
        private float m_DecreaseSpecialSkillValue = 0.03f;
        [SerializeField]
        private float m_IncreaseSpecialSkillValue;
        [SerializeField]
        private float m_SpecialSkill;
        [SerializeField]
        private float[] m_SpecialSkillValues = new float[(int)EAction.Count];
        [SerializeField]
        private float m_FairPlay = 0.25f;
        /// <summary>
        /// Seconds the ball has spent on each side, indexed by ESide. Nothing in this class lowers
        /// them.
        /// </summary>
        private float[] m_BallSideTimes = new float[(int)ESide.Count];
        private ESide m_SuggestedSide = ESide.Middle;
        /// <summary>
        /// Shared by all instances and read from the Ai config once, on the first construction.
        /// Later instances skip the lookup, and if that config is absent the threshold stays at 30.
        /// </summary>
        private static float s_SideChangeMinDif = 30f;
        private static Boolean s_Initialized = false;

        #region Constructor

        public TeamStats() {
            if (!s_Initialized) {
                ConfigAi configAi = (JalbeVio.Singleton<JalbeVio.ConfigManager>.Instance.GetConfigFile(EConfigFile.Ai) as ConfigAi);
                if (configAi != null) {
                    s_SideChangeMinDif = configAi.TryGetvalue("TeamSideChangeMinDif");
                }
                s_Initialized = true;
            }
            // Random.Range with int arguments excludes the upper bound, so the starting suggestion
            // is one of the first two ESide values.
            m_SuggestedSide = (ESide)UnityEngine.Random.Range(0, 2);
        }

        #endregion Constructor

        #region Special Skill

        public Boolean SpecialSkillAvailable() {
            return (m_SpecialSkill >= 1f);
        }

        public Boolean SpecialSkillDisabled() {
            return (m_SpecialSkill <= 0f);
        }

        public void UpdateDecreaseSpecialSkill() {
            // The drain is a rate per second: with the default 0.03, a full gauge empties in about
            // 33 seconds.
            SpecialSkill -= (m_DecreaseSpecialSkillValue * Time.deltaTime);
        }

        public void UpdateIncreaseSpecialSkill() {
            if (SpecialSkill < 1f) {
                SpecialSkill += (m_IncreaseSpecialSkillValue * Time.deltaTime);
            }
        }

        public void KeepTheBallIncreaseSpecialSkill() {
            // Holding the ball adds the KeepBall rate on top of the base fill rate, both scaled by
            // the smoothed frame time. For example, rates of 0.02 and 0.01 fill about 0.03 per
            // second.
            if (SpecialSkill < 1f) {
                SpecialSkill += (m_SpecialSkillValues[(int)EAction.KeepBall] * Time.smoothDeltaTime) + (m_IncreaseSpecialSkillValue * Time.smoothDeltaTime);
            }
        }

        public void ResetSpecialSkill() {
            m_SpecialSkill = 0f;
        }

        public void IncreaseSpecialSkill(EAction action) {
            // The check only blocks gains on a full gauge, and the setter clamps any overshoot, so
            // 0.95 plus 0.2 ends at 1.
            if (SpecialSkill < 1f) {
                SpecialSkill += m_SpecialSkillValues[(int)action];
            }
        }

        #endregion Special Skill

        #region Field Usage

        public void UpdateFieldUsage(ESide side) {
            m_BallSideTimes[(int)side] += Time.deltaTime;
        }

        /// <summary>
        /// Each side's share is rounded on its own, so the three percentages need not add up to
        /// 100: equal times give 33, 33 and 33.
        /// </summary>
        public Vector3 GetFieldUsage() {
            Vector3 usage = new Vector3(m_BallSideTimes[0], m_BallSideTimes[1], m_BallSideTimes[2]);
            float sum = m_BallSideTimes[0] + m_BallSideTimes[1] + m_BallSideTimes[2];
            usage.x = Mathf.Round((usage.x / sum) * 100);
            usage.y = Mathf.Round((usage.y / sum) * 100);
            usage.z = Mathf.Round((usage.z / sum) * 100);
            return usage;
        }

        #endregion Field Usage

        public ESide GetSuggestedSide() {
            // Exterior Switch
            if (m_BallSideTimes[((int)m_SuggestedSide + 1) % (int)ESide.Count] + m_BallSideTimes[((int)m_SuggestedSide + 2) % (int)ESide.Count] < s_SideChangeMinDif &&
                m_BallSideTimes[(int)m_SuggestedSide] > s_SideChangeMinDif) {
                // When the ball has stayed past the threshold on the suggested side while the next
                // two sides in cyclic order together stay under it, the suggestion moves to one of
                // those two at random.
                if (UnityEngine.Random.value >= 0.5f) {
                    m_SuggestedSide = (ESide)(((int)m_SuggestedSide + 1) % (int)ESide.Count);
                }
                else {
                    m_SuggestedSide = (ESide)(((int)m_SuggestedSide + 2) % (int)ESide.Count);
                }
            }

            // Determine best side
            if (m_BallSideTimes[(int)ESide.Left] + s_SideChangeMinDif < m_BallSideTimes[(int)ESide.Middle] &&
                m_BallSideTimes[(int)ESide.Left] + s_SideChangeMinDif < m_BallSideTimes[(int)ESide.Right]) {
                // A side is picked when its time plus the threshold is still below the time on
                // each other side. Because the comparisons are strict, at most one of these three
                // checks can pass.
                m_SuggestedSide = ESide.Left;
            }
            if (m_BallSideTimes[(int)ESide.Middle] + s_SideChangeMinDif < m_BallSideTimes[(int)ESide.Left] &&
                m_BallSideTimes[(int)ESide.Middle] + s_SideChangeMinDif < m_BallSideTimes[(int)ESide.Right]) {
                m_SuggestedSide = ESide.Middle;
            }
            if (m_BallSideTimes[(int)ESide.Right] + s_SideChangeMinDif < m_BallSideTimes[(int)ESide.Left] &&
                m_BallSideTimes[(int)ESide.Right] + s_SideChangeMinDif < m_BallSideTimes[(int)ESide.Middle]) {
                m_SuggestedSide = ESide.Right;
            }
            // Example with a threshold of 30: Left 10, Middle 50 and Right 60 give 40 < 50 and 40
            // < 60, so Left is returned. When no side lags that far behind, the earlier suggestion
            // stands.
            return m_SuggestedSide;

        }

        #region Properties

        public float SpecialSkill {
            get { return m_SpecialSkill; }
            private set { m_SpecialSkill = Mathf.Clamp01(value); }
        }

        public float FairPlay {
            // Needs SetOwner first. A team with the FairPlay spirit reports 0.9 whatever value
            // SetStats loaded.
            get { return ((m_Owner.TeamSpirit == ESpirit.FairPlay) ? 0.9f : m_FairPlay); }
        }

        public Vector3 BallSideTimes {
            get { return new Vector3(m_BallSideTimes[0], m_BallSideTimes[1], m_BallSideTimes[2]); }
        }

        #endregion Properties

        /// <summary>
        /// Copies the gain rates into the array by EAction index. Any action not listed keeps 0 and
        /// adds nothing to the gauge, and the gauge itself is left as it is.
        /// </summary>
        public void SetStats(ConfigTeams.STeamDatas stats) {
            m_FairPlay = stats.FairPlay;
            m_DecreaseSpecialSkillValue = stats.DecreaseSpecialSkillValue;
            m_IncreaseSpecialSkillValue = stats.IncreaseSpecialSkillValue;
            m_SpecialSkillValues[(int)EAction.Shoot] = stats.ShootSpecialSkillValue;
            m_SpecialSkillValues[(int)EAction.Dribble] = stats.DribbleSpecialSkillValue;
            m_SpecialSkillValues[(int)EAction.Pass] = stats.PassSpecialSkillValue;
            m_SpecialSkillValues[(int)EAction.Tackle] = stats.TackleSpecialSkillValue;
            m_SpecialSkillValues[(int)EAction.DodgeTackle] = stats.DodgeTackleSpecialSkillValue;
            m_SpecialSkillValues[(int)EAction.MarkFoul] = stats.MarkFoulSpecialSkillValue;
            m_SpecialSkillValues[(int)EAction.MakeFoul] = stats.MakeFoulSpecialSkillValue;
            m_SpecialSkillValues[(int)EAction.MakeArrest] = stats.MakeArrestSpecialSkillValue;
            m_SpecialSkillValues[(int)EAction.RetakeBall] = stats.RetakeBallSpecialSkillValue;
            m_SpecialSkillValues[(int)EAction.KeepBall] = stats.KeepBallSpecialSkillValue;
        }

        public void SetOwner(PassToTen.Team.ITeam owner) {
            m_Owner = owner;
        }

        public void SetDebugSpecialSkillValue(float value) {
            m_SpecialSkill = Mathf.Clamp01(value);
        }
    }
}
