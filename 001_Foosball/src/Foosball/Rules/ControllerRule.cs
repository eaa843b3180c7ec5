/*
 * Keeps human controllers and AI brains in step as control of the ball changes. The constructor
 * subscribes to every avatar's action events. ProceedControllerChange receives each finished
 * action and routes it to a Proceed method. That method decides whether the avatar's human player
 * gets input, which light is shown, and whether the avatar's AI is enabled or disabled. Initialize
 * hooks match-phase events on the NotifierManager singleton to handlers that lock or reopen every
 * human's input context and reassign avatars around the ball; Shutdown unregisters the same pairs,
 * so it needs Initialize to have run first.
 */
using System;
using System.Collections.Generic;
using Foosball.Ai;
using Foosball.HumanPlayer;
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;
using UnityEngine;
using JalbeVio;
using Foosball.Avatar;
using Foosball.Team;
using Foosball.Field;
using Foosball.Ball;
using Sports.Observation;
using Foosball.Observation;

namespace Foosball.Rules
{
    /// <summary>
    /// UpdateRule and ApplyRule do nothing here; all work happens in the notifier handlers and the
    /// avatar action callback.
    /// </summary>
    public class ControllerRule : Ruler, IObjectObserver<AvatarActionEvent>
    {

        /// <summary>
        /// Assigned in Initialize and null before it, so Shutdown and the handlers that send events
        /// depend on Initialize having run.
        /// </summary>
        private NotifierManager m_NotifierManager;

        public ControllerRule(DataTable dataTable) : base(dataTable) {

            // Only avatars present in the DataTable at construction are observed; this rule is
            // registered as their action observer.
            foreach (IAvatar avatar in m_DataTable.Avatars)
				avatar.AddAvatarActionObserver(this);
        }

        public override void Initialize() {
            base.Initialize();
            m_NotifierManager = Singleton<NotifierManager>.Instance;
            // Kick-off and every validated stoppage (goal, out of field, foul) lock all humans to
            // NoInput and re-enable every AI brain.
            m_NotifierManager.RegisterDelegate(RestrictPlayersActions, EEvent.KickOff);
            m_NotifierManager.RegisterDelegate(ActivateAllAi, EEvent.KickOff);

            m_NotifierManager.RegisterDelegate(RestrictPlayersActions, EEvent.Goal_Validated);
            m_NotifierManager.RegisterDelegate(ActivateAllAi, EEvent.Goal_Validated);
            m_NotifierManager.RegisterDelegate(RestrictPlayersActions, EEvent.OutOfField_Validated);
            m_NotifierManager.RegisterDelegate(ActivateAllAi, EEvent.OutOfField_Validated);
            m_NotifierManager.RegisterDelegate(RestrictPlayersActions, EEvent.Foul_Validated);
            m_NotifierManager.RegisterDelegate(ActivateAllAi, EEvent.Foul_Validated);


            // After kick-off placement, the ball holder's human gets the KickOff context, then
            // humans are reassigned to avatars near the ball.
            m_NotifierManager.RegisterDelegate(RestrictBallHolderForKickoff, EEvent.KickOff_PlacementDone);
            m_NotifierManager.RegisterDelegate(RefreshPlayersSelections, EEvent.KickOff_PlacementDone);

            // For other restarts, the holder's human gets FreeKick, selections are refreshed, and
            // every other human is set to FreeKickWait with its avatar's AI asked to disable.
            m_NotifierManager.RegisterDelegate(RestrictBallHolderForAction, EEvent.Action_PlacementDone);
            m_NotifierManager.RegisterDelegate(RefreshPlayersSelections, EEvent.Action_PlacementDone);
            m_NotifierManager.RegisterDelegate(RestrictPlayersActionsForFreeKick, EEvent.Action_PlacementDone);

            // Action_Restarted is the only event here that reopens AllInput for every human.
            m_NotifierManager.RegisterDelegate(UnrestrictPlayersActions, EEvent.Action_Restarted);

            // An AI finishing an action while it is the ball holder hands control back to that
            // holder's human.
            m_NotifierManager.RegisterDelegate(AiActionFinished, EEvent.Ai_ActionFinished);
        }

