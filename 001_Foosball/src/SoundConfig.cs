/*
 * Registers sound clip keys and resource paths with a SoundManager, and reports how many numbered
 * variants a sound has for a given team. InitSoundManager first adds one audio group per
 * EAudioGroup value from 0 upward, then calls the Init* methods, which register clips through
 * AddClipPath using a key and a path built from a folder prefix. The public Get*Count methods turn
 * a sound name string into an enum member by comparing it against member names, then switch on the
 * team to return one of the private static counts. Many of those counts match the numbered keys
 * registered below: PinkGang tackle voice is 3, and PinkGang_Tackle_Voice_1 to _3 are registered.
 */
using System;
using JalbeVio.Sound;
using ETeam = MelvoNia.Constants.Game.ETeam;
using static Gui.GuiAudio;

/// <summary>
/// All members are static and there is no instance state, so every caller sees the same counts and
/// registration routine.
/// </summary>
public class SoundConfig
{
    /// <summary>
    /// Names accepted by GetFieldSoundCount. Count (1) marks the end of the real members and is
    /// also the not-found result of GetFieldSoundFromString.
    /// </summary>
    public enum EFieldSound
    {
        AvatarGroundImpact = 0,

        Count = AvatarGroundImpact + 1
    }

    /// <summary>
    /// Member names are matched exactly against the action string in GetActionFromString, so
    /// renaming a member changes which strings are recognised. Count works out to 13.
    /// </summary>
    public enum EActionSound
    {
        Dribble_Effect,
        Dribble_Voice,
        Dribble_Jump_Voice,
        Fall_Voice,
        GiveBall,
        Jump,
        ImpactBall,
        RunWithBall,
        SpecialSkill_Effect,
        SpecialSkill_Voice,
        StopBall_Voice,
        Tackle_Effect,
        Tackle_Voice,

        Count = Tackle_Voice + 1
    }

    /// <summary>
    /// Besides string lookup, these members are used directly as clip keys in InitMatchSfx, both as
    /// a prefix for the numbered whistle keys and as whole keys. Count works out to 4.
    /// </summary>
    public enum EMatchSound
    {
        StartWhistle,
        OutWhistle,
        FoulWhistle,
        StrongShoot,
        
        Count = StrongShoot + 1
    }

    /// <summary>
    /// None is -1, so it lies outside the 0..Count-1 loop in InitSoundManager and is never added as
    /// a group. Count is 4 because it is auto-numbered after SFX = 3.
    /// </summary>
    public enum EAudioGroup
    {
        None = -1,
        Music = 0,
        Ambient,
        AmbientFX,
        SFX,
        Count
    }

    //
    // Match
    //

    private static readonly int c_MatchSound_OutWhistle = 2;
    /// <summary>
    /// These values control registration as well as lookup. InitMatchSfx loops from 1 to
    /// c_MatchSound_StartWhistle and from 1 to c_MatchSound_OutWhistle, registering StartWhistle_1
    /// to _3 and OutWhistle_1 to _2, so changing a value here changes both the keys and what
    /// GetMatchSoundCount reports.
    /// </summary>
    private static readonly int c_MatchSound_StartWhistle = 3;
    /// <summary>
    /// The foul whistle is registered once in InitMatchSfx, under the enum value with no loop, so
    /// this count does not drive its registration.
    /// </summary>
    private static readonly int c_MatchSound_FoulWhistle = 1;

    // Goal keeper
    private static readonly int c_GoalKeep_StopBall_Voice = 6;

    /// <summary>
    /// These read-only properties return the same numbers that GetMatchSoundCount gives for the
    /// matching EMatchSound member, without the string lookup.
    /// </summary>
    public static int MatchSound_OutWhistle
    {
        get { return c_MatchSound_OutWhistle; }
    }
    public static int MatchSound_StartWhistle
    {
        get { return c_MatchSound_StartWhistle; }
    }
    public static int MatchSound_FoulWhistle
    {
        get { return c_MatchSound_FoulWhistle; }
    }
    /// <summary>
    /// GetGoalKeeperSoundCount returns this same value for StopBall_Voice. InitStopBallSfx writes
    /// out six GoalKeeper_StopBall_Voice keys by hand, so the two must be changed together.
    /// </summary>
    public static int GoalKeep_StopBall_Voice
    {
        get { return c_GoalKeep_StopBall_Voice; }
    }

    //
    // Field
    //

    // Avatar ground impact
    private static readonly int c_FieldSound_EasternIceCubes_GroundImpact = 1;
    /// <summary>
    /// Each ground impact count equals the number of AvatarGroundImpact keys registered for that
    /// team folder in InitFieldSfx; IntentionalFoolers, for example, has _1 to _4.
    /// GetAvatarGroundImpactCount chooses among these values by team.
    /// </summary>
    private static readonly int c_FieldSound_IntentionalFoolers_GroundImpact = 4;
    private static readonly int c_FieldSound_PinkGang_GroundImpact = 3;
    private static readonly int c_FieldSound_RollingPlayers_GroundImpact = 1;
    private static readonly int c_FieldSound_Unibrownies_GroundImpact = 2;
    /// <summary>
    /// This is the fallback for any team without its own case in GetAvatarGroundImpactCount.
    /// </summary>
    private static readonly int c_FieldSound_Common_GroundImpact = 2;

    /// <summary>
    /// These getters expose the private ground impact counts unchanged. They return the same
    /// numbers the lookup helpers use.
    /// </summary>
    public static int FieldSound_EasternIceCubes_GroundImpact
    {
        get { return c_FieldSound_EasternIceCubes_GroundImpact; }
    }
    public static int FieldSound_IntentionalFoolers_GroundImpact
    {
        get { return c_FieldSound_IntentionalFoolers_GroundImpact; }
    }
    public static int FieldSound_PinkGang_GroundImpact
    {
        get { return c_FieldSound_PinkGang_GroundImpact; }
    }
    public static int FieldSound_RollingPlayers_GroundImpact
    {
        get { return c_FieldSound_RollingPlayers_GroundImpact; }
    }
    public static int FieldSound_Unibrownies_GroundImpact
    {
        get { return c_FieldSound_Unibrownies_GroundImpact; }
    }
    public static int FieldSound_Common_GroundImpact
    {
        get { return c_FieldSound_Common_GroundImpact; }
    }

