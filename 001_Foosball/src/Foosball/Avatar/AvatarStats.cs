/*
 * Holds one avatar's stats in two groups: fixed traits loaded with SetStats and scaled with
 * Modulate, and moving values (tiredness, moral, aggressivity, efficiency, teamplay) that event
 * methods nudge by per-event costs. The costs are static and shared; the first constructor that
 * finds the AI config overwrites seven of them, and later constructors skip the lookup. The moving
 * values' getters read the owner's team spirit, so SetOwner must run before they, or the Get*
 * methods built on them, are read. Each Get* method sorts a moving value into a three-level enum
 * using thresholds built from the fixed traits.
 */
using System;
using static MelvoNia.Constants.Game;
using MelvoNia.Config;
using JalbeVio;
using Foosball;

namespace Foosball.Avatar
{
  [Serializable]
  public class AvatarStats {
    /// <summary>
    /// Shared by all instances and set only once a config is found, so while the AI config is
    /// missing every new instance retries the lookup.
    /// </summary>
    private static bool m_Initialized = false;

    /// <summary>
    /// Not serialized; the spirit-aware getters dereference m_Owner.Team and throw until SetOwner
    /// has supplied an owner.
    /// </summary>
    private IAvatar m_Owner;

    [UnityEngine.SerializeField]
    private EPlayerType m_PlayerType;

    /// <summary>
    /// Neither SetStats nor Modulate touches m_Speed, so it keeps its serialized or default value.
    /// </summary>
    [UnityEngine.SerializeField]
    private float m_Speed = 0.3F;

    [UnityEngine.SerializeField]
    private float m_Tenacity = 0.25F;

    [UnityEngine.SerializeField]
    private float m_Individualism = 0.5F;

    [UnityEngine.SerializeField]
    private float m_Skill = 0.4F;

    [UnityEngine.SerializeField]
    private float m_GoalSkill = 0.8F;

    [UnityEngine.SerializeField]
    private float m_Strength = 0.5F;

    /// <summary>
    /// Defaults to 2 and is never clamped, so unlike the moving values it is not confined to 0..1.
    /// </summary>
    [UnityEngine.SerializeField]
    private float m_Accuracy = 2F;

    [UnityEngine.SerializeField]
    private float m_PassStrength = 1F;

    [UnityEngine.SerializeField]
    private float m_ShootStrength = 1F;

    [UnityEngine.SerializeField]
    private float m_HeadShootStrength = 1F;

    [UnityEngine.SerializeField]
    private float m_SprintMaxTime = 0.25F;

    [UnityEngine.SerializeField]
    private float m_SprintCooldownTime = 1.5F;

    [UnityEngine.SerializeField]
    private float m_SprintSpeedBonus = 0.2F;

    [UnityEngine.SerializeField]
    private float m_BallHolderSpeedMalus = 0.15F;

    [UnityEngine.SerializeField]
    private float m_UseOfRightFootPercent = 0.8F;

    [UnityEngine.SerializeField]
    private float m_Cleanliness = 0.5F;

    [UnityEngine.SerializeField]
    private float m_Defense = 0.8F;

    [UnityEngine.SerializeField]
    private float m_Attack = 0.8F;

    [UnityEngine.SerializeField]
    private float m_MoveEasiness = 1F;

    [UnityEngine.SerializeField]
    private float m_Efficienty = 0.5F;

    /// <summary>
    /// Acts as remaining energy: 1 is fully rested, moving and actions subtract, idling adds back,
    /// and the setter keeps it within 0..1.
    /// </summary>
    [UnityEngine.SerializeField]
    private float m_Tiredness = 1F;

    [UnityEngine.SerializeField]
    private float m_Teamplay = 0.5F;

    [UnityEngine.SerializeField]
    private float m_Aggressivity = 0.3F;

    [UnityEngine.SerializeField]
    private float m_Moral = 0.5F;

