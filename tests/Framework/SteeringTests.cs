/*
 * Tests steering behaviours on vehicles built on fresh GameObjects. Some tests step the player
 * loop to move vehicles, and others read a steering's Force directly. Near compares vectors within
 * 1e-4.
 */
using System.Collections.Generic;
using JalbeVio.Event;
using JalbeVio.Steering;
using JalbeVio.Steering.Radars;
using UnityEngine;
using Xunit;

public class SteeringTests : StandInScene
{
	static T Make<T>(string name, Vector3 position) where T : Vehicle
	{
		GameObject go = new GameObject(name);
		go.transform.position = position;
		return go.AddComponent<T>();
	}

	static void Near(Vector3 expected, Vector3 actual)
	{
		Assert.True((expected - actual).magnitude < 1e-4f, "expected " + expected + ", got " + actual);
	}

	[Fact]
	public void ASeekingVehicleTurnsToItsTargetAndStopsWhereItCatchesIt()
	{
		AutonomousVehicle vehicle = Make<AutonomousVehicle>("Seeker", Vector3.zero);
		vehicle.MaxSpeed = 5;
		SteerForSeek seek = vehicle.gameObject.AddComponent<SteerForSeek>();
		seek.Target = new Vector3(2, 0, 2);
		seek.CatchDistance = 0.2f;
		// DoesDeactive makes the seek switch itself off once within CatchDistance, which leaves
		// the vehicle at speed 0.
		seek.DoesDeactive = true;

		PlayerLoop.RunFrames(30);
		Near(new Vector3(1, 0, 1).normalized, vehicle.transform.forward);
		Assert.True(vehicle.Speed > 1 && vehicle.Speed <= 5);

		PlayerLoop.RunFrames(150);
		Assert.True((vehicle.transform.position - seek.Target).magnitude <= 0.2f);
		Assert.False(seek.Active);
		Assert.Equal(0, vehicle.Speed);
	}

	[Fact]
	public void ForcesAreWeighedSummedFilteredAndClampedAndStopWhenSwitchedOff()
	{
		AutonomousVehicle vehicle = Make<AutonomousVehicle>("Pushed", Vector3.zero);
		vehicle.MaxSpeed = 100;
		vehicle.Mass = 2;
		vehicle.AxisYIgnore = true;
		SteerForConstantForce push = vehicle.gameObject.AddComponent<SteerForConstantForce>();
		SteerForConstantForce lift = vehicle.gameObject.AddComponent<SteerForConstantForce>();
		// Lift is halved to 4 by its weight and then dropped with the y axis, while the summed x
		// force of 30 is expected to come out as 10.
		push.ConstantForce = new Vector3(30, 0, 0);
		lift.ConstantForce = new Vector3(0, 8, 0);
		lift.Weight = 0.5f;

		PlayerLoop.RunFrames(3);
		Assert.Equal(new Vector3(10, 0, 0), vehicle.Force);
		// Two fixed steps of 0.02 s at force 10 on mass 2 give 2 × 0.02 × 10 / 2 = 0.2.
		Assert.Equal(2 * 0.02f * 10 / 2, vehicle.Speed, 5);
		Assert.Equal(0, vehicle.transform.position.y);

		lift.Active = false;
		vehicle.Activate(false);
		PlayerLoop.RunFrames(2);
		Assert.Equal(0, vehicle.Speed);
		// Reactivating the vehicle restores push but leaves lift switched off, so each steering
		// keeps its own Active.
		vehicle.Activate(true);
		Assert.True(push.Active);
		Assert.False(lift.Active);
	}