    //
    // Avatar actions
    //

    // Dribble Effect
    private static readonly int c_ActionSound_Common_DribbleEffect;
    /// <summary>
    /// A field with no initializer, such as c_ActionSound_Common_DribbleEffect above, holds the C#
    /// default of 0. That means no numbered variants for that action. For dribble effects, 0 is
    /// what every team gets except Tanneds (2) and the teams listed for the shared value (1).
    /// </summary>
    private static readonly int c_ActionSound_Tanneds_DribbleEffect = 2;
    /// <summary>
    /// A MultiTeams value is shared by the teams listed together in the matching Get*Count switch.
    /// The list differs per action: for dribble effects it is EasternIceCubes, IntentionalFoolers,
    /// PinkGang and Granates.
    /// </summary>
    private static readonly int c_ActionSound_MultiTeams_DribbleEffect = 1;
    // Dribble Voice
    private static readonly int c_ActionSound_Common_DribbleVoice = 3;
    private static readonly int c_ActionSound_EasternIceCubes_DribbleVoice = 1;
    /// <summary>
    /// This is 0 by default, so IntentionalFoolers, PinkGang, Tanneds and Granates get no dribble
    /// voice. EasternIceCubes gets 1 and all other teams get 3.
    /// </summary>
    private static readonly int c_ActionSound_MultiTeams_DribbleVoice;
    // Drible Jump Voice
    private static readonly int c_ActionSound_Common_DribbleJumpVoice = 2;
    /// <summary>
    /// This is 0 by default. Stripped, RollingPlayers, EasternIceCubes, Unibrownies and PinkGang
    /// report no dribble jump voice, while other teams report 2.
    /// </summary>
    private static readonly int c_ActionSound_MultiTeams_DribbleJumpVoice;
    // Fall Voice
    private static readonly int c_ActionSound_Common_FallVoice = 3;
    private static readonly int c_ActionSound_EasternIceCubes_FallVoice = 1;
    /// <summary>
    /// The fall voice counts match InitFallSfx: Common_Fall_Voice_1 to _3,
    /// EasternIceCubes_Fall_Voice_1 and PinkGang_Fall_Voice_1 to _4.
    /// </summary>
    private static readonly int c_ActionSound_PinkGang_FallVoice = 4;
    // Give Ball
    private static readonly int c_ActionSound_Common_GiveBall = 1;
    private static readonly int c_ActionSound_EasternIceCubes_GiveBall = 1;
    /// <summary>
    /// These match the give-ball keys registered in InitGiveBallSfx: one each for Common and
    /// EasternIceCubes, and three for PinkGang.
    /// </summary>
    private static readonly int c_ActionSound_PinkGang_GiveBall = 3;
    // Jump
    private static readonly int c_ActionSound_Common_JumpVoice = 2;
    /// <summary>
    /// This is 0 by default, so PinkGang reports no jump variants while every other team reports 2,
    /// matching Common_Jump_1 and _2.
    /// </summary>
    private static readonly int c_ActionSound_PinkGang_JumpVoice;
    // ImpactBall
    private static readonly int c_ActionSound_Common_ImpactBall = 4;
    // Run with ball
    private static readonly int c_ActionSound_Common_RunWithBall = 1;

    // Special Skill Voice
    private static readonly int c_ActionSound_Common_SSVoice;
    /// <summary>
    /// The common special skill voice count is 0, so only PinkGang reports voices: 2, matching
    /// PinkGang_SpecialSkill_Voice_1 and _2.
    /// </summary>
    private static readonly int c_ActionSound_PinkGang_SSVoice = 2;
    // Special Skill Effect
    private static readonly int c_ActionSound_Common_SSEffect;
    /// <summary>
    /// The common effect count is 0. Five teams share 1, each with its own SpecialSkill_Effect_1
    /// key, and RollingPlayers has 2.
    /// </summary>
    private static readonly int c_ActionSound_MultiTeams_SSEffect = 1;
    private static readonly int c_ActionSound_RollingPlayers_SSEffect = 2;
    
    // Tackle Effect
    private static readonly int c_ActionSound_Common_TackleEffect = 3;
    // Tackle Voice
    private static readonly int c_ActionSound_Common_TackleVoice = 2;
    /// <summary>
    /// EasternIceCubes and PinkGang each register three tackle voice keys. Other teams fall back to
    /// the two common ones.
    /// </summary>
    private static readonly int c_ActionSound_EasternIceCubes_TackleVoice = 3;
    private static readonly int c_ActionSound_PinkGang_TackleVoice = 3;

    // Dribbling Effect
    public static int ActionSound_Common_DribbleEffect
    {
        // Like the field getters, these return the raw counts. A 0, as from
        // ActionSound_Common_DribbleEffect, means there are no variants; it does not signal an
        // error.
        get { return c_ActionSound_Common_DribbleEffect; }
    }
    public static int ActionSound_Tanneds_DribbleEffect
    {
        get { return c_ActionSound_Tanneds_DribbleEffect; }
    }
    public static int ActionSound_MultiTeams_DribbleEffect
    {
        get { return c_ActionSound_MultiTeams_DribbleEffect; }
    }

    // Dribbling Voice
    public static int ActionSound_Common_DribbleVoice
    {
        get { return c_ActionSound_Common_DribbleVoice; }
    }
    public static int ActionSound_EasternIceCubes_DribbleVoice
    {
        get { return c_ActionSound_EasternIceCubes_DribbleVoice; }
    }
    public static int ActionSound_MultiTeams_DribbleVoice
    {
        get { return c_ActionSound_MultiTeams_DribbleVoice; }
    }

    // Dribbling Jump Voice
    public static int ActionSound_Common_DribbleJumpVoice
    {
        get { return c_ActionSound_Common_DribbleJumpVoice; }
    }
    public static int ActionSound_MultiTeams_DribbleJumpVoice
    {
        get { return c_ActionSound_MultiTeams_DribbleJumpVoice; }
    }

