using System.Linq;
using Foosball.Ai;
using Foosball.Avatar;
using Foosball.Field;
using Foosball.Rules;
using Foosball.Team;
using MelvoNia.Constants.Event;
using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;

/// <summary>
/// The match as the Foosball factory builds it, and the rules of the game's flow: goal, out,
/// corner, 6 m, touch, foul and free kick, kick-off, end of round, with the AI teams' phases.
/// </summary>
public class FoosballMatchTests : FoosballMatchScene
{
	ITeam Home { get { return m_DataTable.Teams[0]; } }
	ITeam Away { get { return m_DataTable.Teams[1]; } }

	/// <summary>
	/// The ball's own collider, on the ball's layer, entering a zone of the field: the trigger
	/// message physics sends.
	/// </summary>
	void BallEnters(Component zone)
	{
		Collider ball = m_DataTable.Ball.GameObject.GetComponent<Collider>();
		ball.gameObject.layer = (int)ELayerMask.Ball;
		zone.gameObject.SendMessage("OnTriggerEnter", ball);
	}

	/// <summary>
	/// The ball in play, 2 m ahead of the avatar, rolling back at it at 4 m/s.
	/// </summary>
	void RollBallTo(IAvatar avatar)
	{
		m_DataTable.Ball.GameObject.SetActive(true);
		m_DataTable.Ball.Transform.position = avatar.Position + avatar.Forward * 2 + Vector3.up * m_DataTable.Ball.Radius;
		m_DataTable.Ball.RigidBody.velocity = avatar.Forward * -4;
	}

