using MelvoNia.Config;
using static MelvoNia.Constants.Game;
using MelvoNia.Formation;
using System;
using System.Collections.Generic;
using System.Linq;
using JalbeVio;

namespace Foosball.Ai.Team
{
    /// <summary>
    /// Idle team state that does nothing on enter or update.
    /// </summary>
    internal class Waiting : TeamState
    {

        public Waiting()
        {

        }

        public override void Enter()
        {

        }

        public override void Update()
        {

        }
    }
    /// <summary>
    /// Corner taken by the attacking side, while the defending side marks the chosen receiver.
    /// </summary>
    internal class CornerPhase : PhaseTeamState
    {
        public CornerPhase(bool offensive)
            : base(offensive)
        { }

        /// <summary>
        /// Static, so the attacking and defending CornerPhase share it: the defender reads the
        /// receiver the attacker picked.
        /// </summary>
        protected static AiAvatar s_Reciever = null;
        public static void SetReciever(AiAvatar newReciever)
        {
            // Only a change of receiver restarts its behaviour, so repeated calls with the same
            // avatar do nothing.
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
            // Cleared first so a receiver from an earlier corner is never reused. Returns false if
            // none is found.
            s_Reciever = null;
            ChooseReciever();
            if (s_Reciever == null)
                return false;

            List<object> list = new List<object>();
            list.Add(MelvoNia.Constants.Event.EZoomAction.Touch);
            list.Add(s_Reciever.BallHolder.Transform);
            list.Add(UnityEngine.Vector3.zero);
            list.Add(20f);
            list.Add(1.25f);
            // The zoom follows the receiver's BallHolder. ZoomCancel with the same Touch action on
            // attack exit ends it.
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
            // Needs the attacking side to have entered first and chosen a receiver.
            if (s_Reciever == null)
                return false;

            // The receiver's closest opponent marks it, and every other avatar of this team goes
            // back to default.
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
            // Applies only to a human-controlled team. On each "Tactic" clock tick, the receiver
            // follows the pass target of controller slot 2. The clock is reset only when a target
            // exists, so without one it is checked again next frame.
            if (BallHolder != null && BallHolder.Team.IsControlled && AiTeam.GetClock("Tactic"))
            {
                var player = DataTable.GetHumanPlayer(BallHolder) as Foosball.HumanPlayer.HumanPlayer;
                if (player != null && player.GetControllers() != null)
                {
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
                // The marker is picked again as the receiver's closest opponent that is not a
                // keeper.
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
            // Falls back to the backup target when no main target is found. A null result leaves
            // s_Reciever null, so EnterInAttackPhase returns false.
            if (!Foosball.Ai.Avatar.MakeCorner.FindTarget(AiBallHolder, out target))
                Foosball.Ai.Avatar.MakeCorner.FindBackupTarget(AiBallHolder, out target);
            s_MakePass = !makePass;
            if (target == null)
                Logger.Log("Error", "No Found Corner Reciever");
            else
                s_Reciever = target;
        }

        private static bool s_MakePass;
    }

    internal class GoalKickPhase : PhaseTeamState
    {


        public GoalKickPhase(bool offensive)
            : base(offensive)
        { }

        /// <summary>
        /// Only the keeper goes back to default, and this returns false if the team has no keeper.
        /// </summary>
        protected override bool EnterInAttackPhase()
        {
            foreach (var entry in AvatarsAi)
            {
                if (entry.IsGoal)
                {
                    entry.DefaultState();
                    return true;
                }
            }
            return false;
        }

        protected override void ExitAttackPhase()
        {
            AiTeam.Push();
            foreach (var entry in AvatarsAi)
                entry.DefaultState();
        }

        protected override void ExitDefendPhase()
        {
            AiTeam.Retreat();
            foreach (var entry in AvatarsAi)
                entry.DefaultState();
        }
    }

    internal class KickOffPhase : PhaseTeamState
    {
        /// <summary>
        /// Public and static, so shared with the defending side. It is cleared whenever any
        /// KickOffPhase is built.
        /// </summary>
        public static AiAvatar s_Reciever = null;

        public KickOffPhase(bool offensive)
            : base(offensive)
        {
            s_Reciever = null;
        }
        protected override bool EnterInAttackPhase()
        {
            if (BallHolder != null)
            {
                AiAvatar candidate = null;
                // The receiver is the avatar other than the ball holder with the largest x on the
                // left side, or the smallest x on the right. Later entries win ties.
                foreach (var entry in AvatarsAi)
                {
                    if (entry.AvatarControlled == BallHolder)
                        continue;
                    else if (candidate == null)
                    {
                        candidate = entry;
                        continue;
                    }
                    else if (Team.IsLeftSide)
                    {
                        if (entry.Position.x >= candidate.Position.x)
                            candidate = entry;
                    }
                    else if (entry.Position.x <= candidate.Position.x)
                        candidate = entry;
                }
                // False when the ball holder is the only avatar.
                if (candidate == null)
                    return false;
                s_Reciever = candidate;
                // Starting point for the distance check in DoesExitPhase.
                m_LastBallPosition = Ball.Position;
                // A human holder is only turned toward the receiver, by π × deltaTime per frame
                // (about 0.052 at 60 fps). The AI holder passes at once and the ball goes into
                // play.
                if (BallHolder.IsControlled)
                    BallHolder.Transform.SmoothLookAt(s_Reciever.Position, (float)Math.PI * UnityEngine.Time.deltaTime);

                else
                {
                    AiBallHolder.Passing(s_Reciever);
                    Singleton<NotifierManager>.Instance.ForceSendEvent(MelvoNia.Constants.Event.EEvent.BallInPlay);

                }
                return true;
            }
            Logger.Log("Error", " No ball Holder Set");
            return false;
        }

        protected override bool EnterInDefendPhase()
        {
            // Defending only starts once the attacker has picked a receiver.
            return s_Reciever != null;
        }

        protected override void UpdateAttackPhase()
        {
            if (BallHolder != null && BallHolder.IsControlled)
                BallHolder.Transform.SmoothLookAt(s_Reciever.Position, (float)Math.PI * UnityEngine.Time.deltaTime);
        }

        protected override bool DoesExitPhase()
        {
            if (s_Reciever != null)
            {
                // While the ball is loose, the phase ends as soon as it moves farther from the
                // receiver than last frame. The check uses the previous position, so that position
                // is updated afterwards.
                if (DataTable.BallHolder == null)
                {
                    if ((m_LastBallPosition - s_Reciever.Position).sqrMagnitude < (Ball.Position - s_Reciever.Position).sqrMagnitude)
                        return true;
                }
                m_LastBallPosition = Ball.Position;
                // Otherwise the phase ends once anyone but the passer holds the ball.
                return AiBallHolder != null && AiBallHolder != s_Passer;
            }
            return base.DoesExitPhase();
        }

        protected override void ExitAttackPhase()
        {
            AiTeam.Push();
            foreach (var entry in AvatarsAi)
                entry.DefaultState();
        }

        protected override void ExitDefendPhase()
        {
            AiTeam.Retreat();
            foreach (var entry in AvatarsAi)
                entry.DefaultState();
        }


        private UnityEngine.Vector3 m_LastBallPosition = UnityEngine.Vector3.zero;


    }

    /// <summary>
    /// Throw-in. Same flow as CornerPhase, but the receiver always uses RecieveTouch.
    /// </summary>
    internal class TouchPhase : PhaseTeamState
    {
        public TouchPhase(bool offensive)
            : base(offensive)
        {
            s_Reciever = null;
        }

        protected static AiAvatar s_Reciever = null;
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
            s_Reciever = null;
            ChooseReciever();
            if (s_Reciever == null)
                return false;

            List<object> list = new List<object>();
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

            bool makePass = false;
            if (!Foosball.Ai.Avatar.MakeTouch.FindTarget(AiBallHolder, out target, out makePass))
                Foosball.Ai.Avatar.MakeTouch.FindBackupTarget(AiBallHolder, out target);
            if (target == null)
                Logger.Log("Error", "No Found Touch Reciever");
            else
                s_Reciever = target;
        }
    }

}
