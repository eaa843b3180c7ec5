/*
 * Turns a human-style vehicle's steering velocity into avatar move commands and a twist of the
 * spine bone. Each Move call scales speed by m_AvatarSpeed. With look enabled, it picks forward,
 * strafe or backwalk relative to LookDir. LateUpdate turns the spine toward LookDir while the
 * vehicle cannot move and look is enabled, and eases it back to the avatar's forward otherwise.
 * Avatar must be assigned before Start, which reads its transform to find the spine bone.
 */
using UnityEngine;
using JalbeVio;
using Sports.Steering;
using Metegol.Avatar;
using static MelvoNia.Constants.Game;
using JalbeVio.Pause;

namespace Metegol.Steering
{
    public class AvatarVehicle : HumanVehicle
    {
        IAvatar m_Avatar;
        PauseManager m_PauseManager;

        [SerializeField]
        bool m_LookEnabled;

        Transform m_SpineTransform;

        [SerializeField]
        bool m_DebugLog;

        #region Virtual methods

        override protected void Start()
        {
            base.Start();

            // The pause manager is fetched here and read by both collision callbacks, so
            // collisions that arrive before Start would find it unset.
            Singleton<PauseManager>.GetInstance(ref m_PauseManager);

            m_SpineTransform = Finder.FindTransform(Avatar.Transform, "BipedMan Spine1");
        }

        protected void OnCollisionEnter(Collision collisionInfo)
        {
            // While the Game layer is paused, any velocity a contact gave the rigidbody is cleared
            // at once, so a paused avatar is not pushed around.
            if (m_PauseManager.IsLayerPaused(PauseManager.ELayer.Game))
            {
                rigidbody.velocity = Vector3.zero;
                rigidbody.angularVelocity = Vector3.zero;
            }
        }

        protected void OnCollisionStay(Collision collisionInfo)
        {
            if (m_PauseManager.IsLayerPaused(PauseManager.ELayer.Game))
            {
                rigidbody.velocity = Vector3.zero;
                rigidbody.angularVelocity = Vector3.zero;
            }
        }

        override protected void LateUpdate()
        {
            base.LateUpdate();

            // Vector3.Slerp clamps its factor to 0..1, so the spine twist eases toward its target
            // over several frames whichever branch runs.
            if (!CanMove && m_LookEnabled)
            {
                LookTarget();
            }
            else
            {
                UnLookTarget();
            }
        }

        override protected void Move(float elapsedTime)
        {
            if (m_Velocity != Vector3.zero)
            {
                if (!m_LookEnabled)
                {
                    MoveWithoutLookTarget();
                }
                else 
                {
                    MoveWithLookTarget();
                }
            }
            else
            {
                // A zero velocity still sends an explicit zero move, so the avatar is told to stop
                // and does not keep its last command.
                m_Avatar.Move(Vector3.zero, EMoveType.NormalWithoutTurnBack);
            }
        }
        #endregion

        #region Utility methods
        protected void MoveWithoutLookTarget()
        {
            // Speed
            float speedPercent = m_Speed / 7f;

            // m_Speed is divided by 7 to get a fraction. If m_AvatarSpeed is below 1 it caps that
            // fraction, and if above 1 it sets a floor with a ceiling of 1.4. For example, m_Speed
            // 3.5 gives 0.5, which a cap of 0.4 lowers to 0.4 and a floor of 1.2 raises to 1.2;
            // between 0.99 and 1.01 the fraction is left unclamped.
            if (m_AvatarSpeed < 0.99f)
            {
                speedPercent = Mathf.Clamp(speedPercent, 0.0f, m_AvatarSpeed);
            }
            else if (m_AvatarSpeed > 1.01f)
            {
                speedPercent = Mathf.Clamp(speedPercent, m_AvatarSpeed, 1.4f);
            }

            // At 0.1 or slower no move is sent at all this step.
            if (m_Speed > 0.1f)
            {
                m_Avatar.Move(m_Velocity.NormalizedSafe() * speedPercent, EMoveType.NormalWithoutTurnBack);
            }           
        }

        [SerializeField]
        Vector3 m_LookDir = Vector3.forward;
        /// <summary>
        /// Eased copy of m_LookDir that the spine twist actually follows.
        /// </summary>
        Vector3 m_CurrentLookDir = Vector3.forward;

