using UnityEngine;
using MelvoNia.Config;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Layer;
using Sports.Actor;
using Sports.Ball;
using Sports.Observation;
using PassToTen.Avatar;
using PassToTen.Observation;
using JalbeVio.Steering;

namespace PassToTen.Ball
{
    /// <summary>
    /// Ball contract: it exposes both a generic Vehicle and a BallVehicle, and tracks the current
    /// and the last holder. There are no shoot calls; the ball is passed, dribbled and caught.
    /// </summary>
    public interface IBall : IActorBase, Sports.Ball.IBall
    {
        #region Setter/Getter
        Rigidbody RigidBody { get; }
        Vehicle Vehicle { get; }
        BallVehicle BallVehicle { get; }
        BallStats Statistics { get; }
        IAvatar Holder { get; set; }
        IAvatar LastHolder { get; }
        #endregion
        #region Collider
        /// <summary>
        /// These carry Unity's trigger message names, which Unity calls by name on a MonoBehaviour.
        /// </summary>
        void OnTriggerEnter(Collider collider);
        void OnTriggerExit(Collider collider);
        #endregion
        #region public method
        void Idle();
        void Move(Vector3 direction);
        void Pass();
        void GivePassSpeed(Vector3 direction, Vector3 ballDestination, ref float time, float power, EPassType passType);
        Vector3 PrecomputePassSpeed(Vector3 direction, Vector3 ballDestination, ref float time, float power, EPassType passType);
        void Teleport(Vector3 position);
        void Dribble();
        void ActivateTrail(TrailFader.ETrail trail);
        void ResyncAnimation(float animationTime, Vector3 animationDeltaSpeed);
        void FreeMove();
        void TookMove(Transform inTransform, float animationTime); // ball in avatar hand
        void ResetSpeed();
        bool IsFree();
        void SetStats(ConfigBalls.SBallDatas ballDatas);
        void AddCatchBallObserver(IObjectObserver<CatchBallEvent> observer);
        /// <summary>
        /// frameCount comes with the layer, so the change is tied to a number of frames, not made
        /// permanent.
        /// </summary>
        void SetLayer(ELayer layer, int frameCount);
        #endregion
    }
}
