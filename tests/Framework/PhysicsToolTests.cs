/*
 * Tests the physics helpers against closed-form projectile motion and against frames run through
 * the player loop. Covered are PhysicPrediction's stepping, velocity search and bounce math,
 * PhysicPredictionComponent's per-frame trajectory, DontGoThroughThings's count of steps to a
 * collision, and PhysicManager's activation callbacks. The constructor makes each loop frame one
 * fixed step, so frame counts equal fixed-step counts. Dispose restores 1/60 before the managers
 * are torn down.
 */
using JalbeVio;
using JalbeVio.Physics;
using UnityEngine;
using Xunit;

public class PhysicsToolTests : ManagerScene
{
	/// <summary>
	/// Records x on each FixedUpdate, showing where the body stands as the physics step sees it.
	/// </summary>
	class Probe : MonoBehaviour
	{
		public float m_X;
		void FixedUpdate() { m_X = transform.position.x; }
	}

	public PhysicsToolTests()
	{
		// One fixed step a frame: the stand-in leaves Time.deltaTime at the frame's delta inside
		// FixedUpdate, where the engine gives the fixed step.
		PlayerLoop.FrameTime = Time.fixedDeltaTime;
	}

	public override void Dispose()
	{
		PlayerLoop.FrameTime = 1f / 60f;
		base.Dispose();
	}

	/// <summary>
	/// Closed-form position p + v·t + ½·g·t², which the predictions must match within 1e-3.
	/// </summary>
	static Vector3 Thrown(Vector3 position, Vector3 velocity, float time)
	{
		return position + velocity * time + 0.5f * UnityEngine.Physics.gravity * time * time;
	}

