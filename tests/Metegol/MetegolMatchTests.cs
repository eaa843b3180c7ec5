/*
 * Tests on a Metegol match built through MetegolMatchScene.BuildMatch, which writes the menus'
 * selection into the exchange table and has the factory build the teams, keeper, ball, AI and
 * rules. Each test then acts on the match by sending notifier events, setting DataTable fields or
 * moving the ball, and runs frames with PlayerLoop.RunFrame. On each frame MetegolMatchDriver
 * updates the rules, then the players, then the ball and the avatars. Listen records each sending
 * of an event so a test can count it and read its arguments, and RunUntil caps how long a test
 * waits. The scene's constructor drops every singleton, so each test's match builds its own.
 */
using System.Collections.Generic;
using System.Linq;
using JalbeVio;
using Metegol.Ai;
using Metegol.Rules;
using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;
using EEvent = MelvoNia.Constants.Event.EEvent;

/// <summary>
/// A Metegol match as its factory builds it, the goal and its score, and the game rule that ends
/// the match.
/// </summary>
public class MetegolMatchTests : MetegolMatchScene
{
	[Fact]
	public void TheFactoryBuildsTwoTeamsAKeeperTheirBrainsAndTheRulesTheMatchRunsOn()
	{
		// Stripped and Granates on the Stripped field with one human player; SelectMatch builds
		// the keeper's body from the first team value, counting up from Stripped, that neither
		// side uses.
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 1);