    // Fall Voice
    public static int ActionSound_Common_FallVoice
    {
        get { return c_ActionSound_Common_FallVoice; }
    }
    public static int ActionSound_EasternIceCubes_FallVoice
    {
        get { return c_ActionSound_EasternIceCubes_FallVoice; }
    }
    public static int ActionSound_PinkGang_FallVoice
    {
        get { return c_ActionSound_PinkGang_FallVoice; }
    }

    // Give Ball
    public static int ActionSound_Common_GiveBall
    {
        get { return c_ActionSound_Common_GiveBall; }
    }
    public static int ActionSound_EasternIceCubes_GiveBall
    {
        get { return c_ActionSound_EasternIceCubes_GiveBall; }
    }
    public static int ActionSound_PinkGang_GiveBall
    {
        get { return c_ActionSound_PinkGang_GiveBall; }
    }

    // Jump
    public static int ActionSound_Common_JumpVoice
    {
        get { return c_ActionSound_Common_JumpVoice; }
    }
    public static int ActionSound_PinkGang_JumpVoice
    {
        get { return c_ActionSound_PinkGang_JumpVoice; }
    }

    // Impact Ball
    public static int ActionSound_Common_ImpactBall
    {
        get { return c_ActionSound_Common_ImpactBall; }
    }

    // Run with ball
    public static int ActionSound_Common_RunWithBall
    {
        get { return c_ActionSound_Common_RunWithBall; }
    }

    // Special Skill Voice
    public static int ActionSound_Common_SSVoice
    {
        get { return c_ActionSound_Common_SSVoice; }
    }
    public static int ActionSound_PinkGang_SSVoice
    {
        get { return c_ActionSound_PinkGang_SSVoice; }
    }

    // Special Skill Effect
    public static int ActionSound_Common_SSEffect
    {
        get { return c_ActionSound_Common_SSEffect; }
    }
    public static int ActionSound_MultiTeams_SSEffect
    {
        get { return c_ActionSound_MultiTeams_SSEffect; }
    }
    public static int ActionSound_RollingPlayers_SSEffect
    {
        get { return c_ActionSound_RollingPlayers_SSEffect; }
    }

    // Tackle Effect
    public static int ActionSound_Common_TackleEffect
    {
        get { return c_ActionSound_Common_TackleEffect; }
    }
    // Tackle Voice
    public static int ActionSound_Common_TackleVoice
    {
        get { return c_ActionSound_Common_TackleVoice; }
    }
    public static int ActionSound_EasternIceCubes_TackleVoice
    {
        get { return c_ActionSound_EasternIceCubes_TackleVoice; }
    }
    public static int ActionSound_PinkGang_TackleVoice
    {
        get { return c_ActionSound_PinkGang_TackleVoice; }
    }

    //
    // Inicialization
    //
    public static void InitSoundManager(SoundManager soundManager)
    {
        // Initialize the groups
        for(int i=0; i<(int)EAudioGroup.Count; ++i)
        {
            // Casting i covers values 0 to Count-1: Music, Ambient, AmbientFX and SFX.
            soundManager.AddGroup((EAudioGroup)i);
        }

        // Menu
        InitMenuSfx(soundManager);

        // Field
        InitFieldSfx(soundManager);

        // Match
        InitMatchSfx(soundManager);

        // Avatar actions
        InitDribbleSfx(soundManager);
        InitFallSfx(soundManager);
        InitGiveBallSfx(soundManager);
        InitJumpSfx(soundManager);
        // This registers fixed, unnumbered keys such as Common_FootStep. None of the Get*Count
        // methods report on them.
        InitPanYQuesoSounds(soundManager);
        InitPassShootSfx(soundManager);
        InitRunWithBallSfx(soundManager);
        InitSpecialSkillsSfx(soundManager);
        InitStopBallSfx(soundManager);
        InitTackleSfx(soundManager);

        //Cutscene
        InitCutsceneSfx(soundManager);
    }

    //
    // API
    //
    public static int GetActionSoundCount(string action, ETeam team)
    {
        // The lookup is an exact, case-sensitive match on a member name such as "Tackle_Voice".
        // Any other string, including null or "Count", comes back as Count, and the method returns
        // 0.
        EActionSound eAction = GetActionFromString(action);

        if (eAction == EActionSound.Count)
        {
            return 0;
        }

        // StopBall_Voice has no case here and goes to default, returning 0. Only
        // GetGoalKeeperSoundCount reports a count for it.
        switch (eAction)
        {
            // Example: Dribble_Effect returns 2 for Tanneds and 1 for Granates, and 0 for a team
            // not listed in GetDribbleEffectCount.
            case EActionSound.Dribble_Effect:
                return GetDribbleEffectCount(team);
            case EActionSound.Dribble_Voice:
                return GetDribbleVoiceCount(team);
            case EActionSound.Dribble_Jump_Voice:
                return GetDribbleJumpVoiceCount(team);
            case EActionSound.Fall_Voice:
                return GetFallVoiceCount(team);
            case EActionSound.GiveBall:
                return GetGiveBallCount(team);
            case EActionSound.Jump:
                return GetJumpCount(team);
            // ImpactBall, RunWithBall and Tackle_Effect ignore the team and return 4, 1 and 3 for
            // every team.
            case EActionSound.ImpactBall:
                return GetImpactBallCount(team);
            case EActionSound.RunWithBall:
                return GetRunWithBallCount(team);
            case EActionSound.SpecialSkill_Voice:
                return GetSSVoiceCount(team);
            case EActionSound.SpecialSkill_Effect:
                return GetSSEffectCount(team);
            case EActionSound.Tackle_Effect:
                return GetTackleEffectCount(team);
            case EActionSound.Tackle_Voice:
                return GetTackleVoiceCount(team);
            default:
                return 0;
        }
    }

    /// <summary>
    /// The ETeam argument, named field, only selects which ground impact count is returned. Only
    /// the string "AvatarGroundImpact" is recognised; any other string gives 0.
    /// </summary>
    public static int GetFieldSoundCount(string fieldSound, ETeam field)
    {
        EFieldSound eAction = GetFieldSoundFromString(fieldSound);

        if (eAction == EFieldSound.Count)
        {
            return 0;
        }

        switch (eAction)
        {
            case EFieldSound.AvatarGroundImpact:
                return GetAvatarGroundImpactCount(field);
            default:
                return 0;
        }
    }

