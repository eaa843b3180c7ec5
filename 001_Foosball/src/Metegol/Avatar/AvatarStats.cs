/*
 * Holds an avatar's tuning values and its changing in-match mood, and turns them into energy costs
 * and three-way behaviour bands. Shared static costs are read once from the AI config by the first
 * constructor that finds it; per-instance fields start from Unity serialization and are then
 * replaced by SetStats or scaled by the Modulate overloads. Action methods such as UpdateMove,
 * Shoot or PassSuccess shift Tiredness, Moral, Efficienty, Teamplay and Aggressivity, the Can
 * methods compare the remaining Tiredness with a cost, and the Get methods map current values to
 * enums. SetOwner must run before any mood getter, since each one reads the owner's team.
 */
namespace Metegol.Avatar
{
    using System;
    using static MelvoNia.Constants.Game;
    using UnityEngine;
    using JalbeVio;
    using MelvoNia.Config;

    /// <summary>
    /// Unity serializes the private SerializeField fields, so values set on an asset replace the
    /// initializers below; the static costs are not serialized.
    /// </summary>
    [Serializable]
    public class AvatarStats
    {
        public enum EAggressivity
        {
            Peacefull,
            Neutral,
            Aggressive,
        }

        public enum EEfficienty
        {
            Useless,
            Efficient,
            Perfect,
        }

        public enum EMoral
        {
            Loser,
            Voluntary,
            Confident,
        }

        public enum ETeamPlay
        {
            Selfish,
            Collective,
            Selfless,
        }

        public enum ETiredNess
        {
            Exhausted,
            Shaped,
            OverCharged,
        }

        // Config fields
        static Boolean m_Initialized = false;
        /// <summary>
        /// Static, so every instance shares one set of costs; these initializers stay in effect
        /// until a config load succeeds.
        /// </summary>
        static float s_MoveCost = 0.1f;
        static float s_IdleGain = 0.05f;
        static float s_SprintCost = 0.1f;
        static float s_ShootCost = 0.1f;
        static float s_PassCost = 0.1f;
        static float s_DribbleCost = 0.1f;
        static float s_TackleCost = 0.1f;
        static float s_FallCost = 0.05f;
        static float s_TackledCost = 0.1f;
        static float s_GoalCost = 0.1f;

        // Private fields
        IAvatar m_Owner;
        [SerializeField]
        EPlayerType m_PlayerType;

        // Stiffness
        [SerializeField]
        float m_Speed = 0.3f;
        [SerializeField]
        float m_Tenacity = 0.25f;
        [SerializeField]
        float m_Individualism = 0.5f;

        // Football skillness
        [SerializeField]
        float m_Skill = 0.4f;
        [SerializeField]
        float m_GoalSkill = 0.8f;
        [SerializeField]
        float m_Strength = 0.5f;
        [SerializeField]
        float m_Accuracy = 2f;
        [SerializeField]
        float m_PassStrength = 1.0f;
        [SerializeField]
        float m_ShootStrength = 1.0f;
        [SerializeField]
        float m_HeadShootStrength = 1.0f;

        // Skills
        [SerializeField]
        float m_SprintMaxTime = 0.25f;
        [SerializeField]
        float m_SprintCooldownTime = 1.5f;
        [SerializeField]
        float m_SprintSpeedBonus = 0.2f;
        [SerializeField]
        float m_BallHolderSpeedMalus = 0.15f;
        [SerializeField]
        float m_UseOfRightFootPercent = 0.8f;

        // Avatar datas
        [SerializeField]
        float m_Cleanliness = 0.5f;
        [SerializeField]
        float m_Defense = 0.8f;
        [SerializeField]
        float m_Attack = 0.8f;
        [SerializeField]
        float m_MoveEasiness = 1f;

        // Game stats
        [SerializeField]
        float m_Efficienty = 0.5f;
        /// <summary>
        /// Higher means more energy left: actions subtract from it and idling adds to it.
        /// </summary>
        [SerializeField]
        float m_Tiredness = 1.0f;
        [SerializeField]
        float m_Teamplay = 0.5f;
        [SerializeField]
        float m_Aggressivity = 0.3f;
        [SerializeField]
        float m_Moral = 0.5f;

