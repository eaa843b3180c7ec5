namespace Foosball.Ball
{
    /// <summary>
    /// This class use a for debugging purpose
    /// it displays information about ball path
    /// </summary>
    public class BallDecoratorDebug : ABallDecoratorBase<BallDecoratorDebug>
    {
        private JalbeVio.Physics.PhysicPredictionComponent m_PredictionComponent = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="BallDecoratorDebug"/> class.
        /// </summary>
        /// <param name="internalComponent">Internal component.</param>
        public BallDecoratorDebug(JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<Ball, IBall, IBallComponent> internalComponent)
            : base(internalComponent)
        {
            // Ball comes from the inner component, so it must be set before this runs. The
            // prediction component is added to the ball's game object and draws the predicted path
            // as gizmos.
            m_PredictionComponent = Ball.GameObject.AddComponent<JalbeVio.Physics.PhysicPredictionComponent>();
            m_PredictionComponent.DrawGizmo = true;
            m_PredictionComponent.Predict = true;
            m_PredictionComponent.DefaultEndCondition = JalbeVio.Physics.PhysicPredictionComponent.EDefaultEndCondition.YUnderZero;
        }

        #region Events Methods

        /// <summary>
        /// This method is called by the controller during the FixedUpdate.
        /// It allows the decorator to handle its own logic after the physics update
        /// </summary>
        public override void OnControllerStateFixedUpdate(int stateIdentifier)
        {
            base.OnControllerStateFixedUpdate(stateIdentifier);

            // Set after the inner fixed update, so the prediction starts from the velocity the
            // inner component left.
            m_PredictionComponent.WantedVelocity = Ball.rigidbody.velocity;
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Gives the shoot speed.
        /// </summary>
        /// <param name="direction">Direction.</param>
        /// <param name="time">Time.</param>
        /// <param name="power">Power.</param>
        /// <param name="shootType">Shoot type.</param>
        public override void GiveShootSpeed(
            UnityEngine.Vector3 direction,
            ref float time,
            float power,
            MelvoNia.Constants.Game.EShootType shootType)
        {
            // Only forwards; the prediction picks up the new velocity at the next fixed update.
            base.GiveShootSpeed(direction, ref time, power, shootType);
        }

        #endregion	// Public Methods

    }   // Class BallDecoratorDebug
}	// namespace Foosball.Ball
