/*
 * Sends an AI avatar after a loose ball. Enter locks the brain by event and turns off avoidance
 * and containment. Update pursues the ball, predicting the nearest approach, until any avatar has
 * it. Then it unlocks and returns to the default state, and Exit announces the finished action.
 */
using UnityEngine;
using JalbeVio;

using JalbeVio.Event;
using MelvoNia.Constants.Event;

namespace PassToTen.Ai.Avatar
{
    class TakeBall : AvatarState
    {
        private NotifierManager                                 m_NotifierManager;

        public TakeBall()
        {
            
        }

        public override void Enter()
        {
            base.Enter();
            // The brain is locked by event until the ball is taken or the state exits.
            Brain.LockedByEvent     = true;
            m_NotifierManager       = Singleton<NotifierManager>.Instance;
            Brain.Avoidance         = false;
            Brain.Containment       = false;
        }

        public override void Update()
        {
            // The check runs before base.Update, so a frame in which anyone has the ball does no
            // steering at all.
            if(IsBallHolder() || TeamHasBall() || SomebodyHasBall())
            {
                Brain.LockedByEvent = false;
                Brain.DefaultState();
                return;
            }
            
            base.Update();
            GoToVehicle(Ball.Vehicle, 0.01f);

            Brain.ArrivalSteer.Disable();
            // Arrival steering is off, and pursuit aims at the predicted nearest approach to the
            // ball.
            Brain.PursuitSteer.PredictionTime = AvatarVehicle.PredictNearestApproachTime(Ball.Vehicle);

            Vector3 toBall           = Ball.Position - Position;
            float distToBallSquared = toBall.sqrMagnitude;

            // Within 3 units (9 squared), the avatar turns until the ball is ahead, then faces it
            // and scales speed by its distance from the ball. Farther away, it runs and tries to
            // sprint.
            if(distToBallSquared < 3f * 3f)
            {
                if(!AvatarVehicle.isAhead(Ball.Position, 0.99f))
                {
                    Brain.JustTurnYourself();
                }
                else
                {                    
                    AvatarControlled.Transform.LookAt(Ball.Position, Vector3.up);

                    ModulateSpeed(toBall.magnitude, 0.5f);
                }                
            }
            else
            {
                Brain.Run();
                TrySprint();
            }
        }

        public override void Exit()
        {
            base.Exit();
            Brain.LockedByEvent = false;
            // Unlocks and notifies on every exit path.
            m_NotifierManager.SendEvent(EEvent.Ai_ActionFinished, new object[] {Brain});
        }
    }
}
