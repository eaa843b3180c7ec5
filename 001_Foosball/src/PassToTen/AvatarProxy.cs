/*
 * A generic avatar proxy with empty decorated hooks, and the per-avatar statistics model.
 * AvatarStats has three kinds of data. Fixed attributes come from config through SetStats and are
 * then scaled by the avatar and team Modulate overloads. State values such as Tiredness, Moral,
 * Teamplay, Aggressivity and Efficienty rise and fall as gameplay events are reported through its
 * methods. Event costs are static and are loaded once from the AI config file. State reads go
 * through properties that apply the owning team's spirit. The Get* methods turn these values into
 * three-level enum bands, using thresholds worked out from the fixed attributes, so SetOwner must
 * be called before any state value is read.
 */
using System;
using Sports.Actor;
using Sports.Avatar;
using JalbeVio.DecoratableBehaviour;
using MelvoNia.Constants;
using MelvoNia.Constants.Debug;
using static MelvoNia.Constants.Game;

namespace PassToTen
{
    namespace Avatar
    {
        /// <summary>
        /// The proxy adds only empty virtual hooks over AAvatarProxy; Reset just forwards to the
        /// base.
        /// </summary>
        public class AvatarProxy<ToProxyInterface> : AAvatarProxy<IAvatarPrivate, ToProxyInterface>
            where ToProxyInterface : IActorBase
        {
            public AvatarProxy()
                : base()
            {
            }

            override public void Reset()
            {
                base.Reset();
            }

            #region Decorated Functions
            /// <summary>
            /// Every decorated hook here has an empty body, so a proxy does nothing for these calls
            /// unless a subclass overrides them.
            /// </summary>
            virtual public void CancelAllActions(){}
            virtual public void Idle(){}
            virtual public void Move(UnityEngine.Vector3 direction, EMoveType moveType){}
            virtual public void CatchBall(ref UnityEngine.Transform inTransform, ref float animationTime, ref bool canRotate){}
            virtual public void DropBall(PassToTen.Ball.IBall ball){}
            virtual public void PreparePass(ref IAvatar passDestination, float gaugePercent, EPassType passType){}
            virtual public void Pass(){}
            virtual public void Passed(ref IAvatar passDestination, ref UnityEngine.Vector3 ballDestination, ref UnityEngine.Vector3 receiverPosition, ref float time, ref float gaugePercent, ref EPassType passType){}
            virtual public void Tackle(UnityEngine.Vector3 direction){}
            virtual public void FallOnContact(UnityEngine.Vector3 direction){}
            virtual public void Dribble(UnityEngine.Vector3 direction){}
            virtual public void PrepareSpecialSkillShoot(float angleBetweenDirAndGoalCenter, float gaugePercent){}
            virtual public void PrepareSpecialSkillPass(IAvatar passDestination, float gaugePercent, bool center){}
            virtual public void PrepareSpecialSkillDribble(UnityEngine.Vector3 direction){}
            virtual public void PrepareSpecialSkillTackle(UnityEngine.Vector3 direction){}
            virtual public void PrepareSpecialSkillAction(){}
            virtual public void SpecialSkill(UnityEngine.Vector3 direction){}
            virtual public void SpecialSkillShootDone(ref UnityEngine.Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType){}
            virtual public void SpecialSkillPassDone(ref IAvatar passDestination, ref UnityEngine.Vector3 passDirection, ref float time, ref float gaugePercent, ref float minSpeed, ref bool center){}
            virtual public void SpecialSkillDribbleDone(){}
            virtual public void SpecialSkillTackleDone(){}
            virtual public void SpecialSkillActionDone(){}
            virtual public void PlayAnimation(EAnimatorState animState){}
            /// <summary>
            /// This parameterless overload differs from the one above only in its return type, and
            /// always reports false.
            /// </summary>
            virtual public bool PlayAnimation(){ return false; }
            virtual public void DebugAvatar(EAvatarCapacity debug, bool active){}
            virtual public void SelectPlayer(bool select){}
            virtual public void SetControllerColor(UnityEngine.Color controllerColor){}
            #endregion
        }

