using JalbeVio;
using Metegol.Avatar;
using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;

/// <summary>
/// The catch-ball rule: who gets a loose ball that comes into a player's reach, and who may not.
/// </summary>
public class MetegolCatchBallTests : MetegolMatchScene
{
	public MetegolCatchBallTests()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 0);
		m_DataTable.Ball.GameObject.SetActive(true);
	}

	/// <summary>
	/// Lays the ball at rest just past the player's catch point, inside his reach.
	/// </summary>
	void AtTheFeetOf(IAvatar avatar)
	{
		m_DataTable.Ball.Transform.position = avatar.Position + avatar.Forward * 0.7f + Vector3.up * m_DataTable.Ball.Radius;
	}

	[Fact]
	public void ALooseBallInAPlayersReachIsHisOnlyWhileTheRuleIsOn()
	{
		IAvatar player = m_DataTable.Teams[0].Avatars[0];
		m_Rules.DisableRule("CatchBall");
		AtTheFeetOf(player);
		Frames(5);
		Assert.Null(m_DataTable.BallHolder);

		m_Rules.EnableRule("CatchBall");
		Frames(1);
		Assert.Same(player, m_DataTable.BallHolder);
		Assert.True(player.HasTheBall());
		Assert.Same(player, m_DataTable.LatestBallHolder);
	}

	[Fact]
	public void APasserMayNotTakeBackHisPassUntilItIsOld()
	{
		IAvatar passer = m_DataTable.Teams[0].Avatars[0];
		AtTheFeetOf(passer);
		Assert.True(RunUntil(() => passer.HasTheBall(), 3));

		Singleton<NotifierManager>.Instance.SendEvent(EBallEvent.DropFromPass, passer);
		Assert.Null(m_DataTable.BallHolder);
		// The pass is remembered for 15 frames and 0.3 s, whichever is longer.
		Frames(15);
		Assert.Null(m_DataTable.BallHolder);
		Assert.True(RunUntil(() => m_DataTable.BallHolder == passer, 3));
	}

	[Fact]
	public void TheBallTeleportedToAPlayerIsHisOnceTheHolderHasDroppedIt()
	{
		IAvatar holder = m_DataTable.Teams[0].Avatars[0], receiver = m_DataTable.Teams[1].Avatars[1];
		NotifierManager notifier = Singleton<NotifierManager>.Instance;
		AtTheFeetOf(holder);
		Assert.True(RunUntil(() => holder.HasTheBall(), 3));

		notifier.SendEvent(EBallEvent.TeleportTo, new Vector3(3, 0.2f, 3), receiver);
		Assert.Same(receiver, m_DataTable.BallHolder);
		Assert.True(receiver.HasTheBall());
		Assert.False(holder.HasTheBall());

		// Sent to nobody, the ball is left loose where it was sent.
		notifier.SendEvent(EBallEvent.TeleportTo, new Vector3(3, 0.2f, -3), null);
		Assert.Null(m_DataTable.BallHolder);
		Assert.False(receiver.HasTheBall());
		Assert.Equal(new Vector3(3, 0.2f, -3), m_DataTable.Ball.Position);
	}

	[Fact]
	public void NeitherATeammatesBallNorTheKeepersIsTakenFromHim()
	{
		// The teammate, then the opponent, stands face to face with the holder, the ball at his
		// own catch point.
		IAvatar holder = m_DataTable.Teams[0].Avatars[0], teammate = m_DataTable.Teams[0].Avatars[1];
		AtTheFeetOf(holder);
		Assert.True(RunUntil(() => holder.HasTheBall(), 3));
		teammate.Transform.position = holder.Position + holder.Forward * 1.2f;
		teammate.Transform.LookAt(holder.Position);
		Frames(20);
		Assert.Same(holder, m_DataTable.BallHolder);

		IAvatar keeper = m_DataTable.GoalKeeper, opponent = m_DataTable.Teams[1].Avatars[0];
		Singleton<NotifierManager>.Instance.SendEvent(EBallEvent.TeleportTo, m_DataTable.Goal.Position, keeper);
		Frames(2);
		opponent.Transform.position = keeper.Position + keeper.Forward * 1.2f;
		opponent.Transform.LookAt(keeper.Position);
		Frames(20);
		Assert.Same(keeper, m_DataTable.BallHolder);
	}
}
