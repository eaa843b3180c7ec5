/*
 * AI state in which a defender covers a given player, m_Player, to cut the holder's pass to them.
 * Enter reserves that player in the team's TakenAvatars, and Exit frees it and resets the
 * Intercept clock. Update tries a reflex pass first, then returns to the default state when this
 * team has the ball, nobody holds it, or m_Player becomes the holder. Otherwise it runs the base
 * action until MakeAction reports done.
 */
using System.Collections.Generic;
using UnityEngine;

using PassToTen.Avatar;
using PassToTen.Steering;
using JalbeVio.Steering;
using JalbeVio.Event;
using static MelvoNia.Constants.Game;

namespace PassToTen.Ai.Avatar
{
    class Intercepting : ActionState
    {
        private AiAvatar m_Player = null;
        private float m_MarkingTimer;

        private float m_WaitTimer = 0.5f;
        private float m_WaitDuration = 0.5f;

        public Intercepting(AiAvatar player)
        {
          
            m_Player = player;
        }

        public override void Enter()
        {
            base.Enter();

            m_MarkingTimer = 0.0f;
            // A zero wait timer makes the first repositioning happen on the first waiting frame.
            m_WaitTimer = 0.0f;

            Brain.AiTeam.TakenAvatars.Add(m_Player);
        }

        public override void Update()
        {
            if (ReflexPass())
                return;


            if (TeamHasBall() || AiBallHolder == null || m_Player == AiBallHolder)
            {
                Brain.DefaultState();
                return;
            }

            base.Update();

            if (m_ActionDone)
            {
                Brain.DefaultState();
            }
        }

        public override void Exit()
        {
            base.Exit();

            Brain.ResetClock(AiAvatar.EClockName.Intercept);
            Brain.AiTeam.TakenAvatars.Remove(m_Player);
        }

        public override bool MakeAction()
        {

            // When m_Player's CanShareBallWith(BallHolder) returns this avatar, it holds position
            // facing the ball and finishes after InterceptingDuration. Otherwise it repositions
            // every 0.5 to 1 second.
            if (m_Player.CanShareBallWith(BallHolder) == AvatarControlled)
            {
                if (!Brain.SeekSteer.Active)
                {
                    LookAt(Ball.Position);
                }

                // wait here for a moment
                // and return true when the waiting is over

                m_MarkingTimer += Time.deltaTime;

                if (m_MarkingTimer > Brain.GetConstant("InterceptingDuration"))
                {
                    return true;
                }

            }
            else
            {
                // here, wait for teammate to send you the ball
                m_WaitTimer -= Time.deltaTime;
                if (m_WaitTimer < 0.0f && BallHolder != null)
                {
                    Intercept(m_Player);

                    m_WaitTimer = Random.Range(m_WaitDuration, m_WaitDuration * 2.0f);
                }
                else if (!Brain.SeekSteer.Active)
                {
                    LookAt(Ball.Position);
                }
            }

            return false;
        }

        private void Intercept(AiAvatar player)
        {
            // Repositioning happens only when GoToPosition with the 6 * 6 argument returns true;
            // otherwise the defender heads home.
            if (GoToPosition(Brain.HomePosition, 6.0f * 6.0f))
            {
                Vector3 interceptionPosition = player.Position;
                // Target lies 1.5 to 3 units from the player toward the ball. Example: player at
                // (0,0,0), ball at (10,0,0) and a random 2 give (2,0,0).
                interceptionPosition += (Ball.Position - player.Position).NormalizedSafe() * Random.Range(1.5f, 3.0f);
                
                GoToPosition(interceptionPosition, 1.5f);
            }
            else
            {
                GoToPosition(Brain.HomePosition, 1.5f);
            }
        }
        
        /// <summary>
        /// Changes the player used by MakeAction and by Exit's removal from TakenAvatars; the entry
        /// added in Enter is left as it is.
        /// </summary>
        public void SetPlayers(AiAvatar player)
        {
            m_Player = player;
        }
      
    }
}