    /// <summary>
    /// This does not depend on a team. Only "StopBall_Voice" yields a non-zero count, 6. Every
    /// other action name, valid or not, returns 0.
    /// </summary>
    public static int GetGoalKeeperSoundCount(string action)
    {
        EActionSound eAction = GetActionFromString(action);

        if (eAction == EActionSound.Count)
        {
            return 0;
        }

        switch (eAction)
        {
            case EActionSound.StopBall_Voice:
                return c_GoalKeep_StopBall_Voice;
            default:
                return 0;
        }
    }

    /// <summary>
    /// The string is parsed first. An unknown name becomes Count, which the enum overload turns
    /// into 0.
    /// </summary>
    public static int GetMatchSoundCount(string matchSound)
    {
        EMatchSound eAction = GetMatchSoundFromString(matchSound);
        return GetMatchSoundCount(eAction);
    }

    /// <summary>
    /// StartWhistle returns 3, OutWhistle 2 and FoulWhistle 1. StrongShoot falls to default and
    /// returns 0; its clip is registered in InitMatchSfx under the bare enum value.
    /// </summary>
    public static int GetMatchSoundCount(EMatchSound eAction)
    {
        if (eAction == EMatchSound.Count)
        {
            return 0;
        }

        switch (eAction)
        {
            case EMatchSound.OutWhistle:
                return c_MatchSound_OutWhistle;
            case EMatchSound.FoulWhistle:
                return c_MatchSound_FoulWhistle;
            case EMatchSound.StartWhistle:
                return c_MatchSound_StartWhistle;
            default:
                return 0;
        }
    }
    
    //
    // Helpers
    //
    private static EActionSound GetActionFromString(string action)
    {
        // This is a linear scan from 0 to Count-1 that compares each member's ToString() with the
        // input; the first match wins. It relies on the members being numbered 0, 1, 2 without
        // gaps, which holds because only Count has an explicit value. An inserted explicit value
        // would leave casts of i that print as digits and never match a name.
        for (int i = 0; i < (int)EActionSound.Count; ++i)
        {
            if (((EActionSound)i).ToString() == action)
            {
                return (EActionSound)i;
            }
        }
        // Count doubles as the not-found marker, and every caller checks for it before switching.
        return EActionSound.Count;
    }

    private static EFieldSound GetFieldSoundFromString(string fieldSound)
    {
        // This follows the same scan as GetActionFromString. With AvatarGroundImpact = 0 and Count
        // = 1, only index 0 is ever tested.
        for (int i = 0; i < (int)EFieldSound.Count; ++i)
        {
            if (((EFieldSound)i).ToString() == fieldSound)
            {
                return (EFieldSound)i;
            }
        }
        return EFieldSound.Count;
    }

    private static EMatchSound GetMatchSoundFromString(string matchSound)
    {
        // This follows the same scan over StartWhistle to StrongShoot. A match on any of those
        // four names returns that member.
        for (int i = 0; i < (int)EMatchSound.Count; ++i)
        {
            if (((EMatchSound)i).ToString() == matchSound)
            {
                return (EMatchSound)i;
            }
        }
        return EMatchSound.Count;
    }


    // Avatar ground impact

    private static int GetAvatarGroundImpactCount(ETeam field)
    {
        // Teams without a case, such as Tanneds, Granates and Stripped, fall to the common count
        // of 2.
        switch (field)
        {
            case ETeam.EasternIceCubes:
                return c_FieldSound_EasternIceCubes_GroundImpact;
            case ETeam.IntentionalFoolers:
                return c_FieldSound_IntentionalFoolers_GroundImpact;
            case ETeam.PinkGang:
                return c_FieldSound_PinkGang_GroundImpact;
            case ETeam.RollingPlayers:
                return c_FieldSound_RollingPlayers_GroundImpact;
            case ETeam.Unibrownies:
                return c_FieldSound_Unibrownies_GroundImpact;
            default:
                return c_FieldSound_Common_GroundImpact;
        }
    }

    // Dribble Effect

    private static int GetDribbleEffectCount(ETeam team)
    {
        // Tanneds returns 2 and the four listed teams return 1. Any other team gets the common
        // value, which is 0.
        switch (team)
        {
            case ETeam.Tanneds:
                return c_ActionSound_Tanneds_DribbleEffect;
            case ETeam.EasternIceCubes:
            case ETeam.IntentionalFoolers:
            case ETeam.PinkGang:
            case ETeam.Granates:
                return c_ActionSound_MultiTeams_DribbleEffect;
            default:
                return c_ActionSound_Common_DribbleEffect;
        }
    }

    // Dribble Voice

    private static int GetDribbleVoiceCount(ETeam team)
    {
        // EasternIceCubes returns 1 and the four listed teams return 0. Every other team returns
        // the common 3.
        switch (team)
        {
            case ETeam.EasternIceCubes:
                return c_ActionSound_EasternIceCubes_DribbleVoice;
            case ETeam.IntentionalFoolers:
            case ETeam.PinkGang:
            case ETeam.Tanneds:
            case ETeam.Granates:
                return c_ActionSound_MultiTeams_DribbleVoice;
            default:
                return c_ActionSound_Common_DribbleVoice;
        }
    }

    // Dribble Jump Voice

    private static int GetDribbleJumpVoiceCount(ETeam team)
    {
        // The five listed teams share the value 0, and every other team returns 2.
        switch (team)
        {
            case ETeam.Stripped:
            case ETeam.RollingPlayers:
            case ETeam.EasternIceCubes:
            case ETeam.Unibrownies:
            case ETeam.PinkGang:
                return c_ActionSound_MultiTeams_DribbleJumpVoice;
            default:
                return c_ActionSound_Common_DribbleJumpVoice;
        }
    }

    // Fall Voice

    private static int GetFallVoiceCount(ETeam team)
    {
        // EasternIceCubes returns 1, PinkGang 4 and every other team 3.
        switch (team)
        {
            case ETeam.EasternIceCubes:
                return c_ActionSound_EasternIceCubes_FallVoice;
            case ETeam.PinkGang:
                return c_ActionSound_PinkGang_FallVoice;
            default:
                return c_ActionSound_Common_FallVoice;
        }
    }

