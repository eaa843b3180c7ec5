/*
 * Controller base that exposes the controlled ball's Radius, Velocity and CanRotate by forwarding
 * each one to Actor, so reads and writes act directly on the ball component.
 */
using JalbeVio;
using JalbeVio.FSM;
using Sports.Actor;

namespace Sports.Ball
{
	public abstract class ABallController<RealType, BallType, BallInterface, ComponentInterface> :
		AActorControllerTyped<RealType, BallType, BallInterface, ComponentInterface>,
		IActorBase, IBall
		where RealType : ABallController<RealType, BallType, BallInterface, ComponentInterface>, BallInterface
		where BallType : ABall<BallType, BallInterface, ComponentInterface>, BallInterface
		where BallInterface : IActorBase, IBall
		where ComponentInterface : IActorComponent
	{
		protected ABallController(BallType ball, int statesCount) 
			: base(ball, statesCount) 
		{
		}

		/// <summary>
		/// The controlled ball's data.
		/// </summary>
		public float Radius
		{
			get { return Actor.Radius; }
			// Writing a negative value makes the ball read its collider radius again on the next
			// get.
			set { Actor.Radius = value; }
		}

		public UnityEngine.Vector3 Velocity
		{
			get { return Actor.Velocity; }
		}

		public bool CanRotate
		{
			get { return Actor.CanRotate; }
			// Going through the ball's setter also updates its BallRotator once that rotator
			// exists.
			set { Actor.CanRotate = value; }
		}
	}
}