    /// <summary>
    /// ConfigManager.Instance must be reachable when the first instance is built; if no ConfigAi
    /// comes back, the built-in defaults below stay in use.
    /// </summary>
    public AvatarStats() {
      if (false == m_Initialized) {
        ConfigAi config = ConfigManager.Instance.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.Ai) as ConfigAi;

        if (null != config) {
          s_MoveCost = config.TryGetvalue("MoveEnergyCost");
          s_IdleGain = config.TryGetvalue("IdleEnergyGain");

          s_SprintCost = config.TryGetvalue("SprintEnergyCost");
          s_ShootCost = config.TryGetvalue("ShootEnergyCost");
          s_PassCost = config.TryGetvalue("PassEnergyCost");
          s_DribbleCost = config.TryGetvalue("DribbleEnergyCost");
          s_TackleCost = config.TryGetvalue("TackleEnergyCost");

          m_Initialized = true;
        }
      }
    }

    private static float s_MoveCost = 0.1f;
    private static float s_IdleGain = 0.05F;

    private static float s_SprintCost = 0.1f;
    private static float s_ShootCost = 0.1f;
    private static float s_PassCost = 0.1f;
    private static float s_DribbleCost = 0.1f;
    private static float s_TackleCost = 0.1f;

    /// <summary>
    /// These three have no config key and always keep these values.
    /// </summary>
    private static float s_FallCost = 0.05F;
    private static float s_TackledCost = 0.1f;
    private static float s_GoalCost = 0.1f;

    public void UpdateMove() {
      // Reading the raw field keeps the Charisma multiplier out of the stored value. At the
      // default 0.1 per second, continuous moving drains a full bar of 1 in 10 seconds, about
      // 0.0017 per frame at 60 frames per second.
      Tiredness = m_Tiredness - s_MoveCost * UnityEngine.Time.deltaTime;
    }

    public void UpdateIdle() {
      // At 0.05 per second an avatar idles 20 seconds to recover from 0 to 1; the setter stops it
      // at 1.
      Tiredness = m_Tiredness + s_IdleGain * UnityEngine.Time.deltaTime;
    }

    /// <summary>
    /// One-off costs, not scaled by frame time; the Can* methods compare against these same costs.
    /// </summary>
    public void Sprint() {
      Tiredness = m_Tiredness - s_SprintCost;
    }

    public void Shoot() {
      Tiredness = m_Tiredness - s_ShootCost;
    }

    public void Dribble() {
      Tiredness = m_Tiredness - s_DribbleCost;
    }

    public void Tackle() {
      Tiredness = m_Tiredness - s_TackleCost;
    }

    public void Pass() {
      Tiredness = m_Tiredness - s_PassCost;
    }

    public void Fall() {
      // Compound assignments go through the getters, so under a spirit that scales a stat the
      // scaled value is adjusted, then clamped and stored. Example: m_Aggressivity 0.4 under
      // Agressive spirit reads as 0.5, and the fall stores 0.55.
      Aggressivity += s_FallCost;
      Moral -= s_FallCost;
      Efficienty -= s_FallCost;
    }

    public void PassSuccess() {
      Moral += s_PassCost;
      // Teamplay is adjusted from the raw field, so the Offensive and Collective getter overrides
      // do not leak into it; a successful pass lowers teamplay and efficiency while raising moral,
      // and a failed one reverses all three.
      Teamplay = m_Teamplay - s_PassCost;
      Efficienty -= s_PassCost;
    }

    public void PassFailed() {
      Moral -= s_PassCost;
      Teamplay = m_Teamplay + s_PassCost;
      Efficienty += s_PassCost;
    }

    public void ShootSuccess() {
      // Shots, dribbles and tackles follow one pattern: success raises moral and lowers efficiency
      // by the action's cost, failure does the opposite.
      Moral += s_ShootCost;
      Efficienty -= s_ShootCost;
    }

