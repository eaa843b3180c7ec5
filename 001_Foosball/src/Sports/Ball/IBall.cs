using UnityEngine;
using Sports.Actor;

namespace Sports.Ball
{
    /// <summary>
    /// The ball of a sport (see ABall).
    /// </summary>
    public interface IBall : IActorBase
    {
        float Radius { get; set; }
        Vector3 Velocity { get; }

        /// <summary>
        /// Whether the ball's mesh turns as it moves.
        /// </summary>
        bool CanRotate { get; set; }
    }
}
