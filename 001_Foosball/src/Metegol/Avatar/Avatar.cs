/*
 * Drives one foosball player avatar in Unity. Awake finds the body renderer, right foot, vehicle,
 * sound manager and two rigidbody constraint masks; Start loads the avatar's stats from the
 * avatars config for its team; Initialize, called separately, fetches the Mecanimator, gives child
 * curve event detectors this avatar as their sound interface and fills the dribble and
 * special-skill effect tables. Nearly every gameplay call is forwarded to AvatarComponent, the top
 * of a behaviour chain that SetDefaultBehaviour builds, DecorateBehaviour wraps and
 * RemoveDecorator unwraps for special skills. PlaySound resolves a clip name through team,
 * goalkeeper, action, field and Common fallbacks and plays it only while the body renderer is
 * visible. Team, AvatarEnum and DataTable are set from outside; Start, the sound helpers and
 * Shooted read them, and the DataTable setter adds every team as an observer of this avatar's
 * action results.
 */
using System;
using System.Reflection;
using Metegol.Ai;
using Metegol.Observation;
using Metegol.Team;
using Metegol.Steering;
using MelvoNia.Constants.Debug;
using static MelvoNia.Constants.Game;
using MelvoNia.Config;
using Sports.Actor;
using Sports.Avatar;
using UnityEngine;
using JalbeVio;
using JalbeVio.Anim;
using JalbeVio.DecoratableBehaviour;
using JalbeVio.Sound;
using JalbeVio.Pause;
using MelvoNia.Constants.Event;
using Sports.Observation;

namespace Metegol.Avatar
{
    /// <summary>
    /// The typed base is given this class and its private and component interfaces; it provides
    /// InternalBehaviourComponent and InternalBehaviourComponentTyped, which the AvatarComponent
    /// property reads. Implementing ISounds is what lets Initialize assign this avatar to each
    /// CurveEventDetector.
    /// </summary>
    public class Avatar : AAvatarTyped<
                                        Avatar,
                                        IAvatarPrivate,
                                        IAvatarComponent
                                      >, IAvatar, IAvatarPrivate, ISounds
    {   
        /// <summary>
        /// Fixed acceleration handed out unchanged by the Acceleration property; no stat or malus
        /// modifies it here.
        /// </summary>
        private const float c_Acceleration = 2;

        /// <summary>
        /// Public upper bound on shoot strength, readable by other classes without an instance.
        /// </summary>
        public const float c_ShootStrengthMax = 20;

        /// <summary>
        /// Set in Awake only if the Man_Body child and its renderer are found. PlaySound plays
        /// nothing while this is null or not visible, so a missing body silences the avatar.
        /// </summary>
        private UnityEngine.Renderer m_BodyRenderer = null;

        private AvatarVehicle m_Vehicle = null;

        /// <summary>
        /// Assigned in Initialize, not Awake, so the Animator property returns null until
        /// Initialize has run.
        /// </summary>
        private Mecanimator m_Animator = null;

        /// <summary>
        /// Found in Awake under the BipedMan child; stays null if BipedMan is missing.
        /// </summary>
        private Transform m_RightFoot = null;

        private AiAvatar m_AiBrain = null;

        private AvatarDirector m_Director = null;

        /// <summary>
        /// Count means not assigned yet. Start passes this value to ConfigAvatars.GetStats, so
        /// AvatarEnum must be set before Unity calls Start.
        /// </summary>
        private EAvatar m_AvatarEnum = EAvatar.Count;

        /// <summary>
        /// Count means no post assigned; this class only stores it for the Post property.
        /// </summary>
        private EPost m_Post = EPost.Count;

        /// <summary>
        /// Needed by PlayRandomFieldSound, which reads Field.FieldEnum from it; assign it through
        /// the DataTable property so the action-result observable gets built as well.
        /// </summary>
        private DataTable m_DataTable = null;

        /// <summary>
        /// When still null at Start, stats are loaded for ETeam.Stripped. PlayExactSound (when the
        /// plain name has no clip), Shooted, GetDribble and the IsControlled setter read TeamEnum
        /// or TeamIdentifier from it, so those paths need a team.
        /// </summary>
        private ITeam m_Team = null;

        private bool m_IsLeftSide = false;

        /// <summary>
        /// Serialized so it shows in the inspector, but Start overwrites it with the values from
        /// the avatars config.
        /// </summary>
        [SerializeField]
        private AvatarStats m_Stats = new AvatarStats();

        /// <summary>
        /// Defaults to 1 and is only stored and returned here; the movement code that reads it is
        /// elsewhere.
        /// </summary>
        private float m_MoveEasinessCoeff = 1;

        /// <summary>
        /// Defaults to 0 and is only stored and returned here.
        /// </summary>
        private float m_MoveMalus = 0;

        /// <summary>
        /// Grounded mask: rotation and X/Z position frozen, so the rigidbody can only move along Y.
        /// </summary>
        private RigidbodyConstraints m_AppliedConstraint;
        /// <summary>
        /// Airborne mask: X/Z position still frozen but rotation free. MaintainPlayerOnGround
        /// switches between the two masks.
        /// </summary>
        private RigidbodyConstraints m_FreedomConstraint;

        /// <summary>
        /// Count means nothing registered; SpecialSkillAvailable falls back to this when the
        /// behaviour chain reports Count.
        /// </summary>
        private ETeam m_SpecialSkillRegistered = ETeam.Count;
        /// <summary>
        /// Parent that special-skill effects return to when ActivateSkillObject turns them off.
        /// </summary>
        private Transform m_SpecialSkillRoot;
        private Transform m_DribbleObjectRoot;
        /// <summary>
        /// Indexed by casting the enum to int, sized to its Count. An entry stays null if
        /// Initialize never ran or the child with the enum's name was missing, and using such an
        /// entry throws.
        /// </summary>
        private Transform[] m_SpecialSkillObjects = new Transform[(int)ESpecialSkillObject.Count];
        /// <summary>
        /// Attachment point for each effect while it is active. A null node leaves the effect under
        /// its current parent, normally m_SpecialSkillRoot.
        /// </summary>
        private Transform[] m_SpecialSkillNodes = new Transform[(int)ESpecialSkillObject.Count];
        /// <summary>
        /// Filled by InitializeDribbleObjects in the same enum-indexed way as
        /// m_SpecialSkillObjects.
        /// </summary>
        private Transform[] m_DribbleObjects = new Transform[(int)EDribbleObject.Count];

        /// <summary>
        /// Filled from the SoundManager singleton in Awake; every sound helper queries it with
        /// GetClipNoLog.
        /// </summary>
        private SoundManager m_SoundManager = null;

        /// <summary>
        /// Null until DataTable is assigned, so AddActionResultObserver cannot be called before
        /// that.
        /// </summary>
        private ActionResultObservable m_ActionResult = null;

        protected override void Awake()
        {
            // Runs the base setup first, presumably so the base Transform property used below is
            // ready.
            base.Awake();

            // The non-generic GetComponent returns null when there is no AvatarVehicle, and the
            // cast lets that null through.
            m_Vehicle = (AvatarVehicle)GetComponent(typeof(AvatarVehicle));

            // Transform.FindChild only checks direct children, so Man_Body must sit right under
            // the avatar root.
            Transform bodyObject = Transform.FindChild("Man_Body");

            // The renderer is looked up only when IsValid accepts the child; otherwise
            // m_BodyRenderer stays null.
            if (bodyObject.IsValid("Man/Man_Body") == true)
            {
                m_BodyRenderer = bodyObject.GetComponent<UnityEngine.Renderer>();

                // Called only for its check; the result is not used and the field is kept either
                // way.
                m_BodyRenderer.IsValid("Man/Man_Body.renderer");
            }

            Transform biped = Transform.FindChild("BipedMan");

            if (biped.IsValid("BipedMan") == true)
            {
                // Searches the biped hierarchy for the node named "R Foot".
                m_RightFoot = Finder.FindTransformC(biped, "R Foot");

                m_RightFoot.IsValid("RightFoot");
            }

            // The two masks differ only in FreezeRotation; both keep X and Z position frozen.
            m_AppliedConstraint = RigidbodyConstraints.FreezeRotation | 
                                  RigidbodyConstraints.FreezePositionX |
                                  RigidbodyConstraints.FreezePositionZ;
            m_FreedomConstraint = RigidbodyConstraints.FreezePositionX | 
                                  RigidbodyConstraints.FreezePositionZ;

            // Fills m_SoundManager through the ref argument.
            Singleton<SoundManager>.GetInstance(ref m_SoundManager);
        }

        protected override void Start()
        {
            base.Start();

            // The "as" cast gives null if the config file is not ConfigAvatars, and GetStats would
            // then fail.
            ConfigAvatars config = Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Avatars) as ConfigAvatars;

            ConfigAvatars.SAvatarDatas data;

            // Without a team the Stripped stats are used, so a teamless avatar still gets valid
            // numbers.
            if (m_Team == null)
            {
                data = config.GetStats(ETeam.Stripped, m_AvatarEnum);
            }
            else
            {
                data = config.GetStats(m_Team.TeamEnum, m_AvatarEnum);
            }

            // Stats are filled before SetOwner links them back to this avatar.
            m_Stats.SetStats(data);

            m_Stats.SetOwner(this);
        }

