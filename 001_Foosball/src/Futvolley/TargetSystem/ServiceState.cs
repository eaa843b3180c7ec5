/*
 * Drives the serve aim. On entry it shows a marker in the half of the field opposite the avatar's
 * side and spawns an arrow from the avatar to it. A human player's marker starts at the centre of
 * the allowed area, while an AI player's marker keeps its current spot. The first clear stick
 * input snaps the aim to one of three zone centres, and after that the stick moves the marker
 * freely within the limits. Every input broadcasts the current aim through ShootZoneDetermined
 * with the team's identifier. Meanwhile Update shrinks and spins the marker and keeps the arrow on
 * it.
 */
using JalbeVio;
using Futvolley.Ball;
using UnityEngine;
using Futvolley.Avatar;
using Futvolley.Field;
using JalbeVio.Asset;

namespace Futvolley.TargetSystem
{
    public class ServiceState : BaseState
    {
        /// <summary>
        /// Speed of free movement, in units per second, once the first input has set the zone.
        /// </summary>
        private const float c_MoveSpeed = 9f;
        private const float c_TargetClosingTime = 2f;
        private const float c_MoveTime = .1f;

        private AssetManager m_AssetManager;
        private float m_Timer;
        private float m_Angle;
        private GameObject m_TargetArrow;

        private Vector2 m_LimitX = Vector2.zero;
        private Vector2 m_LimitZ = Vector2.zero;
        private Vector3 m_Position = Vector3.zero;

        /// <summary>
        /// The marker shrinks from this scale to m_ToScale over 2 seconds of Update.
        /// </summary>
        private Vector3 m_FromScale = new Vector3(.1f, .1f, .1f);
        private Vector3 m_ToScale = new Vector3(0, 0, 0);
        /// <summary>
        /// Added to the spin angle every frame, so the marker spins faster the longer the serve
        /// lasts.
        /// </summary>
        private float m_AddAngle = 0.003f;
        private bool m_FirstAxisSet = false;

        public ServiceState(TargetSystem ts, DataTable dt)
                    :base(ts, dt)
        {
            Singleton<AssetManager>.GetInstance(ref m_AssetManager);
        }

        private Vector3 m_LastPosition = Vector3.zero;
        private float m_MoveTimer = 0.0f;

        public override void Enter()
        {
            base.Enter();

            m_TargetSystem.renderer.enabled = true;

            m_TargetSystem.Scale = m_FromScale;

            IField field           = m_DataTable.Field;
            // The field bounds are 2D, with y standing for the world Z axis. Both Z limits are
            // pulled in to 96% of the field.
            m_LimitZ               = new Vector2(field.BottomLeftBound.y * .96f, field.TopRightBound.y * .96f);

            float posX = 0;
            float posZ = (field.BottomLeftBound.y * .96f + field.TopRightBound.y * .96f) / 2;

            if (m_TargetSystem.AvatarController.IsLeftSide)
            {
                // A left-side avatar serves into positive X. With a TopRightBound.x of 10 the
                // limits are 5 to 9.7, and the start X is their midpoint, 7.35. A right-side
                // avatar mirrors this on the negative side.
                m_LimitX = new Vector2(field.TopRightBound.x / 2, field.TopRightBound.x * .97f);
                posX = (field.TopRightBound.x / 2 + field.TopRightBound.x * .97f) / 2;
            }
            else
            {
                m_LimitX = new Vector2(field.BottomLeftBound.x * .97f, field.BottomLeftBound.x / 2);
                posX = (field.BottomLeftBound.x * .97f + field.BottomLeftBound.x / 2) / 2;
            }

            if (!m_TargetSystem.AIEnabled)
            {
                m_Position = new Vector3(posX, .01f, posZ);
            }
            else
            {
                // Under AI control the marker keeps the X and Z it already has.
                m_Position = new Vector3(m_TargetSystem.Position.x, .01f, m_TargetSystem.Position.z);
            }

            m_TargetArrow = m_AssetManager.InstantiatePrefab("Prefabs/Gameplay/Target/TargettingArrow");
            if (m_TargetArrow)
            {
                Color targetColor = m_TargetSystem.Color;

                Renderer[] renderers = m_TargetArrow.GetComponentsInChildren<Renderer>();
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

                m_TargetArrow.transform.position = arrowPos;
                m_TargetArrow.name = "TargettingArrow_Avatar_" + m_TargetSystem.AvatarController.AvatarID + "_Service";
                
                Vector3 direction = m_Position - m_TargetSystem.AvatarController.Position;

                m_TargetArrow.transform.LookAt(m_TargetSystem.Position);
                // On its first frame, Update replaces this scale with the X-and-Z scaling used by
                // the other states.
                m_TargetArrow.transform.localScale = new Vector3(1, 1, direction.magnitude * m_TargetSystem.ShootScaleFactor);

                m_TargetArrow.transform.parent = m_TargetSystem.Root;
            }

            m_TargetSystem.Position = m_Position;

            m_LastPosition = m_Position;
            // The spin starts at the shared RotationAngle and then grows by m_AddAngle each frame
            // in Update.
            m_Angle = m_TargetSystem.RotationAngle;

            
        }

