using Metegol.Observation;
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;
using Sports.Observation;
using System;
using System.Linq;
using UnityEngine;
using JalbeVio;
using JalbeVio.Physics;
using JalbeVio.Steering;

namespace Metegol.Ai.Avatar
{
    /// <summary>
    /// Used when a player (who's not the closest from the ball) has to recover the ball. 
    /// Waits a few seconds in the beginning, which is there in case the team is chasing an other interception for the ball.
    /// If not he go after the ball to take it. He leads the ball to the goal, or return to default when the ball is stolen.
    /// </summary>
    class TakeBall : AvatarState
    {
        //////// VARIABLES
        // Manager
        NotifierManager m_NotifierManager = null;

        /// <summary>
        /// Set up position and parameters
        /// </summary>
        public TakeBall()
        {}

        /// <summary>
        /// Set up position, lock the Avatar etc..
        /// </summary>
        public override void Enter()
        {
            // Default
            base.Enter();
            
            // Lock
            Brain.LockedByEvent = true;
           
            // Get Manager
            m_NotifierManager = Singleton<NotifierManager>.Instance;
            
            // Prevent avoid bad target
            Brain.Avoidance = false;
            // Avoidance and containment stay off while chasing, so the steering target is the ball
            // itself.
            Brain.Containment = false;
        }

        /// <summary>
        /// If the ball is stolen, return to default. If not, chase it. 
        /// </summary>
        public override void Update()
        {
            // Return to default, not useful anymore
            if (IsBallHolder() || TeamHasBall() || SomebodyHasBall())
            {
                // Any holder, including this avatar or a teammate, ends the chase and releases the
                // lock.
                Brain.LockedByEvent = false;
                Brain.DefaultState();
            }
            else
            {
                // Default
                base.Update();

                // Avatar is in front of its goal, so do not overshoot the ball
                if (AvatarVehicle.isAhead(Goal.Position))
                {
                    // Only one of arrival and pursuit runs at a time: arrival when the goal is
                    // ahead, pursuit otherwise.
                    ArriveToPosition(Ball.Position, 0.01f);
                    Brain.PursuitSteer.Disable();
                }
                // Go to the ball position
                else
                {
                    GoToVehicle(Ball.Vehicle, 0.01f);
                    Brain.ArrivalSteer.Disable();
                }
                // Pursuit leads the ball by the predicted time of nearest approach.
                Brain.PursuitSteer.PredictionTime = AvatarVehicle.PredictNearestApproachTime(Ball.Vehicle);

                // Compute distance (without computing sqrt)
                Vector3 ballDir = Ball.Position - Position;
                // Squared distance, so 9 means 3 units.
                float distance = ballDir.sqrMagnitude;

                // If near the ball, prepare to pass, else chase it
                if (distance < 9)
                {
                    // if not face the ball
                    if (!AvatarVehicle.isAhead(Ball.Position, 0.99f))
                    {
                        // It turns first, and only faces and slows once isAhead holds with 0.99.
                        Brain.JustTurnYourself();
                    }
                    else
                    {
                        // Face the ball
                        AvatarControlled.Transform.LookAt(Ball.Position, Vector3.up);

                        // Modulate the speed
                        ModulateSpeed(ballDir.magnitude, 0.5f);
                    }
                }
                // Run and Sprint
                else
                {
                    Brain.Run();
                    TrySprint();
                }
            }
        }

        /// <summary>
        /// Release lock
        /// </summary>
        override public void Exit()
        {
            // Default
            base.Exit();

            // Reset lock
            Brain.LockedByEvent = false;

            // Sent after the lock is released.
            m_NotifierManager.SendEvent(EEvent.Ai_ActionFinished, Brain);
        }
    }
}