        /// <summary>
        /// Must be called explicitly after the avatar is built; before it, the Animator property is
        /// null and every dribble or skill effect lookup hits a null entry.
        /// </summary>
        public void Initialize()
        {
            m_Animator = (Mecanimator)GetComponent(typeof(Mecanimator));

            m_Animator.IsValid("Mecanimator");

            // Collects detectors on this object and its children.
            CurveEventDetector[] detectors = GetComponentsInChildren<CurveEventDetector>();

            if (detectors != null)
            {
                for (int i = 0; i < detectors.Length; i++)
                {
                    // Each detector gets this avatar as its ISounds, so detector-triggered sounds
                    // go through PlaySound and its visibility rule.
                    detectors[i].SoundsInterface = this;
                }
            }

            // Both tables are filled after the animator; neither depends on the other.
            InitializeDribbleObjects();

            InitializeSpecialSkillObjects();
        }

        public void InitBlobShadow()
        {
            // Adds a new BlobShadow on each call; calling it twice leaves two components.
            gameObject.AddComponent<BlobShadow>();
        }

        /// <summary>
        /// Unfreezes rotation while the avatar is above ground level and freezes it again once it
        /// is at or below y = 0. Example: with the grounded mask set and y = 0.3, the mask becomes
        /// the airborne one. A mask set elsewhere that matches neither stored mask is left
        /// untouched.
        /// </summary>
        private void MaintainPlayerOnGround()
        {
            // y exactly 0 counts as grounded.
            if (transform.position.y > 0f)
            {
                if (rigidbody.constraints == m_AppliedConstraint)
                {
                    rigidbody.constraints = m_FreedomConstraint;
                }
            }
            else
            {
                if (rigidbody.constraints == m_FreedomConstraint)
                {
                    rigidbody.constraints = m_AppliedConstraint;
                }
            }
        }

        /// <summary>
        /// Maps a team's special skill to its visual effect objects and turns them on or off;
        /// RollingPlayers and unlisted teams have no effect object here.
        /// </summary>
        public void ActivateSkill(ETeam skill, bool activate)
        {
            switch (skill)
            {
                case ETeam.Stripped:
                    ActivateSkillObject(ESpecialSkillObject.FoosballBar, activate);
                    ActivateSkillObject(ESpecialSkillObject.FoosballStrippedLeftSSFX, activate);
                    ActivateSkillObject(ESpecialSkillObject.FoosballStrippedRightSSFX, activate);
                    break;
                case ETeam.Unibrownies:
                    // ActivateSkillObject runs first, so the reset below applies under the new
                    // parent: the ball node when activating, m_SpecialSkillRoot when deactivating.
                    ActivateSkillObject(ESpecialSkillObject.FoosballUnibrowniesSSFXEnd, activate);
                    // Reparenting keeps the world position, so the local position is zeroed to
                    // snap the effect onto its parent. This and the particle reset below run for
                    // both activate and deactivate.
                    m_SpecialSkillObjects[(int)ESpecialSkillObject.FoosballUnibrowniesSSFXEnd].transform.localPosition = Vector3.zero;
                    // Resets particle playback time to the start.
                    m_SpecialSkillObjects[(int)ESpecialSkillObject.FoosballUnibrowniesSSFXEnd].GetComponent<ParticleSystem>().time = 0;
                    break;
                case ETeam.RollingPlayers:
                    break;
                case ETeam.Tanneds:
                    ActivateSkillObject(ESpecialSkillObject.FoosballTannedsSSFXTrail, activate);
                    break;
                default:
                    break;
            }
        }

