/*
 * Builds one foosball player on top of a decoratable behaviour component and acts as its front
 * door for the rest of the game. Awake caches renderer, foot, vehicle and physics constraints;
 * Start then loads stats from the avatars config, which needs Team and AvatarEnum assigned first;
 * Initialize wires animation sound events and, behind debug flags, collects the dribble and
 * special-skill effect objects. Nearly every gameplay call (move, pass, tackle, dribble, skills)
 * is forwarded to AvatarComponent, the current top of a decorator stack that DecorateBehaviour
 * pushes onto and RemoveDecorator pops. Sounds are resolved by name through fallback chains of
 * team, field, goalkeeper and Common prefixes before the SoundManager plays them.
 */
using PassToTen.Ai;
using PassToTen.Ball;
using PassToTen.Field;
using PassToTen.Observation;
using PassToTen.Steering;
using PassToTen.Team;
using MelvoNia.Config;
using MelvoNia.Constants.Debug;
using static MelvoNia.Constants.Game;
using Sports.Observation;
using System.Reflection;
using UnityEngine;
using JalbeVio;
using JalbeVio.Anim;
using JalbeVio.DecoratableBehaviour;
using JalbeVio.Pause;
using JalbeVio.Sound;

namespace PassToTen.Avatar
{  
	/// <summary>
	/// Implements both IAvatar and IAvatarPrivate over one typed component base, and observes ball
	/// catch and owner change events only to satisfy the observer interfaces.
	/// </summary>
	public class Avatar : Sports.Avatar.AAvatarTyped<Avatar, IAvatarPrivate, IAvatarComponent>, IAvatar, IAvatarPrivate, 
		IObjectObserver<CatchBallEvent>, IObjectObserver<ActorChangeOwnerEvent>, ISounds
	{
		private const float c_Acceleration = 2.0f;
        public const float c_ShootStrengthMax = 20.0f;

        /// <summary>
        /// Count acts as the unset value; Start passes this to the avatars config lookup, so it
        /// must be assigned through AvatarEnum before Start runs.
        /// </summary>
        private EAvatar m_AvatarEnum = EAvatar.Count;
		private EPost m_Post = EPost.Count;
        private Renderer m_BodyRenderer;
		private AvatarVehicle m_Vehicle;
		private Mecanimator m_Animator;
		private Transform m_RightFoot;
        private AiAvatar m_AiBrain;
		private AvatarDirector m_Director;
        private DataTable m_DataTable;
		private ITeam m_Team;
		private bool m_IsLeftSide = false;
		private float m_MoveMalus = 0.0f;
		/// <summary>
		/// Serialized so it shows in the inspector, but Start overwrites it with the config values
		/// for this team and avatar.
		/// </summary>
		[SerializeField]
		private AvatarStats m_Stats = new AvatarStats();
        private float m_MoveEasinessCoeff = 1f;
        /// <summary>
        /// Rigidbody constraint sets swapped by MaintainPlayerOnGround: the applied one also
        /// freezes Y position, the freedom one only freezes rotation.
        /// </summary>
        private RigidbodyConstraints m_AppliedConstraint;
        private RigidbodyConstraints m_FreedomConstraint;
        /// <summary>
        /// Fallback skill returned by SpecialSkillAvailable when the component reports none; Count
        /// means nothing is registered.
        /// </summary>
        private ETeam m_SpecialSkillRegistered = ETeam.Count;

        private Transform m_SpecialSkillRoot = null;
        /// <summary>
        /// Both arrays are sized by the enum count so each ESpecialSkillObject value owns exactly
        /// one slot; the node array holds the bone each effect is attached to while active.
        /// </summary>
        private Transform[] m_SpecialSkillObjects = new Transform[(int)ESpecialSkillObject.Count];
        private Transform[] m_SpecialSkillNodes = new Transform[(int)ESpecialSkillObject.Count];
        
        private Transform m_DribbleObjectRoot = null;
        /// <summary>
        /// Filled by InitializeDribbleObjects with one child transform per EDribbleObject value,
        /// indexed by the enum.
        /// </summary>
        private Transform[] m_DribbleObjects = new Transform[(int)EDribbleObject.Count];

		private SoundManager m_SoundManager = null;
        /// <summary>
        /// Created in the DataTable setter, not here, so AddActionResultObserver can only be used
        /// once DataTable has been set.
        /// </summary>
        private ActionResultObservable m_ActionResult;

		protected override void Awake()
		{
			// Base Awake runs first so the base class is set up before this avatar caches its own
			// parts.
			base.Awake();
            
            m_Vehicle = GetComponent<AvatarVehicle>();

            // Both lookups use direct child names of the avatar, so the prefab hierarchy must keep
            // "Man_Body" and "BipedMan" as immediate children; when IsValid rejects a child, the
            // matching field stays null.
            Transform bodyRendererTransform = this.transform.FindChild("Man_Body");
            if (bodyRendererTransform.IsValid("Man/Man_Body"))
            {
                m_BodyRenderer = bodyRendererTransform.GetComponent<Renderer>();
                m_BodyRenderer.IsValid("Man/Man_Body.renderer");
            }

            Transform bipedManTransform = this.transform.FindChild("BipedMan");
            if (bipedManTransform.IsValid("BipedMan"))
            {
                m_RightFoot = Finder.FindTransformC(bipedManTransform, "R Foot",false);
                m_RightFoot.IsValid("RightFoot");
            }

            // Freezing rotation in both sets keeps the player upright; only the Y position lock
            // differs between them.
            m_AppliedConstraint = (RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY);
            m_FreedomConstraint = (RigidbodyConstraints.FreezeRotation);

            Singleton<SoundManager>.GetInstance(ref m_SoundManager);

        }
		
		protected override void Start()
		{
			base.Start();

            // The cast yields null if the config file is not a ConfigAvatars. Team and AvatarEnum
            // must already be set, since both feed GetStats.
            ConfigAvatars avatarsConfig = (Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Avatars)) as ConfigAvatars;
            ConfigAvatars.SAvatarDatas avatarDatas = avatarsConfig.GetStats(m_Team.TeamEnum, m_AvatarEnum);
            // Stats are filled before the owner is set on them, so the owner link is made with the
            // config values already in place.
            m_Stats.SetStats(avatarDatas);
			m_Stats.SetOwner(this);
		} 
		
