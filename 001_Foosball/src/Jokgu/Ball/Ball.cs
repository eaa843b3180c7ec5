/*
 * Drives a physics ball for a two-team court game, in which each player action becomes a launch
 * velocity. Service, Pass and Shoot pick a velocity through PhysicPrediction and pass it to
 * ApplyVelocity, which launches the rigidbody and predicts the landing point (Target) and the
 * bounce landing point (BounceTarget). Each Update moves the shadow and rebuilds the trajectory
 * tube mesh and its two ground shadows from a fresh prediction. It also times particles and the
 * collision layer, and detects a stuck or fallen ball. OnCollisionEnter and the watchdogs report
 * ground hits as BallHitGroundInfos through the notifier. Reset clears the rally state and, two
 * Updates later, snaps the ball back to its parent's origin.
 */
using UnityEngine;
using System.Collections.Generic;
using JalbeVio;
using JalbeVio.Sound;
using JalbeVio.Asset;
using JalbeVio.Physics;
using JalbeVio.Pause;

namespace Jokgu.Ball
{
    public class Ball : IxteFen
    {
        /// <summary>
        /// Payload of the BallHitTheGround event. It is built from live counters on real court or
        /// bounds contacts, and from fixed values (4 hits, 2 in a row, CourtTouchedOnce true,
        /// InTheCourt false) when the ball is found stuck or below y = -1.
        /// </summary>
        public struct BallHitGroundInfos
        {
            public bool IsLeftSide;
            public bool CourtTouchedOnce;
            public bool InTheCourt;
            public int HitTheGround;
            public int HitInARow;
            public int LastTouchingTeam;
            public int LastShootingTeam;
        }

        /// <summary>
        /// Vertices per ring of the trajectory tube; each predicted point gets one ring of this
        /// many vertices.
        /// </summary>
        const int c_TrajectoryCircumferencePointCount = 12;
        const float c_TrajectoryRadius = .035f;
        /// <summary>
        /// Height subtracted from the ball position before predicting the service preview in
        /// EstimateService.
        /// </summary>
        const float c_ServiceDiffY = .25f;
        const float c_ParticleVanishingTime = .5f; //In seconds
        /// <summary>
        /// Seconds after a launch or ReadyToBeShot before CollisionUpdate switches the object back
        /// to the Ball layer; BounceCondition also uses it as its minimum prediction time.
        /// </summary>
        const float c_CollisionDeactivatedTime = .3f; //In seconds
        /// <summary>
        /// Length in seconds of each window over which AvoidBeingStuck averages the ball position.
        /// </summary>
        const float c_AvoidBeingStuckTime = 2.5f;
        /// <summary>
        /// Copy of Time.time, refreshed at the start of every Update.
        /// </summary>
        public float m_Time = 0;
        //General
        int m_LastTouchingTeam = -1;
        /// <summary>
        /// Team of the last launch that used Service or Shoot; -1 until one happens and again after
        /// Reset.
        /// </summary>
        int m_LastShootingTeam = -1;
        /// <summary>
        /// Number of successful passes since the last service or shot. Pass refuses to act once it
        /// reaches 2.
        /// </summary>
        int m_TeamTouch = 0;
        bool m_InPlay = true;
        bool m_ServiceAsLastAction = false;
        bool m_CourtTouched = false;
        /// <summary>
        /// Total ground or bounds contacts since the last Shoot or Reset. m_HitTheGroundInARow
        /// counts the same contacts but is cleared by every launch through ApplyVelocity.
        /// </summary>
        int m_HitTheGround = 0;
        int m_HitTheGroundInARow = 0;
        bool m_BallShot = false;
        /// <summary>
        /// Predicted landing point. It is first set to the requested target and then replaced by
        /// ApplyVelocity with the last predicted point above the ground.
        /// </summary>
        Vector3 m_Target = Vector3.zero;
        Vector3 m_BounceTarget = Vector3.zero;
        //Renderering
        /*TrajectoryRendering*/
        GameObject m_Shadow;
        /// <summary>
        /// Width of the trajectory shadow prefab along x at unit scale, used to turn a world
        /// distance into an x scale.
        /// </summary>
        float m_TrajectoryShadowLengthCoef = 0;
        GameObject m_TrajectoryShadow = null;
        GameObject m_BounceTrajectoryShadow = null;
        MeshFilter m_TrajectoryRenderer;
        /// <summary>
        /// Prediction shown while the ball is nearly still, filled by EstimateService and cleared
        /// by every launch or failed action.
        /// </summary>
        Vector3[] m_Trajectory;
        Color m_TrajectoryColor = Color.white;
        //Particles
        GameObject m_HitGroundParticles = null;
        GameObject m_HitAvatarParticles = null;
        bool m_HitGroundParticlesActive = false;
        bool m_HitAvatarParticlesActive = false;
        float m_HitGroundParticlesTimer = 0;
        float m_HitAvatarParticlesTimer = 0;
        //Collision
        float m_CollissionDeactivatedTimer = 0;
        bool m_CollisiondDeactivated = false;
        float m_AvoidBeingStuckTimer = 0;
        Vector3 m_AveragePos = Vector3.zero;
        int m_FrameCount = 0;
        /// <summary>
        /// Velocity recorded by a stop condition at the moment the prediction reaches the ground;
        /// it is the input to the bounce prediction.
        /// </summary>
        Vector3 m_VelocityBeforeBounce = Vector3.zero;
        /// <summary>
        /// Bounce velocity predicted by BallTrajectory each frame; OnCollisionEnter writes it into
        /// the rigidbody on court or bounds contact.
        /// </summary>
        Vector3 m_NextBounceVelocity = Vector3.zero;
        /// <summary>
        /// Taken from the collider's physic material in Awake: bounciness for reflection, and 1
        /// minus dynamic friction for friction.
        /// </summary>
        float m_ReflectionCoef = 0;
        float m_FrictionCoef = 0;
        //Root for all the balls (avoid it to be parent of the ball)
        Transform m_Root = null;

