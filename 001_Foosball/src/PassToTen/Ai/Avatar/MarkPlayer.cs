/*
 * AI state that keeps a defender 1.5 units from a marked player, on the side facing the ball.
 * Enter registers the avatar as the team's marker and adds the marked player to TakenAvatars; Exit
 * undoes both. Update refreshes the mark point every 0.5 seconds, steers to it and faces the ball
 * when close enough, and asks for the default state once its team has the ball.
 */
using PassToTen.Steering;
using UnityEngine;
using JalbeVio;
using JalbeVio.Event;


namespace PassToTen.Ai.Avatar
{
    class MarkPlayer : TimedAvatarState
    {
        private AiAvatar m_MarkedPlayer;
        private Vector3 m_MarkPosition = Vector3.zero;
        private float m_MarkPositionTimer = 0.0f;
        private float m_MarkPositionRefreshTime = 0.5f;

        public MarkPlayer(AiAvatar markedPlayer)
        {
            m_MarkedPlayer = markedPlayer;
        }

        public override void Enter()
        {
            base.Enter();

            Brain.Avoidance = true;
            Brain.AvoidMask = RadarPTT.EFilterMask.AllPlayer;

            Brain.AiTeam.Marker = Brain;
            Brain.AiTeam.TakenAvatars.Add(m_MarkedPlayer);

            m_MarkPositionTimer = 0.0f;
            // Example: marked player at (0,0,0) and ball at (0,0,6) give a mark point of
            // (0,0,1.5).
            m_MarkPosition = m_MarkedPlayer.Position + (Ball.Position - m_MarkedPlayer.Position).NormalizedSafe() * 1.5f;

            Brain.Separation = false;
            Brain.Containment = false;
        }


        public override void Update()
        {
            base.Update();

            if (Team.HasTheBall())
                Brain.DefaultState();


            m_MarkPositionTimer += Time.deltaTime;
            // The mark point follows the player with up to 0.5 seconds of lag instead of updating
            // every frame.
            if (m_MarkPositionTimer > m_MarkPositionRefreshTime)
            {
                m_MarkPositionTimer = 0.0f;
                m_MarkPosition = m_MarkedPlayer.Position + (Ball.Position - m_MarkedPlayer.Position).NormalizedSafe() * 1.5f;
            }

            // When GoToPosition with 4.0 returns true, it is called again with its default and the
            // avatar faces the ball; otherwise look control is released.
            if (GoToPosition(m_MarkPosition, 4.0f))
            {
                GoToPosition(m_MarkPosition);
                AvatarVehicle.LookDir = Ball.Position - Position;
                AvatarVehicle.LookEnabled = true;
            }
            else
            {
                AvatarVehicle.LookEnabled = false;
            }
        }


        public override void OnDrawGizmos()
        {
        }

        public override void Exit()
        {
            base.Exit();

            Brain.AiTeam.Marker = null;
            Brain.AiTeam.TakenAvatars.Remove(m_MarkedPlayer);
        }

        /// <summary>
        /// Setting the property does not update TakenAvatars; Exit removes whichever player is held
        /// at that time.
        /// </summary>
        public AiAvatar MarkedPlayer
        {
            get
            {
                return m_MarkedPlayer;
            }
            set
            {
                m_MarkedPlayer = value;
            }
        }
    }
}
