/*
 * Ball-holder state that dribbles straight ahead. Enter fixes the dribble direction from the
 * avatar's facing and turns on avoidance of the enemy team. Update keeps walking that way, and
 * MakeAction issues the dribble. When the dribble finishes, the brain reverts to its previous
 * state if it has one and otherwise to default; a dropped ball also returns it to default.
 */
namespace Metegol.Ai.Avatar
{
    using UnityEngine;
    using Sports.Observation;
    using Metegol.Observation;

    internal class Dribbling : ActionState, IFinishableState
    {
        public override void Enter()
        {
            base.Enter();

            // Captured once at entry, so later turns of the avatar do not change where it
            // dribbles.
            m_DribbleDirection = AvatarControlled.Forward;

            Brain.Avoidance = true;
            Brain.AvoidMask = Metegol.Steering.RadarME.EFilterMask.EnnemyTeam;
        }

        public override void Update()
        {
            if (!IsBallHolder())
            {
                Brain.DefaultState();
            }

            base.Update();

            GoToward(m_DribbleDirection);
        }

        public override bool MakeAction()
        {
            Brain.Dribble(m_DribbleDirection);
            return true;
        }

        public void OnActionFinished(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            if (evt.m_Action == AvatarActionEvent.EValue.Dribble)
            {
                // Going back to the last state lets an interrupted state carry on after the
                // dribble; with no previous state the default is used.
                if (Brain.LastState != null)
                {
                    Brain.RevertToLastState();
                }
                else
                {
                    Brain.DefaultState();
                }
            }
            else if (evt.m_Action == AvatarActionEvent.EValue.DropBall)
            {
                Brain.DefaultState();
            }
        }

        #region private data

        private Vector3 m_DribbleDirection = Vector3.zero;

        #endregion
    }
}