        public void ActivateDribbleObject(EDribbleObject dribbleObject, bool activate)
        {
            // Only values at or above Count are rejected. A value in range whose child was not
            // found still gives a null entry and throws below.
            if (dribbleObject >= EDribbleObject.Count)
            {
                Logger.Log("Error", "Trying to activate: " + dribbleObject + " - " + activate);

                return;
            }

            Transform controlObject = m_DribbleObjects[(int)dribbleObject];

            controlObject.gameObject.SetActive(activate);
        }

        public void ActivateSkillObject(ESpecialSkillObject skillObject, bool activate)
        {
            if (skillObject >= ESpecialSkillObject.Count)
            {
                Logger.Log("Error", "Trying to activate: " + skillObject + " - " + activate);

                return;
            }

            Transform skillEffect = m_SpecialSkillObjects[(int)skillObject];
            Transform skillNode = m_SpecialSkillNodes[(int)skillObject];

            // The object is switched on before it is reparented; the order does not change the
            // final parent.
            skillEffect.gameObject.SetActive(activate);

            // Active effects move under their node so they follow the bone; inactive ones go back
            // under the SpecialSkills root. Setting parent keeps the current world position.
            if (activate)
            {
                if (skillNode != null)
                {
                    skillEffect.parent = skillNode;
                }
            }
            else
            {
                skillEffect.parent = m_SpecialSkillRoot;
            }
        }

        public GameObject GetSpecialSkillObject(ESpecialSkillObject ssObject)
        {
            // No bounds or null check: Count or a missing child makes this throw.
            return m_SpecialSkillObjects[(int)ssObject].gameObject;
        }

        public GameObject GetDribbleObject(EDribbleObject drObject)
        {
            // Same contract as GetSpecialSkillObject: the entry must have been found by
            // Initialize.
            return m_DribbleObjects[(int)drObject].gameObject;
        }

        public void AddActionResultObserver(IObjectObserver<ActionResultEvent> actionResultObserver)
        {
            // Throws until the DataTable setter has created m_ActionResult.
            m_ActionResult.AddObserver(actionResultObserver);
        }

        /// <summary>
        /// Fills m_DribbleObjects from the Dribbles child. Each enum value from
        /// FoosballEasternIceCubesDRFXImpact up to Count must match a direct child's name exactly
        /// as ToString writes it.
        /// </summary>
        private void InitializeDribbleObjects()
        {
            m_DribbleObjectRoot = transform.FindChild("Dribbles");

            if (m_DribbleObjectRoot.IsValid("Dribbles") == false)
            {
                // With no Dribbles root every entry stays null.
                return;
            }

            for (EDribbleObject dribbleObject = EDribbleObject.FoosballEasternIceCubesDRFXImpact; dribbleObject < EDribbleObject.Count; dribbleObject++)
            {
                Transform dribbleObjectChild = m_DribbleObjectRoot.FindChild(dribbleObject.ToString());

                // A missing child leaves its slot null; the loop keeps going for the rest.
                if (dribbleObjectChild.IsValid(dribbleObject.ToString()) == true)
                {
                    m_DribbleObjects[(int)dribbleObject] = dribbleObjectChild;
                }
            }
        }

        /// <summary>
        /// Finds each special-skill effect under the SpecialSkills child by its enum name, then
        /// assigns the bone each effect attaches to when it is activated.
        /// </summary>
        private void InitializeSpecialSkillObjects()
        {
            m_SpecialSkillRoot = transform.FindChild("SpecialSkills");

            if (m_SpecialSkillRoot.IsValid("SpecialSkills") == false)
            {
                // Returning here also skips the node assignments below, so every node stays null.
                return;
            }

            for (ESpecialSkillObject ssObject = ESpecialSkillObject.FoosballBar; ssObject < ESpecialSkillObject.Count; ssObject++)
            {
                Transform skillObject = m_SpecialSkillRoot.FindChild(ssObject.ToString());

                if (skillObject.IsValid(ssObject.ToString()) == true)
                {
                    m_SpecialSkillObjects[(int)ssObject] = skillObject;
                }
            }

            // Unlike the effect lookup, the nodes are searched from the avatar root by name.
            Transform BipedMan_SpineNode = Finder.FindTransform(transform, "BipedMan Spine");

            if (BipedMan_SpineNode.IsValid("BipedMan Spine for FoosballBar") == true)
            {
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballBar] = BipedMan_SpineNode;
            }

            Transform BipedMan_BallNode = Finder.FindTransform(transform, "Ball_Node_Translate");

