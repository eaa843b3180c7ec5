/*
 * A ball component that keeps every default no-op behaviour of its base.
 */
namespace Foosball.Ball
{
	public class BallComponentDefault : ABallComponentBase<BallComponentDefault>, IBallComponent, Sports.Actor.IActorComponent
	{
		public BallComponentDefault(Ball ball) : base(ball) {}
	}
}
