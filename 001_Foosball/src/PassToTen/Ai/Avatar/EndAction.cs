/*
 * AI state run when play stops. Over a random 2 to 3 seconds split into thirds, the avatar first
 * slows from its entry speed, then turns in place, then runs. It carries the stop event onward:
 * Teleport hands the event to GoHome through Brain.GoHome and teleports that state, and SendEvent
 * invokes it at most once. FallBack sends the avatar home unless this is the end of the game.
 */
using PassToTen.Avatar;
using PassToTen.Steering;
using UnityEngine;
using JalbeVio.Event;


namespace PassToTen.Ai.Avatar
{
    public class EndAction : TimedAvatarState
    {
        private JalbeVio.Event.Event m_StoppedEvent;

        private Vector3 m_EndPosition;
        private float m_Distance = 3.0f;

        private float m_Timer = 0.0f;

        private float m_Timeleft = 0.0f;

        private float m_StartSpeed;

        private bool m_IsEndGame = false;

        public EndAction(JalbeVio.Event.Event stoppedEvent, bool isEndGame)
        {
            
            m_StoppedEvent = stoppedEvent;

            m_IsEndGame = isEndGame;
        }

        public override void Enter()
        {
            base.Enter();

            Brain.Avoidance = true;
            Brain.AvoidMask = RadarPTT.EFilterMask.AllPlayer;

            Brain.Containment = false;

            Brain.LockedByEvent = false;
            Brain.LockedByTeam = true;
            
            // Total length of the three phases, with the countdown m_Timer starting from it.
            m_Timeleft = Random.Range(2.0f, 3.0f);

            m_Timer = m_Timeleft;

            m_StartSpeed = AvatarVehicle.GetCurrentSpeed();
        }

        public override void Update()
        {
            base.Update();


            Brain.Replacment = true;


            m_Timer -= Time.deltaTime;

            // During the first third, factor falls from 1 to 0. Example: m_Timeleft 3 and m_Timer
            // 2.5 give (2.5 - 2) / 1 = 0.5, so half the start speed.
            if (m_Timer > m_Timeleft * 2.0f / 3.0f)
            {
                float factor = m_Timer - m_Timeleft * 2.0f / 3.0f;
                factor /= (m_Timeleft / 3.0f);
                
                AvatarVehicle.SetSpeed(m_StartSpeed * factor);
                
            }else if( m_Timer > m_Timeleft / 3.0f)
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

            // Relies on Brain.GoHome having made a GoHome the current state; the cast yields null
            // otherwise.
            GoHome goHomeState = Brain.CurrentState as GoHome;

            goHomeState.Teleport();
        }

        public void SendEvent()
        {
            if(m_StoppedEvent != null)
            {
                m_StoppedEvent.Invoke();
                // Clearing the event after invoking it means it fires at most once.
                m_StoppedEvent = null;
            }
        }

        private void ComputeEndPosition()
        {
            // Look-ahead is speed divided by about 3, e.g. speed 9 gives roughly 2.8 to 3.3 units.
            // The point is then kept within 1.5 units of the field bounds, with the bounds' y
            // limiting world z.
            m_Distance = AvatarVehicle.Speed / Random.Range(2.75f, 3.25f);

            m_EndPosition = Position + AvatarControlled.Forward * m_Distance;

            m_EndPosition.x = Mathf.Clamp(m_EndPosition.x, Field.BottomLeftBound.x - 1.5f, Field.TopRightBound.x + 1.5f);
            m_EndPosition.z = Mathf.Clamp(m_EndPosition.z, Field.BottomLeftBound.y - 1.5f, Field.TopRightBound.y + 1.5f);
        }
    }
}