        public AvatarStats()
        {
            // The flag is set only after the config file is read, so while the manager or the AI
            // config is missing, each new instance tries again.
            if (m_Initialized == false)
            {
                ConfigManager manager = Singleton<ConfigManager>.Instance;
                if (manager != null)
                {
                    ConfigAi configFile = manager.GetConfigFile(EConfigFile.Ai) as ConfigAi;
                    if (configFile != null)
                    {
                        s_MoveCost = configFile.TryGetvalue("MoveEnergyCost");
                        s_IdleGain = configFile.TryGetvalue("IdleEnergyGain");
                        s_SprintCost = configFile.TryGetvalue("SprintEnergyCost");
                        s_ShootCost = configFile.TryGetvalue("ShootEnergyCost");
                        s_PassCost = configFile.TryGetvalue("PassEnergyCost");
                        s_DribbleCost = configFile.TryGetvalue("DribbleEnergyCost");
                        s_TackleCost = configFile.TryGetvalue("TackleEnergyCost");
                        // The fall, tackled and goal values are not read here, so they keep their
                        // initializers.
                        m_Initialized = true;
                    }
                }
            }
        }

        public float Efficienty
        {
            // The multiplier is applied on read and can return more than 1: a stored 0.9 under
            // Ultimate spirit reads as 1.125.
            get
            {
                if (m_Owner.Team != null && m_Owner.Team.TeamSpirit == ESpirit.Ultimate)
                    return m_Efficienty * 1.25f;
                else
                    return m_Efficienty;
            }
            // Every mood setter clamps to 0..1, but only the stored field is clamped, not what the
            // getter returns.
            private set
            {
                m_Efficienty = Mathf.Clamp01(value);
            }
        }

        public float Tiredness
        {
            get
            {
                if (m_Owner.Team != null && m_Owner.Team.TeamSpirit == ESpirit.Physical)
                    return m_Tiredness * 1.25f;
                else
                    return m_Tiredness;
            }
            private set
            {
                m_Tiredness = Mathf.Clamp01(value);
            }
        }

        public float Teamplay
        {
            get
            {
                // Offensive spirit scales the stored value by 0.75, while Collective spirit
                // ignores it and always reports 1.
                if (m_Owner.Team != null)
                {
                    if (m_Owner.Team.TeamSpirit == ESpirit.Offensive)
                        return m_Teamplay * 0.75f;
                    else if (m_Owner.Team.TeamSpirit == ESpirit.Collective)
                        return 1.0f;
                }

                return m_Teamplay;
            }
            private set
            {
                m_Teamplay = Mathf.Clamp01(value);
            }
        }

        public float Aggressivity
        {
            get
            {
                if (m_Owner.Team != null && m_Owner.Team.TeamSpirit == ESpirit.Agressive)
                    return m_Aggressivity * 1.25f;
                else
                    return m_Aggressivity;
            }
            private set
            {
                m_Aggressivity = Mathf.Clamp01(value);
            }
        }

        public float Moral
        {
            get
            {
                if (m_Owner.Team != null && m_Owner.Team.TeamSpirit == ESpirit.Dribble)
                    return m_Moral * 1.25f;
                else
                    return m_Moral;
            }
            private set
            {
                m_Moral = Mathf.Clamp01(value);
            }
        }

        public float GoalSkill
        {
            get
            {
                if (m_Owner.Team != null && m_Owner.Team.TeamSpirit == ESpirit.Fortress)
                    return m_GoalSkill * 1.25f;
                else
                    return m_GoalSkill;
            }
            private set
            {
                m_GoalSkill = Mathf.Clamp01(value);
            }
        }

        public float Speed { get { return m_Speed; } }
        public float Tenacity { get { return m_Tenacity; } }
        public float Individualism { get { return m_Individualism; } }
        public float Skill { get { return m_Skill; } }
        public float Strength { get { return m_Strength; } }
        public float Accuracy { get { return m_Accuracy; } }
        public float ShootStrength { get { return m_ShootStrength; } }
        public float PassStrength { get { return m_PassStrength; } }
        public float HeadShootStrength { get { return m_HeadShootStrength; } }
        public float UseOfRightFootPercent { get { return m_UseOfRightFootPercent; } }
        public float SprintMaxTime { get { return m_SprintMaxTime; } }
        public float SprintCooldownTime { get { return m_SprintCooldownTime; } }
        public float SprintSpeedBonus { get { return m_SprintSpeedBonus; } }
        public float BallHolderSpeedMalus { get { return m_BallHolderSpeedMalus; } }
        public EPlayerType PlayerType { get { return m_PlayerType; } }
        public float Cleanliness { get { return m_Cleanliness; } }
        public float Defense { get { return m_Defense; } }
        public float Attack { get { return m_Attack; } }
        public float MoveEasiness { get { return m_MoveEasiness; } }

