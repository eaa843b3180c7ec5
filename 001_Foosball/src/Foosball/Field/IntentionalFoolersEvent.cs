/*
 * Runs a field event in which a target system wanders over the foosball field, locks onto nearby
 * field players, lifts the ones it catches up a tube, carries them off, keeps them away for a
 * while and brings them back. StartEvent chooses a target and sets the first state, and
 * UpdateEvent, called each frame, dispatches on m_TubeState to one private method per state. Each
 * state method advances shared timers and switches to the next state. The states share m_Timer and
 * the move, pulse and blink fields, so each transition resets what the next state reads. KillEvent
 * jumps into a wind-down path that returns captured avatars.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Foosball.Field
{
    /// <summary>
    /// Relies on inherited members such as m_DataTable, the config, asset and sound managers, and
    /// m_FieldLimitX/m_FieldLimitZ, whose x and y components are used here as the lower and upper
    /// bounds of the playable area.
    /// </summary>
    public class IntentionalFoolersEvent : FieldEventBase
    {

        /// <summary>
        /// Phases of one run in the order UpdateEvent normally walks them; None is idle, and every
        /// path returns to None through Disappearing. When nothing was caught, Preparing branches
        /// straight to Disappearing and skips the carry-off states from Sucking to PuttingDown.
        /// </summary>
        private enum EState
        {
            None = 0,
            Appear,
            Coming,
            Seeking,
            FoundTarget,
            GettingOnTarget,
            Locking,
            Preparing,
            Sucking,
            Elevating,
            Going,
            Waiting,
            ComingBack,
            Lowering,
            PuttingDown,
            Disappearing,
            Count
        }

        // Values from config
        private float m_TimeBeforeLockMin = 10;
        private float m_TimeBeforeLockMax = 15;
        /// <summary>
        /// Duration of the Locking state, over which the tube drops from local height 3 to 0.1.
        /// </summary>
        private float m_TimeBeforeBlocked = 1;
        /// <summary>
        /// Seconds that captured avatars stay off the field in the Waiting state before the system
        /// comes back.
        /// </summary>
        private float m_TimeAvatarDisabled = 10;
        /// <summary>
        /// Bounds in seconds for the random delay returned by GetTimeToWait; overwritten by
        /// MinTimeIntervalIF and MaxTimeIntervalIF when the config file loads.
        /// </summary>
        private float m_MinPopTime = 30;
        private float m_MaxPopTime = 50;
        /// <summary>
        /// From here on the durations are not read from the config in Initialize, so these literals
        /// are the values in use.
        /// </summary>
        private float m_TimeToCome = 3;
        private float m_TimeToGo = 1.5f;
        private float m_TimeBeforeGettingOnTarget = 1.5f; // Seeking time once the target is found.
        private float m_TimeToPrepare = 2;
        private float m_TimeToSuckUp = 0.5f;
        private float m_TimeToGetOut = 3;
        private float m_TimeToPutDown = 3;

        // Target Parameters
        private Vector3 m_LastPos = Vector3.zero;
        /// <summary>
        /// Start and end of the current straight segment; the movement states lerp from m_LastPos
        /// to m_NextPos, and several other states reuse m_LastPos as the start point of their own
        /// lerp or shake.
        /// </summary>
        private Vector3 m_NextPos = Vector3.zero;
        private Vector3 m_MoveLastDir = Vector3.zero;
        /// <summary>
        /// Axis the current series of moves is biased toward; GetNextPoint gives long steps along
        /// or across it and short steps against it.
        /// </summary>
        private Vector3 m_ChosenDir = Vector3.zero;
        private bool m_Moving = false;
        /// <summary>
        /// True during the pause of m_MicroBreakTime seconds between two segments of a series.
        /// </summary>
        private bool m_MicroBreak = false;
        private float m_MicroBreakTime = 0.1f;
        private float m_MoveTimer = 0;
        private float m_MoveTime = 0;
        /// <summary>
        /// World units per second; segment durations are distance divided by this, e.g. a 5 unit
        /// step takes 0.25 s.
        /// </summary>
        private float m_MoveSpeed = 20;
        /// <summary>
        /// Pause in Seeking between two series of moves, set to 0.75 s when seeking starts.
        /// </summary>
        private float m_WaitTime = 0;
        private float m_MaxDist = 5;
        private int m_MoveCount = 0;
        private int m_BreakCount = 0;
        /// <summary>
        /// Bounds for the number of move series in Seeking; the integer Random.Range excludes its
        /// upper bound, so 3 or 4 is drawn.
        /// </summary>
        private int m_MinNumberOfBreak = 3;
        private int m_MaxNumberOfBreak = 5;
        private int m_NumberOfBreak = 0;
        /// <summary>
        /// Bounds for moves per Seeking series; the integer Random.Range yields 3 to 6. Going and
        /// ComingBack set m_NumberOfMove directly instead.
        /// </summary>
        private int m_MinNumberOfMove = 3;
        private int m_MaxNumberOfMove = 7;
        private int m_NumberOfMove = 0;
        /// <summary>
        /// Set by Locking when at least one avatar was caught; it decides between carrying off and
        /// plain disappearance, and whether KillEvent must reset avatars.
        /// </summary>
        private bool m_SuckItUp = false;
        private bool m_AvatarStateChanged = false;
        /// <summary>
        /// Shared by Coming, Elevating and Disappearing to time the tube's vertical slides over
        /// m_LoweringTime; each of these starts from a zero set before it.
        /// </summary>
        private float m_LoweringTimer = 0;
        private float m_LoweringTime = 1;
        private int m_BlinkCount = 0;
        private float m_BlinkTimer = 0;
        private float m_BlinkTime = 0.2f;
        private bool m_Blink = false;
        /// <summary>
        /// Toggles every blink period, and a blink step only changes a renderer when it is already
        /// true, so renderers change once every 2 × 0.2 = 0.4 s.
        /// </summary>
        private bool m_NextRing = false;
        /// <summary>
        /// Number of renderer steps in a blink sequence; Appear sets 3 (ring, center, seeking text)
        /// and PuttingDown sets 2 (center, ring).
        /// </summary>
        private int m_NumberOfBlink = 3;
        /// <summary>
        /// Pulse state persists across states, so the center's shrinking and growing carries on
        /// smoothly from one phase to the next.
        /// </summary>
        private float m_PulseTimer = 0;
        private float m_FastPulseTime = 0.15f;
        private float m_SlowPulseTime = 0.75f;
        private bool m_PulseIn = true;
        /// <summary>
        /// Point in Preparing at which caught avatars vanish, set by Locking to 80% of
        /// m_TimeToPrepare (1.6 s of 2 s).
        /// </summary>
        private float m_TimeToChangeAvatarState = 0;

        // Needed values
        private float m_Timer = 0;
        /// <summary>
        /// Random Seeking duration, drawn once per run in ComingOut.
        /// </summary>
        private float m_TimeBeforeLock = 0;
        /// <summary>
        /// Travel time to the target avatar, computed once when FoundTarget ends.
        /// </summary>
        private float m_TimeToGetOnTarget = 0;

        // Behaviour Parameters
        private EState m_TubeState = EState.None;

        // List of Avatars that the target will capture
        private List<Foosball.Avatar.IAvatar> m_TargetedAvatars = new List<Foosball.Avatar.IAvatar>();

        // Devices
        private GameObject m_TargetSystem = null;
        /// <summary>
        /// Child objects of the instantiated prefab, found by name in Initialize; the state methods
        /// use them directly, so the prefab is expected to contain all of them.
        /// </summary>
        private GameObject m_TextLocked = null;
        private GameObject m_TextSeeking = null;
        private GameObject m_TargetCenter = null;
        private GameObject m_TargetRing = null;
        /// <summary>
        /// The tube, moved by localPosition relative to the system; its local height goes 5 to 3
        /// while coming, 3 to 0.1 while locking, 0 to 3 while elevating, 3 to 0.01 while lowering
        /// and 0 to 5 while disappearing.
        /// </summary>
        private GameObject m_TargetTube = null;

        // Sounds
        private JalbeVio.Sound.AudioElement m_TargetingSound = null;
        /// <summary>
        /// Looping sounds kept so later states and KillEvent can fade them out; one-shot sounds are
        /// not stored.
        /// </summary>
        private JalbeVio.Sound.AudioElement m_LockedSound = null;
        private JalbeVio.Sound.AudioElement m_LoweringSound = null;

        /////////////////////////////////////////
        // METHODS
        /////////////////////////////////////////

        /// <summary>
        /// Performs additional set up after the parent Field object has been created
        /// </summary>
        public override void Initialize(DataTable dataTable, Field field)
        {
            // Base setup runs before this class reads the inherited config and asset managers.
            base.Initialize(dataTable, field);

            // Only six timings come from the FieldEvents config; if the file is absent, the field
            // initializers stay in effect.
            JalbeVio.ConfigFile configFile = m_ConfigManager.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.FieldEvents) as JalbeVio.ConfigFile;
            if (configFile != null)
            {
                m_TimeBeforeLockMin = configFile.GetPropertyAsFloat("TimeBeforeLockMin");
                m_TimeBeforeLockMax = configFile.GetPropertyAsFloat("TimeBeforeLockMax");
                m_TimeBeforeBlocked = configFile.GetPropertyAsFloat("TimeBeforeBlocked");
                m_TimeAvatarDisabled = configFile.GetPropertyAsFloat("TimeAvatarDisabled");
                m_MinPopTime = configFile.GetPropertyAsFloat("MinTimeIntervalIF");
                m_MaxPopTime = configFile.GetPropertyAsFloat("MaxTimeIntervalIF");
            }

            //--- Instantiate the Tube Parent ---//
            m_TargetSystem = m_AssetManager.InstantiatePrefab("Prefabs/Gameplay/Field/Foosball/FieldEvent/IntentionalFoolers_TargetSystem");
            // Children are looked up only when the prefab came back valid, and the system is
            // parented under the field object.
            if (m_TargetSystem.IsValid())
            {
                m_TargetSystem.name = "TargetSystem";
                m_TargetSystem.transform.parent = field.transform;

                // retrieve Triggers, Barrier and Devices
                Transform childTransform = m_TargetSystem.transform.FindChild("Center");
                // Each child is looked up by its name in the prefab; one that is not found leaves
                // its field null.
                if (childTransform.IsValid())
                {
                    m_TargetCenter = childTransform.gameObject;
                }

                childTransform = m_TargetSystem.transform.FindChild("PipeOut");
                if (childTransform.IsValid())
                {
                    m_TargetTube = childTransform.gameObject;
                }

                childTransform = m_TargetSystem.transform.FindChild("Ring");
                if (childTransform.IsValid())
                {
                    m_TargetRing = childTransform.gameObject;
                }

                childTransform = m_TargetSystem.transform.FindChild("Texte_Locked");
                if (childTransform.IsValid())
                {
                    m_TextLocked = childTransform.gameObject;
                }

                childTransform = m_TargetSystem.transform.FindChild("Texte_Seeking");
                if (childTransform.IsValid())
                {
                    m_TextSeeking = childTransform.gameObject;
                }

                // Field Event initially disabled
                m_TargetSystem.SetActive(false);
            }
        }

        /// <summary>
        /// Start the current Field Event
        /// </summary>
        public override void StartEvent()
        {
            // Picks team 0 or 1, since the integer Random.Range excludes 2.
            StartEvent(Random.Range(0,2));
        }

        /// <summary>
        /// Start the current Field Event on specific team
        /// </summary>
        public override void StartEvent(int team)
        {
            // Only an idle event can start; a call during a run is ignored, which is why Reset
            // must bring the state back to None.
            if (m_TubeState == EState.None) // Safety not to start the event when another one is in progress...
            {
                // The previous target list is cleared so the new run aims at exactly one avatar.
                m_TargetedAvatars.Clear();

                // The state is set before the target is picked; the next UpdateEvent runs Appear.
                m_TubeState = EState.Appear;

                // Choose one avatar in the team
                int i = 0;
                // Goalkeepers are never chosen; the pick is uniform over the remaining avatars of
                // the team.
                Foosball.Avatar.IAvatar[] avatars = m_DataTable.Teams[team].Avatars;
                List<Foosball.Avatar.IAvatar> availablePosts = new List<Foosball.Avatar.IAvatar>();

                for (i = 0; i < avatars.Length; i++)
                {
                    if (avatars[i].Post != MelvoNia.Constants.Game.EPost.Goalkeeper)
                    {
                        availablePosts.Add(avatars[i]);
                    }
                }

                int rnd = Random.Range(0, availablePosts.Count);

                // This avatar only steers the system in FoundTarget and GettingOnTarget; who is
                // actually caught is decided by distance in IsAnyAvatarLocked, which rebuilds this
                // list.
                m_TargetedAvatars.Add(availablePosts[rnd]);
            }
        }

        /// <summary>
        /// Update the Field Event
        /// </summary>
        public override void UpdateEvent()
        {
            // One state method runs per call, and None and Count match no case, so calling this
            // while idle does nothing. Every state method reads Time.deltaTime, so it is meant to
            // be called once per frame.
            switch (m_TubeState)
            {
                case EState.Appear:
                    Appear();
                    break;
                case EState.Coming:
                    Coming();
                    break;
                case EState.Seeking:
                    Seeking();
                    break;
                case EState.FoundTarget:
                    FoundTarget();
                    break;
                case EState.GettingOnTarget:
                    GettingOnTarget();
                    break;
                case EState.Locking:
                    Locking();
                    break;
                case EState.Preparing:
                    Preparing();
                    break;
                case EState.Sucking:
                    Sucking();
                    break;
                case EState.Elevating:
                    Elevating();
                    break;
                case EState.Going:
                    Going();
                    break;
                case EState.Waiting:
                    Waiting();
                    break;
                case EState.ComingBack:
                    ComingBack();
                    break;
                case EState.Lowering:
                    Lowering();
                    break;
                case EState.PuttingDown:
                    PuttingDown();
                    break;
                case EState.Disappearing:
                    Disappearing();
                    break;
            }
        }

        /// <summary>
        /// Gets the amount of time to wait before starting the next event
        /// </summary>
        /// <returns>Wait time in seconds</returns>
        public override float GetTimeToWait()
        {
            // The float overload of Random.Range includes both bounds, so with the defaults the
            // wait is between 30 and 50 seconds.
            return Random.Range(m_MinPopTime, m_MaxPopTime);
        }

        /// <summary>
        /// Forces the Field Event to an end
        /// </summary>
        public override void KillEvent()
        {
            base.KillEvent();

            // Each branch picks the wind-down path that matches how far the run got: before
            // anything is shown, just go idle; while only the system is out, retract it; once
            // avatars may be caught or carried off, return them first.
            switch (m_TubeState)
            {
                // Appear has not run yet, since StartEvent sets it and the next UpdateEvent runs
                // it, so nothing is shown and going back to None is enough.
                case EState.Appear:
                    {
                        Reset();
                    }
                    break;
                case EState.Coming:
                case EState.Seeking:
                case EState.FoundTarget:
                case EState.GettingOnTarget:
                case EState.Locking:
                    {
                        // Reset clears m_Blink and m_LoweringTimer, so Disappearing skips the
                        // blink and only raises the tube before hiding the system; the state is
                        // set after Reset because Reset sets None.
                        Reset();
                        m_TubeState = EState.Disappearing;
                    }
                    break;
                case EState.Preparing:
                case EState.Sucking:
                    {
                        // Caught avatars may already be stunned or vanished, so they are reset in
                        // place; the list itself is emptied by the Reset at the end of
                        // Disappearing.
                        if (m_SuckItUp)
                        {
                            for (int i = 0; i < m_TargetedAvatars.Count; i++)
                            {
                                m_TargetedAvatars[i].Reset();
                            }
                        }
                        m_Timer = 0;
                        m_TubeState = EState.Disappearing;
                    }
                    break;
                case EState.Elevating:
                case EState.Going:
                    {
                        // Avatars are either rising or parked at height 3000; PuttingDown lowers
                        // them at the system's position and resets them before disappearing.
                        m_Timer = 0;
                        m_TubeState = EState.PuttingDown;
                    } break;
                case EState.Waiting:
                    {
                        // The system is hidden during Waiting, so it is shown again at the world
                        // origin and the tube is lowered there; Lowering then leads to
                        // PuttingDown, which returns the avatars.
                        m_Timer = 0;
                        m_TargetSystem.SetActive(true);
                        m_TubeState = EState.Lowering;
                        m_TargetSystem.transform.position = Vector3.zero;
                    } break;
                default:
                    break;
            }

            // Kill all sounds
            if (m_TargetingSound)
            {
                // Each stored looping sound is faded out over one second when its reference tests
                // true.
                m_SoundManager.FadeOut(m_TargetingSound, 1.0f);
            }

            if (m_LockedSound)
            {
                m_SoundManager.FadeOut(m_LockedSound, 1.0f);
            }

            if (m_LoweringSound)
            {
                m_SoundManager.FadeOut(m_LoweringSound, 1.0f);
            }
        }

        /// <summary>
        /// Scales the target center between full size and 0.45 over one half-cycle of time seconds,
        /// then flips direction, so a full pulse takes 1.5 s when slow and 0.3 s when fast. amount
        /// is the elapsed fraction of the half-cycle; e.g. slow, 0.375 s into a shrink gives 1 +
        /// (0.45 − 1) × 0.5 = 0.725. Vector3.Lerp clamps amount, so the frame that flips still
        /// lands on the end size.
        /// </summary>
        private void Pulse(bool slow)
        {
            float amount;
            float time = m_FastPulseTime;
            if (slow)
            {
                time = m_SlowPulseTime;
            }

            m_PulseTimer += Time.deltaTime;
            amount = m_PulseTimer * (1 / time);

            if (m_PulseIn)
            {
                m_TargetCenter.transform.localScale = Vector3.Lerp(new Vector3(1, 1, 1), new Vector3(0.45f, 0.45f, 0.45f), amount);
            }
            else
            {
                m_TargetCenter.transform.localScale = Vector3.Lerp(new Vector3(0.45f, 0.45f, 0.45f), new Vector3(1, 1, 1), amount);
            }

            if (m_PulseTimer >= time)
            {
                m_PulseTimer = 0;
                m_PulseIn = !m_PulseIn;
            }
        }

        /// <summary>
        /// Chooses the next segment: a random point inside 90% of the X limits and 75% of the Z
        /// limits gives a direction, which is reversed if it repeats the last heading and given a
        /// length biased by m_ChosenDir. It writes m_LastPos, m_NextPos and m_MoveTime, which the
        /// movement states lerp with.
        /// </summary>
        private void GetNextPoint()
        {
            // Heading of the segment just finished, read before m_LastPos and m_NextPos are
            // overwritten; m_LastPos here is still that segment's start, so nextDir below is
            // measured from it rather than from the current position.
            m_MoveLastDir = (m_NextPos - m_LastPos).NormalizedSafe();

            float randomX = Random.Range(m_FieldLimitX.x * 0.9f, m_FieldLimitX.y * 0.9f);
            float randomZ = Random.Range(m_FieldLimitZ.x * 0.75f, m_FieldLimitZ.y * 0.75f);
            Vector3 newDir = new Vector3(randomX, 0.1f, randomZ);
            Vector3 nextDir = newDir - m_LastPos;

            float dot = Vector3.Dot(m_MoveLastDir, nextDir.NormalizedSafe());

            // A dot product of 0.8 or more means the new heading is within about 37 degrees of the
            // last one, so it is flipped to avoid running straight on.
            if (dot >= 0.8f)
            {
                // Same dir, reverse movement
                nextDir = -nextDir;
            }

            dot = Vector3.Dot(m_ChosenDir, nextDir.NormalizedSafe());

            // Steps along or across m_ChosenDir (dot of 0 or more) get a length of 2.5 to 5 units,
            // steps against it 0.5 to 2.5, so each series drifts along its chosen axis; e.g. a raw
            // vector of length 8 becomes 5 with the axis and 2.5 against it.
            float dist = Mathf.Clamp(nextDir.magnitude, m_MaxDist / 2, m_MaxDist);

            if (dot < 0)
            {
                dist = Mathf.Clamp(nextDir.magnitude, 0.5f, m_MaxDist / 2);
            }

            // The new segment starts from where the system actually is now.
            m_LastPos = m_TargetSystem.transform.position;
            m_NextPos = m_LastPos + (nextDir.NormalizedSafe() * dist);

            // The endpoint is clamped back inside the same 90% by 75% box and pinned at height
            // 0.1.
            float limX = Mathf.Clamp(m_NextPos.x, m_FieldLimitX.x * 0.9f, m_FieldLimitX.y * 0.9f);
            float limZ = Mathf.Clamp(m_NextPos.z, m_FieldLimitZ.x * 0.75f, m_FieldLimitZ.y * 0.75f);
            m_NextPos = new Vector3(limX, 0.1f, limZ);

            // Duration is computed from the length before clamping, e.g. 5 units at 20 per second
            // gives 0.25 s, so a segment shortened by the box is covered more slowly.
            m_MoveTime = dist / m_MoveSpeed;
        }

        /// <summary>
        /// Returns every run field to its idle value and sets the state to None, which lets
        /// StartEvent accept a new run. It does not change object visibility, tube position or
        /// sounds; callers handle those themselves.
        /// </summary>
        private void Reset()
        {
            m_LastPos = Vector3.zero;
            m_NextPos = Vector3.zero;
            m_MoveLastDir = Vector3.zero;
            m_ChosenDir = Vector3.zero;
            m_Moving = false;
            m_MicroBreak = false;
            m_MoveTimer = 0;
            m_MoveTime = 0;
            m_WaitTime = 0;
            m_MoveCount = 0;
            m_BreakCount = 0;
            m_NumberOfBreak = 0;
            m_NumberOfMove = 0;
            m_SuckItUp = false;
            m_AvatarStateChanged = false;
            m_LoweringTimer = 0;
            m_BlinkCount = 0;
            m_BlinkTimer = 0;
            m_Blink = false;
            m_NextRing = false;
            m_PulseTimer = 0;
            m_PulseIn = true;
            m_Timer = 0;
            m_TubeState = EState.None;
            m_TargetedAvatars.Clear();
        }

        /// <summary>
        /// Decides the capture: every non-goalkeeper of both teams within 0.8 units of the system,
        /// measured in the XZ plane, is listed in m_TargetedAvatars and stunned. The list is
        /// cleared first, so the avatar chosen in StartEvent is caught only if it is still close;
        /// several can be caught, or none.
        /// </summary>
        private bool IsAnyAvatarLocked()
        {
            bool isAvatarFound = false;

            m_TargetedAvatars.Clear();
            List<Foosball.Avatar.IAvatar> availablePosts = new List<Foosball.Avatar.IAvatar>();

            // Check all available posts in all teams
            for (int t = 0; t < 2; t++)
            {
                // Two teams are scanned, indexed 0 and 1.
                Foosball.Avatar.IAvatar[] avatars = m_DataTable.Teams[t].Avatars;

                for (int i = 0; i < avatars.Length; i++)
                {
                    if (avatars[i].Post != MelvoNia.Constants.Game.EPost.Goalkeeper)
                    {
                        availablePosts.Add(avatars[i]);
                    }
                }
            }

            for (int j = 0; j < availablePosts.Count; j++)
            {
                // Heights are zeroed so only horizontal distance counts; e.g. an avatar at (0.5,
                // 1, 0.5) against the system at (0, 0.1, 0) is 0.71 away and is caught.
                Vector3 postPos = availablePosts[j].Transform.position;
                postPos.y = 0;
                Vector3 targetPos = m_TargetSystem.transform.position;
                targetPos.y = 0;

                // Check for distance

                if ((postPos - targetPos).magnitude < 0.8f)
                {
                    m_TargetedAvatars.Add(availablePosts[j]);
                    availablePosts[j].Stun();
                    isAvatarFound = true;
                }
            }

            return isAvatarFound;
        }

        /// <summary>
        /// Runs for a single frame: activates the system with all its renderers off, places it at a
        /// random point inside 90% of the field limits with the tube raised to local height 5,
        /// resets the blink fields for three reveal steps, starts the looping targeting sound and
        /// hands over to Coming.
        /// </summary>
        private void Appear()
        {
            // First, initialize Field Event
            m_TargetSystem.SetActive(true);

            // The text objects are activated but their renderers are switched off below, so they
            // stay invisible until the blink sequence or the end of Seeking turns them on.
            m_TextLocked.SetActive(true);
            m_TextSeeking.SetActive(true);

            bool show = false;
            m_TargetRing.renderer.enabled = show;
            show = show;
            m_TargetCenter.renderer.enabled = show;
            show = show;
            m_TextSeeking.renderer.enabled = show;
            m_TextLocked.renderer.enabled = show;

            // Place linearly the whole system
            float randomX = Random.Range(m_FieldLimitX.x * 0.9f, m_FieldLimitX.y * 0.9f);
            float randomZ = Random.Range(m_FieldLimitZ.x * 0.9f, m_FieldLimitZ.y * 0.9f);
            m_TargetSystem.transform.position = new Vector3(randomX, 0.1f, randomZ);
            m_TargetTube.transform.localPosition = new Vector3(0, 5, 0);

            // Second, change its current state to play a blinking, then coming animation
            m_TubeState = EState.Coming;

            // Blinking
            m_BlinkCount = 0;
            m_BlinkTimer = 0;
            m_LoweringTimer = 0;
            m_NumberOfBlink = 3;
            m_Blink = false;
            // The one-shot appear sound is parented to the system at its origin so it plays from
            // the system's position.
            JalbeVio.Sound.AudioElement sound = m_SoundManager.Play("TS_Appearing", SoundConfig.EAudioGroup.AmbientFX, JalbeVio.Pause.PauseManager.ELayer.Game);
            if (sound.IsValid("Sound : TS_Appearing"))
            {
                sound.GameObject.transform.parent = m_TargetSystem.transform;
                sound.GameObject.transform.localPosition = Vector3.zero;
            }
            // Target sound
            m_TargetingSound = m_SoundManager.Play("TS_Targeting", SoundConfig.EAudioGroup.AmbientFX, JalbeVio.Pause.PauseManager.ELayer.Game, 0, 0, 1, 64, true, false, true);
        }

        /// <summary>
        /// Lowers the tube from local height 5 to 3 over m_LoweringTime, then reveals the ring,
        /// center and seeking text one by one while pulsing slowly; after m_TimeToCome seconds it
        /// calls ComingOut whatever the reveal progress.
        /// </summary>
        private void Coming()
        {
            m_Timer += Time.deltaTime;
            m_LoweringTimer += Time.deltaTime;
            m_BlinkTimer += Time.deltaTime;

            // The final lerp runs in the same frame that sets m_Blink, with amount at least 1, so
            // the tube ends exactly at height 3.
            if (!m_Blink)
            {
                float amount = m_LoweringTimer * (1 / m_LoweringTime);

                m_TargetTube.transform.localPosition = Vector3.Lerp(new Vector3(0, 5, 0), new Vector3(0, 3, 0), amount);
            }

            if (m_LoweringTimer >= m_LoweringTime)
            {
                // After lowering, turns on the Tube and a blinking animation
                m_Blink = true;
            }

            if (m_Blink)
            {
                // m_BlinkTimer has been counting since Coming began, so the first toggle comes at
                // once when lowering ends; with the defaults the ring, center and seeking text
                // turn on about 1.2, 1.6 and 2.0 s into Coming, before m_TimeToCome (3 s) ends it.
                if ((m_BlinkCount < m_NumberOfBlink)
                && (m_BlinkTimer >= m_BlinkTime))
                {
                    m_BlinkTimer = 0;
                    if (m_NextRing)
                    {
                        if (!m_TargetRing.renderer.enabled)
                        {
                            m_TargetRing.renderer.enabled = true;
                        }
                        else if (!m_TargetCenter.renderer.enabled)
                        {
                            m_TargetCenter.renderer.enabled = true;
                        }
                        else if (!m_TextSeeking.renderer.enabled)
                        {
                            m_TextSeeking.renderer.enabled = true;
                        }
                        m_BlinkCount++;
                        m_NextRing = false;
                    }
                    else
                    {
                        m_NextRing = true;
                    }
                }
            }

            // Pulse slowly
            Pulse(true);

            if (m_Timer >= m_TimeToCome)
            {
                ComingOut();
            }
        }

        /// <summary>
        /// Sets up Seeking: draws the number of series, the moves in the first series and the
        /// Seeking duration, starts a series toward a random side along X and computes its first
        /// segment.
        /// </summary>
        private void ComingOut()
        {
            m_Timer = 0;
            m_Blink = false;

            // When Coming and the blinking sequence is finished, start moving around
            m_TubeState = EState.Seeking;

            // Now move around through several steps before attacking
            m_NumberOfBreak = Random.Range(m_MinNumberOfBreak, m_MaxNumberOfBreak);
            m_NumberOfMove = Random.Range(m_MinNumberOfMove, m_MaxNumberOfMove);

            // Time before locking an Avatar
            m_TimeBeforeLock = Random.Range(m_TimeBeforeLockMin, m_TimeBeforeLockMax);

            m_Moving = true;
            m_MicroBreak = false;
            m_MoveTime = m_MaxDist / m_MoveSpeed;
            m_WaitTime = 0.75f;
            m_MoveTimer = 0;
            m_MoveCount = 0;
            m_BreakCount = 0;

            // First movement along X-axis
            int random = Random.Range(0, 2);
            if (random > 0)
            {
                m_ChosenDir = new Vector3(-1, 0, 0);
            }
            else
            {
                m_ChosenDir = new Vector3(1, 0, 0);
            }

            GetNextPoint();

            // First movement sound
            string soundName = "TS_Move_2";
            JalbeVio.Sound.AudioElement sound = m_SoundManager.Play(soundName, SoundConfig.EAudioGroup.AmbientFX, JalbeVio.Pause.PauseManager.ELayer.Game);
            if (sound.IsValid("Sound : " + soundName))
            {
                sound.GameObject.transform.parent = m_TargetSystem.transform;
                sound.GameObject.transform.localPosition = Vector3.zero;
            }
        }

        /// <summary>
        /// Alternates series of moves with pauses until m_TimeBeforeLock runs out, then switches to
        /// FoundTarget. After a series it waits m_WaitTime and starts another while m_BreakCount
        /// stays below m_NumberOfBreak. E.g. with m_NumberOfBreak = 3 there are three series in
        /// all, the one from ComingOut and two started here; the third break only counts, and the
        /// system then stays put until lock time.
        /// </summary>
        private void Seeking()
        {
            // Check breaks
            m_Timer += Time.deltaTime;
            // m_MoveTimer times segments, micro-breaks and the pause between series, and is zeroed
            // at each switch between them.
            m_MoveTimer += Time.deltaTime;

            if ((m_BreakCount < m_NumberOfBreak)
            && (!m_Moving)
            && (m_MoveTimer >= m_WaitTime))
            {
                m_BreakCount++;

                // The last move is handled by update method and before lock time check
                if (m_BreakCount < m_NumberOfBreak)
                {
                    m_Moving = true;
                    m_MoveTimer = 0;

                    // New target
                    m_NumberOfMove = Random.Range(m_MinNumberOfMove, m_MaxNumberOfMove);
                    m_MoveCount = 0;

                    int random = Random.Range(0, 2);
                    if (random > 0)
                    {
                        m_ChosenDir = new Vector3(-1, 0, 0);
                    }
                    else
                    {
                        m_ChosenDir = new Vector3(1, 0, 0);
                    }

                    GetNextPoint();
                }
            }

            // Check moves                
            if (m_Moving)
            {
                // Micro-breaks
                if (m_MicroBreak)
                {
                    // At the end of a micro-break the system is snapped to m_LastPos, the start of
                    // the segment GetNextPoint already prepared; the last segment of a series gets
                    // TS_Move_1 instead of TS_Move_2.
                    if (m_MoveTimer >= m_MicroBreakTime)
                    {
                        m_TargetSystem.transform.position = m_LastPos;
                        m_MoveTimer = 0;
                        m_MicroBreak = false;

                        // Move sounds
                        string soundName = "TS_Move_2";
                        if (m_MoveCount == m_NumberOfMove - 1)
                        {
                            soundName = "TS_Move_1";
                        }
                        JalbeVio.Sound.AudioElement sound = m_SoundManager.Play(soundName, SoundConfig.EAudioGroup.AmbientFX, JalbeVio.Pause.PauseManager.ELayer.Game);
                        if (sound.IsValid("Sound : " + soundName))
                        {
                            sound.GameObject.transform.parent = m_TargetSystem.transform;
                            sound.GameObject.transform.localPosition = Vector3.zero;
                        }
                    }
                }
                else
                {
                    float amount;

                    // amount is the elapsed fraction of the segment; Lerp clamps, so a frame past
                    // m_MoveTime leaves the system at m_NextPos.
                    amount = m_MoveTimer * (1 / m_MoveTime);

                    // Make it move !
                    m_TargetSystem.transform.position = Vector3.Lerp(m_LastPos, m_NextPos, amount);

                    if (m_MoveTimer >= m_MoveTime)
                    {
                        m_MoveCount++;
                        m_MoveTimer = 0;

                        // A series ends after its last segment without a micro-break, and the
                        // zeroed m_MoveTimer then times the pause checked above.
                        if (m_MoveCount >= m_NumberOfMove)
                        {
                            m_Moving = false;
                        }
                        else
                        {
                            GetNextPoint();
                            m_MicroBreak = true;
                        }
                    }
                }
            }

            Pulse(true);

            // When the world turns around 
            if (m_Timer >= m_TimeBeforeLock)
            {
                // FoundTarget
                m_LastPos = m_TargetSystem.transform.position;
                // The lock check runs whatever the movement is doing, so a segment can be cut
                // mid-way; m_LastPos, set just above, keeps the stopping point as the start of the
                // approach lerp in GettingOnTarget.
                m_Timer = 0;
                m_TubeState = EState.FoundTarget;

                // Change blinking text
                m_TextSeeking.renderer.enabled = false;
                m_TextLocked.renderer.enabled = true;
                // The locked text copies the seeking text's rotation so the swap does not visibly
                // turn it.
                m_TextLocked.transform.rotation = m_TextSeeking.transform.rotation;

                // Change sound
                m_SoundManager.FadeOut(m_TargetingSound, 1.0f);
                // The targeting loop fades over one second while the locked loop starts; the
                // locked loop is kept to be faded when the system leaves or disappears.
                m_LockedSound = m_SoundManager.Play("TS_Locked", SoundConfig.EAudioGroup.AmbientFX, JalbeVio.Pause.PauseManager.ELayer.Game, 0, 0, 1, 64, true, false, true);
            }

        }

        /// <summary>
        /// Holds the system in place for m_TimeBeforeGettingOnTarget seconds, pulsing fast and
        /// flickering between the locked and seeking texts, then measures the distance to the first
        /// targeted avatar.
        /// </summary>
        private void FoundTarget()
        {
            m_Timer += Time.deltaTime;

            // Play a timed blinking with short display

            // Pulse fast
            Pulse(false);

            // The four thresholds are cumulative: once one is passed its branch runs every frame
            // and later ones override it. With 1.5 s they fall at 0.075, 0.1875, 0.3 and 0.4125 s,
            // showing seeking, locked, seeking, locked; from 0.4125 s on, the locked text stays
            // shown.
            if (m_Timer >= m_TimeBeforeGettingOnTarget * 0.05f)
            {
                // Blink
                m_TextSeeking.renderer.enabled = true;
                m_TextLocked.renderer.enabled = false;
                m_TextSeeking.transform.rotation = m_TextLocked.transform.rotation;

            }

            if (m_Timer >= m_TimeBeforeGettingOnTarget * 0.125f)
            {
                // Blink
                m_TextSeeking.renderer.enabled = false;
                m_TextLocked.renderer.enabled = true;
                m_TextLocked.transform.rotation = m_TextSeeking.transform.rotation;
            }

            if (m_Timer >= m_TimeBeforeGettingOnTarget * 0.2f)
            {
                // Blink
                m_TextSeeking.renderer.enabled = true;
                m_TextLocked.renderer.enabled = false;
                m_TextSeeking.transform.rotation = m_TextLocked.transform.rotation;
            }

            if (m_Timer >= m_TimeBeforeGettingOnTarget * 0.275f)
            {
                // Blink
                m_TextSeeking.renderer.enabled = false;
                m_TextLocked.renderer.enabled = true;
                m_TextLocked.transform.rotation = m_TextSeeking.transform.rotation;
            }

            if (m_Timer >= m_TimeBeforeGettingOnTarget)
            {
                m_Timer = 0;
                m_TubeState = EState.GettingOnTarget;

                // Calc the time we need to reach the target
                float targetDist = (m_TargetedAvatars[0].Transform.position - m_TargetSystem.transform.position).magnitude;
                // The approach time is fixed here from the current distance at m_MoveSpeed, e.g. 6
                // units gives 0.3 s; it uses m_TargetedAvatars[0], the avatar set by StartEvent.
                m_TimeToGetOnTarget = targetDist / m_MoveSpeed;

            }
        }

        /// <summary>
        /// Lerps from m_LastPos to 0.1 above the targeted avatar's current position, read again
        /// each frame, so the system follows a moving avatar and lands on it once
        /// m_TimeToGetOnTarget has elapsed.
        /// </summary>
        private void GettingOnTarget()
        {
            m_Timer += Time.deltaTime;

            float amount = m_Timer * (1 / m_TimeToGetOnTarget);

            m_TargetSystem.transform.position = Vector3.Lerp(m_LastPos, m_TargetedAvatars[0].Transform.position + Vector3.up * 0.1f, amount);

            // Everybody pulse
            Pulse(false);

            if (m_Timer >= m_TimeToGetOnTarget)
            {
                // Go to next state
                m_LastPos = m_TargetSystem.transform.position;
                // The arrival point is kept in m_LastPos, and the looping lowering sound starts
                // with the tube's drop in Locking.
                m_Timer = 0;
                m_TubeState = EState.Locking;

                // Change sound
                m_LoweringSound = m_SoundManager.Play("TS_Lowering", SoundConfig.EAudioGroup.AmbientFX, JalbeVio.Pause.PauseManager.ELayer.Game, 0, 0, 1, 64, true, false, true);
            }
        }

        /// <summary>
        /// Drops the tube from local height 3 to 0.1 over m_TimeBeforeBlocked, then checks which
        /// avatars are under it; the system no longer follows the avatar here, so one that moves
        /// more than 0.8 units from it during the drop is not caught.
        /// </summary>
        private void Locking()
        {
            m_Timer += Time.deltaTime;
            float amount = m_Timer * (1 / m_TimeBeforeBlocked);

            Pulse(false);

            m_TargetTube.transform.localPosition = Vector3.Lerp(new Vector3(0, 3, 0), new Vector3(0, 0.1f, 0), amount);

            if (m_Timer >= m_TimeBeforeBlocked)
            {
                // Blocked !
                // ==> Avatars check

                if (IsAnyAvatarLocked())
                {
                    m_SuckItUp = true;
                }
                else
                {
                    m_SuckItUp = false;
                }

                m_Timer = 0;
                m_TubeState = EState.Preparing;

                m_TimeToChangeAvatarState = m_TimeToPrepare * 0.8f; // Suspending Avatars when tube is nearly on the ground

                // The tube's world position is stored as the rest point that Preparing shakes
                // around and restores.
                m_LastPos = m_TargetTube.transform.position;

                // Lets Preparing vanish the caught avatars only once per run.
                m_AvatarStateChanged = false;
            }

        }

        /// <summary>
        /// Shakes the tube for m_TimeToPrepare seconds, vanishes caught avatars at
        /// m_TimeToChangeAvatarState, then starts Sucking, or goes to Disappearing when nothing was
        /// caught.
        /// </summary>
        private void Preparing()
        {
            m_Timer += Time.deltaTime;

            Pulse(false);

            // Shaking the pipe
            Vector3 noiseVect = Vector3.zero;
            // Each axis gets a fresh offset of up to 0.05 each frame, applied to the stored rest
            // point, so the jitter does not accumulate.
            noiseVect.x += Random.Range(-0.05f, 0.05f);
            noiseVect.y += Random.Range(-0.05f, 0.05f);
            noiseVect.z += Random.Range(-0.05f, 0.05f);

            m_TargetTube.transform.position = m_LastPos + noiseVect;

            // Changing Avatar State - Taking their balls into the tube
            if ((m_Timer >= m_TimeToChangeAvatarState) && (m_SuckItUp) && !m_AvatarStateChanged)
            {
                m_AvatarStateChanged = true;

                for (int i = 0; i < m_TargetedAvatars.Count; i++)
                {
                    m_TargetedAvatars[i].Vanish();
                }
            }

            if (m_Timer >= m_TimeToPrepare)
            {
                // Blocked !
                // Hide all Blinking animations
                m_TextSeeking.renderer.enabled = m_TextLocked.renderer.enabled = false;
                // The tube returns exactly to its rest point before the next state.
                m_TargetTube.transform.position = m_LastPos;
                m_Timer = 0;
                // Zeroed for the no-capture path, where Disappearing raises the tube with this
                // timer.
                m_LoweringTimer = 0;

                m_SoundManager.FadeOut(m_LoweringSound, 1.0f);


                // Sucking and the carry-off states run only when Locking caught someone.
                if (m_SuckItUp)
                {
                    m_TubeState = EState.Sucking;

                    // ==> Stun and Avatars Suck up
                    string soundName = "TS_SuckItUp_" + Random.Range(1, 3);
                    // The integer Random.Range(1, 3) yields 1 or 2, picking between two suck
                    // sounds.
                    JalbeVio.Sound.AudioElement sound = m_SoundManager.Play(soundName, SoundConfig.EAudioGroup.AmbientFX, JalbeVio.Pause.PauseManager.ELayer.Game);
                    if (sound.IsValid("Sound : " + soundName))
                    {
                        sound.GameObject.transform.parent = m_TargetSystem.transform;
                        sound.GameObject.transform.localPosition = Vector3.zero;
                    }
                }
                else
                {
                    // ==> Fade out, and wait ...
                    m_TubeState = EState.Disappearing;
                    // The no-capture path ends the locked loop here; the capture path ends it
                    // later in Going.
                    m_SoundManager.FadeOut(m_LockedSound, 1.0f);
                }
            }

            // Every frame, any caught avatar still holding the ball drops it onto
            // m_DataTable.Ball; when nothing was caught the list is empty, since IsAnyAvatarLocked
            // cleared it.
            for (int i = 0; i < m_TargetedAvatars.Count; i++)
            {
                if (m_TargetedAvatars[i].HasTheBall())
                {
                    m_TargetedAvatars[i].DropBall(m_DataTable.Ball);
                }
            }
        }

        /// <summary>
        /// Raises the caught avatars above the system and, after m_TimeToSuckUp seconds, parks them
        /// at height 3000.
        /// </summary>
        private void Sucking()
        {
            m_Timer += Time.deltaTime;

            // The rise is scaled by m_TimeToPrepare while the state ends at m_TimeToSuckUp, so
            // with the defaults amount reaches 0.5 / 2 = 0.25 and avatars rise about 0.25 × 55 =
            // 13.75 units before being parked.
            float amount = m_Timer * (1 / m_TimeToPrepare);

            Pulse(false);

            // Sucking Avatars

            Vector3 currDist = Vector3.Lerp(Vector3.zero, Vector3.up * 55, amount);

            for (int i = 0; i < m_TargetedAvatars.Count; i++)
            {
                Vector3 currPos = m_TargetedAvatars[i].Transform.position;
                // Each avatar keeps its X and Z but takes the system's height before the lift is
                // added.
                currPos.y = m_TargetSystem.transform.position.y;
                m_TargetedAvatars[i].Transform.position = currPos + currDist;
            }

            if (m_Timer >= m_TimeToSuckUp)
            {
                // Put them out of the pipe (and the game)
                for (int i = 0; i < m_TargetedAvatars.Count; i++)
                {
                    // Height 3000 keeps them out of play until PuttingDown places them again.
                    m_TargetedAvatars[i].Transform.position = Vector3.up * 3000;

                }
                m_Timer = 0;
                m_LoweringTimer = 0;

                // ==> Are on Top of Tube ...
                m_TubeState = EState.Elevating;
            }
        }

        /// <summary>
        /// Raises the tube from local height 0 to 3 over m_LoweringTime while pulsing slowly, then
        /// after m_TimeToGo seconds starts Going with six moves biased along a random Z direction.
        /// </summary>
        private void Elevating()
        {
            m_Timer += Time.deltaTime;
            m_LoweringTimer += Time.deltaTime;

            if (m_LoweringTimer < m_LoweringTime)
            {
                float amount = m_LoweringTimer * (1 / m_LoweringTime);

                m_TargetTube.transform.localPosition = Vector3.Lerp(Vector3.zero, Vector3.up * 3, amount);
            }

            // Pulse slowly
            Pulse(true);

            if (m_Timer >= m_TimeToGo)
            {
                m_Timer = 0;
                m_LoweringTimer = 0;

                // Now go !!
                m_TubeState = EState.Going;

                m_Moving = true;
                m_MicroBreak = false;
                m_MoveTimer = 0;
                m_MoveCount = 0;
                m_NumberOfMove = 6;

                // Movement along Z-axis
                int random = Random.Range(0, 2);
                if (random > 0)
                {
                    m_ChosenDir = new Vector3(0, 0, 1);
                }
                else
                {
                    m_ChosenDir = new Vector3(0, 0, -1);
                }

                GetNextPoint();

                // First movement sound
                string soundName = "TS_Move_2";
                JalbeVio.Sound.AudioElement sound = m_SoundManager.Play(soundName, SoundConfig.EAudioGroup.AmbientFX, JalbeVio.Pause.PauseManager.ELayer.Game);
                if (sound.IsValid("Sound : " + soundName))
                {
                    sound.GameObject.transform.parent = m_TargetSystem.transform;
                    sound.GameObject.transform.localPosition = Vector3.zero;
                }
            }
        }

        /// <summary>
        /// Moves the system through six random segments, then one final segment toward m_ChosenDir
        /// × 20, e.g. (0, 0, 20), after a micro-break; after m_TimeToGetOut seconds in all it hides
        /// the system and waits.
        /// </summary>
        private void Going()
        {
            // Check moves  
            m_Timer += Time.deltaTime;
            m_MoveTimer += Time.deltaTime;

            // Pulse slowly
            Pulse(true);

            if (m_Moving)
            {
                // Micro-breaks
                if (m_MicroBreak)
                {
                    if (m_MoveTimer >= m_MicroBreakTime)
                    {
                        m_TargetSystem.transform.position = m_LastPos;
                        m_MoveTimer = 0;
                        m_MicroBreak = false;

                        // Move sounds
                        string soundName = "TS_Move_2";
                        if (m_MoveCount == m_NumberOfMove - 1)
                        {
                            soundName = "TS_Move_1";
                        }
                        JalbeVio.Sound.AudioElement sound = m_SoundManager.Play(soundName, SoundConfig.EAudioGroup.AmbientFX, JalbeVio.Pause.PauseManager.ELayer.Game);
                        if (sound.IsValid("Sound : " + soundName))
                        {
                            sound.GameObject.transform.parent = m_TargetSystem.transform;
                            sound.GameObject.transform.localPosition = Vector3.zero;
                        }
                    }
                }
                else
                {
                    float amount;
                    amount = m_MoveTimer * (1 / m_MoveTime);

                    // Make it move !
                    m_TargetSystem.transform.position = Vector3.Lerp(m_LastPos, m_NextPos, amount);
                    if (m_MoveTimer >= m_MoveTime)
                    {
                        m_MoveCount++;
                        m_MoveTimer = 0;
                        // On the sixth completed move the exit segment is set up here instead of
                        // by GetNextPoint, with its duration from distance at m_MoveSpeed; the
                        // seventh completion ends movement.
                        if (m_MoveCount == m_NumberOfMove)
                        {
                            m_MicroBreak = true;
                            m_LastPos = m_TargetSystem.transform.position;
                            m_NextPos = m_ChosenDir * 20;
                            m_MoveTime = ((m_NextPos - m_LastPos).magnitude) / m_MoveSpeed;
                        }
                        else if (m_MoveCount > m_NumberOfMove)
                        {
                            m_Moving = false;
                        }
                        else
                        {
                            GetNextPoint();
                            m_MicroBreak = true;
                        }
                    }
                }
            }

            // The timer ends the state even if movement is still running; the system is
            // deactivated wherever it is, and the locked loop fades.
            if (m_Timer >= m_TimeToGetOut)
            {
                // FoundTarget
                m_LastPos = m_TargetSystem.transform.position;
                m_Timer = 0;
                m_TubeState = EState.FoundTarget;

                // Hide all
                m_TargetSystem.SetActive(false);

                // ==> Fade out, and wait ...
                m_TubeState = EState.Waiting;
                m_SoundManager.FadeOut(m_LockedSound, 1.0f);

            }
        }

        /// <summary>
        /// Keeps the hidden system and the parked avatars out of play for m_TimeAvatarDisabled
        /// seconds, then starts ComingBack with four moves along a random X direction and shows the
        /// system again.
        /// </summary>
        private void Waiting()
        {
            m_Timer += Time.deltaTime;
            if (m_Timer >= m_TimeAvatarDisabled)
            {
                // Get back
                m_Timer = 0;
                m_TubeState = EState.ComingBack;

                m_Moving = true;
                m_MicroBreak = false;
                m_MoveTimer = 0;
                m_MoveCount = 0;
                m_NumberOfMove = 4;

                // First movement along X-axis
                int random = Random.Range(0, 2);
                if (random > 0)
                {
                    m_ChosenDir = new Vector3(1, 0, 0);
                }
                else
                {
                    m_ChosenDir = new Vector3(-1, 0, 0);
                }

                // The first return segment starts from where Going left the system, since
                // deactivating it does not move it.
                GetNextPoint();

                // Show Field Event
                m_TargetSystem.SetActive(true);

                // First movement sound
                string soundName = "TS_Move_2";
                JalbeVio.Sound.AudioElement sound = m_SoundManager.Play(soundName, SoundConfig.EAudioGroup.AmbientFX, JalbeVio.Pause.PauseManager.ELayer.Game);
                if (sound.IsValid("Sound : " + soundName))
                {
                    sound.GameObject.transform.parent = m_TargetSystem.transform;
                    sound.GameObject.transform.localPosition = Vector3.zero;
                }
            }
        }

        /// <summary>
        /// Moves the system like a Seeking series but with four segments, and after m_TimeToCome
        /// seconds switches to Lowering even if moves remain.
        /// </summary>
        private void ComingBack()
        {
            // Check moves  
            m_Timer += Time.deltaTime;
            m_MoveTimer += Time.deltaTime;

            // Pulse slowly
            Pulse(true);

            if (m_Moving)
            {
                // Micro-breaks
                if (m_MicroBreak)
                {
                    if (m_MoveTimer >= m_MicroBreakTime)
                    {
                        m_TargetSystem.transform.position = m_LastPos;
                        m_MoveTimer = 0;
                        m_MicroBreak = false;

                        // Move sounds
                        string soundName = "TS_Move_2";
                        if (m_MoveCount == m_NumberOfMove - 1)
                        {
                            soundName = "TS_Move_1";
                        }
                        JalbeVio.Sound.AudioElement sound = m_SoundManager.Play(soundName, SoundConfig.EAudioGroup.AmbientFX, JalbeVio.Pause.PauseManager.ELayer.Game);
                        if (sound.IsValid("Sound : " + soundName))
                        {
                            sound.GameObject.transform.parent = m_TargetSystem.transform;
                            sound.GameObject.transform.localPosition = Vector3.zero;
                        }
                    }
                }
                else
                {
                    float amount;

                    amount = m_MoveTimer * (1 / m_MoveTime);

                    // Make it move !
                    m_TargetSystem.transform.position = Vector3.Lerp(m_LastPos, m_NextPos, amount);
                    if (m_MoveTimer >= m_MoveTime)
                    {
                        m_MoveCount++;
                        m_MoveTimer = 0;
                        if (m_MoveCount >= m_NumberOfMove)
                        {
                            m_Moving = false;
                        }
                        else
                        {
                            GetNextPoint();
                            m_MicroBreak = true;
                        }
                    }
                }
            }

            // When the world turns around 
            if (m_Timer >= m_TimeToCome)
            {
                m_Timer = 0;
                m_TubeState = EState.Lowering;

                m_Moving = true;
                m_MicroBreak = false;
                m_MoveTimer = 0;
                m_MoveCount = 0;

                // Change sound
                m_LoweringSound = m_SoundManager.Play("TS_Lowering", SoundConfig.EAudioGroup.AmbientFX, JalbeVio.Pause.PauseManager.ELayer.Game, 0, 0, 1, 64, true, false, true);
            }
        }

        /// <summary>
        /// Drops the tube from local height 3 to 0.01 over m_LoweringTime, then starts PuttingDown;
        /// it uses m_Timer, so m_LoweringTimer keeps the zero it got in Elevating for Disappearing.
        /// </summary>
        private void Lowering()
        {
            m_Timer += Time.deltaTime;

            float amount = m_Timer * (1 / m_LoweringTime);

            m_TargetTube.transform.localPosition = Vector3.Lerp(Vector3.up * 3, Vector3.up * 0.01f, amount);

            // Pulse slowly
            Pulse(true);

            if (m_Timer >= m_LoweringTime)
            {
                m_Timer = 0;
                m_TubeState = EState.PuttingDown;
            }

        }

        /// <summary>
        /// Brings the parked avatars down from 20 units above the system to its position over
        /// m_TimeToPutDown seconds, then resets them into play and prepares a two-step fade-out
        /// blink.
        /// </summary>
        private void PuttingDown()
        {
            m_Timer += Time.deltaTime;

            float amount = m_Timer * (1 / m_TimeToPutDown);

            Vector3 currDist = Vector3.Lerp(Vector3.up * 20, Vector3.zero, amount);

            // PuttingDown Avatars

            for (int i = 0; i < m_TargetedAvatars.Count; i++)
            {
                // Avatars are placed at the system's position, so they land where the system
                // stopped rather than where they were caught.
                m_TargetedAvatars[i].Transform.position = m_TargetSystem.transform.position + currDist;
            }

            // Pulse slowly
            Pulse(true);

            if (m_Timer >= m_TimeToPutDown)
            {
                m_Timer = 0;
                // Disappearing hides the center, then the ring; m_BlinkTimer is not reset here, so
                // its first toggle of m_NextRing can come at once.
                m_Blink = true;
                m_BlinkCount = 0;
                m_NumberOfBlink = 2;

                // Put them to the field
                for (int i = 0; i < m_TargetedAvatars.Count; i++)
                {
                    m_TargetedAvatars[i].Reset();
                }

                // The list is emptied once the avatars are back in play.
                m_TargetedAvatars.Clear();

                m_TubeState = EState.Disappearing;
                m_SoundManager.FadeOut(m_LoweringSound, 1.0f);
            }
        }

        /// <summary>
        /// Hides the center and ring by blinking when m_Blink is set, then raises the tube to local
        /// height 5, and after m_LoweringTime plus four blink periods deactivates the system and
        /// calls Reset; with the defaults it lasts 1 + 4 × 0.2 = 1.8 s.
        /// </summary>
        private void Disappearing()
        {
            // Blinking
            m_Timer += Time.deltaTime;
            m_BlinkTimer += Time.deltaTime;

            // With m_Blink false, as after the no-capture path or a KillEvent that called Reset,
            // no blink runs and the tube starts rising at once.
            if (m_Blink)
            {
                if ((m_BlinkCount < m_NumberOfBlink)
                && (m_BlinkTimer >= m_BlinkTime))
                {
                    m_BlinkTimer = 0;
                    if (m_NextRing)
                    {
                        if (m_TargetCenter.renderer.enabled)
                        {
                            m_TargetCenter.renderer.enabled = false;
                        }
                        else if (m_TargetRing.renderer.enabled)
                        {
                            m_TargetRing.renderer.enabled = false;
                            // Hiding the ring ends the blink and lets the tube start rising, about
                            // two blink periods after the center was hidden, since steps alternate
                            // with m_NextRing.
                            m_Blink = false;

                            // Disappearing sound
                            JalbeVio.Sound.AudioElement sound = m_SoundManager.Play("TS_Appearing", SoundConfig.EAudioGroup.AmbientFX, JalbeVio.Pause.PauseManager.ELayer.Game);
                            if (sound.IsValid("Sound : TS_Appearing"))
                            {
                                sound.GameObject.transform.parent = m_TargetSystem.transform;
                                sound.GameObject.transform.localPosition = Vector3.zero;
                            }
                        }

                        m_BlinkCount++;
                        m_NextRing = false;
                    }
                    else
                    {
                        m_NextRing = true;
                    }
                }
            }

            // The tube rises from 0 to 5 while m_LoweringTimer is at or below m_LoweringTime; the
            // timer is advanced before the lerp, so the last frame it runs clamps to exactly 5.
            if ((!m_Blink) && (m_LoweringTimer <= m_LoweringTime))
            {
                m_LoweringTimer += Time.deltaTime;

                float amount = m_LoweringTimer * (1 / m_LoweringTime);

                m_TargetTube.transform.localPosition = Vector3.Lerp(Vector3.zero, Vector3.up * 5, amount);
            }

            // The state ends on m_Timer alone, whether or not the rise finished; Reset after
            // deactivation returns the event to None so StartEvent can run again.
            if (m_Timer >= m_LoweringTime + (m_BlinkTime * 4))
            {
                m_Timer = 0;

                m_TargetSystem.SetActive(false);
                m_TubeState = EState.None;
                Reset();
            }
        }
    }
}