        public override void Update()
        {
            base.Update();

            Vector3 arrowPos = m_TargetSystem.AvatarController.Position;
            arrowPos.y = m_TargetSystem.Position.y;
            m_TargetArrow.transform.position = arrowPos;

            Vector3 direction = m_TargetSystem.Position - m_TargetSystem.AvatarController.Position;

            m_TargetArrow.transform.LookAt(m_TargetSystem.Position);
            m_TargetArrow.transform.localScale = new Vector3(direction.magnitude * m_TargetSystem.ShootScaleFactor, 1, direction.magnitude * m_TargetSystem.ShootScaleFactor);
        
            m_Timer += Time.deltaTime;
            // After 1 second the scale is 0.05, and after 2 seconds it is zero. Vector3.Lerp
            // clamps any time beyond that.
            m_TargetSystem.Scale = Vector3.Lerp(m_FromScale, m_ToScale, m_Timer *.5f);
            m_TargetSystem.transform.Rotate(Vector3.up, m_Angle);
            m_Angle += m_AddAngle;

            // Before the first stick input the marker stays put. After it, the marker glides from
            // the Enter position to the chosen zone centre over 0.1 seconds. m_MoveTimer is not
            // reset anywhere in this class, so this glide happens only once.
            if (m_FirstAxisSet)
            {
                if (m_MoveTimer <= c_MoveTime)
                {
                    m_MoveTimer += Time.deltaTime;
                    m_TargetSystem.Position = Vector3.Lerp(m_LastPosition, m_Position, m_MoveTimer / c_MoveTime);
                }
            }
        }

        public override void Exit()
        {
            Object.Destroy(m_TargetArrow);

            base.Exit();
        }

        public override void StreamAxis(Vector3 axis)
        {
            base.StreamAxis(axis);

            if (!m_FirstAxisSet)
            {
                // The zone row defaults to the middle (1). Pushing the stick up picks row 2,
                // pushing it down picks row 0, and a push to the right locks in the middle row.
                // Any other input leaves the aim unlocked, so a later call can still choose.
                int at = 1;
                if (axis.z > .3f)
                {
                    m_FirstAxisSet = true;
                    at = 2;
                }
                else if (axis.z < -.3f)
                {
                    m_FirstAxisSet = true;
                    at = 0;
                }
                else if (axis.x > .3f)
                {
                    m_FirstAxisSet = true;
                }

                // The index 1 + 3*row + 9 picks the middle cell of depth layer 1. For row 2 that
                // is entry 16.
                m_Position = m_TargetSystem.ShootZoneCenters[1 + 3 * at + 9];
            }
            else if (m_MoveTimer >= c_MoveTime)
            {
                // Free movement waits until the first glide has finished. The marker then moves
                // with the stick at c_MoveSpeed and is clamped, and m_Position keeps the clamped
                // value for the event below.
                m_TargetSystem.Position += axis * c_MoveSpeed * Time.deltaTime;

                m_Position.x = Mathf.Clamp(m_TargetSystem.Position.x, m_LimitX.x, m_LimitX.y);
                m_Position.z = Mathf.Clamp(m_TargetSystem.Position.z, m_LimitZ.x, m_LimitZ.y);

                m_TargetSystem.Position = m_Position;
            }

            Singleton<NotifierManager>.Instance.SendEvent(MelvoNia.Constants.Event.EEvent.ShootZoneDetermined, m_Position, m_TargetSystem.AvatarController.Team.TeamIdentifier);
        }
    }
}