        public void UpdateMove()
        {
            // Drains per frame in proportion to frame time: at the default 0.1 and a 0.02 s frame,
            // Tiredness drops by 0.002.
            Tiredness = m_Tiredness - (s_MoveCost * Time.deltaTime);
        }
        public void UpdateIdle()
        {
            Tiredness = m_Tiredness + (s_IdleGain * Time.deltaTime);
        }
        public void Sprint()
        {
            // One-off actions subtract a flat cost; the raw field is read so no team-spirit
            // multiplier leaks into the stored value.
            Tiredness = m_Tiredness - s_SprintCost;
        }
        public void Shoot()
        {
            Tiredness = m_Tiredness - s_ShootCost;
        }
        public void Dribble()
        {
            Tiredness = m_Tiredness - s_DribbleCost;
        }
        public void Tackle()
        {
            Tiredness = m_Tiredness - s_TackleCost;
        }
        public void Pass()
        {
            Tiredness = m_Tiredness - s_PassCost;
        }
        public void Fall()
        {
            // Compound assignments read through the getter, so a spirit multiplier is folded into
            // the stored value: under Dribble spirit with a stored Moral of 0.5, Moral -= 0.05
            // stores clamp01(0.625 - 0.05) = 0.575.
            Aggressivity += s_FallCost;
            Moral -= s_FallCost;
            Efficienty -= s_FallCost;
        }
        public void PassSuccess()
        {
            Moral += s_PassCost;
            // Teamplay is rebuilt from the raw field, so the Offensive or Collective override is
            // not stored back.
            Teamplay = m_Teamplay - s_PassCost;
            Efficienty -= s_PassCost;
        }
        public void PassFailed()
        {
            Moral -= s_PassCost;
            Teamplay = m_Teamplay + s_PassCost;
            Efficienty += s_PassCost;
        }
        public void ShootSuccess()
        {
            Moral += s_ShootCost;
            Efficienty -= s_ShootCost;
        }
        public void ShootFailed()
        {
            Moral -= s_ShootCost;
            Efficienty += s_ShootCost;
        }
        public void DribbleSuccess()
        {
            Moral += s_DribbleCost;
            Efficienty -= s_DribbleCost;
        }
        public void DribbleFailed()
        {
            Moral -= s_DribbleCost;
            Efficienty += s_DribbleCost;
        }
        public void TackleSuccess()
        {
            Moral += s_TackleCost;
            Efficienty -= s_TackleCost;
        }
        public void TackleFailed()
        {
            Moral -= s_TackleCost;
            Efficienty += s_TackleCost;
        }
        public void TackledSuccessfully()
        {
            // Writes the fields directly, so no clamp applies and the values can move outside
            // 0..1.
            m_Aggressivity += s_TackledCost;
            m_Moral -= s_TackledCost;
        }
        public void TackleAvoided()
        {
            m_Aggressivity -= s_TackledCost;
            m_Moral += s_TackledCost;
        }
        public void GoalMarked()
        {
            Moral -= s_GoalCost;
            Aggressivity -= s_GoalCost;
        }
        public void GoalTaken()
        {
            Moral -= s_GoalCost;
            Aggressivity += s_GoalCost;
        }

        public Boolean IsMatchingPost(EPost post)
        {
            // Captain variants match the same post as their plain type; any other player type
            // never matches.
            switch (m_PlayerType)
            {
                case EPlayerType.Attacker:
                case EPlayerType.AttackerCaptain:
                    if (post == EPost.Striker)
                        return true;
                    break;

                case EPlayerType.Supporter:
                case EPlayerType.SupporterCaptain:
                    if (post == EPost.MidField)
                        return true;
                    break;

                case EPlayerType.Defender:
                case EPlayerType.DefenderCaptain:
                    if (post == EPost.Defender)
                        return true;
                    break;

                default:
                    break;
            }

            return false;
        }

        public Boolean CanSprint()
        {
            // Strictly greater and on the raw field: with Tiredness equal to the cost, for example
            // 0.1 and 0.1, the action is refused.
            return m_Tiredness > s_SprintCost;
        }

        public Boolean CanShoot()
        {
            return m_Tiredness > s_ShootCost;
        }

        public Boolean CanDribble()
        {
            return m_Tiredness > s_DribbleCost;
        }

        public Boolean CanTackle()
        {
            return m_Tiredness > s_TackleCost;
        }

        public EAggressivity GetAggressivity()
        {
            // Bands come from the fixed traits; with defaults the lower bound is clamp01(0.4 -
            // 0.25) = 0.15 and the upper 1 - 0.5 = 0.5, so 0.3 gives Neutral. If the lower bound
            // reaches the upper, the first test wins.
            if (Aggressivity <= Mathf.Clamp01(m_Skill - m_Tenacity))
                return EAggressivity.Peacefull;
            else if (Aggressivity >= Mathf.Clamp01(1.0f - m_Individualism))
                return EAggressivity.Aggressive;
            else
                return EAggressivity.Neutral;
        }

