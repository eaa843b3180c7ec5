/*
 * Winds an avatar down after an action over a random 2 to 3 seconds. For the first third it slows
 * linearly from its entry speed to zero, in the second third it turns in place, and from then on
 * it runs. Player avoidance is on and containment is off throughout. FallBack and Teleport pass
 * the stopped event and fool flag on to Brain.GoHome, but FallBack does nothing at end of game.
 * SendEvent invokes the stopped event at most once, because it clears the event after the call.
 */
using System;
using UnityEngine;
using JalbeVio;
using Xk = JalbeVio;
using JalbeVio.Steering;
using Foosball.Avatar;
using static Foosball.Steering.RadarFB;
using MelvoNia.Constants;

namespace Foosball.Ai.Avatar
{
    public class EndAction : TimedAvatarState
    {
        private Xk.Event.Event  m_StoppedEvent;
        private Vector3 m_EndPosition;
        
        private float m_Distance = 3.0f;
        
        /// <summary>
        /// Counts down from m_Timeleft and picks the phase in Update; it keeps running below zero,
        /// which leaves the avatar in the run phase.
        /// </summary>
        private float m_Timer;
        private float m_Timeleft;
        private float m_StartSpeed;
        
        private bool  m_IsEndGame;
        
        private bool  m_IsFool;
        
        public EndAction(Xk.Event.Event stoppedEvent, bool isEndGame, bool isFool)
        {
            m_StoppedEvent = stoppedEvent;
            m_IsEndGame = isEndGame;
            m_IsFool = isFool;
        }

        public override void Enter()
        {
            base.Enter();

            Brain.Avoidance = true;
            Brain.AvoidMask = EFilterMask.AllPlayer;
            Brain.Containment = false;

            // The avatar is held by a team lock, not by an event lock, while it winds down.
            Brain.LockedByEvent = false;
            Brain.LockedByTeam = true;

            m_Timeleft = UnityEngine.Random.Range(2.0f, 3.0f);
            m_Timer = m_Timeleft;

            // The entry speed is the reference for the linear slowdown in the first phase.
            m_StartSpeed = AvatarVehicle.GetCurrentSpeed();
        }

        public override void Update()
        {
            base.Update();
            
            Brain.Replacment = true;

            m_Timer -= Time.deltaTime;
            
            // Worked example with m_Timeleft 3. While the timer is above 2, speed is start ×
            // (timer − 2) / 1, so at 2.5 the avatar runs at half its entry speed. From 2 down to 1
            // it turns, and at 1 or below it runs.
            if (m_Timer > m_Timeleft * 2.0f / 3.0f)
            {
                float timer = m_Timer - m_Timeleft * 2.0f / 3.0f;
                timer /= (m_Timeleft / 3.0f);
                AvatarVehicle.SetSpeed(m_StartSpeed * timer);
            }
            else if (m_Timer > m_Timeleft / 3.0f)
            {
                Brain.JustTurnYourself();
            }
            else
            {
                Brain.Run();
            }
        }
        
        public override void FallBack()
        {
            if (!m_IsEndGame)
            {
                Brain.GoHome(m_StoppedEvent, m_IsFool);
            }
        }

        public void Teleport()
        {
            Brain.GoHome(m_StoppedEvent, m_IsFool);
            
            // Relies on Brain.GoHome having made a GoHome instance the current state, so that
            // Teleport can be forwarded to it.
            GoHome state = Brain.CurrentState as GoHome;
            state.Teleport();
        }
        
        public void SendEvent()
        {
            if (m_StoppedEvent != null)
            {
                m_StoppedEvent.Invoke();
                m_StoppedEvent = null;
            }
        }
        
        private void ComputeEndPosition()
        {
            m_Distance = AvatarVehicle.Speed / UnityEngine.Random.Range(Brain.GetConstant("AvatarMoveEndDebraking_TimeLeftFactorMin"), Brain.GetConstant("AvatarMoveEndDebraking_TimeLeftFactorMax"));
            m_EndPosition = Position + AvatarControlled.Forward * m_Distance;
                
            if (Goal.IsLeftSide)
            {
                m_EndPosition.x += 0.5f;
            }
            else
            {
                m_EndPosition.x -= 0.5f;
            }
            m_EndPosition.x = Mathf.Clamp(m_EndPosition.x, Field.BottomLeftBound.x - 1.5f, Field.TopRightBound.x + 1.5f);
            m_EndPosition.z = Mathf.Clamp(m_EndPosition.z, Field.BottomLeftBound.y - 1.5f, Field.TopRightBound.y + 1.5f);

            Vector3[] goalPosts = new[] { Goal.LeftPost, Goal.RightPost, OpponentGoal.LeftPost, OpponentGoal.RightPost };
            bool isInfrontOfGoal;
            float __buff2;
            Vector3 __buff3;
            for(int postIndex = 0; postIndex < 4; postIndex++)
            {
                float currentDistance = Matht.GetSqrDistance(Position, m_EndPosition, goalPosts[postIndex], out isInfrontOfGoal, out __buff2, out __buff3);
                if(isInfrontOfGoal && currentDistance < 1.5f)
                {
                    if(UnityEngine.Random.value > 0.5f)
                        m_EndPosition += AvatarControlled.Transform.right;
                    else
                        m_EndPosition -= AvatarControlled.Transform.right;
                    break;
                }
            }
        }
    }
}
