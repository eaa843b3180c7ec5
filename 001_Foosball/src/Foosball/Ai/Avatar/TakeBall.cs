/*
 * Chases a loose ball until any player has it. Enter locks the brain and turns off avoidance and
 * containment. Each Update steers at the ball: it arrives straight at the ball when Goal lies
 * ahead, and pursues the ball's predicted path otherwise. Near the ball it faces it and slows; far
 * away it runs and sprints. Once anyone holds the ball the state unlocks and returns to the
 * default state, and Exit unlocks again and sends Ai_ActionFinished.
 */
using UnityEngine;
using JalbeVio;
using MelvoNia.Constants;

namespace Foosball.Ai.Avatar
{
    class TakeBall : AvatarState
    {
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        JalbeVio.NotifierManager m_NotifierManager = null;

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public TakeBall()
        {
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        /// <summary>
        /// OnEnter state()
        /// </summary>
        public override void Enter()
        {
            base.Enter();

            Brain.LockedByEvent = true;

            //get a reference on notification manager
            m_NotifierManager = Singleton<NotifierManager>.Instance;           

            Brain.Avoidance = false;
            Brain.Containment = false;
        }
        
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        /// <summary>
        /// update state()
        /// </summary>
        public override void Update()
        {
            // Checked before base.Update, so nothing else runs on the frame the ball is taken.
            if (IsBallHolder() || TeamHasBall() || SomebodyHasBall())
            {
                Brain.LockedByEvent = false;
                Brain.DefaultState();
                return;
            }

            base.Update();

            // Exactly one of arrival and pursuit steering stays on; the other is disabled.
            if (AvatarVehicle.isAhead(Goal.Position))
            {
                ArriveToPosition(Ball.Position, 0.01f);
                Brain.PursuitSteer.Disable();
            }
            else
            {
                GoToVehicle(Ball.Vehicle, 0.01f);
                Brain.ArrivalSteer.Disable();
            }        

            // Set on every frame, even when pursuit was just disabled.
            Brain.PursuitSteer.PredictionTime = AvatarVehicle.PredictNearestApproachTime(Ball.Vehicle);

            Vector3 toBall = Ball.Position - Position;
            float sqBallDistance = toBall.sqrMagnitude;

            // 9 is squared, so this means within 3 units of the ball.
            if (sqBallDistance < 9f)
            {
                //we want to immediately look at the ball if we are approaching it.
                if (!AvatarVehicle.isAhead(Ball.Position, .99f))
                    Brain.JustTurnYourself();
                else
                {
                    //we are looking at the ball...just modulate speed just to slow down when it gets near
                    AvatarControlled.Transform.LookAt(Ball.Position);

                    //modulate speed, so as to approach the ball softly
                    ModulateSpeed(toBall.magnitude, 0.5f);
                }
            }
            else
            {
                Brain.Run();

                TrySprint();
            }
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        /// <summary>
        /// OnExit state()
        /// </summary>
        public override void Exit()
        {
            base.Exit();

            Brain.LockedByEvent = false;

            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Ai_ActionFinished, Brain);
        }
    }
}
