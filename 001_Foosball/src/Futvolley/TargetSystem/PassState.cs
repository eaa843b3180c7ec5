/*
 * Lets a player aim a pass at a teammate. On entry it finds the other avatar on the team, limits
 * the aim to the player's own half of the field, and spawns an arrow from the avatar to the
 * marker. While the gauge runs the aim radius grows, and each stick input places the marker at the
 * teammate's position, offset by that radius in one of eight directions. Update glides the marker
 * to that point over 0.1 seconds and keeps the arrow pointing at it. Exit destroys the arrow and
 * hides the marker.
 */
using Futvolley.Ball;
using Futvolley.Field;
using JalbeVio;
using JalbeVio.Asset;
using UnityEngine;
using Futvolley.Avatar;

namespace Futvolley.TargetSystem
{
    public class PassState : BaseState
    {
        /// <summary>
        /// Radius of the offset around the teammate. It grows from c_MinRadius to c_MaxRadius as
        /// the gauge fills.
        /// </summary>
        private const float c_MinRadius = 0.0f;
        private const float c_MaxRadius = 4.0f;
        private const float c_MoveTime = .1f;

        private AssetManager m_AssetManager;
        private Vector3 m_Position = Vector3.zero;
        private Vector3 m_LastPosition = Vector3.zero;
        private AvatarController m_Other;
        private GameObject m_PassTargetArrow;
        private float m_Timer;
        private Vector2 m_LimitX = Vector2.zero;
        private Vector2 m_LimitZ = Vector2.zero;
        private float m_Radius = 1.0f;

        public PassState(TargetSystem ts, DataTable dt)
                        :base(ts, dt)
        {
            Singleton<AssetManager>.GetInstance(ref m_AssetManager);
        }

        public override void Enter()
        {
            base.Enter();

            m_TargetSystem.Scale = new Vector3(.1f, .1f, .1f);

            m_TargetSystem.renderer.enabled = true;

            IField field = m_DataTable.Field;

            PassInit(field);

            m_TargetSystem.Position = m_Position;
            // The gauge restarts at zero, so the radius starts at c_MinRadius. GaugeUsed lets
            // Update keep filling it.
            m_TargetSystem.Gauge = 0.0f;
            m_TargetSystem.GaugeUsed = true;
        }

        public override void Update()
        {
            base.Update();

            if (m_TargetSystem.GaugeUsed)
            {
                m_TargetSystem.Gauge += Time.deltaTime;

                // The gauge counts seconds, so the factor 2.5 fills the radius in 0.4 seconds. At
                // a gauge of 0.2 the value is 0.5 and the radius is 2.
                float value = m_TargetSystem.Gauge * 2.5f;
                value = Mathf.Clamp(value, 0, 1);

                m_Radius = Mathf.Lerp(c_MinRadius, c_MaxRadius, value);
            }

            // Each StreamAxis call resets m_Timer, so a new aim point is reached 0.1 seconds
            // later. The clamp keeps the points along the way inside the same limits.
            if (m_Timer <= c_MoveTime)
            {
                m_Timer += Time.deltaTime;
                Vector3 pos = Vector3.Lerp(m_LastPosition, m_Position, m_Timer / c_MoveTime);
                pos.x = Mathf.Clamp(pos.x, m_LimitX.x, m_LimitX.y);
                pos.z = Mathf.Clamp(pos.z, m_LimitZ.x, m_LimitZ.y);
                m_TargetSystem.Position = pos;
            }

            m_TargetSystem.transform.Rotate(Vector3.up, m_TargetSystem.RotationAngle);

            // The arrow is rebuilt every frame from the avatar's position at the marker's height,
            // so it follows both the moving avatar and the moving marker.
            Vector3 arrowPos    = m_TargetSystem.AvatarController.Position;
            arrowPos.y          = m_TargetSystem.Position.y;

            m_PassTargetArrow.transform.position = arrowPos;

            Vector3 direction = m_TargetSystem.Position - m_TargetSystem.AvatarController.Position;

            m_PassTargetArrow.transform.LookAt(m_TargetSystem.Position);
            m_PassTargetArrow.transform.localScale = new Vector3(direction.magnitude * m_TargetSystem.PassScaleFactor, 1, direction.magnitude * m_TargetSystem.PassScaleFactor);
        }

        public override void Exit()
        {
            Object.Destroy(m_PassTargetArrow);

            m_TargetSystem.renderer.enabled = false;

            base.Exit();
        }

