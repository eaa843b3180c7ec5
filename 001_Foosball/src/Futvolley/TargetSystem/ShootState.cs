/*
 * Aims a shot at one of the zone centres held by the TargetSystem, arranged as a 3×3×3 grid and
 * indexed as column plus 3 times sub-zone plus 9 times depth layer. The stick picks the column
 * and, on the first clear input, the sub-zone. For a human player, the time the gauge has run
 * picks the depth layer. Update eases the marker toward the chosen centre and keeps an arrow from
 * the avatar pointing at it. Early stick input also broadcasts a provisional zone through
 * ShootZoneDetermined.
 */
using JalbeVio;
using JalbeVio.Asset;
using Futvolley.Ball;
using UnityEngine;

namespace Futvolley.TargetSystem
{
    public class ShootState : BaseState
    {
        const float c_MoveTime  = .1f;

        private AssetManager m_AssetManager;
        private GameObject m_ShootTargetArrow;
        /// <summary>
        /// Grid coordinates into ShootZoneCenters, each from 0 to 2. The defaults start at the
        /// middle column and middle sub-zone of depth layer 0.
        /// </summary>
        private int m_TargetZoneX = 0;
        private int m_TargetZoneZ = 1;
        private int m_TargetSubZone = 1;
        private Vector3 m_Position = Vector3.zero;
        private float m_Timer;
        private Vector3 m_LastPosition = Vector3.zero;
        private bool m_FirstAxisSet = false;

        public ShootState(TargetSystem ts, DataTable dt)
                        :base(ts, dt)
        {
            Singleton<AssetManager>.GetInstance(ref m_AssetManager);
        }

        public override void Enter()
        {
            base.Enter();

            m_TargetSystem.Scale = new Vector3(.1f, .1f, .1f);

            m_TargetSystem.renderer.enabled = true;

            ShootInit();
            
            // With the defaults the index is 1 + 3*1 + 0 = 4.
            m_Position = m_TargetSystem.ShootZoneCenters[m_TargetZoneZ + 3 * m_TargetSubZone + m_TargetZoneX * 9];

            m_TargetSystem.Position = m_Position;
            m_TargetSystem.Gauge = 0.0f;
            m_TargetSystem.GaugeUsed = true;
        }

        public override void Update()
        {
            base.Update();

            if (!m_TargetSystem.AIEnabled)
            {
                // Only a human player's gauge sets the depth layer. Past 0.3 seconds it is layer
                // 2, past 0.15 seconds layer 1, and otherwise layer 0.
                if (m_TargetSystem.GaugeUsed)
                {
                    m_TargetSystem.Gauge += Time.deltaTime;
                }

                if (m_TargetSystem.Gauge > .3f)
                {
                    m_TargetZoneX = 2;
                }
                else if (m_TargetSystem.Gauge > .15f)
                {
                    m_TargetZoneX = 1;
                }
                else
                {
                    m_TargetZoneX = 0;
                }

                // The ease restarts from the current position every frame with t = deltaTime*10.
                // At 60 frames per second the marker covers about a sixth of the remaining
                // distance each frame, rather than reaching the centre in a fixed time.
                m_LastPosition = m_TargetSystem.Position;
                m_Timer = 0;

                m_Position = m_TargetSystem.ShootZoneCenters[m_TargetZoneZ + 3 * m_TargetSubZone + m_TargetZoneX * 9];

                if (m_Timer <= c_MoveTime)
                {
                    m_Timer += Time.deltaTime * 10.0f;
                    m_TargetSystem.Position = Vector3.Lerp(m_LastPosition, m_Position, m_Timer);
                }
            }

            m_TargetSystem.transform.Rotate(Vector3.up, m_TargetSystem.RotationAngle);

            Vector3 positionOfTarggeter = m_TargetSystem.AvatarController.Position;
            positionOfTarggeter.y = m_TargetSystem.Position.y;

            m_ShootTargetArrow.transform.position = positionOfTarggeter;

            Vector3 direction = m_TargetSystem.Position - m_TargetSystem.AvatarController.Position;

            m_ShootTargetArrow.transform.LookAt(m_TargetSystem.Position);
            m_ShootTargetArrow.transform.localScale = new Vector3(direction.magnitude * m_TargetSystem.ShootScaleFactor, 1, direction.magnitude * m_TargetSystem.ShootScaleFactor);
        }

        public override void Exit()
        {
            Object.Destroy(m_ShootTargetArrow);

            m_TargetSystem.renderer.enabled = false;

            base.Exit();
        }

        public override void StreamAxis(Vector3 axis)
        {
            base.StreamAxis(axis);

            // Until the aim locks, each input re-picks the sub-zone from the stick and reports the
            // middle cell of depth layer 1 for that sub-zone. The aim locks on a clear up or down
            // push, or when a call arrives while the depth layer is 1.
            if (!m_FirstAxisSet)
            {
                if (axis.z > .3f)
                {
                    m_FirstAxisSet = true;
                    m_TargetSubZone = 2;
                }
                else if (axis.z < -.3f)
                {
                    m_FirstAxisSet = true;
                    m_TargetSubZone = 0;
                }
                else
                {
                    m_TargetSubZone = 1;
                }

                if (m_TargetZoneX == 1)
                {
                    m_FirstAxisSet = true;
                }

                Singleton<NotifierManager>.Instance.SendEvent(MelvoNia.Constants.Event.EEvent.ShootZoneDetermined, m_TargetSystem.ShootZoneCenters[(1) + 3 * m_TargetSubZone + 9], m_TargetSystem.AvatarController.Team.TeamIdentifier);
            }
            
            // The column follows the stick on every call, using the same ±0.3 threshold. For
            // example, up with sub-zone 2 and layer 1 gives index 2 + 6 + 9 = 17.
            if (axis.z > .3f)
            {
                m_TargetZoneZ = 2;
            }
            else if (axis.z < -.3f)
            {
                m_TargetZoneZ = 0;
            }
            else
            {
                m_TargetZoneZ = 1;
            }
        }

        private void ShootInit()
        {
            if (!m_TargetSystem.AIEnabled)
            {
                // This aim point only sizes the initial arrow. Enter replaces m_Position with the
                // grid centre right after this method returns.
                m_Position = m_TargetSystem.ShootZoneCenters[m_TargetZoneZ + m_TargetZoneX * 3];
            }

            m_ShootTargetArrow = m_AssetManager.InstantiatePrefab("Prefabs/Gameplay/Target/TargettingArrow");
            if (m_ShootTargetArrow)
            {
                Color targetColor = m_TargetSystem.Color;

                Renderer[] renderers = m_ShootTargetArrow.GetComponentsInChildren<Renderer>();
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

                m_ShootTargetArrow.transform.position = arrowPos;
                m_ShootTargetArrow.name = "TargettingArrow_Avatar_" + m_TargetSystem.AvatarController.AvatarID + "_Shoot";

                Vector3 direction = m_Position - m_TargetSystem.AvatarController.Position;

                m_ShootTargetArrow.transform.LookAt(m_TargetSystem.Position);
                m_ShootTargetArrow.transform.localScale = new Vector3(direction.magnitude * m_TargetSystem.ShootScaleFactor, 1, direction.magnitude * m_TargetSystem.ShootScaleFactor);
                // The arrow is parented under the target system's root, and Exit destroys it.
                m_ShootTargetArrow.transform.parent = m_TargetSystem.Root;
            }
        }
    }
}
