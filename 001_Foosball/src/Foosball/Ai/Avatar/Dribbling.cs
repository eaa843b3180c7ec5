/*
 * An avatar state in which the ball holder dribbles along the heading it had on entry, avoiding
 * only enemy-team avatars. Update steers in that fixed direction and MakeAction issues Dribble.
 * When the Dribble event comes back, the brain reverts to its previous state if it has one,
 * otherwise to the default state; a DropBall event also sends it to default.
 */
using UnityEngine;
using Sports.Observation;
using Foosball.Observation;
using JalbeVio.Steering;

namespace Foosball.Ai.Avatar
{
    class Dribbling : ActionState, IFinishableState
    {
        Vector3 m_DribbleDirection = Vector3.zero;

        #region State
        public override void Enter()
        {
            base.Enter();
            // Captured once at entry, so turning while dribbling does not change the direction.
            this.m_DribbleDirection = AvatarControlled.Forward;
            Brain.Avoidance = true; 
            Brain.AvoidMask = Foosball.Steering.RadarFB.EFilterMask.EnnemyTeam;
        }

        public override void Update()
        {
            if (!IsBallHolder())
            {
                // Execution continues after this call, so base.Update and GoToward still run in
                // the same frame.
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
        #endregion
    }
}
