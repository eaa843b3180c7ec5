/*
 * Ball-holder state that clears the ball toward a random nearby point. Enter resets the timer,
 * switches avoidance off, starts walking, picks the target point and lets the avatar turn.
 * PrepareAction turns toward the point and proceeds once facing it. After ClearMaxDuration it
 * proceeds only if the mirrored goal position is ahead and the next 7 units forward are free.
 * MakeAction prepares and performs the clear, and the state returns to default when the ball is
 * lost, passed or dropped.
 */
namespace Metegol.Ai.Avatar
{
    using UnityEngine;
    using Sports.Observation;
    using Metegol.Observation;

    internal class Clearing : ActionState, IFinishableState
    {
        public override void Enter()
        {
            base.Enter();

            m_Duration = 0.0f;
            Brain.Avoidance = false;
            Brain.Walk();
            FindTarget();
            AvatarVehicle.LookEnabled = true;
        }

        public override void Update()
        {
            if (!IsBallHolder())
            {
                // Losing the ball hands control back to the default state.
                Brain.DefaultState();
                return;
            }

            base.Update();
        }

        public override bool PrepareAction()
        {
            m_Duration += Time.deltaTime;
            bool bLooked = LookAt(m_Target);

            if (m_Duration > Brain.GetConstant("ClearMaxDuration"))
            {
                // The goal's z is mirrored, so this checks that a point on the z axis opposite the
                // goal lies ahead; once past ClearMaxDuration, facing the random target alone is
                // no longer enough.
                if (AvatarVehicle.isAhead(new Vector3(0f, 0f, -Goal.Position.Z())) && Brain.HaveNothingBetweenMeAnd(Position + AvatarControlled.Forward * 7.0f) == null)
                {
                    m_ActionStarted = true;
                    return true;
                }
                return false;
            }
            else
            {
                if (bLooked)
                    return true;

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


        void FindTarget()
        {
            // Vector3.back is (0,0,-1), so the point lies one unit from the avatar toward -z with
            // a random sideways lean. For example, ranges picking 0.5 and 0.5 give (0.707, 0,
            // -0.707) + Position.
            m_Target = (Vector3.back * UnityEngine.Random.Range(0.3f, 1.0f) + Vector3.right * UnityEngine.Random.Range(-1.0f, 1.0f)).NormalizedSafe() + Position;
        }

        #region private data

        private float   m_Duration = 0.0f;
        private Vector3 m_Target = Vector3.zero;

        #endregion

    }
}
