using System;
using System.Reflection;
using UnityEngine;
using JalbeVio;
using JalbeVio.Anim;
using JalbeVio.DecoratableBehaviour;
using JalbeVio.Sound;
using JalbeVio.Pause;
using Sports.Observation;
using Sports.Avatar;
using Foosball.Ball;
using Foosball.Ai;
using Foosball.Steering;
using Foosball.Field;
using Foosball.Team;
using Foosball.Observation;
using static MelvoNia.Constants.Game;
using MelvoNia.Config;
using MelvoNia.Constants.Debug;
using MelvoNia.Constants.Event;


namespace Foosball.Avatar
{
	/// <summary>
	/// A player figure whose actions are forwarded to a swappable, decoratable behaviour component.
	/// It keeps the effect objects attached to body parts and resolves team, stadium and goalkeeper
	/// sounds.
	/// </summary>
	public class Avatar : AAvatarTyped<Avatar, IAvatarPrivate, IAvatarComponent>, IAvatar, IAvatarPrivate, IObjectObserver<CatchBallEvent>, IObjectObserver<ActorChangeOwnerEvent>, Sports.Actor.IActorBase, Sports.Avatar.IAvatar, ISounds
	{
	    #region Private constants
	    const float c_Acceleration = 2.0f;
	    /// <summary>
	    /// Public const, so its value is copied into every assembly that uses it at compile time.
	    /// </summary>
	    public const float c_ShootStrengthMax = 20.0f;
	    #endregion

	    #region Private attributes

	    private UnityEngine.Renderer       m_BodyRenderer;
        private AvatarVehicle              m_Vehicle;
        private Mecanimator                m_Animator;
        private UnityEngine.Transform      m_RightFoot;
        private AiAvatar                   m_AiBrain;
        private AvatarDirector             m_Director;
        private DataTable                  m_DataTable;
        private ITeam                      m_Team;
        /// <summary>
        /// Count marks an unassigned post until the setter runs.
        /// </summary>
        private EPost                      m_Post                   = EPost.Count;
        [SerializeField]
        private AvatarStats                m_Stats                 = new AvatarStats();
        private bool                       m_IsLeftSide;
        private float                      m_MoveEasinessCoeff     = 1.0f;
        private float                      m_MoveMalus;
        /// <summary>
        /// Count means unassigned. Start looks up stats with this value, so it must be set before
        /// then.
        /// </summary>
        private EAvatar                    m_AvatarEnum            = EAvatar.Count;
        // The constraints applied to the player rigidbody
        private RigidbodyConstraints       m_AppliedConstraint;
        // The constraints removed when the player is in the physics simulation
        private RigidbodyConstraints       m_FreedomConstraint;

        // For the special skills created by the audience
        private ETeam                      m_SpecialSkillRegistered = ETeam.Count;
        private Transform                  m_SpecialSkillRoot;
        /// <summary>
        /// Indexed by enum value, so each slot matches the ESpecialSkillObject of the same number.
        /// </summary>
        private Transform[]                m_SpecialSkillObjects    = new Transform[(int)ESpecialSkillObject.Count];
        /// <summary>
        /// Parent nodes for the objects above. A null node means the object stays under its current
        /// parent when activated.
        /// </summary>
        private Transform[]                m_SpecialSkillNodes      = new Transform[(int)ESpecialSkillObject.Count];
        private Transform                  m_DribbleObjectRoot;
        private Transform[]                m_DribbleObjects         = new Transform[(int)EDribbleObject.Count];

        // For sound
        private SoundManager               m_SoundManager;

        // Action Result
        private ActionResultObservable     m_ActionResult;

	    #endregion

        #region Private methods

        /// <summary>
        /// Initializes avatar on awake.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            m_Vehicle = GetComponent<AvatarVehicle>();

            // If Man_Body is missing the renderer stays null, and PlaySound then never plays
            // anything for this avatar.
            Transform bodyTransform = Transform.FindChild("Man_Body");
            if (UnityEngineExtensions.IsValid(bodyTransform, "Man/Man_Body"))
            {
                m_BodyRenderer = bodyTransform.GetComponent<Renderer>();
                UnityEngineExtensions.IsValid(m_BodyRenderer, "Man/Man_Body.renderer");
            }

            // RightFoot stays null when the biped root or the foot bone is missing.
            Transform bipedTransform = Transform.FindChild("BipedMan");
            if (UnityEngineExtensions.IsValid(bipedTransform, "BipedMan"))
            {
                m_RightFoot = Finder.FindTransformC(bipedTransform, "R Foot", false);
                UnityEngineExtensions.IsValid(m_RightFoot, "RightFoot");
            }

            // Both sets freeze rotation. They differ only in whether the Y position is frozen,
            // which is what MaintainPlayerOnGround toggles.
            m_AppliedConstraint       = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;
            m_FreedomConstraint       = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;

            Singleton<SoundManager>.GetInstance(ref m_SoundManager);
        }