		// Sorting the names ordinally makes the check independent of the dictionary's order; the
		// list has other teams' dribble and skill rules even though only Stripped and Granates
		// play.
		Assert.Equal(new[] { "BallHolderRule", "CatchBall", "Contact", "ControllerRule", "DribbleSuccessRule", "FreeKickRule", "GameRule",
			"IceCubesDribbleRule", "IceCubesSpecialSkillRule", "IntentionalFoolersSpecialSkillRule", "PassSuccessRule",
			"PinkGangDribbleRule", "PinkGangSpecialSkillRule", "ShootSuccessRule", "TackleSuccessRule" }, m_Rules.RulesListWithName().Keys.OrderBy(k => k, System.StringComparer.Ordinal));
		Assert.IsType<Metegol.Team.Stripped>(m_DataTable.Teams[0]);
		Assert.IsType<Metegol.Team.Granates>(m_DataTable.Teams[1]);
		Assert.Same(m_DataTable.Teams[1], m_DataTable.Teams[0].OpponentTeam);
		// Two players a team, then the one keeper that guards the goal for both.
		Assert.Equal(5, m_DataTable.Avatars.Length);
		// The keeper comes after both teams' avatars: 2 teams × 2 players puts him at index 4.
		Assert.Same(m_DataTable.GoalKeeper, m_DataTable.Avatars[4]);
		Assert.IsType<AiGoalKeeper>(m_DataTable.GoalKeeper.AiBrain);
		Assert.Equal(EPost.Goalkeeper, m_DataTable.GoalKeeper.Post);
		foreach (Metegol.Team.ITeam team in m_DataTable.Teams)
		{
			Assert.Equal(2, team.Avatars.Length);
			Assert.All(team.Avatars, a => Assert.Same(team, a.Team));
			// Both team brains wait until something starts play.
			Assert.Equal("Waiting", StateOf(team.AiBrain));
		}
		// The one human plays the first team's last player; the ball waits, hidden, on its spot.
		Assert.Same(m_DataTable.Players[0], m_DataTable.GetHumanPlayer(m_DataTable.Teams[0].Avatars[1]));
		Assert.False(m_DataTable.Ball.GameObject.activeSelf);
		// The ball rests on MERespawnBall at the field's centre, raised by its radius so it sits
		// on the ground.
		Assert.Equal(new Vector3(0, m_DataTable.Ball.Radius, 0), m_DataTable.Ball.Position);
	}

	[Fact]
	public void AHandicapIsAHeadStartForTheSecondTeamWhenPositiveAndTheFirstWhenNegative()
	{
		// No humans and a handicap of 3.
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 0, 3);
		Assert.Equal(new[] { 0, 3 }, m_DataTable.TeamsScore);

		Sports.View.ExchangeTable table = Sports.View.ExchangeTable.Instance();
		// Reuses the exchange table BuildMatch filled and changes only the handicap, so a fresh
		// DataTable and GameRule apply it without building the match again.
		table.SetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.Handicap, -2);
		Metegol.DataTable other = new Metegol.DataTable(table);
		new GameRule(other);
		// A handicap of -2 gives the first team 2 goals, where +3 gave the second team 3.
		Assert.Equal(new[] { 2, 0 }, other.TeamsScore);
	}

	[Fact]
	public void AGoalScoresForItsTeamAndTheMatchEndsOnceTimeIsUpWithTheScoresApart()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 0);
		List<object[]> ends = Listen(EEvent.StartEndGame);
		NotifierManager notifier = Singleton<NotifierManager>.Instance;

		// Goal_Validated carries the scoring team's index, here team 1.
		notifier.SendEvent(EEvent.Goal_Validated, 1);
		Frames(1);
		Assert.Equal(new[] { 0, 1 }, m_DataTable.TeamsScore);
		Assert.Empty(ends);

		// Putting the elapsed time at the round's length ends the clock; at 0-1 the next frame's
		// rule update sends StartEndGame.
		m_DataTable.ElapsedTime = m_DataTable.RoundTime;
		Frames(1);
		object[] end = Assert.Single(ends);
		Assert.Same(m_DataTable, end[0]);
		// The second argument is false here and true after a golden goal.
		Assert.Equal(false, end[1]);
		Assert.True(m_DataTable.IsGameOver());
		// From then on only the end of the game gets through.
		Assert.False(notifier.SendEvent(EEvent.Goal_Validated, 0));
		Assert.True(notifier.IsEventAuthorized(EEvent.EndGame));
	}

	[Fact]
	public void LevelScoresWhenTimeIsUpGoToOneGoldenGoalThatTheNextGoalEnds()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 0);
		List<object[]> golden = Listen(EEvent.GoldGoal), ends = Listen(EEvent.StartEndGame);

		// Time is up at 0-0, so the rules go to a golden goal rather than ending the match.
		m_DataTable.ElapsedTime = m_DataTable.RoundTime;
		Frames(3);
		Assert.Single(golden);
		Assert.True(m_DataTable.GoldGoal);
		Assert.Empty(ends);
		Assert.False(m_DataTable.IsGameOver());

		// The golden goal ends the match within SendEvent itself, with no frame run.
		Singleton<NotifierManager>.Instance.SendEvent(EEvent.Goal_Validated, 0);
		Assert.Equal(true, Assert.Single(ends)[1]);
		Assert.Equal(new[] { 1, 0 }, m_DataTable.TeamsScore);
	}

	[Fact]
	public void TheBallInTheGoalScoresOnceForTheLastToucherUntilItIsBackInTheField()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 0);
		List<object[]> goals = Listen(EEvent.Goal_Validated);
		// The ball starts hidden, so it is shown before it is moved.
		m_DataTable.Ball.GameObject.SetActive(true);
		// The last toucher decides which team the goal counts for, here team 1.
		m_DataTable.LatestBallToucher = m_DataTable.Teams[1].Avatars[0];
		// The goal's trigger box is 6 × 2 × 1, centred 11 in front of the field's centre, so it
		// spans x -3 to 3 and z 10.5 to 11.5; a ball at x 2 going +z at 15 m/s reaches it in under
		// half a second, well within 60 frames.
		m_DataTable.Ball.Transform.position = new Vector3(2, 0.2f, 6);
		m_DataTable.Ball.RigidBody.velocity = new Vector3(0, 0, 15);

		Assert.True(RunUntil(() => goals.Count > 0, 60));
		Assert.Equal(1, goals[0][0]);
		Assert.Equal(new[] { 0, 1 }, m_DataTable.TeamsScore);
		// WaitForInField holds back further goals.
		Assert.True(m_DataTable.WaitForInField);

		// Out and in again: only the return to the field lets the next goal count.
		m_DataTable.Ball.Transform.position = new Vector3(2, 0.2f, 12);
		Frames(2);
		m_DataTable.Ball.RigidBody.velocity = new Vector3(0, 0, -15);
		// Back into the goal trigger from behind; the goal does not count while WaitForInField is
		// set.
		m_DataTable.Ball.Transform.position = new Vector3(2, 0.2f, 11);
		Frames(2);
		Assert.Single(goals);
		// The centre lies inside the InField zone (30 × 19 around z -0.5), so within a few frames
		// the wait ends.
		m_DataTable.Ball.Transform.position = Vector3.zero;
		Assert.True(RunUntil(() => !m_DataTable.WaitForInField, 5));
	}

	[Fact]
	public void ADestroyedBallNoLongerHearsTheEjections()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 0);
		Transform ball = m_DataTable.Ball.Transform;
		Vector3 position = ball.position;
		// The Transform reference is kept to check afterwards that the destroyed ball did not
		// move.
		Object.DestroyImmediate(m_DataTable.Ball.GameObject);

		Singleton<NotifierManager>.Instance.SendEvent(EEvent.EjectBall, Vector3.up, Vector3.one, m_DataTable.Teams[0].Avatars[0]);

		Assert.Equal(position, ball.position);
	}

	[Fact]
	public void TheKeeperCarryingTheBallOverHisLineGivesASixMetreRestartNotAGoal()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 0);
		List<object[]> goals = Listen(EEvent.Goal_Validated), outs = Listen(EEvent.OutOfField_Validated);
		m_DataTable.Ball.GameObject.SetActive(true);
		// TeleportTo puts the ball on the goal with the keeper holding it.
		Singleton<NotifierManager>.Instance.SendEvent(EBallEvent.TeleportTo, m_DataTable.Goal.Position, m_DataTable.GoalKeeper);
		Frames(2);

		// The goal is on the far line with its mouth facing -z, so +0.3 along z carries the keeper
		// and ball past the line.
		m_DataTable.GoalKeeper.Transform.position = m_DataTable.Goal.Position + Vector3.forward * 0.3f;
		Assert.True(RunUntil(() => outs.Count > 0, 10));
		Assert.Empty(goals);
		Assert.Equal(new[] { 0, 0 }, m_DataTable.TeamsScore);
		Assert.Equal(EGameEvent.Left6m, outs[0][0]);
		// The fourth argument is where play restarts: the field's 6m spot.
		Assert.Equal(m_DataTable.Field.Goal6m.position, outs[0][3]);
		// Both team brains switch to the goal-kick phase.
		Assert.Equal(EGamePhase.GoalKickVersus, m_DataTable.Teams[0].AiBrain.CurrentPhase);
		Assert.Equal(EGamePhase.GoalKickVersus, m_DataTable.Teams[1].AiBrain.CurrentPhase);
	}

	/// <summary>
	/// The PinkGang's dribble skill, given to a player who never used it, is taken back from him
	/// when the team's skill ends.
	/// </summary>
	[Fact]
	public void ThePinkGangSkillIsTakenBackFromAPlayerNotUsingItWhenTheTeamsSkillEnds()
	{
		BuildMatch(ETeam.PinkGang, ETeam.Granates, ETeam.Stripped, 0);
		Frames(1);
		Metegol.Avatar.IAvatar player = m_DataTable.Teams[0].Avatars[1];
		// The PinkGang skill decorator is added to the team's second player.
		player.DecorateBehaviour<Metegol.Avatar.AvatarDecoratorPinkGangSS, Metegol.Avatar.AvatarDecoratorPinkGangSS.Builder>(Singleton<Metegol.Avatar.AvatarDecoratorPinkGangSS.Builder>.Instance);
		((Metegol.Team.Team)player.Team).SetDebugSpecialSkillValue(1);
		player.Team.ActiveSpecialSkill();
		Assert.True(player.HasSpecialSkill(EAction.Dribble));

		// Resetting the gauge ends the team's skill, and the dribble skill the player never used
		// goes with it.
		player.Team.ResetSpecialSkillGauge();
		Assert.False(player.HasSpecialSkill(EAction.Dribble));
	}

	/// <summary>
	/// The RollingPlayers' shot skill slows the game while its clip raises slowMotion; a clip that
	/// shoots (and so ends the skill) with slowMotion still up leaves the game at normal speed.
	/// </summary>
	[Fact]
	public void TheRollingPlayersShotSkillEndingInSlowMotionGivesTheGameBackItsSpeed()
	{
		BuildMatch(ETeam.RollingPlayers, ETeam.Granates, ETeam.Stripped, 0);
		m_DataTable.Ball.GameObject.SetActive(true);
		Metegol.Avatar.AvatarDirector shooter = (Metegol.Avatar.AvatarDirector)m_DataTable.Teams[0].Avatars[1];
		// A slowMotion curve from 0.2 to 1 on the SpecialSkill state keeps slow motion up until
		// the clip shoots.
		shooter.GameObject.GetComponent<Animator>().runtimeAnimatorController.states.Find(state => state.name == "SpecialSkill")
			.curves.Add(new RuntimeAnimatorController.Curve { parameter = "slowMotion", start = 0.2f, end = 1 });
		shooter.DecorateBehaviour<Metegol.Avatar.AvatarDecoratorRollingPlayersSS, Metegol.Avatar.AvatarDecoratorRollingPlayersSS.Builder>(Singleton<Metegol.Avatar.AvatarDecoratorRollingPlayersSS.Builder>.Instance);
		((Metegol.Team.Team)shooter.Team).SetDebugSpecialSkillValue(1);
		shooter.Team.ActiveSpecialSkill();
		// The ball is moved to the shooter, who then holds it.
		Singleton<NotifierManager>.Instance.SendEvent(EBallEvent.TeleportTo, shooter.Position, shooter);
		Frames(2);

		shooter.PrepareSpecialSkillShoot(0, 1);
		Assert.True(RunUntil(() => shooter.IsCurrentState(Metegol.Avatar.AvatarDirector.EStatesId.SpecialSkill), 10));
		// A time scale below 1 shows that the skill's slow motion has begun.
		Assert.True(RunUntil(() => Time.timeScale < 1, 120));
		Assert.True(RunUntil(() => !shooter.IsCurrentState(Metegol.Avatar.AvatarDirector.EStatesId.SpecialSkill), 300));
		Frames(2);
		// Two frames after the skill state ends, the game is back at normal speed.
		Assert.Equal(1f, Time.timeScale);
	}
}
