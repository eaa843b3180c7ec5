/*
 * Drives one foosball-player figure: it turns game requests into integer parameters on layer 0 of
 * the Mecanimator, runs its own FiniteStateMachine, and turns the figure by rotating its transform
 * or its spine, head and clavicle bones. Update ticks the state machine and a |sin| gauge, and
 * WalkOnce feeds that gauge into the walk blend. LateUpdate then applies the stored look
 * directions after animation has posed the bones. GoBehindCaptain starts a coroutine that plays a
 * dribble or special move, walks the waypoints with root motion and then hands control back to
 * InGame. Awake must run first, because it fetches the animator, adds the FootLocker, finds the
 * bones and creates the state machine that the other members use.
 */
using UnityEngine;

using JalbeVio;
using JalbeVio.Anim;
using JalbeVio.FSM;
using JalbeVio.Sound;
using JalbeVio.Pause;

using PanYQueso.Game;
using MelvoNia;
using MelvoNia.Constants;

using System;
using System.Collections;

using ETeam = MelvoNia.Constants.Game.ETeam;
using EAvatarId = MelvoNia.Constants.Game.EAvatarId;

namespace PanYQueso.Avatar
{
    public class Avatar : JalbeVio.IxteFen, IPausable
    {
        /// <summary>
        /// Values are written as integers to the animator's AnimatorState parameter, so the
        /// explicit numbers must match the controller's transitions. 15 and 18 are skipped, and
        /// Selected1 to Selected3 are 19 to 21, which State_Choose reaches as Selected1 plus 0 to
        /// 2.
        /// </summary>
        public enum EAnimatorState
        {
            Idle = 0,
            IdleLeft,
            WalkLongRight,
            IdleRight,
            WalkLongLeft,
            IdleChoiceStart,
            IdleChoice,
            BigLaugh,
            Drop,
            Sad,
            Happy,            
            Run,
            Dribble,
            Special,            
            TakeMe,
            FallBackSad = 16,
            TiredSad,            
            Selected1 = 19,
            Selected2,
            Selected3,
            Count,
        };

        /// <summary>
        /// Written to the AnimatorSubState parameter. Each group sits between Begin and End
        /// markers, and DoSomeSpecialAction draws only the values strictly between them: dribbles 1
        /// to 5 and specials 12 to 15. None (-1) clears the sub-state.
        /// </summary>
        public enum  EAnimatorSubState
        {            
            None = - 1,
            DribbleBegin = 0,
            DribbleTanneds,
            DribbleEasternIceCubes,
            DribbleGranates,
            DribbleIntentionalFoolers,
            DribblePinkGang,
            DribbleEnd,
            SpecialBegin  = 11,
            SpecialRunBackward,
            SpecialBicycle,
            SpecialCartwheelShoot,
            SpecialTicTac,
            SpecialEnd,
            TakeMeBegin = 30,
            TakeHimLeft,
            TakeHimRight,
            TakeMeShrug,
            TakeMeJump,
            TakeMeChoose1,
            TakeMeChoose2,
            TakeMeYes,
            TakeMeEnd,            
            Count,
        }

        /// <summary>
        /// Set to true only by OnSelectAvatar within this class.
        /// </summary>
        public bool APressed
        {
            get { return m_APressed;}
        }

        public bool IsControlled
        {
            get { return m_IsControlled; }
            set { m_IsControlled = value; }
        }

        public bool HasMoved
        {
            get { return m_HasMoved; }
        }
        
        public EAnimatorState AnimatorState
        {
            get { return m_CurrentAnimatorState; }
        }

        public ETeam Team
        {
            get { return m_TeamEnum; }
            set { m_TeamEnum = value; }
        }

        public EAvatarId AvatarId
        {
            get { return m_AvatarId; }
            set { m_AvatarId = value; }
        }

        public FootLocker FootLocker
        {
            get { return m_FootLocker; }
        }

