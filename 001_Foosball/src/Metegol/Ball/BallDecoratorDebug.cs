/*
 * Debug decorator that attaches a physics prediction component to the ball, with gizmo drawing and
 * prediction turned on. On every controller fixed update it feeds that component the ball's
 * current velocity, after the inner component has run.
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
    public class BallDecoratorDebug : ABallDecoratorBase<BallDecoratorDebug>
    {
        JalbeVio.Physics.PhysicPredictionComponent m_PredictionComponent;
        public BallDecoratorDebug
            ( IxteFenTypedComponentInterface<Ball, IBall, IBallComponent> internalComponent)
            : base(internalComponent)
        {
            m_PredictionComponent = Ball.GameObject.AddComponent<PhysicPredictionComponent>();
            m_PredictionComponent.DrawGizmo = true;
            m_PredictionComponent.Predict = true;
            m_PredictionComponent.DefaultEndCondition = JalbeVio.Physics.PhysicPredictionComponent.EDefaultEndCondition.YUnderOriginY;
        }

        public override void OnControllerStateFixedUpdate(int stateIdentifier)
        {
            base.OnControllerStateFixedUpdate(stateIdentifier);
            // Set after the base call, so the prediction sees the velocity the inner component
            // left.
            m_PredictionComponent.WantedVelocity = Ball.rigidbody.velocity;
        }

        public override void GiveShootSpeed(Vector3 direction, ref float time, float power, EShootType shootType)
        {
            // Forwards unchanged to the base decorator.
            base.GiveShootSpeed(direction, ref time, power, shootType);
        }
    }
}