    public void ShootFailed() {
      Moral -= s_ShootCost;
      Efficienty += s_ShootCost;
    }

    public void DribbleSuccess() {
      Moral += s_DribbleCost;
      Efficienty -= s_DribbleCost;
    }

    public void DribbleFailed() {
      Moral -= s_DribbleCost;
      Efficienty += s_DribbleCost;
    }

    public void TackleSuccess() {
      Moral += s_TackleCost;
      Efficienty -= s_TackleCost;
    }

    public void TackleFailed() {
      Moral -= s_TackleCost;
      Efficienty += s_TackleCost;
    }

    public void TackledSuccessfully() {
      // Writes the fields directly, skipping both the clamping setters and the spirit getters, so
      // repeated calls can carry these two values beyond 0..1.
      m_Aggressivity += s_TackledCost;
      m_Moral -= s_TackledCost;
    }

    public void TackleAvoided() {
      m_Aggressivity -= s_TackledCost;
      m_Moral += s_TackledCost;
    }

    /// <summary>
    /// Both goal events lower moral; they differ only in whether aggressivity falls or rises.
    /// </summary>
    public void GoalMarked() {
      Moral -= s_GoalCost;
      Aggressivity -= s_GoalCost;
    }

    public void GoalTaken() {
      Moral -= s_GoalCost;
      Aggressivity += s_GoalCost;
    }
    #region Getters
    /// <summary>
    /// Spirit bonuses apply only on read and can exceed 1: a stored 0.9 reads as 1.125 under
    /// Ultimate. The setter clamps only what is stored.
    /// </summary>
    public float Efficienty {
      get {
        if (m_Owner.Team.TeamSpirit == ESpirit.Ultimate) {
          return m_Efficienty * 1.25F;
        }

        return m_Efficienty;
      }
      private set {
        m_Efficienty = UnityEngine.Mathf.Clamp01(value);
      }
    }

    public float Tiredness {
      get {
        if (m_Owner.Team.TeamSpirit == ESpirit.Charisma) {
          return m_Tiredness * 1.25F;
        }

        return m_Tiredness;
      }
      private set {
        m_Tiredness = UnityEngine.Mathf.Clamp01(value);
      }
    }

    /// <summary>
    /// Offensive scales the stored value by 0.75, and Collective ignores it and reports 1.
    /// </summary>
    public float Teamplay {
      get {
        if (m_Owner.Team.TeamSpirit == ESpirit.Offensive) {
          return m_Teamplay * 0.75F;
        }

        if (m_Owner.Team.TeamSpirit == ESpirit.Collective) {
          return 1F;
        }

        return m_Teamplay;
      }
      private set {
        m_Teamplay = UnityEngine.Mathf.Clamp01(value);
      }
    }

    public float Aggressivity {
      get {
        if (m_Owner.Team.TeamSpirit == ESpirit.Agressive) {
          return m_Aggressivity * 1.25F;
        }

        return m_Aggressivity;
      }
      private set {
        m_Aggressivity = UnityEngine.Mathf.Clamp01(value);
      }
    }

    public float Moral {
      get {
        if (m_Owner.Team.TeamSpirit == ESpirit.Dribble) {
          return m_Moral * 1.25F;
        }

        return m_Moral;
      }
      private set {
        m_Moral = UnityEngine.Mathf.Clamp01(value);
      }
    }

    /// <summary>
    /// The private setter is never called here; SetStats and Modulate write m_GoalSkill directly,
    /// so no clamp applies to it.
    /// </summary>
    public float GoalSkill {
      get {
        if (m_Owner.Team.TeamSpirit == ESpirit.Fortress) {
          return m_GoalSkill * 1.25F;
        }

        return m_GoalSkill;
      }
      private set {
        m_GoalSkill = UnityEngine.Mathf.Clamp01(value);
      }
    }

    public float Speed{
      get { return m_Speed; }
    }

