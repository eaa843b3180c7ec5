/*
 * Turns steering-vehicle motion into avatar move commands and twists the spine toward a look
 * direction. Move chooses plain movement, or look-directed forward, strafe and backwalk moves,
 * from the angle between velocity and LookDir. After base.LateUpdate, the spine turns toward
 * LookDir while the vehicle can't move and look is enabled; otherwise it eases back to the
 * avatar's forward. While the Game pause layer is paused, the collision callbacks zero the
 * rigidbody's motion. Avatar must be set before Start, since Start searches its transform for the
 * spine bone.
 */
using Foosball.Avatar;
using static MelvoNia.Constants.Game;
using UnityEngine;
using JalbeVio;
using JalbeVio.Pause;
using Sports.Steering;

namespace Foosball.Steering
{
    public class AvatarVehicle : HumanVehicle
    {
        #region Variables

        /// <summary>
        /// Upper bound, in degrees, on the spine's yaw away from the avatar's forward; LookTarget
        /// and UnLookTarget both use it.
        /// </summary>
        private const float     c_MaxSpineRotation = 50f;

        private IAvatar         m_Avatar;
        private PauseManager    m_PauseManager;

        /// <summary>
        /// Selects MoveWithLookTarget in Move, and spine turning in LateUpdate when the vehicle
        /// can't move.
        /// </summary>
        [SerializeField] private bool  m_LookEnabled = false;

        private Transform m_SpineTransform;

        /// <summary>
        /// Values below 0.99 cap the scaled speed at this value. Values above 1.01 raise it to at
        /// least this value, up to 1.4. Values in between leave it unchanged. SetSpeed and
        /// SetMinSpeed keep it within [0,2].
        /// </summary>
        [SerializeField] private float m_AvatarSpeed = 1f;
        
        /// <summary>
        /// The LookDir setter flattens this to the horizontal plane and normalizes it.
        /// </summary>
        [SerializeField] private Vector3 m_LookDir = Vector3.forward;
        /// <summary>
        /// Smoothed direction that the spine actually follows; each frame it is slerped toward
        /// m_LookDir or toward the avatar's forward.
        /// </summary>
        private Vector3  m_CurrentLookDir  = Vector3.forward;

        [SerializeField]
        private bool    m_DebugLog = false;

        #endregion Variables

        #region Unity_Methods

        override protected void Start()
        {
            base.Start();

            m_PauseManager = Singleton<PauseManager>.GetInstance();
            // The spine bone is looked up once here, and LateUpdate rotates it every frame.
            m_SpineTransform = JalbeVio.Finder.FindTransform( Avatar.Transform , "BipedMan Spine1" , false );
        }

        /// <summary>
        /// While the Game layer is paused, contact zeroes both linear and angular velocity, so
        /// collisions leave the body at rest.
        /// </summary>
        protected void OnCollisionEnter( Collision collisionInfo )
        {
            if( m_PauseManager.IsLayerPaused( PauseManager.ELayer.Game ) )
            {
                rigidbody.velocity = Vector3.zero;
                rigidbody.angularVelocity = Vector3.zero;
            }
        }

        /// <summary>
        /// Repeats the zeroing on every frame the contact lasts.
        /// </summary>
        protected void OnCollisionStay( Collision collisionInfo )
        {
            if( m_PauseManager.IsLayerPaused( PauseManager.ELayer.Game ) )
            {
                rigidbody.velocity = Vector3.zero;
                rigidbody.angularVelocity = Vector3.zero;
            }
        }

        override protected void LateUpdate()
        {
            base.LateUpdate();

            // Spine turning runs after base.LateUpdate has finished.
            if( !CanMove && m_LookEnabled )
            {
                LookTarget();
            }
            else
            {
                UnLookTarget();
            }
        }

        #endregion Unity_Methods
        
        #region Public_Methods

        override protected void Move( float elapsedTime )
        {
            // A zero velocity sends an explicit zero move to the avatar.
            if( m_Velocity != Vector3.zero )
            {
            	if( !m_LookEnabled )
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
                m_Avatar.Move( Vector3.zero , EMoveType.NormalWithoutTurnBack );
            }
        }

        protected void MoveWithoutLookTarget()
        {
            // Speed/7f because Vehicle MaxSpeed is 7 , and avatar max speed is comprise between [0,1]
            // so I clamp it to be comprise between [0,1]
            // and I modulate it with m_Speed proportion relative to the Vehicle.MaxSpeed
            float avatarSpeed = (m_Speed / 7f);

            // Example: m_Speed 3.5 gives 0.5. That becomes 0.4 with m_AvatarSpeed 0.4, 1.2 with
            // 1.2, and stays 0.5 with 1.0.
            if( m_AvatarSpeed < 0.99f )       avatarSpeed = Mathf.Clamp( avatarSpeed , 0f , m_AvatarSpeed );
            else if( m_AvatarSpeed > 1.01f)   avatarSpeed = Mathf.Clamp( avatarSpeed , m_AvatarSpeed , 1.4f );
            
            // At 0.1 or below, no move is sent this step.
            if( m_Speed > 0.1f ) 
            {
                m_Avatar.Move( m_Velocity.NormalizedSafe() * avatarSpeed , EMoveType.NormalWithoutTurnBack );
            }
        }

