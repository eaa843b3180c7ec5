/*
 * Declares the Metegol field. It handles goal and out-of-field trigger callbacks, maps positions
 * to ESide values, tests and clamps positions against the field, and fills caller-supplied lists
 * with avatars near a spot. It also exposes the corner, goal-area and penalty-spot transforms.
 */
using System.Collections.Generic;
using UnityEngine;
using static MelvoNia.Constants.Game;
using Metegol.Avatar;

namespace Metegol.Field
{
    public interface IField : Sports.Field.IField
    {
        #region public method
        void RegisterGoal(GoalME goal);
        void GoalTriggered(GoalME goal);
        void OutFieldTriggered(OutFieldME outField);
        /// <summary>
        /// Both side lookups map a world position to an ESide.
        /// </summary>
        ESide GetLSideOfPosition(Vector3 position);
        ESide GetVSideOfPosition(Vector3 position);
        bool IsOutOfField(Vector3 position);
        Vector3 ClampPositionInField(Vector3 position);
        /// <summary>
        /// Overload of the clamp above with an explicit margin.
        /// </summary>
        Vector3 ClampPositionInField(Vector3 position, float margin);
        /// <summary>
        /// Writes into the caller's inCenterZone list instead of returning one; the side float is
        /// the only extra argument compared with the cross-back variant.
        /// </summary>
        void GetAvatarsInCenterZone(Transform spot, IAvatar[] avatarsList, List<IAvatar> inCenterZone, float side);
    	void GetAvatarsInCenterZoneForCrossBack(Transform spot, IAvatar[] avatarsList, List<IAvatar> inCenterZone);
        #endregion
        #region Setter/Getter
        OutFieldME[] OutFields { get; }
        GoalME Goal { get; }
        Transform BottomLeftCorner { get; }
        Transform TopRightCorner { get; }
    	Transform Goal6m { get; }
        Transform PenaltySpot { get; }
        #endregion
    }
}