        public bool AllowLookTarget
        {
            get { return m_AllowLookTarget; }
            set { m_AllowLookTarget = value; }
        }

        /// <summary>
        /// Current gauge value in 0..1. Update recomputes it every frame unless LockGauge is set,
        /// and WalkOnce may lower it to match the feet.
        /// </summary>
        public float GaugeProgress
        {
            get { return m_GaugeProgress; }
        }

        /// <summary>
        /// While true, Update leaves both the gauge and its phase untouched, so GaugeProgress holds
        /// its last value.
        /// </summary>
        public bool LockGauge
        {
            get { return m_LockGauge; }
            set { m_LockGauge = value; }
        }

        /// <summary>
        /// Stride length treated as a full gauge; WalkOnce compares this times the gauge against
        /// the measured gap between the feet.
        /// </summary>
        private const float c_DistanceMaxBetweenFeet = 0.46f;

        private Mecanimator m_Animator;
        private FiniteStateMachine m_FSM;

        private FootLocker m_FootLocker;

        private EAnimatorState m_CurrentAnimatorState = EAnimatorState.Idle;
        private EAnimatorSubState m_CurrentAnimatorSubState = EAnimatorSubState.None;

        private HumanControllerFader m_HumanControllerFader;        

        private ETeam m_TeamEnum = ETeam.Stripped;

        private EAvatarId m_AvatarId = EAvatarId.Count;

        private bool m_IsControlled = false;

        //gauge walking
        private float m_GaugeProgress = 0f;        
        /// <summary>
        /// Phase advance in degrees per second. Because |sin| repeats every 180 degrees, the gauge
        /// goes from 0 to 1 and back in 0.9 s.
        /// </summary>
        private float m_GaugeSpeed = 200f;
        /// <summary>
        /// Gauge phase in degrees, kept in [0, 360) by Update.
        /// </summary>
        private float m_SinValue = 0f;
        private bool  m_LockGauge = false;

        private bool m_HasMoved = false;

        //look
        private Transform m_Body;
        private Transform m_Head;
        private Transform m_RightClavicle;

        /// <summary>
        /// Eased and requested look directions for LookTarget, which moves the first toward the
        /// second.
        /// </summary>
        private Vector3 m_CurrentLook = Vector3.zero;
        private Vector3 m_Look = Vector3.zero;

        /// <summary>
        /// The same pair for LookAvatar, which turns the whole transform rather than bones.
        /// </summary>
        private Vector3 m_CurrentLookAvatar = Vector3.zero;
        private Vector3 m_LookAvatar = Vector3.zero;

        /// <summary>
        /// LookTarget runs only when both this and m_AllowBodyOrient are true; OrientBody sets the
        /// second flag and callers set this one.
        /// </summary>
        private bool m_AllowLookTarget = false;
        private bool m_AllowBodyOrient = false;
        /// <summary>
        /// Set by SmoothedOrient; once true, LookAvatar runs every LateUpdate.
        /// </summary>
        private bool m_AllowSmoothedOrient = false;

        private bool m_APressed = false;

        /// <summary>
        /// Animator parameter hashes. The -1 initialisers are replaced in the constructor, which is
        /// the only place a readonly field can still be assigned after its declaration.
        /// </summary>
        private readonly int c_Animator_StateVar = -1;
        private readonly int c_Animator_BlendValue = -1;
        private readonly int c_Animator_SubStateVar = -1;

        public Avatar() : base()
        {
            c_Animator_StateVar = Mecanimator.StringToHash("AnimatorState");
            c_Animator_BlendValue = Mecanimator.StringToHash("BlendValue");
            c_Animator_SubStateVar = Mecanimator.StringToHash("AnimatorSubState");
        }

        ~Avatar()
        {

        }

        public void EnableFootLocker(bool enabled)
        {
            m_FootLocker.enabled = enabled;            
        }

        /// <summary>
        /// Records the press and drops any sub-state, which writes -1 to the animator.
        /// </summary>
        public void OnSelectAvatar()
        {
            m_APressed = true;            
            SetAnimatorSubState(EAnimatorSubState.None);
        }

