/*
 * Ball-carrier state that moves the avatar toward its home position, with team avoidance on. It
 * returns to the default state when the avatar no longer holds the ball, or comes within
 * PushStopDist along x of the opponent goal. It also returns when HaveNothingBetweenMeAnd reports
 * something toward home, or when GoToPosition toward home within 2 units reports true. A reflex
 * pass, checked after base.Update, ends the frame early.
 */
using UnityEngine;
using JalbeVio;
using Xk = JalbeVio;
using Foosball.Avatar;
using static Foosball.Steering.RadarFB;
using MelvoNia.Constants;

namespace Foosball.Ai.Avatar
{
    internal class Pushing : TimedAvatarState
    {
        private float m_PushStopDist = 2.0f;

        public Pushing()
        {
        }

        public override void Enter()
        {
            base.Enter();

            Brain.Avoidance = true;
            Brain.AvoidMask = EFilterMask.Team;
            m_PushStopDist = Brain.GetConstant("PushStopDist");

            AvatarVehicle.HasInertia = true;
        }

        public override void Update()
        {
            AvatarVehicle.HasInertia = false;

            if (IsBallHolder() == false)
            {
                Brain.DefaultState();
            }
            
            base.Update();
            
            if (ReflexPass())
            {
                return;
            }

            // Example on the left side: with the goal at x 50, the avatar at 48.5 and PushStopDist
            // 2, the gap of 1.5 ends the push. The right side mirrors this.
            if (Team.IsLeftSide)
            {
                if (OpponentGoal.Position.x - Position.x < m_PushStopDist)
                {
                    Brain.DefaultState();
                }
            }
            else
            {
                if (Position.x - OpponentGoal.Position.x < m_PushStopDist)
                {
                    Brain.DefaultState();
                }
            }

            // Only a null result lets the avatar keep heading home.
            if (Brain.HaveNothingBetweenMeAnd(Brain.HomePosition) == null)
            {
                if (GoToPosition(Brain.HomePosition, 2.0f))
                {
                    Brain.DefaultState();
                }
            }
            else
            {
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
