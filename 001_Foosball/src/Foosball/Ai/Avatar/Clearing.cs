/*
 * An avatar AI state in which the ball holder clears the ball. On entry it picks a random target
 * in the direction of the opponent goal and starts walking. PrepareAction then turns toward that
 * target until facing it, or until ClearMaxDuration runs out, after which MakeAction calls
 * PrepareClear and then Clear. Losing the ball, or a Pass or DropBall action event, sends the
 * brain back to its default state.
 */
using System;
using UnityEngine;
using Sports.Observation;
using Foosball.Observation;
using JalbeVio.Steering;

namespace Foosball.Ai.Avatar
{
    class Clearing : ActionState, IFinishableState
    {
        Vector3 m_Target = Vector3.zero;
        float m_Duration = 0;

        #region State
        public override void Enter()
        {
            base.Enter();
            // The timer is reset on every entry, so the ClearMaxDuration limit counts from this
            // entry.
            m_Duration = 0;
            Brain.Avoidance = false; // false if no contact
            Brain.Walk();

            FindTarget();
        }

        public override void Update()
        {
            if (!IsBallHolder())
            {
                Brain.DefaultState();
                return;
            }

            base.Update();
        }

        public override bool PrepareAction()
        {
            // Accumulates frame time since Enter; it is the only timer behind the timeout below.
            m_Duration += Time.deltaTime;
            bool done = LookAt(m_Target);
            // On timeout the state reports itself ready even if it is not facing the target;
            // m_ActionStarted is set only when the opponent goal lies ahead of the avatar.
            if (m_Duration > Brain.GetConstant("ClearMaxDuration"))
            {
                if (this.AvatarVehicle.isAhead(this.OpponentGoal.Position))
                {
                    m_ActionStarted = true;
                }
                return true;
            }
            // Look at the target
            if (done)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override bool MakeAction()
        {
            Brain.PrepareClear();
            Brain.Clear();
            return true;
        }

        public void OnActionFinished(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            if (evt.m_Action == AvatarActionEvent.EValue.Pass || evt.m_Action == AvatarActionEvent.EValue.DropBall)
            {
                Brain.DefaultState();
            }
        }
        #endregion

        #region utilities
        void FindTarget()
        {
            // Unit direction from own goal to opponent goal, scaled by a random 0.2 to 4, plus a
            // random offset inside a sphere of random radius 0.2 to 4. Example: goals at x = -10
            // and x = 10 with a scale of 2 give (2,0,0) before the offset.
            this.m_Target = (this.OpponentGoal.Position - this.Goal.Position).NormalizedSafe() * UnityEngine.Random.Range(0.2f, 4f) + UnityEngine.Random.insideUnitSphere * UnityEngine.Random.Range(0.2f, 4f);
        }
        #endregion
    }
}