    // Give Ball

    private static int GetGiveBallCount(ETeam team)
    {
        // EasternIceCubes returns 1, PinkGang 3 and every other team 1.
        switch (team)
        {
            case ETeam.EasternIceCubes:
                return c_ActionSound_EasternIceCubes_GiveBall;
            case ETeam.PinkGang:
                return c_ActionSound_PinkGang_GiveBall;
            default:
                return c_ActionSound_Common_GiveBall;
        }
    }

    // Jump

    private static int GetJumpCount(ETeam team)
    {
        // Only PinkGang differs from the common count: it returns 0 instead of 2.
        switch (team)
        {
            case ETeam.PinkGang:
                return c_ActionSound_PinkGang_JumpVoice;
            default:
                return c_ActionSound_Common_JumpVoice;
        }
    }

    // Impac Ball

    private static int GetImpactBallCount(ETeam team)
    {
        // The team is ignored, so every team returns 4.
        return c_ActionSound_Common_ImpactBall;
    }

    // Run with ball

    private static int GetRunWithBallCount(ETeam team)
    {
        // The team is ignored, so every team returns 1.
        return c_ActionSound_Common_RunWithBall;
    }

    // Special Skill Voice

    private static int GetSSVoiceCount(ETeam team)
    {
        // PinkGang returns 2 and every other team returns 0.
        switch (team)
        {
            case ETeam.PinkGang:
                return c_ActionSound_PinkGang_SSVoice;
            default:
                return c_ActionSound_Common_SSVoice;
        }
    }

    // Special Skill Effect

    private static int GetSSEffectCount(ETeam team)
    {
        // RollingPlayers returns 2 and the five listed teams return 1. Any other team, for example
        // Tanneds or Stripped, returns 0.
        switch (team)
        {
            case ETeam.EasternIceCubes:
            case ETeam.Unibrownies:
            case ETeam.IntentionalFoolers:
            case ETeam.PinkGang:
            case ETeam.Granates:
                return c_ActionSound_MultiTeams_SSEffect;
            case ETeam.RollingPlayers:
                return c_ActionSound_RollingPlayers_SSEffect;
            default:
                return c_ActionSound_Common_SSEffect;
        }
    }

    // Tackle Effect

    private static int GetTackleEffectCount(ETeam team)
    {
        // The team is ignored, so every team returns 3.
        return c_ActionSound_Common_TackleEffect;
    }

    // Tackle Voic

    private static int GetTackleVoiceCount(ETeam team)
    {
        // EasternIceCubes and PinkGang return 3, and every other team returns 2.
        switch (team)
        {
            case ETeam.EasternIceCubes:
                return c_ActionSound_EasternIceCubes_TackleVoice;
            case ETeam.PinkGang:
                return c_ActionSound_PinkGang_TackleVoice;
            default:
                return c_ActionSound_Common_TackleVoice;
        }
    }

    //
    // Init functions
    //
    private static void InitTackleSfx(SoundManager soundManager)
    {
        // Each key is the team or Common, then the action, then a 1-based index. The number of
        // keys in a group should equal the matching count field, so three PinkGang_Tackle_Voice
        // keys go with c_ActionSound_PinkGang_TackleVoice = 3. Each resource path is this prefix
        // plus the team folder and a file name.
        string path = "Sounds/FX/AvatarSounds/Tackle/";

        // Effect
        soundManager.AddClipPath("Common_Tackle_Effect_1", path + "Common/Tackle_Effect_1");
        soundManager.AddClipPath("Common_Tackle_Effect_2", path + "Common/Tackle_Effect_2");
        soundManager.AddClipPath("Common_Tackle_Effect_3", path + "Common/Tackle_Effect_3");

        // Voice
        soundManager.AddClipPath("Common_Tackle_Voice_1", path + "Common/Tackle_Voice_1");
        soundManager.AddClipPath("Common_Tackle_Voice_2", path + "Common/Tackle_Voice_2");

        soundManager.AddClipPath("EasternIceCubes_Tackle_Voice_1", path + "EasternIceCubes/Tackle_Voice_1");
        soundManager.AddClipPath("EasternIceCubes_Tackle_Voice_2", path + "EasternIceCubes/Tackle_Voice_2");
        soundManager.AddClipPath("EasternIceCubes_Tackle_Voice_3", path + "EasternIceCubes/Tackle_Voice_3");

        soundManager.AddClipPath("PinkGang_Tackle_Voice_1", path + "PinkGang/Tackle_Voice_1");
        soundManager.AddClipPath("PinkGang_Tackle_Voice_2", path + "PinkGang/Tackle_Voice_2");
        soundManager.AddClipPath("PinkGang_Tackle_Voice_3", path + "PinkGang/Tackle_Voice_3");
    }

    private static void InitStopBallSfx(SoundManager soundManager)
    {
        // The six numbered keys correspond to c_GoalKeep_StopBall_Voice = 6, which
        // GetGoalKeeperSoundCount reports. Adding a seventh clip means raising that value as well.
        string path = "Sounds/FX/AvatarSounds/StopBall/";

        // Voice
        soundManager.AddClipPath("GoalKeeper_StopBall_Voice_1", path + "GoalKeeper/StopBall_Voice_1");
        soundManager.AddClipPath("GoalKeeper_StopBall_Voice_2", path + "GoalKeeper/StopBall_Voice_2");
        soundManager.AddClipPath("GoalKeeper_StopBall_Voice_3", path + "GoalKeeper/StopBall_Voice_3");
        soundManager.AddClipPath("GoalKeeper_StopBall_Voice_4", path + "GoalKeeper/StopBall_Voice_4");
        soundManager.AddClipPath("GoalKeeper_StopBall_Voice_5", path + "GoalKeeper/StopBall_Voice_5");
        soundManager.AddClipPath("GoalKeeper_StopBall_Voice_6", path + "GoalKeeper/StopBall_Voice_6");
    }