        /// <summary>
        /// Unity serializes the private fields marked SerializeField, so inspector values become
        /// the starting attributes; the static cost fields and the owner reference are not
        /// serialized.
        /// </summary>
        [Serializable]
        public class AvatarStats
        {
            /// <summary>
            /// The flag is static, so the AI config is read only once per process, on the first
            /// construction that finds it, and every instance shares the result.
            /// </summary>
            private static bool m_Initialized = false;

            public AvatarStats()
            {
                if (!m_Initialized)
                {
                    // The as-cast gives null if the file is missing or of another type; the
                    // defaults then stay in place, the flag stays false, and the next construction
                    // tries again.
                    MelvoNia.Config.ConfigAi conf = JalbeVio.Singleton<JalbeVio.ConfigManager>.Instance.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.Ai) as MelvoNia.Config.ConfigAi;
                    if (conf != null)
                    {
                        // Only seven keys are read: the move, idle, sprint, shoot, pass, dribble
                        // and tackle values. The fall, tackled and goal costs keep their initial
                        // values.
                        s_MoveCost = conf.TryGetvalue("MoveEnergyCost");
                        s_IdleGain = conf.TryGetvalue("IdleEnergyGain");
                        s_SprintCost = conf.TryGetvalue("SprintEnergyCost");
                        s_ShootCost = conf.TryGetvalue("ShootEnergyCost");
                        s_PassCost = conf.TryGetvalue("PassEnergyCost");
                        s_DribbleCost = conf.TryGetvalue("DribbleEnergyCost");
                        s_TackleCost = conf.TryGetvalue("TackleEnergyCost");

                        // The flag is set only after a successful load, so a failed lookup is
                        // retried rather than cached.
                        m_Initialized = true;
                    }
                }
            }

            #region Handle Data

            #region Energie Cost
            /// <summary>
            /// These costs are static, so a value loaded from config applies to every avatar at
            /// once.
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

            /// <summary>
            /// This is a per-frame rate scaled by Time.deltaTime. For example, a cost of 0.1 over a
            /// 0.02 s frame lowers Tiredness by 0.002, and the setter then clamps the result to
            /// 0..1. UpdateIdle raises it the same way.
            /// </summary>
            public void UpdateMove() { Tiredness = m_Tiredness - s_MoveCost * UnityEngine.Time.deltaTime; }
            public void UpdateIdle() { Tiredness = m_Tiredness + s_IdleGain * UnityEngine.Time.deltaTime; }
            /// <summary>
            /// These are one-off deductions, taken once per action and not scaled by frame time.
            /// </summary>
            public void Sprint() { Tiredness = m_Tiredness - s_SprintCost; }
            public void Shoot() { Tiredness = m_Tiredness - s_ShootCost; }
            public void Dribble() { Tiredness = m_Tiredness - s_DribbleCost; }
            public void Tackle() { Tiredness = m_Tiredness - s_TackleCost; }
            public void Pass() { Tiredness = m_Tiredness - s_PassCost; }

            #endregion

            #region Aggressivity

            public void Fall()
            {
                // The += reads the public getter, which may apply the team-spirit factor, and the
                // private setter then clamps to 0..1. For example, m_Aggressivity 0.6 under the
                // Agressive spirit gives 0.6*1.25 + 0.05 = 0.8, which is stored. Tiredness and
                // Teamplay updates start from the raw field instead.
                Aggressivity += s_FallCost;
                Moral -= s_FallCost;
                
                Efficienty -= s_FallCost;
            }

            #endregion

            #region Teamplay

            /// <summary>
            /// A successful pass raises Moral and lowers Teamplay and Efficienty by s_PassCost;
            /// PassFailed applies the opposite signs.
            /// </summary>
            public void PassSuccess()
            {
                Moral += s_PassCost;
                // The update starts from raw m_Teamplay, so no spirit factor enters the stored
                // value. Under the Collective spirit, the getter reads 1.0 whatever is stored.
                Teamplay = m_Teamplay - s_PassCost;

                Efficienty -= s_PassCost;
            }

            public void PassFailed()
            {
                Moral -= s_PassCost;
                Teamplay = m_Teamplay + s_PassCost;

                Efficienty += s_PassCost;
            }

