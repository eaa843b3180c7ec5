using System.Linq;
using Foosball.Avatar;
using Foosball.Observation;
using Foosball.Rules;
using Foosball.Team;
using MelvoNia.Constants.Event;
using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;
using Action = Foosball.Observation.AvatarActionEvent.EValue;
using Time_ = Foosball.Observation.AvatarActionEvent.ETime;

/// <summary>
/// The rules that judge the avatars' actions (pass, shot, tackle, dribble) and hand the ball
/// from one to another, in a match built by the factory.
/// </summary>
public class FoosballActionTests : FoosballMatchScene
{
	ITeam Home { get { return m_DataTable.Teams[0]; } }
	ITeam Away { get { return m_DataTable.Teams[1]; } }
	readonly FoosballResults m_Results = new FoosballResults();
	readonly FoosballReports m_Reports;

	public FoosballActionTests()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 1);
		m_Reports = new FoosballReports();
	}

	/// <summary>
	/// The rule hears the reports as it hears the avatars, and its results are recorded as the
	/// teams receive them.
	/// </summary>
	T Judge<T>(string name) where T : Ruler, Sports.Observation.IObjectObserver<AvatarActionEvent>
	{
		T rule = Rule<T>(name);
		m_Reports.AddObserver(rule);
		typeof(T).GetMethod("AddActionResultObserver").Invoke(rule, new object[] { m_Results });
		return rule;
	}

	AvatarDirector Avatar(ITeam team, int index)
	{
		return (AvatarDirector)team.Avatars[index];
	}

	[Fact]
	public void APassSucceedsWhenItsReceiverHasTheBallInTimeAndFailsToItselfOrWhenAnotherCatchesIt()
	{
		Judge<PassSuccessRule>("PassSuccessRule");
		var stats = Listen(EEvent.Stats_Pass);

		m_Reports.Report(Action.Pass, Time_.End, Avatar(Home, 2), Avatar(Home, 3), 0.1f);
		Avatar(Home, 3).CatchBall(m_DataTable.Ball);
		Frame();
		Assert.Empty(m_Results.m_Heard);
		Frames(6);
		m_Reports.Report(Action.Pass, Time_.End, Avatar(Home, 3), Avatar(Home, 3), 1);
		m_Reports.Report(Action.Pass, Time_.End, Avatar(Home, 3), Avatar(Home, 1), 1);
		Avatar(Away, 2).CatchBall(m_DataTable.Ball);

		Assert.Equal(new[] { "Pass Success 0.2", "Pass Fail 0.3", "Pass Fail 0.3" }, m_Results.m_Heard);
		Assert.Equal(new object[] { true, true }, stats[0]);
		Assert.Equal(new object[] { false, true }, stats[1]);
	}

	[Fact]
	public void AShotIsTakenThenSettledOnceByTheFirstGoalOutOrCatchAndOnlyItsOwnTeamsGoalIsASuccess()
	{
		Judge<ShootSuccessRule>("ShootSuccessRule");
		object[] touch = { EGameEvent.Touch, EOut.MiddleTop, 1, new Vector3(0, 0, 10) };

		m_Reports.Report(Action.Shoot, Time_.End, Avatar(Home, 3), Avatar(Home, 3), 0);
		Notifier.SendEvent(EEvent.Goal, 0);
		m_Reports.Report(Action.Shoot, Time_.End, Avatar(Home, 3), Avatar(Home, 3), 0);
		Notifier.SendEvent(EEvent.Goal, 1);
		m_Reports.Report(Action.Shoot, Time_.End, Avatar(Away, 4), Avatar(Away, 4), 0);
		Notifier.SendEvent(EEvent.OutOfField, touch);
		Notifier.SendEvent(EEvent.Goal, 1);
		m_Reports.Report(Action.Shoot, Time_.End, Avatar(Away, 4), Avatar(Away, 4), 0);
		Avatar(Home, 0).CatchBall(m_DataTable.Ball);
		Notifier.SendEvent(EEvent.Goal, 1);

		Assert.Equal(new[] { "Shoot None 0.3", "Shoot Success 0.3", "Shoot None 0.3", "Shoot Fail 0.3",
			"Shoot None 1.4", "Shoot Fail 1.4", "Shoot None 1.4", "Shoot Fail 1.4" }, m_Results.m_Heard);
	}

	/// <summary>
	/// Asked about a shot into his goal, the keeper times his dive to when the ball comes level with
	/// him, not to when it reaches the goal line behind him.
	/// </summary>
	[Fact]
	public void TheKeeperTimesHisDiveToTheBallReachingHimNotTheGoalLine()
	{
		Frames(30);
		UnityEngine.Random.seed = 1;
		AvatarDirector keeper = Avatar(Home, 0), shooter = Avatar(Away, 3);
		shooter.Transform.position = new Vector3(-8, 0, 0);
		Vector3 shot = new Vector3(-10, 6, 0);
		float time = 0;
		bool dives = false;
		for (int tries = 0; tries < 20 && !dives; ++tries)
		{
			Vector3 direction = shot;
			dives = keeper.AskedForShoot(shooter, EShootType.Normal, ref time, ref direction);
		}
		Assert.True(dives);
		Assert.Equal((keeper.Position.x - shooter.CatchPosition.x) / shot.x, time, 0.1f);
	}

	[Fact]
	public void ATackleSucceedsWhenTheTacklerEndsWithTheBallItTookFromTheHolder()
	{
		Judge<TackleSuccessRule>("TackleSuccessRule");
		Avatar(Away, 4).CatchBall(m_DataTable.Ball);

		Avatar(Home, 3).EnterInTackle(Vector3.right);
		Avatar(Home, 3).ExitFromTackle();
		Avatar(Home, 2).EnterInTackle(Vector3.right);
		Notifier.SendEvent(EBallEvent.CatchFromTackle, Avatar(Home, 2));

		Assert.Same(Avatar(Home, 2), m_DataTable.BallHolder);
		Assert.False(Avatar(Away, 4).HasTheBall());
		// A late drop by the former holder leaves the ball where it is.
		Avatar(Away, 4).DropBall(m_DataTable.Ball);
		Assert.Same(Avatar(Home, 2), m_DataTable.BallHolder);
		Assert.Equal(new[] { "Tackle Fail 0.3 on 1.4", "Tackle Success 0.2 on 1.4" }, m_Results.m_Heard);
	}

	[Fact]
	public void ADribbleSucceedsWhileItsTeamKeepsTheBallAndPastATacklerCloseByItDodgesTheTackle()
	{
		Judge<DribbleSuccessRule>("DribbleSuccessRule");
		var dodges = Listen(EEvent.Stats_Dodge);
		AvatarDirector dribbler = Avatar(Home, 2), tackler = Avatar(Away, 3), mate = Avatar(Home, 3);
		dribbler.CatchBall(m_DataTable.Ball);

		mate.Transform.position = dribbler.Position + new Vector3(1, 0, 0);
		mate.EnterInTackle(Vector3.left);
		dribbler.EnterInDribble(Vector3.right);
		dribbler.ExitFromDribble();
		tackler.Transform.position = dribbler.Position + new Vector3(2.5f, 0, 0);
		tackler.EnterInTackle(Vector3.left);
		dribbler.EnterInDribble(Vector3.right);
		dribbler.ExitFromDribble();
		tackler.Transform.position = dribbler.Position + new Vector3(2, 0, 0);
		dribbler.EnterInDribble(Vector3.right);
		dribbler.ExitFromDribble();
		tackler.ExitFromTackle();
		dribbler.EnterInDribble(Vector3.right);
		Notifier.SendEvent(EBallEvent.DropFromEvent, dribbler);
		dribbler.ExitFromDribble();

		Assert.Equal(new[] { "Dribble Success 0.2", "Dribble Success 0.2", "DodgeTackle Success 0.2", "Dribble Fail 0.2" }, m_Results.m_Heard);
		Assert.Same(dribbler, dodges.Single()[0]);
	}

	/// <summary>
	/// The tackler, in the dangerous start of its tackle, reaches two opponents facing its way in
	/// the same frame: both are fouled from behind and fall.
	/// </summary>
	[Fact]
	public void ATackleFromBehindThatReachesTwoOpponentsInOneFrameFellsThemBoth()
	{
		AvatarDirector tackler = Avatar(Away, 3), first = Avatar(Home, 2), second = Avatar(Home, 3);
		tackler.Tackle(Vector3.right);
		tackler.ActorUpdate();
		PlayerLoop.RunFrame();
		foreach (AvatarDirector avatar in new[] { first, second })
		{
			avatar.Transform.rotation = Quaternion.LookRotation(Vector3.right);
			avatar.Transform.position = tackler.Position + tackler.Forward * 0.25f;
		}
		second.Transform.position += new Vector3(0, 0, 0.05f);

		Rule<ContactRule>("Contact").Update();

		Assert.True(first.IsFalling() && second.IsFalling());
	}

	/// <summary>
	/// Each fall lets the ball through the players for 3 frames; two falls in one frame still give
	/// the ball back its own layer when the 3 frames are over.
	/// </summary>
	[Fact]
	public void TheBallLetThroughByTwoFallsInOneFrameGetsItsOwnLayerBack()
	{
		int layer = m_DataTable.Ball.GameObject.layer;
		m_DataTable.Ball.GameObject.SetActive(true);
		m_DataTable.Ball.RigidBody.isKinematic = false;
		ATackleFromBehindThatReachesTwoOpponentsInOneFrameFellsThemBoth();
		Assert.Equal((int)MelvoNia.Constants.Layer.ELayer.BallThrough, m_DataTable.Ball.GameObject.layer);
		PlayerLoop.RunFrames(3);
		Assert.Equal(layer, m_DataTable.Ball.GameObject.layer);
	}

	/// <summary>
	/// An AI receiver, asked to shoot as the pass comes, meets it with a one-touch reception (the
	/// shot's clip). When the ball, in play, reaches its feet only after that clip has ended, the
	/// shot still goes and the ball flies off its foot. The receiver is ticked each frame as the
	/// match state ticks its actors.
	/// </summary>
	[Fact]
	public void AOneTouchReceptionWhoseClipHasEndedStillShootsTheBallWhenItArrives()
	{
		AvatarDirector receiver = Avatar(Away, 3);
		receiver.PrepareShoot(0, 0.5f);
		receiver.Shoot();
		receiver.ControlBall(receiver.Position, receiver.Position, 0.5f, true, EAction.None);
		for (int frame = 0; frame < 90; ++frame)
		{
			if (frame == 60)
			{
				m_DataTable.Ball.GameObject.SetActive(true);
				receiver.CatchBall(m_DataTable.Ball);
			}
			Frame();
			receiver.ActorUpdate();
		}

		Assert.Null(m_DataTable.BallHolder);
		Assert.True(m_DataTable.Ball.RigidBody.velocity.magnitude > 10);
	}

	/// <summary>
	/// A curtsying avatar refuses Idle until its curtsy is told it may go back to Idle.
	/// </summary>
	[Fact]
	public void ACurtsyGoesBackToIdleOnlyOnceItMayExitToIdle()
	{
		AvatarDirector avatar = Avatar(Home, 2);
		avatar.Curtsy();
		avatar.Idle();
		Assert.True(avatar.IsCurtsying());

		object[] states = (object[])typeof(AvatarDirector).GetField("m_InternalStates", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(avatar);
		object curtsy = states[(int)AvatarDirector.EStatesId.Curtsy];
		curtsy.GetType().GetProperty("CanExitToIdle").SetValue(curtsy, true);
		avatar.Idle();

		Assert.False(avatar.IsCurtsying());
	}

	/// <summary>
	/// Once the match's ball is destroyed, an ejection sent by a field event no longer reaches it.
	/// </summary>
	[Fact]
	public void ADestroyedBallNoLongerHearsTheEjections()
	{
		Transform ball = m_DataTable.Ball.Transform;
		Vector3 position = ball.position;
		Object.DestroyImmediate(m_DataTable.Ball.GameObject);

		Notifier.SendEvent(EEvent.EjectBall, Vector3.up, Vector3.one, Avatar(Home, 2));

		Assert.Equal(position, ball.position);
	}

	[Fact]
	public void ThePasserCannotTakeBackItsPassATeleportHandsTheBallAndATackleTakesIt()
	{
		AvatarDirector passer = Avatar(Home, 2), mate = Avatar(Home, 3), opponent = Avatar(Away, 2);
		passer.CatchBall(m_DataTable.Ball);

		Notifier.SendEvent(EBallEvent.DropFromPass, passer);
		Assert.Null(m_DataTable.BallHolder);
		Notifier.SendEvent(EBallEvent.CatchFromTackle, passer);
		Assert.Null(m_DataTable.BallHolder);
		Assert.False(passer.HasTheBall());

		Notifier.SendEvent(EBallEvent.TeleportTo, new Vector3(3, 0, 4), mate);
		Assert.Same(mate, m_DataTable.BallHolder);
		Assert.True(mate.HasTheBall() && Home.HasTheBall());
		// The ball's record of the teleport is forgotten after 0.3 s.
		Frames(20);
		Notifier.SendEvent(EBallEvent.CatchFromTackle, opponent);
		Assert.Same(opponent, m_DataTable.BallHolder);
		Assert.False(mate.HasTheBall() || Home.HasTheBall());
	}
}
