/*
 * Two ball decorators: the debug one attaches a PhysicPredictionComponent and feeds it the ball's
 * velocity on each controller fixed update, while the default one adds nothing and only forwards
 * every call.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.DecoratableBehaviour;
using Sports.Actor;
using static MelvoNia.Constants.Game;
using JalbeVio.Physics;

namespace PassToTen.Ball
{
    public class BallDecoratorDebug : ABallDecoratorBase<BallDecoratorDebug>
    {
        public BallDecoratorDebug(
            IxteFenTypedComponentInterface<Ball, IBall, IBallComponent> internalComponent
            )
            : base(internalComponent)
        {
            m_PredictionComponent = Ball.GameObject.AddComponent<PhysicPredictionComponent>();
            m_PredictionComponent.DrawGizmo = true;
            m_PredictionComponent.Predict = true;
            m_PredictionComponent.DefaultEndCondition = PhysicPredictionComponent.EDefaultEndCondition.DefinedTime;
        }

        public override void OnControllerStateFixedUpdate(int stateIdentifier)
        {
            base.OnControllerStateFixedUpdate(stateIdentifier);

            // Set after the inner component's fixed update has run, so the prediction is given the
            // velocity that update left.
            m_PredictionComponent.WantedVelocity = Ball.rigidbody.velocity;
        }

        PhysicPredictionComponent m_PredictionComponent;
    }

    public class BallDecoratorDefault : ABallDecoratorBase<BallDecoratorDefault>
    {
        public BallDecoratorDefault(
            IxteFenTypedComponentInterface<Ball, IBall, IBallComponent> internalComponent
            )
            : base(internalComponent)
        {

        }
    }

}