    public float Tenacity{
      get { return m_Tenacity; }
    }

    public float Individualism{
      get { return m_Individualism; }
    }

    public float Skill{
      get { return m_Skill; }
    }
    
    public float Strength{
      get { return m_Strength; }
    }

    public float Accuracy{
      get { return m_Accuracy; }
    }

    public float ShootStrength{
      get { return m_ShootStrength; }
    }

    public float PassStrength{
      get { return m_PassStrength; }
    }

    public float HeadShootStrength{
      get { return m_HeadShootStrength; }
    }

    public float UseOfRightFootPercent{
      get { return m_UseOfRightFootPercent; }
    }

    public float SprintMaxTime{
      get { return m_SprintMaxTime; }
    }

    public float SprintCooldownTime{
      get { return m_SprintCooldownTime; }
    }

    public float SprintSpeedBonus{
      get { return m_SprintSpeedBonus; }
    }

    public float BallHolderSpeedMalus{
      get { return m_BallHolderSpeedMalus; }
    }

    public EPlayerType PlayerType{
      get { return m_PlayerType; }
    }

    public float Cleanliness{
      get { return m_Cleanliness; }
    }

    public float Defense{
      get { return m_Defense; }
    }

    public float Attack{
      get { return m_Attack; }
    }

    public float MoveEasiness{
      get { return m_MoveEasiness; }
    }
    #endregion  

