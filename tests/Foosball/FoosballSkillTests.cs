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
/// The teams' special skills: the gauge that earns them, and the skills' own rules.
/// </summary>
public class FoosballSkillTests : FoosballMatchScene
{
	ITeam Home { get { return m_DataTable.Teams[0]; } }
	ITeam Away { get { return m_DataTable.Teams[1]; } }


	[Fact]
	public void TheGaugeFillsFromShotsMissesAndPlayTimeAndTheRunningSkillDrainsItThenEnds()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 1);
		var ends = Listen(Action.SpecialSkill);
		FoosballReports reports = new FoosballReports();
		reports.AddObserver(Rule<ShootSuccessRule>("ShootSuccessRule"));

		// A shot taken fills the shooters' gauge, and its miss the other team's.
		reports.Report(Action.Shoot, Time_.End, Away.Avatars[4], Away.Avatars[4], 0);
		Notifier.SendEvent(EEvent.OutOfField, EGameEvent.Touch, EOut.MiddleTop, 1, new Vector3(0, 0, 10));
		Assert.Equal(0.05f, Away.SpecialSkillGauge, 4);
		Assert.Equal(0.05f, Home.SpecialSkillGauge, 4);
		// Play time fills it while the ball is in play, three times faster for the team holding it.
		Frames(30);
		Assert.Equal(0.05f, Away.SpecialSkillGauge, 4);
		((AvatarDirector)Home.Avatars[2]).CatchBall(m_DataTable.Ball);
		Notifier.SendEvent(EEvent.BallInPlay);
		Frames(60);
		Assert.Equal(0.06f, Away.SpecialSkillGauge, 3);
		Assert.Equal(0.08f, Home.SpecialSkillGauge, 3);
		Assert.False(Away.CanActiveSpecialSkill());

		// Running, it drains at 0.03 a second, then ends for every avatar of the team.
		Away.ActiveSpecialSkill();
		Frames(60);
		Assert.Equal(0.03f, Away.SpecialSkillGauge, 3);
		Assert.True(Away.IsSpecialSkillEnabled());
		Assert.Empty(ends);
		Frames(70);
		Assert.False(Away.IsSpecialSkillEnabled());
		Assert.Equal(Time_.End, ends.Single()[0]);
		// Full, a team's skill can start, unless a player controls the team.
		((Team)Away).SetDebugSpecialSkillValue(1);
		((Team)Home).SetDebugSpecialSkillValue(1);
		Assert.True(Away.CanActiveSpecialSkill());
		Assert.False(Home.CanActiveSpecialSkill());
	}

	[Fact]
	public void TheIceCubesBlizzardSlowsEveryOpponentUntilTheirSkillRunsOutAndThenItCanComeAgain()
	{
		BuildMatch(ETeam.Stripped, ETeam.EasternIceCubes, ETeam.Stripped, 1);
		FoosballReports reports = new FoosballReports();
		IceCubesSpecialSkillRule rule = Rule<IceCubesSpecialSkillRule>("IceCubesSpecialSkillRule");
		reports.AddObserver(rule);

		// Only an Ice Cubes avatar's skill, at its moment, raises the blizzard.
		reports.Report(Action.SpecialSkill, Time_.Event, Home.Avatars[2], null, 0);
		reports.Report(Action.SpecialSkill, Time_.Start, Away.Avatars[2], null, 0);
		Assert.All(Home.Avatars, a => Assert.Equal(0, ((AvatarDirector)a).MoveMalus));

		Notifier.SendEvent(EEvent.BallInPlay);
		((Team)Away).SetDebugSpecialSkillValue(0.03f);
		Away.ActiveSpecialSkill();
		reports.Report(Action.SpecialSkill, Time_.Event, Away.Avatars[2], null, 0);
		Frames(30);
		Assert.All(Home.Avatars, a => Assert.Equal(0.2f, ((AvatarDirector)a).MoveMalus));
		Assert.All(Away.Avatars, a => Assert.Equal(0, ((AvatarDirector)a).MoveMalus));
		Assert.False(Away.SpecialSkillAvailable);

		Frames(40);
		Assert.False(Away.IsSpecialSkillEnabled());
		Assert.All(Home.Avatars, a => Assert.Equal(0, ((AvatarDirector)a).MoveMalus));
		((Team)Away).SetDebugSpecialSkillValue(1);
		Assert.True(Away.CanActiveSpecialSkill());
	}

	[Fact]
	public void ThePinkGangCarrierLeavesAPerfumeThatStunsOpponentsOnlyForThreeSeconds()
	{
		BuildMatch(ETeam.PinkGang, ETeam.Granates, ETeam.Stripped, 1);
		FoosballReports reports = new FoosballReports();
		reports.AddObserver(Rule<PinkGangSpecialSkillRule>("PinkGangSpecialSkillRule"));
		AvatarDirector carrier = (AvatarDirector)Home.Avatars[2], mate = (AvatarDirector)Home.Avatars[3], chaser = (AvatarDirector)Away.Avatars[2];
		carrier.CatchBall(m_DataTable.Ball);
		carrier.Transform.position = new Vector3(5, 0, 5);

		reports.Report(Action.SpecialSkill, Time_.Start, carrier, carrier, 0);
		Frame();
		chaser.Transform.position = carrier.Position;
		mate.Transform.position = carrier.Position;
		Frames(2);
		Assert.True(chaser.IsStunned());
		Assert.False(mate.IsStunned());
		Frames(175);
		Assert.True(chaser.IsStunned());
		Frames(10);
		Assert.False(chaser.IsStunned());
	}
}