        /// <summary>
        /// Together with m_ResetCount, delays the positional part of Reset by one Update. Reset
        /// sets the count to 1, the first Update lowers it to 0, and the second Update makes the
        /// rigidbody kinematic and zeroes the local position.
        /// </summary>
        bool m_HasJustBeenReset = false;
        int m_ResetCount = 1;

        NotifierManager m_NotifierManager = null;
        SoundManager m_SoundManager = null;

        /// <summary>
        /// Builds the visual helpers and reads the physics coefficients. The ball shadow, the tube
        /// renderer with an empty mesh that BallTrajectory refills each frame, and two ground
        /// shadows made from one template are all created here, and each is given render queue
        /// 3006. On the low quality level the ball shadow renderer is turned off but still moved
        /// each frame. The shadows start inactive until a prediction is long enough to show them.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Singleton<SoundManager>.GetInstance(ref m_SoundManager);

            AssetManager assetManager = null;
            Singleton<AssetManager>.GetInstance(ref assetManager);

            m_Shadow = assetManager.InstantiatePrefab("Prefabs/Gameplay/Target/BallShadow");
            m_Shadow.IsValid("Prefabs/Gameplay/Target/BallShadow");

            m_Shadow.name = "BallShadow";
            m_Shadow.renderer.material.renderQueue = 3006;

            //Desactive shadow for old devices
            if (QualitySettings.GetQualityLevel() == (int)EQualityLevel.LOW) { m_Shadow.renderer.enabled = false; }

            //Trajectory renderer
            GameObject spriteRendererContainer = assetManager.InstantiatePrefab("Prefabs/Gameplay/Target/TrajectoryRenderer");
            if (spriteRendererContainer.IsValid("Prefabs/Gameplay/Target/TrajectoryRenderer"))
            {
                spriteRendererContainer.name = "TrajectoryRenderer";
                
                spriteRendererContainer.renderer.material.renderQueue = 3006;
                m_TrajectoryRenderer = spriteRendererContainer.GetComponent<MeshFilter>();
                Mesh mesh = new Mesh();
                m_TrajectoryRenderer.mesh = mesh;
            }

            GameObject trajectoryShadowTemplate = (GameObject)assetManager.LoadPrefab("Prefabs/Gameplay/Target/TrajectoryShadow");
            spriteRendererContainer = (GameObject)Instantiate(trajectoryShadowTemplate);
            if (spriteRendererContainer.IsValid("Prefabs/Gameplay/Target/TrajectoryShadow"))
            {
                spriteRendererContainer.name = "TrajectoryShadow";
                spriteRendererContainer.renderer.material.renderQueue = 3006;
                m_TrajectoryShadowLengthCoef = spriteRendererContainer.renderer.bounds.size.x;
                m_TrajectoryShadow = spriteRendererContainer;
                m_TrajectoryShadow.SetActive(false);
            }
            spriteRendererContainer = (GameObject)Instantiate(trajectoryShadowTemplate);
            if (spriteRendererContainer.IsValid("Prefabs/Gameplay/Target/TrajectoryShadow"))
            {
                spriteRendererContainer.name = "BounceTrajectoryShadow";
                spriteRendererContainer.renderer.material.renderQueue = 3006;
                m_BounceTrajectoryShadow = spriteRendererContainer;
                m_BounceTrajectoryShadow.SetActive(false);
            }