	[Fact]
	public void TheFactoryBuildsTheFieldTheBallTwoFacingTeamsTheirRulesAndTheirControllers()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 1, 2);

		Assert.Same(Away, Home.OpponentTeam);
		Assert.Same(Home, Away.OpponentTeam);
		Assert.Same(m_DataTable.Field.Goals[0], Home.OwnGoal);
		Assert.Same(Home, Home.OwnGoal.GoalOwner);
		Assert.Same(Away.OwnGoal, Home.OpponentGoal);
		Assert.True(Home.IsLeftSide && !Away.IsLeftSide);
		Assert.Equal(new[] { 0, 2 }, m_DataTable.TeamsScore);
		// Five avatars a team, the first the goalkeeper, 2 units out of its goal.
		Assert.Equal(Home.Avatars.Concat(Away.Avatars), m_DataTable.Avatars);
		Assert.Equal(new Vector3(-18, 0, 0), Home.Avatars[0].Position);
		Assert.Equal(EPost.Goalkeeper, Away.Avatars[0].Post);
		Assert.IsType<AiGoalKeeper>(Away.Avatars[0].AiBrain);
		Assert.IsType<AiAvatar>(Away.Avatars[1].AiBrain);
		// The ball rests on its spot, out of play.
		Assert.False(m_DataTable.Ball.GameObject.activeSelf);
		Assert.Equal(new Vector3(0, m_DataTable.Ball.Radius, 0), m_DataTable.Ball.Position);
		Assert.Equal(new[] { "CatchBall", "BallHolderRule", "GameRule", "Contact", "ControllerRule", "PassSuccessRule",
			"ShootSuccessRule", "TackleSuccessRule", "DribbleSuccessRule", "FreeKickRule", "DebugRule", "IceCubesDribbleRule",
			"IceCubesSpecialSkillRule", "IntentionalFoolersSpecialSkillRule", "PinkGangDribbleRule", "PinkGangSpecialSkillRule" },
			JalbeVio.Singleton<RulesManager>.Instance.RulesListWithName().Keys);
		// The one human player drives the last avatar of its team; the AI teams wait.
		Assert.Same(m_DataTable.Players[0], m_DataTable.GetHumanPlayer(Home.Avatars[4]));
		Assert.True(Home.IsControlled && !Away.IsControlled);
		Assert.Equal("Waiting", Away.AiBrain.CurrentState.TypeNameClean);
	}

	[Fact]
	public void ABallInAGoalScoresOnceForTheAttackersAndSendsBothTeamsToTheirKickOffPlaces()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 1);
		var goals = Listen(EEvent.Goal_Validated);

		BallEnters(Home.OwnGoal);
		BallEnters(Home.OwnGoal);

		Assert.Equal(new[] { 0, 1 }, m_DataTable.TeamsScore);
		Assert.Single(goals);
		Assert.Equal(1, goals[0][0]);
		Assert.Equal(EGamePhase.KickOff, Home.AiBrain.CurrentPhase);
		Assert.Equal(EGamePhase.KickOffVersus, Away.AiBrain.CurrentPhase);
		// Back in the field the goals count again.
		BallEnters(m_DataTable.Field.GameObject.GetComponentInChildren<InFieldFB>());
		BallEnters(Away.OwnGoal);
		Assert.Equal(new[] { 1, 1 }, m_DataTable.TeamsScore);
	}

	[Fact]
	public void AFullRoundEndingInATieGoesToAGoldenGoalAndTheNextGoalEndsTheMatch()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 1);
		var golden = Listen(EEvent.GoldGoal);
		var end = Listen(EEvent.StartEndGame);
		GameRule rule = Rule<GameRule>("GameRule");

		m_DataTable.ElapsedTime = 179;
		rule.Update();
		Assert.Empty(golden);
		rule.ForceEndRound();
		rule.Update();
		rule.Update();
		Assert.Single(golden);
		Assert.Empty(end);

		Notifier.SendEvent(EEvent.Goal, 1);
		Assert.Equal(new[] { 0, 1 }, m_DataTable.TeamsScore);
		Assert.True(m_DataTable.IsGameOver());
		Assert.Single(end);
		Assert.Same(m_DataTable, end[0][0]);
		Assert.Equal(true, end[0][1]);
		// Only the end of the game goes through now.
		Assert.False(Notifier.SendEvent(EEvent.Goal_Validated, 0));
		Assert.Equal("EndGame", Home.AiBrain.CurrentState.TypeNameClean);
	}

	[Fact]
	public void ABallOutOverAGoalLineIsACornerOrA6mByWhoTouchedItLastAndOverASideLineATouch()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 1);
		var outs = Listen(EEvent.OutOfField_Validated);
		Foosball.Field.Field field = (Foosball.Field.Field)m_DataTable.Field;
		InFieldFB inField = field.GetComponentInChildren<InFieldFB>();
		float r = m_DataTable.Ball.Radius;

		m_DataTable.Ball.Transform.position = new Vector3(-21, r, 4);
		m_DataTable.LatestBallToucher = Home.Avatars[3];
		BallEnters(field.OutFields[(int)EOut.TopLeft]);
		BallEnters(field.OutFields[(int)EOut.MiddleLeft]);
		Assert.Equal(EGamePhase.LeftCornerAttack, Away.AiBrain.CurrentPhase);
		Assert.Equal(EGamePhase.LeftCornerDefense, Home.AiBrain.CurrentPhase);

		BallEnters(inField);
		m_DataTable.LatestBallToucher = Away.Avatars[4];
		BallEnters(field.OutFields[(int)EOut.MiddleLeft]);
		Assert.Equal(EGamePhase.GoalKick, Home.AiBrain.CurrentPhase);
		Assert.Equal(EGamePhase.GoalKickVersus, Away.AiBrain.CurrentPhase);

		BallEnters(inField);
		m_DataTable.Ball.Transform.position = new Vector3(5, r, -11);
		BallEnters(field.OutFields[(int)EOut.MiddleBottom]);
		Assert.Equal(EGamePhase.Attack, Home.AiBrain.CurrentPhase);
		Assert.Equal(EGamePhase.Defense, Away.AiBrain.CurrentPhase);

		Assert.Equal(new object[] { EGameEvent.LeftCorner, EOut.TopLeft, 0, new Vector3(-20, r, 10) }, outs[0]);
		Assert.Equal(new object[] { EGameEvent.Left6m, EOut.MiddleLeft, 1, new Vector3(-14, 0, 0) }, outs[1]);
		Assert.Equal(new object[] { EGameEvent.Touch, EOut.MiddleBottom, 1, new Vector3(5, r, -10) }, outs[2]);
		Assert.Equal(3, outs.Count);
	}

	[Fact]
	public void AMarkedFoulTurnsTheFoulersGoalOrTheNextOutIntoAFreeKickButAGoalOfTheFouledSideStands()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 1);
		var freeKicks = Listen(EEvent.Foul_Validated);
		var goals = Listen(EEvent.Goal_Validated);
		var outs = Listen(EEvent.OutOfField_Validated);
		object[] foul = { Away.Avatars[3], Home.Avatars[2], new Vector3(2, 0, 3) };
		object[] touch = { EGameEvent.Touch, EOut.MiddleTop, 0, new Vector3(0, 0, 10) };

		// Not marked: the out stands.
		Notifier.SendEvent(EEvent.Foul, foul);
		Notifier.SendEvent(EEvent.OutOfField, touch);
		Assert.Single(outs);
		// Marked: the fouler's goal becomes the free kick, the fouled side attacking it.
		Notifier.SendEvent(EEvent.Foul_Marked, foul);
		Notifier.SendEvent(EEvent.Goal, 1);
		Assert.Empty(goals);
		Assert.Same(foul, freeKicks.Single());
		Assert.Equal(EGamePhase.Attack, Home.AiBrain.CurrentPhase);
		Assert.Equal(EGamePhase.Defense, Away.AiBrain.CurrentPhase);
		// Marked, then a goal by the fouled side: the goal stands and the foul is forgotten.
		Notifier.SendEvent(EEvent.Foul, foul);
		Notifier.SendEvent(EEvent.Foul_Marked, foul);
		Notifier.SendEvent(EEvent.Goal, 0);
		Notifier.SendEvent(EEvent.OutOfField, touch);
		Assert.Single(goals);
		Assert.Equal(2, outs.Count);
		Assert.Single(freeKicks);
	}

	[Fact]
	public void AMarkedFoulGivesAdvantageToTheFouledSideOnTheBallAndAMarkTooLateOrForOthersIsIgnored()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 1);
		var freeKicks = Listen(EEvent.Foul_Validated);
		var advantages = Listen(EEvent.Foul_Advantage);
		object[] foul = { Away.Avatars[3], Home.Avatars[2], Vector3.zero };

		// With the fouled side on the ball, advantage once the whistle's half second is up.
		Notifier.SendEvent(EEvent.Foul, foul);
		Notifier.SendEvent(EEvent.Foul_Marked, foul);
		((AvatarDirector)Home.Avatars[2]).CatchBall(m_DataTable.Ball);
		Frames(29);
		Assert.Empty(advantages);
		Frames(2);
		Assert.Single(advantages);
		// A mark for other players, then one after the foul's window (2.5 to 4 s).
		Notifier.SendEvent(EEvent.Foul, foul);
		Notifier.SendEvent(EEvent.Foul_Marked, new object[] { Away.Avatars[2], Home.Avatars[2], Vector3.zero });
		Frames(241);
		Notifier.SendEvent(EEvent.Foul_Marked, foul);
		Frames(40);
		Assert.Single(advantages);
		Assert.Empty(freeKicks);
	}

	[Fact]
	public void AfterAGoalTheConcedingTeamsStrikerSlotTakesTheBallEvenWhenItsOpenPlayStrikerTakesAnotherSlot()
	{
		BuildMatch(ETeam.Tanneds, ETeam.PinkGang, ETeam.Unibrownies, 1);
		// The AI's avatars look for themselves in the field camera, tagged as the host tags it.
		GameObject.Find("Main Camera").tag = "MainCamera";
		Sports.Ai.AiManager ai = JalbeVio.Singleton<Sports.Ai.AiManager>.Instance;
		// In open play the away team attacks: its supporter, the nearest, takes the Striker post.
		Away.AiBrain.Push();
		IAvatar openPlayStriker = Assert.Single(Away.Avatars, a => a.Post == EPost.Striker);

		BallEnters(Away.OwnGoal);
		// The AI ticked as Main ticks it, until the kick-off formation is matched (5 s at most).
		for (int i = 0; i < 320 && m_DataTable.BallHolder == null; ++i)
		{
			Frame();
			ai.Update();
		}

		// A midfield slot takes the supporter; the Striker slot, just short of the centre, goes
		// to another avatar, which holds the ball.
		Assert.Equal(EPost.MidField, openPlayStriker.Post);
		IAvatar striker = Assert.Single(Away.Avatars, a => a.Post == EPost.Striker);
		Assert.True((striker.Position - new Vector3(0.8f, 0, 0)).magnitude < 0.01f);
		Assert.Same(striker, m_DataTable.BallHolder);
	}

	[Fact]
	public void AFreeBallRollingToAnAvatarsFeetIsTakenByThatAvatar()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 1);
		IAvatar taker = Away.Avatars[2];
		RollBallTo(taker);

		Frames(30);

		Assert.Same(taker, m_DataTable.BallHolder);
	}

	[Fact]
	public void InOpenPlayAnAiDefenderTacklesAStandingHolderOfTheOtherSideAndTakesTheBallOffHim()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 1);
		GameObject.Find("Main Camera").tag = "MainCamera";
		Sports.Ai.AiManager ai = JalbeVio.Singleton<Sports.Ai.AiManager>.Instance;
		var tackles = Listen(EBallEvent.CatchFromTackle);
		// The human player's avatar, whom nobody drives here, takes a ball rolled to his feet and stands.
		IAvatar holder = Home.Avatars[4], defender = Away.Avatars[2];
		RollBallTo(holder);
		Frames(30);
		// In open play the away team defends: an avatar 1.5 m beyond the ball, which the holder keeps
		// 0.7 m ahead of him, goes at the holder as its presser does.
		Away.AiBrain.DefendCenter();
		defender.Transform.position = holder.Position + holder.Forward * 2.2f;
		defender.AiBrain.Tackling(holder.AiBrain);
		// The AI, then the avatars, ticked as the match's InGame state ticks them.
		for (int i = 0; i < 60 && m_DataTable.BallHolder != defender; ++i)
		{
			Frame();
			ai.Update();
			foreach (IAvatar avatar in m_DataTable.Avatars) avatar.ActorUpdate();
		}

		Assert.Same(defender, m_DataTable.BallHolder);
		Assert.Same(defender, Assert.Single(tackles)[0]);
	}

	[Fact]
	public void AnAvatarSentHomeWhileStandingExactlyOnItsHomeReportsInPlaceAndGoesIdle()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 1);
		GameObject.Find("Main Camera").tag = "MainCamera";
		// An avatar already snapped onto its home, as a teleport home leaves him, is sent home again.
		IAvatar avatar = Away.Avatars[2];
		AiAvatar brain = avatar.AiBrain;
		brain.HomePosition = new Vector3(3, 0, 2);
		brain.SetInstantHomePosition();
		avatar.Transform.position = brain.HomePosition;
		bool inPlace = false;
		brain.GoHome(new JalbeVio.Event.EventVV(() => inPlace = true), false);
		for (int i = 0; i < 60 && !inPlace; ++i)
		{
			Frame();
			brain.Update();
			avatar.ActorUpdate();
		}

		Assert.True(inPlace);
		Assert.Equal("Idle", brain.CurrentState.TypeNameClean);
	}

	[Fact]
	public void AtAKickOffTheKickingTeamTakesTheKickOffPlacesAndAttacksWhenPlayRestarts()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 1);

		Notifier.SendEvent(EEvent.KickOff, 1);
		Assert.Equal(EGamePhase.KickOffVersus, Home.AiBrain.CurrentPhase);
		Assert.Equal(EGamePhase.KickOff, Away.AiBrain.CurrentPhase);
		Assert.Equal("MatchToFormation", Away.AiBrain.CurrentState.TypeNameClean);
		Assert.False(Away.AiBrain.IsInPhase());

		Notifier.SendEvent(EEvent.KickOff_Restart, null);
		Assert.Equal("KickOffPhase", Away.AiBrain.CurrentState.TypeNameClean);
		Assert.True(Away.AiBrain.IsInPhase() && Home.AiBrain.IsInPhase());

		object[] sixMetres = { EGameEvent.Right6m, EOut.MiddleRight, 0, new Vector3(14, 0, 0) };
		Notifier.SendEvent(EEvent.OutOfField_Validated, sixMetres);
		Notifier.SendEvent(EEvent.Action_Restart, null);
		Assert.Equal(EGamePhase.GoalKick, Away.AiBrain.CurrentPhase);
		Assert.Equal("GoalKickPhase", Away.AiBrain.CurrentState.TypeNameClean);
		Assert.Equal("GoalKickPhase", Home.AiBrain.CurrentState.TypeNameClean);
	}

	/// <summary>
	/// At a corner, the taker's side picks a receiver up field; that receiver calls for the
	/// centre, and keeps calling for it once the taker has looked for him too.
	/// </summary>
	[Fact]
	public void AtACornerTheReceiverPickedUpFieldCallsForTheCentre()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 0);
		GameObject.Find("Main Camera").tag = "MainCamera";
		object[] corner = { EGameEvent.LeftCorner, EOut.TopLeft, 0, new Vector3(-20, m_DataTable.Ball.Radius, 10) };
		Notifier.SendEvent(EEvent.OutOfField_Validated, corner);
		// The away side's taker holds the ball; its other field players wait in the home half.
		((AvatarDirector)Away.Avatars[4]).CatchBall(m_DataTable.Ball);
		for (int i = 1; i < 4; ++i) Away.Avatars[i].Transform.position = new Vector3(-8 - 2 * i, 0, 3 * i - 6);

		Notifier.SendEvent(EEvent.Action_Restart, null);
		// The AI ticked once as Main ticks it: the phase starts, then the taker picks his target.
		JalbeVio.Singleton<Sports.Ai.AiManager>.Instance.Update();

		Assert.Equal("CornerPhase", Away.AiBrain.CurrentState.TypeNameClean);
		Assert.Single(Away.Avatars, a => a.AiBrain.IsCallingCenter());
	}

	/// <summary>
	/// After a home corner, an away corner: the home side marks this corner's receiver, not the
	/// last one's.
	/// </summary>
	[Fact]
	public void AtACornerTheDefendersMarkThisCornersReceiverNotTheLastCornersOne()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 0);
		GameObject.Find("Main Camera").tag = "MainCamera";
		Sports.Ai.AiManager ai = JalbeVio.Singleton<Sports.Ai.AiManager>.Instance;
		float r = m_DataTable.Ball.Radius;
		// Each side's field players wait in the other half; the AI, ticked as Main ticks it, sees them.
		for (int i = 1; i < 4; ++i) Home.Avatars[i].Transform.position = new Vector3(8 + 2 * i, 0, 3 * i - 6);
		for (int i = 1; i < 4; ++i) Away.Avatars[i].Transform.position = new Vector3(-8 - 2 * i, 0, 3 * i - 6);
		ai.Update();
		// The home side's corner starts, its taker holding the ball.
		Notifier.SendEvent(EEvent.OutOfField_Validated, EGameEvent.RightCorner, EOut.TopRight, 1, new Vector3(20, r, 10));
		((AvatarDirector)Home.Avatars[4]).CatchBall(m_DataTable.Ball);
		Notifier.SendEvent(EEvent.Action_Restart, null);
		ai.Update();

		// Then the away side's, for two ticks: its receiver is picked, then marked.
		Notifier.SendEvent(EEvent.OutOfField_Validated, EGameEvent.LeftCorner, EOut.TopLeft, 0, new Vector3(-20, r, 10));
		((AvatarDirector)Home.Avatars[4]).DropBall(m_DataTable.Ball);
		((AvatarDirector)Away.Avatars[4]).CatchBall(m_DataTable.Ball);
		Notifier.SendEvent(EEvent.Action_Restart, null);
		ai.Update();
		ai.Update();

		Assert.Equal("CornerPhase", Home.AiBrain.CurrentState.TypeNameClean);
		Assert.Contains(Home.Avatars, a => a.AiBrain.CurrentState.TypeNameClean == "MarkPlayer");
	}

	[Fact]
	public void ACanThrownByTheRollingPlayersFieldHitsAPlayersBodyAndKnocksHimDown()
	{
		BuildMatch(ETeam.RollingPlayers, ETeam.EasternIceCubes, ETeam.RollingPlayers, 0);
		var hits = Listen(EEvent.BallAvatarCollision);
		Foosball.Field.Field field = (Foosball.Field.Field)m_DataTable.Field;
		const System.Reflection.BindingFlags hidden = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
		// The event's own throw, as its start makes it when a can is due.
		object rain = typeof(FieldEventManager).GetField("m_FieldEvent", hidden).GetValue(field.FieldEventManager);
		rain.GetType().GetMethod("StartCokeCanEvent", hidden).Invoke(rain, null);

		// The avatar stands where the thrown can comes down to his waist.
		Rigidbody can = JalbeVio.Finder.FindTransform(field.transform, "CansRoot").GetComponentInChildren<Rigidbody>();
		Vector3 v = can.velocity, p = can.transform.position;
		float g = -Physics.gravity.y, t = (v.y + Mathf.Sqrt(v.y * v.y + 2 * g * (p.y - 1))) / g;
		IAvatar avatar = Home.Avatars[2];
		avatar.Transform.position = new Vector3(p.x + v.x * t, 0, p.z + v.z * t);
		for (int i = 0; i < 300 && hits.Count == 0; ++i) Frame();

		Assert.Same(avatar.GameObject, ((Component)Assert.Single(hits)[0]).gameObject);
		Assert.True(avatar.IsFalling());
	}
}