        public void SetControllerColor(Color color)
        {
            m_HumanControllerFader.SetColor(color);
        }

        public void ClearStates()
        {

        }

        /// <summary>
        /// Writes the parameter only when the value changes, so asking for the current state again
        /// logs and sends nothing.
        /// </summary>
        public void SetAnimatorState(EAnimatorState state)
        {
            if (m_CurrentAnimatorState != state)
            {
                m_CurrentAnimatorState = state;
                Logger.Log("PanYQueso", m_TeamEnum + " " + m_AvatarId +  " State:" + m_CurrentAnimatorState + " toInt:" + (int)m_CurrentAnimatorState);
                m_Animator.SetInteger(c_Animator_StateVar, (int)m_CurrentAnimatorState);
            }
        }

        /// <summary>
        /// Follows the same change-only rule as SetAnimatorState, but for the AnimatorSubState
        /// parameter.
        /// </summary>
        public void SetAnimatorSubState(EAnimatorSubState subState)
        {
            if (m_CurrentAnimatorSubState != subState)
            {
                m_CurrentAnimatorSubState = subState;
                Logger.Log("PanYQueso", m_TeamEnum + " " + m_AvatarId + " subState:" + m_CurrentAnimatorSubState + " toInt:" + (int)m_CurrentAnimatorSubState);
                m_Animator.SetInteger(c_Animator_SubStateVar, (int)m_CurrentAnimatorSubState);
            }
        }

        /// <summary>
        /// True while layer 0 is not blending between states; State_Choose waits for this before
        /// starting the walk.
        /// </summary>
        public bool CanTransit()
        {
            return !m_Animator.IsInTransition(0);
        }

        /// <summary>
        /// Checks tags on the current layer-0 state rather than the stored AnimatorState value, so
        /// the answer follows what the controller is actually playing.
        /// </summary>
        public bool CanTransitToIdle()
        {
            AnimatorStateInfo animState = m_Animator.GetCurrentAnimatorStateInfo(0);

            if (animState.IsTag("IdleLeft") ||
                animState.IsTag("IdleRight") ||
                animState.IsTag("Run") ||                
                animState.IsTag("Take") ||
                animState.IsTag("Drop"))
                return true;            

            return false;
        }

        /// <summary>
        /// The machine changes only when a different state object is passed; WalkOnce and the
        /// states build a new object for every call.
        /// </summary>
        public void SetState(FSMState state)
        {
            if (m_FSM.CurrentState != state)
                m_FSM.ChangeState(state);
        }

        public void SetBlendValue(float value)
        {
            m_Animator.SetFloat(c_Animator_BlendValue, value);
        }

        /// <summary>
        /// Does nothing when no HumanControllerFader was found. Selecting resets the gauge phase to
        /// 0, so the gauge restarts from empty; HasMoved is cleared either way.
        /// </summary>
        public void SelectPlayer(bool select)
        {
            if (m_HumanControllerFader != null)
            {
                m_HasMoved = false;
                m_HumanControllerFader.Activate(select);                
                if (select)
                    m_SinValue = 0f;       
            }
        }

        /// <summary>
        /// Behaves like the single-argument form, then applies the colour through
        /// SetControllerColor.
        /// </summary>
        public void SelectPlayer(bool select, Color color)
        {
            if (m_HumanControllerFader != null)
            {
                m_HasMoved = false;
                m_HumanControllerFader.Activate(select);
                if (select)
                    m_SinValue = 0f;

                SetControllerColor(color);
            }
        }

