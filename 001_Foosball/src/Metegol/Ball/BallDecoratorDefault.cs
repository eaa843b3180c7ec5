/*
 * Adds no behaviour of its own: every ball call passes through ABallDecoratorBase to the wrapped
 * component, which falls back to its defaults when nothing is wrapped.
 */
using Metegol.Ball;
using Sports;
using Sports.Actor;
using JalbeVio.DecoratableBehaviour;


using UnityEngine;
using JalbeVio;

using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;

using XInputDotNetPure;
using JalbeVio.Physics;
using Metegol.Avatar;


namespace Metegol.Ball
{
    public class BallDecoratorDefault : ABallDecoratorBase<BallDecoratorDefault>
    {
        public BallDecoratorDefault
            (IxteFenTypedComponentInterface<Ball, IBall, IBallComponent> internalComponent)
            : base(internalComponent)
        {}
    }
}