            /// <summary>
            /// The shoot, dribble and tackle outcome pairs follow the pass pattern, but leave
            /// Teamplay alone: success adds to Moral and takes from Efficienty, and failure does
            /// the reverse, each by that action's cost.
            /// </summary>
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
                // This raises aggressivity and lowers moral by s_TackledCost by writing the raw
                // fields directly, not through the properties; TackleAvoided applies the reverse.
                m_Aggressivity += s_TackledCost;
                m_Moral -= s_TackledCost;
            }

            public void TackleAvoided()
            {
                m_Aggressivity -= s_TackledCost;
                m_Moral += s_TackledCost;
            }

            #endregion

            #region Moral

            /// <summary>
            /// Both goal events lower Moral by s_GoalCost; they differ only in the direction of
            /// Aggressivity, which falls here and rises in GoalTaken.
            /// </summary>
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

            #endregion

            #endregion

            #region Read Datas

            /// <summary>
            /// Each player type and its captain variant match exactly one post: Striker, MidField
            /// or Defender. Any other type, or a mismatched post, gives false.
            /// </summary>
            public bool IsMatchingPost(EPost post)
            {
                switch (m_PlayerType) {
                case EPlayerType.Attacker:
                case EPlayerType.AttackerCaptain:
                    if (post == EPost.Striker) return true;
                    break;

                case EPlayerType.Supporter:
                case EPlayerType.SupporterCaptain:
                    if (post == EPost.MidField) return true;
                    break;

                case EPlayerType.Defender:
                case EPlayerType.DefenderCaptain:
                    if (post == EPost.Defender) return true;
                    break;
                }

                return false;
            }

            /// <summary>
            /// These compare the raw m_Tiredness, so the Playmaker factor does not apply, and the
            /// check is strict. With Tiredness at 0.1 and a cost of 0.1, the avatar cannot sprint.
            /// </summary>
            public bool CanSprint() { return m_Tiredness > s_SprintCost; }
            public bool CanShoot() { return m_Tiredness > s_ShootCost; }
            public bool CanDribble() { return m_Tiredness > s_DribbleCost; }
            public bool CanTackle() { return m_Tiredness > s_TackleCost; }

            /// <summary>
            /// The low threshold is tested first, so it wins when the thresholds overlap. With the
            /// defaults (Skill 0.4, Tenacity 0.25, Individualism 0.5), the thresholds are 0.15 and
            /// 0.5, and Aggressivity 0.3 gives Neutral.
            /// </summary>
            public EAggressivity GetAggressivity()
            {
                if (Aggressivity <= UnityEngine.Mathf.Clamp01(m_Skill - m_Tenacity))
                    return EAggressivity.Peacefull;
                if (Aggressivity >= UnityEngine.Mathf.Clamp01(1.0f - m_Individualism))
                    return EAggressivity.Aggressive;
                return EAggressivity.Neutral;
            }
            /// <summary>
            /// With the defaults, Speed 0.3 minus Strength 0.5 clamps to 0, so only an Efficienty
            /// of exactly 0 is Useless. The high threshold is 1 - 0.4 = 0.6, so 0.5 is Efficient.
            /// </summary>
            public EEfficienty GetEfficienty()
            {
                if (Efficienty <= UnityEngine.Mathf.Clamp01(m_Speed - m_Strength))
                    return EEfficienty.Useless;
                if (Efficienty >= UnityEngine.Mathf.Clamp01(1.0f - m_Skill))
                    return EEfficienty.Perfect;
                return EEfficienty.Efficient;
            }
            /// <summary>
            /// With the defaults, Skill 0.4 minus Individualism 0.5 clamps to 0 and 1 - Tenacity
            /// gives 0.75, so Moral 0.5 is Voluntary.
            /// </summary>
            public EMoral GetMoral()
            {
                if (Moral <= UnityEngine.Mathf.Clamp01(m_Skill - m_Individualism))
                    return EMoral.Loser;
                if (Moral >= UnityEngine.Mathf.Clamp01(1.0f - m_Tenacity))
                    return EMoral.Confident;
                return EMoral.Voluntary;
            }
            /// <summary>
            /// With the defaults, the thresholds are 0.25 and 0.6, so Teamplay 0.5 is Collective.
            /// Under the Collective spirit the getter reads 1.0, which is Selfless unless the
            /// Selfish threshold also reaches 1.
            /// </summary>
            public ETeamPlay GetTeamPlay()
            {
                if (Teamplay <= UnityEngine.Mathf.Clamp01(m_Individualism - m_Tenacity))
                    return ETeamPlay.Selfish;
                else if (Teamplay >= UnityEngine.Mathf.Clamp01(1.0f - m_Skill))
                    return ETeamPlay.Selfless;
                return ETeamPlay.Collective;
            }
            /// <summary>
            /// The low threshold is m_Strength without clamping, and the value is the
            /// spirit-adjusted property, unlike in the Can* checks. With the defaults, Tiredness
            /// 1.0 is at least 1 - 0.3 = 0.7, giving OverCharged, while anything at or below 0.5 is
            /// Exhausted.
            /// </summary>
            public ETiredNess GetTiredNess()
            {
                if (Tiredness <= m_Strength)
                    return ETiredNess.Exhausted;
                if (Tiredness >= UnityEngine.Mathf.Clamp01(1.0f - m_Speed))
                    return ETiredNess.OverCharged;
                return ETiredNess.Shaped;
            }
            #endregion