        /// <summary>
        /// Handles one step, and the gauge may only be lowered, to the fraction of a full stride
        /// the feet are actually apart. Example: a gauge of 0.8 gives 0.46 × 0.8 = 0.368. With the
        /// feet 0.3 apart that is larger, so the gauge becomes 0.3 / 0.46 ≈ 0.65; with the feet 0.4
        /// apart it stays 0.8.
        /// </summary>
        public void WalkOnce(float currentDistanceBetweenFeet, InGame inGame)
        {            
            m_HasMoved = true;

            if (c_DistanceMaxBetweenFeet * m_GaugeProgress > currentDistanceBetweenFeet)
            {
                m_GaugeProgress = currentDistanceBetweenFeet / c_DistanceMaxBetweenFeet;
            }

            // Root motion lets the walk clip move the avatar, and the blend parameter takes the
            // gauge value.
            m_Animator.ApplyRootMotion = true;
            SetBlendValue(m_GaugeProgress);

            SoundManager.Instance.Play("Common_RunWithBall_1", SoundConfig.EAudioGroup.AmbientFX, PauseManager.ELayer.Game);

            // Steps alternate: from IdleLeft the next step is the right walk, and from any other
            // state it is the left walk.
            if (m_CurrentAnimatorState == EAnimatorState.IdleLeft)
            {
                SetState(new State_WalkLongRight(this, inGame));
            }
            else
            {
                SetState(new State_WalkLongLeft(this, inGame));
            }
        }

        /// <summary>
        /// Stores the direction only. The bones turn gradually in LateUpdate, and only if
        /// AllowLookTarget is also true.
        /// </summary>
        public void OrientBody(Avatar target)
        {
            m_Look = target.transform.position - this.transform.position;
            m_AllowBodyOrient = true;
        }

        /// <summary>
        /// Snaps the whole transform to the target at once and also records the direction for
        /// LookTarget.
        /// </summary>
        public void Orient(Avatar target)
        {
            transform.LookAt(target.transform.position);
            m_Look = target.transform.position - this.transform.position;
        }

        public void Orient(Vector3 target)
        {
            transform.LookAt(target);
        }

        /// <summary>
        /// Stores the direction to turn toward; LookAvatar then eases the transform there each
        /// LateUpdate.
        /// </summary>
        public void SmoothedOrient(Vector3 target)
        {
            m_LookAvatar = target - this.transform.position;
            m_AllowSmoothedOrient = true;
        }

        /// <summary>
        /// Eases m_CurrentLookAvatar toward the request with factor 2π·Δt, about 0.105 at 60 fps.
        /// It then yaws the transform by the eased vector's angle from forward, capped at 90
        /// degrees and positive when the vector points to the right. A request more than 100
        /// degrees from forward is replaced by world forward.
        /// </summary>
        protected void LookAvatar()
        {
            if (Vector3.Angle(m_LookAvatar, this.transform.forward) > 100f)
            {
                m_LookAvatar = Vector3.forward;
            }

            m_CurrentLookAvatar = Vector3.Slerp(m_CurrentLookAvatar, m_LookAvatar, Mathf.PI * Time.deltaTime * 2f);

            float angle = Mathf.Clamp(Vector3.Angle(m_CurrentLookAvatar, this.transform.forward), 0, 90);

            angle *= Mathf.Sign(Vector3.Dot(m_CurrentLookAvatar, this.transform.right));

            // The yaw is added on top of the current rotation every frame, about the world Y axis
            // because the Euler term is on the left.
            this.transform.rotation = Quaternion.Euler(new Vector3(0, angle, 0)) * transform.rotation;
                                
        }

        /// <summary>
        /// Uses the same easing as LookAvatar at half the rate (π·Δt) with a 60-degree cap, but a
        /// request more than 100 degrees off falls back to the avatar's own forward. Because it
        /// runs in LateUpdate, after animation, it adds to the animated pose.
        /// </summary>
        protected void LookTarget()
        {
            if (Vector3.Angle(m_Look, this.transform.forward) > 100f)
            {
                m_Look = this.transform.forward;
            }

            m_CurrentLook = Vector3.Slerp(m_CurrentLook, m_Look, Mathf.PI * Time.deltaTime);

            float angle = Mathf.Clamp(Vector3.Angle(m_CurrentLook, this.transform.forward), 0, 60);

            angle *= Mathf.Sign(Vector3.Dot(m_CurrentLook, this.transform.right));

            // http://unity3d.com/support/documentation/ScriptReference/Quaternion.Euler.html            
            m_Body.rotation = Quaternion.Euler(new Vector3(0, angle / 2, 0)) * m_Body.rotation;
            m_Head.rotation = Quaternion.Euler(new Vector3(0, angle / 2, 0)) * m_Head.rotation;
            m_RightClavicle.rotation = Quaternion.Euler(new Vector3(0, angle / 2, 0)) * m_RightClavicle.rotation;
        }