    private static void InitSpecialSkillsSfx(SoundManager soundManager)
    {
        // Some keys here, such as Common_SpecialSkill_Activation and PinkGang_SpecialSkill_Birds,
        // have no number, and no count method reports on them. The numbered Effect_N and Voice_N
        // keys follow the counts used by GetSSEffectCount and GetSSVoiceCount.
        string path = "Sounds/FX/AvatarSounds/SpecialSkills/";

        // Common

        // Activation
        soundManager.AddClipPath("Common_SpecialSkill_Activation", path + "Common/SpecialSkill_Activation"); // Effect

        // EasternIceCubes

        // Effect
        soundManager.AddClipPath("EasternIceCubes_SpecialSkill_Effect_1", path + "EasternIceCubes/SpecialSkill_Effect_1");

        // Granates

        // Effect
        soundManager.AddClipPath("Granates_SpecialSkill_Effect_1", path + "Granates/SpecialSkill_Effect_1"); // Dash

        // IntentionalFoolers

        // Effect
        soundManager.AddClipPath("IntentionalFoolers_SpecialSkill_Effect_1", path + "IntentionalFoolers/SpecialSkill_Effect_1");

        // PinkGang

        // Birds
        soundManager.AddClipPath("PinkGang_SpecialSkill_Birds", path + "PinkGang/SpecialSkill_Birds"); // Birds

        // Effect
        soundManager.AddClipPath("PinkGang_SpecialSkill_Effect_1", path + "PinkGang/SpecialSkill_Effect_1");

        // Voice
        soundManager.AddClipPath("PinkGang_SpecialSkill_Voice_1", path + "PinkGang/SpecialSkill_Voice_1");
        soundManager.AddClipPath("PinkGang_SpecialSkill_Voice_2", path + "PinkGang/SpecialSkill_Voice_2");

        // RollingPlayers

        // Effect
        soundManager.AddClipPath("RollingPlayers_SpecialSkill_Effect_1", path + "RollingPlayers/SpecialSkill_Effect_1"); // Heal
        // RollingPlayers registers two effects, which matches
        // c_ActionSound_RollingPlayers_SSEffect = 2.
        soundManager.AddClipPath("RollingPlayers_SpecialSkill_Effect_2", path + "RollingPlayers/SpecialSkill_Effect_2"); // Metal screaming

        // Unibrownies

        // Effect
        soundManager.AddClipPath("Unibrownies_SpecialSkill_Effect_1", path + "Unibrownies/SpecialSkill_Effect_1");
    }

    private static void InitRunWithBallSfx(SoundManager soundManager)
    {
        // The key, Common_RunWithBall_1, differs from the file name, RunWithBall_Effect_1. Keys
        // and file names are independent, and only the key is paired with the count.
        string path = "Sounds/FX/AvatarSounds/RunWithBall/";

        // Common

        // Sfx
        soundManager.AddClipPath("Common_RunWithBall_1", path + "Common/RunWithBall_Effect_1");
    }

    private static void InitPassShootSfx(SoundManager soundManager)
    {
        // The PassShoot prefix is passed down, and InitImpactBallSfx adds its own subfolder to it.
        string path = "Sounds/FX/AvatarSounds/PassShoot/";

        InitImpactBallSfx(soundManager, path);
    }

    private static void InitImpactBallSfx(SoundManager soundManager, string path)
    {
        // A resulting path is, for example,
        // Sounds/FX/AvatarSounds/PassShoot/ImpactBall/Common/ImpactBall_1. The four keys match
        // c_ActionSound_Common_ImpactBall = 4.
        string newPath = path + "ImpactBall/";

        // Common

        // Sfx
        soundManager.AddClipPath("Common_ImpactBall_1", newPath + "Common/ImpactBall_1");
        soundManager.AddClipPath("Common_ImpactBall_2", newPath + "Common/ImpactBall_2");
        soundManager.AddClipPath("Common_ImpactBall_3", newPath + "Common/ImpactBall_3");
        soundManager.AddClipPath("Common_ImpactBall_4", newPath + "Common/ImpactBall_4");
    }

    private static void InitJumpSfx(SoundManager soundManager)
    {
        // The two keys Common_Jump_1 and _2 match the common jump count of 2 returned by
        // GetJumpCount.
        string path = "Sounds/FX/AvatarSounds/Jump/";

        // Common

        // Sfx
        soundManager.AddClipPath("Common_Jump_1", path + "Common/Jump_1");
        soundManager.AddClipPath("Common_Jump_2", path + "Common/Jump_2");
    }

    private static void InitPanYQuesoSounds(SoundManager soundManager)
    {
        // All keys here are fixed names with the Common prefix, and no Get*Count method reports a
        // count for them.
        string path = "Sounds/FX/AvatarSounds/PanYQueso/";

        // Common

        // Voice
        soundManager.AddClipPath("Common_FootStep", path + "Common/Step");
        soundManager.AddClipPath("Common_HeyWoman", path + "Common/Hey_woman");
        soundManager.AddClipPath("Common_VoiceWoman", path + "Common/VoiceWomen");

        soundManager.AddClipPath("Common_ComeOverHere", path + "Common/ComeOverHere");
        soundManager.AddClipPath("Common_PYQBigLaugh", path + "Common/BigLaugh");
    }

    private static void InitGiveBallSfx(SoundManager soundManager)
    {
        // The registered numbers are one each for Common and EasternIceCubes and three for
        // PinkGang, matching GetGiveBallCount. A separate GoalKeeper key is also registered here.
        string path = "Sounds/FX/AvatarSounds/GiveBall/";

        // Common

        // Sfx
        soundManager.AddClipPath("Common_GiveBall_1", path + "Common/GiveBall_1");

        // EasternIceCubes

        // Sfx
        soundManager.AddClipPath("EasternIceCubes_GiveBall_1", path + "EasternIceCubes/GiveBall_1");

        // GoalKeeper

        // Sfx
        soundManager.AddClipPath("GoalKeeper_GiveBall_1", path + "GoalKeeper/GiveBall_1");

        // PinkGang

        // Sfx
        soundManager.AddClipPath("PinkGang_GiveBall_1", path + "PinkGang/GiveBall_1");
        soundManager.AddClipPath("PinkGang_GiveBall_2", path + "PinkGang/GiveBall_2");
        soundManager.AddClipPath("PinkGang_GiveBall_3", path + "PinkGang/GiveBall_3");
    }

