/*
 * Declares a Metegol team. It specialises the generic sports team for IAvatar and observes
 * ActionResultEvent. It takes config data and compositions, builds avatars from an id or in bulk
 * through the asset and config managers, and tracks the ball holder, opponent, human players, AI
 * brain, coefficients, stats and a special-skill gauge.
 */
using UnityEngine;
using MelvoNia.Config;
using static MelvoNia.Constants.Game;
using MelvoNia.HumanPlayer;
using Sports.Observation;
using Metegol.Ai;
using Metegol.Avatar;
using Metegol.Observation;
using JalbeVio;
using JalbeVio.Asset;

namespace Metegol.Team
{
    public interface ITeam : Sports.Team.ITeam<IAvatar>, IObjectObserver<ActionResultEvent>
    {
        #region public method
        void SetDatas(ConfigTeams.STeamDatas[] teamDatas);
        void SetCompositions(EAvatar[][] compositions);
        /// <summary>
        /// The constraint requires the result to be both a Unity Component and an IAvatar, so one
        /// reference serves as scene object and avatar.
        /// </summary>
        AvatarBehaviour GenerateAvatarFromId<AvatarBehaviour>
        (AssetManager assetManager, ConfigManager configManager, EAvatarId id) where AvatarBehaviour : Component, IAvatar;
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
        /// <summary>
        /// Takes the same event type the team observes through its IObjectObserver base.
        /// </summary>
        void ProceedActionResult(ActionResultEvent evt);
        /// <summary>
        /// The fouler team is passed as an int, the same type as TeamIdentifier.
        /// </summary>
        bool DoesMarkFoul(int foulerTeam);
        #endregion
        #region Setter/Getter
        ETeam TeamEnum { get; set; }
        ESpirit TeamSpirit { get; set; }
        EVest VestEnum { get; set; }
        ITeam OpponentTeam { get; set; }
        int TeamIdentifier { get; set; }
        Material TeamColor { get; set; }
        float OffensiveCoefficient { get; set; }
        float DefensiveCoefficient { get; set; } 
        HumanPlayer<IAvatar, ITeam>[] HumanPlayers { get; set; }
        IAvatar AvatarWithBall { get; set; }
        bool IsAtHome { get; set; }
        AiTeam AiBrain { get; set; }
        /// <summary>
        /// SpecialSkillEnabled and SpecialSkillGauge are read-only, so the gauge changes only
        /// through the team's own methods such as UpdateSpecialSkillGauge and
        /// ResetSpecialSkillGauge.
        /// </summary>
        bool SpecialSkillEnabled { get; }
        bool SpecialSkillAvailable { get; set; }
        bool ShootAvailable { get; set; }
        float SpecialSkillGauge { get; }
        int AchievedRounds {get; set;}
        TeamStats Stats { get; }
        #endregion
    }
}