        public override void Shutdown() {
            base.Shutdown();
            // Each call mirrors one in Initialize with the same method and event; a registration
            // added there without its twin here stays hooked after shutdown.
            m_NotifierManager.UnregisterDelegate(RestrictPlayersActions, EEvent.KickOff);
            m_NotifierManager.UnregisterDelegate(ActivateAllAi, EEvent.KickOff);

            m_NotifierManager.UnregisterDelegate(RestrictPlayersActions, EEvent.Goal_Validated);
            m_NotifierManager.UnregisterDelegate(ActivateAllAi, EEvent.Goal_Validated);
            m_NotifierManager.UnregisterDelegate(RestrictPlayersActions, EEvent.OutOfField_Validated);
            m_NotifierManager.UnregisterDelegate(ActivateAllAi, EEvent.OutOfField_Validated);
            m_NotifierManager.UnregisterDelegate(RestrictPlayersActions, EEvent.Foul_Validated);
            m_NotifierManager.UnregisterDelegate(ActivateAllAi, EEvent.Foul_Validated);


            m_NotifierManager.UnregisterDelegate(RestrictBallHolderForKickoff, EEvent.KickOff_PlacementDone);
            m_NotifierManager.UnregisterDelegate(RefreshPlayersSelections, EEvent.KickOff_PlacementDone);

            m_NotifierManager.UnregisterDelegate(RestrictBallHolderForAction, EEvent.Action_PlacementDone);
            m_NotifierManager.UnregisterDelegate(RefreshPlayersSelections, EEvent.Action_PlacementDone);
            m_NotifierManager.UnregisterDelegate(RestrictPlayersActionsForFreeKick, EEvent.Action_PlacementDone);

            m_NotifierManager.UnregisterDelegate(UnrestrictPlayersActions, EEvent.Action_Restarted);

            m_NotifierManager.UnregisterDelegate(AiActionFinished, EEvent.Ai_ActionFinished);
        }

        public override void UpdateRule() {
        }

        public override void ApplyRule() {
        }

        #region Proceed Event Methods

        /// <summary>
        /// Gives the catching avatar to a human when possible. Avatars whose AI reports IsGoal are
        /// left as they are.
        /// </summary>
        private void ProceedCatchBall(IAvatar catcher) {
            AiAvatar aiControlled = catcher.AiBrain;
            HumanPlayer.HumanPlayer playerControlled = DataTable.GetHumanPlayer(catcher) as HumanPlayer.HumanPlayer;

            if(!aiControlled.IsGoal) {
                if(playerControlled == null) {
                    // No human drives the catcher yet, so the team's farthest human (see
                    // SelectFarthestHumanPlayer) is moved onto it; this stays null when the team
                    // has no humans.
                    playerControlled = SelectFarthestHumanPlayer(catcher, null) as HumanPlayer.HumanPlayer;
                    if(playerControlled != null) {
                        playerControlled.SetControllable(catcher);
                    }
                }
			    if(playerControlled != null) {
			        playerControlled.ActivateController(HumanPlayer.HumanPlayer.ELightOn.Avatar);
			        // Input opens only if the AI actually lets go; if TryDisable refuses, the
			        // human gets the Avatar light but keeps its previous context.
			        if(aiControlled.TryDisable()) {
				        playerControlled.RestrictToContext(HumanPlayer.HumanPlayer.EContext.AllInput);
			        }
			    }
            }
        }

        /// <summary>
        /// Dropping the ball switches the light to Player; the AI state and input context are not
        /// changed.
        /// </summary>
        private void ProceedDropBall(IAvatar dropper) {
            AiAvatar aiControlled = dropper.AiBrain;
            HumanPlayer.HumanPlayer playerControlled = DataTable.GetHumanPlayer(dropper) as HumanPlayer.HumanPlayer;

			if(!aiControlled.IsGoal && playerControlled != null) {
				playerControlled.ActivateController(HumanPlayer.HumanPlayer.ELightOn.Player);
			}
        }

