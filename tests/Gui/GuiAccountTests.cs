using System.Collections.Generic;
using System.Reflection;
using Gui;
using JalbeVio;
using UnityEngine;
using Xunit;
using Zennetro;
using static MelvoNia.Constants.Game;

/// <summary>
/// The account and product activation (Zennetro): its server is a licence server, and here there
/// is none, so every way through must leave the product not activated and the player on the
/// account page.
/// </summary>
public class GuiAccountTests : GuiScene
{
	[Fact]
	public void ConnectingWithNoServerShowsTheProblemAndNeverLeavesTheAccountPage()
	{
		Start();
		PlayerLoop.RunFrame();
		Assert.IsType<MelvoNia.View.ZennetroView>(View);
		Assert.Equal("GuiZennetro", Current);

		Press("ConnectToZennetro");
		Assert.Equal("GuiInformationPopup", Current);
		Assert.Null(Fsm.GetState("GuiWaitPopup"));

		PlayerLoop.RunFrames(600);
		Press("LaunchBackState");
		PlayerLoop.RunFrames(600);
		Assert.IsType<MelvoNia.View.ZennetroView>(View);
		Assert.Equal("GuiZennetro", Current);
		Assert.False(PlayerPrefs.HasKey("local_settings"));
		Assert.False(PlayerPrefs.HasKey("liam"));
	}

	[Theory]
	[InlineData("liam", "snowman")]
	[InlineData("local_settings", "snowman")]
	public void AnAccountHalfStoredByAnEarlierTryIsNoActivation(string key1, string key2)
	{
		PlayerPrefs.SetString(key1, "stored");
		PlayerPrefs.SetString(key2, "stored");
		Start();
		PlayerLoop.RunFrames(300);

		// No connection is tried on its own: the page waits for the player's login.
		Assert.IsType<MelvoNia.View.ZennetroView>(View);
		Assert.Equal("GuiZennetro", Current);
	}

	class Responses
	{
		public readonly List<ZennetroServices.ResponseInfo> m_List = new List<ZennetroServices.ResponseInfo>();
		public void Receive(ZennetroServices.ResponseInfo info) { m_List.Add(info); }
	}

	[Fact]
	public void EveryServiceRequestIsRetriedThenAnsweredWithAnErrorAndNoBody()
	{
		// The connection core as its prefab holds it.
		GameObject core = new GameObject("ZennetroCore");
		core.AddComponent<ZennetroTools>();
		core.AddComponent<ZennetroServices>();
		PlayerLoop.RunFrame();
		ZennetroServices.SetUser("player@mail.example", "secret");

		Responses versions = new Responses(), activations = new Responses(), validations = new Responses(), deactivations = new Responses();
		ZennetroServices.GetLastVersion(versions.Receive);
		ZennetroServices.ActivateProduct(activations.Receive);
		ZennetroServices.ValidateActivation(validations.Receive);
		ZennetroServices.DeactivateProduct(deactivations.Receive);

		// Three tries, two seconds apart: no answer before the last one has failed.
		PlayerLoop.RunFrames(5 * 60);
		Assert.Empty(activations.m_List);
		PlayerLoop.RunFrames(2 * 60);
		foreach (Responses r in new[] { versions, activations, validations, deactivations })
		{
			ZennetroServices.ResponseInfo info = Assert.Single(r.m_List);
			Assert.Equal(ZennetroServices.ResponseStatus.ERROR, info.status);
			Assert.Equal("http_error", info.errorCode);
			Assert.False(string.IsNullOrEmpty(info.errorMsg));
			Assert.Null(info.body);
		}
		Assert.False(PlayerPrefs.HasKey("local_settings"));
	}

	[Fact]
	public void AnAchievementSteamDoesNotStoreIsNotCountedAsSent()
	{
		global::Achievements achievements = new GameObject("Achievements").AddComponent<global::Achievements>();
		List<string> sent = (List<string>)typeof(Zennetro.Achievements).GetField("m_SentAchievs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(achievements);

		Zennetro.Achievements.UnlockTrophy("WinMatch");
		Zennetro.Achievements.UnlockReward(ELockable.Team, ETeam.Granates);
		Zennetro.Achievements.UnlockIngame("Granates", new[] { true, false, true });
		PlayerLoop.RunFrames(10 * 60);

		Assert.Empty(sent);
	}
}
