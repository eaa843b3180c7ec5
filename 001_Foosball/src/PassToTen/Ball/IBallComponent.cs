using UnityEngine;
using static MelvoNia.Constants.Game;
using Sports.Actor;

namespace PassToTen.Ball
{
    /// <summary>
    /// Behaviour unit behind the ball. It exposes the concrete Ball class. The ball here is only
    /// passed and dribbled, so there are no shoot calls.
    /// </summary>
    public interface IBallComponent : IActorComponent
    {
        #region Setter/Getter
        Ball Ball { get; }
        #endregion
        #region public method
        void Idle();
        void Move(Vector3 direction);
        void Pass();
        void GivePassSpeed(Vector3 direction, Vector3 ballDestination, ref float time, float power, EPassType passType);
        Vector3 PrecomputePassSpeed(Vector3 direction, Vector3 ballDestination, ref float time, float power, EPassType passType);
        void Dribble();
        void Teleport(Vector3 position);
        /// <summary>
        /// Component counterparts of the ball's FreeMove and TookMove.
        /// </summary>
        void ComputeFreeMove();
        void ComputeTookMove(Transform inTransform, float animationTime);
        void ResetCollisionInfo(Collision collisionInfo);
        void ResetSpeed();
        bool IsFree();
        void ResyncAnimation(float animationTime, Vector3 animationDeltaSpeed);
        /// <summary>
        /// Carries Unity's camera post-render message name.
        /// </summary>
        void OnPostRender();
        #endregion
    }
}
