/*
 * Tests AiManager and ExchangeTable. The first test adds prioritised agents that log their
 * updates. It checks the order in which the manager updates them and how enabling, the game pause
 * layer and Clear stop them. The second test checks that ExchangeTable keeps the latest value per
 * key, and that ViewFSM hands a saved table back once.
 */
using System.Collections.Generic;
using JalbeVio;
using JalbeVio.Pause;
using MelvoNia.Constants.ExchangeTable;
using Sports.Ai;
using Sports.Avatar;
using Sports.View;
using Xunit;
using static MelvoNia.Constants.Game;

public class BaseAiManagerTests : BaseScene
{
	class Agent : AiAgent<IAvatar>
	{
		readonly string m_Name;
		readonly List<string> m_Log;
		/// <summary>
		/// The agent logs its own name after the base update, so the log records the order in which
		/// agents ran.
		/// </summary>
		public Agent(string name, List<string> log) : base(null, null) { m_Name = name; m_Log = log; }
		public override void Update() { base.Update(); m_Log.Add(m_Name); }
	}

	[Fact]
	public void TheManagerHandsItsAgentsToItsDelegateHighestPriorityFirst()
	{
		SingletonConstructor.PushCreatorTable(typeof(AiManager), AiManager.CreateInstance);
		AiManager ai = Singleton<AiManager>.Instance;
		ai.SetDelegate(new AiManagerDelegateTyped<IAvatar>());
		// With level 2, the agent at priority 2 never appears in the log, while priority 1 runs
		// before 0.
		ai.ConfigureLevel(2);
		List<string> log = new List<string>();
		Agent avatar = new Agent("avatar", log), team = new Agent("team", log);
		ai.AddAgent(avatar, 0);
		ai.AddAgent(team, 1);
		ai.AddAgent(new Agent("beyond", log), 2);

		// The manager starts disabled and runs no agent until Enabled is set.
		ai.Update();
		Assert.Empty(log);
		ai.Enabled = true;
		ai.Update();
		Assert.Equal(new[] { "team", "avatar" }, log);

		// Switching the manager off and on carries through to each agent's Enable.
		ai.Enabled = false;
		Assert.False(avatar.Enable);
		ai.Enabled = true;
		Assert.True(team.Enable);
		// While the game layer is paused, the update runs nothing. After resuming, the disabled
		// avatar is skipped and only team logs.
		PauseManager.Instance.Pause(PauseManager.ELayer.Game, 1);
		ai.Update();
		PauseManager.Instance.Resume(PauseManager.ELayer.Game, 1);
		avatar.Enable = false;
		ai.Update();
		Assert.Equal(new[] { "team", "avatar", "team" }, log);

		// After Clear, updates log nothing more.
		ai.Clear();
		ai.Update();
		Assert.Equal(3, log.Count);
	}
}

public class BaseExchangeTableTests : BaseScene
{
	[Fact]
	public void TheMenusChoicesAreKeptForTheGameAndRestoredOnceFromTheViewFsm()
	{
		ExchangeTable choices = ExchangeTable.Instance();
		choices.AddElement(ESelection_Key.Team0, ETeam.Tanneds);
		choices.AddElement(ESelection_Key.Team0, ETeam.Granates);
		choices.SetElement(ESelection_Key.Field, ETeam.PinkGang);
		object team = null, field = null, missing = "kept";
		// Team0 was added twice, and reading it gives the later Granates. A missing key returns
		// false and leaves the ref as it was ("kept").
		Assert.True(choices.GetElement(ESelection_Key.Team0, ref team));
		Assert.True(choices.GetElement(ESelection_Key.Field, ref field));
		Assert.False(choices.GetElement(ESelection_Key.Team1, ref missing));
		Assert.Equal(new object[] { ETeam.Granates, ETeam.PinkGang, "kept" }, new[] { team, field, missing });

		ViewFSM views = new ViewFSM();
		ExchangeTable restored = null;
		// Restoring before any save yields null. After a save the table comes back once, and a
		// second restore yields null again.
		views.RestoreExchangeTable(ref restored);
		Assert.Null(restored);
		views.SaveExchangeTable(choices);
		restored = choices;
		views.RestoreExchangeTable(ref restored);
		Assert.Same(choices, restored);
		restored = null;
		views.RestoreExchangeTable(ref restored);
		Assert.Null(restored);
	}

	public override void Dispose()
	{
		// The table is shared through Instance(), so it is shut down to keep its elements out of
		// later tests.
		ExchangeTable.Instance().Shutdown();
		base.Dispose();
	}
}
