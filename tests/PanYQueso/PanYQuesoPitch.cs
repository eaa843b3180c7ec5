using JalbeVio;
using JalbeVio.Anim;
using MelvoNia;
using Sports.View;
using UnityEngine;
using ETeam = MelvoNia.Constants.Game.ETeam;
using EAvatarId = MelvoNia.Constants.Game.EAvatarId;

/// <summary>
/// The pitch of a PanYQueso round as the game factory fills its data table: the two captains in
/// slot 0 of their teams (Granates on the left, Tanneds on the right), and eight avatars of both
/// teams waiting to be picked. The GUI manager (and the input manager its menu players use) is the
/// one the data table reads its GUI FSM from.
/// </summary>
public abstract class PanYQuesoPitch : ManagerScene
{
	protected readonly PanYQueso.DataTable m_DataTable;
	protected readonly ExchangeTable m_Exchange;
	protected readonly PanYQueso.Avatar.Avatar[] m_Captains = new PanYQueso.Avatar.Avatar[2];
	protected readonly PanYQueso.Avatar.Avatar[] m_Waiting = new PanYQueso.Avatar.Avatar[8];
	readonly ExchangeTable m_PreviousViewTable = View.GetExchangeTable;

	protected PanYQuesoPitch()
	{
		// The scene's core systems, with the game's debug settings on them, are there before any
		// manager.
		Finder.ClearRoots();
		new GameObject("CoreSystems").AddComponent<DebugComponent_Game>().m_GameMode = MelvoNia.Constants.Game.EGameMode.PanYQueso;
		SingletonConstructor.PushCreatorTable(typeof(Gui.GuiManager), Gui.GuiManager.CreateInstance);
		SingletonConstructor.PushCreatorTable(typeof(JalbeVio.XKInput.InputManager), JalbeVio.XKInput.InputManager.CreateInstance);

		m_Exchange = ExchangeTable.Instance();
		m_Exchange.Shutdown();
		m_Exchange.AddElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.HumanPlayersCount, 0);
		m_DataTable = new PanYQueso.DataTable(m_Exchange);

		Transform game = new GameObject("Game").transform;
		m_DataTable.FinalTeamRoot = new GameObject[] { new GameObject("Team 0"), new GameObject("Team 1") };
		for (int side = 0; side < 2; ++side)
		{
			m_DataTable.FinalTeamRoot[side].transform.parent = game;
			m_Captains[side] = NewAvatar(side == 0 ? ETeam.Granates : ETeam.Tanneds, EAvatarId.GoalKeeper);
			m_Captains[side].transform.parent = m_DataTable.FinalTeamRoot[side].transform;
			m_DataTable.AddAvatarInTeam(side, m_Captains[side], 0);
		}
		for (int i = 0; i < m_Waiting.Length; ++i)
		{
			m_Waiting[i] = NewAvatar(i % 2 == 0 ? ETeam.Granates : ETeam.Tanneds, EAvatarId.GoalKeeper + 1 + i / 2);
			m_DataTable.AddAvatarWaitingForSelection(m_Waiting[i]);
		}
	}

	protected static PanYQueso.Avatar.Avatar NewAvatar(ETeam team, EAvatarId id)
	{
		GameObject body = new GameObject("Avatar" + (int)id, typeof(Animator), typeof(Mecanimator));
		GameObject marker = new GameObject("HumanController");
		marker.transform.parent = body.transform;
		marker.AddComponent<HumanControllerFader>();
		PanYQueso.Avatar.Avatar avatar = body.AddComponent<PanYQueso.Avatar.Avatar>();
		avatar.Team = team;
		avatar.AvatarId = id;
		return avatar;
	}

	public override void Dispose()
	{
		View.GetExchangeTable = m_PreviousViewTable;
		m_Exchange.Shutdown();
		SingletonConstructor.KillInstanceTable(typeof(Gui.GuiManager));
		SingletonConstructor.KillInstanceTable(typeof(JalbeVio.XKInput.InputManager));
		base.Dispose();
	}
}