        /// <summary>
        /// Passing no captain makes the coroutine play a dribble or special move and end with team
        /// placement.
        /// </summary>
        public void GoBehindCaptain(Vector3[] waypoints, InGame inGame)
        {
            GoBehindCaptain(waypoints, inGame, null);
        }

        public void GoBehindCaptain(Vector3[] waypoints, InGame inGame, Avatar captain)
        {
            CoroutineManager.Instance.StartCoroutine(coGoBehindCaptain(waypoints, inGame, captain), this);
        }
        
        protected override void Awake()
        {
            base.Awake();
                        
            // Registers on the Game pause layer so that PauseManager drives Pause and Resume
            // below.
            Register(PauseManager.ELayer.Game);

            //Animator stuff                
            m_Animator = gameObject.GetComponent<Mecanimator>();            
            if (m_Animator.IsValid("Mecanimator"))
            {
                // Root motion starts off; WalkOnce and coGoBehindCaptain turn it on when the clip
                // should move the avatar.
                m_Animator.ApplyRootMotion = false;                
            }

            //Footlocker
            m_FootLocker = gameObject.AddComponent<FootLocker>();
            m_FootLocker.SetFoot(EFoot.Left, Finder.FindTransformC(this.transform, "L Toe"));
            m_FootLocker.SetFoot(EFoot.Right, Finder.FindTransformC(this.transform, "R Toe"));

            // controller fader
            m_HumanControllerFader = gameObject.GetComponentInChildren<HumanControllerFader>();            
            m_HumanControllerFader.IsValid("HumanControllerFader");
                                    
            // Animator starts attitude
            m_Animator.animator.ForceStateNormalizedTime(UnityEngine.Random.Range(0f, 1f));                                    
            
            this.m_Body = Finder.FindTransform(this.transform, "BipedMan Spine1");            
            m_Body.IsValid("BipedMan Spine1");
            
            this.m_Head = Finder.FindTransform(this.transform, "BipedMan Head");            
            m_Head.IsValid("BipedMan Head");

            this.m_RightClavicle = Finder.FindTransform(this.transform, "BipedMan R Clavicle");            
            m_RightClavicle.IsValid("BipedMan R Clavicle");

            // Look state is reset so that bone turning stays off until OrientBody and
            // AllowLookTarget enable it.
            this.m_Look = transform.forward;
            this.m_CurrentLook = Vector3.zero;
            this.m_AllowLookTarget = false;

            // Created last. Update ticks it, so no state runs until SetState is called.
            m_FSM = new FiniteStateMachine();    
        }

        protected override void Start()
        {
            base.Start();            
        }

        protected override void Update()
        {
            base.Update();            

            // The state machine runs before the gauge advances, so a state that reads
            // GaugeProgress in its Update sees last frame's value.
            m_FSM.Update();
			                       
            // Seno
            if (!m_LockGauge)
            {
                // Example: at 60 fps the phase grows by about 3.33 degrees per frame. At a phase
                // of 90 the gauge is 1, and at 180 it is back to 0.
                m_SinValue += (Time.deltaTime * m_GaugeSpeed);

                // Subtracting 360 instead of resetting keeps the overshoot, so the phase stays
                // continuous.
                if (m_SinValue >= 360f) m_SinValue -= 360f;

                m_GaugeProgress = Mathf.Abs(Mathf.Sin(m_SinValue * Mathf.Deg2Rad));
            }
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
			
            if (m_AllowLookTarget && m_AllowBodyOrient)
            {                
                LookTarget();                
            }

            if (m_AllowSmoothedOrient)
            {
                LookAvatar();
            }
        }

