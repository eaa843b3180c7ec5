/*
 * Runs the team AI for a corner. On attack it picks a receiver, zooms the camera on the ball
 * holder, puts the holder into its corner action, puts the receiver into calling for a centre or
 * taking a short pass, and sends every other avatar to its default state. On defence the
 * receiver's closest enemy marks it, and on each Tactic clock tick the marking moves to the
 * receiver's first listed closest enemy that is not a goalkeeper. The receiver and the pass flag
 * are static, so a defending instance can only enter after an attacking instance has set a
 * receiver.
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
    internal class CornerPhase : PhaseTeamState
    {
        /// <summary>
        /// Building any CornerPhase clears the shared receiver, so the receiver left from an
        /// earlier corner is dropped for every instance.
        /// </summary>
        public CornerPhase(bool offensive)
            : base(offensive)
        {
            s_Reciever = null;
        }

        protected static AiAvatar s_Reciever = null;
        /// <summary>
        /// Acts only on a change, so repeated calls with the same avatar do not restart its state.
        /// The new receiver calls for a centre or takes a short pass according to the flag from the
        /// last ChooseReciever.
        /// </summary>
        public static void SetReciever(AiAvatar newReciever)
        {
            if (s_Reciever != newReciever)
            {
                s_Reciever = newReciever;
                if (!s_MakePass)
                    s_Reciever.CallCenter();
                else
                    s_Reciever.RecieveTouch();
            }
        }

        protected override bool EnterInAttackPhase()
        {
            // Cleared before choosing, so when no receiver is found the phase refuses to enter
            // instead of reusing the previous one.
            s_Reciever = null;
            ChooseReciever();
            if (s_Reciever == null)
                return false;

            List<object> list = new List<object>();
            // Tagged with EZoomAction.Touch, the same tag that ExitAttackPhase sends with
            // Camera_ZoomCancel.
            list.Add(MelvoNia.Constants.Event.EZoomAction.Touch);
            list.Add(s_Reciever.BallHolder.Transform);
            list.Add(UnityEngine.Vector3.zero);
            list.Add(20f);
            list.Add(1.25f);
            m_NotifierManager.ForceSendEvent(MelvoNia.Constants.Event.EEvent.Camera_ZoomAt, list.ToArray());

            foreach (var entry in AvatarsAi)
            {
                if (entry.AvatarControlled.HasTheBall())
                {
                    entry.MakeCorner();
                }
                else
                {
                    if (entry == s_Reciever)
                    {
                        if (!s_MakePass)
                            entry.CallCenter();
                        else
                            entry.RecieveTouch();
                    }
                    else
                        entry.DefaultState();
                }
            }
            return true;
        }

        protected override bool EnterInDefendPhase()
        {
            if (s_Reciever == null)
                return false;

            // The receiver's closest enemy marks it, and every other avatar goes back to its
            // default state.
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
            // When a human is on the ball-holding team, the receiver follows the pass target that
            // the human's offensive controller would pick. The Tactic clock is reset only once a
            // receiver is set, so a tick with no target leaves it unreset.
            if (BallHolder != null && BallHolder.Team.IsControlled && AiTeam.GetClock("Tactic"))
            {
                var player = DataTable.GetHumanPlayer(BallHolder) as Foosball.HumanPlayer.HumanPlayer;
                if (player != null && player.GetControllers() != null)
                {
                    // Controller slot 2 is read as the offensive controller; any other type casts
                    // to null and nothing changes.
                    var off = player.GetControllers()[2] as Foosball.HumanPlayer.OffensiveController;
                    if (off != null)
                    {
                        var reciever = off.PossiblePassTarget(BallHolder);
                        if (reciever != null)
                        {
                            SetReciever(reciever.AiBrain);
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

            // Falls back to the backup target when no main target is found. A null result leaves
            // s_Reciever null, so EnterInAttackPhase returns false. A main target, up field, calls
            // for the centre; a backup target takes a short pass.
            bool makePass = Foosball.Ai.Avatar.MakeCorner.FindTarget(AiBallHolder, out target);
            if (!makePass)
                Foosball.Ai.Avatar.MakeCorner.FindBackupTarget(AiBallHolder, out target);
            s_MakePass = !makePass;
            if (target == null)
                Logger.Log("Error", "No Found Corner Reciever");
            else
                s_Reciever = target;
        }

        /// <summary>
        /// Written by ChooseReciever and read by SetReciever and EnterInAttackPhase. True sends the
        /// receiver to RecieveTouch, and false sends it to CallCenter.
        /// </summary>
        private static bool s_MakePass;
    }
}
