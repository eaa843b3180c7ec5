namespace Foosball.Ball
{
    /// <summary>
    /// Default ball decorator, it adds no behaviour to the decorated component
    /// </summary>
    public class BallDecoratorDefault : ABallDecoratorBase<BallDecoratorDefault>
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="BallDecoratorDefault"/> class.
        /// </summary>
        /// <param name="internalComponent">Internal component.</param>
        public BallDecoratorDefault(JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<Ball, IBall, IBallComponent> internalComponent)
            : base(internalComponent)
        {
        }

    };  // class BallDecoratorDefault
}	// namespace Foosball.Ball
