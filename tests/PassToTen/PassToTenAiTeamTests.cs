using System.Collections.Generic;
using PassToTen.Ai;
using UnityEngine;
using Xunit;
using EEvent = MelvoNia.Constants.Event.EEvent;

/// <summary>
/// The AI teams' phases, driven by the match's events as the rules and InGame send them, and
/// ticked by the AiManager as Main ticks it.
/// </summary>
public class PassToTenAiTeamTests : PassToTenMatchScene
{
	AiTeam Left { get { return m_DataTable.Teams[0].AiBrain; } }
	AiTeam Right { get { return m_DataTable.Teams[1].AiBrain; } }

	static void Near(Vector3 expected, Vector3 actual)
	{
		Assert.True((expected - actual).magnitude < 0.01f, "expected " + expected + ", was " + actual);
	}

	[Fact]
	public void AKickOffLinesEachTeamUpOnItsOwnSideOfTheCircle()
	{
		m_Notifier.SendEvent(EEvent.KickOff, 0);

		Assert.Equal("MatchToFormation KickOff", StateOf(Left));
		Assert.Equal("MatchToFormation KickOffVersus", StateOf(Right));
		// Just outside the 10 m rim: the middle avatar on the axis, the others 45 degrees aside.
		Near(new Vector3(-7.42f, 0f, -7.42f), Left.AvatarsAi[0].HomePosition);
		Near(new Vector3(-10.5f, 0f, 0f), Left.AvatarsAi[1].HomePosition);
		Near(new Vector3(10.5f, 0f, 0f), Right.AvatarsAi[1].HomePosition);
		Near(new Vector3(7.42f, 0f, 7.42f), Right.AvatarsAi[2].HomePosition);

		// A new kick-off replaces the line-up under way.
		m_Notifier.SendEvent(EEvent.KickOff, 1);
		Assert.Equal("MatchToFormation KickOffVersus", StateOf(Left));
		Assert.Equal("MatchToFormation KickOff", StateOf(Right));
	}

	[Fact]
	public void AnOutGivesTheThrowInToTheOtherTeam()
	{
		// The avatars stand where the factory spread them: the left team at x = -15, the right
		// one at x = 15, at z = -6, 0 and 6. The right team touched the ball last.
		m_Notifier.SendEvent(EEvent.OutOfField_Validated, new Vector3(9f, 0f, 0f), 1);

		Assert.Equal("MatchToFormation Attack", StateOf(Left));
		Assert.Equal("MatchToFormation Defense", StateOf(Right));
		Assert.Equal(1, m_DataTable.StatsTable.Team1RoundStats.OutOfField);
		// The nearest attacker takes the ball just outside the rim; defenders within 5 m of it are
		// pushed back to 5 m, the others keep their place.
		Near(new Vector3(10.5f, 0f, 0f), Left.AvatarsAi[1].HomePosition);
		Near(new Vector3(15.5f, 0f, 0f), Right.AvatarsAi[1].HomePosition);
		Near(new Vector3(15f, 0f, 6f), Right.AvatarsAi[2].HomePosition);

		// A team switched off ignores the restart.
		Right.Enable = false;
		m_Notifier.SendEvent(EEvent.Action_Restart);
		Assert.Equal("TouchPhase Attack", StateOf(Left));
		Assert.True(Left.IsInPhase());
		Assert.Equal("MatchToFormation Defense", StateOf(Right));
	}

	[Fact]
	public void TheKickOffPhaseEndsOnlyOnceSomeoneHoldsTheBall()
	{
		List<object[]> restarted = Listen(EEvent.Action_Restarted);
		Sports.Ai.AiManager ai = JalbeVio.Singleton<Sports.Ai.AiManager>.Instance;
		m_Notifier.SendEvent(EEvent.KickOff, 0);
		m_Notifier.SendEvent(EEvent.KickOff_Restart);
		ai.Update();
		ai.Update();
		Assert.Equal("KickOffPhase KickOff", StateOf(Left));
		Assert.Equal("KickOffPhase KickOffVersus", StateOf(Right));

		// The team that did not kick off wins the ball.
		Catch(Avatar(1, 0));
		ai.Update();

		Assert.Equal("ShareBall Attack", StateOf(Right));
		Assert.Equal("Interception Defense", StateOf(Left));
		// Only the kicking team announces that play has restarted.
		Assert.Single(restarted);
	}

