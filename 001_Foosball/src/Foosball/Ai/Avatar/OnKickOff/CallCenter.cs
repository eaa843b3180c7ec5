/*
 * Sends an AI avatar toward the opponent penalty spot to offer a center. It is registered as the
 * team's CenterCaller and cleared on Exit or when the opponents win the ball. Each frame, after
 * the timed base update and a reflex pass check, it shoots if it has the ball, otherwise it runs
 * toward the spot. Near the spot it faces the ball and, once the seek steer is idle, sidesteps
 * from the opponent returned by CanShareBallWith for the ball holder or, failing that, by
 * CanShootToGoal.
 */
using UnityEngine;

using JalbeVio;

using Foosball.Avatar;

namespace Foosball.Ai.Avatar
{
    internal class CallCenter :
        TimedAvatarState
    {
        private float m_SqrRadius = 12.0f;
        
        //—————————————————————————————————————————————————————————————————————————
        public CallCenter()
        {
            // The constructor squares 6 into 36, replacing the initializer value.
            m_SqrRadius = 6.0f;
            m_SqrRadius *= m_SqrRadius;
        }

        //—————————————————————————————————————————————————————————————————————————
        public override void Enter()
        {
            base.Enter();

            this.Brain.AiTeam.CenterCaller   = Brain;

            this.TrySprint();
        }

        //—————————————————————————————————————————————————————————————————————————
        public override void Update()
        {
            base.Update();

            if (this.ReflexPass())
            {
                return;
            }

            if(AvatarControlled.HasTheBall())
            {
                this.Brain.Shooting(true);
                return;
            }


            // Losing the ball to the opponents gives the state back and clears the caller, but
            // this frame's movement below still runs.
            if(this.OpponentTeam.HasTheBall())
            {
                this.Brain.DefaultState();
                this.Brain.AiTeam.CenterCaller   = null;
            }

            // While the spot is not reached, look control is left to steering. On arrival the
            // avatar turns toward the ball in the ground plane.
            if(!GoToPosition(OpponentGoal.PenaltySpot.position, m_SqrRadius))
            {
                GoToPosition(OpponentGoal.PenaltySpot.position, m_SqrRadius);
                AvatarVehicle.LookEnabled = false;
            }
            else
            {
                AvatarVehicle.LookEnabled = true;
                AvatarVehicle.LookDir = (Ball.Position - this.Position).NoY().NormalizedSafe();

                // Sidestepping is only considered once the seek steer is no longer active.
                if(!Brain.SeekSteer.Active)
                {
                    IAvatar Ennemy = null;

                    Ennemy = this.Brain.CanShareBallWith(BallHolder);
                    if(Ennemy != null)
                    {
                        this.Avoid(Ennemy.Position);
                    }
                    else
                    {
                        Ennemy = this.Brain.CanShootToGoal();
                        if(Ennemy != null)
                        {
                            this.Avoid(Ennemy.Position);
                        }
                    }
                }
            }
        }

        //—————————————————————————————————————————————————————————————————————————
        public override void Exit()
        {
            base.Exit();

            // Clearing on Exit keeps the team from holding a caller that has left this state.
            this.Brain.AiTeam.CenterCaller  = null;
        }

        //—————————————————————————————————————————————————————————————————————————
        private void Avoid(Vector3 EnnemyPosition)
        {
            // Within 20 of home, only the sideways (local x) part of the way away from the enemy is
            // kept, as a unit direction. The move is flipped when a 4-unit step along it would
            // leave the field.
            if(GoToPosition(Brain.HomePosition, 20.0f))
            {
                Vector3 EnnemytPositionRelative = -AvatarControlled.Transform.worldToLocalMatrix.MultiplyPoint(EnnemyPosition);
                // Multiplying by the matrix converts the Vector3 to a Vector4 with w = 0, so only
                // rotation and scale apply. Example: an enemy at local (2,0,5) becomes (-2,0,-5),
                // keeps x as (-2,0,0), and maps to the world direction of local -x.
                EnnemytPositionRelative = (Vector3)(AvatarControlled.Transform.localToWorldMatrix * EnnemytPositionRelative.NoZ().NoY());
                EnnemytPositionRelative = EnnemytPositionRelative.NormalizedSafe();

                if(Field.IsOutOfField(Position + EnnemytPositionRelative * 4.0f))
                {
                    EnnemytPositionRelative *= -1.0f;
                }

                // Fleeing from a point one unit behind the direction pushes the avatar along the
                // direction itself.
                FleeFrom(Position - EnnemytPositionRelative, 16.0f);
            }
            else
            {
                // Outside that range the avatar first walks back to home.
                GoToPosition(Brain.HomePosition, 1.5f);
            }
        }
    }
}
