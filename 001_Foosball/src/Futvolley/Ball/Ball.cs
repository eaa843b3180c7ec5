/*
 * Drives the game ball of a two-team volley match: Service, Pass and Shoot work out or take a
 * launch velocity, then hand it to ApplyVelocity, which makes the rigidbody dynamic, reparents the
 * ball to BallRoot, records the touching team and predicts the landing point. Ground, goal and
 * out-of-field contacts end the rally by setting m_HitTheGround and sending notifier events, after
 * which passes and shots drop to the halved-velocity failure path. Each Update moves the shadow,
 * rebuilds a tube mesh along the predicted path, times out particles and the temporary collision
 * layer, and sends OutOfField if the ball stops moving. The BallRoot setter uses the shadow and
 * trajectory objects that Awake creates.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;
using JalbeVio.Physics;
using JalbeVio.Sound;
using JalbeVio.Pause;
using NotificationEvent = MelvoNia.Constants.Event.EEvent;
using MelvoNia.Constants.Event;

namespace Futvolley.Ball
{
    public class Ball : IxteFen
    {
        //-----------------------------------------------------
        private int m_TeamTouch = 0;
        //a flag to indicate that a service is the last thing happened.
        private bool m_ServiceAsLastAction = false;
        //-----------------------------------------------------
        //Gameplay
        private bool m_HitTheGround = false;
        /// <summary>
        /// Set by every successful launch and cleared only through the BallShot setter.
        /// </summary>
        private bool m_BallShot = false;
        //-----------------------------------------------------
        //Graphics
        private GameObject m_Shadow = null;
        /// <summary>
        /// The mesh of this filter is cleared and rebuilt every frame by BallTrajectory.
        /// </summary>
        private MeshFilter m_TrajectoryRenderer = null;

        /// <summary>
        /// Preview path from EstimateService, drawn only while the ball moves slower than 0.5; any
        /// launch or failed action clears it.
        /// </summary>
        private Vector3[] m_Trajectory = null;

        /// <summary>
        /// Assigned from outside through properties and may stay null, in which case only the flags
        /// and timers run.
        /// </summary>
        private GameObject m_HitGroundParticles = null;
        private GameObject m_HitAvatarParticles = null;

        private bool m_HitGroundParticlesActive = false;
        private bool m_HitAvatarParticlesActive = false;

        private float m_HitGroundParticlesTimer = 0f;
        private float m_HitAvatarParticlesTimer = 0f;
        private const float c_ParticleVanishingTime = 0.5f;

        /// <summary>
        /// Starts counting when a launch or ReadyToBeShot sets the flag; after 0.3 s
        /// CollisionUpdate moves the ball to layer 17.
        /// </summary>
        private float m_CollissionDeactivatedTimer = 0f;
        private bool m_CollisiondDeactivated = false;
        private const float c_CollisionDeactivatedTime = 0.3f;
        //-----------------------------------------------------
        private float m_AvoidBeingStuckTimer = 0f;
        private int m_FrameCount = 0;
        private Vector3 m_AveragePos = Vector3.zero;
        private Color m_TrajectoryColor = Color.white;
        /// <summary>
        /// Twelve vertices per ring, 30 degrees apart, make a full circle around each trajectory
        /// point.
        /// </summary>
        private const int c_TrajectoryCircumferencePointCount = 12;
        private const float c_ServiceDiffY = 0.25f;
        private const float c_AvoidBeingStuckTime = 2.5f;

        private int m_LastTouchingTeam = -1;
        /// <summary>
        /// Set by each action, then replaced in ApplyVelocity by the second-to-last point of the
        /// predicted path.
        /// </summary>
        private Vector3 m_Target = Vector3.zero;

        private Transform m_Root = null;

        /// <summary>
        /// Reset countdown: the setter sets the count to 1, the first Update lowers it to 0, and
        /// the second Update applies the reset.
        /// </summary>
        private bool m_HasJustBeenReset = false;
        private int m_ResetCount = 1;

        private NotifierManager m_NotifierManager = null;
        private SoundManager m_SoundManager = null;

        public float m_test = 0f;

        protected override void Awake()
        {
            // Managers come from singletons here, so later events and sounds need those singletons
            // to exist before this Awake runs.
            base.Awake();

            Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);
            AssetManager assetManager = null;
            Singleton<AssetManager>.GetInstance(ref assetManager);
            Singleton<SoundManager>.GetInstance(ref m_SoundManager);

            string path = "Prefabs/Gameplay/Target/BallShadow";
            m_Shadow = assetManager.InstantiatePrefab(path);

            m_Shadow.IsValid(path);

            m_Shadow.name = "BallShadow";
            // 3006 is just past Unity's Transparent queue (3000), so the shadow draws after
            // ordinary transparent objects.
            m_Shadow.renderer.material.renderQueue = 3006;

            if (QualitySettings.GetQualityLevel() == (int)Graphics.QualitySettings.EQualityLevel.Minimum)
            {
                // Only the renderer is turned off; Update still positions the shadow each frame.
                m_Shadow.renderer.enabled = false;
            }


            path = "Prefabs/Gameplay/Target/TrajectoryRenderer";
            GameObject trajectory = assetManager.InstantiatePrefab(path);

            if (trajectory.IsValid(path))
            {
                trajectory.name = "TrajectoryRenderer";
                trajectory.renderer.material.renderQueue = 3006;
                m_TrajectoryRenderer = trajectory.GetComponent<MeshFilter>();

                // Gives the filter its own empty mesh for BallTrajectory to clear and refill.
                Mesh mesh = new Mesh();
                m_TrajectoryRenderer.mesh = mesh;
            }
        }

        protected override void Update()
        {
            base.Update();

            m_test += Time.deltaTime;

            Vector3 pos = Position;
            // Drops the ball position to a fixed height just above y = 0, so the shadow follows
            // only x and z.
            pos.y = 0.002f;
            m_Shadow.transform.position = pos;

            BallTrajectory();

            ParticlesUpdate();

            CollisionUpdate();

            AvoidBeingStuck();

            // With the count at 1 after the setter, frame one lowers it to 0 and frame two makes
            // the ball kinematic at the anchor's origin, leaving the count at -1.
            if (m_HasJustBeenReset)
            {
                if (m_ResetCount == 0)
                {
                    m_HasJustBeenReset = false;
                    rigidbody.isKinematic = true;
                    transform.localPosition = Vector3.zero;
                }
                m_ResetCount--;
            }
        }

        void OnTriggerEnter(Collider other)
        {
            // A rally that has already ended, or a ball held kinematic, ignores every contact.
            if (m_HitTheGround || rigidbody.isKinematic)
                return;

            // Unlike the collision branch for layer 27, this trigger sends the events without
            // particles or sound.
            if (other.gameObject.layer == 27)
            {
                m_NotifierManager.SendEvent(NotificationEvent.OutOfField, null);
                m_HitTheGround = true;
                m_NotifierManager.SendEvent(NotificationEvent.BallHitTheGround, null);
            }
        }

        void OnCollisionEnter(Collision collision)
        {
            // Layers 8, 27 and 10 end or affect the rally; layer 14 only records the last team to
            // touch the ball.
            if (m_HitTheGround || rigidbody.isKinematic)
                return;

            if (collision.collider.gameObject.layer == 8)
            {
                bool auxPlayerTeamGoal = false;

                // The goal side comes from the first contact point: x = -3.2 sends {true}, and x =
                // 0 or more sends {false}.
                if (collision.contacts[0].point.x < 0f)
                {
                    auxPlayerTeamGoal = true;
                }

                object[] data = { auxPlayerTeamGoal };

                m_NotifierManager.SendEvent(NotificationEvent.Goal, data);
                m_HitTheGround = true;
                HitTheGroundParticles();
                m_NotifierManager.SendEvent(NotificationEvent.BallHitTheGround, null);

                m_SoundManager.Play("Common_RunWithBall_1",
                                    SoundConfig.EAudioGroup.SFX,
                                    PauseManager.ELayer.Game);
            }
            else if (collision.collider.gameObject.layer == 27)
            {
                m_NotifierManager.SendEvent(NotificationEvent.OutOfField, null);
                m_HitTheGround = true;
                HitTheGroundParticles();
                m_NotifierManager.SendEvent(NotificationEvent.BallHitTheGround, null);

                m_SoundManager.Play("Common_RunWithBall_1",
                                    SoundConfig.EAudioGroup.SFX,
                                    PauseManager.ELayer.Game);
            }
            else if (collision.collider.gameObject.layer == 14)
            {
                // An avatar hit neither ends the rally nor sends an event; it only updates
                // m_LastTouchingTeam if the object and component are valid.
                GameObject avatarObject = collision.gameObject.FindGameObjectUpwardStraightC("Avatar");
                if (avatarObject.IsValid())
                {
                    Avatar.Avatar avatar = avatarObject.GetComponent<Avatar.Avatar>();
                    if (avatar.IsValid())
                    {
                        m_LastTouchingTeam = avatar.Team.TeamIdentifier;
                    }
                }
            }
            else if (collision.collider.gameObject.layer == 10)
            {
                // Hitting the net sends an event and plays a sound, but m_HitTheGround stays
                // false, so play continues.
                m_NotifierManager.SendEvent(NotificationEvent.BallHitTheNet, null);

                m_SoundManager.Play("Common_RunWithBall_1",
                                    SoundConfig.EAudioGroup.SFX,
                                    PauseManager.ELayer.Game);
            }

        }

        //Kick off method
        public void Service(Vector3 target, Vector3 direction, int teamId, int avatarId, Color color)
        {
            // Service never checks m_HitTheGround and always launches. m_Target is set first
            // because ApplyVelocity may aim a second prediction at it.
            m_Target = target;
            m_TrajectoryColor = color;
            m_ServiceAsLastAction = true;

            HitAnAvatarParticles();

            Vector3 velocity = PhysicPrediction.PredictVelocityNeeded(Position,
                                                                       direction,
                                                                       target,
                                                                       PhysicPrediction.YUnderZero,
                                                                       10,
                                                                       0.075f);

            ApplyVelocity(velocity, teamId);
            // Set after ApplyVelocity, so a service starts a fresh run of up to two passes.
            m_TeamTouch = 0;

            // Service and Shoot send BallShot with target and team. Pass sends only BallTouched
            // with the avatar id, before checking for failure.
            m_NotifierManager.SendEvent(NotificationEvent.BallShot, target, teamId, avatarId);
            m_NotifierManager.SendEvent(NotificationEvent.BallTouched, avatarId);

            m_NotifierManager.SendEvent(NotificationEvent.ActionTime, "None", teamId);
        }

        //Pass method		
        public void Pass(Vector3 target, Vector3 direction, int teamId, int avatarId, Vector3 defaultVelocity, Color color)
        {
            // Pass leaves m_ServiceAsLastAction unchanged. A failed pass skips ApplyVelocity, so
            // the last touching team and m_BallShot keep their earlier values.
            m_Target = target;
            m_TrajectoryColor = color;
            m_NotifierManager.SendEvent(NotificationEvent.BallTouched, avatarId);


            // Example: with TeamTouch at 0, two passes raise it to 2, and a third pass falls back
            // to half of defaultVelocity.
            if (m_HitTheGround || m_TeamTouch >= 2)
            {
                FailedShootOrPass(target, teamId, defaultVelocity);
            }
            else
            {
                HitAnAvatarParticles();

                Vector3 velocity = PhysicPrediction.PredictVelocityNeeded(Position,
                                                                       direction,
                                                                       target,
                                                                       PhysicPrediction.YUnderZero,
                                                                       10,
                                                                       0.075f);

                ApplyVelocity(velocity, teamId);
                m_TeamTouch++;

                m_NotifierManager.SendEvent(NotificationEvent.PassDone, teamId, avatarId);
            }
        }

        //Shoot method		
        public void Shoot(Vector3 target, Vector3 velocity, int teamId, int avatarId, Vector3 defaultVelocity, Color color)
        {
            // The velocity is used as given, with no prediction. m_ServiceAsLastAction is cleared
            // before the ground check, so a failed shot clears it too. Shoot does not check
            // TeamTouch.
            m_Target = target;
            m_TrajectoryColor = color;
            m_ServiceAsLastAction = false;

            m_NotifierManager.SendEvent(NotificationEvent.BallTouched, avatarId);

            if (m_HitTheGround)
            {
                FailedShootOrPass(target, teamId, defaultVelocity);
            }
            else
            {
                HitAnAvatarParticles();
                ApplyVelocity(velocity, teamId);
                m_TeamTouch = 0;

                m_NotifierManager.SendEvent(NotificationEvent.Stats_Shoot, teamId);
                m_NotifierManager.SendEvent(NotificationEvent.BallShot, target, teamId, avatarId);
                m_NotifierManager.SendEvent(NotificationEvent.ActionTime, "None", teamId);
            }
        }

        /// <summary>
        /// Unlike Pass and Shoot, this entry point sends no BallTouched event.
        /// </summary>
        public void FailShoot(Vector3 target, int teamId, Vector3 velocity)
        {
            FailedShootOrPass(target, teamId, velocity);
        }

        //This method just estimate
        public void EstimateService(Vector3 target, Vector3 direction, Color color)
        {
            // Only a preview: the ball does not move and m_Target is not changed. The path stored
            // here is drawn while the ball is nearly still.
            m_TrajectoryColor = color;
            Vector3 fromPosition = Position;
            // Predicting from 0.25 below the ball is why StopPredicting ignores its first instant;
            // the start may already be near its height threshold.
            fromPosition.y -= c_ServiceDiffY;
            Vector3 velocity = PhysicPrediction.PredictVelocityNeeded(fromPosition,
                                                                       direction,
                                                                       target,
                                                                       StopPredicting,
                                                                       20,
                                                                       0.0005f);

            m_Trajectory = PhysicPrediction.PredictPhysic(fromPosition, velocity, StopPredicting);
        }



        /// <summary>
        /// While kinematic the contact handlers ignore the ball. The layer stays 19 until
        /// ReadyToBeShot or a launch starts the collision timer.
        /// </summary>
        public void AttachBall(Transform ballAnchor)
        {
            transform.parent = ballAnchor;
            transform.localPosition = new Vector3(0, 0, 0);
            transform.localRotation = Quaternion.identity;
            rigidbody.isKinematic = true;
            gameObject.layer = 19;
        }

        public void ReadyToBeShot()
        {
            rigidbody.isKinematic = true;
            gameObject.layer = 19;
            // Starts the 0.3 s timer, so the ball switches to layer 17 even if it is still
            // kinematic.
            m_CollisiondDeactivated = true;
        }

        //Else methods :)

        private void ApplyVelocity(Vector3 velocity, int teamId)
        {
            // The preview is dropped because a real launch replaces it with a live prediction each
            // frame.
            m_Trajectory = null;
            Vector3[] trajectory = null;

            // Any upward speed above 11 is replaced: the direction is kept and a new velocity
            // aimed at m_Target is predicted, so a shot of (3, 14, 0) gets a new magnitude.
            if (velocity.y > 11f)
            {
                velocity = PhysicPrediction.PredictVelocityNeeded(Position,
                                                                  velocity.NormalizedSafe(),
                                                                  m_Target,
                                                                  PhysicPrediction.YUnderZero,
                                                                  20,
                                                                  0.075f);
            }


            Vector3 pos = Position;
            // Lifts the ball to at least 0.2 in height before it is released, while x and z stay
            // the same.
            pos.y = Mathf.Max(Position.y, 0.2f);
            Position = pos;


            rigidbody.isKinematic = false;
            rigidbody.velocity = velocity;
            transform.parent = m_Root;

            // Each launch starts the timer again, but it does not reset
            // m_CollissionDeactivatedTimer, so a launch while the timer is running inherits the
            // time already counted.
            m_CollisiondDeactivated = true;

            trajectory = PhysicPrediction.PredictPhysic(Position, velocity, PhysicPrediction.YUnderZero);

            // At least three predicted points are needed; otherwise m_Target keeps the value the
            // caller passed.
            if (trajectory != null && trajectory.Length > 2)
            {
                m_Target = trajectory[trajectory.Length - 2];
            }

            m_LastTouchingTeam = teamId;
            m_BallShot = true;
        }

        /// <summary>
        /// Example: a default velocity of (4, 6, 0) becomes (2, 3, 0). Flags, parent and touch
        /// count are left as they were.
        /// </summary>
        private void FailedShootOrPass(Vector3 target, int teamId, Vector3 velocity)
        {
            rigidbody.isKinematic = false;
            rigidbody.velocity = velocity / 2;
            m_Trajectory = null;
        }

        private void BallTrajectory()
        {
            Vector3[] trajectory = null;

            Vector3[] points = null;
            Vector2[] uv = null;
            Color[] colors = null;
            int[] triangleIndex = null;

            
            // Clearing first means the mesh stays empty on any frame with neither a fast ball nor
            // a stored preview.
            m_TrajectoryRenderer.mesh.Clear();

            //No velocity just update the trajectory!
            if (rigidbody.velocity.magnitude >= 0.5f)
            {
                trajectory = PhysicPrediction.PredictPhysic(Position, rigidbody.velocity, StopPredicting);
            }
            else if (m_Trajectory != null)
            {
                trajectory = m_Trajectory;
            }


            if (trajectory != null && trajectory.Length > 2)
            {
                // Picks the ring plane from how much the whole path runs along world x: at a dot
                // of 0.9 the rings lie in the y-z plane, and below 0.4 in size (mostly along z)
                // they lie in x-y.
                float dotValue = Vector3.Dot(Vector3.right, (trajectory[trajectory.Length - 1] - trajectory[0]).NormalizedSafe());
                bool euliarIsUsed = false;

                if (dotValue < 0.4f && dotValue > -0.4f)
                {
                    euliarIsUsed = true;
                }

                points = new Vector3[trajectory.Length * c_TrajectoryCircumferencePointCount];
                triangleIndex = new int[trajectory.Length * c_TrajectoryCircumferencePointCount * 6];

    
                uv = new Vector2[trajectory.Length * c_TrajectoryCircumferencePointCount]; 
                colors = new Color[trajectory.Length * c_TrajectoryCircumferencePointCount]; 

                // For 20 points: halfPoint 10, sixtyPercent 12, ninetyPercent_halfPoint
                // (int)(10*0.95 + 10) = 19. Alpha stays at 1 before ring 10, goes 1→0.5 over rings
                // 10–12, then 0.5→0 toward ring 19.
                int halfPoint = trajectory.Length / 2;
                int sixtyPercent = (int)(trajectory.Length * 0.6f);
                int ninetyPercent_halfPoint = (int)((trajectory.Length - halfPoint) * 0.95f + halfPoint);



                for (int i = 0; i < trajectory.Length; i++)
                {
                    //Circule AbsolutePoints points
                    for (int j = 0; j < c_TrajectoryCircumferencePointCount; j++)
                    {
                        int index = i * c_TrajectoryCircumferencePointCount + j;
                        float sin = Mathf.Sin(30.0f * Mathf.Deg2Rad * j);
                        float cos = Mathf.Cos(30.0f * Mathf.Deg2Rad * j);

                        if (euliarIsUsed)
                        {
                            points[index] = trajectory[i] + new Vector3(cos, sin, 0) * 0.06f;
                        }
                        else
                        {
                            points[index] = trajectory[i] + new Vector3(0, sin, cos) * 0.06f;
                        }

                        // UVs come from world x and z, so the texture stays fixed in the world as
                        // the mesh moves.
                        uv[index] = new Vector2(points[index].x, points[index].z);


                        Color newColor = m_TrajectoryColor;
                        newColor.a = 1.0f;
                        float mu;

                        // The blend factor comes from Matht.GetMu; Mathf.Lerp clamps it to 0..1.
                        // For very short paths sixtyPercent can equal halfPoint, and the first
                        // fade is skipped.
                        if (i >= halfPoint && i < sixtyPercent)
                        {
                            mu = Matht.GetMu(halfPoint, sixtyPercent, i);
                            newColor.a = Mathf.Lerp(1.0f, 0.5f, mu);
                        }
                        else if (i >= sixtyPercent)
                        {
                            mu = Matht.GetMu(sixtyPercent, ninetyPercent_halfPoint, i);
                            newColor.a = Mathf.Lerp(0.5f, 0.00f, mu);
                        }

                        colors[index] = newColor;
                    }
                }

                // Each pair of neighbouring rings gets 12 quads of two triangles each, 72 indices,
                // which matches the stride of 12 * 6.
                for (int i = 0; i < trajectory.Length - 1; i++)
                {
                    //Set the Triangle's indexes
                    for (int j = 0; j < 11; j++)
                    {
                        //12 Points & 2 triangles * 3 indexes
                        int axisIndex = i * c_TrajectoryCircumferencePointCount * 6 + j * 6;

                        //Current Immediate circumfrence points loop
                        int x1 = i * c_TrajectoryCircumferencePointCount + j;
                        int x2 = (i + 1) * c_TrajectoryCircumferencePointCount + j;

                        //Triangle a
                        triangleIndex[axisIndex] = x1;
                        triangleIndex[axisIndex + 1] = x2;
                        triangleIndex[axisIndex + 2] = x1 + 1;

                        //Triangle b
                        triangleIndex[axisIndex + 3] = x1 + 1;
                        triangleIndex[axisIndex + 4] = x2;
                        triangleIndex[axisIndex + 5] = x2 + 1;
                    }

                    // The twelfth quad joins vertex 11 back to vertex 0 of both rings to close the
                    // tube.
                    int axisIndex_ = i * c_TrajectoryCircumferencePointCount * 6 + 66; //11 * 6
                    int x1_ = i * c_TrajectoryCircumferencePointCount;
                    int x2_ = (i + 1) * c_TrajectoryCircumferencePointCount;

                    //Close the circumference's gap
                    //Triangle a
                    triangleIndex[axisIndex_ + 0] = x1_ + 11;
                    triangleIndex[axisIndex_ + 1] = x2_ + 11;
                    triangleIndex[axisIndex_ + 2] = x1_;

                    //Triangle b
                    triangleIndex[axisIndex_ + 3] = x1_;
                    triangleIndex[axisIndex_ + 4] = x2_ + 11;
                    triangleIndex[axisIndex_ + 5] = x2_;
                }


                //Apply mesh filter
                m_TrajectoryRenderer.mesh.vertices = points;
                m_TrajectoryRenderer.mesh.triangles = triangleIndex;
                m_TrajectoryRenderer.mesh.uv = uv;
                m_TrajectoryRenderer.mesh.colors = colors;
            }
        }

        /// <summary>
        /// Stops the prediction once the path reaches y ≤ 0.15, but only after 0.01 s, so a start
        /// that is already low does not end it at once.
        /// </summary>
        private bool StopPredicting(Vector3 position, Vector3 velocity, float time)
        {
            if (position.y <= 0.15f && time > 0.01f)
            {
                return true;
            }

            return false;
        }

        private void HitTheGroundParticles()
        {
            // The flag and timer run even with no particle object, and the effect is placed at the
            // ball's position when it is triggered.
            m_HitGroundParticlesActive = true;

            if (m_HitGroundParticles != null)
            {
                m_HitGroundParticles.SetActive(true);
                m_HitGroundParticles.transform.position = new Vector3(Position.x, Position.y, Position.z);
            }
        }

        private void HitAnAvatarParticles()
        {
            m_HitAvatarParticlesActive = true;

            if (m_HitAvatarParticles != null)
            {
                m_HitAvatarParticles.SetActive(true);
                m_HitAvatarParticles.transform.position = new Vector3(Position.x, Position.y, Position.z);
            }
        }

        private void CollisionUpdate()
        {
            if (m_CollisiondDeactivated)
            {
                m_CollissionDeactivatedTimer += Time.deltaTime;
                // Example: with frames of 0.1 s, the third frame reaches 0.3 and moves the ball to
                // layer 17.
                if (m_CollissionDeactivatedTimer >= c_CollisionDeactivatedTime)
                {
                    m_CollissionDeactivatedTimer = 0.0f;
                    m_CollisiondDeactivated = false;

                    gameObject.layer = 17;
                }
            }
        }

        private void ParticlesUpdate()
        {
            if (m_HitAvatarParticlesActive)
            {
                // The timer is not reset when the effect is triggered again, so the effect hides
                // 0.5 s after its first activation.
                m_HitAvatarParticlesTimer += Time.deltaTime;
                if (m_HitAvatarParticlesTimer >= c_ParticleVanishingTime)
                {
                    m_HitAvatarParticlesActive = false;
                    m_HitAvatarParticlesTimer = 0.0f;
                    if (m_HitAvatarParticles != null)
                        m_HitAvatarParticles.SetActive(false);
                }
            }

            if (m_HitGroundParticlesActive)
            {
                m_HitGroundParticlesTimer += Time.deltaTime;
                if (m_HitGroundParticlesTimer >= c_ParticleVanishingTime)
                {
                    m_HitGroundParticlesActive = false;
                    m_HitGroundParticlesTimer = 0.0f;
                    if (m_HitGroundParticles != null)
                        m_HitGroundParticles.SetActive(false);
                }
            }
        }

        private void AvoidBeingStuck()
        {
            if (rigidbody.isKinematic)
            {
                // A held or reset ball is never counted as stuck.
                m_AvoidBeingStuckTimer = 0f;
                m_FrameCount = 0;
                m_AveragePos = Vector3.zero;
                return;
            }
            m_AvoidBeingStuckTimer += Time.deltaTime;
            if (m_AvoidBeingStuckTimer < c_AvoidBeingStuckTime)
            {
                m_AveragePos += Position;
                m_FrameCount++;
            }
            else
            {
                // The window ends on the first frame whose timer reaches 2.5 s; that frame's
                // position is compared and not added. A ball resting at (1, 0.1, 2) averages to
                // itself, 0 < 0.1, so OutOfField is sent.
                m_AveragePos /= m_FrameCount;
                float stuckRange = (m_AveragePos - Position).magnitude;
                if (stuckRange < 0.1f)
                {
                    // m_HitTheGround is not checked here, so the event repeats every window while
                    // the ball stays still.
                    m_NotifierManager.SendEvent(NotificationEvent.OutOfField, null);
                }
                m_AvoidBeingStuckTimer = 0f;
                m_FrameCount = 0;
                m_AveragePos = Vector3.zero;
            }
        }

        public Vector3 Position
        {
            get
            {
                return transform.position;
            }
            set
            {
                transform.position = value;
            }
        }

        public Vector3 Velocity
        {
            get
            {
                return rigidbody.velocity;
            }
            set
            {
                rigidbody.velocity = value;
            }
        }

        public int LastTouchingTeam
        {
            get
            {
                return m_LastTouchingTeam;
            }
            set
            {
                m_LastTouchingTeam = value;
            }
        }

        public bool ServiceAsLastAction
        {
            get
            {
                return m_ServiceAsLastAction;
            }
            set
            {
                m_ServiceAsLastAction = value;
            }
        }

        public bool HitTheGround
        {
            get
            {
                return m_HitTheGround;
            }
            set
            {
                m_HitTheGround = value;
            }
        }

        /// <summary>
        /// After a launch this is the predicted landing point, not the aim the caller passed.
        /// </summary>
        public Vector3 Target
        {
            get
            {
                return m_Target;
            }
        }

        public int TeamTouch
        {
            get
            {
                return m_TeamTouch;
            }
            set
            {
                m_TeamTouch = value;
            }
        }

        public bool BallShot
        {
            get
            {
                return m_BallShot;
            }
            set
            {
                m_BallShot = value;
            }
        }

        public GameObject HitGroundParticles
        {
            get
            {
                return m_HitGroundParticles;
            }
            set
            {
                m_HitGroundParticles = value;
            }
        }

        public GameObject HitAvatarParticles
        {
            get
            {
                return m_HitAvatarParticles;
            }
            set
            {
                m_HitAvatarParticles = value;
            }
        }

        /// <summary>
        /// The setter also moves the shadow and trajectory objects under the new root, so it needs
        /// Awake to have created them.
        /// </summary>
        public Transform BallRoot
        {
            get
            {
                return m_Root;
            }
            set
            {
                m_Root = value;
                m_Shadow.transform.parent = m_Root;
                m_TrajectoryRenderer.transform.parent = m_Root;
            }
        }

        /// <summary>
        /// Write-only; each write restarts the two-frame reset countdown.
        /// </summary>
        public bool HasJustBeenReset
        {
            set
            {
                m_HasJustBeenReset = value;
                m_ResetCount = 1;
            }
        }
    }
}