        private void ProceedFallOnContact(IAvatar faller) {
            AiAvatar aiControlled = faller.AiBrain;
            HumanPlayer.HumanPlayer playerControlled = DataTable.GetHumanPlayer(faller) as HumanPlayer.HumanPlayer;

            // A fall hands control back only when the human's current avatar is not carrying the
            // ball.
            if(!aiControlled.IsGoal && playerControlled != null && !playerControlled.Controllable.HasTheBall()) {
				if(aiControlled.TryDisable()) {
					playerControlled.RestrictToContext(HumanPlayer.HumanPlayer.EContext.AllInput);
					playerControlled.ActivateController(HumanPlayer.HumanPlayer.ELightOn.Player);
				}
			}
        }

        /// <summary>
        /// After a shot, a human-driven shooter gets full input once its AI releases. A shooter no
        /// human drives has its AI forced on.
        /// </summary>
        private void ProceedShoot(IAvatar shooter) {
            AiAvatar aiControlled = shooter.AiBrain;
            HumanPlayer.HumanPlayer playerControlled = DataTable.GetHumanPlayer(shooter) as HumanPlayer.HumanPlayer;

            if(!aiControlled.IsGoal) {
                if(playerControlled != null) {
                    if(aiControlled.TryDisable()) {
                        playerControlled.RestrictToContext(HumanPlayer.HumanPlayer.EContext.AllInput);
                    }
                } else {
                    aiControlled.Enable = true;
                }
            }
        }
        /// <summary>
        /// Moves human control along a pass and tells the receiver's AI to expect the ball. The
        /// destination human comes from SelectFarthestHumanPlayer with the origin's human excluded.
        /// With one human on the team, that human is still returned, so it follows the ball from
        /// passer to receiver.
        /// </summary>
        private void ProceedPass(IAvatar passOrigin, IAvatar passDestination, float passTime, Vector3 passPosition, Vector3 ballPosition, EPassType passType) {

            if(passOrigin == null) {
                JalbeVio.Logger.LogYellow("Error", "No pass Origin in Event");
                return;
            }

            HumanPlayer.HumanPlayer controllerOrigin = DataTable.GetHumanPlayer(passOrigin) as HumanPlayer.HumanPlayer;
            AiAvatar aiControlledOrigin = passOrigin.AiBrain;

            HumanPlayer.HumanPlayer controllerDestination = null;
            AiAvatar aiControlledDestination = null;
			if(passDestination != null) {
				controllerDestination = SelectFarthestHumanPlayer(passDestination, controllerOrigin) as HumanPlayer.HumanPlayer;
				aiControlledDestination = passDestination.AiBrain;
			}

            // Covers no target, a self-pass and a missed pass: no control change and no receive
            // call. It also keeps the receiver's AiBrain from being dereferenced when it is null.
            if(passDestination == null || passOrigin == passDestination || passType == EPassType.Missed) {
                return;
            }

			if(!aiControlledDestination.IsGoal) {
                // If a different human takes the receiver, the passer's own human keeps the passer
                // with full input. If the same human moves, or none drives the passer, the passer
                // is left to its AI.
                if(controllerOrigin != null && controllerOrigin != controllerDestination) {
                   if(aiControlledOrigin.TryDisable()) {
                       controllerOrigin.RestrictToContext(HumanPlayer.HumanPlayer.EContext.AllInput);
                    }
                } else {
                   aiControlledOrigin.Enable = true;
                }

				// The receiver's human is held in ReceivePass; ProceedControlBall and
				// ProceedMissControlPass later open AllInput when the reception ends.
				if(controllerDestination != null) {
					controllerDestination.SetControllable(passDestination);
					controllerDestination.ActivateController(HumanPlayer.HumanPlayer.ELightOn.Avatar);
					controllerDestination.RestrictToContext(HumanPlayer.HumanPlayer.EContext.ReceivePass);
				}
			}


            // Runs even for IsGoal receivers. Normal and Center passes differ only in the receive
            // method called; any other pass type gets no receive call.
            if(passType == EPassType.Normal) {
                aiControlledDestination.ReceivePass(passTime, passPosition, ballPosition, false);
            } else if(passType == EPassType.Center) {
                aiControlledDestination.ReceiveCenter(passTime, passPosition, ballPosition, false);
            }
        }