    private static void InitFallSfx(SoundManager soundManager)
    {
        // This registers three common, one EasternIceCubes and four PinkGang keys, which are the
        // values GetFallVoiceCount returns.
        string path = "Sounds/FX/AvatarSounds/Fall/";

        // Common

        // Sfx
        soundManager.AddClipPath("Common_Fall_Voice_1", path + "Common/Fall_Voice_1");
        soundManager.AddClipPath("Common_Fall_Voice_2", path + "Common/Fall_Voice_2");
        soundManager.AddClipPath("Common_Fall_Voice_3", path + "Common/Fall_Voice_3");

        // EasternIceCubes
        soundManager.AddClipPath("EasternIceCubes_Fall_Voice_1", path + "EasternIceCubes/Fall_Voice_1");

        // PinkGang
        soundManager.AddClipPath("PinkGang_Fall_Voice_1", path + "PinkGang/Fall_Voice_1");
        soundManager.AddClipPath("PinkGang_Fall_Voice_2", path + "PinkGang/Fall_Voice_2");
        soundManager.AddClipPath("PinkGang_Fall_Voice_3", path + "PinkGang/Fall_Voice_3");
        soundManager.AddClipPath("PinkGang_Fall_Voice_4", path + "PinkGang/Fall_Voice_4");
    }

    private static void InitDribbleSfx(SoundManager soundManager)
    {
        // The common jump voice keys are named Common_Dribble_Jump_Voice_N but load files named
        // Dribble_Jump_N. Key and file name only need to agree with each other here, not with the
        // naming pattern.
        string path = "Sounds/FX/AvatarSounds/Dribble/";

        // Common

        // Voice
        soundManager.AddClipPath("Common_Dribble_Voice_1", path + "Common/Dribble_Voice_1");
        soundManager.AddClipPath("Common_Dribble_Voice_2", path + "Common/Dribble_Voice_2");
        soundManager.AddClipPath("Common_Dribble_Voice_3", path + "Common/Dribble_Voice_3");

        // Jump voice
        soundManager.AddClipPath("Common_Dribble_Jump_Voice_1", path + "Common/Dribble_Jump_1");
        soundManager.AddClipPath("Common_Dribble_Jump_Voice_2", path + "Common/Dribble_Jump_2");

        // EasternIceCubes
        // Effect
        soundManager.AddClipPath("EasternIceCubes_Dribble_Effect_1", path + "EasternIceCubes/Dribble_Effect_1");
        // Voice
        soundManager.AddClipPath("EasternIceCubes_Dribble_Voice_1", path + "EasternIceCubes/Dribble_Voice_1");

        // Granates
        // Effect
        soundManager.AddClipPath("Granates_Dribble_Effect_1", path + "Granates/Dribble_Effect_1");
        
        // IntentionalFoolers
        // Effect
        soundManager.AddClipPath("IntentionalFoolers_Dribble_Effect_1", path + "IntentionalFoolers/Dribble_Effect_1");

        // PinkGang
        // Effect
        soundManager.AddClipPath("PinkGang_Dribble_Effect_1", path + "PinkGang/Dribble_Effect_1");

        // Tanneds
        // Effect
        soundManager.AddClipPath("Tanneds_Dribble_Effect_1", path + "Tanneds/Dribble_Effect_1");
        // Tanneds registers two dribble effects, which matches c_ActionSound_Tanneds_DribbleEffect
        // = 2.
        soundManager.AddClipPath("Tanneds_Dribble_Effect_2", path + "Tanneds/Dribble_Effect_2");
    }

    /// <summary>
    /// The AvatarGroundImpact keys are numbered per team and counted by GetAvatarGroundImpactCount.
    /// The other keys here, such as IceSpike_Impact, the TS_* set and BallLaunch_1, have no team
    /// prefix and no count.
    /// </summary>
    private static void InitFieldSfx(SoundManager soundManager)
    {
        // New naming system -> CHAR_ACTION_#

        string path = "Sounds/FX/FieldSounds/";

        // Common
        soundManager.AddClipPath("Common_AvatarGroundImpact_1", path + "Common/AvatarGroundImpact_1");
        soundManager.AddClipPath("Common_AvatarGroundImpact_2", path + "Common/AvatarGroundImpact_2");

        // EasternIceCubes
        soundManager.AddClipPath("EasternIceCubes_AvatarGroundImpact_1", path + "EasternIceCubes/AvatarGroundImpact_1");
        soundManager.AddClipPath("IceSpike_Impact", path + "EasternIceCubes/IceSpike_Impact");
        soundManager.AddClipPath("MiniIceSpike_Impact", path + "EasternIceCubes/MiniIceSpike_Impact");

        soundManager.AddClipPath("Freeze_1", path + "EasternIceCubes/Freeze_1");
        soundManager.AddClipPath("Freeze_2", path + "EasternIceCubes/Freeze_2");
        soundManager.AddClipPath("ReleasePressure_1", path + "EasternIceCubes/ReleasePressure_1");
        soundManager.AddClipPath("ReleasePressure_2", path + "EasternIceCubes/ReleasePressure_1");

        // IntentionalFoolers
        soundManager.AddClipPath("IntentionalFoolers_AvatarGroundImpact_1", path + "IntentionalFoolers/AvatarGroundImpact_1");
        soundManager.AddClipPath("IntentionalFoolers_AvatarGroundImpact_2", path + "IntentionalFoolers/AvatarGroundImpact_2");
        soundManager.AddClipPath("IntentionalFoolers_AvatarGroundImpact_3", path + "IntentionalFoolers/AvatarGroundImpact_3");
        soundManager.AddClipPath("IntentionalFoolers_AvatarGroundImpact_4", path + "IntentionalFoolers/AvatarGroundImpact_4");


        soundManager.AddClipPath("TS_Appearing", path + "IntentionalFoolers/TS_Appearing");
        soundManager.AddClipPath("TS_Locked", path + "IntentionalFoolers/TS_Locked");
        soundManager.AddClipPath("TS_Lowering", path + "IntentionalFoolers/TS_Lowering");
        soundManager.AddClipPath("TS_Move_1", path + "IntentionalFoolers/TS_Move_1");
        soundManager.AddClipPath("TS_Move_2", path + "IntentionalFoolers/TS_Move_2");
        soundManager.AddClipPath("TS_SuckItUp_1", path + "IntentionalFoolers/TS_SuckItUp_1");
        soundManager.AddClipPath("TS_SuckItUp_2", path + "IntentionalFoolers/TS_SuckItUp_2");
        soundManager.AddClipPath("TS_Targeting", path + "IntentionalFoolers/TS_Targeting");

        // PinkGang
        soundManager.AddClipPath("PinkGang_AvatarGroundImpact_1", path + "PinkGang/AvatarGroundImpact_1");
        soundManager.AddClipPath("PinkGang_AvatarGroundImpact_2", path + "PinkGang/AvatarGroundImpact_2");
        soundManager.AddClipPath("PinkGang_AvatarGroundImpact_3", path + "PinkGang/AvatarGroundImpact_3");
        soundManager.AddClipPath("PinkGangPoison", path + "PinkGang/PinkGangPoison");


        // RollingPlayers
        soundManager.AddClipPath("RollingPlayers_AvatarGroundImpact_1", path + "RollingPlayers/AvatarGroundImpact_1");

        soundManager.AddClipPath("CanImpact", path + "RollingPlayers/CanImpact");
        soundManager.AddClipPath("MovingCar", path + "RollingPlayers/MovingCar");

        // Tanneds
        soundManager.AddClipPath("Tanneds_AvatarGroundImpact_1", path + "Tanneds/AvatarGroundImpact_1");
        soundManager.AddClipPath("Tanneds_AvatarGroundImpact_2", path + "Tanneds/AvatarGroundImpact_2");

        // Unibrownies
        soundManager.AddClipPath("Unibrownies_AvatarGroundImpact_1", path + "Unibrownies/AvatarGroundImpact_1");
        soundManager.AddClipPath("Unibrownies_AvatarGroundImpact_2", path + "Unibrownies/AvatarGroundImpact_2");
        soundManager.AddClipPath("AmbientSound_1", path + "Unibrownies/AmbientSound_1");
        soundManager.AddClipPath("AmbientSound_2", path + "Unibrownies/AmbientSound_2");
        
        soundManager.AddClipPath("BallFieldImpact", path + "Unibrownies/BallFieldImpact");
        soundManager.AddClipPath("BallImpact_1", path + "Unibrownies/BallImpact_1");
        soundManager.AddClipPath("BallImpact_2", path + "Unibrownies/BallImpact_2");
        soundManager.AddClipPath("BallLaunch_1", path + "Unibrownies/BallLaunch_1");
        soundManager.AddClipPath("BallLaunch_2", path + "Unibrownies/BallLaunch_2");
    }