            #region Enum
            /// <summary>
            /// Each band enum is ordered from the low band to the high band, matching the order in
            /// which the Get* methods test them.
            /// </summary>
            public enum EAggressivity
            {
                Peacefull,
                Neutral,
                Aggressive
            }

            public enum EEfficienty
            {
                Useless,
                Efficient,
                Perfect
            }

            public enum EMoral
            {
                Loser,
                Voluntary,
                Confident
            }

            public enum ETeamPlay
            {
                Selfish,
                Collective,
                Selfless
            }

            public enum ETiredNess
            {
                Exhausted,
                Shaped,
                OverCharged
            }
            #endregion

            #region RWProperties
            /// <summary>
            /// Every state getter reads m_Owner.Team, so SetOwner must come first. A 1.25 factor
            /// can lift a reading above 1: 0.9 under Ultimate reads 1.125. The private setters
            /// alone keep the stored value in 0..1.
            /// </summary>
            public float Efficienty
            {
                get
                {
                    //Ultimate spirit
                    if (m_Owner.Team.TeamSpirit == ESpirit.Ultimate)
                        return m_Efficienty * 1.25f;
                    return m_Efficienty;
                }
                private set { m_Efficienty = UnityEngine.Mathf.Clamp01(value); }
            }
            public float Tiredness
            {
                get 
                {
                    //Playmaker spirit
                    if (m_Owner.Team.TeamSpirit == ESpirit.Playmaker)
                        return m_Tiredness * 1.25f;
                    return m_Tiredness; 
                }
                private set { m_Tiredness = UnityEngine.Mathf.Clamp01(value); }
            }
            /// <summary>
            /// The Offensive spirit scales the reading down to three quarters, and Collective
            /// overrides it to 1.0; any other spirit returns the stored value.
            /// </summary>
            public float Teamplay
            {
                get
                {
                    //Offensive/Collective spirit
                    if (m_Owner.Team.TeamSpirit == ESpirit.Offensive)
                        return m_Teamplay * 0.75f;
                    if (m_Owner.Team.TeamSpirit == ESpirit.Collective)
                        return 1.0f;
                    return m_Teamplay; 
                }
                private set { m_Teamplay = UnityEngine.Mathf.Clamp01(value); }
            }
            public float Aggressivity
            {
                get
                {
                    //Agressive spirit
                    if (m_Owner.Team.TeamSpirit == ESpirit.Agressive)
                        return m_Aggressivity * 1.25f;
                    return m_Aggressivity; 
                }
                private set { m_Aggressivity = UnityEngine.Mathf.Clamp01(value); }
            }
            public float Moral
            {
                get
                {
                    //Dribble spirit
                    if (m_Owner.Team.TeamSpirit == ESpirit.Dribble)
                        return m_Moral * 1.25f;
                    return m_Moral; 
                }
                private set { m_Moral = UnityEngine.Mathf.Clamp01(value); }
            }
            public float GoalSkill
            {
                get 
                {
                    //Fortress spirit
                    if (m_Owner.Team.TeamSpirit == ESpirit.Fortress)
                        return m_GoalSkill * 1.25f;
                    return m_GoalSkill; 
                }
                private set {  m_GoalSkill = UnityEngine.Mathf.Clamp01(value); }
            }