	[Fact]
	public void AnAiHolderPassesToAFreeTeamMateTenMetresAway()
	{
		// What InGame's start does: the ball shown, then the kick-off. The other team's AI is off, so
		// that nobody marks the players or cuts the pass.
		m_DataTable.Ball.GameObject.SetActive(true);
		Right.Enable = false;
		m_Notifier.SendEvent(EEvent.KickOff, 0);
		m_Notifier.SendEvent(EEvent.KickOff_Restart);
		// The holder 5 m left of the centre, a team-mate 10 m away across the circle, the third at
		// his heels, too near for a pass.
		Avatar(0, 0).Transform.position = new Vector3(-5f, 0f, -1.5f);
		Avatar(0, 1).Transform.position = new Vector3(-5f, 0f, 0f);
		Avatar(0, 2).Transform.position = new Vector3(5f, 0f, 0f);
		Catch(Avatar(0, 1));
		PassToTen.Avatar.IAvatar mate = Avatar(0, 2);
		new GameObject("Match").AddComponent<MatchDriver>().m_DataTable = m_DataTable;

		// The holder passes to him: the ball leaves the holder and the team-mate is told it is his.
		for (int frame = 0; frame < 120 && !mate.AiBrain.IsReceivingPass(); ++frame) PlayerLoop.RunFrame();
		Assert.True(mate.AiBrain.IsReceivingPass(), "no pass to the team-mate");
		Assert.Null(m_DataTable.BallHolder);
		// The ball comes to his feet.
		for (int frame = 0; frame < 90 && (m_DataTable.Ball.Position - mate.Position).NoY().magnitude > 1f; ++frame) PlayerLoop.RunFrame();
		Assert.True((m_DataTable.Ball.Position - mate.Position).NoY().magnitude <= 1f, "the ball is at " + m_DataTable.Ball.Position + ", the team-mate at " + mate.Position);
	}

	[Fact]
	public void AnAiDefenderNextToTheOpponentHoldingTheBallTacklesHim()
	{
		// What InGame's start does: the ball shown, then the kick-off.
		m_DataTable.Ball.GameObject.SetActive(true);
		m_Notifier.SendEvent(EEvent.KickOff, 1);
		m_Notifier.SendEvent(EEvent.KickOff_Restart);
		// The holder's team-mates at his side, too near for a pass; a defender two metres from him.
		Avatar(1, 1).Transform.position = new Vector3(0f, 0f, 0f);
		Avatar(1, 0).Transform.position = new Vector3(1.5f, 0f, -1.5f);
		Avatar(1, 2).Transform.position = new Vector3(1.5f, 0f, 1.5f);
		Avatar(0, 1).Transform.position = new Vector3(-2f, 0f, 0f);
		Catch(Avatar(1, 1));
		new GameObject("Match").AddComponent<MatchDriver>().m_DataTable = m_DataTable;

		bool tackled = false;
		for (int frame = 0; frame < 300 && !tackled; ++frame)
		{
			PlayerLoop.RunFrame();
			foreach (AiAvatar defender in Left.AvatarsAi) tackled |= defender.CurrentState != null && defender.CurrentState.TypeNameClean == "Tackling";
		}
		Assert.True(tackled, "no defender tackled the holder");
	}

	/// <summary>
	/// What Main and the Game view's InGame state do each frame once the match has started: the AI
	/// manager, the rules, then the actors (ball and avatars) on the update, fixed update and late
	/// update.
	/// </summary>
	class MatchDriver : MonoBehaviour
	{
		public PassToTen.DataTable m_DataTable;

		void FixedUpdate()
		{
			m_DataTable.Ball.ActorFixedUpdate();
			foreach (PassToTen.Avatar.IAvatar avatar in m_DataTable.Avatars) avatar.ActorFixedUpdate();
		}

		void Update()
		{
			JalbeVio.Singleton<Sports.Ai.AiManager>.Instance.Update();
			foreach (Sports.ARuler rule in JalbeVio.Singleton<PassToTen.Rules.RulesManager>.Instance.RulesList()) rule.Update();
			m_DataTable.Ball.ActorUpdate();
			foreach (PassToTen.Avatar.IAvatar avatar in m_DataTable.Avatars) avatar.ActorUpdate();
		}

		void LateUpdate()
		{
			m_DataTable.Ball.ActorLateUpdate();
			foreach (PassToTen.Avatar.IAvatar avatar in m_DataTable.Avatars) avatar.ActorLateUpdate();
		}
	}
}