        private void ProceedMissControlPass(IAvatar passReceiver) {
            AiAvatar aiControlled = passReceiver.AiBrain;
            HumanPlayer.HumanPlayer playerControlled = DataTable.GetHumanPlayer(passReceiver) as HumanPlayer.HumanPlayer;

	        // StopReceivingPass comes first in the condition, so it always runs; the remaining
	        // checks apply only when it returns true.
	        if(aiControlled.StopReceivingPass() && !aiControlled.IsGoal  && playerControlled != null && ! aiControlled.AvatarControlled.HasTheBall()) {
                if(aiControlled.TryDisable()) {
                    playerControlled.RestrictToContext(HumanPlayer.HumanPlayer.EContext.AllInput);
                    playerControlled.ActivateController(HumanPlayer.HumanPlayer.ELightOn.Player);
                }
            }
        }

        private void ProceedControlBall(IAvatar passReceiver) {
	        // Possession is read before StopReceivingPass; a receiver that did not get the ball
	        // has its pending actions cancelled.
	        bool ball = passReceiver.HasTheBall();

            AiAvatar aiControlled = passReceiver.AiBrain;
            HumanPlayer.HumanPlayer playerControlled = DataTable.GetHumanPlayer(passReceiver) as HumanPlayer.HumanPlayer;

			if(!ball) {
				passReceiver.CancelAllActions();
			}
			if(aiControlled.StopReceivingPass() && !aiControlled.IsGoal && playerControlled != null) {
                if(aiControlled.TryDisable()) {
                    playerControlled.RestrictToContext(HumanPlayer.HumanPlayer.EContext.AllInput);
                    // Read again: at a kick-off, stopping the reception hands the receiver the ball.
                    if(!passReceiver.HasTheBall()) {
				        playerControlled.ActivateController(HumanPlayer.HumanPlayer.ELightOn.Player);
			        } else {
				        playerControlled.ActivateController(HumanPlayer.HumanPlayer.ELightOn.Avatar);
			        }

                }
            }
        }

        private void ProceedVanish(IAvatar vanished) {
            AiAvatar aiControlled = vanished.AiBrain;
            HumanPlayer.HumanPlayer playerControlled = DataTable.GetHumanPlayer(vanished) as HumanPlayer.HumanPlayer;

            // If the vanished avatar held the ball, the drop event is sent with it as the argument
            // before its AI is reset to DefaultState.
            if(DataTable.BallHolder == vanished) {
                m_NotifierManager.SendEvent(EBallEvent.DropFromVanish, new object[]{vanished});
            }
            aiControlled.DefaultState();

            if(playerControlled != null && !aiControlled.IsGoal) {
                playerControlled.ActivateController(HumanPlayer.HumanPlayer.ELightOn.Player);
                // After the light switches to Player, ButtonA is sent with both flags true.
                playerControlled.ButtonA(true, true);
            }
        }

        private void ProceedStun(IAvatar stunned) {
            AiAvatar aiControlled = stunned.AiBrain;
            HumanPlayer.HumanPlayer playerControlled = DataTable.GetHumanPlayer(stunned) as HumanPlayer.HumanPlayer;

            // Same order as ProceedVanish: the drop event goes out before the AI reset, and the
            // human only gets the Player light.
            if(DataTable.BallHolder == stunned) {
                m_NotifierManager.SendEvent(EBallEvent.DropFromStun, new object[]{stunned});
            }
            aiControlled.DefaultState();

            if(playerControlled != null && !aiControlled.IsGoal) {
                playerControlled.ActivateController(HumanPlayer.HumanPlayer.ELightOn.Player);
            }
        }
		/// <summary>
		/// Indexes Teams[0] and Teams[1] directly, so the DataTable must hold at least two teams.
		/// Enable is set on every AI brain, goalkeepers included, and args is ignored.
		/// </summary>
		private void ActivateAllAi(object[] args) {
			foreach (AiAvatar aiAvatar in m_DataTable.Teams[0].AiBrain.AvatarsAi) {
				aiAvatar.Enable = true;
			}
			foreach (AiAvatar aiAvatar in m_DataTable.Teams[1].AiBrain.AvatarsAi) {
				aiAvatar.Enable = true;
			}
		}