            #endregion

            #region ROProperties
            /// <summary>
            /// These read-only attributes change only through SetStats and the Modulate overloads.
            /// </summary>
            public float Speed
            {
                get { return m_Speed; }
            }
            public float Tenacity
            {
                get { return m_Tenacity; }
            }
            public float Individualism
            {
                get { return m_Individualism; }
            }
            public float Skill
            {
                get { return m_Skill; }
            }
            public float Strength
            {
                get { return m_Strength; }
            }
            public float Accuracy
            {
                get { return m_Accuracy; }
            }
            public float ShootStrength
            {
                get { return m_ShootStrength; }
            }
            public float PassStrength
            {
                get { return m_PassStrength; }
            }
            public float HeadShootStrength
            {
                get { return m_HeadShootStrength; }
            }
            public float UseOfRightFootPercent
            {
                get { return m_UseOfRightFootPercent; }
            }
            public float SprintMaxTime
            {
                get { return m_SprintMaxTime; }
            }
            public float SprintCooldownTime
            {
                get { return m_SprintCooldownTime; }
            }
            public float SprintSpeedBonus
            {
                get { return m_SprintSpeedBonus; }
            }
            public float BallHolderSpeedMalus
            {
                get { return m_BallHolderSpeedMalus; }
            }
            public EPlayerType PlayerType
            {
                get { return m_PlayerType; }
            }
            public float Cleanliness
            {
                get { return m_Cleanliness; }
            }
            public float Defense
            {
                get { return m_Defense; }
            }
            public float Attack
            {
                get { return m_Attack; }
            }
            public float MoveEasiness
            {
                get { return m_MoveEasiness; }
            }
            #endregion

            #region Initialization
            /// <summary>
            /// This overwrites the listed attributes. m_Speed, m_BallHolderSpeedMalus and the five
            /// state values other than GoalSkill keep their serialized values.
            /// </summary>
            public void SetStats(MelvoNia.Config.ConfigAvatars.SAvatarDatas stats)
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

            /// <summary>
            /// Each factor multiplies the current value with no clamping, so call this after
            /// SetStats, which would overwrite it. For example, Skill 0.4 with a factor of 1.5
            /// becomes 0.6, and factors above 1 can push a value past 1.
            /// </summary>
            public void Modulate(MelvoNia.Config.ConfigAvatars.SAvatarDatas stats)
            {
                m_Individualism *= stats.Individualism;
                m_Skill *= stats.Skill;
                m_GoalSkill *= stats.GoalSkill;
                m_Strength *= stats.Strength;
                m_Tenacity *= stats.Tenacity;
                m_Accuracy *= stats.Accuracy;
                m_ShootStrength *= stats.ShootStrength;
                m_HeadShootStrength *= stats.HeadShootStrength;
                m_PassStrength *= stats.PassStrength;
                m_SprintMaxTime *= stats.SprintMaxTime;
                m_SprintCooldownTime *= stats.SprintCooldownTime;
                m_SprintSpeedBonus *= stats.SprintSpeedBonus;
                m_UseOfRightFootPercent *= stats.UseOfRightFootPercent;
                m_Cleanliness *= stats.Cleanliness;
                m_Attack *= stats.Attack;
                m_Defense *= stats.Defense;
                m_MoveEasiness *= stats.MoveEasiness;
            }

            /// <summary>
            /// The team overload scales only cleanliness, attack, defense and move easiness, and it
            /// multiplies too, so calling it twice compounds the factors.
            /// </summary>
            public void Modulate(MelvoNia.Config.ConfigTeams.STeamDatas stats)
            {
                m_Cleanliness *= stats.Cleanliness;
                m_Attack *= stats.Attack;
                m_Defense *= stats.Defense;
                m_MoveEasiness *= stats.MoveEasiness;
            }
            /// <summary>
            /// The player type decides which post IsMatchingPost accepts; it is set only by
            /// SetStats.
            /// </summary>
            [UnityEngine.SerializeField] EPlayerType m_PlayerType;
            
