using System;
using System.Collections.Generic;
using JalbeVio;
using Sports.View;
using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;

/// <summary>
/// A Foosball match on each field, as the program plays it: from the main menu, the selection the
/// menu pages write (no human player: the AI plays both teams, the field's team at home against
/// the next team, Granates against Stripped), the team composer, then the Game view. The match
/// runs past the field's event to the end of its round's minute, and in it the ball changes team
/// in open play at least once (a tackle won, a loose ball taken, a save), not only at restarts;
/// a script that throws fails the test (the tests' player loop logs it and throws it on). The
/// stand-in's Random is seeded, as in the job tests, so that each field's match plays the same
/// whatever ran before it.
/// </summary>
public class FoosballFieldTests : GuiScene
{
	readonly List<GameObject> m_Prefabs = new List<GameObject>();
	readonly List<GameObject> m_Effects = new List<GameObject>();
	readonly float m_PreviousFrameTime = PlayerLoop.FrameTime;

	static Foosball.DataTable Table { get { return ((MelvoNia.View.Game)View).DataTable as Foosball.DataTable; } }

	[Theory]
	[InlineData(ETeam.Stripped)]
	[InlineData(ETeam.RollingPlayers)]
	[InlineData(ETeam.EasternIceCubes)]
	[InlineData(ETeam.Unibrownies)]
	[InlineData(ETeam.IntentionalFoolers)]
	[InlineData(ETeam.PinkGang)]
	[InlineData(ETeam.Tanneds)]
	[InlineData(ETeam.Granates)]
	public void AnAiMatchOnTheFieldPlaysPastItsEventToTheEndOfTheRound(ETeam field)
	{
		ETeam visitors = field == ETeam.Granates ? ETeam.Stripped : field + 1;
		UnityEngine.Random.seed = 3;
		Start();
		ToMainMenu();
		FoosballJobTests.HudArt();
		FoosballMatchScene.BuildArt(field, visitors, field, m_Prefabs, m_Effects);
		FoosballMatchScene.Select(Sports.View.View.GetExchangeTable, field, visitors, field, 0, 0, 1);
		Fsm.ChangeMasterView(new MelvoNia.View.TeamComposer(false));
		FoosballJobTests.Until(() => Fsm.GetState("GuiLoading") is Gui.GuiLoading loading && loading.IsLoaded, 400);
		// No controller plays: the loading page's A is the footer's hint, clicked.
		GameObject footer = new GameObject("Footer");
		footer.AddComponent<Gui.FooterLegendButtons>();
		PlayerLoop.RunFrame();
		footer.SendMessage("FooterButton_A_LoadingScreen");
		FoosballJobTests.Until(() => View is MelvoNia.View.Game && Table != null && Table.Field != null, 400);

		// The round's minute of play, at 10 frames a second: the field's event shows on the field
		// once its wait (at most 55 s of play) is over, then the round's time runs out, into its
		// page or, on a draw, the golden goal.
		PlayerLoop.FrameTime = 1f / 10f;
		Func<bool> started = EventStarted(field, ((Foosball.Field.Field)Table.Field).transform);
		bool seen = false;
		Foosball.Avatar.IAvatar holder = null;
		int changes = 0;
		FoosballJobTests.Until(() =>
		{
			seen = seen || started();
			// The ball changes team in open play when it reaches the other team while both teams
			// attack or defend: not while they take up their formations and wait for a restart,
			// which hands the ball over by rule, nor in a restart's phase.
			if (Table.BallHolder != null && Table.BallHolder != holder)
			{
				if (holder != null && Table.BallHolder.Team != holder.Team && Array.TrueForAll(Table.Teams, team => team.AiBrain.IsAttacking() || team.AiBrain.IsDefending()))
					++changes;
				holder = Table.BallHolder;
			}
			return Current == "GuiEndOfRound" || Table.GoldGoal;
		}, 2000);
		Assert.True(seen, field + "'s event did not start");
		Assert.True(changes >= 1, "On " + field + "'s field the ball never changed team in open play");
		Assert.True(Table.ElapsedTime >= 60);
	}

	/// <summary>
	/// What the field shows once its event has started: the rain turned aside, a spike falling or a
	/// small one dropped, a billiard ball rolling, the target system, a flower's spray (one frame: the
	/// stand-in's clips are empty), the tornado. Stripped's and Granates' events do nothing.
	/// </summary>
	static Func<bool> EventStarted(ETeam field, Transform pitch)
	{
		switch (field)
		{
			case ETeam.RollingPlayers:
				Transform hose = Finder.FindTransform(pitch, "FX_HoseTR_01");
				Quaternion still = hose.localRotation;
				return () => hose.localRotation != still;
			case ETeam.EasternIceCubes:
				Transform spikes = Finder.FindTransform(pitch, "IceShardRoot");
				return () => spikes.childCount > 2 || Array.Exists(spikes.GetComponentsInChildren<Rigidbody>(), body => !body.isKinematic || body.gameObject.layer == 20);
			case ETeam.Unibrownies:
				Rigidbody[] balls = Finder.FindTransform(pitch, "Balls").GetComponentsInChildren<Rigidbody>();
				return () => Array.Exists(balls, ball => ball.velocity.magnitude > 4);
			case ETeam.IntentionalFoolers:
				GameObject target = Finder.FindGameObject(pitch, "TargetSystem");
				return () => target.activeSelf;
			case ETeam.PinkGang:
				ParticleSystem[] sprays = Finder.FindTransform(pitch, "PoisonFlowers").GetComponentsInChildren<ParticleSystem>();
				return () => Array.Exists(sprays, spray => spray.isPlaying);
			case ETeam.Tanneds:
				GameObject tornado = Finder.FindGameObject(pitch, "El_Tornado");
				return () => tornado.activeSelf;
			default:
				return () => true;
		}
	}

	public override void Dispose()
	{
		PlayerLoop.FrameTime = m_PreviousFrameTime;
		ExchangeTable.Instance().Shutdown();
		foreach (GameObject prefab in m_Prefabs) UnityEngine.Object.DestroyImmediate(prefab);
		foreach (GameObject prefab in m_Effects) UnityEngine.Object.DestroyImmediate(prefab);
		base.Dispose();
	}
}
