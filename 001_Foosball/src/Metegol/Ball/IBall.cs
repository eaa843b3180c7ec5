/*
 * Declares the Metegol ball actor: Rigidbody and steering handles, stats, the current and last
 * holder, trigger callbacks, and motions for idle, move, shoot, pass, dribble, teleport, free
 * movement and being carried. Shooting and passing each have a void Give...Speed and a
 * Precompute...Speed that returns a Vector3 from identical arguments, both taking time by ref.
 */
using UnityEngine;
using MelvoNia.Config;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Layer;
using Sports.Actor;
using Sports.Ball;
using Sports.Observation;
using Metegol.Avatar;
using Metegol.Observation;
using JalbeVio.Steering;

namespace Metegol.Ball
{
    public interface IBall : IActorBase, Sports.Ball.IBall
    {
        #region Setter/Getter
        Rigidbody RigidBody { get; }
        Vehicle Vehicle { get; }
        BallVehicle BallVehicle { get; }
        BallStats Statistics { get; }
        /// <summary>
        /// Holder can be set from outside; LastHolder is read-only.
        /// </summary>
        IAvatar Holder { get; set; }
        IAvatar LastHolder { get; }
        #endregion
        #region Collider
        /// <summary>
        /// These use Unity's trigger message names and are public, so they can also be called
        /// through the interface.
        /// </summary>
        void OnTriggerEnter(Collider collider);
        void OnTriggerExit(Collider collider);
        #endregion
        #region public method
        void Idle();
        void Move(Vector3 direction);
        void PrepareShoot(float gaugePercent);
        void Shoot();
        /// <summary>
        /// time is ref here and in PrecomputeShootSpeed, so the caller's value can be updated in
        /// place.
        /// </summary>
        void GiveShootSpeed(Vector3 direction, ref float time, float power, EShootType shootType);
    	Vector3 PrecomputeShootSpeed(Vector3 direction, ref float time, float power, EShootType shootType);
        void BlockToPosition(Vector3 target);
        void UnblockBallPosition();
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
        /// <summary>
        /// Registers observers of CatchBallEvent, the event type that IAvatar observes.
        /// </summary>
        void AddCatchBallObserver(IObjectObserver<CatchBallEvent> observer);
        /// <summary>
        /// Takes a frame count alongside the layer.
        /// </summary>
        void SetLayer(ELayer layer, int frameCount);
        #endregion
    }
}
