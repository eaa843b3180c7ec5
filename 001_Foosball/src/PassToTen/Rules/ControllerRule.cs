/*
 * Decides, after each finished avatar action and at each match stoppage, whether a human player or
 * the avatar's AI drives each avatar, and which avatar each human controls. The constructor
 * subscribes to every avatar's action events, and the observable then calls
 * NotifyEventRegisterNeeded, which hooks ProceedControllerChange as the single entry point for
 * those actions. Initialize stores the NotifierManager and registers the phase handlers, and
 * Shutdown unregisters the same pairs, so Initialize must run first. When a human takes an avatar,
 * its AI gets TryDisable and the human gets AllInput only if that call succeeds, otherwise the AI
 * keeps the avatar.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;
using PassToTen.Avatar;
using PassToTen.Observation;
using PassToTen.HumanPlayer;
using PassToTen.Team;
using PassToTen.Ai;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;

namespace PassToTen.Rules
{
	public class ControllerRule : Ruler, Sports.Observation.IObjectObserver<AvatarActionEvent>
	{
		/// <summary>
		/// Assigned only in Initialize; Shutdown and the vanish and stun handlers use it, so they
		/// need Initialize to have run.
		/// </summary>
		private	NotifierManager		m_NotifierManager;

		public ControllerRule(DataTable dataTable)
			: base(dataTable)
		{
			// Subscribes only to the avatars present in the data table at construction; avatars
			// added later never report actions to this rule.
			foreach (IAvatar avatar in m_DataTable.Avatars)
				avatar.AddAvatarActionObserver(this);
		}

		public override void	Initialize()
		{
			base.Initialize();

			m_NotifierManager = Singleton<NotifierManager>.Instance;
			// Kickoff, validated goals, outs and fouls all lock every human to NoInput and enable
			// every AI; the placement-done events and Action_Restarted then give input back.
			m_NotifierManager.RegisterDelegate(RestrictPlayersActions, EEvent.KickOff);
			m_NotifierManager.RegisterDelegate(ActivateAllAi, EEvent.KickOff);
			m_NotifierManager.RegisterDelegate(RestrictPlayersActions, EEvent.Goal_Validated);
			m_NotifierManager.RegisterDelegate(ActivateAllAi, EEvent.Goal_Validated);
			m_NotifierManager.RegisterDelegate(RestrictPlayersActions, EEvent.OutOfField_Validated);
			m_NotifierManager.RegisterDelegate(ActivateAllAi, EEvent.OutOfField_Validated);
			m_NotifierManager.RegisterDelegate(RestrictPlayersActions, EEvent.Foul_Validated);
			m_NotifierManager.RegisterDelegate(ActivateAllAi, EEvent.Foul_Validated);
			m_NotifierManager.RegisterDelegate(UnrestrictPlayersActions, EEvent.KickOff_PlacementDone);
			m_NotifierManager.RegisterDelegate(RefreshPlayersSelections, EEvent.KickOff_PlacementDone);
			m_NotifierManager.RegisterDelegate(RestrictBallHolderForAction, EEvent.Action_PlacementDone);
			m_NotifierManager.RegisterDelegate(RefreshPlayersSelections, EEvent.Action_PlacementDone);
			// On Action_PlacementDone the ball holder's human is put in the FreeKick context,
			// selections are refreshed, and every other human is put in FreeKickWait.
			m_NotifierManager.RegisterDelegate(RestrictPlayersActionsForFreeKick, EEvent.Action_PlacementDone);
			m_NotifierManager.RegisterDelegate(UnrestrictPlayersActions, EEvent.Action_Restarted);
			m_NotifierManager.RegisterDelegate(AiActionFinished, EEvent.Ai_ActionFinished);
		}

		public override void	Shutdown()
		{
			base.Shutdown();

			m_NotifierManager.UnregisterDelegate(RestrictPlayersActions, EEvent.KickOff);
			m_NotifierManager.UnregisterDelegate(ActivateAllAi, EEvent.KickOff);
			m_NotifierManager.UnregisterDelegate(RestrictPlayersActions, EEvent.Goal_Validated);
			m_NotifierManager.UnregisterDelegate(ActivateAllAi, EEvent.Goal_Validated);
			m_NotifierManager.UnregisterDelegate(RestrictPlayersActions, EEvent.OutOfField_Validated);
			m_NotifierManager.UnregisterDelegate(ActivateAllAi, EEvent.OutOfField_Validated);
			m_NotifierManager.UnregisterDelegate(RestrictPlayersActions, EEvent.Foul_Validated);
			m_NotifierManager.UnregisterDelegate(ActivateAllAi, EEvent.Foul_Validated);
			m_NotifierManager.UnregisterDelegate(UnrestrictPlayersActions, EEvent.KickOff_PlacementDone);
			m_NotifierManager.UnregisterDelegate(RefreshPlayersSelections, EEvent.KickOff_PlacementDone);
			m_NotifierManager.UnregisterDelegate(RestrictBallHolderForAction, EEvent.Action_PlacementDone);
			m_NotifierManager.UnregisterDelegate(RefreshPlayersSelections, EEvent.Action_PlacementDone);
			m_NotifierManager.UnregisterDelegate(RestrictPlayersActionsForFreeKick, EEvent.Action_PlacementDone);
			m_NotifierManager.UnregisterDelegate(UnrestrictPlayersActions, EEvent.Action_Restarted);
			m_NotifierManager.UnregisterDelegate(AiActionFinished, EEvent.Ai_ActionFinished);
		}

		public override void	UpdateRule()
		{
		}

		public override void	ApplyRule()
		{
		}

		/// <summary>
		/// The catcher is the event's parameter avatar. If no human controls it, a human from its
		/// team is chosen with no exclusion and assigned to it; the human then gets the offensive
		/// controller even if the AI cannot be disabled. A team with no humans leaves the AI as it
		/// is.
		/// </summary>
		private void	ProceedCatchBall(IAvatar catcher)
		{
			AiAvatar		ai;
			HumanPlayer.HumanPlayer	human;

			ai = catcher.AiBrain;
			human = DataTable.GetHumanPlayer(catcher) as HumanPlayer.HumanPlayer;
			if (human == null)
			{
				human = SelectFarthestHumanPlayer(catcher, null) as HumanPlayer.HumanPlayer;
				if (human != null)
					human.SetControllable(catcher);
			}
			if (human != null)
			{
				human.ActivateController((int)EPlayerController.Offensive);
				if (ai.TryDisable())
					human.RestrictToContext(HumanPlayer.HumanPlayer.EContext.AllInput);
			}
		}

		/// <summary>
		/// Only switches the controlling human to the defensive controller; the AI state of the
		/// dropper is left alone.
		/// </summary>
		private void	ProceedDropBall(IAvatar dropper)
		{
			HumanPlayer.HumanPlayer	human;

			human = DataTable.GetHumanPlayer(dropper) as HumanPlayer.HumanPlayer;
			if (human != null)
				human.ActivateController((int)EPlayerController.Defensive);
		}

		/// <summary>
		/// TryDisable is last in the condition, so it is attempted only when a human controls the
		/// faller and that human's avatar does not hold the ball.
		/// </summary>
		private void	ProceedFallOnContact(IAvatar faller)
		{
			AiAvatar			ai;
			HumanPlayer.HumanPlayer	human;

			ai = faller.AiBrain;
			human = DataTable.GetHumanPlayer(faller) as HumanPlayer.HumanPlayer;
			if (human != null && human.Controllable.HasTheBall() == false && ai.TryDisable())
			{
				human.RestrictToContext(HumanPlayer.HumanPlayer.EContext.AllInput);
				human.ActivateController((int)EPlayerController.Defensive);
			}
		}

		/// <summary>
		/// A human-owned shooter is handed back to its human when the AI lets go; a shooter with no
		/// human gets its AI re-enabled.
		/// </summary>
		private void	ProceedShoot(IAvatar shooter)
		{
			AiAvatar		ai;
			HumanPlayer.HumanPlayer	human;

			ai = shooter.AiBrain;
			human = DataTable.GetHumanPlayer(shooter) as HumanPlayer.HumanPlayer;
			if (human != null)
			{
				if (ai.TryDisable())
					human.RestrictToContext(HumanPlayer.HumanPlayer.EContext.AllInput);
			}
			else
				ai.Enable = true;
		}

		/// <summary>
		/// Missed passes, passes to nobody and passes to oneself change nothing. The receiver's
		/// human is picked excluding the passer's human, but with a single human on the team that
		/// human is returned anyway, so origin and destination match and the passer's AI is
		/// re-enabled while the human follows the ball to the receiver.
		/// </summary>
		private void	ProceedPass(IAvatar passOrigin, IAvatar passDestination, float passTime, Vector3 passPosition, Vector3 ballPosition, MelvoNia.Constants.Game.EPassType passType)
		{
			HumanPlayer.HumanPlayer	humanOrigin;
			HumanPlayer.HumanPlayer	humanDestination;
			AiAvatar		aiOrigin;
			AiAvatar		aiDestination;

			if (passOrigin == null)
			{
				Logger.LogYellow("Error", "No pass Origin in Event");
				return;
			}

			if (passDestination == null || passDestination == passOrigin || passType == MelvoNia.Constants.Game.EPassType.Missed)
				return;

			humanOrigin = DataTable.GetHumanPlayer(passOrigin) as HumanPlayer.HumanPlayer;
			aiOrigin = passOrigin.AiBrain;
			humanDestination = null;
			aiDestination = null;
			if (passDestination != null)
			{
				humanDestination = SelectFarthestHumanPlayer(passDestination, humanOrigin) as HumanPlayer.HumanPlayer;
				aiDestination = passDestination.AiBrain;
			}
			if (humanOrigin != null && humanOrigin != humanDestination)
			{
				if (aiOrigin.TryDisable())
					humanOrigin.RestrictToContext(HumanPlayer.HumanPlayer.EContext.AllInput);
			}
			else
				aiOrigin.Enable = true;
			// The chosen human takes the receiver at once and is held in the ReceivePass context
			// until a later control or miss event.
			if (humanDestination != null)
			{
				humanDestination.SetControllable(passDestination);
				humanDestination.ActivateController((int)EPlayerController.Offensive);
				humanDestination.RestrictToContext(HumanPlayer.HumanPlayer.EContext.ReceivePass);
			}
			// Normal and air passes use the same receive call, centres use ReceiveCenter; any other
			// pass type leaves the receiver's AI untouched.
			if (passType == MelvoNia.Constants.Game.EPassType.Normal)
				aiDestination.ReceivePass(passTime, passPosition, ballPosition, false);
			else if (passType == MelvoNia.Constants.Game.EPassType.Air)
				aiDestination.ReceivePass(passTime, passPosition, ballPosition, false);
			else if (passType == MelvoNia.Constants.Game.EPassType.Center)
				aiDestination.ReceiveCenter(passTime, passPosition, ballPosition, false);
		}

		/// <summary>
		/// StopReceivingPass runs first and always; the human regains input and the defensive
		/// controller only if it returns true, the avatar lacks the ball and the AI can be
		/// disabled.
		/// </summary>
		private void	ProceedMissControlPass(IAvatar passReceiver)
		{
			AiAvatar			ai;
			HumanPlayer.HumanPlayer	human;

			ai = passReceiver.AiBrain;
			human = DataTable.GetHumanPlayer(passReceiver) as HumanPlayer.HumanPlayer;
			if (ai.StopReceivingPass() && human != null && ai.AvatarControlled.HasTheBall() == false && ai.TryDisable())
			{
				human.RestrictToContext(HumanPlayer.HumanPlayer.EContext.AllInput);
				human.ActivateController((int)EPlayerController.Defensive);
			}
		}

		/// <summary>
		/// Possession is sampled before CancelAllActions, and that same value picks the offensive
		/// or defensive controller.
		/// </summary>
		private void	ProceedControlBall(IAvatar passReceiver)
		{
			bool			hasTheBall;
			AiAvatar		ai;
			HumanPlayer.HumanPlayer	human;

			hasTheBall = passReceiver.HasTheBall();
			ai = passReceiver.AiBrain;
			human = DataTable.GetHumanPlayer(passReceiver) as HumanPlayer.HumanPlayer;
			if (hasTheBall == false)
				passReceiver.CancelAllActions();
			if (ai.StopReceivingPass() && human != null && ai.TryDisable())
			{
				human.RestrictToContext(HumanPlayer.HumanPlayer.EContext.AllInput);
				if (hasTheBall == false)
					human.ActivateController((int)EPlayerController.Defensive);
				else
					human.ActivateController((int)EPlayerController.Offensive);
			}
		}

		/// <summary>
		/// A vanishing ball holder first sends DropFromVanish, then its AI returns to its default
		/// state; a controlling human gets the defensive controller and a ButtonA call.
		/// </summary>
		private void	ProceedVanish(IAvatar vanished)
		{
			AiAvatar		ai;
			HumanPlayer.HumanPlayer	human;

			ai = vanished.AiBrain;
			human = DataTable.GetHumanPlayer(vanished) as HumanPlayer.HumanPlayer;
			if (DataTable.BallHolder == vanished)
				m_NotifierManager.SendEvent(EBallEvent.DropFromVanish, vanished as IAvatar);
			ai.DefaultState();
			if (human != null)
			{
				human.ActivateController((int)EPlayerController.Defensive);
				human.ButtonA(true, true);
			}
		}

		/// <summary>
		/// Same as vanish but sends DropFromStun and makes no button call.
		/// </summary>
		private void	ProceedStun(IAvatar stunned)
		{
			AiAvatar		ai;
			HumanPlayer.HumanPlayer	human;

			ai = stunned.AiBrain;
			human = DataTable.GetHumanPlayer(stunned) as HumanPlayer.HumanPlayer;
			if (DataTable.BallHolder == stunned)
				m_NotifierManager.SendEvent(EBallEvent.DropFromStun, stunned as IAvatar);
			ai.DefaultState();
			if (human != null)
				human.ActivateController((int)EPlayerController.Defensive);
		}

		/// <summary>
		/// Reads teams at indices 0 and 1 only, so the data table must hold two teams.
		/// </summary>
		private void	ActivateAllAi(params object[] args)
		{
			foreach (AiAvatar avatar in m_DataTable.Teams[0].AiBrain.AvatarsAi)
				avatar.Enable = true;
			foreach (AiAvatar avatar in m_DataTable.Teams[1].AiBrain.AvatarsAi)
				avatar.Enable = true;
		}

		private void	DeactivateAllAi(params object[] args)
		{
			foreach (AiAvatar avatar in m_DataTable.Teams[0].AiBrain.AvatarsAi)
				avatar.TryDisable();
			foreach (AiAvatar avatar in m_DataTable.Teams[1].AiBrain.AvatarsAi)
				avatar.TryDisable();
		}

		private void	RestrictBallHolderForKickoff(params object[] args)
		{
			HumanPlayer.HumanPlayer	human;

			if (DataTable.Players != null)
			{
				foreach (MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam> player in DataTable.Players)
				{
					human = player as HumanPlayer.HumanPlayer;
					if (human != null && DataTable.BallHolder == human.Controllable)
						human.RestrictToContext(HumanPlayer.HumanPlayer.EContext.KickOff);
				}
			}
		}

		/// <summary>
		/// Only the human whose avatar holds the ball is changed here; the others are handled by
		/// RestrictPlayersActionsForFreeKick.
		/// </summary>
		private void	RestrictBallHolderForAction(params object[] args)
		{
			HumanPlayer.HumanPlayer	human;

			if (DataTable.Players != null)
			{
				foreach (MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam> player in DataTable.Players)
				{
					human = player as HumanPlayer.HumanPlayer;
					if (human != null && DataTable.BallHolder == human.Controllable)
						human.RestrictToContext(HumanPlayer.HumanPlayer.EContext.FreeKick);
				}
			}
		}

		/// <summary>
		/// Every human not on the ball holder waits in FreeKickWait, and its avatar's AI is told to
		/// stop going home and then to disable.
		/// </summary>
		private void	RestrictPlayersActionsForFreeKick(params object[] args)
		{
			HumanPlayer.HumanPlayer	human;

			if (DataTable.Players != null)
			{
				foreach (MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam> player in DataTable.Players)
				{
					human = player as HumanPlayer.HumanPlayer;
					if (human != null && DataTable.BallHolder != human.Controllable)
					{
						human.RestrictToContext(HumanPlayer.HumanPlayer.EContext.FreeKickWait);
						if (human.Controllable != null)
						{
							human.Controllable.AiBrain.StopGoHome();
							human.Controllable.AiBrain.TryDisable();
						}
					}
				}
			}
		}

		/// <summary>
		/// A null player list changes nothing; otherwise every human loses input until a
		/// placement-done or restart event.
		/// </summary>
		private void	RestrictPlayersActions(params object[] args)
		{
			HumanPlayer.HumanPlayer	human;

			if (DataTable.Players != null)
			{
				foreach (MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam> player in DataTable.Players)
				{
					human = player as HumanPlayer.HumanPlayer;
					if (human != null)
						human.RestrictToContext(HumanPlayer.HumanPlayer.EContext.NoInput);
				}
			}
		}

		/// <summary>
		/// Returns full input to every human and tries to take each controlled avatar away from its
		/// AI.
		/// </summary>
		private void	UnrestrictPlayersActions(params object[] args)
		{
			HumanPlayer.HumanPlayer	human;

			if (DataTable.Players != null)
			{
				foreach (MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam> player in DataTable.Players)
				{
					human = player as HumanPlayer.HumanPlayer;
					if (human != null)
					{
						human.RestrictToContext(HumanPlayer.HumanPlayer.EContext.AllInput);
						if (human.Controllable != null)
							human.Controllable.AiBrain.TryDisable();
					}
				}
			}
		}

		/// <summary>
		/// Hands each human the next entry of a SortedList, lowest key first, removing it so no two
		/// humans share an avatar. With opponent entries keyed 2.5, 4.0 and 7.1 and two humans, the
		/// first gets the 2.5 entry and the second the 4.0 entry. The list must hold an entry for
		/// each human reassigned, or Values[0] throws.
		/// </summary>
		private void	RefreshPlayersSelections(params object[] args)
		{
			Vector3			position;
			SortedList<float, AiAvatar>	dictionary;

			if (m_DataTable.BallHolder == null)
				return;
			position = DataTable.Ball.Position;
			if (m_DataTable.BallHolder.Team.HumanPlayers != null && m_DataTable.BallHolder.Team.HumanPlayers.Length != 0)
			{
				dictionary = m_DataTable.BallHolder.Team.AiBrain.GetClosestAvatars(position, m_DataTable.AiBallHolder);
				foreach (HumanPlayer.HumanPlayer human in m_DataTable.BallHolder.Team.HumanPlayers)
				{
					// The human already on the ball holder keeps it and takes no entry from the
					// list.
					if (human.Controllable == m_DataTable.BallHolder)
						continue;
					human.SetControllable(dictionary.Values[0].AvatarControlled);
					dictionary.RemoveAt(0);
					human.ActivateController((int)EPlayerController.Defensive);
				}
			}
			if (m_DataTable.BallHolder.Team.OpponentTeam.HumanPlayers != null && m_DataTable.BallHolder.Team.OpponentTeam.HumanPlayers.Length != 0)
			{
				dictionary = m_DataTable.BallHolder.Team.OpponentTeam.AiBrain.GetClosestAvatars(position, null);
				foreach (HumanPlayer.HumanPlayer human in m_DataTable.BallHolder.Team.OpponentTeam.HumanPlayers)
				{
					human.SetControllable(dictionary.Values[0].AvatarControlled);
					dictionary.RemoveAt(0);
					human.ActivateController((int)EPlayerController.Defensive);
				}
			}
		}

		/// <summary>
		/// args[0] must be the AI that finished. Control returns to the human only for the unlocked
		/// AI of the ball holder, and the result of TryDisable is not checked here.
		/// </summary>
		private void	AiActionFinished(params object[] args)
		{
			AiAvatar		ai;
			HumanPlayer.HumanPlayer	human;

			ai = args[0] as AiAvatar;
			if (ai != null && ai.Locked == false && ai == DataTable.AiBallHolder)
			{
				human = DataTable.GetHumanPlayer(ai.AvatarControlled) as HumanPlayer.HumanPlayer;
				if (human != null)
				{
					human.RestrictToContext(HumanPlayer.HumanPlayer.EContext.AllInput);
					ai.TryDisable();
				}
			}
		}

		/// <summary>
		/// Returns the human whose avatar is farthest from the given avatar, skipping null entries
		/// and the excluded human. With humans at 3 and 8 units, the one at 8 wins. Since
		/// farthestId starts at 0, players[0] is returned when there is one human, when all others
		/// are excluded, or when every distance is zero.
		/// </summary>
		private MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam>	SelectFarthestHumanPlayer(IAvatar avatar, MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam> excludedHuman)
		{
			MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam>[]	players;
			int				id;
			int				farthestId;
			float			value;
			float			farthestValue;

			if (avatar == null)
				return null;
			players = avatar.Team.HumanPlayers;
			if (players == null || players.Length == 0)
				return null;
			farthestId = 0;
			value = 0.0f;
			farthestValue = 0.0f;
			// If the first human reports the avatar as already controlled, the search switches to
			// whichever human's Controllable is that avatar, which can be null.
			if (players[0] != null && players[0].IsAlreadyControlled(avatar))
				return (SelectHumanPlayer(avatar));
			if (players.Length > 1)
			{
				for (id = 0; id < players.Length ; ++id)
				{
					if (players[id] != null && players[id] != excludedHuman)
					{
						value = (avatar.Position - players[id].Controllable.Position).magnitude;
						if (value > farthestValue)
						{
							farthestValue = value;
							farthestId = id;
						}
					}
				}
			}
			return (players[farthestId]);
		}

		/// <summary>
		/// Returns the first human whose current avatar is exactly the given one, or null.
		/// </summary>
		private MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam>	SelectHumanPlayer(IAvatar avatar)
		{
			MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam>[]	players;

			players = avatar.Team.HumanPlayers;
			if (players == null || players.Length == 0)
				return (null);
			for (int n = 0; n < players.Length ; ++n)
			{
				if (players[n] != null && players[n].Controllable == avatar)
					return players[n];
			}
			return (null);
		}

		private MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam>	SelectHumanPlayerInTeam(ITeam team)
		{
			MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam>[]	players;

			players = team.HumanPlayers;
			if (players == null || players.Length == 0)
				return (null);
			for (int n = 0; n < players.Length ; ++n)
			{
				if (players[n] != null)
					return players[n];
			}
			return (null);
		}

		public void NotifyObserverAdded(Sports.Observation.IObjectObserver<AvatarActionEvent> objectObserver, Sports.Observation.AObservableObject<AvatarActionEvent> observableObject)
		{
		}
		public void NotifyObserverRemoved(Sports.Observation.IObjectObserver<AvatarActionEvent> objectObserver, Sports.Observation.AObservableObject<AvatarActionEvent> observableObject)
		{
		}
		/// <summary>
		/// The observable calls this when this rule subscribes; NotifyEventUnregisterNeeded removes
		/// the same handler.
		/// </summary>
		public void NotifyEventRegisterNeeded(Sports.Observation.AObservableObject<AvatarActionEvent> observableObject) 
		{
			observableObject.RegisterToEvent(this, ProceedControllerChange);
		}
		public void NotifyEventUnregisterNeeded(Sports.Observation.AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.UnregisterFromEvent(this, ProceedControllerChange);
		}
		/// <summary>
		/// Acts only while the rule is enabled and only on events marked End, so action starts
		/// change nothing.
		/// </summary>
		private void ProceedControllerChange(Sports.Observation.AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
		{
			if (Enabled == false)
				return;
			if (evt.m_Time != AvatarActionEvent.ETime.End)
				return;
			// Special skills whose parameter is Shoot or Pass are rewritten on the event itself so
			// the switch routes them like plain shots and passes; other parameters match no case
			// below.
			if (evt.m_Action == AvatarActionEvent.EValue.SpecialSkill)
			{
				switch (evt.m_SSParam)
				{
					case MelvoNia.Constants.Game.EAction.Shoot:
						{
							evt.m_Action = AvatarActionEvent.EValue.Shoot;
							break;
						}
					case MelvoNia.Constants.Game.EAction.Pass:
						{
							evt.m_Action = AvatarActionEvent.EValue.Pass;
							break;
						}
				}
			}
			switch (evt.m_Action)
			{
			case AvatarActionEvent.EValue.Shoot:
				ProceedShoot(evt.m_AvatarCaller);
				break;
			case AvatarActionEvent.EValue.Pass:
				// m_VectorParam2 is passed as the pass position and m_VectorParam1 as the ball
				// position.
				ProceedPass(evt.m_AvatarCaller, evt.m_AvatarParam, evt.m_FloatParam1, evt.m_VectorParam2, evt.m_VectorParam1, evt.m_PassType);
				break;
			case AvatarActionEvent.EValue.MissControlPass:
				ProceedMissControlPass(evt.m_AvatarCaller);
				break;
			case AvatarActionEvent.EValue.ControlBall:
				ProceedControlBall(evt.m_AvatarCaller);
				break;
			case AvatarActionEvent.EValue.FallOnContact:
				ProceedFallOnContact(evt.m_AvatarCaller);
				break;
			// Catch and drop use the event's parameter avatar, not its caller.
			case AvatarActionEvent.EValue.CatchBall:
				ProceedCatchBall(evt.m_AvatarParam);
				break;
			case AvatarActionEvent.EValue.DropBall:
				ProceedDropBall(evt.m_AvatarParam);
				break;
			case AvatarActionEvent.EValue.Vanish:
				ProceedVanish(evt.m_AvatarCaller);
				break;
			case AvatarActionEvent.EValue.Stun:
				ProceedStun(evt.m_AvatarCaller);
				break;
			}
		}
	}
}
