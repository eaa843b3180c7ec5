/*
 * Declares the ball contract for the Foosball avatars and rules. It exposes the ball's rigidbody,
 * steering vehicle, statistics and the avatar holding it, and the actions that set the ball idle,
 * moving, shot, passed, dribbled, held or free.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using Sports.Actor;
using Sports.Ball;
using Sports.Observation;
using Foosball.Avatar;
using Foosball.Observation;
using JalbeVio.Steering;

namespace Foosball.Ball
{
    /// <summary>
    /// Ball contract: the actions the avatars and rules ask of the ball, its vehicle and
    /// statistics, and the avatar that holds it.
    /// </summary>
    public interface IBall : IActorBase, Sports.Ball.IBall
    {
        #region Setter/Getter
        Rigidbody RigidBody { get; }
        Vehicle Vehicle { get; }
        BallStats Statistics { get; }
        IAvatar Holder { get; set; }
        #endregion
        #region public method
        void Idle();
        void Move(Vector3 direction);
        void Shoot();
        /// <summary>
        /// Returns nothing, while PrecomputeShootSpeed below takes the same arguments and returns a
        /// Vector3. Both take time by ref, so the caller's value may come back changed.
        /// </summary>
        void GiveShootSpeed(Vector3 direction, ref float time, float power, EShootType shootType);
        Vector3 PrecomputeShootSpeed(Vector3 direction, ref float time, float power, EShootType shootType);
        void BlockToPosition(Vector3 target);
        void Pass();
        /// <summary>
        /// The pass methods pair up the same way: GivePassSpeed returns nothing,
        /// PrecomputePassSpeed returns a Vector3, and both take time by ref.
        /// </summary>
        void GivePassSpeed(Vector3 direction, Vector3 ballDestination, ref float time, float power, EPassType passType);
        Vector3 PrecomputePassSpeed(Vector3 direction, Vector3 ballDestination, ref float time, float power, EPassType passType);
        void Teleport(Vector3 position);
        void Dribble();
        void ActivateTrail(TrailFader.ETrail trail);
        void FreeMove();
        void TookMove(Transform inTransform, float animationTime); // ball in avatar hand
        bool IsFree();
        void AddCatchBallObserver(IObjectObserver<CatchBallEvent> observer);
        void SetLayer(MelvoNia.Constants.Layer.ELayer layer, int frameCount);
        #endregion
    }
}