	static void Near(Vector3 expected, Vector3 actual)
	{
		Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", got " + actual);
	}

	[Fact]
	public void APredictingBodyRedrawsItsPathFromWhereItIsEachStep()
	{
		Vector3 start = new Vector3(0, 10, 0), velocity = new Vector3(3, 4, 0);
		GameObject ball = new GameObject("Ball");
		ball.transform.position = start;
		PhysicPredictionComponent prediction = ball.AddComponent<PhysicPredictionComponent>();
		prediction.WantedVelocity = velocity;
		prediction.Predict = true;

		// One frame yields 200 points; index 49 matches t = 1 and index 199 matches t = 4, so
		// point i sits at (i + 1) × 0.02 s.
		PlayerLoop.RunFrame();
		Assert.Equal(200, prediction.TrajectoryPos.Length);
		Near(Thrown(start, velocity, 1), prediction.TrajectoryPos[49]);
		Near(Thrown(start, velocity, 4), prediction.TrajectoryPos[199]);

		ball.transform.position = Vector3.zero;
		// After the body moves and DefinedFrame is set to 50, the next frame redraws from the
		// origin: the first point lies one 0.02 s step on and the last matches one second of
		// flight.
		prediction.DefinedFrame = 50;
		PlayerLoop.RunFrame();
		Near(Thrown(Vector3.zero, velocity, 0.02f), prediction.TrajectoryPos[0]);
		Near(Thrown(Vector3.zero, velocity, 1), prediction.TrajectoryPos[199]);
	}

	[Fact]
	public void PredictionsStepUnderGravityTheSearchLandsOnTheTargetAndBouncesSplitIntoTheirParts()
	{
		Vector3 start = new Vector3(0, 10, 0), velocity = new Vector3(3, 4, 0);
		// A step count gives exactly that many points, and a 1 s duration gives 51, the last at
		// 1.02 s. YUnderZero stops at the first point at or below y = 0 and keeps it, and a start
		// already below 0 gives none.
		Vector3[] steps = PhysicPrediction.PredictPhysic(start, velocity, 50);
		Vector3[] timed = PhysicPrediction.PredictPhysic(start, velocity, 1f);
		Vector3[] fall = PhysicPrediction.PredictPhysic(start, velocity, PhysicPrediction.YUnderZero);

		Assert.Equal(50, steps.Length);
		Near(Thrown(start, velocity, 0.02f), steps[0]);
		Near(Thrown(start, velocity, 1), steps[49]);
		Assert.Equal(51, timed.Length);
		Near(Thrown(start, velocity, 1.02f), timed[50]);
		Assert.True(fall[fall.Length - 1].y <= 0 && fall[fall.Length - 2].y > 0);
		Assert.Empty(PhysicPrediction.PredictPhysic(new Vector3(0, -1, 0), velocity, PhysicPrediction.YUnderZero));

		// The velocity search draws random numbers, so the seed fixes its result.
		UnityEngine.Random.seed = 7;
		Vector3 origin = new Vector3(0, 0.01f, 0), target = new Vector3(10, 0, 0), direction = new Vector3(0.6f, 0.8f, 0);
		Vector3 throwVelocity = PhysicPrediction.PredictVelocityNeeded(origin, direction, target, PhysicPrediction.YUnderZero, 40, 0.05f);
		Vector3[] path = PhysicPrediction.PredictPhysic(origin, throwVelocity, PhysicPrediction.YUnderZero);
		// The search counts as a success when the fall ends within one fixed step's horizontal
		// travel of the target.
		Assert.True((path[path.Length - 1] - target).magnitude < throwVelocity.x * Time.fixedDeltaTime);

		// Incoming (3,-4) against an up normal keeps 0.5 of the tangential 3, giving 1.5, and
		// reflects 0.8 of the normal 4, giving 3.2; the coefficient routine recovers the same
		// pair.
		Vector3 bounce = PhysicPrediction.PredictBounceVelocity(new Vector3(3, -4, 0), Vector3.up, 0.5f, 0.8f);
		Near(new Vector3(1.5f, 3.2f, 0), bounce);
		float friction, reflection;
		PhysicPrediction.ComputeFrictionAndReflectionCoef(new Vector3(3, -4, 0), bounce, Vector3.up, out friction, out reflection);
		Assert.Equal(0.5f, friction, 4);
		Assert.Equal(0.8f, reflection, 4);
	}

	[Fact]
	public void ASearchWithDefaultSettingsLandsOnATargetLevelWithItsStart()
	{
		PlayerLoop.RunFrame();
		Vector3 origin = new Vector3(0, 5, 0), target = new Vector3(30, 5, 0);
		PhysicPredictionComponent prediction = new GameObject("Thrower").AddComponent<PhysicPredictionComponent>();
		prediction.TargetPosition = target;
		// Ends the search path once it falls back below the start height; the check below
		// re-simulates with an equivalent lambda.
		prediction.ConditionToCheck = prediction.YUnderOriginY;
		UnityEngine.Random.seed = 7;
		prediction.PredictVelocityNeeded(origin, new Vector3(0.6f, 0.8f, 0));

		Vector3[] path = PhysicPrediction.PredictPhysic(origin, prediction.ComputedVelocity, (p, v, t) => p.y < origin.y);
		Assert.True((path[path.Length - 1] - target).magnitude < prediction.ComputedVelocity.x * Time.fixedDeltaTime);
	}

	[Fact]
	public void ABodyCountsTheStepsToTheWallAheadAndAFastOneIsStoppedShortOfIt()
	{
		// The box spans z from -12.5 to 27.5, so it stands ahead of every ball at z 0, 5, 10 and
		// 15; its near face is at x = 9.5.
		GameObject wall = new GameObject("Wall");
		wall.transform.position = new Vector3(10, 0, 7.5f);
		wall.AddComponent<BoxCollider>().size = new Vector3(1, 1, 40);
		DontGoThroughThings slow = Ball(0, new Vector3(12.5f, 0, 0)), away = Ball(5, new Vector3(-12.5f, 0, 0));
		DontGoThroughThings still = Ball(10, Vector3.zero), fast = Ball(15, new Vector3(100, 0, 0));
		still.rigidbody.isKinematic = true;
		fast.CCD = true;
		Probe probe = fast.gameObject.AddComponent<Probe>();

		PlayerLoop.RunFrame();
		// A default sphere of radius 0.5 has 9.0 of travel to the wall: at 12.5 units/s, each 0.02
		// s step covers 0.25, giving 36 steps, and at 100 units/s each step covers 2, giving 4. A
		// ball moving away reads -1 and a kinematic one reads -2.
		Assert.Equal(36, slow.FramesBeforeCollision);
		Assert.Equal(-1, away.FramesBeforeCollision);
		Assert.Equal(-2, still.FramesBeforeCollision);
		Assert.Equal(4, fast.FramesBeforeCollision);
		Assert.Equal(0f, probe.m_X, 4);
		PlayerLoop.RunFrame();
		Assert.Equal(35, slow.FramesBeforeCollision);
		PlayerLoop.RunFrames(3);
		Assert.Equal(0, fast.FramesBeforeCollision);
		// After the fast ball's steps run out, the probe finds it stopped short of x = 9.0, the
		// point where a 0.5 radius would meet the face.
		Assert.Equal(9.5f - 0.5f - 0.45f * 0.99f, probe.m_X, 4);
	}

	static DontGoThroughThings Ball(float z, Vector3 velocity)
	{
		GameObject ball = new GameObject("Ball");
		ball.layer = 30;
		ball.transform.position = new Vector3(0, 0, z);
		ball.AddComponent<SphereCollider>();
		Rigidbody body = ball.AddComponent<Rigidbody>();
		body.useGravity = false;
		body.velocity = velocity;
		return ball.AddComponent<DontGoThroughThings>();
	}

	[Fact]
	public void WatchedBodiesReportWhenTheyStartAndStopBeingSimulated()
	{
		PhysicManager physics = Singleton<PhysicManager>.Instance;
		int activated = 0, deactivated = 0;
		// The counters record the manager's callbacks, and Drive feeds the manager the loop's
		// updates. A kinematic body is not counted; turning it dynamic fires activation once, and
		// making it kinematic and then destroying it fires deactivation once in all.
		physics.RegisterToPhysicActivationEvents(() => activated++, () => deactivated++);
		Drive(physics);
		Rigidbody body = new GameObject("Body").AddComponent<Rigidbody>();
		body.useGravity = false;
		body.isKinematic = true;
		physics.AddObjectToCheckList(body.gameObject);

		PlayerLoop.RunFrames(3);
		Assert.Equal(0, activated);
		body.isKinematic = false;
		PlayerLoop.RunFrames(3);
		Assert.Equal(1, activated);
		Assert.Equal(0, deactivated);

		body.isKinematic = true;
		PlayerLoop.RunFrames(3);
		UnityEngine.Object.Destroy(body.gameObject);
		PlayerLoop.RunFrames(3);
		Assert.Equal(1, activated);
		Assert.Equal(1, deactivated);
	}
}