        public EEfficienty GetEfficienty()
        {
            // With defaults the lower bound is clamp01(0.3 - 0.5) = 0, so only an Efficienty of 0
            // gives Useless; 0.6 and up gives Perfect.
            if (Efficienty <= Mathf.Clamp01(m_Speed - m_Strength))
                return EEfficienty.Useless;
            else if (Efficienty >= Mathf.Clamp01(1.0f - m_Skill))
                return EEfficienty.Perfect;
            else
                return EEfficienty.Efficient;
        }

        public EMoral GetMoral()
        {
            // With defaults the bands are 0 and 1 - 0.25 = 0.75, so the starting 0.5 gives
            // Voluntary.
            if (Moral <= Mathf.Clamp01(m_Skill - m_Individualism))
                return EMoral.Loser;
            else if (Moral >= Mathf.Clamp01(1.0f - m_Tenacity))
                return EMoral.Confident;
            else
                return EMoral.Voluntary;
        }

        public ETeamPlay GetTeamPlay()
        {
            // With defaults the bands are 0.25 and 0.6; under Collective spirit Teamplay reads 1,
            // which always gives Selfless.
            if (Teamplay <= Mathf.Clamp01(m_Individualism - m_Tenacity))
                return ETeamPlay.Selfish;
            else if (Teamplay >= Mathf.Clamp01(1.0f - m_Skill))
                return ETeamPlay.Selfless;
            else
                return ETeamPlay.Collective;
        }

        public ETiredNess GetTiredNess()
        {
            // Unlike the other bands the lower bound is m_Strength unclamped; with defaults 0.5
            // and 0.7, the starting 1.0 gives OverCharged.
            if (Tiredness <= m_Strength)
                return ETiredNess.Exhausted;
            else if (Tiredness >= Mathf.Clamp01(1.0f - m_Speed))
                return ETiredNess.OverCharged;
            else
                return ETiredNess.Shaped;
        }

        /// <summary>
        /// Replaces the trait fields outright; m_Speed and the mood fields are not among them, so
        /// they keep their current values.
        /// </summary>
        public void SetStats(ConfigAvatars.SAvatarDatas stats)
        {
            m_Tenacity = stats.Tenacity;
            m_Individualism = stats.Individualism;
            m_Skill = stats.Skill;
            m_GoalSkill = stats.GoalSkill;
            m_Strength = stats.Strength;
            m_Accuracy = stats.Accuracy;
            m_ShootStrength = stats.ShootStrength;
            m_HeadShootStrength = stats.HeadShootStrength;
            m_PassStrength = stats.PassStrength;
            m_SprintMaxTime = stats.SprintMaxTime;
            m_SprintCooldownTime = stats.SprintCooldownTime;
            m_SprintSpeedBonus = stats.SprintSpeedBonus;
            m_UseOfRightFootPercent = stats.UseOfRightFootPercent;

            m_Cleanliness = stats.Cleanliness;
            m_Attack = stats.Attack;
            m_Defense = stats.Defense;
            m_MoveEasiness = stats.MoveEasiness;

            m_PlayerType = stats.PlayerType;
        }

        public void Modulate(ConfigAvatars.SAvatarDatas stats)
        {
            // Multiplies in place, so repeated calls compound: a skill of 0.4 modulated twice by
            // 1.1 becomes 0.484.
            m_Individualism *= stats.Individualism;
            m_Skill *= stats.Skill;
            m_GoalSkill *= stats.GoalSkill;
            m_Strength *= stats.Strength;
            m_Tenacity *= stats.Tenacity;
            m_Accuracy *= stats.Accuracy;
            m_ShootStrength *= stats.ShootStrength;
            m_PassStrength *= stats.PassStrength;
            m_HeadShootStrength *= stats.HeadShootStrength;
            m_SprintMaxTime *= stats.SprintMaxTime;
            m_SprintCooldownTime *= stats.SprintCooldownTime;
            m_SprintSpeedBonus *= stats.SprintSpeedBonus;
            m_UseOfRightFootPercent *= stats.UseOfRightFootPercent;
            m_Cleanliness *= stats.Cleanliness;
            m_Attack *= stats.Attack;
            m_Defense *= stats.Defense;
            m_MoveEasiness *= stats.MoveEasiness;
        }

        public void Modulate(ConfigTeams.STeamDatas stats)
        {
            // Scales only the four team-level traits, leaving skills and strengths untouched.
            m_Cleanliness *= stats.Cleanliness;
            m_Attack *= stats.Attack;
            m_Defense *= stats.Defense;
            m_MoveEasiness *= stats.MoveEasiness;
        }

        public void SetOwner(IAvatar owner)
        {
            // Must be set before any mood getter or Get or success/failure method, since those
            // dereference the owner's team.
            m_Owner = owner;
        }
    }
}
