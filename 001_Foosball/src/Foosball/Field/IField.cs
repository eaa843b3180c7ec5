using System.Collections.Generic;
using UnityEngine;
using static MelvoNia.Constants.Game;
using Foosball.Avatar;

namespace Foosball.Field
{
    /// <summary>
    /// Foosball field: its goals and out lines report to it, and it answers where a position
    /// lies (side, inside or out, clamped in) and which avatars stand in the centering zone.
    /// </summary>
    public interface IField : Sports.Field.IField
    {
        #region public method
        void GoalTriggered(GoalFB goal);
        void OutFieldTriggered(OutFieldFB outField);
        ESide GetLSideOfPosition(Vector3 position);
        ESide GetVSideOfPosition(Vector3 position);
        bool IsOutOfField(Vector3 position);
        Vector3 ClampPositionInField(Vector3 position);
        Vector3 ClampPositionInField(Vector3 position, float margin);
        void GetAvatarsInCenterZone(Transform spot, IAvatar[] avatarsList, List<IAvatar> inCenterZone, float side);
        void GetAvatarsInCenterZoneForCrossBack(Transform spot, IAvatar[] avatarsList, List<IAvatar> inCenterZone);
        #endregion
        #region Setter/Getter
        GoalFB[] Goals { get; }
        Transform BottomLeftCorner { get; }
        Transform TopRightCorner { get; }
        Transform LeftGoal6m { get; }
        Transform RightGoal6m { get; }
        Transform LeftPenaltySpot { get; }
        Transform RightPenaltySpot { get; }
        FieldEventManager FieldEventManager { get; }
        #endregion
    }
}
