/*
 * Shows a fading readout of a chosen target. On entry it reveals the target marker and spawns an
 * arrow from the avatar toward it. Each frame it glides the marker toward the ball's target, fades
 * arrow and marker to transparent over m_FadeTime and spins the marker. After the fade the arrow
 * is destroyed and the owning TargetSystem switches to NoAction, whose entry hides the marker
 * again. Exit destroys any arrow still present and restores the marker's colour.
 */
using JalbeVio;
using JalbeVio.Asset;
using Futvolley.Ball;
using UnityEngine;
using Futvolley.Avatar;

namespace Futvolley.TargetSystem
{
    public class DisplayState : BaseState
    {
        private const float c_MoveTime = .1f;
        private float m_Timer;
        private float m_InitialArrowAlpha;
        /// <summary>
        /// Starting alpha of the marker itself. The marker fades from this to zero, while the arrow
        /// fades from the alpha read off its prefab material.
        /// </summary>
        private float m_InitialTargetAlpha = .7f;
        private AssetManager m_AssetManager;
        private float m_FadeTime = 2.0f;
        private GameObject m_TargetArrow;
        private Vector3 m_LastPosition = Vector3.zero;
        private Vector3 m_Position = Vector3.zero;
        private float m_MoveTimer = 0.0f;

        public DisplayState(TargetSystem ts, DataTable dt)
                        :base(ts, dt)
        {
            Singleton<AssetManager>.GetInstance(ref m_AssetManager);
        }

        public override void Enter()
        {
            base.Enter();

            m_TargetSystem.renderer.enabled = true;

            m_TargetArrow = m_AssetManager.InstantiatePrefab("Prefabs/Gameplay/Target/TargettingArrow");
            if (m_TargetArrow)
            {
                Color targetColor = m_TargetSystem.Color;
                Renderer[] renderers = m_TargetArrow.GetComponentsInChildren<Renderer>();
                if (renderers != null)
                {
                    for (int i = 0; i < renderers.Length; ++i)
                    {
                        // Each renderer keeps its own alpha, but the loop overwrites the field, so
                        // Update fades from the last renderer's alpha. Queue 3003 draws the arrow
                        // after Unity's default transparent queue of 3000.
                        m_InitialArrowAlpha = renderers[i].material.color.a;

                        targetColor.a = m_InitialArrowAlpha;
                        renderers[i].material.color = targetColor;
                        renderers[i].material.renderQueue = 3003;
                    }
                }

                Vector3 arrowPos = m_TargetSystem.AvatarController.Position;
                arrowPos.y = m_TargetSystem.Position.y;

                m_TargetArrow.transform.position = arrowPos;
                m_TargetArrow.name = "TargettingArrow_Avatar_" + m_TargetSystem.AvatarController.AvatarID + "_Display";

                // Arrow length follows the avatar-to-target distance: with the target 5 units away
                // and a scale factor of 0.2, the local X and Z scale is 1.
                Vector3 direction = m_TargetSystem.Position - m_TargetSystem.AvatarController.Position;

                m_TargetArrow.transform.LookAt(m_TargetSystem.Position);
                m_TargetArrow.transform.localScale = new Vector3(direction.magnitude * m_TargetSystem.CurrentScaleFactor, 1, direction.magnitude * m_TargetSystem.CurrentScaleFactor);
            }

            m_LastPosition = m_TargetSystem.Position;
            m_Position = m_TargetSystem.Position;
        }

        public override void Update()
        {
            base.Update();

            m_Timer += Time.deltaTime;

            // Ends the display 2 seconds after entry. The return skips the fading code below for
            // this frame.
            if (m_Timer > m_FadeTime)
            {
                if (m_TargetArrow != null)
                {
                    Object.Destroy(m_TargetArrow);
                }

                m_TargetSystem.SetState(TargetSystem.EState.NoAction);
                return;
            }

            // A zero vector means the ball has no target. A new target restarts the 0.1 second
            // glide, which always starts from the position captured in Enter.
            if (m_DataTable.Ball.Target != Vector3.zero)
            {
                if (m_DataTable.Ball.Target != m_Position)
                {
                    m_Position = m_DataTable.Ball.Target;
                    m_MoveTimer = 0.0f;
                }
            }

            if (m_MoveTimer <= c_MoveTime)
            {
                m_MoveTimer += Time.deltaTime;
                m_TargetSystem.Position = Vector3.Lerp(m_LastPosition, m_Position, m_MoveTimer / c_MoveTime);
            }

            Color color = m_TargetSystem.Color;
            // Fraction of the fade already elapsed. After 1 second it is 0.5, which gives the
            // marker an alpha of 0.35.
            float lerpValueSpeed = m_Timer * (1.0f / m_FadeTime);
            color.a = Mathf.Lerp(m_InitialArrowAlpha, 0.0f, lerpValueSpeed);

            Renderer[] renderers = m_TargetArrow.GetComponentsInChildren<Renderer>();
            if (renderers != null)
            {
                for (int i = 0; i < renderers.Length; ++i)
                {
                    renderers[i].material.SetColor("_Color", color);
                }
            }

            color.a = Mathf.Lerp(m_InitialTargetAlpha, 0.0f, lerpValueSpeed);
            m_TargetSystem.SetTargetColor(color);

            // Spins the marker by RotationAngle degrees every frame.
            m_TargetSystem.transform.Rotate(Vector3.up, m_TargetSystem.RotationAngle);
        }

        public override void Exit()
        {
            if (m_TargetArrow != null)
            {
                Object.Destroy(m_TargetArrow);
            }

            m_TargetSystem.renderer.enabled = false;
            // Resets the marker to the system colour so the faded alpha does not carry into the
            // next state.
            m_TargetSystem.SetTargetColor(m_TargetSystem.Color);

            base.Exit();
        }

        public override void StreamAxis(Vector3 axis)
        {
            base.StreamAxis(axis);
        }
    }
}