        protected void MoveWithLookTarget()
        {
            // Speed/7f because Vehicle MaxSpeed is 7 , and avatar max speed is comprise between [0,1]
            // so I clamp it to be comprise between [0,1]
            // and I modulate it with m_Speed proportion relative to the Vehicle.MaxSpeed
            float avatarSpeed = (m_Speed / 7f);

            if( m_AvatarSpeed < 0.99f )       avatarSpeed = Mathf.Clamp( avatarSpeed , 0f , m_AvatarSpeed );
            else if( m_AvatarSpeed > 1.01f)   avatarSpeed = Mathf.Clamp( avatarSpeed , m_AvatarSpeed , 1.4f );
            
            // With unit vectors, this dot is the cosine of the angle between them, and 0.707 is
            // about cos 45°. Forward covers up to 45°, strafe covers 45° to 135°, and backwalk
            // covers anything beyond.
            float dotDir = Vector3.Dot( m_LookDir , m_Velocity.NormalizedSafe() );

            if( (dotDir > 0.707f) )
            {
                if( m_Speed > 0.1f ) 
                {
                    // Moves along m_LookDir rather than along the velocity.
                    m_Avatar.Move( m_LookDir * avatarSpeed, EMoveType.NormalWithoutTurnBack );
                }
                else
                {
                    m_Avatar.Move( Vector3.zero , EMoveType.NormalWithoutTurnBack );
                }
            }
            
            else if( (dotDir > -0.707f) )
            {
                // For m_LookDir (0,0,1) this cross gives (-1,0,0), the left side in Unity. A
                // positive dot therefore picks StrafeLeft. Strafe moves pass m_LookDir without
                // avatarSpeed scaling.
                Vector3 rightOfLookDir = Vector3.Cross( m_LookDir , Vector3.up );
                dotDir = Vector3.Dot( rightOfLookDir , m_Velocity.NormalizedSafe() );
                
                if( dotDir > 0f ) m_Avatar.Move( m_LookDir , EMoveType.StrafeLeft );
                else              m_Avatar.Move( m_LookDir , EMoveType.StrafeRight );
            }

            else 
            {
                // Reverses the look direction and scales it by avatarSpeed.
                m_Avatar.Move( -m_LookDir * avatarSpeed , EMoveType.Backwalk );
            }
        }

        protected void LookTarget()
        {
            // A target more than 100° off the avatar's forward is dropped and replaced by the
            // forward.
            if( Vector3.Angle( m_LookDir , Avatar.Forward ) > 100f )
            {
                m_LookDir = Avatar.Forward;
            }

            // At 60 fps, the factor π·deltaTime covers about 5% of the remaining angle each frame.
            m_CurrentLookDir = Vector3.Slerp( m_CurrentLookDir , m_LookDir , Mathf.PI * Time.deltaTime );

            // The angle is clamped to 0–50° and signed by side. For example, 70° toward the
            // avatar's left becomes -50°.
            float angle = Mathf.Clamp( Vector3.Angle( m_CurrentLookDir , Avatar.Forward ) , 0f , c_MaxSpineRotation );
            angle *= Mathf.Sign( Vector3.Dot( m_CurrentLookDir , Avatar.Transform.right ) );

            // Pre-multiplying applies the yaw in world space on top of the spine's current
            // rotation.
            m_SpineTransform.rotation =
                        Quaternion.Euler( new Vector3( 0f , angle , 0f ) ) * m_SpineTransform.rotation;
        }
        
        protected void UnLookTarget()
        {
            // Twice the LookTarget rate, so the spine returns faster than it turns.
            m_CurrentLookDir = Vector3.Slerp( m_CurrentLookDir , Avatar.Forward , 2 * Mathf.PI * Time.deltaTime );

            float angle = Mathf.Clamp( Vector3.Angle( m_CurrentLookDir , Avatar.Forward ) , 0f , c_MaxSpineRotation );
            angle *= Mathf.Sign( Vector3.Dot( m_CurrentLookDir , Avatar.Transform.right ) );

            m_SpineTransform.rotation =
                        Quaternion.Euler( new Vector3( 0f , angle , 0f ) ) * m_SpineTransform.rotation;
        }
        
        #endregion Public_Methodes
        
        #region Accessors

        public IAvatar Avatar 
        {
            get { return m_Avatar; }
            set { m_Avatar = value; }
        }
        
        public bool LookEnabled
        {
            get { return m_LookEnabled; } 
            set { m_LookEnabled = value; }
        }

        public bool DebugLog
        {
            get { return m_DebugLog; }
        }

        public Vector3 LookDir
        {
            get { return m_LookDir; } 
            set { m_LookDir = value.NoY().NormalizedSafe(); }
        }

        public void SetSpeed( float avatarSpeed )
        {
            // Overwrites the value. For example, 2.5 is stored as 2.
            m_AvatarSpeed = Mathf.Clamp( avatarSpeed ,0f , 2f );
        }
        
        public void SetMinSpeed( float avatarMinSpeed )
        {
            // Only ever raises the value. For example, with a current 0.8, SetMinSpeed(1.2) gives
            // 1.2 and SetMinSpeed(0.5) keeps 0.8.
            m_AvatarSpeed = Mathf.Max( m_AvatarSpeed , Mathf.Clamp( avatarMinSpeed , 0f , 2f ) );
        }
        
        public void LookAt( Vector3 direction )
        {
            // Passes a per-call step of π·deltaTime.
            Avatar.Orient( direction , Time.deltaTime * Mathf.PI * 1f );
        }

        public float GetCurrentSpeed()
        {
            // Caps at m_AvatarSpeed but applies no floor. For example, m_Speed 7 with
            // m_AvatarSpeed 1.2 returns 1.0, while the move methods would use 1.2.
            return Mathf.Clamp( m_Speed / 7f , 0f , m_AvatarSpeed );
        }
        
        #endregion Accessors
    }
}
