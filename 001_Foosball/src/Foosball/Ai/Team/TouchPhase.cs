/*
 * Runs the team AI for a touch. On attack it picks a receiver, zooms on the ball holder, sends the
 * holder into its touch action and the receiver into receiving it, and sends everyone else to
 * their default state. When a human is on the ball-holding team, the receiver is retargeted on
 * Tactic clock ticks to that human's pass target. On defence the receiver's closest enemy marks
 * it, and the marking moves on each tick. The receiver is static, so defence can only enter after
 * an attacking instance has chosen one.
 */
using MelvoNia.Config;
using static MelvoNia.Constants.Game;
using MelvoNia.Formation;
using System;
using System.Collections.Generic;
using System.Linq;
using JalbeVio;

namespace Foosball.Ai.Team
{
    internal class TouchPhase : PhaseTeamState
    {
        public TouchPhase(bool offensive)
            : base(offensive)
        {
            // Building any TouchPhase clears the receiver that all instances share.
            s_Reciever = null;
        }

        protected static AiAvatar s_Reciever = null;
        /// <summary>
        /// Does nothing for the current receiver, so a repeated target does not restart
        /// RecieveTouch.
        /// </summary>
        public static void SetReciever(AiAvatar newReciever)
        {
            if (s_Reciever != newReciever)
            {
                s_Reciever = newReciever;
                s_Reciever.RecieveTouch();
            }
        }

        protected override bool EnterInAttackPhase()
        {
            // Cleared first, so a failed choice makes entry return false instead of keeping an old
            // receiver.
            s_Reciever = null;
            ChooseReciever();
            if (s_Reciever == null)
                return false;

            List<object> list = new List<object>();
            // Tagged Touch so that the Camera_ZoomCancel sent by ExitAttackPhase matches it.
            list.Add(MelvoNia.Constants.Event.EZoomAction.Touch);
            list.Add(s_Reciever.BallHolder.Transform);
            list.Add(UnityEngine.Vector3.zero);
            list.Add(20f);
            list.Add(1.25f);
            m_NotifierManager.ForceSendEvent(MelvoNia.Constants.Event.EEvent.Camera_ZoomAt, list.ToArray());

            foreach (var entry in AvatarsAi)
            {
                if (!entry.AvatarControlled.HasTheBall())
                {
                    if (entry == s_Reciever)
                        entry.RecieveTouch();
                    else
                        entry.DefaultState();
                }
                else
                {
                    entry.MakeTouch();
                }
            }
            return true;
        }

        protected override bool EnterInDefendPhase()
        {
            if (s_Reciever == null)
                return false;

            // Only the marker keeps its task, and every other avatar returns to its default state.
            AiAvatar marker = s_Reciever.ClosestEnnemy;
            marker.MarkPlayer(s_Reciever);
            foreach (var entry in AvatarsAi)
            {
                if (entry != marker)
                {
                    entry.DefaultState();
                }
            }
            return true;
        }

        protected override void UpdateAttackPhase()
        {
            if (BallHolder != null && BallHolder.Team.IsControlled && AiTeam.GetClock("Tactic"))
            {
                var player = DataTable.GetHumanPlayer(BallHolder) as Foosball.HumanPlayer.HumanPlayer;
                if (player != null && player.GetControllers() != null)
                {
                    // Slot 2 of the controllers is taken as the offensive controller; any other
                    // type leaves the receiver as it is.
                    var off = player.GetControllers()[2] as Foosball.HumanPlayer.OffensiveController;
                    if (off != null)
                    {
                        var reciever = off.PossiblePassTarget(BallHolder);
                        if (reciever != null)
                        {
                            SetReciever(reciever.AiBrain);
                            // Reset only after a receiver is set, so a tick without a pass target
                            // stays unreset.
                            AiTeam.ResetClock("Tactic");
                        }
                    }
                }
            }
        }

        protected override void UpdateDefendPhase()
        {
            if (s_Reciever != null && AiTeam.GetClock("Tactic"))
            {
                // Picks the first of the receiver's listed closest enemies that is not a
                // goalkeeper.
                var newFocus = s_Reciever.ClosestEnnemies.First((T) => !T.Value.IsGoal);
                SetCurrentMarker(newFocus.Value, s_Reciever);
                AiTeam.ResetClock("Tactic");
            }
        }

        protected override void ExitAttackPhase()
        {
            AiTeam.Push();
            foreach (var entry in AvatarsAi)
                entry.DefaultState();
            m_NotifierManager.ForceSendEvent(MelvoNia.Constants.Event.EEvent.Camera_ZoomCancel, MelvoNia.Constants.Event.EZoomAction.Touch);
        }

        protected override void ExitDefendPhase()
        {
            AiTeam.Retreat();
            foreach (var entry in AvatarsAi)
                entry.DefaultState();
        }

        private void ChooseReciever()
        {
            if (BallHolder == null)
                Logger.Log("Error", "No BallHolder");
            AiAvatar target = null;

            bool makePass = false;
            // The backup target is looked up only when FindTarget returns false. If both leave the
            // target null, the receiver stays null.
            if (!Foosball.Ai.Avatar.MakeTouch.FindTarget(AiBallHolder, out target, out makePass))
                Foosball.Ai.Avatar.MakeTouch.FindBackupTarget(AiBallHolder, out target);
            if (target == null)
                Logger.Log("Error", "No Found Touch Reciever");
            else
                s_Reciever = target;
        }
    }
}
