using JalbeVio;
using Sports.View;
using UnityEngine;
using Xunit;
using ESelection_Key = MelvoNia.Constants.ExchangeTable.ESelection_Key;

public class PanYQuesoRoundTests : PanYQuesoPitch
{
	[Fact]
	public void ThePicksFillBothTeamsToFiveAndTheTeamsGoToTheMatch()
	{
		// The captains pick in turn, the left one first, as the AI side does it in InGame.
		for (int pick = 0; pick < 8; ++pick)
		{
			int side = pick % 2;
			PanYQueso.Avatar.Avatar picked = m_DataTable.AvatarsToSelect()[0];
			Assert.True(m_DataTable.AddAvatarInTeam(side, picked, m_DataTable.AvatarsInTeams[side]));
			m_DataTable.PrepareAvatarForPlacement(side, picked);
			Assert.Same(m_DataTable.FinalTeamRoot[side].transform, picked.transform.parent);
		}
		Assert.Equal(new[] { 5, 5 }, m_DataTable.AvatarsInTeams);
		Assert.Empty(m_DataTable.AvatarsToSelect());

		// The view FSM and the views' table, as Main and the splash view set them up.
		m_DataTable.GuiFSM.ViewFSM = new ViewFSM();
		View.GetExchangeTable = m_Exchange;
		m_DataTable.SavePanYQuesoTeamKeys();

		Assert.Equal("Granates:GoalKeeper;Granates:Generic1;Granates:Generic2;Granates:Generic3;Granates:Generic4;", Key(ESelection_Key.Team0Keys));
		Assert.Equal("Tanneds:GoalKeeper;Tanneds:Generic1;Tanneds:Generic2;Tanneds:Generic3;Tanneds:Generic4;", Key(ESelection_Key.Team1Keys));
		Assert.Equal(true, Key(ESelection_Key.TeamsFromPanYQueso));
		object mode = null;
		Assert.True(m_Exchange.GetElement(MelvoNia.Constants.ExchangeTable.EMenu_Key.GameMode, ref mode));
		Assert.Equal(MelvoNia.Constants.Game.EGameMode.Foosball, mode);

		// The round's scene, teams included, goes at the end of the frame.
		PlayerLoop.RunFrame();
		Assert.True(m_Captains[0] == null && m_DataTable.FinalTeamRoot[1] == null);
	}

	[Fact]
	public void ATeamTakesEachAvatarOnceAndOneToASlot()
	{
		PanYQueso.Avatar.Avatar picked = m_Waiting[0];

		// Slot 0 holds the captain; the avatar goes to slot 1, and no second time to slot 2.
		Assert.False(m_DataTable.AddAvatarInTeam(0, picked, 0));
		Assert.True(m_DataTable.AddAvatarInTeam(0, picked, 1));
		Assert.False(m_DataTable.AddAvatarInTeam(0, picked, 2));
		Assert.Equal(new[] { 2, 1 }, m_DataTable.AvatarsInTeams);

		// The captain takes the place chosen for him; slot 0 is free again and the count stays.
		m_DataTable.SetCaptainPosInTeam(0, m_Captains[0], 3);
		Assert.True(m_DataTable.AddAvatarInTeam(0, m_Waiting[2], 0));
		Assert.Equal(new[] { m_Waiting[2], picked, null, m_Captains[0], null }, m_DataTable.Teams[0]);
		Assert.Equal(new[] { 3, 1 }, m_DataTable.AvatarsInTeams);
	}

	[Fact]
	public void ACaptainsStepNeverGoesPastTheOtherCaptainsFootAndTheFeetTakeTurns()
	{
		PanYQueso.Avatar.Avatar captain = m_Captains[0];
		PanYQueso.Game.InGame round = new PanYQueso.Game.InGame();
		// The step gauge swings while the captain waits.
		PlayerLoop.RunFrames(10);
		float gauge = captain.GaugeProgress;
		Assert.InRange(gauge, 0.3f, 0.9f);

		// A step of a full gauge is 0.46 m: with 1 m between the feet it is taken as aimed.
		captain.WalkOnce(1f, round);
		Assert.Equal(gauge, captain.GaugeProgress);
		Assert.Equal(PanYQueso.Avatar.Avatar.EAnimatorState.WalkLongLeft, captain.AnimatorState);

		// With 0.1 m left it is cut to just reach the other foot, and the right foot steps now.
		captain.SetAnimatorState(PanYQueso.Avatar.Avatar.EAnimatorState.IdleLeft);
		captain.WalkOnce(0.1f, round);
		Assert.Equal(0.1f / 0.46f, captain.GaugeProgress, 5);
		Assert.Equal(0.1f / 0.46f, captain.GetComponent<JalbeVio.Anim.Mecanimator>().GetFloat(JalbeVio.Anim.Mecanimator.StringToHash("BlendValue")), 5);
		Assert.Equal(PanYQueso.Avatar.Avatar.EAnimatorState.WalkLongRight, captain.AnimatorState);
	}

	object Key(ESelection_Key key)
	{
		object value = null;
		Assert.True(m_Exchange.GetElement(key, ref value));
		return value;
	}
}