            if (BipedMan_BallNode.IsValid("Ball_Node_Translate for SSFX") == true)
            {
                // All these ball-related effects share one node, so they attach to the ball
                // position together.
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballUnibrowniesSSFXStart] = BipedMan_BallNode;
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballUnibrowniesSSFXMiddle] = BipedMan_BallNode;
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballUnibrowniesSSFXEnd] = BipedMan_BallNode;
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballRepressedTorpedSSFXStart] = BipedMan_BallNode;
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballRepressedTorpedSSFXMiddle] = BipedMan_BallNode;
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballRollingPlayerRollerSSFX] = BipedMan_BallNode;
            }

            // Set without a check: this effect attaches to the avatar root itself.
            m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballRepressedFocusSSFX] = transform;

            Transform BipedMan_LeftFootNode = Finder.FindTransform(transform, "BipedMan L Foot");

            if (BipedMan_LeftFootNode.IsValid("BipedMan L Foot for SSFX") == true)
            {
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballStrippedLeftSSFX] = BipedMan_LeftFootNode;
                // The Stripped left-foot effect and the Tanneds trail share the left foot node.
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballTannedsSSFXTrail] = BipedMan_LeftFootNode;
            }

            Transform BipedMan_RightFootNode = Finder.FindTransform(transform, "BipedMan R Foot");

            if (BipedMan_RightFootNode.IsValid("BipedMan R Foot for SSFX") == true)
            {
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballStrippedRightSSFX] = BipedMan_RightFootNode;
            }

            Transform BipedMan_RightHandNode = Finder.FindTransform(transform, "BipedMan R Hand");

            if (BipedMan_RightHandNode.IsValid("BipedMan R Hand for SSFX") == true)
            {
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballRollingPlayersSSFX] = BipedMan_RightHandNode;
            }

            // Found by a separate search rather than by reusing m_BodyRenderer from Awake.
            Transform Man_BodyNode = Finder.FindTransform(transform, "Man_Body");

            if (Man_BodyNode.IsValid("Man_Body for SSFX") == true)
            {
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballPradoPlayersSSFX] = Man_BodyNode;
            }
        }

        /// <summary>
        /// Resolves a clip name without playing it: the plain name first, then the team-prefixed
        /// name, then the Common name. Example: "GiveBall" for team Tanneds tries "GiveBall", then
        /// "Tanneds_GiveBall", then "Common_GiveBall". The Common name is returned without a check;
        /// PlaySound verifies it before playing.
        /// </summary>
        private string PlayExactSound(string sound)
        {
            string soundName = sound;

            if (m_SoundManager.GetClipNoLog(soundName) == null)
            {
                // Reached only when the plain name has no clip, and then m_Team must be set.
                soundName = m_Team.TeamEnum.ToString() + @"_" + sound;
            }

            if (m_SoundManager.GetClipNoLog(soundName) == null)
            {
                soundName = @"Common_" + sound;
            }

            return soundName;
        }

        /// <summary>
        /// Builds a numbered goalkeeper variant whenever SoundConfig reports a count for this
        /// sound, without asking IsGoalKeeper. The empty string means no variant and tells
        /// PlaySound to try the next source.
        /// </summary>
        private string PlayGoalKeeperSound(string sound)
        {
            string soundName = string.Empty;

            int max = SoundConfig.GetGoalKeeperSoundCount(sound);

            if (max != 0)
            {
                // Range(int, int) excludes the maximum, so the index is 0..max-1 before the +1.
                // Example: max 3 gives "GoalKeeper_ImpactBall_1" to "_3".
                int randomSoundIndex = UnityEngine.Random.Range(0, max);
                randomSoundIndex += 1;

                soundName = @"GoalKeeper_" + sound + @"_" + randomSoundIndex;

                if (m_SoundManager.GetClipNoLog(soundName) == null)
                {
                    soundName = string.Empty;
                }
            }

            return soundName;
        }

        /// <summary>
        /// Picks a numbered team action variant, falling back to the Common name with the same
        /// number, then to empty when neither clip exists.
        /// </summary>
        private string PlayRandomActionSound(string sound)
        {
            string soundName = string.Empty;

            // A teamless avatar uses ETeam.DefaultTeam both for the count and for the prefix.
            ETeam team = m_Team != null ? m_Team.TeamEnum : ETeam.DefaultTeam;

            int max = SoundConfig.GetActionSoundCount(sound, team);

            if (max != 0)
            {
                int randomSoundIndex = UnityEngine.Random.Range(0, max);
                randomSoundIndex += 1;

                soundName = team.ToString() + @"_" + sound + @"_" + randomSoundIndex;

                if (m_SoundManager.GetClipNoLog(soundName) == null)
                {
                    // The Common fallback reuses the number drawn for the team, so the team and
                    // Common variant lists are expected to be numbered alike.
                    soundName = @"Common" + @"_" + sound + @"_" + randomSoundIndex;

                    if (m_SoundManager.GetClipNoLog(soundName) == null)
                    {
                        soundName = string.Empty;
                    }
                }
            }

            return soundName;
        }

        /// <summary>
        /// Picks a numbered variant for the current field and needs DataTable to be set. This is
        /// the last fallback, so its Common name is not checked here; PlaySound's final clip check
        /// skips playback if it does not exist.
        /// </summary>
        private string PlayRandomFieldSound(string sound)
        { 
            string soundName = string.Empty;

            int max = SoundConfig.GetFieldSoundCount(sound, m_DataTable.Field.FieldEnum);

            if (max != 0)
            {
                int randomSoundIndex = UnityEngine.Random.Range(0, max);
                randomSoundIndex += 1;

                soundName = m_DataTable.Field.FieldEnum.ToString() + @"_" + sound + @"_" + randomSoundIndex;

                if (m_SoundManager.GetClipNoLog(soundName) == null)
                {
                    soundName = @"Common" + @"_" + sound + @"_" + randomSoundIndex;
                }
            }

            return soundName;
        }

        ///////////
        // Avatar
        ///////////

        public void Reset()
        {
            // Like most members below, forwards to the current top of the behaviour chain and does
            // nothing (or returns false) when no behaviour has been set.
            if (AvatarComponent != null)
                AvatarComponent.Reset();
        }

        public void CancelAllActions()
        {
            if (AvatarComponent != null)
                AvatarComponent.CancelAllActions();
        }

        public bool IsReadyToIdle()
        {
            if (AvatarComponent != null) 
                return AvatarComponent.IsReadyToIdle();
            return false;
        }

        public void Idle()
        {
            if (AvatarComponent != null)
                AvatarComponent.Idle();
        }

        public bool IsReadyToMove()
        {
            if (AvatarComponent != null)
                return AvatarComponent.IsReadyToMove();
            return false;
        }

        public void Move(Vector3 direction, EMoveType moveType)
        {
            if (AvatarComponent != null)
                AvatarComponent.Move(direction, moveType);
        }

        public void Orient(Vector3 direction)
        {
            if (AvatarComponent != null)
                AvatarComponent.Orient(direction);
        }

        public void Orient(Vector3 direction, float rotationSpeed)
        {
            if (AvatarComponent != null)
                AvatarComponent.Orient(direction, rotationSpeed);
        }

        public bool IsMoving()
        {
            // Throws on every call; the exception message points callers to AvatarDirector for
            // movement state.
            throw new NotImplementedException("IsMoving not in Avatar. Use AvatarDirector instead.");
        }

        public bool IsTurningBack()
        {
            // Unlike the IsReadyTo queries, this and the similar queries below throw instead of
            // returning false when no behaviour is set.
            if (AvatarComponent != null)
                return AvatarComponent.IsTurningBack();
            throw new NotImplementedException("IsTurningBack not in Avatar. Use AvatarDirector instead.");
        }

        public bool IsInField()
        {
            if (AvatarComponent != null)
                return AvatarComponent.IsInField();
            throw new NotImplementedException("IsTurningBack not in Avatar. Use AvatarDirector instead.");
        }

        public void CatchBall(Metegol.Ball.IBall ball)
        {
            // Debug logging only. A null Team is logged as "Goal".
            if (DebugComponent_Actor.LogCatchAndDrop)
            {
                if (Team != null)
                {
                    Logger.Log("CatchBall " + Team.TeamIdentifier + " " + Name);
                }
                else
                {
                    Logger.Log("CatchBall Goal");
                }
            }

            // The flag is set only for a real ball; a null ball skips both the flag and the sound.
            if (AvatarComponent != null && ball != null)
            {
                AvatarComponent.SetHasBall(true);
            }

            if (ball != null)
            {
                // random = true sends the name through the goalkeeper, action and field chains;
                // parenting to the ball transform makes the sound follow the ball.
                PlaySound("ImpactBall", true, 1, ball.Transform);
            }
        }

        public void CatchBall(ref Transform inTransform, ref float animationTime, ref bool canRotate)
        {
            // The component may overwrite inTransform through ref. The sound below is played after
            // the call, so it attaches to whatever transform the component wrote back, and it
            // plays even without a component.
            if (AvatarComponent != null)
                AvatarComponent.CatchBallInto(ref inTransform, ref animationTime, ref canRotate);

            PlaySound("ImpactBall", true, 1, inTransform);
        }

        public void DropBall(Metegol.Ball.IBall ball)
        {
            if (DebugComponent_Actor.LogCatchAndDrop)
            {
                if (Team != null)
                {
                    Logger.Log("DropBall " + Team.TeamIdentifier + " " + Name);
                }
                else
                {
                    Logger.Log("DropBall Goal");
                }
            }

            if (AvatarComponent != null && ball != null)
            {
                // The ownership flag is cleared before the component handles the drop.
                AvatarComponent.SetHasBall(false);

                AvatarComponent.DropBall(ball);
            }
        }

        public bool HasTheBall()
        {
            if (AvatarComponent != null)
                return AvatarComponent.HasTheBall();
            return false;
        }

        public bool IsAbleToCatchBall()
        {
            if (AvatarComponent != null)
                return AvatarComponent.IsAbleToCatchBall();
            return false;
        }

        public bool IsControllingBall()
        {
            if (AvatarComponent != null)
                return AvatarComponent.IsControllingBall();
            return false;
        }

        public bool IsBallControlled()
        {
            if (AvatarComponent != null)
                return AvatarComponent.IsBallControlled();
            return false;
        }

        public void ControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, EAction nextAction)
        {
            if (AvatarComponent != null)
                AvatarComponent.ControlBall(ballPosition, ballFinalPosition, arrivalTime, fromPass, nextAction);
        }

        public bool IsReadyToPrepareShoot()
        {
            if (AvatarComponent != null)
                return AvatarComponent.IsReadyToPrepareShoot();
            return false;
        }

        public void PrepareShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
        {
            if (AvatarComponent != null)
                AvatarComponent.PrepareShoot(angleBetweenDirAndGoalCenter, gaugePercent);
        }

        public float ComputeShootCone(out Vector3 leftPos, out Vector3 rightPos, out Vector3 topPos, out float accuracy)
        {
            // Every out parameter must be set on every path. Without a component the cone is
            // empty: all three points at zero, accuracy 1, return value 0.
            if (AvatarComponent != null)
                return AvatarComponent.ComputeShootCone(out leftPos, out rightPos, out topPos, out accuracy);

            leftPos = Vector3.zero;
            rightPos = Vector3.zero;
            topPos = Vector3.zero;
            accuracy = 1;

            return 0;
        }

        public void Shoot()
        {
            if (AvatarComponent != null)
                AvatarComponent.Shoot();
        }

        public bool AskedForShoot(IAvatar shooter, EShootType shootType, ref float time, ref Vector3 direction)
        {
            if (AvatarComponent != null)
                return AvatarComponent.AskedForShoot(shooter, shootType, ref time, ref direction);

            return false;
        }

        public void Shooted(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType)
        {
            if (AvatarComponent != null)
            {
                // The component can rewrite the shot values through ref, so the stats event below
                // reports the shoot type it settled on.
                AvatarComponent.Shooted(ref shootDirection, ref gaugePercent, ref time, ref shootType);

                NotifierManager notifierManager = Singleton<NotifierManager>.Instance;
				// The event carries the team identifier and shoot type; it is sent only when a
				// component exists, and m_Team must be set.
				notifierManager.SendEvent(EEvent.Stats_Shoot, new object[]{m_Team.TeamIdentifier, shootType});
            }
        }

        public bool IsShooting()
        {
            return false;
        }

        public bool IsReadyToPreparePass()
        {
            // Same forwarding rule as the other IsReadyTo queries: false without a component.
            if (AvatarComponent != null)
                return AvatarComponent.IsReadyToPreparePass();
            return false;
        }

        public void PreparePass(IAvatar passDestination, float gaugePercent, bool center)
        {
            if (AvatarComponent != null)
                AvatarComponent.PreparePass(passDestination, gaugePercent, center);
        }

        public void Pass()
        {
            if (AvatarComponent != null)
                AvatarComponent.Pass();
        }

        public void AskedForPass(IAvatar passSender,
                                 float gaugePercent, 
                                 ref float time,
                                 ref Vector3 position,
                                 ref Vector3 ballPosition,
                                 ref EPassType passType)
        {
            if (AvatarComponent != null)
                AvatarComponent.AskedForPass(passSender, gaugePercent, ref time, ref position, ref ballPosition, ref passType);
        }

        public void Passed(ref IAvatar passDestination,
                           ref Vector3 ballDestination,
                           ref Vector3 receiverPosition,
                           ref float time,
                           ref float gaugePercent,
                           ref EPassType passType)
        {
            if (AvatarComponent != null)
            {
                // Every argument is passed by ref so the component can report the final
                // destination, positions, time, gauge and pass type back to the caller.
                AvatarComponent.Passed(ref passDestination,
                                       ref ballDestination,
                                       ref receiverPosition,
                                       ref time,
                                       ref gaugePercent,
                                       ref passType);
            }
        }

        public bool IsPassing()
        {
            return false;
        }

        public bool IsCentering()
        {
            return false;
        }

        public bool IsClearing()
        {
            return false;
        }

        public void MissControlPass()
        {
            if (AvatarComponent != null)
                AvatarComponent.MissControlPass();
        }

        public bool IsReadyToTackle()
        {
            if (AvatarComponent != null)
                return AvatarComponent.IsReadyToTackle();
            return false;
        }

        public bool IsTackling()
        {
            if (AvatarComponent != null)
                return AvatarComponent.IsTackling();
            throw new NotImplementedException("IsTackling not in Avatar. Use AvatarDirector instead.");
        }

        public bool IsTackleDangerous()
        {
            if (AvatarComponent != null)
                return AvatarComponent.IsTackleDangerous();
            throw new NotImplementedException("IsTackleDangerous not in Avatar. Use AvatarDirector instead.");
        }

        public Vector3 GetTacklePositionOffest()
        {
            if (AvatarComponent != null)
                return AvatarComponent.GetTacklePositionOffest();
            throw new NotImplementedException("GetTacklePositionOffset not in Avatar. Use AvatarDirector instead.");
        }

        public void Tackle(Vector3 direction)
        {
            if (AvatarComponent != null)
                AvatarComponent.Tackle(direction);
        }

        public bool IsReadyToDribble()
        {
            if (AvatarComponent != null)
                return AvatarComponent.IsReadyToDribble();
            return false;
        }

        public bool IsDribbling()
        {
            if (AvatarComponent != null)
                return AvatarComponent.IsDribbling();
            throw new NotImplementedException("IsDribbling not in Avatar. Use AvatarDirector instead.");
        }

        public bool IsDribbleInvincible()
        {
            if (AvatarComponent != null)
                return AvatarComponent.IsDribbleInvincible();
            throw new NotImplementedException("IsTackleDangerous not in Avatar. Use AvatarDirector instead.");
        }

        public bool IsDribbleEvent(AvatarFinishedActionObservable observableObject)
        {
            if (AvatarComponent != null)
                return AvatarComponent.IsDribbleEvent(observableObject);
            return false;
        }

        public void Dribble(Vector3 direction)
        {
            if (AvatarComponent != null)
                AvatarComponent.Dribble(direction);
        }

        public ETeam GetDribble()
        {
            if (AvatarComponent != null)
                return AvatarComponent.GetDribble();
            // Without a component this returns the team's own enum, so Team must be set.
            return this.Team.TeamEnum;
        }

        public void FallOnContact()
        {
            // Uses the avatar's Forward direction as the fall direction.
            FallOnContact(Forward);
        }

        public void FallOnContact(Vector3 direction)
        {
            if (AvatarComponent != null)
                AvatarComponent.FallOnContact(direction);
        }

        public bool IsFalling()
        {
            if (AvatarComponent != null)
                return AvatarComponent.IsFalling();
            return false;
        }

        public bool IsProjectable()
        {
            if (AvatarComponent != null)
                return AvatarComponent.IsProjectable();
            return false;
        }

        public void MarkTheFoul()
        {
            if (AvatarComponent != null)
                AvatarComponent.MarkTheFoul();
        }

        public bool IsMarkingTheFoul()
        {
            if (AvatarComponent != null)
                return AvatarComponent.IsMarkingTheFoul();
            return false;
        }

        // GoalKeeper //
        //------------//

        public bool IsGoalKeeper()
        {
            if (AvatarComponent != null)
                return AvatarComponent.IsGoalKeeper();
            return false;
        }

        public bool IsDiving()
        {
            if (AvatarComponent != null)
                return AvatarComponent.IsDiving();
            return false;
        }

        public bool IsBlocking()
        {
            if (AvatarComponent != null)
                return AvatarComponent.IsBlocking();
            return false;
        }

        public bool HasBallInHands()
        {
            if (AvatarComponent != null)
                return AvatarComponent.HasBallInHands();
            return false;
        }

        public bool HasSpecialSkill(EAction skill)
        {
            // Goalkeepers never report a special skill. IsGoalKeeper is false without a component,
            // so the null check here still matters.
            if (IsGoalKeeper() == false && AvatarComponent != null)
                return AvatarComponent.HasSpecialSkill(skill);
            return false;
        }

        public ETeam SpecialSkillAvailable()
        {
            // Reads AvatarComponent without a null check, so a behaviour must be set. Count from
            // the chain means it offers no skill, and the registered skill is returned instead,
            // which is also Count when none was registered.
            ETeam inDecorator = AvatarComponent.SpecialSkillAvailable();
            if (inDecorator != ETeam.Count)
                return inDecorator;
            else
                return m_SpecialSkillRegistered;
        }

        public void ResetSpecialSkill()
        {
            // Unwraps one decorator only when no special skill is running, so a skill in progress
            // keeps its behaviour.
            if (AvatarComponent != null && AvatarComponent.IsInSpecialSkill() == false)
            {
                // RemoveDecorator's return value becomes the new internal behaviour.
                InternalBehaviourComponent = (IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>)AvatarComponent.RemoveDecorator();
            }
        }

        public void ResetSpecialSkillComponent()
        {
            // Same unwrap as ResetSpecialSkill, but with no in-skill or null check.
            InternalBehaviourComponent = (IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>)AvatarComponent.RemoveDecorator();
        }

        public void RegisterSpecialSkill(ETeam specialSkill)
        {
            m_SpecialSkillRegistered = specialSkill;
        }

        public bool IsReadyToPrepareSpecialSkill(object skill)
        {
            // The object must unbox to int, for example a boxed int or a boxed enum with int as
            // its underlying type; any other type throws InvalidCastException.
            return IsReadyToPrepareSpecialSkill((EAction)(int)skill);
        }

        public bool IsReadyToPrepareSpecialSkill(EAction skill)
        {
            if (AvatarComponent != null)
                return AvatarComponent.IsReadyToPrepareSpecialSkill(skill);
            return false;
        }

        public void PrepareSpecialSkillAction()
        {
            if (AvatarComponent != null)
                AvatarComponent.PrepareSpecialSkillAction();
        }

        public void PrepareSpecialSkillShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
        {
            if (AvatarComponent != null)
                AvatarComponent.PrepareSpecialSkillShoot(angleBetweenDirAndGoalCenter, gaugePercent);
        }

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

        public void SpecialSkill(Vector3 direction)
        {
            if (AvatarComponent != null)
                AvatarComponent.SpecialSkill(direction);
        }

        public void SpecialSkillActionDone()
        {
            if (AvatarComponent != null)
                AvatarComponent.SpecialSkillActionDone();
        }

        public void SpecialSkillShootDone(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType)
        {
            if (AvatarComponent != null)
                AvatarComponent.SpecialSkillShootDone(ref shootDirection, ref gaugePercent, ref time, ref shootType);
        }

        public void SpecialSkillPassDone(ref IAvatar passDestination, ref Vector3 passDirection, ref float time, ref float gaugePercent, ref float minSpeed, ref bool center)
        {
            if (AvatarComponent != null)
                AvatarComponent.SpecialSkillPassDone(ref passDestination, ref passDirection, ref time, ref gaugePercent, ref minSpeed, ref center);
        }

        public void SpecialSkillDribbleDone()
        {
            if (AvatarComponent != null)
                AvatarComponent.SpecialSkillDribbleDone();
        }

        public void SpecialSkillTackleDone()
        {
            if (AvatarComponent != null)
                AvatarComponent.SpecialSkillTackleDone();
        }

        public void Vanish()
        {
            if (AvatarComponent != null)
                AvatarComponent.Vanish();
        }

        public bool IsVanished()
        {
            return false;
        }

        public void Stun()
        {
            if (AvatarComponent != null)
                AvatarComponent.Stun();
            // Plays with random = false, so the exact name, team-prefixed and Common lookups
            // apply. It plays even without a component.
            PlaySound("PinkGang_SpecialSkill_Birds", false, 1, transform);
        }

        public bool IsStunned()
        {
            return false;
        }

        public void Curtsy()
        {
            if (AvatarComponent != null)
                AvatarComponent.Curtsy();
        }

        public bool IsCurtsying()
        {
            return false;
        }

        public void PlayAnimation(EAnimatorState animState)
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.PlayAnimation(animState);
            }
        }

        public bool IsPlayingAnimation(string animationClipName, int indexLayer)
        {
            if (AvatarComponent != null)
            {
                return AvatarComponent.IsPlayingAnimation(animationClipName, indexLayer);
            }
            return false;
        }

        public void SetDefaultBehaviour<ComponentClass>(AAvatarComponentBase<ComponentClass>.Builder componentBuilder) where ComponentClass : AAvatarComponentBase<ComponentClass>
        {
            // Builds a fresh base behaviour owned by this avatar and replaces the whole current
            // chain with it.
            InternalBehaviourComponent = (IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>)componentBuilder.Build(this);
        }

        public void DecorateBehaviour<DecoratorClass, BuilderSubclass>(AAvatarDecoratorBase<DecoratorClass>.Builder<BuilderSubclass> decoratorBuilder)
            where DecoratorClass : AAvatarDecoratorBase<DecoratorClass>
            where BuilderSubclass : AAvatarDecoratorBase<DecoratorClass>.Builder<BuilderSubclass>
        {
            // Wraps the current typed behaviour, so the newest decorator sits on top and is the
            // first one RemoveDecorator takes off.
            InternalBehaviourComponent = (IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>)decoratorBuilder.Build(InternalBehaviourComponentTyped);
        }

        /// <summary>
        /// Same as the generic DecorateBehaviour, but the builder type is known only at run time
        /// and its singleton is reached by reflection.
        /// </summary>
        public void DecorateBehaviour(Type decoratorBuilderType)
        {
            if (decoratorBuilderType == null)
            {
                // Logs in red and pauses the editor.
                Logger.LogRed("Error", "Avatar Decorator Builder Type not found.");
                Debug.Break();
            }

            // FlattenHierarchy lets an Instance property declared on a base singleton class be
            // found.
            PropertyInfo idecoratableBuilderInterfaceGetter = decoratorBuilderType.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);

            if (idecoratableBuilderInterfaceGetter == null)
            {
                Logger.LogRed("Error", "Avatar Decorator Builder " + decoratorBuilderType.FullName + " is not a singleton.");
                Debug.Break();
            }

            // Calls the static getter with a null target to get the builder singleton.
            var idecoratableBuilderInterface = idecoratableBuilderInterfaceGetter.GetGetMethod().Invoke(null, new object[] { });

            // Calls Build on that singleton with the current typed behaviour and stores the
            // wrapped result, as the generic overload does.
            InternalBehaviourComponent = ((IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>)
                decoratorBuilderType.InvokeMember("Build",
                                                  BindingFlags.InvokeMethod,
                                                  null,
                                                  idecoratableBuilderInterface,
                                                  new object[] { InternalBehaviourComponentTyped }));
        }

        public void AddChangeOwnerObserver(IObjectObserver<ActorChangeOwnerEvent> observer)
        {
        }

        public void AddAvatarActionObserver(IObjectObserver<AvatarActionEvent> observer)
        {
        }

        public bool IsPerformingAction()
        {
            throw new NotImplementedException("IsPerformingAction not in Avatar. Use AvatarDirector instead.");
        }

        public void DebugAvatar(EAvatarCapacity debug, bool active)
        {
            if (AvatarComponent != null)
                AvatarComponent.DebugAvatar(debug, active);
        }

        public void SelectPlayer(bool select)
        {
            if (AvatarComponent != null)
                AvatarComponent.SelectPlayer(select);
        }

        public void SetControllerColor(Color controllerColor)
        {
            if (AvatarComponent != null)
                AvatarComponent.SetControllerColor(controllerColor);
        }

        //////////
        // Enemy
        //////////

        public void CollisionWithAvatar(Avatar otherAvatar)
        {
            // Forwarded as the concrete Avatar so the component can use the other avatar's
            // members.
            if (AvatarComponent != null)
                AvatarComponent.CollisionWithAvatar(otherAvatar);
        }

        public void GiveBallSound()
        {
            // Random lookup, parented to this avatar's own Transform.
            PlaySound("GiveBall", true, 1, Transform);
        }

        public void ResetGoal()
        {
            if (AvatarComponent != null)
                AvatarComponent.ResetGoal();
        }

        public void NotifyObserverAdded(IObjectObserver<CatchBallEvent> objectObserver, AObservableObject<CatchBallEvent> observableObject)
        {
        }

        public void NotifyObserverRemoved(IObjectObserver<CatchBallEvent> objectObserver, AObservableObject<CatchBallEvent> observableObject)
        {
        }

        public void NotifyEventRegisterNeeded(AObservableObject<CatchBallEvent> observableObject)
        {
            // Overload resolution picks the CatchBallEvent version of ProceedOwnerChange, so
            // register and unregister pass the same handler.
            observableObject.RegisterToEvent(this, ProceedOwnerChange);
        }

        public void NotifyEventUnregisterNeeded(AObservableObject<CatchBallEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, ProceedOwnerChange);
        }

        private void ProceedOwnerChange(AObservableObject<CatchBallEvent> owner, CatchBallEvent evt)
        {

        }

        public void NotifyObserverAdded(IObjectObserver<ActorChangeOwnerEvent> objectObserver, AObservableObject<ActorChangeOwnerEvent> observableObject)
        {
        }

        public void NotifyObserverRemoved(IObjectObserver<ActorChangeOwnerEvent> objectObserver, AObservableObject<ActorChangeOwnerEvent> observableObject)
        {
        }

        public void NotifyEventRegisterNeeded(AObservableObject<ActorChangeOwnerEvent> observableObject)
        {
            // Here the ActorChangeOwnerEvent overload is picked, keeping the two event types'
            // handlers separate.
            observableObject.RegisterToEvent(this, ProceedOwnerChange);
        }

        public void NotifyEventUnregisterNeeded(AObservableObject<ActorChangeOwnerEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, ProceedOwnerChange);
        }

        private void ProceedOwnerChange(AObservableObject<ActorChangeOwnerEvent> owner, ActorChangeOwnerEvent evt)
        {

        }

        /// <summary>
        /// Resolves and plays a sound for this avatar and returns its AudioElement, or null when
        /// nothing plays. The object must be a string, or the cast throws.
        /// </summary>
        public AudioElement PlaySound(object sound, bool random, float pitch, Transform parent)
        {
            string soundName = string.Empty;

            string soundValue = (string)sound;

            AudioElement element = null;

            // Range(0, 3) yields 0, 1 or 2, and only 2 passes "> 1", so one Tackle_Voice call in
            // three returns null without playing.
            if (soundValue == "Tackle_Voice" && UnityEngine.Random.Range(0, 3) > 1)
            {
                return element;
            }

            // Exact mode uses the name, team and Common lookup. Random mode tries the goalkeeper,
            // action and field variants in that order, each returning empty to pass to the next.
            if (random == false)
            {
                soundName = PlayExactSound(soundValue);
            }
            else
            {
                soundName = PlayGoalKeeperSound(soundValue);

                if (soundName == string.Empty)
                {
                    soundName = PlayRandomActionSound(soundValue);

                    if (soundName == string.Empty)
                    {
                        soundName = PlayRandomFieldSound(soundValue);
                    }
                }
            }

            // Nothing plays unless the resolved clip exists and the body renderer is visible to
            // some camera, so avatars off screen stay silent.
            if (m_SoundManager.GetClipNoLog(soundName) != null && m_BodyRenderer != null && m_BodyRenderer.isVisible == true)
            {
                element = m_SoundManager.Play(soundName, SoundConfig.EAudioGroup.SFX, PauseManager.ELayer.Game, 0f, 0f, pitch, 64, false, false, true);

                if (element && element.GameObject)
                {
                    // Attaching at local zero places the sound on the given transform and keeps it
                    // there as that transform moves.
                    element.GameObject.transform.parent = parent;
                    element.GameObject.transform.localPosition = Vector3.zero;
                }
            }

            return element;
        }

        public void PlaySound(object sound, object group, bool random, Transform parent)
        {

        }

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

        public Transform RightFoot
        {
            get { return m_RightFoot; }
        }

        public AvatarDirector Director
        {
            get { return m_Director; }
            set { m_Director = value; }
        }

        public DataTable DataTable
        {
            get
            {
                return m_DataTable;
            }
            set
            {
                // Each assignment creates a new observable, which drops observers added earlier,
                // then adds every team of the new table. A null value throws in the loop.
                m_DataTable = value;

                m_ActionResult = new ActionResultObservable();

                foreach (ITeam team in m_DataTable.Teams)
                {
                    AddActionResultObserver(team);
                }
            }
        }

        public AiAvatar AiBrain
        {
            get { return m_AiBrain; }
            set { m_AiBrain = value; }
        }

        public EPost Post
        {
            get { return m_Post; }
            set { m_Post = value; }
        }

        public ITeam Team
        {
            get { return m_Team; }
            set { m_Team = value; }
        }

        public EAvatar AvatarEnum
        {
            get { return m_AvatarEnum; }
            set { m_AvatarEnum = value; }
        }

        public bool IsLeftSide
        {
            get { return m_IsLeftSide; }
            set { m_IsLeftSide = value; }
        }

        public float CurrentSpeed
        {
            get
            {
                // 0 without a behaviour.
                if (AvatarComponent != null)
                    return AvatarComponent.ComputeSpeed();
                return 0;
            }
        }

        public Vector3 CatchPosition
        {
            get
            {
                if (AvatarComponent != null)
                    return AvatarComponent.CatchPosition;
                // Without a behaviour the catch point falls back to the avatar's position.
                return Position;
            }
        }

        public bool CanMarkTheFoul
        {
            get
            {
                if (AvatarComponent != null)
                    return AvatarComponent.CanMarkTheFoul;
                return false;
            }
            // Writes are dropped silently when no behaviour is set.
            set
            {
                if (AvatarComponent != null)
                    AvatarComponent.CanMarkTheFoul = value;
            }
        }

        public override bool IsControlled
        {
            set
            {
                // Stores the flag in the base field, then copies it to the team, so m_Team must be
                // set before this is assigned.
                m_IsControlled = value;

                m_Team.IsControlled = value;
            }
            get { return m_IsControlled; }
        }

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
        /// Returns the constant; MoveEasinessCoef and MoveMalus do not change it.
        /// </summary>
        public float Acceleration { get { return c_Acceleration; } }


        public AvatarStats Stats
        {
            get { return m_Stats; }
        }

        /// <summary>
        /// Explicit IAvatar implementation that returns the base Visible value.
        /// </summary>
        bool IAvatar.Visible
        {
            get { return Visible; }
        }
        
        /// <summary>
        /// The typed current top of the behaviour chain; null until SetDefaultBehaviour or a
        /// DecorateBehaviour overload has run.
        /// </summary>
        private IAvatarComponent AvatarComponent
        { get { return InternalBehaviourComponentTyped; } }
    }
}