    #region Setters
    /// <summary>
    /// Replaces every fixed trait except speed and leaves the moving values as they are; calling it
    /// after Modulate discards the modulation.
    /// </summary>
    public void SetStats(MelvoNia.Config.ConfigAvatars.SAvatarDatas stats) {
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
    /// Multiplies rather than assigns, so repeated calls compound: a skill of 0.4 modulated by 0.5
    /// becomes 0.2, and by 0.5 again becomes 0.1. Speed is not scaled.
    /// </summary>
    public void Modulate(MelvoNia.Config.ConfigAvatars.SAvatarDatas stats) {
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
    /// Team data scales only these four traits; the rest keep their per-avatar values.
    /// </summary>
    public void Modulate(MelvoNia.Config.ConfigTeams.STeamDatas stats) {
      m_Cleanliness *= stats.Cleanliness;
      m_Attack *= stats.Attack;
      m_Defense *= stats.Defense;
      m_MoveEasiness *= stats.MoveEasiness;
    }
    #endregion
    /// <summary>
    /// Each enum is a low, middle, high bucket returned by the matching Get* method.
    /// </summary>
    public enum EAggressivity {
      Peacefull,
      Neutral,
      Aggressive
    }

    public enum EEfficienty {
      Useless,
      Efficient,
      Perfect
    }

    public enum EMoral {
      Loser,
      Voluntary,
      Confident
    }

    public enum ETeamPlay {
      Selfish,
      Collective,
      Selfless
    }

    public enum ETiredNess {
      Exhausted,
      Shaped,
      OverCharged
    }


    /// <summary>
    /// Captain variants match the same post as their plain type; any other player type, or a
    /// mismatched post, gives false.
    /// </summary>
    public bool IsMatchingPost(EPost post) {
      switch (m_PlayerType) {
        case EPlayerType.Attacker:
        case EPlayerType.AttackerCaptain:
          if (post == EPost.Striker) {
            return true;
          }

          break;

        case EPlayerType.Supporter:
        case EPlayerType.SupporterCaptain:
          if (post == EPost.MidField) {
            return true;
          }

          break;

        case EPlayerType.Defender:
        case EPlayerType.DefenderCaptain:
          if (post == EPost.Defender) {
            return true;
          }

          break;
      }

      return false;
    }

    /// <summary>
    /// Compares the raw stored value strictly against the cost the action deducts, so with the
    /// default cost an avatar at exactly 0.1 cannot sprint. The Charisma multiplier on the
    /// Tiredness getter plays no part here.
    /// </summary>
    public bool CanSprint() {
      return m_Tiredness > s_SprintCost;
    }

    public bool CanShoot() {
      return m_Tiredness > s_ShootCost;
    }

    public bool CanDribble() {
      return m_Tiredness > s_DribbleCost;
    }

    public bool CanTackle() {
      return m_Tiredness > s_TackleCost;
    }

    /// <summary>
    /// The low threshold is tested first, so when it is not below the high one the result is
    /// Peacefull. Defaults: skill 0.4 minus tenacity 0.25 gives 0.15, one minus individualism 0.5
    /// gives 0.5, and aggressivity 0.3 lands in Neutral.
    /// </summary>
    public EAggressivity GetAggressivity() {
      if (Aggressivity <= UnityEngine.Mathf.Clamp01(m_Skill - m_Tenacity)) {
        return EAggressivity.Peacefull;
      }

      if (Aggressivity >= UnityEngine.Mathf.Clamp01(1.0f - m_Individualism)) {
        return EAggressivity.Aggressive;
      }

      return EAggressivity.Neutral;
    }

    /// <summary>
    /// With default speed 0.3 and strength 0.5 the low threshold clamps to 0, so only an efficiency
    /// of 0 is Useless; the high one is 1 - 0.4 = 0.6, leaving the default 0.5 Efficient.
    /// </summary>
    public EEfficienty GetEfficienty() {
      if (Efficienty <= UnityEngine.Mathf.Clamp01(m_Speed - m_Strength)) {
        return EEfficienty.Useless;
      }

      if (Efficienty >= UnityEngine.Mathf.Clamp01(1.0f - m_Skill)) {
        return EEfficienty.Perfect;
      }

      return EEfficienty.Efficient;
    }

    /// <summary>
    /// Defaults give a low threshold of Clamp01(0.4 - 0.5) = 0 and a high one of 0.75, so the
    /// default moral 0.5 is Voluntary; under Dribble spirit it reads 0.625, still Voluntary.
    /// </summary>
    public EMoral GetMoral() {
      if (Moral <= UnityEngine.Mathf.Clamp01(m_Skill - m_Individualism)) {
        return EMoral.Loser;
      }

      if (Moral >= UnityEngine.Mathf.Clamp01(1.0f - m_Tenacity)) {
        return EMoral.Confident;
      }

      return EMoral.Voluntary;
    }

    /// <summary>
    /// Defaults: 0.5 - 0.25 = 0.25 and 1 - 0.4 = 0.6, so teamplay 0.5 is Collective; under
    /// Collective spirit the getter returns 1 and the result is always Selfless.
    /// </summary>
    public ETeamPlay GetTeamPlay() {
      if (Teamplay <= UnityEngine.Mathf.Clamp01(m_Individualism - m_Tenacity)) {
        return ETeamPlay.Selfish;
      }

      if (Teamplay >= UnityEngine.Mathf.Clamp01(1.0f - m_Skill)) {
        return ETeamPlay.Selfless;
      }

      return ETeamPlay.Collective;
    }

    /// <summary>
    /// The low check uses the strength trait unclamped and comes first. Defaults: strength 0.5 and
    /// 1 - speed 0.3 = 0.7, so a fresh avatar at 1 is OverCharged.
    /// </summary>
    public ETiredNess GetTiredNess() {
      if (Tiredness <= m_Strength) {
        return ETiredNess.Exhausted;
      }

      if (Tiredness >= UnityEngine.Mathf.Clamp01(1.0f - m_Speed)) {
        return ETiredNess.OverCharged;
      }

      return ETiredNess.Shaped;
    }

    /// <summary>
    /// Nothing is cached from the owner, so after a change the getters pick up the new team's
    /// spirit on their next read.
    /// </summary>
    public void SetOwner( IAvatar owner ) {
      m_Owner = owner;
    }
  }
}
