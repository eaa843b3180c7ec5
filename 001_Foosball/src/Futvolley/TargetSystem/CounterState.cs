/*
 * Shows the aiming target and lets stick input slide it over the half of the field on the side
 * away from the avatar's own. On Enter it builds X and Z limits that reach 10% past the field
 * bounds. Each StreamAxis call moves the target and then clamps it into those limits.
 */
#region Using Directives

using UnityEngine;

#endregion Using Directives

namespace Futvolley.TargetSystem
{
    public class CounterState : BaseState
    {
        #region Private Constants
        /// <summary>
        /// The velocity at which the target will move across the field.
        /// </summary>
        private const float c_MoveSpeed = 15f;
        #endregion Private Constants

        #region Protected Attributes
        private Vector2 m_LimitX = Vector2.zero;
        private Vector2 m_LimitZ = Vector2.zero;
        private Vector3 m_Position = Vector3.zero;
        #endregion // Protected Attributes

        #region Constructors and Destructors

        public CounterState(TargetSystem ts, DataTable dt)
            : base(ts, dt)
        {
        }

        #endregion // Constructors and Destructors
        #region Public Methods

        public override void Enter()
        {
            base.Enter();

            // Show the target
            m_TargetSystem.renderer.enabled = true;

            // Compute field boundaries
            Futvolley.Field.IField field = m_DataTable.Field;
            if (m_TargetSystem.AvatarController.IsLeftSide)
            {
                // For example, with TopRightBound.x at 8 the X range is 0.5 to 8.8, which keeps
                // the target at least 0.5 on the positive side of x = 0.
                m_LimitX = new Vector2(0.5f, field.TopRightBound.x * 1.1f);
            }
            else
            {
                m_LimitX = new Vector2(field.BottomLeftBound.x * 1.1f, -0.5f);
            }

            // Z boundaries are the same on both sides
            m_LimitZ = new Vector2(field.BottomLeftBound.y * 1.1f, field.TopRightBound.y * 1.1f);

            // Reset variables
            m_Position.y = 0.01f;
            // The target starts where the last clamp left it, or at the origin on first entry, at
            // a height of 0.01.
            m_TargetSystem.Position = m_Position;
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

            // At 15 units per second, an axis of (1, 0, 0) with a 0.02 s frame adds 0.3 on X.
            m_TargetSystem.Position += (axis * c_MoveSpeed * Time.deltaTime);

            // Clamp target into the boundaries
            m_Position.x = Mathf.Clamp(m_TargetSystem.Position.x, m_LimitX.x, m_LimitX.y);
            // m_Position keeps y at 0.01, so writing it back drops any vertical movement and pins
            // the target to the ground.
            m_Position.z = Mathf.Clamp(m_TargetSystem.Position.z, m_LimitZ.x, m_LimitZ.y);
            m_TargetSystem.Position = m_Position;
        }
        #endregion // Public Methods
    }
}