            if (collider.IsValid() && collider.material.IsValid())
            {
                // The friction coefficient keeps the part of the speed not lost to dynamic
                // friction. For example, a dynamicFriction of 0.3 gives 0.7.
                m_FrictionCoef = 1 - collider.material.dynamicFriction;
                m_ReflectionCoef = collider.material.bounciness;
            }
            
            Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);
        }

        /// <summary>
        /// Runs once per frame in a fixed order. Shadow placement and BallTrajectory come first, so
        /// m_NextBounceVelocity is current before the next collision, and the timers and watchdogs
        /// follow. The reset countdown is handled last.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            m_Time = Time.time;

            Vector3 shadowPos = Position;
            // The shadow follows the ball in x and z but stays at a fixed height of 0.002,
            // whatever the ball's height.
            shadowPos.y = .002f;
            m_Shadow.transform.position = shadowPos;

            BallTrajectory();
            ParticlesUpdate();
            CollisionUpdate();
            AvoidBeingStuck();
            AvoidFallingDown();

            if (m_HasJustBeenReset)
            {
                if (m_ResetCount == 0)
                {
                    m_HasJustBeenReset = false;
                    rigidbody.isKinematic = true;
                    transform.localPosition = Vector3.zero;
                }
                --m_ResetCount;
            }
        }

        /// <summary>
        /// Sorts contacts by the layer of the other collider and does nothing while the ball is out
        /// of play or kinematic. Court and bounds contacts both count as ground hits and send
        /// BallHitTheGround; they differ only in setting m_CourtTouched and InTheCourt. Avatar
        /// contacts only record the team, and net contacts only send an event and play a sound.
        /// </summary>
        void OnCollisionEnter(Collision collision)
        {
			if(!m_InPlay || rigidbody.isKinematic) { return; }
            bool isOnLeftSideX = false;

            // The side is decided by the first contact point: x below 0 counts as the left side,
            // so a contact at x = -0.3 reports IsLeftSide true.
            if (collision.contacts[0].point.x < 0)
            {
                isOnLeftSideX = true;
            }


            if (collision.collider.gameObject.layer == (int)ELayer.Court)
            {
                m_CourtTouched = true;
                // The counters are bumped before the payload is filled, so the first court contact
                // after a shot reports HitTheGround = 1.
                HitTheGround();
				BallHitGroundInfos infos = new BallHitGroundInfos();
				infos.IsLeftSide = isOnLeftSideX;
				infos.CourtTouchedOnce = m_CourtTouched;
				infos.HitTheGround = m_HitTheGround;
				infos.HitInARow = m_HitTheGroundInARow;
				infos.LastTouchingTeam = m_LastTouchingTeam;
				infos.InTheCourt = true;
				infos.LastShootingTeam = m_LastShootingTeam;
                m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.BallHitTheGround, infos);
                m_SoundManager.Play("Common_RunWithBall_1", SoundConfig.EAudioGroup.SFX, PauseManager.ELayer.Game, 0, 0, 1, (int)ESoundPriority.FIRSTCLASS); // JOK-67 - Changement du son sur le coup final

                // Replaces the velocity the physics engine produced with the bounce that
                // BallTrajectory last predicted, so the real bounce follows the drawn bounce arc.
                if (rigidbody && rigidbody.isKinematic == false)
                { rigidbody.velocity = m_NextBounceVelocity; }
            }
            else if (collision.collider.gameObject.layer == (int)ELayer.Bounds)
            {
                HitTheGround();
                BallHitGroundInfos infos = new BallHitGroundInfos();
                infos.IsLeftSide = isOnLeftSideX;
                infos.CourtTouchedOnce = m_CourtTouched;
                infos.HitTheGround = m_HitTheGround;
                infos.HitInARow = m_HitTheGroundInARow;
                infos.LastTouchingTeam = m_LastTouchingTeam;
                infos.InTheCourt = false;
                infos.LastShootingTeam = m_LastShootingTeam;
                m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.BallHitTheGround, infos);
                m_SoundManager.Play("Common_RunWithBall_1", SoundConfig.EAudioGroup.SFX, PauseManager.ELayer.Game, 0, 0, 1, (int)ESoundPriority.FIRSTCLASS); // JOK-67 - Changement du son sur le coup final

                if (rigidbody && rigidbody.isKinematic == false)
                { rigidbody.velocity = m_NextBounceVelocity; }
            }
            else if (collision.collider.gameObject.layer == (int)ELayer.Avatar)
            {
                // The hit collider may belong to a child of the avatar, so the search walks up the
                // hierarchy to the object called Avatar before reading its team.
                GameObject avatar = Finder.FindGameObjectUpwardStraightC(collision.gameObject, "Avatar");
                if (avatar.IsValid())
                {
                    Jokgu.Avatar.Avatar avatarComponent = avatar.GetComponent<Jokgu.Avatar.Avatar>();
                    if (avatarComponent.IsValid())
                    { m_LastTouchingTeam = avatarComponent.Team.TeamIdentifier; }
                }
            }
            else if(collision.collider.gameObject.layer == (int)ELayer.Net)
            {
                m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.BallHitTheNet, null);
                m_SoundManager.Play("Common_RunWithBall_1", SoundConfig.EAudioGroup.SFX, PauseManager.ELayer.Game);// JOK-67 - Changement du son sur le coup final
            }
        }

        /// <summary>
        /// Serves toward target. Service does not check m_InPlay and does not clear the ground
        /// counters. It resets the pass count to 0, records the serving team and flags the service
        /// as the last action. It then sends the shot, touch and action-time events.
        /// </summary>
        public void Service(Vector3 target, Vector3 direction, int teamId, int avatarId, Color color)
        {
            m_TrajectoryColor = color; m_Target = target;
            HitAnAvatarParticles();
            Vector3[] touchedPoints = null;
            // The velocity is predicted from the current position and the given direction. The
            // last point touched by that prediction is passed on so that ApplyVelocity can compare
            // it with the requested target.
            Vector3 velocity = PhysicPrediction.PredictVelocityNeeded(Position, direction, target, PhysicPrediction.YUnderZero, 10, .075f,   out touchedPoints);
            ApplyVelocity(velocity, teamId, touchedPoints[touchedPoints.Length-1]);
            m_TeamTouch = 0;
            m_LastShootingTeam = teamId;
            m_ServiceAsLastAction = true;
            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.BallShot, target, teamId, avatarId);
            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.BallTouched, avatarId);
            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.ActionTime, "None", teamId);
        }

        /// <summary>
        /// Passes to a teammate. BallTouched is sent before any check, so even a refused pass
        /// counts as a touch. The pass is refused when the ball is out of play or the team has
        /// already made two passes. A left-side pass may not be predicted to land beyond x = 0.5,
        /// and a right-side pass not below x = -0.5. One retry is made with a different prediction
        /// setting before the pass falls back to FailedShootOrPass.
        /// </summary>
        public void Pass(Vector3 target, Vector3 direction, int teamId, int avatarId, Vector3 defaultVelocity, Color color, bool isLeftSide)
        {
            m_TrajectoryColor = color; m_Target = target;
            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.BallTouched, avatarId);
            if (m_InPlay == false || m_TeamTouch >= 2)
            { FailedShootOrPass(target, teamId, defaultVelocity); return; }

            HitAnAvatarParticles();
            Vector3[] touchedPoints = null;
            Vector3 velocity = PhysicPrediction.PredictVelocityNeeded(Position, direction, target, PhysicPrediction.YUnderZero, 10, .075f, out touchedPoints);

            // A left-side pass predicted to land at x = 0.7 crosses the limit and triggers the
            // retry. One predicted to land at x = 0.4 goes straight to ApplyVelocity.
            if((isLeftSide && touchedPoints[touchedPoints.Length-1].x > .5f) || (!isLeftSide && touchedPoints[touchedPoints.Length-1].x < -.5f))
            {
				velocity = PhysicPrediction.PredictVelocityNeeded(Position, direction, target, PhysicPrediction.YUnderZero, 25, .075f, out touchedPoints); 
			}
			
			if ((isLeftSide && touchedPoints[touchedPoints.Length-1].x > .5f) || (!isLeftSide && touchedPoints[touchedPoints.Length-1].x < -.5f))
            {
                FailedShootOrPass(target, teamId, defaultVelocity);
                return;
            }
            ApplyVelocity(velocity, teamId, touchedPoints[touchedPoints.Length-1]);
            // The third Pass in a row therefore fails, because m_TeamTouch has reached 2. Only
            // Service and Shoot reset it.
            ++m_TeamTouch;
            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.PassDone, teamId, avatarId);
        }

        /// <summary>
        /// Launches a shot with the given velocity unchanged, unless ApplyVelocity finds the
        /// landing point too far off. A shot starts a new exchange: the pass count, ground counters
        /// and court-touched flag are reset, and the shooting team is recorded. It fails only when
        /// the ball is out of play.
        /// </summary>
        public void Shoot(Vector3 target, Vector3 velocity, int teamId, int avatarId, Vector3 defaultVelocity, Color color)
        {
            m_TrajectoryColor = color; m_Target = target;
            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.BallTouched, avatarId);

            if (m_InPlay == false)
            { FailedShootOrPass(target, teamId, defaultVelocity); return; }

            HitAnAvatarParticles();
            ApplyVelocity(velocity, teamId, target);
            m_TeamTouch = 0;
            m_LastShootingTeam = teamId;
            m_HitTheGround = 0;
            m_CourtTouched = false;
            m_ServiceAsLastAction = false;
            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_Shoot, teamId);
            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.BallShot, target, teamId, avatarId);
            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.ActionTime, "None", teamId);
        }

        /// <summary>
        /// Public entry to the failure path; it drops the ball with half the given velocity.
        /// </summary>
        public void FailShoot(Vector3 target, int teamId, Vector3 velocity)
        {

            FailedShootOrPass(target, teamId, velocity);
        }

        /// <summary>
        /// Computes the service preview without moving the ball. The prediction starts 0.25 below
        /// the ball and is stored in m_Trajectory, which BallTrajectory draws while the ball's
        /// speed stays under 0.5. StopPredicting also updates m_VelocityBeforeBounce, which feeds
        /// the bounce preview.
        /// </summary>
        public void EstimateService(Vector3 target, Vector3 direction, Color color)
        {
            m_TrajectoryColor = color;
            Vector3 pos = Position; pos.y -= c_ServiceDiffY;
            Vector3 velocity = PhysicPrediction.PredictVelocityNeeded(pos, direction, target, StopPredicting, 20, .0005f);
            m_Trajectory = PhysicPrediction.PredictPhysic(pos, velocity, StopPredicting);
        }

        /// <summary>
        /// Holds the ball at an anchor. It is parented at zero local offset and made kinematic, so
        /// physics stops moving it and OnCollisionEnter ignores contacts, and it is put on the
        /// Default layer.
        /// </summary>
        public void AttachBall(Transform ballAnchor)
        {
            transform.parent = ballAnchor;
            transform.localPosition = new Vector3(0, 0, 0);
            transform.localRotation = Quaternion.identity;
            rigidbody.isKinematic = true;
            gameObject.layer = (int)ELayer.Default;
        }

        /// <summary>
        /// Freezes the ball in place on the Default layer and starts the collision timer. That
        /// timer returns the ball to the Ball layer after 0.3 seconds, even while it is still
        /// kinematic.
        /// </summary>
        public void ReadyToBeShot()
        {
            rigidbody.isKinematic = true;
            gameObject.layer = (int)ELayer.Default;
            m_CollisiondDeactivated = true;
        }

        /// <summary>
        /// Common launch step for all successful actions. The velocity is recomputed, keeping only
        /// its direction, when the predicted landing point is more than 0.2 from m_Target or when
        /// its vertical part exceeds 11. The ball is then lifted to at least 0.2, detached from the
        /// anchor under m_Root and launched. The flight and the bounce after it are predicted to
        /// set Target and BounceTarget.
        /// </summary>
        private void ApplyVelocity(Vector3 velocity, int teamId, Vector3 realTarget)
        {
            // Clearing the stored preview makes BallTrajectory draw from the live velocity from
            // now on.
            m_Trajectory = null;
            //Check that the ball is going at the target
            float diffMagnitude = (m_Target - realTarget).magnitude;
            if (diffMagnitude > 0.2f)
            {
                velocity = PhysicPrediction.PredictVelocityNeeded(Position, velocity.NormalizedSafe(), m_Target, PhysicPrediction.YUnderZero, 30, .075f);
            }
            if (velocity.y > 11)
            {
                velocity = PhysicPrediction.PredictVelocityNeeded(Position, velocity.NormalizedSafe(), m_Target, PhysicPrediction.YUnderZero, 30, .075f);
            }

            // A ball launched from below 0.2, for example at y = 0.05, is raised to 0.2 before the
            // launch.
            Vector3 pos = Position; pos.y = Mathf.Max(Position.y, 0.2f);
            Position = pos;
            rigidbody.isKinematic = false;
            rigidbody.velocity = velocity;
            transform.parent = m_Root;  //Setting root
            // The ball stays on the layer given by AttachBall or ReadyToBeShot until
            // CollisionUpdate restores the Ball layer 0.3 seconds later.
            m_CollisiondDeactivated = true;

            // YUnderDefinedYCondition ignores the first 0.5 seconds, so a low starting height does
            // not end the prediction at once. It also records m_VelocityBeforeBounce for the
            // bounce step below.
            Vector3[] touchedPoints = PhysicPrediction.PredictPhysic(Position, velocity, YUnderDefinedYCondition);
            if (touchedPoints != null && touchedPoints.Length > 2)
            {
                // The last point is the first one found at or below 0.1. The one before it is the
                // last point still above that height and becomes the landing target.
                m_Target = touchedPoints[touchedPoints.Length - 2];
                Vector3 nextBounceVelocity = PhysicPrediction.PredictBounceVelocity(m_VelocityBeforeBounce, Vector3.up, m_FrictionCoef, m_ReflectionCoef);
                touchedPoints = PhysicPrediction.PredictPhysic(touchedPoints[touchedPoints.Length - 1], nextBounceVelocity, BounceCondition);
                if (touchedPoints != null && touchedPoints.Length > 0)
                { m_BounceTarget = touchedPoints[touchedPoints.Length - 1]; }
            }

            m_LastTouchingTeam = teamId;
            m_HitTheGroundInARow = 0;
            m_BallShot = true;
        }

        /// <summary>
        /// Hands the ball back to physics with half the given velocity and clears the preview.
        /// Counters, teams and m_Target are left unchanged, apart from the m_Target that the caller
        /// already set.
        /// </summary>
        private void FailedShootOrPass(Vector3 target, int teamId, Vector3 velocity)
        {
            rigidbody.isKinematic = false;
            rigidbody.velocity = velocity / 2;
            m_Trajectory = null;
        }

        /// <summary>
        /// Rebuilds the trajectory tube and both ground shadows every frame. It predicts from the
        /// live velocity when the speed is at least 0.5, and otherwise uses the stored preview.
        /// Nothing is drawn when the prediction has two points or fewer, and the mesh and both
        /// shadows are left hidden or empty. The bounce arc starts at the first predicted ground
        /// point and is drawn only when it has more than two points.
        /// </summary>
        private void BallTrajectory()
        {
            Vector3[] touchedPoints = null;
            Vector3[] bounceTouchedPoints = null;
            //Mesh
            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uVs = new List<Vector2>();
            List<Color> colors = new List<Color>();
            List<int> triangles = new List<int>();
            // The mesh is cleared before any early return, so a slow ball with no preview shows no
            // stale tube.
            m_TrajectoryRenderer.mesh.Clear();

            if (rigidbody.velocity.magnitude >= 0.5f)
            {
                touchedPoints = PhysicPrediction.PredictPhysic(Position, rigidbody.velocity, StopPredicting);
            }
            else if (m_Trajectory != null)
            {
                touchedPoints = m_Trajectory;
            }

            m_TrajectoryShadow.SetActive(false);
            m_BounceTrajectoryShadow.SetActive(false);

            // Both shadows are hidden first and shown again only for the arcs that pass this check
            // and the bounce check below.
            if (touchedPoints == null || touchedPoints.Length <= 2)
                return;


            //Rendering direct shadow
            m_TrajectoryShadow.SetActive(true);
            // The shadow runs from the first predicted point to the last point above ground. Its
            // right axis points back toward the start, its x Euler angle is forced to 270 with the
            // turn kept, and its x scale is the distance divided by the prefab width. For example,
            // a 6-unit arc over a prefab 2 units wide gives an x scale of 3.
            Vector3 vec = touchedPoints[0]; vec.y = .005f;
            m_TrajectoryShadow.transform.position = vec;
            vec = touchedPoints[touchedPoints.Length - 2]; vec.y = .005f;
            Vector3 diff = vec - m_TrajectoryShadow.transform.position;
            m_TrajectoryShadow.transform.right = -diff.NormalizedSafe();
            Vector3 localRot = m_TrajectoryShadow.transform.localRotation.eulerAngles;
            localRot.x = 270;
            m_TrajectoryShadow.transform.localRotation = Quaternion.Euler(localRot);

            m_TrajectoryShadow.transform.localScale = new Vector3(diff.magnitude / m_TrajectoryShadowLengthCoef, .1f, 1);

            //Bounce
            m_NextBounceVelocity = PhysicPrediction.PredictBounceVelocity(m_VelocityBeforeBounce, Vector3.up, m_FrictionCoef, m_ReflectionCoef);
            // m_VelocityBeforeBounce was just set by StopPredicting, or by the prediction that
            // built m_Trajectory, so the bounce starts from the predicted impact speed.
            bounceTouchedPoints = PhysicPrediction.PredictPhysic(touchedPoints[touchedPoints.Length - 1], m_NextBounceVelocity, BounceCondition);

            //Direction to know if we use x or z
            bool useX = false;
            float dot = 0;
            // Compares the flight direction with the x axis. When the absolute dot product is
            // under 0.4, the flight runs mostly along z, so the tube rings are built in the XY
            // plane; otherwise they are built in the YZ plane. Both arcs use the same plane.
            dot = Vector3.Dot(Vector3.right, (touchedPoints[touchedPoints.Length - 1] - touchedPoints[0]).NormalizedSafe());
            if (dot < .4f && dot > -.4f)
            {
                useX = true;
            }
            //Creating trajectory mesh
            ComputeVerticesForCylinder(false, useX, dot, touchedPoints, ref vertices, ref uVs, ref colors);
            ComputeTrianglesForCylinder(false, touchedPoints, ref triangles);

            //Rendering bounce shadow
            if (bounceTouchedPoints != null && bounceTouchedPoints.Length > 2)
            {
                m_BounceTrajectoryShadow.SetActive(true);
                vec = bounceTouchedPoints[0]; vec.y = .005f;
                m_BounceTrajectoryShadow.transform.position = vec;
                vec = bounceTouchedPoints[bounceTouchedPoints.Length - 2]; vec.y = .005f;
                diff = vec - m_BounceTrajectoryShadow.transform.position;
                m_BounceTrajectoryShadow.transform.right = -diff.NormalizedSafe();
                localRot = m_BounceTrajectoryShadow.transform.localRotation.eulerAngles;
                localRot.x = 270;
                m_BounceTrajectoryShadow.transform.localRotation = Quaternion.Euler(localRot);
                // The bounce shadow is drawn like the direct one but slightly wider, at 0.13
                // instead of 0.1. Its last point also refreshes BounceTarget every frame.
                m_BounceTrajectoryShadow.transform.localScale = new Vector3(diff.magnitude / m_TrajectoryShadowLengthCoef, .13f, 1);
                m_BounceTarget = bounceTouchedPoints[bounceTouchedPoints.Length - 1];


                //Creating trajectory mesh
                ComputeVerticesForCylinder(true, useX, dot, bounceTouchedPoints, ref vertices, ref uVs, ref colors);
                // The bounce vertices are appended after the direct arc's, so its triangle indices
                // are shifted by the direct arc's ring count.
                ComputeTrianglesForCylinder(true, bounceTouchedPoints, ref triangles, touchedPoints.Length);
            }


            //Assignation to mesh
            m_TrajectoryRenderer.mesh.vertices = vertices.ToArray();
            // The vertices are assigned before the triangles, so no index points past the vertex
            // array during the assignment.
            m_TrajectoryRenderer.mesh.triangles = triangles.ToArray();
            m_TrajectoryRenderer.mesh.uv = uVs.ToArray();
            m_TrajectoryRenderer.mesh.colors = colors.ToArray();
        }

        /// <summary>
        /// Appends one ring of vertices per trajectory point, centred on the point, with world x
        /// and z used as UVs. The alpha depends on where the point lies along the arc. The bounce
        /// arc fades in from 0 to 0.5 over its first half, and both arcs fade out over their second
        /// half. For 200 points the thresholds are 5, 90, 100, 120 and 195.
        /// </summary>
        private void ComputeVerticesForCylinder(bool bounce, bool useX, float dot, Vector3[] trajectory, ref List<Vector3> vertices, ref List<Vector2> uVs, ref List<Color> colors)
        {
            int i, j, index;
            int firstTransitionIndex = (int)(trajectory.Length * .025f); //5 / 200
            int secondTransitionIndex = (int)(trajectory.Length * .45f);
            int firstMiddleTransitionIndex = trajectory.Length / 2;
            int thirdTransitionIndex = (int)(trajectory.Length * .6f);
            // Marks 95 percent of the second half. For 200 points that is (200 - 100) * 0.95 + 100
            // = 195.
            int finalSecondTransitionIndex = (int)((trajectory.Length - firstMiddleTransitionIndex) * .95f + firstMiddleTransitionIndex);
            //Positions
            for (i = 0; i < trajectory.Length; i++)
            {
                for (j = 0; j < c_TrajectoryCircumferencePointCount; j++)
                {
                    index = (i * c_TrajectoryCircumferencePointCount) + j;
                    // One ring of 12 points, one every 30 degrees.
                    float sin = Mathf.Sin(Mathf.PI * 2 / c_TrajectoryCircumferencePointCount * j);
                    float cos = Mathf.Cos(Mathf.PI * 2 / c_TrajectoryCircumferencePointCount * j);
                    if (useX)
                        vertices.Add(trajectory[i] + new Vector3(cos, sin, 0) * c_TrajectoryRadius);
                    else
                        vertices.Add(trajectory[i] + new Vector3(0, sin, cos) * c_TrajectoryRadius);
                    // The UV is read back through index, which stays equal to the new vertex's
                    // position only while this list holds nothing but whole earlier rings.
                    uVs.Add(new Vector2(vertices[index].x, vertices[index].z));

                    //Colors
                    float mu = 0;
                    Color outColor = m_TrajectoryColor; outColor.a = .5f;
                    // The direct arc matches none of the bounce branches and keeps alpha 0.5 up to
                    // its midpoint. The bounce arc starts fully transparent and reaches 0.125,
                    // then 0.5, at its midpoint.
                    if (bounce && i < firstTransitionIndex)
                    {
                        outColor.a = 0;
                    }
                    else if (bounce && i >= firstTransitionIndex && i < secondTransitionIndex)
                    {
                        mu = Matht.GetMu(firstTransitionIndex, secondTransitionIndex, i);
                        outColor.a = Mathf.Lerp(.0f, .125f, mu);
                    }
                    else if (bounce && i >= secondTransitionIndex && i < firstMiddleTransitionIndex)
                    {
                        mu = Matht.GetMu(secondTransitionIndex, firstMiddleTransitionIndex, i);
                        outColor.a = Mathf.Lerp(.125f, .5f, mu);
                    }
                    else if (i >= firstMiddleTransitionIndex && i < thirdTransitionIndex)
                    {
                        mu = Matht.GetMu(firstMiddleTransitionIndex, thirdTransitionIndex, i);
                        outColor.a = Mathf.Lerp(0.5f, c_ServiceDiffY, mu);
                    }
                    else if (i >= thirdTransitionIndex)
                    {
                        mu = Matht.GetMu(thirdTransitionIndex, finalSecondTransitionIndex, i);
                        outColor.a = Mathf.Lerp(c_ServiceDiffY, 0, mu);
                    }
                    colors.Add(outColor);
                }
            }
        }

        /// <summary>
        /// Joins each pair of neighbouring rings with two triangles for every adjacent vertex pair,
        /// and with one more quad that links the last vertex back to the first to close the tube.
        /// lengthToAdd moves all indices past the rings already in the shared vertex list. For
        /// example, a 50-point direct arc fills 600 vertices, so the bounce arc's ring 0 starts at
        /// index 600.
        /// </summary>
        private void ComputeTrianglesForCylinder(bool bounce, Vector3[] trajectory, ref List<int> triangles, int lengthToAdd = 0)
        {
            int i, j, index, indexPlusOne;
            //Triangles
            for (i = 0; i < trajectory.Length - 1; i++)
            {
                //Cylinder part
                for (j = 0; j < c_TrajectoryCircumferencePointCount - 1; j++)
                {
                    index = ((i + lengthToAdd) * c_TrajectoryCircumferencePointCount) + j;
                    indexPlusOne = ((i + 1 + lengthToAdd) * c_TrajectoryCircumferencePointCount) + j;
                    triangles.Add(index);
                    triangles.Add(indexPlusOne);
                    triangles.Add(index + 1);
                    triangles.Add(index + 1);
                    triangles.Add(indexPlusOne);
                    triangles.Add(indexPlusOne + 1);
                }
                //Junction
                index = ((i + lengthToAdd) * c_TrajectoryCircumferencePointCount);
                indexPlusOne = ((i + 1 + lengthToAdd) * c_TrajectoryCircumferencePointCount);
                triangles.Add(index + c_TrajectoryCircumferencePointCount - 1);
                triangles.Add(indexPlusOne + c_TrajectoryCircumferencePointCount - 1);
                triangles.Add(index);
                triangles.Add(index);
                triangles.Add(indexPlusOne + c_TrajectoryCircumferencePointCount - 1);
                triangles.Add(indexPlusOne);
            }
        }

        /// <summary>
        /// Prediction stop used for the live flight and the preview: the first point at or below
        /// 0.1 after the first 0.01 seconds. It records the velocity at that point for the bounce
        /// prediction.
        /// </summary>
        private bool StopPredicting(Vector3 position, Vector3 velocity, float time)
        {
            if (position.y <= .1f && time > .01f)
            {
                m_VelocityBeforeBounce = velocity;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Counts a ground contact and moves the ground particles to the ball. The active flag is
        /// set even when no particle object is assigned.
        /// </summary>
        private void HitTheGround()
        {
            ++m_HitTheGround;
            ++m_HitTheGroundInARow;
            m_HitGroundParticlesActive = true;
            if (m_HitGroundParticles != null)
            {
                m_HitGroundParticles.SetActive(true);
                m_HitGroundParticles.particleSystem.Play();
                m_HitGroundParticles.transform.position = Position;
            }
        }

        /// <summary>
        /// Starts the hit particles at the ball position; ParticlesUpdate stops them after 0.5
        /// seconds.
        /// </summary>
        private void HitAnAvatarParticles()
        {
            m_HitAvatarParticlesActive = true;
            if (m_HitAvatarParticles != null)
            {
                m_HitAvatarParticles.SetActive(true);
                m_HitAvatarParticles.particleSystem.Play();
                m_HitAvatarParticles.transform.position = Position;
            }
        }

        /// <summary>
        /// After 0.3 seconds of accumulated frame time, puts the object back on the Ball layer and
        /// resets the timer for the next launch.
        /// </summary>
        private void CollisionUpdate()
        {
            if (m_CollisiondDeactivated)
            {
                m_CollissionDeactivatedTimer += Time.deltaTime;
                if (m_CollissionDeactivatedTimer >= c_CollisionDeactivatedTime)
                {
                    m_CollissionDeactivatedTimer = 0;
                    m_CollisiondDeactivated = false;
                    gameObject.layer = (int)ELayer.Ball;
                }
            }
        }

        /// <summary>
        /// Each particle effect has its own timer and is stopped and deactivated 0.5 seconds after
        /// it was last started. ParticlesUpdate uses the particle object whenever its flag is set,
        /// so the flag must only be set with the object assigned.
        /// </summary>
        private void ParticlesUpdate()
        {
            if (m_HitAvatarParticlesActive)
            {
                m_HitAvatarParticlesTimer += Time.deltaTime;
                if (m_HitAvatarParticlesTimer >= c_ParticleVanishingTime)
                {
                    m_HitAvatarParticlesActive = false;
                    m_HitAvatarParticlesTimer = 0;
                    m_HitAvatarParticles.particleSystem.Stop();
                    m_HitAvatarParticles.SetActive(false);
                }
            }

            if (m_HitGroundParticlesActive)
            {
                m_HitGroundParticlesTimer += Time.deltaTime;
                if (m_HitGroundParticlesTimer >= c_ParticleVanishingTime)
                {
                    m_HitGroundParticlesActive = false;
                    m_HitGroundParticlesTimer = 0;
                    m_HitGroundParticles.particleSystem.Stop();
                    m_HitGroundParticles.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Watchdog for a non-kinematic ball that no longer moves. Positions are summed over a
        /// 2.5-second window and then averaged. If the current position is within 0.1 of that
        /// average, an out-of-court ground event is sent. The window then starts again. A kinematic
        /// ball clears the running sum every frame.
        /// </summary>
        private void AvoidBeingStuck()
        {
            if (rigidbody.isKinematic)
            {
                m_AvoidBeingStuckTimer = 0; m_FrameCount = 0;
                m_AveragePos = Vector3.zero;
                return;
            }

            m_AvoidBeingStuckTimer += Time.deltaTime;
            if (m_AvoidBeingStuckTimer < c_AvoidBeingStuckTime)
            {
                // Sums positions frame by frame. For example, 150 frames over 2.5 seconds are
                // divided by 150 when the window closes.
                m_AveragePos += Position;
                ++m_FrameCount;
            }
            else
            {
                m_AveragePos /= m_FrameCount;
                float diff = (m_AveragePos - Position).magnitude;



                BallHitGroundInfos infos = new BallHitGroundInfos();
                bool isOnLeftSideX = false;

                if (Position.x < 0)
                {
                    isOnLeftSideX = true;
                }

                infos.IsLeftSide = isOnLeftSideX;
                infos.CourtTouchedOnce = true;
                infos.HitTheGround = 4;
                infos.HitInARow = 2;
                infos.LastTouchingTeam = m_LastTouchingTeam;
                infos.InTheCourt = false;
                infos.LastShootingTeam = m_LastShootingTeam;

                if (diff < .1f)
                { m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.BallHitTheGround, infos); }


                m_AvoidBeingStuckTimer = 0; m_FrameCount = 0;
                m_AveragePos = Vector3.zero;
            }
        }

        /// <summary>
        /// Sends an out-of-court ground event on every frame the ball spends at or below y = -1,
        /// using the same fixed payload as the stuck watchdog.
        /// </summary>
        private void AvoidFallingDown()
        {
            if (Position.y <= -1f)
            {
                bool isOnLeftSideX = false;

                if (Position.x < 0)
                {
                    isOnLeftSideX = true;
                }


                BallHitGroundInfos infos = new BallHitGroundInfos();
                infos.IsLeftSide = isOnLeftSideX;
                infos.CourtTouchedOnce = true;
                infos.HitTheGround = 4;
                infos.HitInARow = 2;
                infos.LastTouchingTeam = m_LastTouchingTeam;
                infos.InTheCourt = false;
                infos.LastShootingTeam = m_LastShootingTeam;
                m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.BallHitTheGround, infos);
            }
        }

        /// <summary>
        /// Prediction stop used by ApplyVelocity. It requires half a second of flight, so a ball
        /// launched near 0.1 is not seen as landing at once.
        /// </summary>
        private bool YUnderDefinedYCondition(Vector3 position, Vector3 velocity, float time)
        {
            if (position.y <= .1f && time >= .5f)
            {
                m_VelocityBeforeBounce = velocity;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stop used for bounce arcs. It does not touch m_VelocityBeforeBounce, so predicting a
        /// bounce leaves the impact velocity used by the direct arc unchanged.
        /// </summary>
        private bool BounceCondition(Vector3 position, Vector3 velocity, float time)
        {
            if (position.y <= .1f && time >= c_CollisionDeactivatedTime)
            {
                return true;
            }

            return false;
        }

        public Vector3 Position { get { return transform.position; } set { transform.position = value; } }
        public Vector3 Velocity { get { return rigidbody.velocity; } set { rigidbody.velocity = value; } }
        public int LastTouchingTeam { get { return m_LastTouchingTeam; } set { m_LastTouchingTeam = value; } }
        public bool ServiceAsLastAction { get { return m_ServiceAsLastAction; } set { m_ServiceAsLastAction = value; } }
        public bool InPlay { get { return m_InPlay; } set { m_InPlay = value; } }

        /// <summary>
        /// Clears every rally counter, team and target and puts the ball back in play. The velocity
        /// is zeroed only when the rigidbody is not kinematic. The snap to the parent's origin and
        /// the switch to kinematic happen two Updates later, through m_HasJustBeenReset.
        /// </summary>
        public void Reset()
        {
            m_HitTheGround = m_HitTheGroundInARow = 0;
            m_CourtTouched = false;
            m_LastShootingTeam = -1;
            m_ServiceAsLastAction = false;
            m_InPlay = true;
            if (rigidbody.isKinematic == false) { rigidbody.velocity = new Vector3(0, 0, 0); }
            m_LastTouchingTeam = -1;
            m_BallShot = false;
            m_TeamTouch = 0;
            m_Target = Vector3.zero; m_BounceTarget = Vector3.zero;
            m_HasJustBeenReset = true;
            m_ResetCount = 1;
        }

        public Vector3 Target { get { return m_Target; } }
        public Vector3 BounceTarget { get { return m_BounceTarget; } }
        public int TeamTouch { get { return m_TeamTouch; } set { m_TeamTouch = value; } }
        public bool BallShot { get { return m_BallShot; } set { m_BallShot = value; } }
        public GameObject HitGroundParticles { get { return m_HitGroundParticles; } set { m_HitGroundParticles = value; } }
        public GameObject HitAvatarParticles { get { return m_HitAvatarParticles; } set { m_HitAvatarParticles = value; } }
        public float FrictionCoef { get { return m_FrictionCoef; } }
        public float ReflectionCoef { get { return m_ReflectionCoef; } }
        /// <summary>
        /// Setting the root also moves the shadow, the tube renderer and both trajectory shadows
        /// under it. They therefore follow the same parent as a launched ball and not the anchor
        /// the ball is attached to.
        /// </summary>
        public Transform BallRoot { get { return m_Root; } set { m_Root = value; m_Shadow.transform.parent = m_Root; m_TrajectoryRenderer.transform.parent = m_Root; m_TrajectoryShadow.transform.parent = m_Root; m_BounceTrajectoryShadow.transform.parent = m_Root; } }
    }
}