        /// <summary>
        /// Plays the move's effect sound. Several moves share one sound, and sub-states not listed
        /// play nothing.
        /// </summary>
        protected void playSubStateSound(EAnimatorSubState subState)
        {
            string sound = string.Empty;
            switch (subState)
            {
                case EAnimatorSubState.SpecialBicycle:
                    sound = "Tanneds_Dribble_Effect_1";
                break;
                case EAnimatorSubState.SpecialCartwheelShoot:
                    sound = "Tanneds_Dribble_Effect_1";
                break;
                case EAnimatorSubState.DribblePinkGang:
                    sound = "PinkGang_Dribble_Effect_1";
                    break;
                case EAnimatorSubState.DribbleTanneds:                    
                    sound = "Tanneds_Dribble_Effect_1";
                break;
                case EAnimatorSubState.DribbleIntentionalFoolers:
                    sound = "IntentionalFoolers_Dribble_Effect_1";
                break;
                case EAnimatorSubState.DribbleGranates:
                    sound = "Granates_Dribble_Effect_1";
                break;
                case EAnimatorSubState.DribbleEasternIceCubes:
                    sound = "EasternIceCubes_Dribble_Effect_1";
                break;
                default:            
                break;                                        
            }

            if (!string.IsNullOrEmpty(sound))
                SoundManager.Instance.Play(sound, SoundConfig.EAudioGroup.AmbientFX, PauseManager.ELayer.Game);
        
        }

