/*
 * Defensive team state. It hands over to ShareBall as soon as the team has the ball and chases a
 * loose ball. On each tick of the "Tactic" clock it assigns one blocker and two markers against
 * the opposing ball holder.
 */
using PassToTen.Ai.Avatar;
using PassToTen.Ball;
using PassToTen.Field;

using static MelvoNia.Constants.Game;

using System.Linq;
using JalbeVio.FSM;
using UnityEngine;

namespace PassToTen.Ai.Team
{
	internal class Interception : TeamState
    {
		public Interception() { }

		public override void Enter()
        {
            base.Enter();

            AiTeam.CurrentPhase = EGamePhase.Defense;
		}

		public override void Update()
        {
			if (Team.HasTheBall())
            {
                AiTeam.ShareBall();
                return;
            }

            // Only a free ball is chased here; while the opponent holds it, the role assignments
            // below take over.
            if (!OpponentTeam.HasTheBall())
            {
                UpdateBallCatch();
            }

            if (AiTeam.GetClock("Tactic"))
            {
                UpdateInterception();
                AiTeam.ResetClock("Tactic");
            }
		}


        private void UpdateInterception()
        {
            
            // Runs the base pass (formation refresh and ball-catch check) at the tactic rate
            // instead of every frame.
            base.Update();

            if (OpponentTeam.HasTheBall())
            {
                // Needs at least three entries in ClosestEnnemies and two in ClosestFriends; the
                // first enemy entry blocks the holder.
                var marker = AiBallHolder.ClosestEnnemies.ElementAt(0).Value;
                marker.Blocking();

                var dist31 = (AiBallHolder.ClosestEnnemies.ElementAt(1).Value.Position - AiBallHolder.ClosestFriend.Position).sqrMagnitude;
                var dist32 = (AiBallHolder.ClosestEnnemies.ElementAt(2).Value.Position - AiBallHolder.ClosestFriend.Position).sqrMagnitude;
                // Of the second and third enemy entries, whichever is nearer the holder's closest
                // friend marks that friend, and the other marks the second friend.
                if (dist32 > dist31)
                {
                    AiBallHolder.ClosestEnnemies.ElementAt(1).Value.MarkPlayer(AiBallHolder.ClosestFriend);
                    AiBallHolder.ClosestEnnemies.ElementAt(2).Value.MarkPlayer(AiBallHolder.ClosestFriends.ElementAt(1).Value);
                }
                else
                {
                    AiBallHolder.ClosestEnnemies.ElementAt(2).Value.MarkPlayer(AiBallHolder.ClosestFriend);
                    AiBallHolder.ClosestEnnemies.ElementAt(1).Value.MarkPlayer(AiBallHolder.ClosestFriends.ElementAt(1).Value);
                }
            }
        }
	}
}
