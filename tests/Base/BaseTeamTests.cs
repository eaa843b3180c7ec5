/*
 * Tests team data. The first test checks each team's special skill action and the spirit, dribble
 * and skill a new profile starts with. It also shows that unlocking one team's super skill unlocks
 * nothing else. The second test builds a Teams XML and reads it through ConfigTeams per vest. A
 * team's skill values are multiplied by the DefaultTeam's, and unnamed composition slots are
 * filled with Man.
 */
using System.Text;
using JalbeVio;
using MelvoNia;
using MelvoNia.Config;
using Xunit;
using static MelvoNia.Constants.Game;

public class BaseTeamTests : BaseScene
{
	[Fact]
	public void EachTeamBringsItsSpecialSkillAndItsCustomizationsAreUnlockedOneByOne()
	{
		Assert.Equal(EAction.Shoot, ConvertTeamToSpecialSkill(ETeam.Tanneds));
		Assert.Equal(EAction.Dribble, ConvertTeamToSpecialSkill(ETeam.PinkGang));
		Assert.Equal(EAction.Pass, ConvertTeamToSpecialSkill(ETeam.Unibrownies));
		Assert.Equal(EAction.Action, ConvertTeamToSpecialSkill(ETeam.EasternIceCubes));
		// Ultimate has no special skill and maps to EAction.Count.
		Assert.Equal(EAction.Count, ConvertTeamToSpecialSkill(ETeam.Ultimate));

		LockTableManager locks = StartMainSave();
		SaveManager saves = Singleton<SaveManager>.Instance;
		// A new profile plays the Balanced spirit and the first team's dribble and skill on all five players.
		Assert.Equal((int)ESpirit.Balanced, saves.GetValue("TeamSpirit"));
		// Five slots, 0 to 4, each start on Stripped.
		for (int i = 0; i < 5; i++)
		{
			Assert.Equal((int)ETeam.Stripped, saves.GetValue("Dribble" + i));
			Assert.Equal((int)ETeam.Stripped, saves.GetValue("Special" + i));
		}

		// Unlocking SuperSkill for Tanneds frees only that team's special skill; its dribble and
		// spirit stay locked, as does Granates' skill.
		locks.AskForUnlock(ELockable.SuperSkill, ETeam.Tanneds);
		locks.ProcessUnlockRequests(true, null);
		bool demoLock;
		Assert.False(locks.IsSpecialSkillLocked(ETeam.Tanneds, out demoLock));
		Assert.True(locks.IsDribbleLocked(ETeam.Tanneds, out demoLock));
		Assert.True(locks.IsSpiritLocked(ETeam.Tanneds, out demoLock));
		Assert.True(locks.IsSpecialSkillLocked(ETeam.Granates, out demoLock));
	}

	static string Property(string name, string value)
	{
		return "<Property Name=\"" + name + "\" Value=\"" + value + "\"/>";
	}

	[Fact]
	public void TeamDataAreReadPerVestAndTheirSkillsScaledByTheDefaultTeam()
	{
		StringBuilder xml = new StringBuilder("<Teams>");
		// The DefaultTeam's skill values are the multipliers: 2 for shoot and "0,5" for dribble,
		// which reads as 0.5.
		xml.Append("<DefaultTeam><Datas><Common>" + Property("CompositionCount", "5") + Property("ShootSpecialSkillValue", "2")
			+ Property("DribbleSpecialSkillValue", "0,5") + "</Common></Datas>"
			+ "<Composition><Common>" + Property("GoalKeeper", "GoalKeeper") + "</Common></Composition></DefaultTeam>");
		for (ETeam team = ETeam.Stripped; team < ETeam.Count; ++team)
		{
			// Every team gets five players except Ultimate, which gets three.
			xml.Append("<" + team + "><Datas><Common>" + Property("CompositionCount", team == ETeam.Ultimate ? "3" : "5")
				+ Property("FairPlay", "0.9") + Property("ShootSpecialSkillValue", "1.5") + Property("DribbleSpecialSkillValue", "3")
				+ "</Common><Home>" + Property("Attack", "0.7") + "</Home></Datas>"
				+ "<Composition><Common>" + Property("GoalKeeper", "GoalKeeper") + Property("Generic2", "Lechuga") + "</Common></Composition></" + team + ">");
		}
		WriteResource("Config/Foosball/Teams.xml", xml.Append("</Teams>").ToString());

		ConfigTeams teams = new ConfigTeams("Config/Foosball/Teams");
		ConfigTeams.STeamDatas[] tanneds = teams.GetDatas(ETeam.Tanneds);
		// Shoot is 1.5 * 2 = 3 and dribble is 3 * 0.5 = 1.5.
		Assert.Equal(3f, tanneds[0].ShootSpecialSkillValue);
		Assert.Equal(1.5f, tanneds[0].DribbleSpecialSkillValue);
		// FairPlay from Common appears in the Home slot along with Home's Attack. Slot 0 keeps
		// Attack 0, and Visitors, which has no section, is not loaded.
		Assert.Equal(0.9f, tanneds[(int)EVest.Home].FairPlay);
		Assert.Equal(0.7f, tanneds[(int)EVest.Home].Attack);
		Assert.Equal(0f, tanneds[0].Attack);
		Assert.False(tanneds[(int)EVest.Visitors].IsLoaded);

		EAvatar[][] lineUp = teams.GetComposition(ETeam.Tanneds);
		// Generic2 puts Lechuga at index 2. The slots left unnamed are filled with Man up to
		// CompositionCount.
		Assert.Equal(new[] { EAvatar.GoalKeeper, EAvatar.Man, EAvatar.Lechuga, EAvatar.Man, EAvatar.Man }, lineUp[(int)EVest.Common]);
		// The composition has no Home section, so its entry is null.
		Assert.Null(lineUp[(int)EVest.Home]);
		Assert.Equal(3, teams.GetComposition(ETeam.Ultimate)[0].Length);

		// Massilia reads shoot 2, the DefaultTeam's own value, and the default goalkeeper.
		Assert.Equal(2f, teams.GetDatas(ETeam.Massilia)[0].ShootSpecialSkillValue);
		Assert.Equal(EAvatar.GoalKeeper, teams.GetComposition(ETeam.Massilia)[0][0]);
	}
}
