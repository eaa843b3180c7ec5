/*
 * Ball-holder state that passes to a chosen teammate, optionally as a centre. Enter turns on
 * avoidance of the enemy team. PrepareAction waits until the avatar faces the teammate within 45
 * degrees, or proceeds as soon as it is moving. MakeAction and FallBack both prepare and perform
 * the pass. A finished pass or a dropped ball resets the Pass clock and returns to default.
 */
namespace Metegol.Ai.Avatar
{
    using Sports.Observation;
    using Metegol.Observation;

    internal class Passing : ActionState, IFinishableState
    {
        public Passing(AiAvatar target, bool isCenter)
        {
            m_Target = target;
            m_IsCenter = isCenter;
        }

        public override void Enter()
        {
            base.Enter();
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
        }

        public override bool PrepareAction()
        {
            // Any non-zero speed also counts as ready, so a moving avatar passes without finishing
            // its turn.
            return LookAt(m_Target.Position, 45.0f) || AvatarVehicle.Speed != 0.0f;
        }

        public override bool MakeAction()
        {
            // With no target, no pass is made, yet the action still reports done.
            if (m_Target != null)
            {
                Brain.PreparePass(m_Target, m_IsCenter);
                Brain.Pass();
            }

            return true;
        }

        public override void FallBack()
        {
            Brain.PreparePass(m_Target, m_IsCenter);
            Brain.Pass();
        }

        public void OnActionFinished(AObservableObject<Metegol.Observation.AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            if (evt.m_Action == AvatarActionEvent.EValue.Pass || evt.m_Action == AvatarActionEvent.EValue.DropBall)
            {
                // The Pass clock is reset before returning to default, so the next pass timing
                // starts from this pass or drop.
                Brain.ResetClock(AiAvatar.EClockName.Pass);
                Brain.DefaultState();
            }
        }

        #region private data

        private AiAvatar m_Target;
        private bool m_IsCenter;

        #endregion
    }
}
