/*
 * Keeps an AI avatar still while choosing where it faces, then calls Brain.DefaultState at the end
 * of every Update. Enter turns steering off and issues a zero move, and Update repeats the zero
 * move each frame. Once speed is about zero, kick-off makes the avatar face the world origin.
 * Otherwise it faces the ball, or the average position of teammates not holding the ball when it
 * holds the ball, the ball is within about 1.41 units or out of the field, or Brain.IsGoal is set.
 */
using JalbeVio;

using UnityEngine;

using Foosball.Avatar;
using Foosball.Ai.Team;

namespace Foosball.Ai.Avatar
{
    internal class Idle :
        AvatarState
    {
        //—————————————————————————————————————————————————————————————————————————
        public Idle()
        {

        }

        //—————————————————————————————————————————————————————————————————————————
        public override void Enter()
        {
            base.Enter();

            Brain.SteersOff();
            Brain.JustTurnYourself();
            Brain.AvatarControlled.Move(Vector3.zero, MelvoNia.Constants.Game.EMoveType.NormalWithoutTurnBack);
        }

        //—————————————————————————————————————————————————————————————————————————
        public override void Update()
        {
            Brain.AvatarControlled.Move(Vector3.zero, MelvoNia.Constants.Game.EMoveType.NormalWithoutTurnBack);

            if (Matht.MoreOrLessEquals(AvatarVehicle.Speed, 0.0f))
            {
                Vector3 BallPosition = this.Ball.Position;
                BallPosition.y = 0.0f;

                // At kick-off, the LookAt toward the origin runs for every avatar, after any
                // side-dependent look for the holder or upcoming holder.
                if(Brain.AiTeam.CurrentPhase == MelvoNia.Constants.Game.EGamePhase.KickOff)
                {
                    if (IsBallHolder() ||
                        Brain.AiTeam.FuturBallHolder == Brain)
                    {
                        if(Team.IsLeftSide)
                        {
                            LookAt(Position + Vector3.forward * 50f);
                        }
                        else
                        {
                            LookAt(Position - Vector3.forward * 50f);
                        }
                    }

                    LookAt(VectorExtensions.ZERO);
                }
                else
                {
                    // 2.00 is compared with a squared distance, so the ball counts as close within
                    // about 1.41 units.
                    if(this.IsBallHolder() ||
                        (BallPosition - this.Position).sqrMagnitude < 2.00f ||
                        this.Field.IsOutOfField(BallPosition) ||
                        this.Brain.IsGoal)
                    {
                        Vector3 AllChasersAveragePosition = Vector3.zero;

                        int ChasersCount = 0;
                        // Entries with IsGoal and the current ball holder are skipped, and this
                        // avatar is included when it qualifies.
                        foreach(AiAvatar Avatar in this.Brain.AiTeam.AvatarsAi)
                        {
                            if(Avatar.IsGoal)              continue;
                            if(Avatar.AvatarControlled.HasTheBall())     continue;

                            AllChasersAveragePosition += Avatar.Position;
                            ++ChasersCount;
                        }

                        AllChasersAveragePosition /= (float)ChasersCount;

                        this.LookAt(AllChasersAveragePosition);
                    }
                    else
                    {
                        LookAt(BallPosition);
                    }
                }
            }

            // Called on every Update, after the facing has been set.
            this.Brain.DefaultState();
        }
    }
}
