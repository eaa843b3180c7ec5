/*
 * Checks the stats of avatars and teams inside a freshly built match. It covers where an avatar's
 * base stats come from, and which of them the captain's and the team's factors scale. It also
 * covers how tiredness, moral and aggressivity move and clamp, and how often each team calls
 * fouls. Each test builds its match through the shared scene and reads the two teams by index.
 */
using Foosball.Avatar;
using Foosball.Team;
using JalbeVio;
using MelvoNia.Config;
using Xunit;
using static MelvoNia.Constants.Game;

/// <summary>
/// The avatars' and teams' stats as the factory gives them: from the config, modulated by the
/// captain's and the team's factors, read through the team's spirit.
/// </summary>
public class FoosballStatsTests : FoosballMatchScene
{
	/// <summary>
	/// Index 0 acts as the player-controlled team: its DoesMarkFoul is expected never to return
	/// true, while index 1 behaves as an AI team.
	/// </summary>
	ITeam Home { get { return m_DataTable.Teams[0]; } }
	ITeam Away { get { return m_DataTable.Teams[1]; } }

	[Fact]
	public void AnAvatarsStatsComeFromItsPlaceAndTheCaptainsAndTeamsFactorsMultiplyOnlyTheirTraits()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 1);
		ConfigAvatars avatars = Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Avatars) as ConfigAvatars;
		AvatarStats stats = Home.Avatars[2].Stats;
		ConfigAvatars.SAvatarDatas capi = avatars.GetStats(ETeam.Stripped, EAvatar.Capi);

		Assert.Equal(EPlayerType.Attacker, stats.PlayerType);
		Assert.Equal(capi.Skill, stats.Skill);
		Assert.True(stats.IsMatchingPost(EPost.Striker) && !stats.IsMatchingPost(EPost.Defender));

		ConfigAvatars.SAvatarDatas captain;
		Assert.True(avatars.GetReferenceStats("Captain", out captain));
		// The base values are captured before any modulation so the expected products can be built
		// from them; the Speed and Moral snapshots show the captain leaves those two untouched.
		float skill = stats.Skill, attack = stats.Attack, speed = stats.Speed, moral = stats.Moral;
		stats.Modulate(captain);
		Assert.Equal(skill * captain.Skill, stats.Skill, 5);
		Assert.Equal(speed, stats.Speed);
		Assert.Equal(moral, stats.Moral);
		// With Attack at 2 and every other factor at 1, only attack should move: it becomes base ×
		// captain.Attack × 2, while Skill keeps its captain-scaled value.
		ConfigTeams.STeamDatas team = new ConfigTeams.STeamDatas { Attack = 2, Defense = 1, Cleanliness = 1, MoveEasiness = 1 };
		stats.Modulate(team);
		Assert.Equal(attack * captain.Attack * 2, stats.Attack, 5);
		Assert.Equal(skill * captain.Skill, stats.Skill, 5);
	}

	[Fact]
	public void AnAvatarsTirednessAndMoodMoveWithItsActionsWithinZeroAndOneAndSetItsCondition()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 1);
		AvatarStats stats = Away.Avatars[3].Stats;

		// A fresh avatar starts fully rested at 1, which reads as OverCharged.
		Assert.Equal(1f, stats.Tiredness);
		Assert.Equal(AvatarStats.ETiredNess.OverCharged, stats.GetTiredNess());
		// Six sprints take tiredness from 1 to 0.4, so each sprint costs 0.1; at 0.4 the avatar is
		// already Exhausted but may still sprint.
		for (int i = 0; i < 6; ++i) stats.Sprint();
		Assert.Equal(0.4f, stats.Tiredness, 5);
		Assert.Equal(AvatarStats.ETiredNess.Exhausted, stats.GetTiredNess());
		Assert.True(stats.CanSprint());
		// Twenty more sprints would reach -1.6, but the value clamps at 0, where sprinting is
		// refused.
		for (int i = 0; i < 20; ++i) stats.Sprint();
		Assert.Equal(0f, stats.Tiredness);
		Assert.False(stats.CanSprint());
		// One goal taken sets both moral and aggressivity to 0.4; ten more drive moral down to its
		// floor of 0 and aggressivity up to its ceiling of 1.
		stats.GoalTaken();
		Assert.Equal(0.4f, stats.Moral, 5);
		Assert.Equal(0.4f, stats.Aggressivity, 5);
		for (int i = 0; i < 10; ++i) stats.GoalTaken();
		Assert.Equal(0f, stats.Moral);
		Assert.Equal(1f, stats.Aggressivity);
		Assert.Equal(AvatarStats.EMoral.Loser, stats.GetMoral());
		Assert.Equal(AvatarStats.EAggressivity.Aggressive, stats.GetAggressivity());
	}

	[Fact]
	public void AnAiTeamCallsItsOwnFoulsAsOftenAsItsFairPlayTheOthersAsOftenAsNotAndAPlayersTeamNone()
	{
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 1);
		// The fixed seed makes the 4000 draws repeatable. Away with argument 1 should land near a
		// quarter of them, Away with argument 0 near three quarters, and Home never.
		UnityEngine.Random.seed = 7;
		int own = 0, theirs = 0, player = 0;
		for (int i = 0; i < 4000; ++i)
		{
			if (Away.DoesMarkFoul(1)) ++own;
			if (Away.DoesMarkFoul(0)) ++theirs;
			if (Home.DoesMarkFoul(1)) ++player;
		}
		Assert.InRange(own, 900, 1100);
		Assert.InRange(theirs, 2900, 3100);
		Assert.Equal(0, player);
	}
}