	[Fact]
	public void NeighboursCountInsideTheConeOrTheMinimumDistanceAndGroupSteersAverageThem()
	{
		Vehicle self = Make<Vehicle>("Self", Vector3.zero);
		Vehicle ahead = Make<Vehicle>("Ahead", new Vector3(0, 0, 1));
		Vehicle close = Make<Vehicle>("Close", new Vector3(0, 0, -0.5f));
		Vehicle behind = Make<Vehicle>("Behind", new Vector3(0, 0, -2));
		Vehicle far = Make<Vehicle>("Far", new Vector3(0, 0, 8));
		far.transform.rotation = Quaternion.LookRotation(Vector3.right);

		// Close is behind but within the minimum distance 1; Behind, at 2, is outside the cone;
		// Far is out too, and a vehicle is never its own neighbour.
		Assert.True(self.IsInNeighborhood(ahead, 1, 9, 0.5f));
		Assert.True(self.IsInNeighborhood(close, 1, 9, 0.5f));
		Assert.False(self.IsInNeighborhood(behind, 1, 9, 0.5f));
		Assert.False(self.IsInNeighborhood(far, 1, 9, 0.5f));
		Assert.False(self.IsInNeighborhood(self, 1, 9, 0.5f));

		self.Neighbors = new List<Vehicle> { ahead, far };
		SteerForSeparation separation = self.gameObject.AddComponent<SteerForSeparation>();
		separation.SeparationDistance = 4;
		Near(new Vector3(0, 0, -0.375f), separation.Force);
		// Alignment averages the neighbours' forwards: (0, 0, 1) from Ahead and (1, 0, 0) from Far
		// give (0.5, 0, 0.5).
		Near(new Vector3(0.5f, 0, 0.5f), self.gameObject.AddComponent<SteerForAlignment>().Force);
		// Cohesion pulls a vehicle toward its neighbours: Ahead, at (0, 0, 1), back to Close.
		SteerForCohesion cohesion = ahead.gameObject.AddComponent<SteerForCohesion>();
		cohesion.Neighbors = new List<Vehicle> { close };
		// The offset to Close's position is -0.5 - 1 = -1.5 on z.
		Near(new Vector3(0, 0, -1.5f), cohesion.Force);
	}

	[Fact]
	public void ArrivalSeeksFromAfarBrakesLinearlyAndSucceedsOnArrival()
	{
		Vehicle vehicle = Make<Vehicle>("Arriving", Vector3.zero);
		vehicle.MaxSpeed = 10;
		SteerForArrival arrival = vehicle.gameObject.AddComponent<SteerForArrival>();
		arrival.StartBrakeDistance = 5;
		int successes = 0;
		arrival.SuccessEvent = new EventVV(() => successes++);
		arrival.DoesUnregister = true;

		arrival.Target = new Vector3(0, 0, 8);
		// Beyond StartBrakeDistance 5 it seeks at MaxSpeed 10; at 2 inside it, the force falls
		// linearly to 10 × 2 / 5 = 4.
		Near(new Vector3(0, 0, 10), arrival.Force);
		arrival.Target = new Vector3(0, 0, 2);
		Near(new Vector3(0, 0, 4), arrival.Force);
		Assert.Equal(0, successes);

		arrival.Target = new Vector3(0, 0, 0.05f);
		// At arrival the force is zero, the success event fires once and DoesUnregister removes
		// the steering from the vehicle.
		Assert.Equal(Vector3.zero, arrival.Force);
		Assert.Equal(1, successes);
		Assert.DoesNotContain(arrival, vehicle.Steerings);
	}

	[Fact]
	public void AConicRadarAddsVehiclesEnteringItsConeAndDropsThemWhenTheyLeaveIt()
	{
		Vehicle self = Make<Vehicle>("Self", Vector3.zero);
		ConicRadar radar = self.gameObject.AddComponent<ConicRadar>();
		Vehicle ahead = Make<Vehicle>("Ahead", new Vector3(0, 0, 1.5f));
		Vehicle behind = Make<Vehicle>("Behind", new Vector3(0, 0, -1.5f));
		ahead.gameObject.AddComponent<SphereCollider>();
		behind.gameObject.AddComponent<SphereCollider>();

		PlayerLoop.RunFrames(3);
		// Only the vehicle inside the forward cone is added.
		Assert.Equal(new[] { ahead }, self.Neighbors);

		self.transform.rotation = Quaternion.LookRotation(Vector3.back);
		PlayerLoop.RunFrame();
		// Turned away, Ahead is dropped and Behind is not yet added after one frame.
		Assert.Empty(self.Neighbors);
		Assert.Equal(2, radar.transform.Find("Radar").GetComponent<SphereCollider>().radius);
	}
}
