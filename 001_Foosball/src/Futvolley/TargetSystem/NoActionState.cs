/*
 * Idle state of the target system: on entry it hides the target marker. Every other call passes
 * straight to the base state.
 */
using JalbeVio;
using Futvolley.Ball;
using UnityEngine;

namespace Futvolley.TargetSystem
{
    public class NoActionState : BaseState
    {
        public NoActionState(TargetSystem ts, DataTable dt)
                        :base(ts, dt)
        {}

        public override void Enter()
        {
            base.Enter();

            m_TargetSystem.renderer.enabled = false;
        }

        public override void Update()
        {
            base.Update();
        }

        public override void Exit()
        {
            base.Exit();
        }

        public override void StreamAxis(Vector3 axis)
        {
            base.StreamAxis(axis);
        }
    }
}