		private void DeactivateAllAi(object[] args) {
			foreach (AiAvatar aiAvatar in m_DataTable.Teams[0].AiBrain.AvatarsAi) {
				aiAvatar.TryDisable();
			}
			foreach (AiAvatar aiAvatar in m_DataTable.Teams[1].AiBrain.AvatarsAi) {
				aiAvatar.TryDisable();
			}
		}

        #endregion

        #region Events Methods
        /// <summary>
        /// Only entries of the Foosball HumanPlayer subtype are touched. The one whose Controllable
        /// is the ball holder is set to KickOff, and the others are left unchanged.
        /// </summary>
        private void RestrictBallHolderForKickoff(object[] args) {
            if(DataTable.Players != null) {
                foreach (MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam> player in DataTable.Players) {
                    if(player is HumanPlayer.HumanPlayer) {
                        HumanPlayer.HumanPlayer playerControlled = player as HumanPlayer.HumanPlayer;
                        if(DataTable.BallHolder == playerControlled.Controllable) {
                            playerControlled.RestrictToContext(HumanPlayer.HumanPlayer.EContext.KickOff);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same loop as RestrictBallHolderForKickoff, but the ball holder's human gets the FreeKick
        /// context.
        /// </summary>
        private void RestrictBallHolderForAction(object[] args) {
            if(DataTable.Players != null) {
                foreach (MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam> player in DataTable.Players) {
                    if(player is HumanPlayer.HumanPlayer) {
                        HumanPlayer.HumanPlayer playerControlled = player as HumanPlayer.HumanPlayer;
                        if(DataTable.BallHolder == playerControlled.Controllable) {
                            playerControlled.RestrictToContext(HumanPlayer.HumanPlayer.EContext.FreeKick);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Every human not driving the ball holder waits in FreeKickWait. Its avatar's AI has
        /// go-home stopped and is asked to disable, and TryDisable may leave it running.
        /// </summary>
        private void RestrictPlayersActionsForFreeKick(object[] args) {
            if(DataTable.Players != null) {
                foreach (MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam> player in DataTable.Players) {
                    if(player is HumanPlayer.HumanPlayer) {
                        HumanPlayer.HumanPlayer playerControlled = player as HumanPlayer.HumanPlayer;
                        if(DataTable.BallHolder != playerControlled.Controllable) {
                            playerControlled.RestrictToContext(HumanPlayer.HumanPlayer.EContext.FreeKickWait);
                            if(playerControlled.Controllable != null) {
                                playerControlled.Controllable.AiBrain.StopGoHome();
                                playerControlled.Controllable.AiBrain.TryDisable();
                            }
                        }
                    }
                }
            }
        }

       /// <summary>
       /// Locks every Foosball human to NoInput. AI state is not touched here; ActivateAllAi runs
       /// on the same events.
       /// </summary>
       private void RestrictPlayersActions(object[] args) {
            if(DataTable.Players != null) {
                foreach (MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam> player in DataTable.Players) {
                    if(player is HumanPlayer.HumanPlayer) {
                        HumanPlayer.HumanPlayer playerControlled = player as HumanPlayer.HumanPlayer;
                        playerControlled.RestrictToContext(HumanPlayer.HumanPlayer.EContext.NoInput);
                    }
                }
            }
        }

        /// <summary>
        /// Opens AllInput to every human and tries to take each one's current avatar back from its
        /// AI.
        /// </summary>
        private void UnrestrictPlayersActions(object[] args) {
            if(DataTable.Players != null) {
                foreach (MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam> player in DataTable.Players) {
                    if(player is HumanPlayer.HumanPlayer) {
                        HumanPlayer.HumanPlayer playerControlled = player as HumanPlayer.HumanPlayer;
                        playerControlled.RestrictToContext(HumanPlayer.HumanPlayer.EContext.AllInput);
                        if(playerControlled.Controllable != null) {
                            playerControlled.Controllable.AiBrain.TryDisable();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reassigns humans on both teams to the avatars first in the ball-distance lists; it does
        /// nothing while no one holds the ball.
        /// </summary>
        private void RefreshPlayersSelections(object[] args) {
            if(m_DataTable.BallHolder == null) {
                return;
            }
            Vector3 ballPosition = DataTable.Ball.Position;
            SortedList<float, AiAvatar> closestAvatars;
            // Holder's team: every human not already driving the holder takes the first remaining
            // avatar, with AiBallHolder passed to GetClosestAvatars. RemoveAt(0) after each pick
            // keeps two humans from sharing one avatar. Example: with list [A at 2.0, B at 5.0]
            // and one human on the holder, the other human gets A. The list must hold at least as
            // many entries as humans assigned, or Values[0] throws.
            if(m_DataTable.BallHolder.Team.HumanPlayers != null && m_DataTable.BallHolder.Team.HumanPlayers.Length > 0) {
                closestAvatars = m_DataTable.BallHolder.Team.AiBrain.GetClosestAvatars(ballPosition, m_DataTable.AiBallHolder);

                foreach (HumanPlayer.HumanPlayer player in m_DataTable.BallHolder.Team.HumanPlayers) {
                    if(player.Controllable == m_DataTable.BallHolder) continue;
                    player.SetControllable(closestAvatars.Values[0].AvatarControlled);
                    closestAvatars.RemoveAt(0);
					player.ActivateController(HumanPlayer.HumanPlayer.ELightOn.Player);
                }
            }

            // Opposing team: every human is reassigned with no exclusion, each taking the next
            // first-listed avatar even if it was already driving another.
            if(m_DataTable.BallHolder.Team.OpponentTeam.HumanPlayers != null && m_DataTable.BallHolder.Team.OpponentTeam.HumanPlayers.Length > 0) {
                closestAvatars = m_DataTable.BallHolder.Team.OpponentTeam.AiBrain.GetClosestAvatars(ballPosition, null);

                foreach (HumanPlayer.HumanPlayer opponentPlayer in m_DataTable.BallHolder.Team.OpponentTeam.HumanPlayers) {
                    opponentPlayer.SetControllable(closestAvatars.Values[0].AvatarControlled);
                    closestAvatars.RemoveAt(0);

					opponentPlayer.ActivateController(HumanPlayer.HumanPlayer.ELightOn.Player);
                }

            }
        }
        /// <summary>
        /// Only an unlocked AiAvatar in args[0] counts; anything else is ignored. Control returns
        /// to a human only when the finishing AI is the ball holder's.
        /// </summary>
        private void AiActionFinished(object[] args) {
            AiAvatar aiControlled = args[0] as AiAvatar;
            if(aiControlled == null || aiControlled.Locked) {
                return;
            }
            if(aiControlled == DataTable.AiBallHolder) {
                HumanPlayer.HumanPlayer playerControlled = DataTable.GetHumanPlayer(aiControlled.AvatarControlled) as HumanPlayer.HumanPlayer;
                if(playerControlled != null) {
                    playerControlled.RestrictToContext(HumanPlayer.HumanPlayer.EContext.AllInput);
                    aiControlled.TryDisable();
                }
            }
        }
        #endregion

        #region Select methods
        /// <summary>
        /// Picks the team's human whose current avatar is farthest from the given avatar, skipping
        /// excludedHuman. Returns null for a null avatar or a team without humans.
        /// </summary>
        private MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam> SelectFarthestHumanPlayer(IAvatar avatar, MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam> excludedHuman) {
            if(avatar == null) {
                return null;
            }
            MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam>[] humanPlayers = avatar.Team.HumanPlayers;
            if(humanPlayers == null || humanPlayers.Length <= 0) {
                return null;
            }

            int farthestIndex = 0;
            float distance = 0;
            float maxDist = 0;



            // Shortcut when IsAlreadyControlled on the first human returns true: return whichever
            // human's Controllable is this avatar, or null if none.
            if(humanPlayers[0] != null && humanPlayers[0].IsAlreadyControlled(avatar)) {
                    return SelectHumanPlayer(avatar);
            }
            // With one human, the loop is skipped and index 0 is returned even if it is
            // excludedHuman. With several, ties and zero distances keep the earlier index.
            // Example: humans 3 and 8 units away give index 1.
            if(humanPlayers.Length > 1) {
                for(int i = 0 ; i < humanPlayers.Length ; ++i) {
                    if(humanPlayers[i] != null && humanPlayers[i] != excludedHuman) {
                        distance = (avatar.Position - humanPlayers[i].Controllable.Position).magnitude;

                        if(distance > maxDist) {
                            maxDist = distance;
                            farthestIndex = i;
                        }
                    }
                }
            }

            return humanPlayers[farthestIndex];
        }

        /// <summary>
        /// Linear search for the human whose Controllable is the avatar; it returns null when the
        /// team has no humans or none matches.
        /// </summary>
        private MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam> SelectHumanPlayer(IAvatar avatar) {
            MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam>[] humanPlayers = avatar.Team.HumanPlayers;
            if(humanPlayers == null || humanPlayers.Length <= 0) {
                return null;
            }

            for(int i = 0 ; i < humanPlayers.Length ; ++i) {
                if(humanPlayers[i] != null && humanPlayers[i].Controllable == avatar) {
                    return humanPlayers[i];
                }
            }

            return null;
        }

        private MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam> SelectHumanPlayerInTeam(ITeam team) {
            MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam>[] humanPlayers = team.HumanPlayers;
            if(humanPlayers == null || humanPlayers.Length <= 0) {
                return null;
            }

            for(int i = 0 ; i < humanPlayers.Length ; ++i) {
                if(humanPlayers[i] != null) {
                    return humanPlayers[i];
                }
            }

            return null;
        }
        #endregion

        #region IObserver implementation
		/// <summary>
		/// Adding or removing an observer needs no action here.
		/// </summary>
		public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject) {
        }
		public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject) {
	     }
	    /// <summary>
	    /// Binds ProceedControllerChange when the observable asks; the unregister call below must
	    /// pass the same method.
	    /// </summary>
	    public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject) {
            observableObject.RegisterToEvent(this, ProceedControllerChange);
	    }
	    public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject) {
            observableObject.UnregisterFromEvent(this, ProceedControllerChange);
		}
		#endregion

		#region Event Proceding
		/// <summary>
		/// Acts only while the rule is Enabled and only on the End phase of an action.
		/// </summary>
		private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt) {
            if(!Enabled) return;

            if(evt.m_Time != AvatarActionEvent.ETime.End) return;

		    // Special skills become Shoot or Pass according to m_SSParam, so they get the same
		    // controller handling; any other special skill stays SpecialSkill and matches no case
		    // below. m_Action is overwritten on the event itself.
		    if(evt.m_Action == AvatarActionEvent.EValue.SpecialSkill) {
				switch (evt.m_SSParam) {
			        case EAction.Shoot:
                        evt.m_Action = AvatarActionEvent.EValue.Shoot;
                        break;
                    case EAction.Pass:
                        evt.m_Action = AvatarActionEvent.EValue.Pass;
                        break;
                }
	        }

		    switch (evt.m_Action) {
			    case AvatarActionEvent.EValue.Shoot:
                    ProceedShoot(evt.m_AvatarCaller);
				    break;

			    case AvatarActionEvent.EValue.Pass:
                    // The vector arguments cross over: m_VectorParam2 is the pass position and
                    // m_VectorParam1 the ball position.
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
			    case AvatarActionEvent.EValue.CatchBall:
                    ProceedCatchBall(evt.m_AvatarParam);	// The caller is the goal.
				    break;
			    case AvatarActionEvent.EValue.DropBall:
                    ProceedDropBall(evt.m_AvatarParam);	// The caller is the goal.
				    break;
			    case AvatarActionEvent.EValue.Vanish:
                    ProceedVanish(evt.m_AvatarCaller);	// The caller is the avatar that vanished.
				    break;
			    case AvatarActionEvent.EValue.Stun:
                    ProceedStun(evt.m_AvatarCaller);
                    break;
		    }
		}
		#endregion
    }
}