        /// <summary>
        /// Acts only when no captain is given; otherwise the routine ends at once. It picks a
        /// dribble or special sub-animation, sets it, waits, plays its sound, and requests the
        /// matching Dribble or Special state. It then polls every frame until layer 0 shows that
        /// tag, at which point it requests Run.
        /// </summary>
        private IEnumerator DoSomeSpecialAction(Avatar captain, Vector3 targetPos)
        {
            Logger.Log("PanYQueso", m_TeamEnum + " " + m_AvatarId + " DoSomeSpecialAction:" + captain);
            bool end = false;
            if (captain == null)
            {                
                bool freeDribble = DebugComponent_PanYQueso.FreeDribbleAvatar;
                // A draw of 0 chooses a dribble, which is 1 in 2 with free dribble and 1 in 4
                // otherwise; any other draw chooses a special.
                int modulator = freeDribble ? 2 : 4;
                int randMod = UnityEngine.Random.Range(0, modulator);
                int rand = 0;
                if (randMod == 0)
                {
                    // Integer Random.Range excludes its upper bound, so this yields 1 to 5, the
                    // team dribbles between the markers.
                    rand = UnityEngine.Random.Range( (int)EAnimatorSubState.DribbleBegin + 1,
                                                        (int)EAnimatorSubState.DribbleEnd);                                    
                }
                else
                {
                    // Yields 12 to 15, the specials between the markers.
                    rand = UnityEngine.Random.Range(   (int)EAnimatorSubState.SpecialBegin + 1,
                                                        (int)EAnimatorSubState.SpecialEnd );                                    
                }

                EAnimatorSubState subStateToApply = (EAnimatorSubState)rand;                

                // The tag comes from the enum name. It later serves both as the animator tag to
                // wait for and as the EAnimatorState name to parse.
                string actionTag = subStateToApply.ToString().Contains("Special") ? "Special" : "Dribble";
                // Without free dribble, a dribble is replaced by the avatar's own team dribble.
                // Teams with no dribble of their own get a random special instead.
                if (actionTag == "Dribble" && !freeDribble)
                {
                    switch (m_TeamEnum)
                    {
                        case ETeam.Tanneds:                                                            
                            subStateToApply = EAnimatorSubState.DribbleTanneds;
                        break;
                        case ETeam.EasternIceCubes:                                                      
                            subStateToApply = EAnimatorSubState.DribbleEasternIceCubes;
                        break;
                        case ETeam.Granates:                                                            
                            subStateToApply = EAnimatorSubState.DribbleGranates;
                        break;
                        case ETeam.IntentionalFoolers:                                                           
                            subStateToApply = EAnimatorSubState.DribbleIntentionalFoolers;
                        break;
                        case ETeam.PinkGang:
                            subStateToApply = EAnimatorSubState.DribblePinkGang;
                        break;
                        default:
                            // Yields 12 to 15, the same specials as the other branch.
                            rand = UnityEngine.Random.Range(12, 16);
                            subStateToApply = (EAnimatorSubState)rand;
                            actionTag = "Special";
                            break;                                                                                                                                                    
                    }                    
                }
                                
                // A debug choice overrides everything above unless it is None or Count.
                if (DebugComponent_PanYQueso.AnimToPlay != Avatar.EAnimatorSubState.Count &&
                    DebugComponent_PanYQueso.AnimToPlay != Avatar.EAnimatorSubState.None)
                {
                    subStateToApply = DebugComponent_PanYQueso.AnimToPlay;
                    actionTag = subStateToApply.ToString().Contains("Special") ? "Special" : "Dribble";
                }

                SetAnimatorSubState(subStateToApply);

                // The PinkGang dribble waits 0.4 s before its sound, and every other move waits
                // 0.2 s.
                float waitTime = subStateToApply == EAnimatorSubState.DribblePinkGang ? 0.4f : 0.2f;

                yield return new WaitForSeconds(waitTime);

                playSubStateSound(subStateToApply);

                EAnimatorState stateToApply = EAnimatorState.Idle;
                // Both possible tags name EAnimatorState members (Dribble = 12, Special = 13).
                // Idle is kept, and an error logged, only when the name cannot be parsed.
                if (Enum.IsDefined(typeof(EAnimatorState), actionTag))
                {
                    stateToApply = (EAnimatorState)Enum.Parse(typeof(EAnimatorState), actionTag);
                }
				else
				{
					Logger.Log ("Error", "actionTag:" + actionTag + " is not define in EAnimatorState");
				}


                SetAnimatorState(stateToApply);
                Logger.Log("PanYQueso", m_TeamEnum + " " + m_AvatarId + " subStateToApply:" + subStateToApply + " stateToApply:" + stateToApply);

                while(!end)
                {
                    // Run is written only after layer 0 has entered the move's tagged state, so
                    // the move's parameter is not replaced before the move has begun; PinkGang
                    // avatars also slow to 0.75 speed.
                    if (m_Animator.GetCurrentAnimatorStateInfo(0).IsTag(actionTag))
                    {                                                   
                        SetAnimatorState(EAnimatorState.Run);

                        if (m_TeamEnum ==  ETeam.PinkGang)
                        {
                            m_Animator.AnimSpeed = 0.75f;
                        }                        
                        end = true;
                    }
                    yield return new WaitForEndOfFrame();                    
                }
            }
        }

