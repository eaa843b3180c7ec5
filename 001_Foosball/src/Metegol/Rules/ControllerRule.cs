/*
 * Decides, avatar by avatar, whether a human controller or the avatar's AI brain drives it, and
 * keeps that choice in step with both avatar actions and match phases. Avatar actions arrive
 * through the observer link set up in the constructor and reach ProceedControllerChange. Only
 * actions that have reached their End are passed on, each to one Proceed handler. Match-phase
 * events arrive through NotifierManager delegates registered in Initialize: they lock human input
 * and wake the AI at stoppages, put non-kicking humans on hold and reassign avatars after
 * placement, and open input again on restart. All players, teams, ball and holder state are read
 * from the shared DataTable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using JalbeVio;

using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;

using Metegol.Team;
using Metegol.Ai;
using Metegol.Avatar;
using Metegol.HumanPlayer;
using Metegol.Observation;

using Sports.Observation;

namespace Metegol.Rules
{
	using HumanPlayer = Metegol.HumanPlayer.HumanPlayer;
	using MelvoNia.HumanPlayer;

	public class ControllerRule : Ruler, IObjectObserver<AvatarActionEvent>
	{	
		/// <summary>
		/// Set in Initialize and used by Shutdown and by the vanish and stun handlers, so
		/// Initialize must run before any of them.
		/// </summary>
		private NotifierManager m_NotifierManager;	
		
		public ControllerRule(DataTable dataTable)
		: base(dataTable)
		{			
			// Registers this rule as an avatar-action observer on each avatar the table holds when
			// the rule is built.
			foreach(IAvatar avatar in m_DataTable.Avatars)
			{
				avatar.AddAvatarActionObserver(this);
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			m_NotifierManager = Singleton<NotifierManager>.Instance;
			//------ Stop All AI at each goal and Kickoff ---------------------//
			m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(RestrictPlayersActions), EEvent.KickOff);
			// At kickoff, a validated goal and a validated out-of-field, human input is set to
			// NoInput and every AI brain is enabled, so the AI drives all avatars until placement
			// is done.
			m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(ActivateAllAi), EEvent.KickOff);
			m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(RestrictPlayersActions), EEvent.Goal_Validated);
			m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(ActivateAllAi), EEvent.Goal_Validated);
			m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(RestrictPlayersActions), EEvent.OutOfField_Validated);
			m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(ActivateAllAi), EEvent.OutOfField_Validated);
			// Shutdown tests the same flag, so it must keep its value between Initialize and
			// Shutdown, or the foul delegates would be added without removal or removed without
			// being added.
			if(DebugComponent_Metegol.FoulActive)
			{
				m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(RestrictPlayersActions), EEvent.Foul_Validated);
				m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(ActivateAllAi), EEvent.Foul_Validated);
			}
			// Once placement ends, humans not on the ball holder wait in FreeKickWait and avatars
			// are reassigned around the ball; full input returns only on Action_Restarted.
			m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(RestrictPlayersActionsForFreeKick), EEvent.KickOff_PlacementDone);
			m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(RefreshPlayersSelections), EEvent.KickOff_PlacementDone);
			m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(RestrictPlayersActionsForFreeKick), EEvent.Action_PlacementDone);
			m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(RefreshPlayersSelections), EEvent.Action_PlacementDone);
			m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(RestrictPlayersActionsForFreeKick), EEvent.Action_PlacementDone);
			m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(UnrestrictPlayersActions), EEvent.Action_Restarted);
			// Hands control back to the human when the ball holder's AI finishes an action.
			m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(AiActionFinished), EEvent.Ai_ActionFinished);
		}

		public override void Shutdown()
		{
			base.Shutdown();
			// Each removal builds a new delegate from the same method and this instance, which C#
			// delegate equality treats as equal to the one registered in Initialize, so this list
			// must match that one entry for entry.
			m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(RestrictPlayersActions), EEvent.KickOff);
			m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(ActivateAllAi), EEvent.KickOff);
			m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(RestrictPlayersActions), EEvent.Goal_Validated);
			m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(ActivateAllAi), EEvent.Goal_Validated);
			m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(RestrictPlayersActions), EEvent.OutOfField_Validated);
			m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(ActivateAllAi), EEvent.OutOfField_Validated);
			if(DebugComponent_Metegol.FoulActive)
			{
				m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(RestrictPlayersActions), EEvent.Foul_Validated);
				m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(ActivateAllAi), EEvent.Foul_Validated);
			}
			m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(RestrictPlayersActionsForFreeKick), EEvent.KickOff_PlacementDone);
			m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(RefreshPlayersSelections), EEvent.KickOff_PlacementDone);
			m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(RestrictPlayersActionsForFreeKick), EEvent.Action_PlacementDone);
			m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(RefreshPlayersSelections), EEvent.Action_PlacementDone);
			m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(RestrictPlayersActionsForFreeKick), EEvent.Action_PlacementDone);
			m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(UnrestrictPlayersActions), EEvent.Action_Restarted);
			m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(AiActionFinished), EEvent.Ai_ActionFinished);
		}

		/// <summary>
		/// Nothing runs per frame; this rule acts only from the event callbacks below.
		/// </summary>
		public override void UpdateRule()
		{
		}

		public override void ApplyRule()
		{
		}

		#region Event Callbacks

		/// <summary>
		/// Receives the event's parameter avatar, not its caller. Goalkeeper brains (IsGoal) are
		/// skipped. If no human drives the catcher, the team's human farthest from it is moved onto
		/// it. Full input is granted only when TryDisable succeeds; otherwise the human keeps its
		/// current context while the AI stays on.
		/// </summary>
		private void ProceedCatchBall(IAvatar catcher)
		{
			AiAvatar aiNew = catcher.AiBrain;
			HumanPlayer hpNew = this.DataTable.GetHumanPlayer(catcher) as HumanPlayer;
			
			if(!aiNew.IsGoal)
			{
				// If no human players active on receiving avatar take farthest human player on the team and give it control of avatar
				if(hpNew == null)
				{
					// Returns null when the catcher's team has no humans, in which case the AI
					// alone keeps the avatar.
					hpNew = SelectFarthestHumanPlayer(catcher, null) as HumanPlayer;
					if(hpNew != null)
						hpNew.SetControllable(catcher);
				}
				
				// If there is a human player available to receive control of avatar, activate it
				if(hpNew!=null) 
				{
					hpNew.ActivateController(2);
					if(aiNew.TryDisable())
					{
						hpNew.RestrictToContext(HumanPlayer.EContext.AllInput);
					}
				}
			}
		}

		/// <summary>
		/// Only re-activates the controller at level 1; the AI state and input context are left as
		/// they are.
		/// </summary>
		private void ProceedDropBall(IAvatar dropper)
		{
			AiAvatar aiNew = dropper.AiBrain;
			HumanPlayer hpNew = this.DataTable.GetHumanPlayer(dropper) as HumanPlayer;
			
			if(!aiNew.IsGoal)
			{
				// If there is a human player available on the dropper activate it
				if(hpNew!=null)
					hpNew.ActivateController(1);
			}
		}

        private void ProceedFallOnContact(IAvatar faller)
		{
			AiAvatar aiNew = faller.AiBrain;
			HumanPlayer hpNew = this.DataTable.GetHumanPlayer(faller) as HumanPlayer;
			
			// The && order matters: TryDisable has side effects and runs only after the
			// goalkeeper, human and ball-holder checks have all passed.
			if(!aiNew.IsGoal && hpNew!=null && !hpNew.Controllable.HasTheBall() && aiNew.TryDisable()) 
            {
                hpNew.RestrictToContext(HumanPlayer.EContext.AllInput);
				hpNew.ActivateController(1);
            }
		}

		private void ProceedShoot(IAvatar shooter)
		{
			AiAvatar aiNew = shooter.AiBrain;
			HumanPlayer hpNew = this.DataTable.GetHumanPlayer(shooter) as HumanPlayer;
			
			// With a human on the shooter, its AI is turned off and full input given; with none,
			// the AI is switched on so the avatar keeps playing after the shot.
			if(!aiNew.IsGoal)
            {
                if(hpNew != null)
                {
					if (aiNew.TryDisable())
					{
						hpNew.RestrictToContext(HumanPlayer.EContext.AllInput);
					}
                }
                else
                {
                    aiNew.Enable = true;
                }
            }
		}

		/// <summary>
		/// The event's VectorParam2 arrives as passPosition and VectorParam1 as ballPosition, as
		/// wired in ProceedControllerChange.
		/// </summary>
		private void ProceedPass(IAvatar passOrigin, IAvatar passDestination, float passTime, Vector3 passPosition, Vector3 ballPosition, EPassType passType) 
		{
			if (passOrigin == null){
				JalbeVio.Logger.LogYellow("Error", "No pass Origin in Event");
				return;
			}

			// Variables Setup
			HumanPlayer hpOrg= this.DataTable.GetHumanPlayer(passOrigin) as HumanPlayer;
			AiAvatar aiOrg = passOrigin.AiBrain;

			HumanPlayer hpDst= null;
			AiAvatar aiDst= null;

			if(passDestination != null)
			{
				aiDst = passDestination.AiBrain;
			}
			// A goalkeeper receiver never gets a human here. The passer's human is excluded only
			// when the team has two or more humans. With one human, hpDst equals hpOrg, so control
			// follows the ball; with two, the other human takes the receiver.
			if(passDestination != null && !passDestination.IsGoalKeeper())
			{
				hpDst = SelectFarthestHumanPlayer(passDestination, hpOrg) as HumanPlayer;
			}

			// Passes with no receiver, passes to oneself and missed passes leave every controller
			// and brain unchanged.
			if(passDestination == null || passOrigin == passDestination || passType == EPassType.Missed)
			{
				return;
			}

			// Non Player Management
			if(!aiDst.IsGoal)
			{					
				// If the passer's human stays behind, that avatar's AI is turned off and the human
				// keeps full input. If the human moves to the receiver, or the passer had none,
				// the passer's AI is enabled. Example: with one human, hpOrg == hpDst, so the else
				// branch runs.
				if(hpOrg != null && hpOrg != hpDst)
				{
					if(aiOrg.TryDisable())
					{
						hpOrg.RestrictToContext(HumanPlayer.EContext.AllInput);
					}
				}
				else
				{
					aiOrg.Enable = true;
				}

				if(hpDst!=null) 
				{
					hpDst.SetControllable(passDestination);
					hpDst.ActivateController(2);
					// Input stays limited to ReceivePass until ProceedControlBall or
					// ProceedMissControlPass sets AllInput.
					hpDst.RestrictToContext(HumanPlayer.EContext.ReceivePass);
                }
			}

			// Destination Player Management
			// Missed pass and Human players events are managed by ball or event calls
			// We just remain to ai management
			if(passType == EPassType.Normal) 
			{
				aiDst.ReceivePass(passTime, passPosition, ballPosition, false);
			}
			else if (passType == EPassType.Center) 
			{
				aiDst.ReceiveCenter(passTime, passPosition, ballPosition, false);
			}
		}

		private void ProceedMissControlPass(IAvatar passReceiver)
		{
			AiAvatar aiNew = passReceiver.AiBrain;
			HumanPlayer hpNew = this.DataTable.GetHumanPlayer(passReceiver) as HumanPlayer;
			
			// StopReceivingPass always runs first and its result gates everything else; TryDisable
			// is reached only when all the earlier checks pass.
			if(aiNew.StopReceivingPass() && !aiNew.IsGoal && hpNew != null && !aiNew.AvatarControlled.HasTheBall() && aiNew.TryDisable()) 
            {
                hpNew.RestrictToContext(HumanPlayer.EContext.AllInput);
				hpNew.ActivateController(1);
			}
		}

		private void ProceedControlBall(IAvatar passReceiver)
		{
			bool bBallOnUs = passReceiver.HasTheBall();
			AiAvatar aiNew = passReceiver.AiBrain;
			HumanPlayer hpNew = this.DataTable.GetHumanPlayer(passReceiver) as HumanPlayer;
			
			// A receiver that ends control without the ball has its pending actions cancelled, and
			// gets controller level 1 below instead of 2.
			if(!bBallOnUs)
			{
				passReceiver.CancelAllActions();
			}
			
			if(aiNew.StopReceivingPass() && !aiNew.IsGoal && hpNew != null && aiNew.TryDisable())
            {
                hpNew.RestrictToContext(HumanPlayer.EContext.AllInput);
            	if(!bBallOnUs) hpNew.ActivateController(1);
				else hpNew.ActivateController(2);
            }
		}
		
		private void ProceedVanish(IAvatar vanished)
		{
			AiAvatar aiNew = vanished.AiBrain;
			HumanPlayer hpNew = this.DataTable.GetHumanPlayer(vanished) as HumanPlayer;
			
			// The ball is released through DropFromVanish, with the avatar as the only argument,
			// before the AI is reset, so the holder has already been dealt with when DefaultState
			// runs.
			if(this.DataTable.BallHolder == vanished) 
			{
				m_NotifierManager.SendEvent(EBallEvent.DropFromVanish, new object[1]{vanished});
			}
			
			// Reset Avatar behaviour
			aiNew.DefaultState();
			
			if(hpNew!=null && !aiNew.IsGoal)
			{
				hpNew.ActivateController(1);
				// evitar que se escape el que se ha reaparecido
				hpNew.ButtonA(true, true);				
			}
		}
		
		private void ProceedStun(IAvatar stunned)
		{
			AiAvatar aiNew = stunned.AiBrain;
			HumanPlayer hpNew = this.DataTable.GetHumanPlayer(stunned) as HumanPlayer;
			
			// Follows the same order as ProceedVanish: release the ball if held, reset the AI,
			// then re-activate the human at level 1 unless the avatar is a goalkeeper.
			if(this.DataTable.BallHolder == stunned) 
			{
				m_NotifierManager.SendEvent(EBallEvent.DropFromStun, new object[1]{stunned});
			}
			
			// Reset Avatar behaviour
			aiNew.DefaultState();
			
			if(hpNew!=null && !aiNew.IsGoal)
			{
				hpNew.ActivateController(1);
			}
		}

		/// <summary>
		/// Enables the brains in m_DataTable.AiAgents, those listed by Teams[1], and AiGoalKeeper;
		/// the event arguments are ignored.
		/// </summary>
		private void ActivateAllAi(object[] args)
		{
			foreach(AiAvatar team0Avatar in m_DataTable.AiAgents)
			{
				team0Avatar.Enable = true;
			}
			foreach(AiAvatar team1Avatar in m_DataTable.Teams[1].AiBrain.AvatarsAi)
			{
				team1Avatar.Enable = true;
			}
			m_DataTable.AiGoalKeeper.Enable = true;
		}

		/// <summary>
		/// Uses TryDisable, so any brain that refuses to turn off stays enabled.
		/// </summary>
		private void DeactivateAllAi(object[] args)
		{
			foreach(AiAvatar team0Avatar in m_DataTable.Teams[0].AiBrain.AvatarsAi)
			{
				team0Avatar.TryDisable();
			}
			foreach(AiAvatar team1Avatar in m_DataTable.Teams[1].AiBrain.AvatarsAi)
			{
				team1Avatar.TryDisable();
			}
			m_DataTable.AiGoalKeeper.TryDisable();
		}

		/// <summary>
		/// Only the human whose controllable is the current ball holder is put in the KickOff
		/// context; the other humans are not touched.
		/// </summary>
		private void RestrictBallHolderForKickoff(object[] args)
		{
			if(this.DataTable.Players != null)
			{
				foreach (MelvoNia.HumanPlayer.HumanPlayer<IAvatar,ITeam> player in this.DataTable.Players) 
				{
					HumanPlayer hpPlayer = player as HumanPlayer;
					if (hpPlayer != null && this.DataTable.BallHolder == hpPlayer.Controllable)
					{
						hpPlayer.RestrictToContext(HumanPlayer.EContext.KickOff);
					}
				}
			}
		}

		/// <summary>
		/// Same as RestrictBallHolderForKickoff, but the holder's human gets the FreeKick context.
		/// </summary>
		private void RestrictBallHolderForAction(object[] args)
		{
			if(this.DataTable.Players != null)
			{
				foreach (MelvoNia.HumanPlayer.HumanPlayer<IAvatar,ITeam> player in this.DataTable.Players) 
				{
					HumanPlayer hpPlayer = player as HumanPlayer;
					if (hpPlayer != null && this.DataTable.BallHolder == hpPlayer.Controllable)
					{
						hpPlayer.RestrictToContext(HumanPlayer.EContext.FreeKick);
					}
				}
			}
		}

		/// <summary>
		/// Every human except the ball holder's waits in FreeKickWait. Its avatar's AI stops going
		/// home and is disabled, so the avatar stays where placement left it.
		/// </summary>
		private void RestrictPlayersActionsForFreeKick(object[] args)
		{
			if(this.DataTable.Players != null)
			{
				foreach (MelvoNia.HumanPlayer.HumanPlayer<IAvatar,ITeam> player in this.DataTable.Players) 
				{
					HumanPlayer hpPlayer = player as HumanPlayer;
					if (hpPlayer != null && this.DataTable.BallHolder != hpPlayer.Controllable)
					{
						hpPlayer.RestrictToContext(HumanPlayer.EContext.FreeKickWait);
						if(hpPlayer.Controllable != null)
						{
							hpPlayer.Controllable.AiBrain.StopGoHome();
							hpPlayer.Controllable.AiBrain.TryDisable();
						}
					}
				}
			}
		}

		/// <summary>
		/// A null Players list makes this a no-op, as in the other Players loops here.
		/// </summary>
		private void RestrictPlayersActions(object[] args)
		{
			if(this.DataTable.Players != null)
			{
				foreach (MelvoNia.HumanPlayer.HumanPlayer<IAvatar,ITeam> player in this.DataTable.Players) 
				{
					HumanPlayer hpPlayer = player as HumanPlayer;
					if (hpPlayer != null)
					{
						hpPlayer.RestrictToContext(HumanPlayer.EContext.NoInput);
					}
				}
			}
		}

		/// <summary>
		/// Each controlled avatar's AI is also disabled, so the human, not the AI, moves it from
		/// the restart on.
		/// </summary>
		private void UnrestrictPlayersActions(object[] args)
		{
			if(this.DataTable.Players != null)
			{
				foreach (MelvoNia.HumanPlayer.HumanPlayer<IAvatar,ITeam> player in this.DataTable.Players) 
				{
					HumanPlayer hpPlayer = player as HumanPlayer;
					if (hpPlayer != null)
					{
						hpPlayer.RestrictToContext(HumanPlayer.EContext.AllInput);
						// Case when ball goes to other goalie at Action_Placement
						if(hpPlayer.Controllable != null) hpPlayer.Controllable.AiBrain.TryDisable();
					}
				}
			}
		}

		/// <summary>
		/// Gives each human the closest free avatar to the ball, in HumanPlayers order, removing
		/// each pick so no two humans share one. Example: two humans with candidates at distances 3
		/// and 5 get the avatar at 3 and the avatar at 5. There must be at least as many candidates
		/// as humans, or Values[0] throws.
		/// </summary>
		private void RefreshPlayersSelections(object[] args)
		{
			if(m_DataTable.BallHolder == null) return;
			
			Vector3 ballPosition = this.DataTable.Ball.Position;	
			SortedList<float, AiAvatar> aiAvatars;

			// Special case for Goalkeeper
			if(m_DataTable.BallHolder.IsGoalKeeper())
			{
				// When a goalkeeper holds the ball, both teams are reassigned the same way, with
				// no avatar excluded.
				for(int i=0; i<2; i++){
					if(m_DataTable.Teams[i].HumanPlayers != null && m_DataTable.Teams[i].HumanPlayers.Length > 0)
					{
						aiAvatars= m_DataTable.Teams[i].AiBrain.GetClosestAvatars(ballPosition, null);
						foreach(HumanPlayer player in m_DataTable.Teams[i].HumanPlayers)
						{
							player.SetControllable(aiAvatars.Values[0].AvatarControlled);
							aiAvatars.RemoveAt(0);
							player.ActivateController(1);
						}
					}
				}
			}
			else
			{
				// Teammates
				if(m_DataTable.BallHolder.Team.HumanPlayers != null && m_DataTable.BallHolder.Team.HumanPlayers.Length > 0)
				{
					// The holder's own brain is excluded from the candidates, and a human already
					// on the holder is skipped, so it keeps the ball.
					aiAvatars = m_DataTable.BallHolder.Team.AiBrain.GetClosestAvatars(ballPosition, m_DataTable.AiBallHolder);
					foreach(HumanPlayer teammatePlayer in m_DataTable.BallHolder.Team.HumanPlayers)
					{
						// Exclude BallHolder as he must be already controlled
						if(teammatePlayer.Controllable == m_DataTable.BallHolder) continue;
						
						teammatePlayer.SetControllable(aiAvatars.Values[0].AvatarControlled);
						aiAvatars.RemoveAt(0);
						teammatePlayer.ActivateController(1);
					}
				}
				
				// Opponents
				if(m_DataTable.BallHolder.Team.OpponentTeam.HumanPlayers != null && m_DataTable.BallHolder.Team.OpponentTeam.HumanPlayers.Length > 0)
				{
					aiAvatars = m_DataTable.BallHolder.Team.OpponentTeam.AiBrain.GetClosestAvatars(ballPosition, null);
					foreach(HumanPlayer opponentPlayer in m_DataTable.BallHolder.Team.OpponentTeam.HumanPlayers)
					{
						opponentPlayer.SetControllable(aiAvatars.Values[0].AvatarControlled);
						aiAvatars.RemoveAt(0);
						opponentPlayer.ActivateController(1);
					}
				}
			}
		}

		/// <summary>
		/// Acts only when args[0] is an unlocked AiAvatar that is the table's AI ball holder and
		/// has a human; that human gets full input and the AI is switched off.
		/// </summary>
		private void AiActionFinished(object[] args)
		{
			AiAvatar avatar = args[0] as AiAvatar;

			// If the controllable has finished but the control has not changed it must be restricted
			if(avatar != null && !avatar.Locked && avatar == this.DataTable.AiBallHolder)
			{
				HumanPlayer player = this.DataTable.GetHumanPlayer(avatar.AvatarControlled) as HumanPlayer;
				if(player != null)
				{
					player.RestrictToContext(HumanPlayer.EContext.AllInput);
					avatar.TryDisable();
				}
			}
		}
		
		#endregion

		#region Helpers
        /// <summary>
        /// If humanPlayers[0] reports the avatar as already controlled, its owner is looked up
        /// through SelectHumanPlayer, which may return null. Otherwise, with two or more humans,
        /// the one whose avatar is farthest away wins, ignoring null entries and excludedHuman.
        /// Example: A at 4 and B at 9 gives B; excluding B gives A. A lone human, or a loop that
        /// finds no distance above 0, returns index 0.
        /// </summary>
        private HumanPlayer<IAvatar,ITeam> SelectFarthestHumanPlayer(IAvatar avatar, HumanPlayer<IAvatar,ITeam> excludedHuman)
        {
            if(avatar == null) return null;
			
			// Get avatar's team
			HumanPlayer<IAvatar,ITeam>[] humanPlayers = avatar.Team.HumanPlayers;
			if(humanPlayers == null || humanPlayers.Length == 0) return null;

			int iHighValIndex = 0;
			float fDist;
            float fHighValue = 0;

			// If the avatar is already controlled, return the player controlling it
			if(humanPlayers[0] != null && humanPlayers[0].IsAlreadyControlled(avatar)){
				return SelectHumanPlayer(avatar);
			}

			// If there are more human players (Calculate farthest)
			if(humanPlayers.Length > 1)
			{
				for(int i = 0; i < humanPlayers.Length; i++)
				{
					if(humanPlayers[i] != null && humanPlayers[i] != excludedHuman)
					{
						fDist = (avatar.Position - humanPlayers[i].Controllable.Position).magnitude;
						if(fDist > fHighValue)
						{
							fHighValue = fDist;
							iHighValIndex = i;
						}
					}
				}
			}
			
			// Return selected
			return humanPlayers[iHighValIndex];
        }

        /// <summary>
        /// Returns the first human on the avatar's team whose Controllable is this avatar, or null.
        /// </summary>
        private HumanPlayer<IAvatar,ITeam> SelectHumanPlayer(IAvatar avatar)
        {			
			// Get avatar's team
			HumanPlayer<IAvatar,ITeam>[] humanPlayers = avatar.Team.HumanPlayers;
			if(humanPlayers == null || humanPlayers.Length == 0) return null;
			
			for(int i = 0; i < humanPlayers.Length; i++)
			{
				// In any case the selected avatar must be controllable by one of the players
				if(humanPlayers[i] != null && humanPlayers[i].Controllable == avatar)
				{
					return humanPlayers[i];
				}
			}
			
			// Return null if not found
			return null;
        }
		
		/// <summary>
		/// Returns the first non-null human on the team, or null if the array is null, empty or all
		/// null.
		/// </summary>
		private HumanPlayer<IAvatar,ITeam> SelectHumanPlayerInTeam(ITeam team)
        {
			// Get Team's Human Players
			HumanPlayer<IAvatar,ITeam>[] humanPlayers = team.HumanPlayers;
			if(humanPlayers == null || humanPlayers.Length == 0) return null;
			
			for(int i = 0; i < humanPlayers.Length; i++)
			{
				if(humanPlayers[i] != null)
				{
					return humanPlayers[i];
				}
			}
			
			// Return null if not found
			return null;
        }
		#endregion

		#region Methods
		/// <summary>
		/// Adding and removing observers needs no action from this rule.
		/// </summary>
		public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver,
											 AObservableObject<AvatarActionEvent> observableObject)
		{
		}

		public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver,
											 AObservableObject<AvatarActionEvent> observableObject)
		{
		}

		/// <summary>
		/// This is where ProceedControllerChange is attached to an avatar's action events; the
		/// unregister below must pass the same handler.
		/// </summary>
		public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.RegisterToEvent(this, ProceedControllerChange);
		}
		
		public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.UnregisterFromEvent(this,  ProceedControllerChange);
		}
		
		private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner,
													  AvatarActionEvent evt)
		{
			// Ignored while the rule is disabled, and for any stage of an action other than End.
			if(Enabled == false) return;
			if(evt.m_Time != AvatarActionEvent.ETime.End) return;

			// Special skills that are a shoot or a pass are rewritten to that action so the same
			// handlers deal with them; other skill parameters match no case below and are dropped.
			if(evt.m_Action == AvatarActionEvent.EValue.SpecialSkill)
			{
				switch(evt.m_SSParam)
				{
				case EAction.Shoot:
					evt.m_Action = AvatarActionEvent.EValue.Shoot;
					break;
				case EAction.Pass:
					evt.m_Action = AvatarActionEvent.EValue.Pass;
					break;
				}
			}
			
			switch(evt.m_Action)
			{
			case AvatarActionEvent.EValue.Shoot:
				ProceedShoot(evt.m_AvatarCaller);
				break;
			case AvatarActionEvent.EValue.Pass:
				ProceedPass(evt.m_AvatarCaller,  evt.m_AvatarParam,  evt.m_FloatParam1,  evt.m_VectorParam2,  evt.m_VectorParam1, evt.m_PassType); 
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
            // Catch and drop pass the event's parameter avatar to their handlers, while every
            // other case passes the caller.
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
		#endregion
    }
}