        /// <summary>
        /// Initializes avatar.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            ConfigAvatars avatarConfig          = (Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Avatars) as ConfigAvatars);
            ConfigAvatars.SAvatarDatas avatar   = avatarConfig.GetStats(m_Team.TeamEnum, m_AvatarEnum);
            m_Stats.SetStats(avatar);
            m_Stats.SetOwner(this);
        }

        /// <summary>
        /// Initializes animator and effect objects.
        /// </summary>
        public void Initialize()
        {
            m_Animator = GetComponent<Mecanimator>();
            UnityEngineExtensions.IsValid(m_Animator, "Mecanimator");

            CurveEventDetector[] curveEventDetectors = GetComponentsInChildren<CurveEventDetector>();
            if (curveEventDetectors != null)
            {
                for (int idx = 0; idx < curveEventDetectors.Length; ++idx)
                {
                    // Curve events from child detectors are routed to this avatar's PlaySound, so
                    // they get the same team, stadium and visibility rules.
                    curveEventDetectors[idx].SoundsInterface = this;
                }
            }

            InitializeDribbleObjects();
            InitializeSpecialSkillObjects();
        }

        /// <summary>
        /// Needs DataTable set first. Each call adds another BlobShadow, and none is added on the
        /// EasternIceCubes field.
        /// </summary>
        public void InitBlobShadow()
        {
            if (m_DataTable.Field.FieldEnum != ETeam.EasternIceCubes)
            {
                gameObject.AddComponent<BlobShadow>();
            }
        }

        public void ActivateSkill(ETeam skill, bool activate)
        {
            switch (skill)
            {
                case ETeam.Stripped:
                    // Stripped : Set Trail GameObject active
                    ActivateSkillObject(ESpecialSkillObject.FoosballBar, activate);
                    ActivateSkillObject(ESpecialSkillObject.FoosballStrippedLeftSSFX, activate);
                    ActivateSkillObject(ESpecialSkillObject.FoosballStrippedRightSSFX, activate);
                    break;

                case ETeam.Unibrownies:
                    ActivateSkillObject(ESpecialSkillObject.FoosballUnibrowniesSSFXEnd, activate);
                    //Restore the good position and time
                    m_SpecialSkillObjects[(int)ESpecialSkillObject.FoosballUnibrowniesSSFXEnd].transform.localPosition = Vector3.zero;
                    m_SpecialSkillObjects[(int)ESpecialSkillObject.FoosballUnibrowniesSSFXEnd].GetComponent<ParticleSystem>().time = 0.0f;
                    break;

                // RollingPlayers has no effect objects here, and skills not listed are ignored.
                case ETeam.RollingPlayers:
                    break;

                case ETeam.Tanneds:
                    ActivateSkillObject(ESpecialSkillObject.FoosballTannedsSSFXTrail, activate);
                    break;
            }
        }

        public void ActivateDribbleObject(EDribbleObject dribbleObject, bool activate)
        {
            if (dribbleObject >= EDribbleObject.Count)
            {
                Logger.Log("Error", "Trying to activate: " + dribbleObject.ToString() + " - " + activate.ToString());
                return;
            }

            Transform tr = m_DribbleObjects[(int)dribbleObject];

            if(tr.gameObject.activeSelf != activate)
                tr.gameObject.SetActive(activate);
        }

        /// <summary>
        /// Activation moves the object under its body-part node so the effect follows that bone.
        /// Deactivation returns it under the SpecialSkills root. Nothing happens when the active
        /// state already matches, so repeated calls neither reparent nor toggle.
        /// </summary>
        public void ActivateSkillObject(ESpecialSkillObject skillObject, bool activate)
        {
            if (skillObject >= ESpecialSkillObject.Count)
            {
                Logger.Log("Error", "Trying to activate: " + skillObject.ToString() + " - " + activate.ToString());
                return;
            }

            // The slot must have been filled by InitializeSpecialSkillObjects. Slots whose child
            // was not found stay null, and only values at or above Count are rejected above.
            Transform tr = m_SpecialSkillObjects[(int)skillObject];

            if (tr.gameObject.activeSelf != activate)
            {
                Transform node = m_SpecialSkillNodes[(int)skillObject];
                tr.gameObject.SetActive(activate);
                
                if (activate)
                {
                    // Objects without a registered node keep their current parent when activated.
                    if (node != null)
                        tr.parent = node;
                }
                else
                    tr.parent = m_SpecialSkillRoot;
            }
        }

        public GameObject GetSpecialSkillObject(ESpecialSkillObject ssObject)
        {
            return m_SpecialSkillObjects[(int)ssObject].gameObject;
        }

        public GameObject GetDribbleObject(EDribbleObject drObject)
        {
            return m_DribbleObjects[(int)drObject].gameObject;
        }

        public void AddActionResultObserver(IObjectObserver<ActionResultEvent> actionResultObserver)
        {
            m_ActionResult.AddObserver(actionResultObserver);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Constraints the player on the grass all the time.
        /// </summary>
        void MaintainPlayerOnGround()
        {
            if (transform.position.y > 0.0f)
            {
                if (rigidbody.constraints == m_AppliedConstraint)
                    rigidbody.constraints = m_FreedomConstraint;
            }
            else if (rigidbody.constraints == m_FreedomConstraint)
                rigidbody.constraints = m_AppliedConstraint;
        }

        /// <summary>
        /// Children of "Dribbles" must be named exactly as the EDribbleObject values. Missing ones
        /// leave null slots that ActivateDribbleObject and GetDribbleObject do not guard against.
        /// </summary>
        void InitializeDribbleObjects()
        {
            m_DribbleObjectRoot = transform.FindChild("Dribbles");
                        
            if (!UnityEngineExtensions.IsValid(m_DribbleObjectRoot, "Dribbles"))
                return;

            for (EDribbleObject dribbleObject = EDribbleObject.FoosballEasternIceCubesDRFXImpact; dribbleObject < EDribbleObject.Count; dribbleObject ++)
            {
                Transform dribbleRoot = m_DribbleObjectRoot.FindChild(dribbleObject.ToString());
                if (UnityEngineExtensions.IsValid(dribbleRoot, dribbleObject.ToString()))
                    m_DribbleObjects[(int)dribbleObject] = dribbleRoot;
            }
        }

        /// <summary>
        /// Children of "SpecialSkills" must be named exactly as the ESpecialSkillObject values from
        /// FoosballBar up to Count. Unfound ones leave a null slot. If the root itself is missing,
        /// every object and node slot stays null.
        /// </summary>
        void InitializeSpecialSkillObjects()
        {
            m_SpecialSkillRoot = transform.FindChild("SpecialSkills");

            if (!UnityEngineExtensions.IsValid(m_SpecialSkillRoot, "SpecialSkills"))
                return;

            for (ESpecialSkillObject ssObject = ESpecialSkillObject.FoosballBar; ssObject < ESpecialSkillObject.Count; ssObject ++)
            {
                Transform ssObjectRoot = m_SpecialSkillRoot.FindChild(ssObject.ToString());
                if (UnityEngineExtensions.IsValid(ssObjectRoot, ssObject.ToString()))
                    m_SpecialSkillObjects[(int)ssObject] = ssObjectRoot;
            }

            Transform node = Finder.FindTransform(transform, "BipedMan Spine", false);
            if (UnityEngineExtensions.IsValid(node, "BipedMan Spine for FoosballBar"))
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballBar] = node;

            // One ball node is shared by several team effects, so only one of them should be
            // active at a time or they overlap on the same node.
            node = Finder.FindTransform(transform, "Ball_Node_Translate", false);
            if (UnityEngineExtensions.IsValid(node, "Ball_Node_Translate for SSFX"))
            {
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballUnibrowniesSSFXPaper] = node;
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballFridaysSSFXEnd]       = node;
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballSweetDishesSSFX]      = node;
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballRelaxedRatsSSFX]      = node;
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballTannedsSSFXMain]      = node;
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballPunksSSFX]            = node;
            }
            // The Tanneds trail is always attached to the avatar root rather than to a bone, so it
            // follows the whole body.
            m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballTannedsSSFXTrail] = transform;

            node = Finder.FindTransform(transform, "BipedMan L Foot", false);
            if (UnityEngineExtensions.IsValid(node, "BipedMan L Foot for SSFX"))
            {
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballStrippedLeftSSFX] = node;
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballVioletteSSFX]     = node;
            }

            node = Finder.FindTransform(transform, "BipedMan R Foot", false);
            if (UnityEngineExtensions.IsValid(node, "BipedMan R Foot for SSFX"))
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballStrippedRightSSFX] = node;

            node = Finder.FindTransform(transform, "BipedMan R Hand", false);
            if (UnityEngineExtensions.IsValid(node, "BipedMan R Hand for SSFX"))
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballUnibrowniesSSFXEnd] = node;

            node = Finder.FindTransform(transform, "Man_Body", false);
            if (UnityEngineExtensions.IsValid(node, "Man_Body for SSFX"))
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballRelaxedRatsSSFXPopcorn] = node;
        }

        /// <summary>
        /// Only resolves a clip name; nothing is played here. For "ImpactBall" it tries
        /// "ImpactBall", then "&lt;TeamEnum&gt;_ImpactBall", then "Common_ImpactBall". The last
        /// name is returned without a lookup, so it may not exist.
        /// </summary>
        string PlayExactSound(string sound)
        {
            string clipName = sound;

            if (m_SoundManager.GetClipNoLog(clipName) == null)
                clipName = m_Team.TeamEnum.ToString() + '_' + sound;

            if (m_SoundManager.GetClipNoLog(clipName) == null)
                clipName = "Common_" + sound;

            return clipName;
        }

        /// <summary>
        /// Returns an empty name unless the goalkeeper count for this sound is non-zero and the
        /// drawn variant exists. An empty name makes PlaySound fall through to the team and stadium
        /// variants. The count is looked up by sound name alone.
        /// </summary>
        string PlayGoalKeeperSound(string sound)
        {
            string clipName = string.Empty;

            int goalKeeperSoundCount = SoundConfig.GetGoalKeeperSoundCount(sound);

            if (goalKeeperSoundCount != 0)
            {
                // Random.Range with ints excludes the upper bound, so a count of 3 gives 0..2.
                // After the increment the variant is 1..3, for example "GoalKeeper_<sound>_3".
                int soundIndex = UnityEngine.Random.Range(0, goalKeeperSoundCount);
                ++soundIndex; // The sounds beginning with 1
                clipName = "GoalKeeper_" + sound + '_' + soundIndex;

                if (m_SoundManager.GetClipNoLog(clipName) == null)
                    clipName = string.Empty;
            }

            return clipName;
        }

        /// <summary>
        /// Draws one variant index and tries it under the team prefix, then the same index under
        /// "Common". It returns empty when neither exists, so PlaySound moves on to stadium sounds.
        /// </summary>
        string PlayRandomActionSound(string sound)
        {
            string clipName = string.Empty;

            int soundCount = SoundConfig.GetActionSoundCount(sound, m_Team.TeamEnum);
            if(soundCount != 0)
            {
                int soundIndex = UnityEngine.Random.Range(0, soundCount);
                ++soundIndex; // The sounds beginning with 1
                clipName = m_Team.TeamEnum.ToString() + '_' + sound + '_' + soundIndex;

                if (m_SoundManager.GetClipNoLog(clipName) == null)
                {
                    clipName = "Common" + '_' + sound + '_' + soundIndex;
                    if (m_SoundManager.GetClipNoLog(clipName) == null)
                        clipName = string.Empty;
                }
            }

            return clipName;
        }

        /// <summary>
        /// The stadium variant is tried under the field enum name, then the same index under
        /// "Common" without a lookup. PlaySound checks the result before playing it.
        /// </summary>
        string PlayRandomFieldSound(string sound)
        {
            string clipName = string.Empty;

            int soundCount = SoundConfig.GetFieldSoundCount(sound, m_DataTable.Field.FieldEnum);
            if(soundCount != 0)
            {
                int soundIndex = UnityEngine.Random.Range(0, soundCount);
                ++soundIndex; // The sounds beginning with 1
                clipName = m_DataTable.Field.FieldEnum.ToString() + '_' + sound + '_' + soundIndex;

                if (m_SoundManager.GetClipNoLog(clipName) == null)
                    clipName = "Common" + '_' + sound + '_' + soundIndex;
            }

            return clipName;
        }
        #endregion
        #region Public methods

        /// <summary>
        /// re init variables.
        /// </summary>
        public void Reset()
        {
            if (AvatarComponent != null) AvatarComponent.Reset();

        }

        /// <summary>
        /// Cancel all actions.
        /// </summary>
        public void CancelAllActions()
        {
            if (AvatarComponent != null) AvatarComponent.CancelAllActions();
        }

        /// <summary>
        /// Check if the player is ready to idle.
        /// </summary>
        /// <returns>if the player is ready</returns>
        public bool IsReadyToIdle()
        {
            if (AvatarComponent != null) return AvatarComponent.IsReadyToIdle();
            return false;
        }

        /// <summary>
        /// Idle the player.
        /// </summary>
        public void Idle()
        {
            if (AvatarComponent != null) AvatarComponent.Idle();
        }

        /// <summary>
        /// Check if the player is ready to move.
        /// </summary>
        /// <returns>if the player is ready</returns>
        public bool IsReadyToMove()
        {
            if (AvatarComponent != null) return AvatarComponent.IsReadyToMove();
            return false;
        }

        /// <summary>
        /// Move the player.
        /// </summary>
        /// <param name="direction">The direction of the movement</param>
        /// <param name="moveType">The type of the movement</param>
        public void Move(Vector3 direction, EMoveType moveType)
        {
            if (AvatarComponent != null) AvatarComponent.Move(direction, moveType);
        }

        /// <summary>
        /// Orient the player.
        /// </summary>
        /// <param name="direction">The direction of the orientation</param>
        public void Orient(Vector3 direction)
        {
            if (AvatarComponent != null) AvatarComponent.Orient(direction);
        }

        /// <summary>
        /// Orient the player.
        /// </summary>
        /// <param name="direction">The direction of the orientation</param>
        /// <param name="rotationSpeed">The speed of the rotation</param>
        public void Orient(Vector3 direction, float rotationSpeed)
        {
            if (AvatarComponent != null) AvatarComponent.Orient(direction, rotationSpeed);
        }

        /// <summary>
        /// Check if the player is moving.
        /// </summary>
        /// <returns>if the player is moving</returns>
        public bool IsMoving()
        {
            throw new NotImplementedException("IsMoving not in Avatar. Use AvatarDirector instead.");
        }

        /// <summary>
        /// Check if the player is turning back.
        /// </summary>
        /// <returns>if the player is turning back</returns>
        public bool IsTurningBack()
        {
            if (AvatarComponent != null) return AvatarComponent.IsTurningBack();
            throw new NotImplementedException("IsTurningBack not in Avatar. Use AvatarDirector instead.");
        }

        /// <summary>
        /// Check if the player is in the field.
        /// </summary>
        /// <returns>if the player is in the field</returns>
        public bool IsInField()
        {
            if (AvatarComponent != null) return AvatarComponent.IsInField();
            throw new NotImplementedException("IsTurningBack not in Avatar. Use AvatarDirector instead.");
        }
              
        /// <summary>
        /// Send the event catch ball.
        /// </summary>
        /// <param name="ball">The ball that will be caught</param>
        public void CatchBall(IBall ball)
        {
            if (DebugComponent_Actor.LogCatchAndDrop)
                Logger.Log("CatchBall " + Team.TeamIdentifier + " " + Name);
            if (AvatarComponent != null && ball != null)
            {
                AvatarComponent.SetHasBall(true);
            }

            if (ball != null)
                PlaySound("ImpactBall", true, 1.0f, ball.Transform);
        }

        /// <summary>
        /// Place the ball close to the player
        /// </summary>
        /// <param name="inTransform">The player's node where the ball will be placed</param>
        /// <param name="animationTime">The duration of the animation</param>
        /// <param name="canRotate">Indicates if the corresponding ball can rotate during this move</param>
        public void CatchBall(ref Transform inTransform, ref float animationTime, ref bool canRotate)
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.CatchBallInto(ref inTransform, ref animationTime, ref canRotate);
            }
            PlaySound("ImpactBall", true, 1.0f, inTransform);
        }

        /// <summary>
        /// Send the event drop ball.
        /// </summary>
        /// <param name="ball">The ball that will be dropped</param>
        public void DropBall(IBall ball)
        {
            if (DebugComponent_Actor.LogCatchAndDrop)
                Logger.Log("DropBall " + Team.TeamIdentifier + " " + Name);
            // The flag is cleared before the behaviour's own DropBall runs.
            if (AvatarComponent != null && ball != null)
            {
                AvatarComponent.SetHasBall(false);
                AvatarComponent.DropBall(ball);
            }
        }

        /// <summary>
        /// Checks if the player has the ball.
        /// </summary>
        /// <returns>if the player has the ball</returns>
        public bool HasTheBall()
        {
            if (AvatarComponent != null) return AvatarComponent.HasTheBall();
            return false;
        }

        /// <summary>
        /// Checks if the player can catch the ball.
        /// </summary>
        /// <returns>if the player can catch the ball</returns>
        public bool IsAbleToCatchBall()
        {
            if (AvatarComponent != null) return AvatarComponent.IsAbleToCatchBall();
            return false;
        }

        /// <summary>
        /// Checks if the player is controlling a ball.
        /// </summary>
        /// <returns>if the player is controlling a ball</returns>
        public bool IsControllingBall()
        {
            if (AvatarComponent != null) return AvatarComponent.IsControllingBall();
            return false;
        }

        /// <summary>
        /// Checks if the ball is being controlled.
        /// </summary>
        /// <returns>if the ball is being controlled</returns>
        public bool IsBallControlled()
        {
            if (AvatarComponent != null) return AvatarComponent.IsBallControlled();
            return false;
        }

        /// <summary>
        /// Control the ball.
        /// </summary>
        /// <param name="ballPosition">The position of the ball</param>
        /// <param name="ballFinalPosition">The final aim position for the ball</param>
        /// <param name="arrivalTime">The time for the ball to arrive</param>
        /// <param name="fromPass">Indicates if the control is asked by a pass the avatar</param>
        /// <param name="nextAction">The next action the avatar is going to occur</param>
        public void ControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, EAction nextAction)
        {
            if (AvatarComponent != null) AvatarComponent.ControlBall(ballPosition, ballFinalPosition, arrivalTime, fromPass, nextAction);
        }

        /// <summary>
        /// Checks if the player is ready to prepare his shoot.
        /// </summary>
        /// <returns>if the player is ready</returns>
        public bool IsReadyToPrepareShoot()
        {
            if (AvatarComponent != null) return AvatarComponent.IsReadyToPrepareShoot();
            return false;
        }

        /// <summary>
        /// Prepare the shoot.
        /// </summary>
        /// <param name="angleBetweenDirAndGoalCenter">The angle between the direction of the shoot and the goal center</param>
        /// <param name="gaugePercent">The percent of the gauge (0.0f to 1.0f)</param>
        public void PrepareShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
        {
            if (AvatarComponent != null) AvatarComponent.PrepareShoot(angleBetweenDirAndGoalCenter, gaugePercent);
        }

        /// <summary>
        /// Computes the shooting cone.
        /// </summary>
        /// <param name="leftPos">The left corner position</param>
        /// <param name="rightPos">The right corner position</param>
        /// <param name="topPos">The highest corner position</param>
        /// <param name="accuracy">The accuracy (0.0f to 1.0f)</param>
        /// <returns>the angle at the top of the shooting cone</returns>
        public float ComputeShootCone(out Vector3 leftPos, out Vector3 rightPos, out Vector3 topPos, out float accuracy)
        {
            if (AvatarComponent != null) return AvatarComponent.ComputeShootCone(out leftPos, out rightPos, out topPos, out accuracy);
            leftPos     = Vector3.zero; 
            rightPos    = Vector3.zero; 
            topPos      = Vector3.zero;
            accuracy    = 1.0f;
            return 0.0f;
        }

        /// <summary>
        /// Shoot the ball.
        /// </summary>
        public void Shoot()
        {
            if (AvatarComponent != null) AvatarComponent.Shoot();
        }

        /// <summary>
        /// Asked for shoot on rebound the ball.
        /// </summary>
        /// <param name="shooter">The avatar that did the shoot</param>
        /// <param name="shootType">The shoot type</param>
        /// <param name="time">The time the ball will take to arrive to the player catch position</param>
        /// <param name="direction">The direction the ball will take before its arrive</param>
        /// <returns></returns>
        public bool AskedForShoot(IAvatar shooter, EShootType shootType, ref float time, ref Vector3 direction)
        {
            if (AvatarComponent != null) return AvatarComponent.AskedForShoot(shooter, shootType, ref time, ref direction);
            return false;
        }

        /// <summary>
        /// Shooted the ball.
        /// </summary>
        /// <param name="shootDirection">The direction we are giving to the ball</param>
        /// <param name="gaugePercent">The gauge percent</param>
        /// <param name="time">The time we want for the ball to be hit</param>
        /// <param name="shootType">The type of shoot</param>
        public void Shooted(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType)
        {
            if (AvatarComponent != null) 
            { 
                AvatarComponent.Shooted(ref shootDirection, ref gaugePercent, ref time, ref shootType);

                NotifierManager notifier = Singleton<NotifierManager>.Instance;
                notifier.SendEvent(EEvent.Stats_Shoot, Team.IsLeftSide, shootType);
            }
        }

        /// <summary>
        /// Does the player is shooting.
        /// </summary>
        /// <returns>if the player is shooting</returns>
        public bool IsShooting()
        {
            return false;
        }

        /// <summary>
        /// Check if the player is ready to prepare a pass.
        /// </summary>
        /// <returns>if the player is ready</returns>
        public bool IsReadyToPreparePass()
        {
            if (AvatarComponent != null) return AvatarComponent.IsReadyToPreparePass();
            return false;
        }

        /// <summary>
        /// Prepare the pass.
        /// </summary>
        /// <param name="passDestination">The avatar the pass is sent to</param>
        /// <param name="gaugePercent">The percent of the gauge (0.0f to 1.0f)</param>
        /// <param name="center">Indicates if the pass will ask the destination avatar to go to the center</param>
        public void PreparePass(IAvatar passDestination, float gaugePercent, bool center)
        {
            if (AvatarComponent != null) AvatarComponent.PreparePass(passDestination, gaugePercent, center);
        }

        /// <summary>
        /// Pass the ball.
        /// </summary>
        public void Pass()
        {
            if (AvatarComponent != null) AvatarComponent.Pass();
        }

        /// <summary>
        /// Asked for pass fromthe ball to the player.
        /// </summary>
        /// <param name="passSender">The avatar that asked for the pass</param>
        /// <param name="gaugePercent">The gauge percent</param>
        /// <param name="time">The time the ball will take to arrive to the player catch position</param>
        /// <param name="position">The position where the ball will land</param>
        /// <param name="ballPosition">The position the ball is going to take before its arrive</param>
        /// <param name="passType">The pass type</param>
        public void AskedForPass(IAvatar passSender, float gaugePercent, ref float time, ref Vector3 position, ref Vector3 ballPosition, ref EPassType passType)
        {
            if (AvatarComponent != null) AvatarComponent.AskedForPass(passSender, gaugePercent, ref time, ref position, ref ballPosition, ref passType);
        }

        /// <summary>
        /// Passed the ball.
        /// </summary>
        /// <param name="passDestination">The avatar the pass is sent to</param>
        /// <param name="gaugePercent">The gauge percent</param>
        /// <param name="ballDestination">The place the ball should land to</param>
        /// <param name="receiverPosition">The receiver position where the ball should land</param>
        /// <param name="time">The time we want for the ball to land</param>
        /// <param name="passType">The type of the pass</param>
        public void Passed(ref IAvatar passDestination, ref Vector3 ballDestination, ref Vector3 receiverPosition, ref float time, ref float gaugePercent, ref EPassType passType)
        {
            if (AvatarComponent != null)
                AvatarComponent.Passed(ref passDestination, ref ballDestination, ref receiverPosition, ref time, ref gaugePercent, ref passType);
        }

        /// <summary>
        /// Does the player is passing.
        /// </summary>
        /// <returns>if the player is passing</returns>
        public bool IsPassing()
        {
            return false;
        }

        /// <summary>
        /// Does the player is centering.
        /// </summary>
        /// <returns>if the player is centering</returns>
        public bool IsCentering()
        {
            return false;
        }

        /// <summary>
        /// Does the player is clearing.
        /// </summary>
        /// <returns>if the player is clearing</returns>
        public bool IsClearing()
        {
            return false;
        }

        /// <summary>
        /// Miss the control of the pass.
        /// </summary>
        public void MissControlPass()
        {
            if (AvatarComponent != null) AvatarComponent.MissControlPass();
        }

        /// <summary>
        /// Checks if the player is ready to tackle.
        /// </summary>
        /// <returns>if the player is ready</returns>
        public bool IsReadyToTackle()
        {
            if (AvatarComponent != null) return AvatarComponent.IsReadyToTackle();
            return false;
        }

        /// <summary>
        /// Checks if the player is tackling.
        /// </summary>
        /// <returns>if the player is tackling</returns>
        public bool IsTackling()
        {
            if (AvatarComponent != null) return AvatarComponent.IsTackling();
            throw new NotImplementedException("IsTackling not in Avatar. Use AvatarDirector instead.");
        }

        /// <summary>
        /// Checks if the tackle is dangerous for the controlling ball.
        /// </summary>
        /// <returns>if the tackle is dangerous</returns>
        public bool IsTackleDangerous()
        {
            if (AvatarComponent != null) return AvatarComponent.IsTackleDangerous();
            throw new NotImplementedException("IsTackleDangerous not in Avatar. Use AvatarDirector instead.");
        }
        
        /// <summary>
        /// Get the movement position offset due to the position of the player relative to the ball
        /// </summary>
        /// <returns></returns>
        public Vector3 GetTacklePositionOffest()
        {
            if (AvatarComponent != null) return AvatarComponent.GetTacklePositionOffest();
            throw new NotImplementedException("GetTacklePositionOffset not in Avatar. Use AvatarDirector instead.");
        }

        /// <summary>
        /// Tackle the ball in the right direction.
        /// </summary>
        /// <param name="direction">The good direction for the tackle</param>
        public void Tackle(Vector3 direction)
        {
            if (AvatarComponent != null) AvatarComponent.Tackle(direction);
        }

        /// <summary>
        /// Checks if the player is ready to dribble.
        /// </summary>
        /// <returns>if the player is ready</returns>
        public bool IsReadyToDribble()
        {
            if (AvatarComponent != null) return AvatarComponent.IsReadyToDribble();
            return false;
        }
        
        /// <summary>
        /// Checks if the player is dribbling.
        /// </summary>
        /// <returns>if the player is dribbling</returns>
        public bool IsDribbling()
        {
            if (AvatarComponent != null) return AvatarComponent.IsDribbling();
            throw new NotImplementedException("IsDribbling not in Avatar. Use AvatarDirector instead.");
        }

        /// <summary>
        /// Checks if the dribbl is invincible.
        /// </summary>
        /// <returns>if the dribbl is invincible</returns>
        public bool IsDribbleInvincible()
        {
            if (AvatarComponent != null) return AvatarComponent.IsDribbleInvincible();
            throw new NotImplementedException("IsTackleDangerous not in Avatar. Use AvatarDirector instead.");
        }

        /// <summary>
        /// Does the player is dribbling hi event.
        /// </summary>
        /// <returns>if the player is dribbling his event</returns>
        public bool IsDribbleEvent(AvatarFinishedActionObservable observableObject)
        {
            if (AvatarComponent != null) return AvatarComponent.IsDribbleEvent(observableObject);
            return false;
        }

        /// <summary>
        /// Dribble in the right direction.
        /// </summary>
        /// <param name="direction">The good direction for the tackle</param>
        public void Dribble(Vector3 direction)
        {
            if (AvatarComponent != null) AvatarComponent.Dribble(direction);
        }

        /// <summary>
        /// Without a behaviour the team's own dribble type is used.
        /// </summary>
        public ETeam GetDribble()
        {
            if (AvatarComponent != null) return AvatarComponent.GetDribble();
            return Team.TeamEnum;
        }

        /// <summary>
        /// Fall when a contact occur.
        /// </summary>
        public void FallOnContact()
        {
            // Falls in the avatar's forward direction.
            FallOnContact(Forward);
        }

        public void FallOnContact(Vector3 direction)
        {
            if (AvatarComponent != null) AvatarComponent.FallOnContact(direction);
        }

        /// <summary>
        /// Is the player falling.
        /// </summary>
        /// <returns>if the player is falling</returns>
        public bool IsFalling()
        {
            if (AvatarComponent != null) return AvatarComponent.IsFalling();
            return false;
        }

        /// <summary>
        /// Is the player projectable.
        /// </summary>
        /// <returns>if the player is projectable</returns>
        public bool IsProjectable()
        {
            if (AvatarComponent != null) return AvatarComponent.IsProjectable();
            return false;
        }

        /// <summary>
        /// Mark the foul.
        /// </summary>
        public void MarkTheFoul()
        {
            if (AvatarComponent != null) AvatarComponent.MarkTheFoul();
        }

        /// <summary>
        /// Does the player is marking the foul.
        /// </summary>
        /// <returns>if the player is marking the foul</returns>
        public bool IsMarkingTheFoul()
        {
            if (AvatarComponent != null) return AvatarComponent.IsMarkingTheFoul();
            return false;
        }

        /// <summary>
        /// Is the player the goalKeeper.
        /// </summary>
        /// <returns>if the player is the goalkeeper</returns>
        public bool IsGoalKeeper()
        {
            if (AvatarComponent != null) return AvatarComponent.IsGoalKeeper();
            return false;
        }

        /// <summary>
        /// Does the player is diving.
        /// </summary>
        /// <returns>if the player is diving</returns>
        public bool IsDiving()
        {
            if (AvatarComponent != null) return AvatarComponent.IsDiving();
            return false;
        }

        /// <summary>
        /// Does the player is blocking the ball.
        /// </summary>
        /// <returns>if the player is blocking</returns>
        public bool IsBlocking()
        {
            if (AvatarComponent != null) return AvatarComponent.IsBlocking();
            return false;
        }

        /// <summary>
        /// If the player has the ball in his hands.
        /// </summary>
        /// <returns></returns>
        public bool HasBallInHands()
        {
            if (AvatarComponent != null) return AvatarComponent.HasBallInHands();
            return false;
        }

        /// <summary>
        /// Does the player has a special skill.
        /// </summary>
        /// <returns>if the player has the special skill</returns>
        public bool HasSpecialSkill(EAction skill)
        {
            // Goalkeepers never report a special skill, whatever their behaviour says.
            if (IsGoalKeeper()) return false; //No special for the goalkeeper

            if (AvatarComponent != null) return AvatarComponent.HasSpecialSkill(skill);
            return false;
        }

        /// <summary>
        /// Does the player has a special skill established by the audience.
        /// </summary>
        /// <returns>if the player has the special skill established by the audience</returns>
        public ETeam SpecialSkillAvailable()
        {
            ETeam SkillAvailable = AvatarComponent.SpecialSkillAvailable();

            //Verify if the player itself has a skill first 
            if (SkillAvailable != ETeam.Count) return SkillAvailable;

            return m_SpecialSkillRegistered;
        }

        /// <summary>
        /// reset the Special Skill Component to the original Avatar Component behavior.
        /// </summary>
        public void ResetSpecialSkill()
        {
            if (AvatarComponent != null)
                if (!AvatarComponent.IsInSpecialSkill())
                    InternalBehaviourComponent = AvatarComponent.RemoveDecorator();
        }

        /// <summary>
        /// reset the Special Skill Component to the original Avatar Component behavior.
        /// </summary>
        public void ResetSpecialSkillComponent()
        {
            InternalBehaviourComponent = AvatarComponent.RemoveDecorator();
        }

        /// <summary>
        /// Register a special skill to the Avatar.
        /// </summary>
        public void RegisterSpecialSkill(ETeam specialSkill)
        {
            m_SpecialSkillRegistered = specialSkill;
        }

        /// <summary>
        /// Check if the player is ready to preparing a Special Skill Action.
        /// </summary>
        /// <returns>if the player is ready</returns>
        public bool IsReadyToPrepareSpecialSkill(object skill)
        {
            return IsReadyToPrepareSpecialSkill((EAction)skill);
        }


        /// <summary>
        /// Check if the player is ready to preparing a Special Skill Action.
        /// </summary>
        /// <returns>if the player is ready</returns>
        public bool IsReadyToPrepareSpecialSkill(EAction skill)
        {
            if (AvatarComponent != null) return AvatarComponent.IsReadyToPrepareSpecialSkill(skill);
            return false;
        }

        /// <summary>
        /// Prepare the SpecialSkill Action.
        /// </summary>
        public void PrepareSpecialSkillAction()
        {
            if (AvatarComponent != null) AvatarComponent.PrepareSpecialSkillAction();
        }

         /// <summary>
        /// Prepare the special skill shoot.
        /// </summary>
        /// <param name="angleBetweenDirAndGoalCenter">The angle between the direction of the shoot and the goal center</param>
        /// <param name="gaugePercent">The percent of the gauge (0.0f to 1.0f)</param>
        public void PrepareSpecialSkillShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
        {
            if (AvatarComponent != null) AvatarComponent.PrepareSpecialSkillShoot(angleBetweenDirAndGoalCenter, gaugePercent);
        }

        /// <summary>
        /// Prepare the special skill pass.
        /// </summary>
        /// <param name="passDestination">The avatar the pass is sent to</param>
        /// <param name="gaugePercent">The percent of the gauge (0.0f to 1.0f)</param>
        /// <param name="center">Indicates if the pass will ask the destination avatar to go to the center</param>
        public void PrepareSpecialSkillPass(IAvatar passDestination, float gaugePercent, bool center)
        {
            if (AvatarComponent != null) 
                AvatarComponent.PrepareSpecialSkillPass(passDestination, gaugePercent, center);
        }

        public void PrepareSpecialSkillDribble(Vector3 direction)
        {
            if (AvatarComponent != null) 
                AvatarComponent.PrepareSpecialSkillDribble(direction);
        }

        public void PrepareSpecialSkillTackle(Vector3 direction)
        {
            if (AvatarComponent != null)
                AvatarComponent.PrepareSpecialSkillTackle(direction);
        }

        public bool SpecialSkillActive()
        {
            return false;
        }

        /// <summary>
        /// Do the special skill action.
        /// </summary>
        public void SpecialSkill(Vector3 direction)
        {
            if (AvatarComponent != null) AvatarComponent.SpecialSkill(direction);
        }

        /// <summary>
        /// Signal that the skill action has ended
        /// </summary>
        public void SpecialSkillActionDone()
        {
            if (AvatarComponent != null) AvatarComponent.SpecialSkillActionDone();
        }

        /// <summary>
        /// Special skill shooted the ball.
        /// </summary>
        public void SpecialSkillShootDone(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType)
        {
            if (AvatarComponent != null) AvatarComponent.SpecialSkillShootDone(ref shootDirection, ref gaugePercent, ref time, ref shootType);
        }

        /// <summary>
        /// Passed the ball with a special skill.
        /// </summary>
        /// <param name="passDestination">The avatar the pass is sent to</param>
        /// <param name="passDirection">The position where the ball should land</param>
        /// <param name="time">The time we want for the ball to land</param>
        /// <param name="gaugePercent">The gauge percent</param>
        /// <param name="minSpeed"></param>
        /// <param name="center"></param>
        public void SpecialSkillPassDone(ref IAvatar passDestination, ref Vector3 passDirection, ref float time, ref float gaugePercent, ref float minSpeed, ref bool center)
        {
            if (AvatarComponent != null) AvatarComponent.SpecialSkillPassDone(ref passDestination, ref passDirection, ref time, ref gaugePercent, ref minSpeed, ref center);

        }

        public void SpecialSkillDribbleDone()
        {
            if (AvatarComponent != null) AvatarComponent.SpecialSkillDribbleDone();
        }

        public void SpecialSkillTackleDone()
        {
            if (AvatarComponent != null) AvatarComponent.SpecialSkillTackleDone();
        }

        /// <summary>
        /// player vanish
        /// </summary>
        public void Vanish()
        {
            if (AvatarComponent != null) AvatarComponent.Vanish();
        }

        public bool IsVanished()
        {
            return false;
        }

        /// <summary>
        /// Reset player Animation to IdleBall
        /// player is stunned for 1s
        /// </summary>
        public void Stun()
        {
            if (AvatarComponent != null) AvatarComponent.Stun();
            PlaySound("PinkGang_SpecialSkill_Birds", false, 1.0f, transform);
        }

        public bool IsStunned()
        {
            return false;
        }

        public void Curtsy()
        {
            if (AvatarComponent != null) AvatarComponent.Curtsy();
        }

        public bool IsCurtsying()
        {
            return false;
        }

        /// <summary>
        /// Play Animation given using an enum
        /// based on enum EAnimatorState
        /// </summary>
        public void PlayAnimation(EAnimatorState animState)
        {
            if (AvatarComponent != null) AvatarComponent.PlayAnimation(animState);
        }

        public bool IsPlayingAnimation(string animationClipName, int indexLayer)
        {
            if (AvatarComponent != null)
                return AvatarComponent.IsPlayingAnimation(animationClipName, indexLayer);
            return false;
        } 

        /// <summary>
        /// Set the default behaviour of the avatar
        /// </summary>
        /// <param name="componentBuilder">The component builder to construct the behaviour</param>
        public void SetDefaultBehaviour<ComponentClass>(AAvatarComponentBase<ComponentClass>.Builder componentBuilder) where ComponentClass : AAvatarComponentBase<ComponentClass>
        {
            InternalBehaviourComponent = componentBuilder.Build(this);
        }

        /// <summary>
        /// Decorate the avatar
        /// </summary>
        /// <param name="decoratorBuilder">The decorator builder for the decorator</param>
        public void DecorateBehaviour<DecoratorClass, BuilderSubclass>(AAvatarDecoratorBase<DecoratorClass>.Builder<BuilderSubclass> decoratorBuilder)
            where DecoratorClass : AAvatarDecoratorBase<DecoratorClass>
            where BuilderSubclass : AAvatarDecoratorBase<DecoratorClass>.Builder<BuilderSubclass>
        {
            InternalBehaviourComponent = decoratorBuilder.Build(InternalBehaviourComponentTyped);
        }

        /// <summary>
        /// Decorate the avatar
        /// </summary>
        /// <param name="decoratorBuilderType">The decorator builder type to use for the decorator</param>
        public void DecorateBehaviour(Type decoratorBuilderType)
        {
            if (decoratorBuilderType == null)
            {
                Logger.LogRed("Error", "Avatar Decorator Builder Type not found.");
                Debug.Break();
            }

            PropertyInfo getDecoratorBuilderInstance = decoratorBuilderType.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (getDecoratorBuilderInstance == null)
            {
                Logger.LogRed("Error", "Avatar Decorator Builder " + decoratorBuilderType.FullName + " is not a singleton.");
                Debug.Break();
            }

            // The built object must be castable to the typed behaviour interface, or this cast
            // throws.
            InternalBehaviourComponent = (IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>)decoratorBuilderType.InvokeMember("Build"
                , BindingFlags.InvokeMethod
                , null
                , getDecoratorBuilderInstance.GetGetMethod().Invoke(null, new object[] { })
                , new object[] { InternalBehaviourComponentTyped });
        }
        #endregion

        #region IAvatarPrivate methods

		public void AddChangeOwnerObserver(IObjectObserver<ActorChangeOwnerEvent> observer)
		{
		}

		public void AddAvatarActionObserver (IObjectObserver<AvatarActionEvent> observer)
		{
		}

		public bool IsPerformingAction()
		{
            throw new NotImplementedException("IsPerformingAction not in Avatar. Use AvatarDirector instead.");
		}

        /// <summary>
        /// Debug the given Debug capacity of the avatar.
        /// </summary>
        /// <param name="debug">The debug's type that we want to debug</param>
        /// <param name="active">if the debug is activated or not</param>
        public void DebugAvatar(EAvatarCapacity debug, bool active)
        {
            if (AvatarComponent != null) AvatarComponent.DebugAvatar(debug, active);
        }

        /// <summary>
        /// Set if the player is selected or not
        /// </summary>
        /// <param name="select">if the player is selected or not</param>
        public void SelectPlayer(bool select)
        {
            if (AvatarComponent != null) AvatarComponent.SelectPlayer(select);
        }

        /// <summary>
        /// Set the controller color
        /// </summary>
        /// <param name="controllerColor">The controller color</param>
        public void SetControllerColor(Color controllerColor)
        {
            if (AvatarComponent != null) AvatarComponent.SetControllerColor(controllerColor);
        }

        /// <summary>
        /// Is the avatar human controlled.
        /// </summary>
        /// <returns>If the avatar is human controlled</returns>
        public bool IsHuman()
        {
            if (AvatarComponent != null) return AvatarComponent.IsHuman();
            return false;
        }

        public void CollisionWithAvatar(Avatar otherAvatar)
        {
            if (AvatarComponent != null) AvatarComponent.CollisionWithAvatar(otherAvatar);
        }

        /// <summary>
        /// Attached to the avatar itself, with a random variant.
        /// </summary>
        public void GiveBallSound()
        {
            PlaySound("GiveBall", true, 1.0f, Transform);
        }

        public void ResetGoal()
        {
            if (AvatarComponent != null) AvatarComponent.ResetGoal();
        }

        #endregion

        #region Public Properties
        public UnityEngine.Renderer BodyRenderer
        {
            get { return m_BodyRenderer; }
        }

        public AvatarVehicle Vehicle
        {
            get { return m_Vehicle; }
        }

        public Mecanimator Animator
        {
            get { return m_Animator; }
        }

        public UnityEngine.Transform RightFoot
        {
            get { return m_RightFoot; }
        }

        public AvatarDirector Director
        {
            get { return m_Director; }
            set { m_Director = value; }
        }

        /// <summary>
        /// Data table property
        /// </summary>
        public DataTable DataTable
        {
            get { return m_DataTable; }
            // Each assignment creates a fresh observable, so observers added earlier through
            // AddActionResultObserver are dropped. Every team in the table is registered again, so
            // AddActionResultObserver is only usable after this setter has run.
            set 
            {
                m_DataTable = value;
                m_ActionResult = new ActionResultObservable();
                foreach (var team in m_DataTable.Teams)
                {
                    AddActionResultObserver(team);
                }
            }
        }

        /// <summary>
        /// Ai brain property
        /// </summary>
        public AiAvatar AiBrain
        {
            get { return m_AiBrain; }
            set { m_AiBrain = value; }
        }

        /// <summary>
        /// Post property
        /// Used to determine the position on the field of the avatar
        /// </summary>
        public EPost Post
        {
            get { return m_Post; }
            set { m_Post = value; }
        }

        /// <summary>
        /// Team property
        /// </summary>
        public ITeam Team
        {
            get { return m_Team; }
            set { m_Team = value; }
        }

        /// <summary>
        /// The avatar type enum.
        /// </summary>
        public EAvatar AvatarEnum
        {
            get { return m_AvatarEnum; }
            set { m_AvatarEnum = value; }
        }

        /// <summary>
        /// Property to know if the avatar is on the left side.
		/// </summary>
        public bool IsLeftSide
        {
            get { return m_IsLeftSide; }
			set { m_IsLeftSide = value; }
        }

        /// <summary>
        /// The current speed of the avatar.
        /// </summary>
        public float CurrentSpeed
        {
            // Reads 0 when no behaviour is set.
            get
            {
                if (AvatarComponent != null)
                    return AvatarComponent.ComputeSpeed();
                return 0f;
            }
        }

        /// <summary>
        /// Falls back to the avatar position when no behaviour is set.
        /// </summary>
        public UnityEngine.Vector3 CatchPosition
        {
            get
            {
                if (AvatarComponent != null) return (AvatarComponent.CatchPosition);
                return Position;
            }
        }

        /// <summary>
        /// A player can mark a foul or not.
        /// </summary>
        public bool CanMarkTheFoul
        {
            get
            {
                if (AvatarComponent != null)
                    return AvatarComponent.CanMarkTheFoul;
                return false;
            }
            set
            {
                if (AvatarComponent != null)
                    AvatarComponent.CanMarkTheFoul = value;
            }
        }

        /// <summary>
        /// Also marks the whole team as controlled, so Team must be set first.
        /// </summary>
        public override bool IsControlled
        {
            get { return m_IsControlled; }
            set
            {
                m_IsControlled = value;
                m_Team.IsControlled = value;
            }
        }

        /// <summary>
        /// Property to know how much easier it is for the player to catch the ball.
        /// </summary>
        public float MoveEasinessCoef
        {
            get { return m_MoveEasinessCoeff; }
            set { m_MoveEasinessCoeff = value; }
        }

        public float MoveMalus
        {
            get { return m_MoveMalus; }
            set { m_MoveMalus = value; }
        }

        /// <summary>
        /// The player's acceleration.
        /// </summary>
        public float Acceleration
        {
            get { return c_Acceleration; }
        }

        /// <summary>
        /// The player's Stats
        /// </summary>
        public AvatarStats Stats
        {
            get { return m_Stats; }
        }
        #endregion
        
        #region private properties
        /// <summary>
        /// The current outermost behaviour, decorators included. It is null until
        /// SetDefaultBehaviour runs, which is why every call is guarded.
        /// </summary>
        private IAvatarComponent AvatarComponent
        {
            get
            {
                return InternalBehaviourComponentTyped;
            }
        }
        #endregion

        #region IAvatarObserver methods
        public void NotifyObserverAdded(IObjectObserver<CatchBallEvent> objectObserver, AObservableObject<CatchBallEvent> observableObject)
        {

        }

        public void NotifyObserverRemoved(IObjectObserver<CatchBallEvent> objectObserver, AObservableObject<CatchBallEvent> observableObject)
        {

        }

        /// <summary>
        /// Catch events are routed to a handler that does nothing.
        /// </summary>
        public void NotifyEventRegisterNeeded(AObservableObject<CatchBallEvent> observableObject)
        {
            observableObject.RegisterToEvent(this, ProceedOwnerChange);
        }
        
        public void NotifyEventUnregisterNeeded(AObservableObject<CatchBallEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, ProceedOwnerChange);
        }

        private void ProceedOwnerChange(AObservableObject<CatchBallEvent> owner, CatchBallEvent evt)
        {
        }
        #endregion

        #region IActorObserver methods
        public void NotifyObserverAdded(IObjectObserver<ActorChangeOwnerEvent> objectObserver, AObservableObject<ActorChangeOwnerEvent> observableObject)
        {

        }

        public void NotifyObserverRemoved(IObjectObserver<ActorChangeOwnerEvent> objectObserver, AObservableObject<ActorChangeOwnerEvent> observableObject)
        {

        }

        public void NotifyEventRegisterNeeded(AObservableObject<ActorChangeOwnerEvent> observableObject)
        {
            observableObject.RegisterToEvent(this, ProceedOwnerChange);
        }

        public void NotifyEventUnregisterNeeded(AObservableObject<ActorChangeOwnerEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, ProceedOwnerChange);
        }

        private void ProceedOwnerChange(AObservableObject<ActorChangeOwnerEvent> owner, ActorChangeOwnerEvent evt)
        {
        }
        #endregion
        
        public AudioElement PlaySound(object sound, bool random, float pitch, Transform parent)
        {
            string clipName = string.Empty;

            string strSound = (string)sound;
            AudioElement soundNode = null;

            // Special tackle sound condition
            if (strSound == "Tackle_Voice" && UnityEngine.Random.Range(0, 3) > 1)
                return null;

            // Exact sounds try the bare name first, then team and common names. Random sounds try
            // a goalkeeper variant, then a team or common variant, then a stadium variant. Each
            // step runs only when the one before yields an empty name.
            if (random == false)
                clipName = PlayExactSound(strSound);
            else
            {
                // Try to play a GoalKeeper specific sound
                clipName = PlayGoalKeeperSound(strSound);

                if (clipName == String.Empty)
                {
                    // try to play a team specific or common random sound
                    clipName = PlayRandomActionSound(strSound);

                    // try to play a stadium specific sound
                    if (clipName == String.Empty)
                        clipName = PlayRandomFieldSound(strSound);
                }
            }

            // Every resolved name is looked up again here. The fallbacks may produce a name with
            // no clip behind it, and in that case nothing plays and null is returned.
            if (m_SoundManager.GetClipNoLog(clipName) != null)
            {
                // No sound when player is offscreen
                if (BodyRenderer != null && BodyRenderer.isVisible)
                {
					soundNode = m_SoundManager.Play(clipName, 
					                                SoundConfig.EAudioGroup.SFX, 
					                                PauseManager.ELayer.Game,
					                                0.0f,
					                                0.0f,
					                                pitch, 
					                                (int)ESoundPriority.NORMAL, false, false, true);
                }
                
                // The sound object is moved under the given transform with a zero local offset, so
                // it follows that transform (ball, hand node or avatar) for as long as it plays.
                if(soundNode && soundNode.GameObject)
                {
                    soundNode.GameObject.transform.parent = parent;
                    soundNode.GameObject.transform.localPosition = Vector3.zero;
                }
            }

            return soundNode;
        }

        // deprecated
        public void PlaySound(object sound, object group, bool random, Transform parent)
        {
        }

		#region ISounds implementation

		/// <summary>
		/// Explicit implementation returning the base visibility for the IAvatar interface.
		/// </summary>
		bool IAvatar.Visible {
			get {
				return base.Visible;
			}
		}
        #endregion
	}
}
