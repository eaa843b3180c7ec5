using System.Collections.Generic;
using JalbeVio;
using Sports.View;
using UnityEngine;
using EEvent = MelvoNia.Constants.Event.EEvent;

/// <summary>
/// A Futvolley court as the game factory lays it out: the sand court (layer 8) split at x = 0 with
/// the out-of-field ground (layer 27) beyond its ends, team 0 on the left and team 1 on the right with
/// two avatars each, and a ball held above the left service point. The rule is made the way InGame
/// makes it; the match stats are the data table's, and the end-of-set events are logged.
/// </summary>
public abstract class FutvolleyCourt : ManagerScene
{
	protected readonly Futvolley.DataTable m_DataTable;
	protected readonly Futvolley.Ball.Ball m_Ball;
	protected readonly Futvolley.Rules.GameRule m_Rule;
	protected readonly List<object[]> m_EndGames = new List<object[]>();

	protected FutvolleyCourt()
	{
		Random.seed = 1;
		NetCourt.BallArt();

		ExchangeTable exchange = ExchangeTable.Instance();
		exchange.Shutdown();
		exchange.AddElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.HumanPlayersCount, 0);
		exchange.AddElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.DifficultyEnum, MelvoNia.Constants.Game.EDifficulty.Medium);
		exchange.AddElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.TeamPlayerCount, new int[] { 0, 0 });
		m_DataTable = new Futvolley.DataTable(exchange);

		NetCourt.Floor(null, 8, -6f, 6f);
		NetCourt.Floor(null, 27, -30f, -6f);
		NetCourt.Floor(null, 27, 6f, 30f);

		for (int i = 0; i < 2; ++i)
		{
			Futvolley.Team.Team team = new GameObject("Team " + i).AddComponent<Futvolley.Team.Team>();
			team.AvatarsMaxCount = 2;
			team.TeamIdentifier = i;
			team.IsLeftSide = i == 0;
			team.TeamEnum = MelvoNia.Constants.Game.ETeam.Tanneds;
			team.HumanPlayer = new MelvoNia.HumanPlayer.HumanPlayer<Futvolley.Avatar.AvatarController, Futvolley.Team.ITeam>[0];
			m_DataTable.AddTeam(team);
			for (int j = 0; j < 2; ++j)
			{
				Futvolley.Avatar.AvatarController controller = new Futvolley.Avatar.AvatarController(NewAvatar(new Vector3(team.IsLeftSide ? -4f : 4f, 0.2f, j * 2f - 1f)));
				team.RegisterAvatarToTeam(controller);
			}
		}
		m_DataTable.Teams[0].OpponentTeam = m_DataTable.Teams[1];
		m_DataTable.Teams[1].OpponentTeam = m_DataTable.Teams[0];

		GameObject ball = new GameObject("Ball");
		NetCourt.Ball(ball);
		ball.transform.position = new Vector3(-4f, 1f, 0f);
		ball.rigidbody.isKinematic = true;
		m_Ball = ball.AddComponent<Futvolley.Ball.Ball>();
		m_Ball.BallRoot = new GameObject("Game").transform;
		m_DataTable.AddBall(m_Ball);

		Singleton<NotifierManager>.Instance.RegisterDelegate(args => m_EndGames.Add(args), EEvent.EndGame);
		m_Rule = new Futvolley.Rules.GameRule(m_DataTable, new Futvolley.Game.InGame());

		// The avatars take their sound manager on Start, before the first serve.
		PlayerLoop.RunFrame();
	}

	static Futvolley.Avatar.Avatar NewAvatar(Vector3 position)
	{
		GameObject body = new GameObject("Avatar");
		body.transform.position = position;
		NetCourt.Body(body);
		return body.AddComponent<Futvolley.Avatar.Avatar>();
	}

	/// <summary>
	/// Ends the rally as the ball does when it first comes down on the court: Goal, with the side.
	/// </summary>
	protected void LandsOnCourt(bool leftSide)
	{
		Singleton<NotifierManager>.Instance.SendEvent(EEvent.Goal, leftSide);
	}

	/// <summary>
	/// Gets the ball ready for the next serve, as InGame.ResetBall does.
	/// </summary>
	protected void ResetBall()
	{
		m_Ball.HasJustBeenReset = true;
		m_Ball.LastTouchingTeam = -1;
		m_Ball.ServiceAsLastAction = false;
		m_Ball.HitTheGround = false;
		m_Ball.BallShot = false;
		m_Ball.TeamTouch = 0;
	}

	public override void Dispose()
	{
		m_Rule.Shutdown();
		ExchangeTable.Instance().Shutdown();
		foreach (string path in NetCourt.s_BallArt) Object.DestroyImmediate(Resources.Load(path));
		base.Dispose();
	}
}
