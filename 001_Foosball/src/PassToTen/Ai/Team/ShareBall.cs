/*
 * Attacking team state. It sets the Attack phase, runs the base formation and ball-catch pass each
 * frame, and switches to Interception when the team loses the ball.
 */
using PassToTen.Ai.Avatar;

namespace PassToTen.Ai.Team
{
	internal class ShareBall : TeamState
    {
		public ShareBall() { }

		public override void Enter()
        {
            base.Enter();

            AiTeam.CurrentPhase = MelvoNia.Constants.Game.EGamePhase.Attack;
		}

		public override void Update()
        {
			base.Update();

			if (!Team.HasTheBall())
            {
				AiTeam.Interception();
				return;
			}
		}
    }
}
