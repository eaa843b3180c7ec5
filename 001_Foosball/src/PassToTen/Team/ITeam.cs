/*
 * Declares what a team offers to the match: it builds its avatars from configuration data and
 * tracks ball possession and the special-skill gauge. It also receives action results, both as an
 * observer of ActionResultEvent and through ProceedActionResult. Teams refer to each other through
 * OpponentTeam.
 */
using UnityEngine;
using MelvoNia.Config;
using static MelvoNia.Constants.Game;
using MelvoNia.HumanPlayer;
using Sports.Observation;
using PassToTen.Ai;
using PassToTen.Avatar;
using PassToTen.Observation;
using JalbeVio;
using JalbeVio.Asset;

namespace PassToTen.Team
{
    /// <summary>
    /// Team of IAvatar that also observes action results. The special-skill gauge and availability
    /// flags live here; the side of the pitch is a team flag.
    /// </summary>
    public interface ITeam : Sports.Team.ITeam<IAvatar>, IObjectObserver<ActionResultEvent>
    {
        #region public method
        /// <summary>
        /// Takes data for several teams as an array.
        /// </summary>
        void SetDatas(ConfigTeams.STeamDatas[] teamDatas);
        /// <summary>
        /// A jagged array, so compositions may hold different numbers of avatars.
        /// </summary>
        void SetCompositions(EAvatar[][] compositions);
        /// <summary>
        /// The constraint requires a Unity Component that is also an IAvatar, so the result can be
        /// used both as a scene object and as an avatar.
        /// </summary>
        AvatarBehaviour GenerateAvatarFromId<AvatarBehaviour>
        (AssetManager assetManager, ConfigManager configManager, EAvatarId id) where AvatarBehaviour : Component, IAvatar;
        /// <summary>
        /// Makes avatarsCount avatars and returns them as one array of the requested behaviour
        /// type.
        /// </summary>
        AvatarBehaviour[] GenerateAvatars<AvatarBehaviour>(AssetManager assetManager, ConfigManager configManager, int avatarsCount) 
            where AvatarBehaviour : Component, IAvatar;
        void InflateAvatarBehaviour(IAvatar avatar);
        bool HasTheBall();
        void ActiveSpecialSkill();
        void UpdateSpecialSkillGauge();
        bool IsSpecialSkillEnabled();
        void ResetSpecialSkillGauge();
        void ResetSpecialSkillComponent();
        bool CanActiveSpecialSkill();
        void ProceedActionResult(ActionResultEvent evt);
        #endregion
        #region Setter/Getter
        ETeam TeamEnum { get; set; }
        ESpirit TeamSpirit { get; set; }
        EVest VestEnum { get; set; }
        /// <summary>
        /// Typed as ITeam, so any team can reach its rival's avatars, gauge and flags without a
        /// cast.
        /// </summary>
        ITeam OpponentTeam { get; set; }
        int TeamIdentifier { get; set; }
        Material TeamColor { get; set; }
        float OffensiveCoefficient { get; set; }
        float DefensiveCoefficient { get; set; } 
        HumanPlayer<IAvatar, ITeam>[] HumanPlayers { get; set; }
        IAvatar AvatarWithBall { get; set; }
        /// <summary>
        /// Read-only here, unlike IsAtHome, so no caller can change the side through this
        /// interface.
        /// </summary>
        bool IsLeftSide { get; }
        bool IsAtHome { get; set; }
        AiTeam AiBrain { get; set; }
        /// <summary>
        /// SpecialSkillEnabled and SpecialSkillGauge have no setter. Outside code changes them only
        /// through methods such as UpdateSpecialSkillGauge and ResetSpecialSkillGauge.
        /// SpecialSkillAvailable has a setter and can be set directly.
        /// </summary>
        bool SpecialSkillEnabled { get; }
        bool SpecialSkillAvailable { get; set; }
        float SpecialSkillGauge { get; }
        int AchievedRounds {get; set;}
        TeamStats Stats { get; }
        #endregion
    }
}
