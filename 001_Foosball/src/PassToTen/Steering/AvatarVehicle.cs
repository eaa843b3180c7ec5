using UnityEngine;
using JalbeVio;
using JalbeVio.Pause;
using PassToTen.Avatar;
using Sports.Steering;


namespace PassToTen.Steering
{
    /// <summary>
    /// Drives a player avatar from the steering velocity. With looking on, it walks forward,
    /// strafes or walks backwards relative to the look direction and turns the spine toward it.
    /// </summary>
    public class AvatarVehicle : HumanVehicle
    {
        #region Methods - Unity CallBack

        /// <summary>
        /// The rig must contain a bone named "BipedMan Spine1", because the look turn is applied to
        /// that bone.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            Singleton<PauseManager>.GetInstance(ref m_PauseManager);

            // Recherche du transform de la hanche, sous l'arbre de d'Avatar  
            m_SpineTransform = JalbeVio.Finder.FindTransform(Avatar.Transform, "BipedMan Spine1");
        }

        protected void OnCollisionEnter(Collision collisionInfo)
        {
            // While the Game layer is paused, contacts must not push the player. Both velocities
            // are zeroed when contact starts and on every frame it lasts.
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
        
        /// <summary>
        /// This runs after the animation pose is written. The turn is multiplied onto the spine's
        /// current rotation, so it has to be applied exactly once per frame.
        /// </summary>
        protected override void LateUpdate()
        {
            base.LateUpdate();

            // The spine turns toward the target only when looking is on and the player cannot
            // move. Otherwise it eases back to the body forward.
            if (m_LookEnabled == false || CanMove == true)
            {
                UnLookTarget();
            }
            else
            {
                LookTarget();
            }
        }
        
        #endregion
        
        #region Methods - Sports.Steering.HumanVehicle Overloading
		
	    protected override void Move(float elapsedTime)
        {
            // A zero velocity still sends an explicit zero move.
            if (m_Velocity != Vector3.zero)
            {
                // Detection de la direction, compare a l'avant du joueur pour reduire la vitesse
                if (m_LookEnabled == false)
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
                Avatar.Move(Vector3.zero, MelvoNia.Constants.Game.EMoveType.NormalWithoutTurnBack);
            }

           
        }

        #endregion

        #region Methods - Move

		protected void MoveWithoutLookTarget()
        {
            // Calcul de la vitesse
            float lSpeed = m_Speed / 7f;
            // An m_Speed of 7 maps to 1. Between 0.99 and 1.01 no clamp applies. Example: m_Speed
            // 5.6 gives 0.8, which becomes 0.5 with m_AvatarSpeed 0.5 and rises to 1.2 with
            // m_AvatarSpeed 1.2.
            if (m_AvatarSpeed < 0.99f)
            {
                // Limitation de la vitesse,
                // 0 pour un avatar immobile,
                // AvatarSpeed pour un avatar limite
				lSpeed = Mathf.Clamp(lSpeed, 0f, m_AvatarSpeed);
            }
            else if (m_AvatarSpeed > 1.01f)
            {
                // boost de la vitesse,
                lSpeed = Mathf.Clamp(lSpeed, m_AvatarSpeed, 1.4f);
            }

            // At 0.1 or below, no Move call is made at all.
            if (m_Speed > 0.1f)
            {
                // Envoi du vecteur a l'avatar
                Avatar.Move(m_Velocity.NormalizedSafe() * lSpeed, MelvoNia.Constants.Game.EMoveType.NormalWithoutTurnBack);
            }
        }

        protected void MoveWithLookTarget()
        {
            // Calcul de la vitesse
            float lSpeed = m_Speed / 7f;
            if (m_AvatarSpeed < 0.99f)
            {
                // Limitation de la vitesse,
                // 0 pour un avatar immobile,
                // AvatarSpeed pour un avatar limite
                lSpeed = Mathf.Clamp(lSpeed, 0f, m_AvatarSpeed);
            }
            else if (m_AvatarSpeed > 1.01f)
            {
                // boost de la vitesse,
                lSpeed = Mathf.Clamp(lSpeed, m_AvatarSpeed, 1.4f);
            }

            // Detection de la direction, compare a l'avant du joueur pour reduire la vitesse
            float lDot = Vector3.Dot(m_LookDir, m_Velocity.NormalizedSafe());

            // 0.707 is about cos 45°. A velocity within 45° of the look direction walks forward
            // along it, one beyond 135° walks backwards, and anything between strafes.
            if (lDot > 0.707f)
            {
                if (m_Speed > 0.1f)
                {
                    // Envoi du vecteur a l'avatar vers l'avant
                    Avatar.Move(m_LookDir * lSpeed, MelvoNia.Constants.Game.EMoveType.NormalWithoutTurnBack);
                }
                else
                {
                    Avatar.Move(Vector3.zero, MelvoNia.Constants.Game.EMoveType.NormalWithoutTurnBack);
                }
            }
            else if (lDot > -0.707f)
            {
                // With Unity's left-handed axes, this cross product points to the left of the look
                // direction.
                Vector3 lLeft = Vector3.Cross(m_LookDir, Vector3.up);

                lDot = Vector3.Dot(lLeft, m_Velocity.NormalizedSafe());

                if (lDot > 0.0f)
                {
                    // Strafes pass the unscaled look direction, so the speed limits above never
                    // reach them.
                    Avatar.Move(m_LookDir, MelvoNia.Constants.Game.EMoveType.StrafeLeft);
                }
                else
                {
                    Avatar.Move(m_LookDir, MelvoNia.Constants.Game.EMoveType.StrafeRight);
                }
            }
            else
            {
                // Envoi du vecteur a l'avatar dans l'autre sens
                Avatar.Move(-m_LookDir * lSpeed, MelvoNia.Constants.Game.EMoveType.Backwalk);
            }
        }

        #endregion
        
        #region Methods - Look
        
        /// <summary>
        /// Eases toward m_LookDir by a factor of π·dt per frame, about 0.052 at 60 fps. It then
        /// turns the spine by at most 60°, positive to the right and negative to the left.
        /// </summary>
        protected void LookTarget()
        {
            // Reduction de l'angle de regard si il depasse la limite autorisee
            if (Vector3.Angle(m_LookDir, Avatar.Forward) > 100f)
            {
                m_LookDir = Avatar.Forward;
            }

            // Interpolation du vecteur de regard
            m_CurrentLookDir = Vector3.Slerp(m_CurrentLookDir, m_LookDir, Mathf.PI * Time.deltaTime);

            // Calcul de l'angle entre le vecteur de regard et le vecteur forward
            float lAngle = Mathf.Clamp(Vector3.Angle(m_CurrentLookDir, Avatar.Forward), 0, 60);

            // Inversion de l'angle si le vecteur de regard est a gauche du vecteur forward
            lAngle *= Mathf.Sign(Vector3.Dot(m_CurrentLookDir, Avatar.Transform.right));

            // On fait pivoter la hanche de l'avatar d'un angle lAngle
            m_SpineTransform.rotation = Quaternion.Euler(new Vector3(0, lAngle, 0)) * m_SpineTransform.rotation;
        }

        protected void UnLookTarget()
        {
            // Eases back twice as fast as LookTarget and allows up to 80°, so a turn built up
            // while looking unwinds instead of snapping off.
            m_CurrentLookDir = Vector3.Slerp(m_CurrentLookDir, Avatar.Forward, Mathf.PI * 2f * Time.deltaTime);

            float lAngle = Mathf.Clamp(Vector3.Angle(m_CurrentLookDir, Avatar.Forward), 0, 80);

            lAngle *= Mathf.Sign(Vector3.Dot(m_CurrentLookDir, Avatar.Transform.right));

            m_SpineTransform.rotation = Quaternion.Euler(new Vector3(0, lAngle, 0)) * m_SpineTransform.rotation;
        }

        #endregion
        
        #region Methods - SetSpeed
		
	    public void SetSpeed(float avatarSpeed)
        {
            // Accepted range is 0 to 2. Move caps speed for values below 0.99 and raises it for
            // values above 1.01.
            m_AvatarSpeed = Mathf.Clamp(avatarSpeed, 0f, 2.0f);
        }

        public void SetMinSpeed(float avatarMinSpeed)
        {
            // Only ever raises the limit. A current value of 0.5 with a minimum of 0.8 gives 0.8,
            // while a current 1.2 stays 1.2.
            m_AvatarSpeed = Mathf.Max(m_AvatarSpeed, Mathf.Clamp(avatarMinSpeed, 0f, 2f));
        }

        #endregion

        #region Methods - GetSpeed
		public float GetCurrentSpeed()
        {
            // The boost floor used when moving is not applied here. For example, m_Speed 3.5 with
            // m_AvatarSpeed 1.2 reports 0.5.
            return Mathf.Clamp(m_Speed / 7f, 0f, m_AvatarSpeed);
        }

	    #endregion

        #region Methods - LookAt
		public void LookAt(Vector3 direction)
        {
            // Turns the whole avatar body, whereas LookTarget only turns the spine.
            Avatar.Orient(direction, Time.deltaTime * Mathf.PI);
        }

	    #endregion
        
        #region Properties

        public IAvatar Avatar
        {
            set { m_Avatar = value; }
            get { return m_Avatar; }
        }

        public bool LookEnabled
        {
            set { m_LookEnabled = value; }
            get { return m_LookEnabled; }
        }

        public bool DebugLog
        {
            get { return m_DebugLog; }
        }

        public Vector3 LookDir
        {
            // The look direction is flattened to the ground plane before Move and LookTarget use
            // it in dot products and angles.
            set { m_LookDir = value.NoY().NormalizedSafe(); }
            get { return m_LookDir; }
        }

        #endregion

        #region Fields

        IAvatar m_Avatar;

        PauseManager m_PauseManager;

        [SerializeField]
        bool m_LookEnabled;

        Transform m_SpineTransform;

        /// <summary>
        /// Correspond a la vitesse maximum, modifiee par le comportement
        /// 0 pour l'immobilite,
        /// 1 pour 100% de vitesse
        /// </summary>
        [SerializeField]
        float m_AvatarSpeed = 1.0f;

        [SerializeField]
        Vector3 m_LookDir = Vector3.forward;

        Vector3 m_CurrentLookDir = Vector3.forward;

        [SerializeField]
        bool m_DebugLog;

        #endregion
    }
}
