/*
 * Winds an avatar down when play stops. Enter turns on avoidance of all players, drops
 * containment, locks the avatar by team, picks a random 2 to 3 second duration and records the
 * current speed. Update splits that duration into thirds: speed falls linearly during the first,
 * the avatar turns in place during the second, and Run is called for the last. FallBack and
 * Teleport hand the stored stop event to Brain.GoHome. SendEvent fires that event at most once and
 * clears it afterwards.
 */
using System;
using Metegol.Avatar;
using Metegol.Steering;
using UnityEngine;
using JalbeVio;
using JalbeVio.Event;
using JalbeVio.Steering;

namespace Metegol.Ai.Avatar
{
    public class EndAction : TimedAvatarState
    {
        private JalbeVio.Event.Event m_StoppedEvent;
        private Vector3 m_EndPosition;
        private float m_Timer;
        private float m_Timeleft;
        private float m_StartSpeed;
        /// <summary>
        /// When set, FallBack does nothing and leaves the avatar where it is.
        /// </summary>
        private bool m_IsEndGame;
        private float m_Distance = 3.0f;

        public EndAction(JalbeVio.Event.Event stoppedEvent, bool isEndGame)
            : base()
        {
            m_StoppedEvent = stoppedEvent;
            m_IsEndGame = isEndGame;
        }

        public override void Enter()
        {
            base.Enter();
            Brain.Avoidance = true;
            Brain.AvoidMask = RadarME.EFilterMask.AllPlayer;
            Brain.Containment = false;
            Brain.LockedByEvent = false;
            Brain.LockedByTeam = true;
            m_Timeleft = UnityEngine.Random.Range(2.0f, 3.0f);
            m_Timer = m_Timeleft;
            m_StartSpeed = AvatarVehicle.GetCurrentSpeed();
        }

        public override void Update()
        {
            base.Update();
            Brain.Replacment = true;
            m_Timer -= Time.deltaTime;
            // Example: with m_Timeleft 3 and m_Timer 2.5, prop is (2.5 - 2) / 1 = 0.5, so the
            // avatar moves at half its entry speed. prop reaches zero as the timer hits two thirds
            // of the duration.
            if (m_Timer > (m_Timeleft * 2.0f) / 3.0f)
            {
                // slow down
                var prop = (m_Timer - (m_Timeleft * 2.0f) / 3.0f);
                prop /= (m_Timeleft / 3.0f);
                AvatarVehicle.SetSpeed(m_StartSpeed * prop);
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
                Brain.GoHome(m_StoppedEvent);
            }
        }

        public void Teleport()
        {
            Brain.GoHome(m_StoppedEvent);
            // Relies on Brain.GoHome having made a GoHome state current, then moves the avatar
            // home at once through that state.
            var goHomestate = Brain.CurrentState as Ai.Avatar.GoHome;
            goHomestate.Teleport();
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
            // The stop point lies ahead by the current speed divided by a random 2.75 to 3.25. It
            // is then clamped to the field bounds widened by 1.5, with the bounds' y values
            // limiting world z.
            m_Distance = AvatarVehicle.Speed / UnityEngine.Random.Range(2.75f, 3.25f);
            m_EndPosition = Position + AvatarControlled.Forward * m_Distance;
            m_EndPosition.x = Mathf.Clamp(m_EndPosition.x, Field.BottomLeftBound.x - 1.5f, Field.TopRightBound.x + 1.5f);
            m_EndPosition.z = Mathf.Clamp(m_EndPosition.z, Field.BottomLeftBound.y - 1.5f, Field.TopRightBound.y + 1.5f);

            var postPositions = new Vector3[4];
            postPositions[0] = Goal.LeftPost;
            postPositions[1] = Goal.RightPost;
            postPositions[2] = Goal.LeftPost;
            postPositions[3] = Goal.RightPost;

            bool hasLineNearline;
            float lambda;
            Vector3 closestPointOnLine;
            for (int i = 0; i < 4; i++)
            {
                // If the path from Position to the end point passes within 1.5 units of a goal
                // post, the end point shifts one unit to a random side and the search stops.
                var dist = Matht.GetSqrDistance(Position, m_EndPosition, postPositions[i], out hasLineNearline, out lambda, out closestPointOnLine);
                if (hasLineNearline && dist < 1.5f * 1.5f)
                {
                    if (UnityEngine.Random.value > 0.5f)
                    {
                        m_EndPosition += AvatarControlled.Transform.right;
                    }
                    else
                    {
                        m_EndPosition -= AvatarControlled.Transform.right;
                    }
                    break;
                }
            }
        }
    }
}
