/*
 * Runs the team AI for a kick-off. On attack it picks a receiver among the teammates other than
 * the holder. An AI holder passes to that receiver at once and the ball is put in play, while a
 * human holder is only turned toward it on each update. Defence enters only once an attacking
 * instance has set the static receiver. The phase ends when the free ball moves away from the
 * receiver, or when someone other than the passer holds it.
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
    internal class KickOffPhase : PhaseTeamState
    {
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
                        // Picks the teammate with the greatest x when the team is on the left side
                        // and the smallest x otherwise. On a tie the later teammate in the list
                        // wins.
                        if (entry.Position.x >= candidate.Position.x)
                            candidate = entry;
                    }
                    else if (entry.Position.x <= candidate.Position.x)
                        candidate = entry;
                }
                if (candidate == null)
                    return false;
                s_Reciever = candidate;
                // Stored so that DoesExitPhase can compare the ball's distance to the receiver
                // between calls.
                m_LastBallPosition = Ball.Position;
                // A human holder is only turned, with a step of π times the frame time, and the
                // pass itself is left to the human.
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
                if (DataTable.BallHolder == null)
                {
                    // Leaves when the free ball is farther from the receiver than it was at the
                    // last call. Squared distances of 4 and then 9 end the phase, while 9 and then
                    // 4 keep it running.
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
}
