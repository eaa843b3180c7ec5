/*
 * Drives a ball-holding avatar toward its home position while nothing lies between it and home. It
 * drops back to the default state when it loses the ball, when the goal is more than PushStopDist
 * ahead on z, when the way home is obstructed, or when it arrives. Enter limits avoidance to
 * teammates and reads PushStopDist.
 */
using UnityEngine;
using JalbeVio.Steering;
using JalbeVio;
using Metegol.Steering;
using JalbeVio.Event;

namespace Metegol.Ai.Avatar
{
    class Pushing : TimedAvatarState
    {
        float m_PushStopDist = 2;

        public Pushing()
            : base()
        {
        }
        public override void Enter()
        {
            base.Enter();
            Brain.Avoidance = true;
            Brain.AvoidMask = RadarME.EFilterMask.Team;
            m_PushStopDist = Brain.GetConstant("PushStopDist");
            AvatarVehicle.HasInertia = true;
        }

        public override void Update()
        {
            // Inertia switched on in Enter therefore lasts only until the first Update.
            AvatarVehicle.HasInertia = false;

            if (!IsBallHolder()) // if no longer holding the ball, abort
                Brain.DefaultState();

            base.Update();
            if (ReflexPass())
                return;

            // Example: with goal z 50, avatar z 47 and PushStopDist 2, the gap of 3 exceeds 2 and
            // the state ends.
            if (Goal.Position.z - Position.z > m_PushStopDist)
                Brain.DefaultState();

            // A null result from HaveNothingBetweenMeAnd is treated as a clear path home.
            if (Brain.HaveNothingBetweenMeAnd(Brain.HomePosition) == null)
            {
                // go home
                if (GoToPosition(Brain.HomePosition, 2.0f))
                {
                    Brain.DefaultState();
                }
            }
            else
            {
                // if still have stuff in the way, then forget it, go back to default state
                Brain.DefaultState();
            }
        }
        public override void Exit()
        {
            base.Exit();
            AvatarVehicle.HasInertia = false;
        }
    }
}
