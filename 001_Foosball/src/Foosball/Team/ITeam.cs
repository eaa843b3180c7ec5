using UnityEngine;
using static MelvoNia.Constants.Game;
using MelvoNia.Formation;
using MelvoNia.HumanPlayer;
using Sports.Observation;
using Foosball.Ai;
using Foosball.Avatar;
using Foosball.Field;
using Foosball.Observation;
using JalbeVio;
using JalbeVio.Asset;

namespace Foosball.Team
{
    /// <summary>
    /// Team of IAvatar that also observes action results. It knows its goals and side, follows a
    /// formation for each game phase, and holds the special-skill gauge and availability flags.
    /// </summary>
    public interface ITeam : Sports.Team.ITeam<IAvatar>, IObjectObserver<ActionResultEvent>
    {
        #region public method
        AvatarBehaviour[] GenerateAvatars<AvatarBehaviour>(AssetManager assetManager, ConfigManager configManager, int avatarsCount) 
            where AvatarBehaviour : Component, IAvatar;
        void InflateAvatarBehaviour(IAvatar avatar);
        void SetFormation(EGamePhase phase);
        /// <summary>
        /// Picks the formation that matches the ball position; true when the formation changed.
        /// </summary>
        bool SetFormation(EGamePhase phase, Vector2 ballPosition);
        Formation.SPlayer GetAvatarFormation(int playerIndex);
        bool HasFormationBallHolderAtStart();
        bool HasTheBall();
        void ActiveSpecialSkill();
        bool IsSpecialSkillEnabled();
        void ResetSpecialSkillGauge();
        void ResetSpecialSkillComponent();
        bool CanActiveSpecialSkill();
        bool DoesMarkFoul(int foulerTeam);
        #endregion
        #region Setter/Getter
        ETeam TeamEnum { get; set; }
        ESpirit TeamSpirit { get; }
        EVest VestEnum { set; }
        ITeam OpponentTeam { get; set; }
        int TeamIdentifier { get; set; }
        HumanPlayer<IAvatar, ITeam>[] HumanPlayers { get; set; }
        IAvatar AvatarWithBall { get; set; }
        GoalFB OwnGoal { get; set; }
        GoalFB OpponentGoal { get; set; }
        bool IsLeftSide { get; }
        bool IsAtHome { get; set; }
        Formation CurrentFormation { get; }
        AiTeam AiBrain { get; set; }
        bool SpecialSkillEnabled { get; }
        bool SpecialSkillAvailable { get; set; }
        float SpecialSkillGauge { get; }
        int AchievedRounds {get; set;}
        TeamStats Stats { get; }
        #endregion
    }
}