        /// <summary>
        /// Precondition: waypoints needs at least one entry, since waypoints[0] is read before any
        /// check. The routine turns toward the first waypoint for 0.35 s, waits for
        /// DoSomeSpecialAction to finish, then steers from waypoint to waypoint while root motion
        /// moves it. Finally it either hands over to team placement or idles facing the captain and
        /// passes the turn.
        /// </summary>
        private IEnumerator coGoBehindCaptain(Vector3[] waypoints, InGame inGame, Avatar captain)
        {
            Logger.Log("PanYQueso", m_TeamEnum + " " + m_AvatarId + " coGoBehindCaptain:" + captain);
            bool end = false;
                        
            float radiusToSmooth = 1f;

            int currentWp = 0;

            bool moving = false;

            m_Animator.ApplyRootMotion = true;

            // Deselecting first clears HasMoved and deactivates the controller fader.
            SelectPlayer(false);

            SetAnimatorState(EAnimatorState.Run);

             if (m_TeamEnum ==  ETeam.PinkGang)
             {
                 m_Animator.AnimSpeed = 0.75f;
             }

            SetAnimatorSubState(EAnimatorSubState.None);

            float timer = 0f;
            float timeToWaitBeforeSpecial = 0.35f;
            // Sums smoothDeltaTime, so the wait lasts about 0.35 s of smoothed frame time, roughly
            // 21 frames at 60 fps.
            while (timer < timeToWaitBeforeSpecial)
            {
                timer += Time.smoothDeltaTime;                
                SmoothedOrient(waypoints[currentWp]);
                yield return new WaitForEndOfFrame();
            }

            // Yielding the started coroutine makes this routine resume only after the special
            // action has finished.
            yield return CoroutineManager.Instance.StartCoroutine(DoSomeSpecialAction(captain, waypoints[currentWp]));

            end = false;
            while (!end)
            {
                Vector3 target = waypoints[currentWp];
                // A waypoint counts as reached within 1 unit. The moving flag stops advances on
                // two frames in a row: after an advance, the next frame takes the else branch and
                // clears it, so the index grows by at most one every other frame.
                if (Vector3.Distance(transform.position, target) < radiusToSmooth && !moving)
                {                    
                    currentWp += 1;
                    moving = true;
                    // Moving past the last waypoint ends the loop, and the index check below then
                    // stops steering.
                    if (currentWp >= waypoints.Length)
                    {
                        end = true;
                    }
                }
                else
                {
                    moving = false;
                }

                if (currentWp < waypoints.Length)
                {
                    SmoothedOrient(target);
                }
                
                yield return new WaitForEndOfFrame();
            }
            
            // Without a captain, InGame takes over to place the team.
            if( captain == null )
            {
                //coaches animation
                //return to the inGame to process the pushed characters
                if (inGame != null)
                {
                    inGame.GoBehindCaptainAndPrepareForTeamPlacement();
                }
            }
            else
            {
                SmoothedOrient(captain.transform.position);

                SetAnimatorState(EAnimatorState.Idle);
                
                if (inGame != null)
                {                
                    // Against an AI opponent the turn is marked ready right away; otherwise the
                    // loop waits for something else to set NextTurnReady.
                    if (inGame.IsOpponentAI())
                    {
                        inGame.NextTurnReady = true;                    
                    }

                    // espero hasta que haya terminado la última entrada de éste captain
                    while (!inGame.NextTurnReady)
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    inGame.CurrentPlayer.IsSelectorActive = true;

                    // The event is shown only while the current side has fewer than four avatars
                    // in its team and no AI is playing.
                    if (inGame.Datatable.AvatarsInTeams[inGame.CurrentSide] < 4)
                    {
                        if (!inGame.IsAIPlaying())
                        {
                            inGame.ShowEvent();
                        }
                    }

                    inGame.GetNextSideController();
                }
            }

            yield return new WaitForEndOfFrame();
        }

        #region IPausable implementation

        public void Register(object layer)
        {
            PauseManager.Instance.RegisterObject(this, layer);
        }

        public void Unregister()
        {
            PauseManager.Instance.UnregisterObject(this);
        }

        /// <summary>
        /// Saves the animator speed and freezes it; the returned array is what Resume expects.
        /// </summary>
        public object[] Pause(object layer)
        {
            object[] param = new object[1];
            param[0] = m_Animator.AnimSpeed;
            m_Animator.AnimSpeed = 0f;

            return param;
        }

        /// <summary>
        /// Restores the speed saved by Pause; a null array leaves the speed unchanged.
        /// </summary>
        public void Resume(object[] param, object layer)
        {
            if (param == null)
                return;
            m_Animator.AnimSpeed = (float)param[0];
        }
        #endregion
    }
}
