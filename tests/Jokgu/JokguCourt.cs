using System.Collections.Generic;
using JalbeVio;
using Sports.View;
using UnityEngine;
using EEvent = MelvoNia.Constants.Event.EEvent;

/// <summary>
/// A Jokgu court as the game factory lays it out: a court floor (layer Court) split at x = 0, team 0
/// on the left and team 1 on the right with one avatar each, and a ball with the bouncy material its
/// prefab carries. The rule is made and initialized the way InGame does; the match stats are the
/// data table's. The end-of-set events are logged.
/// </summary>
public abstract class JokguCourt : ManagerScene
{
	protected readonly Jokgu.DataTable m_DataTable;
	protected readonly Jokgu.Ball.Ball m_Ball;
	protected readonly Jokgu.Rules.GameRule m_Rule;
	protected readonly List<object[]> m_EndGames = new List<object[]>();

	protected JokguCourt()
	{
		NetCourt.BallArt();

		Random.seed = 1;
		ExchangeTable exchange = ExchangeTable.Instance();
		exchange.Shutdown();
		exchange.AddElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.HumanPlayersCount, 0);
		exchange.AddElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.TeamPlayerCount, new int[] { 0, 0 });
		exchange.AddElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.DifficultyEnum, 0);
		m_DataTable = new Jokgu.DataTable(exchange);

		// The court runs 6 m each side of the net; the ground around it is the bounds.
		NetCourt.Floor(null, (int)Jokgu.ELayer.Court, -6f, 6f);
		NetCourt.Floor(null, (int)Jokgu.ELayer.Bounds, -30f, -6f);
		NetCourt.Floor(null, (int)Jokgu.ELayer.Bounds, 6f, 30f);

		for (int i = 0; i < 2; ++i)
		{
			Jokgu.Team.Team team = new GameObject("Team " + i).AddComponent<Jokgu.Team.Team>();
			team.AvatarsMaxCount = 3;
			team.TeamIdentifier = i;
			team.IsLeftSide = i == 0;
			team.TeamEnum = MelvoNia.Constants.Game.ETeam.Granates;
			team.HumanPlayer = new MelvoNia.HumanPlayer.HumanPlayer<Jokgu.Avatar.AvatarController, Jokgu.Team.ITeam>[0];
			m_DataTable.AddTeam(team);

			Jokgu.Avatar.AvatarController controller = new Jokgu.Avatar.AvatarController(NewAvatar(team.IsLeftSide ? -4f : 4f));
			team.RegisterAvatarToTeam(controller);
		}
		m_DataTable.Teams[0].OpponentTeam = m_DataTable.Teams[1];
		m_DataTable.Teams[1].OpponentTeam = m_DataTable.Teams[0];

		GameObject ball = new GameObject("Ball");
		NetCourt.Ball(ball);
		m_Ball = ball.AddComponent<Jokgu.Ball.Ball>();
		// Held still above the left service point until it is served.
		ball.transform.position = new Vector3(-4f, 1f, 0f);
		ball.rigidbody.isKinematic = true;
		m_Ball.BallRoot = new GameObject("Game").transform;
		// The factory gives the ball its smoke and hit effects.
		m_Ball.HitGroundParticles = new GameObject("HitGroundParticles", typeof(ParticleSystem));
		m_Ball.HitAvatarParticles = new GameObject("HitAvatarParticles", typeof(ParticleSystem));
		m_DataTable.AddBall(m_Ball);

		Singleton<NotifierManager>.Instance.RegisterDelegate(args => m_EndGames.Add(args), EEvent.EndGame);

		m_Rule = new Jokgu.Rules.GameRule(m_DataTable, new Jokgu.Game.InGame());
		m_Rule.Initialize();
	}

	static Jokgu.Avatar.Avatar NewAvatar(float x)
	{
		GameObject body = new GameObject("Avatar");
		body.transform.position = new Vector3(x, 0.05f, 0f);
		NetCourt.Body(body);
		return body.AddComponent<Jokgu.Avatar.Avatar>();
	}

	/// <summary>
	/// What the ball reports on landing, as its court and bounds contacts fill it.
	/// </summary>
	protected void Lands(bool leftSide, bool courtTouchedOnce, bool inTheCourt, int hitTheGround, int hitInARow, int lastTouchingTeam, int lastShootingTeam)
	{
		Jokgu.Ball.Ball.BallHitGroundInfos infos = new Jokgu.Ball.Ball.BallHitGroundInfos
		{
			IsLeftSide = leftSide, CourtTouchedOnce = courtTouchedOnce, InTheCourt = inTheCourt, HitTheGround = hitTheGround,
			HitInARow = hitInARow, LastTouchingTeam = lastTouchingTeam, LastShootingTeam = lastShootingTeam
		};
		Singleton<NotifierManager>.Instance.SendEvent(EEvent.BallHitTheGround, infos);
	}

	public override void Dispose()
	{
		m_Rule.Shutdown();
		ExchangeTable.Instance().Shutdown();
		foreach (string path in NetCourt.s_BallArt) Object.DestroyImmediate(Resources.Load(path));
		base.Dispose();
	}
}