    /// <summary>
    /// The start and out whistles are registered in loops driven by the count fields, so their keys
    /// and counts cannot drift apart. The foul whistle and strong shot are single registrations.
    /// </summary>
    private static void InitMatchSfx(SoundManager soundManager)
    {
        // New naming system -> CHAR_ACTION_#
        string path = "Sounds/FX/MatchSounds/";

        // Common

        for (int i = 1; i < c_MatchSound_StartWhistle + 1; ++i)
        {
            // Concatenating an enum with a string uses its member name. The keys come out as
            // StartWhistle_1 to StartWhistle_3, with paths such as
            // Sounds/FX/MatchSounds/Common/StartWhistle_1. The bound i < count + 1 makes the index
            // run from 1 to the count, inclusive.
            soundManager.AddClipPath(EMatchSound.StartWhistle + "_" + i, path + "Common/StartWhistle_" + i);
        }

        for (int i = 1; i < c_MatchSound_OutWhistle + 1; ++i)
        {
            // With c_MatchSound_OutWhistle = 2, this registers OutWhistle_1 and OutWhistle_2.
            soundManager.AddClipPath(EMatchSound.OutWhistle + "_" + i, path + "Common/OutWhistle_" + i);
        }

        // These two pass the enum value itself as the key, with no numbered suffix, unlike the
        // loops above.
        soundManager.AddClipPath(EMatchSound.FoulWhistle, path + "Common/FoulWhistle");
        soundManager.AddClipPath(EMatchSound.StrongShoot, path + "Common/StrongShoot");
    }

    /// <summary>
    /// Menu keys are EMenuSounds values, not strings. File names can differ from them;
    /// ChangeSelection, for example, loads Input_change_selection_2.
    /// </summary>
    private static void InitMenuSfx(SoundManager soundManager)
    {
        string path = "Sounds/Menu/";

        soundManager.AddClipPath(EMenuSounds.Achievement, path + "Achievement");
        soundManager.AddClipPath(EMenuSounds.Achievement2, path + "Achievement2");
        soundManager.AddClipPath(EMenuSounds.ChangeSelection, path + "Input_change_selection_2");
        soundManager.AddClipPath(EMenuSounds.Select, path + "Input_select");
        soundManager.AddClipPath(EMenuSounds.Cancel, path + "Input_cancel");
        soundManager.AddClipPath(EMenuSounds.Unlock, path + "Storymode_element_unlocked");
        soundManager.AddClipPath(EMenuSounds.Action, path + "Input_Action");
        soundManager.AddClipPath(EMenuSounds.Locked, path + "Input_locked");
    }
    private static void InitCutsceneSfx(SoundManager soundManager)
    {
        // Keys carry a Cutscene_ prefix while file names do not, and a file name may contain a
        // space, as in "Big laugh".
        string path = "Sounds/Cutscene/";

        soundManager.AddClipPath("Cutscene_BigLaugh", path + "Big laugh");
        soundManager.AddClipPath("Cutscene_Sigh", path + "Sigh");
        soundManager.AddClipPath("Cutscene_BallBigImpact", path + "BallBigImpact");
        soundManager.AddClipPath("Cutscene_BallNormalImpact", path + "BallNormalImpact");
        soundManager.AddClipPath("Cutscene_FallInSand", path + "FallInSand");
        soundManager.AddClipPath("Cutscene_FallOnMetal", path + "FallOnMetal");
        soundManager.AddClipPath("Cutscene_Perfume", path + "Perfume");
        soundManager.AddClipPath("Cutscene_HandClap", path + "HandClap");
    }
}