		/// <summary>
		/// Called by outside code rather than by Unity; it must run before any sound or effect call
		/// because it fetches the animator and hooks every CurveEventDetector child.
		/// </summary>
		public void Initialize()
		{
            m_Animator = GetComponent<Mecanimator>();
			m_Animator.IsValid("Mecanimator");

            CurveEventDetector[] curveEvents = this.GetComponentsInChildren<CurveEventDetector>();
            if (curveEvents != null)
            {
                for (int curveEventsIndex = 0; curveEventsIndex < curveEvents.Length; curveEventsIndex++)
                {
                    // Routes sounds fired by animation curve events back into this avatar's
                    // PlaySound, so the team and field fallback rules below apply to them too.
                    curveEvents[curveEventsIndex].SoundsInterface = this;
                }
            }

            // The same debug flags gate the Activate and Get methods below, so the object arrays
            // are filled only when those methods will read them.
            if (DebugComponent_PassToTen.DribbleActive)
            {
                InitializeDribbleObjects();
            }

            if (DebugComponent_PassToTen.SpecialSkills)
            {
                InitializeSpecialSkillObjects();
            }
		}

        public void InitBlobShadow()
        {
            gameObject.AddComponent<BlobShadow>();
        }

        /// <summary>
        /// Maps a team's special skill to the effect objects it shows. RollingPlayers and any other
        /// team show nothing, and nothing happens at all while the SpecialSkills flag is off.
        /// </summary>
        public void ActivateSkill(ETeam skill, bool activate)
        {
            if (DebugComponent_PassToTen.SpecialSkills)
            {
                switch (skill)
                {
                    case ETeam.Stripped:
                        ActivateSkillObject(ESpecialSkillObject.FoosballBar, activate);
                        ActivateSkillObject(ESpecialSkillObject.FoosballStrippedLeftSSFX, activate);
                        ActivateSkillObject(ESpecialSkillObject.FoosballStrippedRightSSFX, activate);
                        break;
                    case ETeam.Unibrownies:
                        ActivateSkillObject(ESpecialSkillObject.FoosballUnibrowniesSSFXEnd, activate);
                        // The Unibrownies trail is not toggled; its local position and particle
                        // time are reset to zero on both activation and deactivation so it replays
                        // from its start.
                        m_SpecialSkillObjects[(int)ESpecialSkillObject.FoosballUnibrowniesSSFXTrail].transform.localPosition = Vector3.zero;
                        m_SpecialSkillObjects[(int)ESpecialSkillObject.FoosballUnibrowniesSSFXTrail].GetComponent<ParticleSystem>().time = 0f;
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
        }

        public void ActivateDribbleObject(EDribbleObject dribbleObject, bool activate)
        {
            if(DebugComponent_PassToTen.DribbleActive)
            {
                // Guards only the upper bound; a value equal to or past Count is logged and
                // ignored instead of indexing out of the array.
                if ((int)dribbleObject >= (int)EDribbleObject.Count)
                {
                    Logger.Log("Error", "Trying to activate: " + dribbleObject + " - " + activate);
                    return;
                }

                Transform dribbleTransform = m_DribbleObjects[(int)dribbleObject];
                dribbleTransform.gameObject.SetActive(activate);
            }
        }

        public void ActivateSkillObject(ESpecialSkillObject skillObject, bool activate)
        {
            if (DebugComponent_PassToTen.SpecialSkills)
            {
                if ((int)skillObject >= (int)ESpecialSkillObject.Count)
                {
                    Logger.Log("Error", "Trying to activate: " + skillObject + " - " + activate);
                    return;
                }

                Transform ssObject = m_SpecialSkillObjects[(int)skillObject];
                Transform ssNode = m_SpecialSkillNodes[(int)skillObject];
                // The object is shown or hidden first, then moved: when activated it is reparented
                // under its bone node so it follows that bone, when deactivated it returns under
                // the SpecialSkills root. Objects with no node, such as the Unibrownies trail,
                // stay where they are on activation.
                ssObject.gameObject.SetActive(activate);

                if (activate)
                {
                    if (ssNode != null)
                    {
                        ssObject.parent = ssNode;
                    }
                }
                else
                {
                    ssObject.parent = m_SpecialSkillRoot;
                }
            }
        }

        /// <summary>
        /// Returns null whenever the SpecialSkills flag is off, so callers must handle a null
        /// object in that case.
        /// </summary>
        public GameObject GetSpecialSkillObject(ESpecialSkillObject ssObject)
        {
            if (DebugComponent_PassToTen.SpecialSkills)
            {
                return m_SpecialSkillObjects[(int)ssObject].gameObject;
            }
            return null;
        }

        /// <summary>
        /// Same contract as GetSpecialSkillObject, but gated by the DribbleActive flag.
        /// </summary>
        public GameObject GetDribbleObject(EDribbleObject drObject)
        {
            if (DebugComponent_PassToTen.DribbleActive)
            {
                return m_DribbleObjects[(int)drObject].gameObject;
            }
            return null;
        }

        /// <summary>
        /// Forwards to the observable made in the DataTable setter; calling this before DataTable
        /// is set reaches a null observable.
        /// </summary>
        public void AddActionResultObserver(IObjectObserver<ActionResultEvent> actionResultObserver)
        {
            m_ActionResult.AddObserver(actionResultObserver);
        }

        /// <summary>
        /// Only switches between the two known constraint sets: above ground (y &gt; 0) the Y lock
        /// is released so the body can move vertically, at or below ground it is locked again. Any
        /// other constraint value set elsewhere is left untouched.
        /// </summary>
        private void MaintainPlayerOnGround()
        {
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

        #region DribbleObjects
        private void InitializeDribbleObjects()
        {
            // Every dribble effect must be a direct child of a "Dribbles" node; without that node
            // the array stays empty.
            m_DribbleObjectRoot = transform.FindChild("Dribbles");
            if (!m_DribbleObjectRoot.IsValid("Dribbles"))
            {
                return;
            }

            // Iterates the enum from FoosballEasternIceCubesDRFXImpact up to Count and finds each
            // child by the enum value's exact name, so renaming an enum value requires renaming
            // the prefab child.
            for (EDribbleObject i = EDribbleObject.FoosballEasternIceCubesDRFXImpact; i < EDribbleObject.Count; i++)
            {
                Transform drObject = m_DribbleObjectRoot.FindChild(i.ToString());
                if (drObject.IsValid(i.ToString()))
                {
                    m_DribbleObjects[(int)i] = drObject;
                }
            }
        }
        #endregion DribbleObjects

        #region SpecialSkillObjects
        private void InitializeSpecialSkillObjects()
        {
            // Same scheme as the dribble objects: each effect is a direct child of
            // "SpecialSkills", found by its enum name.
            m_SpecialSkillRoot = transform.FindChild("SpecialSkills");
            if (!m_SpecialSkillRoot.IsValid("SpecialSkills"))
            {
                return;
            }

            for (ESpecialSkillObject i = ESpecialSkillObject.FoosballBar; i < ESpecialSkillObject.Count; i++)
            {
                Transform ssObject = m_SpecialSkillRoot.FindChild(i.ToString());
                if (ssObject.IsValid(i.ToString()))
                {
                    m_SpecialSkillObjects[(int)i] = ssObject;
                }
            }

            // From here on, each effect is assigned the bone it sticks to while active; slots left
            // unassigned keep a null node and are not reparented on activation.
            Transform ssfxNode = Finder.FindTransform(transform, "BipedMan Spine", false);
            if (ssfxNode.IsValid("BipedMan Spine for FoosballBar"))
            {
                // Node slots are indexed by ESpecialSkillObject value, because ActivateSkillObject
                // reads m_SpecialSkillNodes[(int)skillObject].
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballBar] = ssfxNode;
            }

            // One ball node serves as anchor for several end or impact effects, so they all appear
            // where the ball is held.
            ssfxNode = Finder.FindTransform(transform, "Ball_Node_Translate", false);
            if (ssfxNode.IsValid("Ball_Node_Translate for SSFX"))
            {
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballUnibrowniesSSFXStart] = ssfxNode;
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballUnibrowniesSSFXEnd] = ssfxNode;
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballStrippedSSFXEnd] = ssfxNode;
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballRollingPlayersSSFXEnd] = ssfxNode;
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballTannedsSSFXEnd] = ssfxNode;
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballGranatesSSFX] = ssfxNode;
            }
            // Assigned without a lookup: the Rolling Players start effect always anchors on the
            // avatar root itself.
            m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballRollingPlayersSSFXStart] = transform;

            ssfxNode = Finder.FindTransform(transform, "BipedMan L Foot", false);
            if (ssfxNode.IsValid("BipedMan L Foot for SSFX"))
            {
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballStrippedLeftSSFX] = ssfxNode;
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballTannedsSSFXTrail] = ssfxNode;
            }

            ssfxNode = Finder.FindTransform(transform, "BipedMan R Foot", false);
            if (ssfxNode.IsValid("BipedMan R Foot for SSFX"))
            {
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballStrippedRightSSFX] = ssfxNode;
            }

            ssfxNode = Finder.FindTransform(transform, "BipedMan R Hand", false);
            if (ssfxNode.IsValid("BipedMan R Hand for SSFX"))
            {
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballPinkGangSSFX] = ssfxNode;
            }

            ssfxNode = Finder.FindTransform(transform, "Man_Body", false);
            if (ssfxNode.IsValid("Man_Body for SSFX"))
            {
                m_SpecialSkillNodes[(int)ESpecialSkillObject.FoosballIntentionalFoolersSSFX] = ssfxNode;
            }
        }
        #endregion SpecialSkillObjects

        /// <summary>
        /// Resolves a fixed sound name in three steps: the name as given, then "&lt;Team&gt;_name",
        /// then "Common_name". The last step is not checked, so it can return a name with no clip;
        /// PlaySound checks again before playing.
        /// </summary>
        private string PlayExactSound( string sound )
		{
			string soundToPlay = sound;
			if ( m_SoundManager.GetClipNoLog( soundToPlay ) == null )
			{
				soundToPlay = m_Team.TeamEnum.ToString() + '_' + sound;
			}
			if ( m_SoundManager.GetClipNoLog( soundToPlay ) == null )
			{
				soundToPlay = "Common_" + sound;
			}
            return soundToPlay;
		}

		/// <summary>
		/// Picks a numbered goalkeeper variant. Random.Range with ints excludes the maximum, so for
		/// a count of 3 the index is 0 to 2 and the suffix 1 to 3, giving e.g.
		/// "GoalKeeper_ImpactBall_2". Returns empty when the count is 0 or the clip is absent.
		/// </summary>
		private string PlayGoalKeeperSound( string sound )
		{
			string soundToPlay = string.Empty;
			int gkCount = SoundConfig.GetGoalKeeperSoundCount( sound );
			if ( gkCount != 0 )
			{
                int gkIndex = Random.Range( 0, gkCount );
                gkIndex = ( gkIndex + 1 );
				soundToPlay = "GoalKeeper_" + sound + '_' + gkIndex;
				if ( m_SoundManager.GetClipNoLog( soundToPlay ) == null )
				{
					soundToPlay = string.Empty;
				}
			}
			return soundToPlay;		
		}

		
		/// <summary>
		/// Like the goalkeeper picker but team based: with a count of 4 the suffix is 1 to 4, first
		/// tried as "&lt;Team&gt;_sound_n", then "Common_sound_n" with the same n, else empty.
		/// </summary>
		private string PlayRandomActionSound( string sound )
		{
			string soundToPlay = string.Empty;
			int actionCount = SoundConfig.GetActionSoundCount( sound, m_Team.TeamEnum );
			if ( actionCount != 0 )
			{
                int actionIndex = Random.Range( 0, actionCount );
                actionIndex++;
				soundToPlay = m_Team.TeamEnum.ToString() + '_' + sound + '_' + actionIndex;
				if ( m_SoundManager.GetClipNoLog( soundToPlay ) == null )
				{
					soundToPlay = "Common" + '_' + sound +  '_' + actionIndex;
					if ( m_SoundManager.GetClipNoLog( soundToPlay ) == null )
					{
						soundToPlay = string.Empty;
					}
				}
			}
			return soundToPlay;
		}
		
		private string PlayRandomFieldSound( string sound )
		{
			string soundToPlay = string.Empty;
			// The count comes from the current field in the DataTable, so DataTable must be set
			// before any random sound resolves this far.
			int fieldCount = SoundConfig.GetFieldSoundCount( sound, m_DataTable.Field.FieldEnum );
			if ( fieldCount != 0 )
			{
                int fieldIndex = Random.Range( 0, fieldCount );
                fieldIndex = ( fieldIndex + 1 );
				soundToPlay = m_DataTable.Field.FieldEnum.ToString() + '_' + sound + '_' + fieldIndex;
				if ( m_SoundManager.GetClipNoLog( soundToPlay ) == null )
				{
					soundToPlay = "Common" + '_' + sound +  '_' + fieldIndex;	//No soundToPlay = string.Empty line because you always want the common sound.
				}
			}
			return soundToPlay;
		}
		
		/// <summary>
		/// Returns the playing AudioElement, or null when the sound was skipped or no clip name
		/// resolved to a clip.
		/// </summary>
		public AudioElement PlaySound(object sound, bool random, float pitch, Transform parent)
		{
			//Select which sound to play
			//Get Random Clip
			//Play It.
            string soundToPlay = string.Empty;
            string soundString = (string)sound;
            AudioElement playingSound = null;

            // Random.Range(0,3) yields 0, 1 or 2 and only 2 passes "> 1", so about one
            // Tackle_Voice in three is skipped.
            if (soundString == "Tackle_Voice" && UnityEngine.Random.Range(0,3) > 1 )

            {
                return null;
            }
            if (!random)
			{
                soundToPlay = PlayExactSound( soundString );
			}
			else
			{
                // Random sounds try the goalkeeper variant first for every avatar, with no check
                // of IsGoalKeeper, then the team action variant, then the field variant; each step
                // runs only if the one before returned empty.
                soundToPlay = PlayGoalKeeperSound( soundString );
				if ( soundToPlay == string.Empty )
				{
                    soundToPlay = PlayRandomActionSound( soundString );
					if ( soundToPlay == string.Empty )
					{
                        soundToPlay = PlayRandomFieldSound( soundString );
					}
				}
            }
			
			//Play Sound
			if(  m_SoundManager.GetClipNoLog(soundToPlay)!=null )
			{
				playingSound = m_SoundManager.Play( soundToPlay,SoundConfig.EAudioGroup.SFX,PauseManager.ELayer.Game,0.0f,0.0f,pitch,64,false,false,true );

				if(playingSound && playingSound.GameObject)
				{
					// Parenting the audio object at zero local position makes the sound follow the
					// given transform, such as the ball or a bone.
					playingSound.GameObject.transform.parent = parent;
					playingSound.GameObject.transform.localPosition = Vector3.zero;
				}
			}

            return playingSound;
		}

        public void PlaySound(object sound, object group, bool random, Transform parent)
        {

        }

        #region Moving
        /// <summary>
        /// From here, each behaviour call goes to AvatarComponent, the current top of the decorator
        /// stack; with no component, queries return false and commands do nothing.
        /// </summary>
        public void Reset()
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.Reset();
            }
        }

        public void CancelAllActions()
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.CancelAllActions();
            }
        }

        public bool IsReadyToIdle()
        {
            if (AvatarComponent != null)
            {
                return AvatarComponent.IsReadyToIdle();
            }
            return false;
        }

        public void Idle()
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.Idle();
            }
        }

        public bool IsReadyToMove()
        {
            if (AvatarComponent != null)
            {
                return AvatarComponent.IsReadyToMove();
            }
            return false;
        }

        public void Move(Vector3 direction, EMoveType moveType)
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.Move(direction, moveType);
            }
        }

        public void Orient(Vector3 direction)
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.Orient(direction);
            }
        }

        public void Orient(Vector3 direction, float rotationSpeed)
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.Orient(direction, rotationSpeed);
            }
        }

        /// <summary>
        /// Throws always; moving state is queried on AvatarDirector, not here.
        /// </summary>
        public bool IsMoving()
        {
            throw new System.NotImplementedException("IsMoving not in Avatar. Use AvatarDirector instead.");
        }

        /// <summary>
        /// Unlike the false-returning queries, this one throws when no component is set, pointing
        /// callers to AvatarDirector.
        /// </summary>
        public bool IsTurningBack()
        {
            if (AvatarComponent != null)
            {
                return AvatarComponent.IsTurningBack();
            }
            throw new System.NotImplementedException("IsTurningBack not in Avatar. Use AvatarDirector instead.");
        }

        public bool IsInField()
        {
            if (AvatarComponent != null)
            {
                return AvatarComponent.IsInField();
            }
            throw new System.NotImplementedException("IsInField not in Avatar. Use AvatarDirector instead.");
        }
        #endregion

		#region Managing Team
		/// <summary>
		/// The has-ball flag is set only when both the component and the ball exist, but the impact
		/// sound plays in every case, attached to the ball or, with a null ball, to this avatar's
		/// Transform.
		/// </summary>
		public void CatchBall( IBall ball )
		{
            if (DebugComponent_Actor.LogCatchAndDrop)
            {
                Logger.Log("CatchBall " + this.Team.TeamIdentifier + " " + Name);
            }

			if( AvatarComponent!=null && ball!=null )
			{
				AvatarComponent.SetHasBall(true);
			}

            // Passing true picks a random numbered variant through the goalkeeper, action and
            // field chain in PlaySound.
            PlaySound("ImpactBall", true, 1f, ball != null ? ball.Transform : Transform);
		}

        public void CatchBall(ref Transform inTransform, ref float animationTime, ref bool canRotate)
        {
            if (AvatarComponent != null )
            {
                // The component may replace inTransform, animationTime and canRotate; the sound
                // below runs after it so it attaches to the transform the component chose.
                AvatarComponent.CatchBallInto(ref inTransform, ref animationTime, ref canRotate);
            }

            PlaySound("ImpactBall", true, 1f, inTransform);
        }
	
		public void DropBall( IBall ball )
		{
            if (DebugComponent_Actor.LogCatchAndDrop)
            {
                Logger.Log("DropBall " + this.Team.TeamIdentifier + " " + Name);
            }

			if( AvatarComponent!=null && ball!=null )
			{
				// The has-ball flag is cleared before the component handles the drop, so the drop
				// logic already sees the avatar as not holding the ball.
				AvatarComponent.SetHasBall(false);
				AvatarComponent.DropBall(ball);
			}
		}
		
		public bool HasTheBall()
		{
			if( AvatarComponent!=null )
			{
				return AvatarComponent.HasTheBall();
			}
			
			return false;
		}

        public bool IsAbleToCatchBall()
        {
            if( AvatarComponent!=null )
			{
				return AvatarComponent.IsAbleToCatchBall();
			}
			
			return false;
        }
		#endregion

		#region Controlling
		public bool IsControllingBall()
		{
			if( AvatarComponent!=null )
			{
				return AvatarComponent.IsControllingBall();
			}			
			return false;
		}

        public bool IsBallControlled()
        {
            if( AvatarComponent != null )
			{
				return AvatarComponent.IsBallControlled();
			}

            return false;
        }

        /// <summary>
        /// The ball positions, arrival time, pass origin and next action are passed through
        /// unchanged for the component to plan the control.
        /// </summary>
        public void ControlBall( Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, EAction nextAction )
		{
			if( AvatarComponent!=null )
			{
				AvatarComponent.ControlBall(ballPosition, ballFinalPosition, arrivalTime, fromPass, nextAction);
			}
		}
		#endregion

        #region Passing
        public bool IsReadyToPreparePass()
        {
            if (AvatarComponent != null)
            {
                return AvatarComponent.IsReadyToPreparePass();
            }
            return false;
        }
		
		/// <summary>
		/// passDestination is by ref so the component may choose or change the receiver.
		/// </summary>
		public void PreparePass( ref IAvatar passDestination, float gaugePercent, EPassType passType )
		{
			if( AvatarComponent!=null)
			{
                AvatarComponent.PreparePass(ref passDestination, gaugePercent, passType);
			}
		}

		public void Pass()
		{
			if( AvatarComponent!=null )
			{
				AvatarComponent.Pass();
			}
		}
		
		/// <summary>
		/// Reverse side of a pass: the component writes back time, receiver position, ball position
		/// and pass type through the ref arguments.
		/// </summary>
		public void AskedForPass( IAvatar passSender, float gaugePercent, ref float time, ref Vector3 position, ref Vector3 ballPosition, ref EPassType passType )
		{
			if( AvatarComponent!=null )
			{
				AvatarComponent.AskedForPass(passSender, gaugePercent, ref time, ref position, ref ballPosition, ref passType );
			}
		}
		
		
		/// <summary>
		/// All arguments are by ref so the component can report the final receiver, ball
		/// destination, timing, gauge and pass type of the pass just made.
		/// </summary>
		public void Passed( ref IAvatar passDestination, ref Vector3 ballDestination, ref Vector3 receiverPosition, ref float time, ref float gaugePercent, ref EPassType passType)
		{
			if( AvatarComponent!=null )
			{
				AvatarComponent.Passed(ref passDestination, ref ballDestination, ref receiverPosition, ref time, ref gaugePercent, ref passType);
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
			if( AvatarComponent!=null )
			{
				AvatarComponent.MissControlPass();
			}
		}
		#endregion

        #region Tackling
        public bool IsReadyToTackle()
        {
            if (AvatarComponent != null)
            {
                return AvatarComponent.IsReadyToTackle();
            }
            return false;
        }

        /// <summary>
        /// Throws rather than returning false when no component is set.
        /// </summary>
        public bool IsTackling()
        {
            if (AvatarComponent != null)
            {
                return AvatarComponent.IsTackling();
            }
            throw new System.NotImplementedException("IsTackling not in Avatar. Use AvatarDirector instead.");
        }

        public bool IsTackleDangerous()
        {
            if (AvatarComponent != null)
            {
                return AvatarComponent.IsTackleDangerous();
            }
            throw new System.NotImplementedException("IsTackleDangerous not in Avatar. Use AvatarDirector instead.");
        }

        /// <summary>
        /// The method name keeps its spelling because it forwards to a component member of the same
        /// name.
        /// </summary>
        public Vector3 GetTacklePositionOffest()
        {
            if (AvatarComponent != null)
            {
                return AvatarComponent.GetTacklePositionOffest();
            }
            throw new System.NotImplementedException("GetTacklePositionOffset not in Avatar. Use AvatarDirector instead.");
        }

        public void Tackle( Vector3 direction )
        {
            if ( AvatarComponent!=null )
            {
                AvatarComponent.Tackle(direction);
            }
        }
        #endregion

        #region Dribbling
        public bool IsReadyToDribble()
        {
            if ( AvatarComponent!=null )
            {
                return AvatarComponent.IsReadyToDribble();
            }
            return false;
        }

        public bool IsDribbling()
        {
            if ( AvatarComponent != null )
            {
                return AvatarComponent.IsDribbling();
            }
            throw new System.NotImplementedException( "IsDribbling not in Avatar. Use AvatarDirector instead." );
        }

        public bool IsDribbleInvincible()
        {
            if (AvatarComponent != null)
            {
                return AvatarComponent.IsDribbleInvincible();
            }
            throw new System.NotImplementedException("IsDribbleInvincible not in Avatar. Use AvatarDirector instead.");
        }

        public bool IsDribbleEvent(AvatarFinishedActionObservable observableObject)
        {
            if (AvatarComponent != null)
            {
                return AvatarComponent.IsDribbleEvent(observableObject);
            }
            return false;
        }

        public void Dribble( Vector3 direction )
        {
            if ( AvatarComponent!=null )
            {
                AvatarComponent.Dribble( direction );
            }
        }

        /// <summary>
        /// With no component, the team's own enum is returned, so ETeam values also identify
        /// dribble styles.
        /// </summary>
        public ETeam GetDribble()
        {
            if (AvatarComponent != null)
            {
                return AvatarComponent.GetDribble();
            }
            return this.Team.TeamEnum;
        }
        #endregion


        #region Falling
        /// <summary>
        /// Uses the avatar's facing as the fall direction.
        /// </summary>
        public void FallOnContact()
        {
            FallOnContact(this.Forward);
        }

        public void FallOnContact(Vector3 direction)
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.FallOnContact(direction);
            }
        }

        public bool IsFalling()
        {
            if (AvatarComponent != null)
            {
                return AvatarComponent.IsFalling();
            }
            return false;
        }

        public bool IsProjectable()
        {
            if (AvatarComponent != null)
            {
                return AvatarComponent.IsProjectable();
            }
            return false;
        }
		#endregion

        #region Foul
        public void MarkTheFoul()
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.MarkTheFoul();
            }
        }

        public bool IsMarkingTheFoul()
        {
            if (AvatarComponent != null)
            {
                return AvatarComponent.IsMarkingTheFoul();
            }
            return false;
        }
        #endregion   

        #region GoalKeeping
        /// <summary>
        /// The goalkeeper role is decided by the component, so it can change when decorators are
        /// added or removed.
        /// </summary>
        public bool IsGoalKeeper()
        {
            if ( AvatarComponent!=null )
            {
				return AvatarComponent.IsGoalKeeper();
            }
            return false;
        }
		
		public bool IsDiving()
		{
			if( AvatarComponent!=null )
			{
				return AvatarComponent.IsDiving();
			}
            return false;
		}
		
		public bool IsBlocking()
		{
			if( AvatarComponent!=null )
			{
				return AvatarComponent.IsBlocking();
			}
			return false;
		}

        public bool HasBallInHands()
        {
            if (AvatarComponent != null)
            {
                return AvatarComponent.HasBallInHands();
            }
            return false;
        }
        #endregion

        #region SpecialSkill
        public bool HasSpecialSkill(EAction skill)
        {
            if (AvatarComponent != null)
            {
                return AvatarComponent.HasSpecialSkill(skill);
            }
            return false;
        }
        /// <summary>
        /// Example: component reports Count and RegisterSpecialSkill stored Tanneds, so Tanneds is
        /// returned; if the component reports a team, that wins. With nothing registered, Count
        /// comes back.
        /// </summary>
        public ETeam SpecialSkillAvailable()
        {
            ETeam specialSkill = AvatarComponent.SpecialSkillAvailable();
            return specialSkill != ETeam.Count ? specialSkill : m_SpecialSkillRegistered;
        }

        /// <summary>
        /// Pops the top decorator only when the avatar is not in the middle of a special skill; the
        /// component returned by RemoveDecorator becomes the new behaviour.
        /// </summary>
        public void ResetSpecialSkill()
        {
            if (AvatarComponent != null && 
                !AvatarComponent.IsInSpecialSkill())
            {
                InternalBehaviourComponent = (IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>)AvatarComponent.RemoveDecorator();
            }
        }

        /// <summary>
        /// Same pop as ResetSpecialSkill but without the in-skill check, so it removes the top
        /// decorator even during a skill.
        /// </summary>
        public void ResetSpecialSkillComponent()
        {
            InternalBehaviourComponent = (IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>)AvatarComponent.RemoveDecorator();
        }

        public void RegisterSpecialSkill(ETeam specialSkill)
        {
            m_SpecialSkillRegistered = specialSkill;
        }

        /// <summary>
        /// The object must hold an EAction; it is unboxed and sent to the typed overload.
        /// </summary>
        public bool IsReadyToPrepareSpecialSkill(object skill)
        {
            return IsReadyToPrepareSpecialSkill((EAction)skill);
        }
        public bool IsReadyToPrepareSpecialSkill(EAction skill)
        {
            if (AvatarComponent != null)
            {
                return AvatarComponent.IsReadyToPrepareSpecialSkill(skill);
            }
            return false;
        }
        public void PrepareSpecialSkillAction()
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.PrepareSpecialSkillAction();
            }
        }
        public void PrepareSpecialSkillShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.PrepareSpecialSkillShoot(angleBetweenDirAndGoalCenter, gaugePercent);
            }
        }
        public void PrepareSpecialSkillPass(IAvatar passDestination, float gaugePercent, bool center)
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.PrepareSpecialSkillPass(passDestination, gaugePercent, center);
            }
        }
        public void PrepareSpecialSkillDribble(Vector3 direction)
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.PrepareSpecialSkillDribble(direction);
            }
        }
        public void PrepareSpecialSkillTackle(Vector3 direction)
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.PrepareSpecialSkillTackle(direction);
            }
        }
        public bool SpecialSkillActive()
        {
            return false;
        }
        public void SpecialSkill(Vector3 direction)
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.SpecialSkill(direction);
            }
        }

        public void SpecialSkillActionDone()
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.SpecialSkillActionDone();
            }
        }

        /// <summary>
        /// The component fills the shot direction, gauge, time and type through the ref arguments
        /// once the skill shot ends.
        /// </summary>
        public void SpecialSkillShootDone(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType)
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.SpecialSkillShootDone(ref shootDirection, ref gaugePercent, ref time, ref shootType);
            }
        }

        /// <summary>
        /// The component reports the pass result, including receiver, direction, minimum speed and
        /// whether it was a centre, through the ref arguments.
        /// </summary>
        public void SpecialSkillPassDone(ref IAvatar passDestination, ref Vector3 passDirection, ref float time, ref float gaugePercent, ref float minSpeed, ref bool center)
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.SpecialSkillPassDone(ref passDestination, ref passDirection, ref time, ref gaugePercent, ref minSpeed, ref center);
            }
        }

        public void SpecialSkillDribbleDone()
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.SpecialSkillDribbleDone();
            }
        }

        public void SpecialSkillTackleDone()
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.SpecialSkillTackleDone();
            }
        }

        #endregion

        #region Vanish
        public void Vanish()
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.Vanish();
            }
        }

        public bool IsVanished()
        {
            return false;
        }

        #endregion

        #region Stun
        /// <summary>
        /// The stun sound is a fixed name, resolved through PlayExactSound's name, team and Common
        /// fallback, and attached to this avatar.
        /// </summary>
        public void Stun()
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.Stun();
            }

            PlaySound("PinkGang_SpecialSkill_Birds",false,1f,this.transform);
        }

        public bool IsStunned()
        {
            return false;
        }

        #endregion

        #region Curtsy
        public void Curtsy()
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.Curtsy();
            }
        }

        public bool IsCurtsying()
        {
            return false;
        }

        #endregion

        #region Animation
        public void PlayAnimation(EAnimatorState animState)
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.PlayAnimation(animState);
            }
        }

        /// <summary>
        /// The clip name and layer index go straight to the component, which checks the animator on
        /// that layer.
        /// </summary>
        public bool IsPlayingAnimation(string animationClipName, int indexLayer)
        {
            if (AvatarComponent != null)
            {
                return AvatarComponent.IsPlayingAnimation(animationClipName, indexLayer);
            }
            return false;
        }
        #endregion

		#region Components
		/// <summary>
		/// Replaces the whole behaviour with a freshly built base component; any decorators stacked
		/// before are no longer referenced here.
		/// </summary>
		public void SetDefaultBehaviour<ComponentClass>(AAvatarComponentBase<ComponentClass>.Builder componentBuilder) where ComponentClass : AAvatarComponentBase<ComponentClass>
		{
            InternalBehaviourComponent = (IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>)componentBuilder.Build(this);
		}

        public void DecorateBehaviour<DecoratorClass, BuilderSubclass>(AAvatarDecoratorBase<DecoratorClass>.Builder<BuilderSubclass> decoratorBuilder) where DecoratorClass : AAvatarDecoratorBase<DecoratorClass> where BuilderSubclass : AAvatarDecoratorBase<DecoratorClass>.Builder<BuilderSubclass>
		{
            // Wraps the current component, so decorators stack: each new one is built around the
            // previous top and later popped by RemoveDecorator.
            InternalBehaviourComponent = (IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>)decoratorBuilder.Build(this.InternalBehaviourComponentTyped);
		}

		/// <summary>
		/// Runtime version of DecorateBehaviour for a builder known only by type: the type must
		/// expose a public static Instance property, which may be inherited since FlattenHierarchy
		/// is used.
		/// </summary>
		public void DecorateBehaviour(System.Type decoratorBuilderType)
		{
			if(decoratorBuilderType==null)
			{
				Logger.LogRed("Error", "Avatar Decorator Builder Type not found.");
				// Debug.Break pauses the editor at the end of the frame; this method keeps running
				// after it.
				Debug.Break();
			}
			
			PropertyInfo instancePropertyInfo = decoratorBuilderType.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
			if(instancePropertyInfo==null)
			{
				Logger.LogRed("Error", "Avatar Decorator Builder " + decoratorBuilderType.FullName + " is not a singleton.");
				Debug.Break();
			}
			
			// Reads the singleton builder through Instance, invokes its Build method with the
			// current typed component, and stores the result as the new top of the stack.
			InternalBehaviourComponent = 
                (IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>)(decoratorBuilderType.InvokeMember("Build", BindingFlags.InvokeMethod, null,
				instancePropertyInfo.GetGetMethod().Invoke(null, new object[]{}), new object[]{this.InternalBehaviourComponentTyped}));
		}
		
		#region ComponentFunctionMapping
		/// <summary>
		/// Every forwarding method reads this, so it always reflects the latest decorator pushed or
		/// popped.
		/// </summary>
		private IAvatarComponent AvatarComponent
		{
			get { return this.InternalBehaviourComponentTyped; }
		}
		#endregion
        #endregion

        #region Observation
        public void AddChangeOwnerObserver( IObjectObserver<ActorChangeOwnerEvent> observer )
        {
        }

		public void AddAvatarActionObserver(IObjectObserver<AvatarActionEvent> observer)
		{
		}
		
		public bool IsPerformingAction()
		{
			throw new System.NotImplementedException( "IsPerformingAction not in Avatar. Use AvatarDirector instead." );
		}
		#endregion

        #region Properties
        public void DebugAvatar( EAvatarCapacity debug, bool active)
        {
            if( AvatarComponent!=null )
            {
                AvatarComponent.DebugAvatar( debug, active );
            }
        }

        public void SelectPlayer(bool select)
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.SelectPlayer(select);
            }
        }

        public void SetControllerColor(Color controllerColor)
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.SetControllerColor(controllerColor);
            }
        }

        public void CollisionWithAvatar(Avatar otherAvatar)
        {
            if (AvatarComponent != null)
            {
                AvatarComponent.CollisionWithAvatar(otherAvatar);
            }
        }

        /// <summary>
        /// Random variant, attached to this avatar's Transform.
        /// </summary>
        public void GiveBallSound()
        {
            PlaySound("GiveBall", true, 1f, Transform);
        }

        public Renderer BodyRenderer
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

        /// <summary>
        /// Setting the table also creates a fresh action result observable and subscribes every
        /// team in it, so setting it again drops all earlier observers.
        /// </summary>
        public DataTable DataTable
        {
            get { return m_DataTable; }
            set 
            {
                m_DataTable = value;
                m_ActionResult = new ActionResultObservable();
                foreach (ITeam observingTeam in m_DataTable.Teams)
                {
                    AddActionResultObserver(observingTeam);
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

        /// <summary>
        /// Speed is computed by the component on each read; 0 without a component.
        /// </summary>
        public float CurrentSpeed
        {
            get 
            {
                if (AvatarComponent != null)
                {
                    return AvatarComponent.ComputeSpeed();
                }
                return 0f;
            }
        }

        /// <summary>
        /// Falls back to the avatar's own Position when no component is set.
        /// </summary>
        public Vector3 CatchPosition
        {
            get 
            {
                if (AvatarComponent != null)
                {
                    return AvatarComponent.CatchPosition;
                }
                return Position;
            }
        }

        public bool CanMarkTheFoul
        {
            get
            {
                if (AvatarComponent != null)
                {
                    return AvatarComponent.CanMarkTheFoul;
                }
                return false;
            }

            set
            {
                if (AvatarComponent != null)
                {
                    AvatarComponent.CanMarkTheFoul = value;
                }
            }
        }

        /// <summary>
        /// Writing the flag also writes it to the team, so Team must be set before control changes.
        /// </summary>
        public override bool IsControlled
        {
            get
            {
                return m_IsControlled;
            }
            set
            {
                m_IsControlled = value;
                m_Team.IsControlled = value;
            }
        }

        #region Stats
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
        /// Fixed value of 2, the same for all avatars regardless of stats.
        /// </summary>
        public float Acceleration
        {
            get { return c_Acceleration; }
		}

        public AvatarStats Stats
        {
            get { return m_Stats; }
        }
        #endregion Stats
        #endregion Properties

        //Necessary Implementation from interface (not really used here)
		#region IObjectObserver<CatchBallEvent> Members
		public void NotifyObserverAdded(Sports.Observation.IObjectObserver<global::PassToTen.Observation.CatchBallEvent> objectObserver, Sports.Observation.AObservableObject<global::PassToTen.Observation.CatchBallEvent> observableObject)
		{
		}

		public void NotifyObserverRemoved(Sports.Observation.IObjectObserver<global::PassToTen.Observation.CatchBallEvent> objectObserver, Sports.Observation.AObservableObject<global::PassToTen.Observation.CatchBallEvent> observableObject)
		{
		}

		/// <summary>
		/// Overload resolution picks the ProceedOwnerChange taking CatchBallEvent, so each
		/// observable gets the handler of its own event type.
		/// </summary>
		public void NotifyEventRegisterNeeded(Sports.Observation.AObservableObject<global::PassToTen.Observation.CatchBallEvent> observableObject)
		{
			observableObject.RegisterToEvent( this, ProceedOwnerChange );
		}

		public void NotifyEventUnregisterNeeded(Sports.Observation.AObservableObject<global::PassToTen.Observation.CatchBallEvent> observableObject)
		{
			observableObject.UnregisterFromEvent( this, ProceedOwnerChange );
		}
		
		private void ProceedOwnerChange( Sports.Observation.AObservableObject<CatchBallEvent> owner, CatchBallEvent evt )
		{

		}
		#endregion
		
		
		#region IObjectObserver<ActorChangeOwnerEvent> Members
		public void NotifyObserverAdded(Sports.Observation.IObjectObserver<global::PassToTen.Observation.ActorChangeOwnerEvent> objectObserver, Sports.Observation.AObservableObject<global::PassToTen.Observation.ActorChangeOwnerEvent> observableObject)
		{
		}

		public void NotifyObserverRemoved(Sports.Observation.IObjectObserver<global::PassToTen.Observation.ActorChangeOwnerEvent> objectObserver, Sports.Observation.AObservableObject<global::PassToTen.Observation.ActorChangeOwnerEvent> observableObject)
		{
		}

		/// <summary>
		/// Here the ActorChangeOwnerEvent overload of ProceedOwnerChange is chosen.
		/// </summary>
		public void NotifyEventRegisterNeeded(Sports.Observation.AObservableObject<global::PassToTen.Observation.ActorChangeOwnerEvent> observableObject)
		{
			observableObject.RegisterToEvent( this, ProceedOwnerChange );
		}

		public void NotifyEventUnregisterNeeded(Sports.Observation.AObservableObject<global::PassToTen.Observation.ActorChangeOwnerEvent> observableObject)
		{
			observableObject.UnregisterFromEvent( this, ProceedOwnerChange );
		}
		
		private void ProceedOwnerChange( Sports.Observation.AObservableObject<ActorChangeOwnerEvent> owner, ActorChangeOwnerEvent evt )
		{
		}
		#endregion

		/// <summary>
		/// Explicit implementation that exposes the base Visible value read-only through IAvatar.
		/// </summary>
		bool IAvatar.Visible { get { return base.Visible; } }
	}
}
