/*
 * Throw-in phase for both teams, sharing one static receiver. The attacking team picks a receiver
 * through MakeTouch, sends the holder to make the touch and that avatar to receive it. A
 * controlled holder can redirect the receiver to its offensive controller's pass target. The
 * defending team waits until a receiver exists, marks it with its closest enemy and refreshes that
 * marker on the "Tactic" clock. Leaving the phase returns the team and avatars to default.
 */
using PassToTen.Ai.Avatar;
using PassToTen.Avatar;
using PassToTen.Field;
using PassToTen.HumanPlayer;

using MelvoNia.Config;

using static MelvoNia.Constants.Game;

using UnityEngine;

using JalbeVio;

namespace PassToTen.Ai.Team
{
    internal class TouchPhase : PhaseTeamState
    {
        /// <summary>
        /// Static, so the value set by the attacking team's state is the one the defending team's
        /// state reads.
        /// </summary>
        protected static AiAvatar s_Reciever = null;

        /// <summary>
        /// Only a change of receiver triggers RecieveTouch.
        /// </summary>
        public static void SetReciever(AiAvatar newReciever)
        {
            if (s_Reciever != newReciever)
            {
                s_Reciever = newReciever;
                s_Reciever.RecieveTouch();
            }
        }

        public TouchPhase(bool offensive)
            : base(offensive)
        {
        }

        protected override bool EnterInAttackPhase()
        {
            // Cleared first, so a failed search leaves it null; EnterInAttackPhase then returns
            // false, and PhaseTeamState retries it on the next update.
            s_Reciever = null;
            ChooseReciever();

            if (s_Reciever == null)
            {
                return false;
            }

            foreach (AiAvatar ava in AvatarsAi)
            {
                if (!ava.AvatarControlled.HasTheBall())
                {
                    if (ava == s_Reciever)
                    {
                        ava.RecieveTouch();
                    }
                    else
                    {
                        ava.DefaultState();
                    }
                }
                else
                {
                    ava.MakeTouch();
                }
            }

            return true;
        }

        protected override bool EnterInDefendPhase()
        {
            // Returns false and is retried each update until the attacking side has chosen a
            // receiver.
            if (s_Reciever == null)
            {
                return false;
            }

            AiAvatar marker = s_Reciever.ClosestEnnemy;
            marker.MarkPlayer(s_Reciever);

            foreach (AiAvatar ava in AvatarsAi)
            {
                if (ava != marker)
                {
                    ava.DefaultState();
                }
            }

            return true;
        }

        protected override void UpdateAttackPhase()
        {
            // Only a controlled holder is redirected. The tactic clock is reset only when a pass
            // target is found, so otherwise the search repeats on the next tick.
            if (BallHolder != null && BallHolder.IsControlled)
            {
                if (AiTeam.GetClock("Tactic"))
                {
                    PassToTen.HumanPlayer.HumanPlayer hplayer = DataTable.GetHumanPlayer(BallHolder) as PassToTen.HumanPlayer.HumanPlayer;
                    OffensiveController offplayer = hplayer.GetControllers()[(int)EPlayerController.Offensive] as OffensiveController;

                    var target = offplayer.PossiblePassTarget(BallHolder);
                    if (target != null)
                    {
                        SetReciever(target.AiBrain);
                        AiTeam.ResetClock("Tactic");
                    }
                }
            }
        }

        protected override void UpdateDefendPhase()
        {
            if (s_Reciever != null)
            {
                if (AiTeam.GetClock("Tactic"))
                {
                    AiAvatar marker = s_Reciever.ClosestEnnemy;
                    SetCurrentMarker(marker, s_Reciever);
                    AiTeam.ResetClock("Tactic");
                }
            }
        }

        protected override void ExitAttackPhase()
        {
            AiTeam.DefaultState();

            foreach (AiAvatar ava in AvatarsAi)
            {
                ava.DefaultState();
            }
        }

        protected override void ExitDefendPhase()
        {
            AiTeam.DefaultState();

            foreach (AiAvatar ava in AvatarsAi)
            {
                ava.DefaultState();
            }
        }

        private void ChooseReciever()
        {
            if (BallHolder == null)
            {
                JalbeVio.Logger.Log("Error", "No BallHolder");
            }

            AiAvatar reciever = null;
            bool isCenter = false;
            // Falls back to FindBackupTarget when FindTarget finds no receiver.
            if (!MakeTouch.FindTarget(AiBallHolder, out reciever, out isCenter))
            {
                MakeTouch.FindBackupTarget(AiBallHolder, out reciever);
            }

            if (reciever == null)
            {
                JalbeVio.Logger.Log("Error", "No Found Touch Reciever");
            }
            else
            {
                s_Reciever = reciever;
            }
        }
    }
}
