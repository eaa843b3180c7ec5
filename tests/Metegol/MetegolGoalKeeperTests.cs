using JalbeVio;
using Metegol.Ai;
using Metegol.Avatar;
using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;
using EEvent = MelvoNia.Constants.Event.EEvent;

/// <summary>
/// The keeper's brain: which of its states it goes to, and where it keeps the goal from.
/// </summary>
public class MetegolGoalKeeperTests : MetegolMatchScene
{
	readonly AiGoalKeeper m_Keeper;

	public MetegolGoalKeeperTests()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 0);
		m_DataTable.Ball.GameObject.SetActive(true);
		m_Keeper = m_DataTable.AiGoalKeeper;
	}

	/// <summary>
	/// Play is on: neither team is lining up or in a set piece.
	/// </summary>
	void PlayOn()
	{
		m_DataTable.Teams[0].AiBrain.Defend();
		m_DataTable.Teams[1].AiBrain.Defend();
	}

	void LooseBallAt(Vector3 position, Vector3 velocity)
	{
		m_DataTable.Ball.Transform.position = position;
		m_DataTable.Ball.RigidBody.velocity = velocity;
	}

	[Fact]
	public void TheKeeperIdlesWhileTheTeamsWaitAndKeepsTheGoalOncePlayIsOn()
	{
		LooseBallAt(new Vector3(6, 0.2f, 2), Vector3.zero);
		Frames(3);
		Assert.Equal("Idle", StateOf(m_Keeper));

		PlayOn();
		Frames(3);
		Assert.Equal("KeepGoal", StateOf(m_Keeper));
	}

	[Fact]
	public void TheKeeperStandsOnTheLineFromTheBallToTheGoalWithinFourOfIt()
	{
		PlayOn();
		foreach (float side in new[] { 1f, -1f })
		{
			Vector3 ball = new Vector3(6 * side, 0.2f, 2);
			LooseBallAt(ball, Vector3.zero);
			Frames(30);
			Vector3 home = m_Keeper.HomePosition, goal = m_DataTable.Goal.Position;
			Vector3 line = (goal - ball).NoY().normalized, toHome = (home - ball).NoY();
			Assert.True(Mathf.Abs(Vector3.Cross(line, toHome).y) < 0.1f, "off the line: " + home);
			Assert.Equal(side, Mathf.Sign(home.x));
			Assert.True((home - goal).magnitude <= 4.01f && home.z <= goal.z - 0.4f, "too far or behind: " + home);
		}
	}

	[Fact]
	public void TheKeeperDispatchesTheBallHeHoldsAndTacklesAnOpponentCloseToGoal()
	{
		PlayOn();
		Frames(2);
		Singleton<NotifierManager>.Instance.SendEvent(EBallEvent.TeleportTo, m_DataTable.Goal.Position, m_DataTable.GoalKeeper);
		Frames(2);
		Assert.Equal("DispatchBall", StateOf(m_Keeper));

		IAvatar striker = m_DataTable.Teams[1].Avatars[0];
		striker.Transform.position = new Vector3(1, 0, 6);
		Singleton<NotifierManager>.Instance.SendEvent(EBallEvent.TeleportTo, striker.Position, striker);
		Frames(3);
		Assert.Equal("Tackling", StateOf(m_Keeper));
	}

	[Fact]
	public void ALooseBallHeadingIntoTheGoalSendsTheKeeperToPlaceForADive()
	{
		PlayOn();
		LooseBallAt(new Vector3(2, 0.2f, 3), new Vector3(12, 0, 1));
		Frames(5);
		Assert.Equal("KeepGoal", StateOf(m_Keeper));

		LooseBallAt(new Vector3(2, 0.2f, 3), new Vector3(-0.5f, 0, 12));
		Assert.True(RunUntil(() => StateOf(m_Keeper) == "PlaceForDive" || StateOf(m_Keeper) == "Diving", 5), StateOf(m_Keeper));
	}

	/// <summary>
	/// Asked about a shot into his goal, the keeper times his dive to when the ball comes level with
	/// him, not to when it reaches the goal line behind him.
	/// </summary>
	[Fact]
	public void TheKeeperTimesHisDiveToTheBallReachingHimNotTheGoalLine()
	{
		PlayOn();
		Frames(30);
		UnityEngine.Random.seed = 1;
		IAvatar keeper = m_DataTable.GoalKeeper, shooter = m_DataTable.Teams[1].Avatars[1];
		shooter.Transform.position = new Vector3(0, 0, -2);
		Vector3 shot = new Vector3(0, 5, 12);
		float time = 0;
		bool dives = false;
		for (int tries = 0; tries < 20 && !dives; ++tries)
		{
			Vector3 direction = shot;
			dives = keeper.AskedForShoot(shooter, EShootType.Normal, ref time, ref direction);
		}
		Assert.True(dives);
		Assert.Equal((keeper.Position.z - shooter.CatchPosition.z) / shot.z, time, 0.1f);
	}

	/// <summary>
	/// A shot that strikes the keeper knocks him back, but the ground takes the slide off him: within
	/// a second he stands close to where he was, and he clears the ball he caught, which ends the goal kick.
	/// </summary>
	[Fact]
	public void AShotThatKnocksTheKeeperBackLeavesHimStandingAndHeClearsTheGoalKick()
	{
		PlayOn();
		Frames(30);
		IAvatar keeper = m_DataTable.GoalKeeper;
		Vector3 start = keeper.Position;
		LooseBallAt(start + new Vector3(0, 1, -2), new Vector3(0, 0, 8));
		Frames(60);
		Vector3 slide = keeper.GameObject.GetComponent<Rigidbody>().velocity.NoY();
		Assert.True(slide.magnitude < 0.1f && (keeper.Position - start).magnitude < 1.5f, "sliding at " + slide + " to " + keeper.Position);
		Assert.Equal("GoalKick", StateOf(m_DataTable.Teams[0].AiBrain));
		Assert.True(RunUntil(() => !keeper.HasTheBall() && StateOf(m_DataTable.Teams[0].AiBrain) != "GoalKick"
			&& StateOf(m_DataTable.Teams[1].AiBrain) != "GoalKick", 300), StateOf(m_Keeper) + ", holding " + keeper.HasTheBall());
	}

	/// <summary>
	/// A tackle called off in the frame it began (the holder passed before it ran) leaves the keeper
	/// no inertia: with the ball he then catches, he stops at his kick spot and clears it.
	/// </summary>
	[Fact]
	public void ATackleCalledOffBeforeItRanLeavesTheKeeperToStopAndClearTheGoalKick()
	{
		PlayOn();
		Frames(30);
		IAvatar keeper = m_DataTable.GoalKeeper;
		m_Keeper.Tackling(m_DataTable.Teams[1].Avatars[0].AiBrain);
		m_Keeper.DefaultState();
		LooseBallAt(keeper.Position + new Vector3(0, 1, -2), new Vector3(0, 0, 8));
		Assert.True(RunUntil(() => keeper.HasTheBall(), 60));
		Assert.True(RunUntil(() => !keeper.HasTheBall() && StateOf(m_DataTable.Teams[0].AiBrain) != "GoalKick"
			&& StateOf(m_DataTable.Teams[1].AiBrain) != "GoalKick", 360), StateOf(m_Keeper) + ", holding " + keeper.HasTheBall());
	}
}