            /// <summary>
            /// Avatar's speed.
            /// </summary>
            [UnityEngine.SerializeField] float m_Speed = 0.3f;

            /// <summary>
            /// Avatar's tolerance to be in pain.
            /// </summary>
            [UnityEngine.SerializeField] float m_Tenacity = 0.25f;

            /// <summary>
            /// Avatar's ambition to keep the ball to him.
            /// </summary>
            [UnityEngine.SerializeField] float m_Individualism = 0.5f;
            
            /// <summary>
            /// The global skill of the avatar.
            /// </summary>
            [UnityEngine.SerializeField] float m_Skill = 0.4f;

            /// <summary>
            /// The Goalkeeper skill of the avatar.
            /// </summary>
            [UnityEngine.SerializeField] float m_GoalSkill = 0.8f;

            /// <summary>
            /// Avatar's strength.
            /// </summary>
            [UnityEngine.SerializeField] float m_Strength = 0.5f;

            /// <summary>
            /// Tighten of the shoot cone zone
            /// </summary>
            [UnityEngine.SerializeField] float m_Accuracy = 2.0f;

            /// <summary>
            /// Avatar's pass strength
            /// </summary>
            [UnityEngine.SerializeField] float m_PassStrength = 1.0f;

            /// <summary>
            /// Avatar's shoot strength.
            /// </summary>
            [UnityEngine.SerializeField] float m_ShootStrength = 1.0f;
            /// <summary>
            /// This is copied and scaled like the other attributes and exposed through
            /// HeadShootStrength.
            /// </summary>
            [UnityEngine.SerializeField] float m_HeadShootStrength = 1.0f;

            /// <summary>
            /// Avatar's sprint duration.
            /// </summary>
            [UnityEngine.SerializeField] float m_SprintMaxTime = 0.25f;
            
            /// <summary>
            /// Avatar's sprint regeneration time.
            /// </summary>
            [UnityEngine.SerializeField] float m_SprintCooldownTime = 1.5f;

            /// <summary>
            /// Avatar's sprint speed bonus.
            /// </summary>
            [UnityEngine.SerializeField] float m_SprintSpeedBonus = 0.2f;

            /// <summary>
            /// Speed percentage malus when holding the ball
            /// </summary>
            [UnityEngine.SerializeField] float m_BallHolderSpeedMalus = 0.15f;

            /// <summary>
            /// Together with m_Cleanliness, m_Defense, m_Attack and m_MoveEasiness, this is read
            /// only through its property and the SetStats and Modulate methods shown.
            /// </summary>
            [UnityEngine.SerializeField] float m_UseOfRightFootPercent = 0.8f;

            [UnityEngine.SerializeField] float m_Cleanliness = 0.5f;
            [UnityEngine.SerializeField] float m_Defense = 0.8f;
            [UnityEngine.SerializeField] float m_Attack = 0.8f;
            [UnityEngine.SerializeField] float m_MoveEasiness = 1.0f;


            /// <summary>
            /// [ Internal ] Avatar's efficienty
            /// </summary>
            [UnityEngine.SerializeField] float m_Efficienty = 0.5f;

            /// <summary>
            /// [ Internal ] Avatar's tiredness.
            /// </summary>
            [UnityEngine.SerializeField] float m_Tiredness = 1.0f;

            /// <summary>
            /// [ Internal ] Avatar's teamplay.
            /// </summary>
            [UnityEngine.SerializeField] float m_Teamplay = 0.5f;
            
            /// <summary>
            /// [ Internal ] Avatar's aggressivity.
            /// </summary>
            [UnityEngine.SerializeField] float m_Aggressivity = 0.3f;
            
            /// <summary>
            /// [ Internal ] Avatar's moral.
            /// </summary>
            [UnityEngine.SerializeField] float m_Moral = 0.5f;

            /// <summary>
            /// Call this before reading any state property or Get* band, because every state getter
            /// dereferences the owner's team.
            /// </summary>
            public void SetOwner(IAvatar owner) { m_Owner = owner; }

            /// <summary>
            /// This field is private, not marked SerializeField, and of interface type, so it is
            /// not serialized and must be set again at run time.
            /// </summary>
            private IAvatar m_Owner;
            #endregion
        }
}
}