        public override void StreamAxis(Vector3 axis)
        {
            base.StreamAxis(axis);

            Vector3 moveVector = new Vector3(0, 0, 0);

            // Maps the stick to one of eight directions using a 0.4 threshold per axis. Diagonals
            // are normalised so every direction reaches the same radius. If both axes are inside
            // the threshold, or either sits exactly on a threshold value, the vector stays zero
            // and the aim sits on the teammate.
            if (axis.x > 0.4f && axis.z > 0.4f)
            {
                 moveVector = new Vector3(1, 0, 1).NormalizedSafe();
            }
            else if (axis.x > 0.4f && axis.z < 0.4f && axis.z > -0.4f)
            {
                moveVector = new Vector3(1, 0, 0);
            }
            else if (axis.x > 0.4f && axis.z < -0.4f)
            {
                moveVector = new Vector3(1, 0, -1).NormalizedSafe();
            }
            else if (axis.x < 0.4f && axis.x > -0.4f && axis.z < -0.4f)
            {
                moveVector = new Vector3(0, 0, -1);
            }
            else if (axis.x < -0.4f && axis.z < -0.4f)
            {
                moveVector = new Vector3(-1, 0, -1).NormalizedSafe();
            }
            else if (axis.x < -0.4f && axis.z > -0.4f && axis.z < 0.4f)
            {
                moveVector = new Vector3(-1, 0, 0);
            }
            else if (axis.x < -0.4f && axis.z > 0.4f)
            {
                moveVector = new Vector3(-1, 0, 1).NormalizedSafe();
            }
            else if (axis.x < 0.4f && axis.x > -0.4f && axis.z > 0.4f)
            {
                moveVector = new Vector3(0, 0, 1);
            }

            // The offset is measured from the teammate's current position. Growth of the radius
            // only shows once a new axis sample arrives.
            moveVector *= m_Radius;

            m_Position = m_Other.Position + moveVector;
            // Height is fixed at 0.01 whatever the teammate's height.
            m_Position.y = 0.01f;

            m_Position.x = Mathf.Clamp(m_Position.x, m_LimitX.x, m_LimitX.y);
            m_Position.z = Mathf.Clamp(m_Position.z, m_LimitZ.x, m_LimitZ.y);

            // The glide starts from wherever the marker is now, so a new input in the middle of a
            // glide continues smoothly from there.
            m_LastPosition = m_TargetSystem.Position;
            m_Timer = 0;
        }

        private AvatarController GetTheOtherAvatar()
        {
            // Expects the team to hold at least two avatars. It returns index 0 unless that is
            // this avatar, in which case it returns index 1.
            AvatarController[] avatarArray = m_TargetSystem.AvatarController.Team.Avatars;

            if (avatarArray[0] != m_TargetSystem.AvatarController)
            {
                return avatarArray[0];
            }

            return avatarArray[1];
        }

        private void PassInit(IField field)
        {
            if (m_TargetSystem.AvatarController.IsLeftSide)
            {
                // A left-side avatar aims between the field's left bound and -0.25, and a
                // right-side one between 0.25 and the right bound. Z is held within ±5.9.
                m_LimitX = new Vector2(field.BottomLeftBound.x, -(0.25f));
            }
            else
            {
                m_LimitX = new Vector2(0.25f, field.TopRightBound.x);
            }

            m_LimitZ = new Vector2(-5.9f, 5.9f);

            m_Other = GetTheOtherAvatar();
            // The aim starts on the teammate and m_LastPosition matches it, so the first frame
            // does not glide.
            m_Position = m_Other.Position;
            m_Position.y = 0.01f;

            m_LastPosition = m_Position;

            m_PassTargetArrow = m_AssetManager.InstantiatePrefab("Prefabs/Gameplay/Target/TargettingArrow");
            if (m_PassTargetArrow)
            {
                Color targetColor = m_TargetSystem.Color;

                Renderer[] renderers = m_PassTargetArrow.GetComponentsInChildren<Renderer>();
                if (renderers != null)
                {
                    for (int i = 0; i < renderers.Length; ++i)
                    {
                        float alpha = renderers[i].material.color.a;

                        targetColor.a = alpha;
                        renderers[i].material.color = targetColor;
                        renderers[i].material.renderQueue = 3003;
                    }
                }

                Vector3 arrowPos = m_TargetSystem.AvatarController.Position;
                arrowPos.y = m_TargetSystem.Position.y;

                m_PassTargetArrow.transform.position = arrowPos;
                m_PassTargetArrow.name = "TargettingArrow_Avatar_" + m_TargetSystem.AvatarController.AvatarID + "_Pass";

                Vector3 direction = m_Position - m_TargetSystem.AvatarController.Position;

                m_PassTargetArrow.transform.LookAt(m_TargetSystem.Position);
                m_PassTargetArrow.transform.localScale = new Vector3(direction.magnitude * m_TargetSystem.PassScaleFactor, 1, direction.magnitude * m_TargetSystem.PassScaleFactor);
                // The arrow is parented to the target system's root, yet Update still sets its
                // world position every frame.
                m_PassTargetArrow.transform.parent = m_TargetSystem.Root;
            }
        }
    }
}