        protected void MoveWithLookTarget()
        {
            // Speed
            float speedPercent = m_Speed / 7f;

            if (m_AvatarSpeed < 0.99f)
            {
                speedPercent = Mathf.Clamp(speedPercent, 0.0f, m_AvatarSpeed);
            }
            else if (m_AvatarSpeed > 1.01f)
            {
                speedPercent = Mathf.Clamp(speedPercent, m_AvatarSpeed, 1.4f);
            }

            // Direction
            float alignment = Vector3.Dot(m_LookDir, m_Velocity.NormalizedSafe());

            if (alignment > 0.707f)             // 0.707f ~= cos(45 degress)  
            {
                if (m_Speed > 0.1f)
                {
                    m_Avatar.Move(m_LookDir * speedPercent, EMoveType.NormalWithoutTurnBack);
                }
                else
                {
                    m_Avatar.Move(Vector3.zero, EMoveType.NormalWithoutTurnBack);
                }
            }
            else if(alignment > -0.707f)        // -0.707f ~= cos(135 degrees)
            {
                // For LookDir (0,0,1) the cross product is (-1,0,0), so a positive dot means the
                // velocity leans toward that side and StrafeLeft is chosen. Strafes pass the unit
                // LookDir without speedPercent.
                Vector3 forceRight = Vector3.Cross(m_LookDir, Vector3.up);
                alignment = Vector3.Dot(forceRight, m_Velocity.NormalizedSafe());

                if (alignment > 0)
                {
                    m_Avatar.Move(m_LookDir, EMoveType.StrafeLeft);
                }
                else
                {
                    m_Avatar.Move(m_LookDir, EMoveType.StrafeRight);
                }
            }
            else
            {
                // Beyond 135 degrees from LookDir, the avatar walks backward along the reverse of
                // LookDir.
                m_Avatar.Move(-m_LookDir * speedPercent, EMoveType.Backwalk);
            }           
        }

        protected void LookTarget()
        {
            // Vector3.Angle is unsigned and 0..180, so a target more than 100 degrees off the
            // body's forward is replaced by the forward itself.
            if (Vector3.Angle(m_LookDir, Avatar.Forward) > 100f)
            {
                m_LookDir = Avatar.Forward;
            }

            // At 60 frames per second the factor is about 0.052, so the look direction closes
            // about 5 percent of the gap each frame.
            m_CurrentLookDir = Vector3.Slerp(m_CurrentLookDir, m_LookDir, Mathf.PI * Time.deltaTime);

            float angle = Mathf.Clamp(Vector3.Angle(m_CurrentLookDir, Avatar.Forward), 0, 60);

            // The twist's sign comes from which side of the body's right axis the look direction
            // lies on. The clamp caps the twist at 60 degrees.
            angle *= Mathf.Sign(Vector3.Dot(m_CurrentLookDir, Avatar.Transform.right));

            // The yaw is multiplied onto the spine's current rotation rather than replacing it.
            m_SpineTransform.rotation = Quaternion.Euler(new Vector3( 0f, angle, 0f)) * m_SpineTransform.rotation;
        }
        
        protected void UnLookTarget()
        {
            // Easing back uses twice the rate, about 0.105 per frame at 60 frames per second, and
            // allows up to 80 degrees of twist.
            m_CurrentLookDir = Vector3.Slerp(m_CurrentLookDir, Avatar.Forward, 2f *Mathf.PI * Time.deltaTime);

            float angle = Mathf.Clamp(Vector3.Angle(m_CurrentLookDir, Avatar.Forward), 0, 80);

            angle *= Mathf.Sign(Vector3.Dot(m_CurrentLookDir, Avatar.Transform.right));

            m_SpineTransform.rotation = Quaternion.Euler(new Vector3( 0f, angle, 0f)) * m_SpineTransform.rotation;
        }

        #endregion

        #region Properties
        /// <summary>
        /// The Avatar behind this steering behaviour.
        /// </summary>
        public IAvatar Avatar
        {
            get
            {
                return m_Avatar;
            }
            set
            {
                m_Avatar = value;
            }
        }
        #endregion

        #region public mehtods
        [SerializeField]
        float m_AvatarSpeed = 1f;

        public void SetSpeed(float avatarSpeed)
        {
            // Stored in 0..2. The clamping in the move methods treats 1 as normal speed.
            m_AvatarSpeed = Mathf.Clamp(avatarSpeed, 0f, 2f);
        }

        public void SetMinSpeed(float avatarMinSpeed)
        {
            // Can only raise the speed. With a current 0.5 and a minimum of 0.8 the result is 0.8,
            // while a current 1.5 stays 1.5.
            m_AvatarSpeed = Mathf.Max(m_AvatarSpeed,Mathf.Clamp(avatarMinSpeed, 0f, 2f));
        }

        public float GetCurrentSpeed()
        {
            // Reports m_Speed/7 capped at m_AvatarSpeed. Unlike the move methods, it applies no
            // floor above 1.
            return Mathf.Clamp(m_Speed / 7f, 0f, m_AvatarSpeed);
        }

        public bool LookEnabled
        {
            get
            {
                return m_LookEnabled;
            }

            set
            {
                m_LookEnabled = value;
            }
        }

        public bool DebugLog
        {
            get
            {
                return m_DebugLog;
            }
        }
        public void LookAt(Vector3 direction)
        {
            // Turns the avatar itself toward direction at a rate of pi times the frame time.
            // LookDir and the spine are left unchanged.
            Avatar.Orient(direction, Time.deltaTime * Mathf.PI);
        }

        public Vector3 LookDir
        {
            get
            {
                return m_LookDir; 
            }

            set
            {
                // Values set here go through NoY and NormalizedSafe, so the dot-product thresholds
                // in MoveWithLookTarget compare unit vectors. A value set on the serialized field
                // does not go through this step.
                m_LookDir = value.NoY().NormalizedSafe();
            }
        }
        #endregion
    }
}
