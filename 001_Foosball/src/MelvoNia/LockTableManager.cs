/*
 * Tracks which game modes, fields, teams, special skills, dribbles and spirits are locked, as bool
 * arrays indexed by EGameMode or ETeam values, with a second set of demo arrays consulted only
 * when IsDemoVersion is set. Initialize resets the arrays, writes the default locks, then fetches
 * the SaveManager. LoadLockTable must come after it, since it reads the stored table through that
 * manager and overwrites the main arrays. Callers query through the public Is...Locked methods,
 * which honour FakeUnlock and the demo arrays. Unlocks are queued with AskForUnlock and applied by
 * ProcessUnlockRequests; every change marks the table dirty so SaveLockTable writes it as
 * '-'-separated runs of '1'/'0' characters.
 */
using UnityEngine;
using System.Collections.Generic;

using JalbeVio;

using static MelvoNia.Constants.Game;

namespace MelvoNia
{
    /// <summary>
    /// Manager in charge of letting/prohibiting access to gamemodes, fields, teams, specialskills, dribbles and spirits.
    /// </summary>
    public class LockTableManager : ManagerBase<LockTableManager>
    {
        #region Private Constants
        #region Const Content

        /// <summary>
        /// Character written for a locked slot; UnserializeArray treats only this character as
        /// locked, so any other character reads back as unlocked.
        /// </summary>
        private const char c_LockedChar     = '1';
        /// <summary>
        /// Character written for an unlocked slot; it is also exposed through UnlockedChar so
        /// callers can read GetSequence output.
        /// </summary>
        private const char c_UnlockedChar   = '0';
        /// <summary>
        /// Separates the six category segments in the saved string; segments contain only '1' and
        /// '0', so splitting on it recovers them in order.
        /// </summary>
        private const char c_SeparatorChar  = '-';

        #endregion
        #endregion

        #region Private Fields
        /// <summary>
        /// True if it's the demo version of the game
        /// </summary>
        private bool                m_IsDemoVersion      = false;
        /// <summary>
        /// If this attribute is true, the table returns always no lock state
        /// </summary>
        private bool                m_FakeUnlock         = false;
        /// <summary>
        /// Be sure to be using the right save manager
        /// </summary>
        private SaveManager         m_SaveManager        = null;
        /// <summary>
        /// Save table only if modifications were applied
        /// </summary>
        private bool                m_IsDirty            = false;

        /// <summary>
        /// A list of all game modes that are locked.
        /// </summary>
        /// <remarks>
        /// Array index corresponds to 'EGameMode' attributes.
        /// </remarks>
        private bool[]              m_GameModes             = new bool[6];
        /// <summary>
        /// A list of all field that are locked.
        /// </summary>
        /// <remarks>
        /// Array index corresponds to 'ETeam' attributes.
        /// </remarks>
        private bool[]              m_Fields                = new bool[10];
        /// <summary>
        /// A list of all teams that are locked.
        /// </summary>
        /// <remarks>
        /// Array index corresponds to 'ETeam' attributes.
        /// /!\ Neutral Team Index (0) can't be locked.
        /// </remarks>
        private bool[]              m_Teams                 = new bool[10];
        /// <summary>
        /// A list of all special skills that are locked.
        /// </summary>
        /// <remarks>
        /// Array index corresponds to 'ETeam' attributes.
        /// /!\ Neutral Team Index (0) can't be locked.
        /// </remarks>
        private bool[]              m_SpecialSkills         = new bool[10];
        /// <summary>
        /// A list of all dribbles that are locked.
        /// </summary>
        /// <remarks>
        /// Array index corresponds to 'ETeam' attributes.
        /// /!\ Neutral Team Index (0) can't be locked.
        /// </remarks>
        private bool[]              m_Dribbles              = new bool[10];
        /// <summary>
        /// A list of all spirits that are locked.
        /// </summary>
        /// <remarks>
        /// Array index corresponds to 'ETeam' attributes.
        /// /!\ Neutral Team Index (0) can't be locked.
        /// </remarks>
        private bool[]              m_Spirits               = new bool[10];

        /// <summary>
        /// A list of all game modes that are locked.
        /// </summary>
        /// <remarks>
        /// Array index corresponds to 'EGameMode' attributes.
        /// </remarks>
        private bool[]              m_DemoGameModes         = new bool[6];
        /// <summary>
        /// A list of all field that are locked.
        /// </summary>
        /// <remarks>
        /// Array index corresponds to 'ETeam' attributes.
        /// </remarks>
        private bool[]              m_DemoFields            = new bool[10];
        /// <summary>
        /// A list of all teams that are locked.
        /// </summary>
        /// <remarks>
        /// Array index corresponds to 'ETeam' attributes.
        /// /!\ Neutral Team Index (0) can't be locked.
        /// </remarks>
        private bool[]              m_DemoTeams             = new bool[10];
        /// <summary>
        /// A list of all special skills that are locked.
        /// </summary>
        /// <remarks>
        /// Array index corresponds to 'ETeam' attributes.
        /// /!\ Neutral Team Index (0) can't be locked.
        /// </remarks>
        private bool[]              m_DemoSpecialSkills     = new bool[10];
        /// <summary>
        /// A list of all dribbles that are locked.
        /// </summary>
        /// <remarks>
        /// Array index corresponds to 'ETeam' attributes.
        /// /!\ Neutral Team Index (0) can't be locked.
        /// </remarks>
        private bool[]              m_DemoDribbles          = new bool[10];
        /// <summary>
        /// A list of all spirits that are locked.
        /// </summary>
        /// <remarks>
        /// Array index corresponds to 'ETeam' attributes.
        /// /!\ Neutral Team Index (0) can't be locked.
        /// </remarks>
        private bool[]              m_DemoSpirits           = new bool[10];
        
        /// <summary>
        /// A list of all the locked objects awaiting to be unlocked.
        /// </summary>
        private List<Unlocker>      m_ToBeUnlocked          = new List<Unlocker>();
        #endregion

        #region Public Delegates
        /// <summary>
        /// Callback for ProcessUnlockRequests; it receives only the category of each element
        /// actually unlocked, not the element itself.
        /// </summary>
        public delegate void UnlockEvent(ELockable lockType);
        #endregion

        #region Private Nested Classes
        /// <summary>
        /// One queued unlock request, held in m_ToBeUnlocked until ProcessUnlockRequests clears it
        /// or CancelUnlockReqests drops it.
        /// </summary>
        class Unlocker
        {
            /// <summary>
            /// Category that selects which main array the request targets.
            /// </summary>
            public ELockable Lockable;
            /// <summary>
            /// Boxed element; Lock and the public IsLocked unbox it as EGameMode for GameMode and
            /// as ETeam for every other category, so it has to hold the matching enum.
            /// </summary>
            public object Element;
        }
        #endregion

        #region Private Constructors
        /// <summary>
        /// Private so that instances come only from CreateInstance.
        /// </summary>
        private LockTableManager() { }
        #endregion

        #region Public Methods
        /// <summary>
        /// Use XKSingleton to create instance of this class. (For future type overloading).
        /// </summary>
        public static TalreVia CreateInstance()
        {
            // An instance already held by SingletonConstructor is returned as is, so repeated
            // calls do not build a second manager.
            if (SingletonConstructor.ContainsInstance(typeof(LockTableManager)))
            {
                return SingletonConstructor.GetInstanceTable(typeof(LockTableManager));
            }

            // Reached when the type was never registered: it logs a warning and registers
            // CreateInstance itself as the constructor, so later lookups through
            // SingletonConstructor find it.
            if (!SingletonConstructor.ContainsConstructor(typeof(LockTableManager)))
            {
                Logger.Log("Warning", "LockTableManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(LockTableManager), new SingletonConstructor.Construct(CreateInstance));
            }

            // This method does not keep the new instance anywhere itself.
            return new LockTableManager();
        }

        /// <summary>
        /// Prepares the table in memory only; nothing is read from the save until LoadLockTable is
        /// called after this.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Order matters: the arrays are cleared first so that only the explicit defaults
            // decide what starts locked. The LockElement calls inside the defaults set m_IsDirty,
            // which lets LoadLockTable save the defaults when nothing is stored yet.
            InitializeArrays();
            InitializeLockedElements();
            // Fetched last; SaveLockTable and LoadLockTable both use m_SaveManager and must not
            // run before this.
            InitializeSaver();
        }

        /// <summary>
        /// Only the base shutdown runs; lock changes made since the last save are not written here,
        /// so SaveLockTable has to be called first to keep them.
        /// </summary>
        public override void Shutdown()
        {
            base.Shutdown();
        }

        /// <summary>
        /// Sets each slot to initValue; an array that fails UnityEngineExtensions.IsValid is left
        /// untouched.
        /// </summary>
        private void InitializeArray(ref bool[] array, bool initValue)
        {
            if(UnityEngineExtensions.IsValid(array))
            {
                for(int eltIdx = 0; eltIdx < array.Length; ++eltIdx)
                {
                    array[eltIdx] = initValue;
                }
            }
        }
        /// <summary>
        /// Clears both the main and the demo arrays to unlocked.
        /// </summary>
        private void InitializeArrays()
        {
            InitializeArray(ref m_GameModes, false);
            InitializeArray(ref m_Fields, false);
            InitializeArray(ref m_Teams, false);
            InitializeArray(ref m_SpecialSkills, false);
            InitializeArray(ref m_Dribbles, false);
            InitializeArray(ref m_Spirits, false);

            InitializeArray(ref m_DemoGameModes, false);
            InitializeArray(ref m_DemoFields, false);
            InitializeArray(ref m_DemoTeams, false);
            InitializeArray(ref m_DemoSpecialSkills, false);
            InitializeArray(ref m_DemoDribbles, false);
            InitializeArray(ref m_DemoSpirits, false);
        }

        /// <summary>
        /// Applies the default locks for every category, main and demo; each helper relies on
        /// InitializeArrays having cleared the slots it does not name.
        /// </summary>
        private void InitializeLockedElements()
        {
            InitializeLockedElementsForGameModes();
            InitializeLockedElementsForFields();
            InitializeLockedElementsForTeams();
            InitializeLockedElementsForSpecialSkills();
            InitializeLockedElementsForDribbles();
            InitializeLockedElementsForSpirits();
        }
        /// <summary>
        /// Calls LockElement directly rather than LockGameMode, so any value outside the array is
        /// skipped without an error log. The demo defaults repeat the main ones exactly.
        /// </summary>
        private void InitializeLockedElementsForGameModes()
        {
            LockElement(ref m_GameModes, (int)EGameMode.Foosball,   false); // First gamemode should be always unlocked
            LockElement(ref m_GameModes, (int)EGameMode.Futvolley,         true);
            LockElement(ref m_GameModes, (int)EGameMode.Jokgu,    true);
            LockElement(ref m_GameModes, (int)EGameMode.PassToTen,         true);
            LockElement(ref m_GameModes, (int)EGameMode.MetegolEntra,   true);
            LockElement(ref m_GameModes, (int)EGameMode.Count,          false); // Count is never locked

            LockElement(ref m_DemoGameModes, (int)EGameMode.Foosball,   false); // First gamemode should be always unlocked
            LockElement(ref m_DemoGameModes, (int)EGameMode.Futvolley,         true);
            LockElement(ref m_DemoGameModes, (int)EGameMode.Jokgu,    true);
            LockElement(ref m_DemoGameModes, (int)EGameMode.PassToTen,         true);
            LockElement(ref m_DemoGameModes, (int)EGameMode.MetegolEntra,   true);
            LockElement(ref m_DemoGameModes, (int)EGameMode.Count,          false); // Count is never locked
        }
        /// <summary>
        /// Fields are indexed by ETeam: the Stripped and Count slots start unlocked and the seven
        /// other listed teams start locked, identically in the demo array. Any ETeam value not
        /// named keeps the false set by InitializeArrays.
        /// </summary>
        private void InitializeLockedElementsForFields()
        {
            LockElement(ref m_Fields, (int)ETeam.Stripped,     false); // First field should be always unlocked
            LockElement(ref m_Fields, (int)ETeam.Count,     false); // Count is never locked
            LockElement(ref m_Fields, (int)ETeam.RollingPlayers,    true);
            LockElement(ref m_Fields, (int)ETeam.EasternIceCubes,       true);
            LockElement(ref m_Fields, (int)ETeam.Unibrownies,    true);
            LockElement(ref m_Fields, (int)ETeam.IntentionalFoolers,      true);
            LockElement(ref m_Fields, (int)ETeam.PinkGang,       true);
            LockElement(ref m_Fields, (int)ETeam.Tanneds,      true);
            LockElement(ref m_Fields, (int)ETeam.Granates,    true);

            LockElement(ref m_DemoFields, (int)ETeam.Stripped,     false); // First field should be always unlocked
            LockElement(ref m_DemoFields, (int)ETeam.Count,     false); // Count is never locked
            LockElement(ref m_DemoFields, (int)ETeam.RollingPlayers,    true);
            LockElement(ref m_DemoFields, (int)ETeam.EasternIceCubes,       true);
            LockElement(ref m_DemoFields, (int)ETeam.Unibrownies,    true);
            LockElement(ref m_DemoFields, (int)ETeam.IntentionalFoolers,      true);
            LockElement(ref m_DemoFields, (int)ETeam.PinkGang,       true);
            LockElement(ref m_DemoFields, (int)ETeam.Tanneds,      true);
            LockElement(ref m_DemoFields, (int)ETeam.Granates,    true);
        }
        /// <summary>
        /// Same layout as fields: Stripped and Count unlocked, the seven other listed teams locked,
        /// in both arrays.
        /// </summary>
        private void InitializeLockedElementsForTeams()
        {
            LockElement(ref m_Teams, (int)ETeam.Stripped,  false); // First team should be always unlocked
            LockElement(ref m_Teams, (int)ETeam.Count,  false); // Count is never locked
            LockElement(ref m_Teams, (int)ETeam.RollingPlayers, true);
            LockElement(ref m_Teams, (int)ETeam.EasternIceCubes,    true);
            LockElement(ref m_Teams, (int)ETeam.Unibrownies, true);
            LockElement(ref m_Teams, (int)ETeam.IntentionalFoolers,   true);
            LockElement(ref m_Teams, (int)ETeam.PinkGang,    true);
            LockElement(ref m_Teams, (int)ETeam.Tanneds,   true);
            LockElement(ref m_Teams, (int)ETeam.Granates, true);

            LockElement(ref m_DemoTeams, (int)ETeam.Stripped,  false); // First team should be always unlocked
            LockElement(ref m_DemoTeams, (int)ETeam.Count,  false); // Count is never locked
            LockElement(ref m_DemoTeams, (int)ETeam.RollingPlayers, true);
            LockElement(ref m_DemoTeams, (int)ETeam.EasternIceCubes,    true);
            LockElement(ref m_DemoTeams, (int)ETeam.Unibrownies, true);
            LockElement(ref m_DemoTeams, (int)ETeam.IntentionalFoolers,   true);
            LockElement(ref m_DemoTeams, (int)ETeam.PinkGang,    true);
            LockElement(ref m_DemoTeams, (int)ETeam.Tanneds,   true);
            LockElement(ref m_DemoTeams, (int)ETeam.Granates, true);
        }
        /// <summary>
        /// Unlike fields, teams and spirits, the Count slot starts locked here, in both the main
        /// and demo arrays; only Stripped starts unlocked among the listed values.
        /// </summary>
        private void InitializeLockedElementsForSpecialSkills()
        {
            LockElement(ref m_SpecialSkills, (int)ETeam.Stripped,      false); // First skill should be always unlocked
            LockElement(ref m_SpecialSkills, (int)ETeam.Count,      true);
            LockElement(ref m_SpecialSkills, (int)ETeam.RollingPlayers,     true);
            LockElement(ref m_SpecialSkills, (int)ETeam.EasternIceCubes,        true);
            LockElement(ref m_SpecialSkills, (int)ETeam.Unibrownies,     true);
            LockElement(ref m_SpecialSkills, (int)ETeam.IntentionalFoolers,       true);
            LockElement(ref m_SpecialSkills, (int)ETeam.PinkGang,        true);
            LockElement(ref m_SpecialSkills, (int)ETeam.Tanneds,       true);
            LockElement(ref m_SpecialSkills, (int)ETeam.Granates,     true);

            LockElement(ref m_DemoSpecialSkills, (int)ETeam.Stripped,  false); // First skill should be always unlocked
            LockElement(ref m_DemoSpecialSkills, (int)ETeam.Count,  true);
            LockElement(ref m_DemoSpecialSkills, (int)ETeam.RollingPlayers, true);
            LockElement(ref m_DemoSpecialSkills, (int)ETeam.EasternIceCubes,    true);
            LockElement(ref m_DemoSpecialSkills, (int)ETeam.Unibrownies, true);
            LockElement(ref m_DemoSpecialSkills, (int)ETeam.IntentionalFoolers,   true);
            LockElement(ref m_DemoSpecialSkills, (int)ETeam.PinkGang,    true);
            LockElement(ref m_DemoSpecialSkills, (int)ETeam.Tanneds,   true);
            LockElement(ref m_DemoSpecialSkills, (int)ETeam.Granates, true);
        }
        /// <summary>
        /// Same pattern as special skills: Count starts locked and only Stripped starts unlocked,
        /// in both arrays.
        /// </summary>
        private void InitializeLockedElementsForDribbles()
        {
            LockElement(ref m_Dribbles, (int)ETeam.Stripped,   false); // First dribble should be always unlocked
            LockElement(ref m_Dribbles, (int)ETeam.Count,   true);
            LockElement(ref m_Dribbles, (int)ETeam.RollingPlayers,  true);
            LockElement(ref m_Dribbles, (int)ETeam.EasternIceCubes,     true);
            LockElement(ref m_Dribbles, (int)ETeam.Unibrownies,  true);
            LockElement(ref m_Dribbles, (int)ETeam.IntentionalFoolers,    true);
            LockElement(ref m_Dribbles, (int)ETeam.PinkGang,     true);
            LockElement(ref m_Dribbles, (int)ETeam.Tanneds,    true);
            LockElement(ref m_Dribbles, (int)ETeam.Granates,  true);

            LockElement(ref m_DemoDribbles, (int)ETeam.Stripped,       false); // First dribble should be always unlocked
            LockElement(ref m_DemoDribbles, (int)ETeam.Count,       true);
            LockElement(ref m_DemoDribbles, (int)ETeam.RollingPlayers,      true);
            LockElement(ref m_DemoDribbles, (int)ETeam.EasternIceCubes,         true);
            LockElement(ref m_DemoDribbles, (int)ETeam.Unibrownies,      true);
            LockElement(ref m_DemoDribbles, (int)ETeam.IntentionalFoolers,        true);
            LockElement(ref m_DemoDribbles, (int)ETeam.PinkGang,         true);
            LockElement(ref m_DemoDribbles, (int)ETeam.Tanneds,        true);
            LockElement(ref m_DemoDribbles, (int)ETeam.Granates,      true);
        }
        /// <summary>
        /// Spirits follow the field layout: Stripped and Count unlocked, the seven other listed
        /// teams locked.
        /// </summary>
        private void InitializeLockedElementsForSpirits()
        {
            LockElement(ref m_Spirits, (int)ETeam.Stripped,    false); // First spirit should be always unlocked
            LockElement(ref m_Spirits, (int)ETeam.Count,    false); // Count is never locked
            LockElement(ref m_Spirits, (int)ETeam.RollingPlayers,   true);
            LockElement(ref m_Spirits, (int)ETeam.EasternIceCubes,      true);
            LockElement(ref m_Spirits, (int)ETeam.Unibrownies,   true);
            LockElement(ref m_Spirits, (int)ETeam.IntentionalFoolers,     true);
            LockElement(ref m_Spirits, (int)ETeam.PinkGang,      true);
            LockElement(ref m_Spirits, (int)ETeam.Tanneds,     true);
            LockElement(ref m_Spirits, (int)ETeam.Granates,   true);

            LockElement(ref m_DemoSpirits, (int)ETeam.Stripped,        false); // First spirit should be always unlocked
            LockElement(ref m_DemoSpirits, (int)ETeam.Count,        false); // Count is never locked
            LockElement(ref m_DemoSpirits, (int)ETeam.RollingPlayers,       true);
            LockElement(ref m_DemoSpirits, (int)ETeam.EasternIceCubes,          true);
            LockElement(ref m_DemoSpirits, (int)ETeam.Unibrownies,       true);
            LockElement(ref m_DemoSpirits, (int)ETeam.IntentionalFoolers,         true);
            LockElement(ref m_DemoSpirits, (int)ETeam.PinkGang,          true);
            LockElement(ref m_DemoSpirits, (int)ETeam.Tanneds,         true);
            LockElement(ref m_DemoSpirits, (int)ETeam.Granates,       true);
        }
        
        /// <summary>
        /// Shared log for an index outside its category array; arrayEltCount is the array length,
        /// so index 12 against a 10-slot array logs '12 / 10'.
        /// </summary>
        private void LogLockError(string str, int idx, int arrayEltCount)
        {
            Logger.Log("Error", "Element '" + str + "' is not consider in its array (idx: " + idx + " / " + arrayEltCount + ")");
        }
        
        /// <summary>
        /// Clears fields, teams, special skills, dribbles and spirits in the main arrays only; game
        /// modes and all demo arrays keep their state, so a demo build still reports its demo
        /// locks.
        /// </summary>
        public void UnlockThemAll()
        {
            for (int i = 0; i < m_Fields.Length; ++i)
            {
                m_Fields[i] = false;
            }

            for (int i = 0; i < m_Teams.Length; ++i)
            {
                m_Teams[i] = false;
            }

            for (int i = 0; i < m_SpecialSkills.Length; ++i)
            {
                m_SpecialSkills[i] = false;
            }

            for (int i = 0; i < m_Dribbles.Length; ++i)
            {
                m_Dribbles[i] = false;
            }

            for (int i = 0; i < m_Spirits.Length; ++i)
            {
                m_Spirits[i] = false;
            }

            // Forces the dirty flag so the save below always writes, even when every slot was
            // already unlocked.
            m_IsDirty = true;
            SaveLockTable();
        }
        #endregion
        #region Public Accessors
        /// <summary>
        /// When true, the public Is...Locked queries check the demo arrays before the main ones;
        /// serialization and ProcessUnlockRequests ignore it.
        /// </summary>
        public bool IsDemoVersion
        {
            get
            {
                return m_IsDemoVersion;
            }
            set
            {
                m_IsDemoVersion = value;
            }
        }
        /// <summary>
        /// When true, the public Is...Locked queries report every element unlocked with demoLock
        /// false. The stored arrays are not changed, and the private IsLocked used by
        /// ProcessUnlockRequests ignores this flag.
        /// </summary>
        public bool FakeUnlock
        {
            get
            {
                return m_FakeUnlock;
            }
            set
            {
                m_FakeUnlock = value;
            }
        }
        #endregion



        #region Private Methods
        #region Private Locking Toolset
        /// <summary>
        /// Reads one slot without logging. The return value says whether eltIdx was in range and
        /// locked carries the state; out of range gives false for both, so callers must check the
        /// return value to tell that case from an unlocked slot.
        /// </summary>
        private bool IsElementLocked(ref bool[] array, int eltIdx, out bool locked)
        {
            locked = false;

            if (0 <= eltIdx && eltIdx < array.Length)
            {
                locked = array[eltIdx];
                return true;
            }

            return false;
        }
        /// <returns>
        /// True if element is locked.
        /// </returns>
        private bool LockElement(ref bool[] array, int eltIdx, bool locked)
        {
            // Writes one slot and marks the table dirty, returning whether eltIdx was in range;
            // the result reports success, not the lock state. An out-of-range index changes
            // nothing and leaves m_IsDirty as it was.
            if(eltIdx >= 0 && eltIdx < array.Length)
            {
                array[eltIdx] = locked;
                m_IsDirty = true;
                return true;
            }

            return false;
        }
        /// <summary>
        /// The local variable holds the same array reference as m_GameModes, so LockElement writes
        /// into the field's array; a mode outside the array is logged rather than written.
        /// </summary>
        private void LockGameMode(EGameMode elt, bool b)
        {
            bool[] array = m_GameModes;

            if(LockElement(ref array, (int)elt, b))
            {
                return;
            }

            LogLockError(elt.ToString(), (int)elt, array.Length);
        }
        /// <summary>
        /// Same pattern as LockGameMode, on the field array indexed by ETeam.
        /// </summary>
        private void LockField(ETeam elt, bool b)
        {
            bool[] array = m_Fields;

            if (LockElement(ref array, (int)elt, b))
            {
                return;
            }

            LogLockError(elt.ToString(), (int)elt, array.Length);
        }
        /// <summary>
        /// Same pattern, on the team array.
        /// </summary>
        private void LockTeam(ETeam elt, bool b)
        {
            bool[] array = m_Teams;

            if (LockElement(ref array, (int)elt, b))
            {
                return;
            }

            LogLockError(elt.ToString(), (int)elt, array.Length);
        }
        private void LockSpecialSkill(ETeam elt, bool b)
        {
            bool[] array = m_SpecialSkills;

            if (LockElement(ref array, (int)elt, b))
            {
                return;
            }

            LogLockError(elt.ToString(), (int)elt, array.Length);
        }
        private void LockDribble(ETeam elt, bool b)
        {
            bool[] array = m_Dribbles;

            if (LockElement(ref array, (int)elt, b))
            {
                return;
            }

            LogLockError(elt.ToString(), (int)elt, array.Length);
        }
        private void LockSpirit(ETeam elt, bool b)
        {
            bool[] array = m_Spirits;

            if (LockElement(ref array, (int)elt, b))
            {
                return;
            }

            LogLockError(elt.ToString(), (int)elt, array.Length);
        }




        /// <summary>
        /// Routes a lock change to the setter for its category; elt is unboxed as EGameMode or
        /// ETeam by category. An unknown category changes nothing and logs nothing.
        /// </summary>
        private void Lock(ELockable lockable, object elt, bool b)
        {
            switch(lockable)
            {
                case ELockable.GameMode:
                    LockGameMode((EGameMode)elt, b);
                break;
                case ELockable.Field:
                    LockField((ETeam)elt, b);
                break;
                case ELockable.Team:
                    LockTeam((ETeam)elt, b);
                break;
                case ELockable.SuperSkill:
                    LockSpecialSkill((ETeam)elt, b);
                break;
                case ELockable.Dribble:
                    LockDribble((ETeam)elt, b);
                break;
                case ELockable.Spirit:
                    LockSpirit((ETeam)elt, b);
                break;
            }
        }

        /// <returns>
        /// True if element is locked.
        /// </returns>
        public bool IsGameModeLocked(EGameMode elt, out bool demoLock)
        {
            // Lookup order: FakeUnlock returns unlocked; in a demo build a locked demo slot
            // returns true with demoLock true; otherwise the main slot decides. Example: demo
            // build, main false and demo true gives true with demoLock true; main true and demo
            // false gives true with demoLock false.
            bool[] array = m_GameModes;
            demoLock = false;

            if (m_FakeUnlock)
            {
                return false;
            }
            if (m_IsDemoVersion)
            {
                bool[] demoArray = m_DemoGameModes;
                // Only a locked demo slot short-circuits; an unlocked or out-of-range demo slot
                // falls through to the main array with demoLock left false.
                if (IsElementLocked(ref demoArray, (int)elt, out demoLock) && demoLock) { return true; }
            }
            bool isLocked = false;
            if (IsElementLocked(ref array, (int)elt, out isLocked))
            {
                return isLocked;
            }

            // A mode outside the main array is logged and reported unlocked.
            LogLockError(elt.ToString(), (int)elt, array.Length);
            return false;
        }
        /// <summary>
        /// Same lookup order as IsGameModeLocked, on the field arrays indexed by ETeam.
        /// </summary>
        public bool IsFieldLocked(ETeam elt, out bool demoLock)
        {
            bool[] array = m_Fields;
            demoLock = false;

            if (m_FakeUnlock)
            {
                return false;
            }
            if (m_IsDemoVersion)
            {
                bool[] demoArray = m_DemoFields;
                if (IsElementLocked(ref demoArray, (int)elt, out demoLock) && demoLock) { return true; }
            }

            bool isLocked = false;
            if (IsElementLocked(ref array, (int)elt, out isLocked))
            {
                return isLocked;
            }

            LogLockError(elt.ToString(), (int)elt, array.Length);
            return false;
        }
        /// <summary>
        /// Same lookup order as IsGameModeLocked, on the team arrays.
        /// </summary>
        public bool IsTeamLocked(ETeam elt, out bool demoLock)
        {
            bool[] array = m_Teams;
            demoLock = false;

            if (m_FakeUnlock)
            {
                return false;
            }
            if (m_IsDemoVersion)
            {
                bool[] demoArray = m_DemoTeams;
                if (IsElementLocked(ref demoArray, (int)elt, out demoLock) && demoLock) { return true; }
            }
            bool isLocked = false;
            if (IsElementLocked(ref array, (int)elt, out isLocked))
            {
                return isLocked;
            }

            LogLockError(elt.ToString(), (int)elt, array.Length);
            return false;
        }
        /// <summary>
        /// Same lookup order, on the special skill arrays; the ELockable.SuperSkill category maps
        /// here.
        /// </summary>
        public bool IsSpecialSkillLocked(ETeam elt, out bool demoLock)
        {
            bool[] array = m_SpecialSkills;
            demoLock = false;

            if (m_FakeUnlock)
            {
                return false;
            }
            if (m_IsDemoVersion)
            {
                bool[] demoArray = m_DemoSpecialSkills;
                if (IsElementLocked(ref demoArray, (int)elt, out demoLock) && demoLock) { return true; }
            }
            bool isLocked = false;
            if (IsElementLocked(ref array, (int)elt, out isLocked))
            {
                return isLocked;
            }

            LogLockError(elt.ToString(), (int)elt, array.Length);
            return false;
        }
        /// <summary>
        /// Same lookup order, on the dribble arrays.
        /// </summary>
        public bool IsDribbleLocked(ETeam elt, out bool demoLock)
        {
            bool[] array = m_Dribbles;
            demoLock = false;

            if (m_FakeUnlock)
            {
                return false;
            }
            if (m_IsDemoVersion)
            {
                bool[] demoArray = m_DemoDribbles;
                if (IsElementLocked(ref demoArray, (int)elt, out demoLock) && demoLock) { return true; }
            }
            bool isLocked = false;
            if (IsElementLocked(ref array, (int)elt, out isLocked))
            {
                return isLocked;
            }

            LogLockError(elt.ToString(), (int)elt, array.Length);
            return false;
        }
        /// <summary>
        /// Same lookup order, on the spirit arrays.
        /// </summary>
        public bool IsSpiritLocked(ETeam elt, out bool demoLock)
        {
            bool[] array = m_Spirits;
            demoLock = false;

            if (m_FakeUnlock)
            {
                return false;
            }
            if (m_IsDemoVersion)
            {
                bool[] demoArray = m_DemoSpirits;
                if (IsElementLocked(ref demoArray, (int)elt, out demoLock) && demoLock) { return true; }
            }
            bool isLocked = false;
            if (IsElementLocked(ref array, (int)elt, out isLocked))
            {
                return isLocked;
            }

            LogLockError(elt.ToString(), (int)elt, array.Length);
            return false;
        }

        /// <returns>
        /// True if element is locked.
        /// </returns>
        private bool IsLocked(ELockable lockable, object elt)
        {
            // Main-table check used by ProcessUnlockRequests: it ignores FakeUnlock and the demo
            // arrays and does not log, so an out-of-range element or unknown category reads as
            // unlocked and its request is skipped.
            bool isLocked = false;
            switch(lockable)
            {
                case ELockable.GameMode:
                    IsElementLocked(ref m_GameModes, (int)elt, out isLocked);
                break;
                case ELockable.Field:
                    IsElementLocked(ref m_Fields, (int)elt, out isLocked);
                break;
                case ELockable.Team:
                    IsElementLocked(ref m_Teams, (int)elt, out isLocked);
                break;
                case ELockable.SuperSkill:
                    IsElementLocked(ref m_SpecialSkills, (int)elt, out isLocked);
                break;
                case ELockable.Dribble:
                    IsElementLocked(ref m_Dribbles, (int)elt, out isLocked);
                break;
                case ELockable.Spirit:
                    IsElementLocked(ref m_Spirits, (int)elt, out isLocked);
                break;
            }

            return isLocked;
        }
        /// <returns>
        /// True if element is locked.
        /// </returns>
        public bool IsLocked(ELockable lockable, object elt, out bool demoLock)
        {
            // Public dispatcher to the per-category queries, so FakeUnlock and the demo rules
            // apply; elt must hold the enum matching the category. An unknown category reports
            // unlocked with demoLock false.
            switch(lockable)
            {
                case ELockable.GameMode:
                    return IsGameModeLocked((EGameMode)elt, out demoLock);
                case ELockable.Field:
                    return IsFieldLocked((ETeam)elt, out demoLock);
                case ELockable.Team:
                    return IsTeamLocked((ETeam)elt, out demoLock);
                case ELockable.SuperSkill:
                    return IsSpecialSkillLocked((ETeam)elt, out demoLock);
                case ELockable.Dribble:
                    return IsDribbleLocked((ETeam)elt, out demoLock);
                case ELockable.Spirit:
                    return IsSpiritLocked((ETeam)elt, out demoLock);
            }

            demoLock = false;
            return false;
        }
        #endregion
        #region Private Serialization/Unserialization Toolset
        /// <summary>
        /// Each main array becomes one character per slot, '1' locked and '0' unlocked, and the
        /// segments are joined by '-' in the fixed order game modes, fields, teams, special skills,
        /// dribbles, spirits. With one 6-slot and five 10-slot arrays that is 56 characters plus 5
        /// separators, 61 in all. Demo arrays and FakeUnlock are not included.
        /// </summary>
        public string GetSequence()
        {
            string serialized = string.Empty;
            serialized += (SerializeArray(ref m_GameModes) + c_SeparatorChar);
            serialized += (SerializeArray(ref m_Fields) + c_SeparatorChar);
            serialized += (SerializeArray(ref m_Teams) + c_SeparatorChar);
            serialized += (SerializeArray(ref m_SpecialSkills) + c_SeparatorChar);
            serialized += (SerializeArray(ref m_Dribbles) + c_SeparatorChar);
            serialized += (SerializeArray(ref m_Spirits));
            
            return serialized;
        }
        /// <summary>
        /// Writes only when something changed since the last save; 'LockTable' is the same key
        /// LoadLockTable reads, and WriteSaves is called right away so the value is written out
        /// immediately.
        /// </summary>
        public void SaveLockTable()
        {
            if (m_IsDirty)
            {
                string serialized = string.Empty;
                serialized = GetSequence();

                m_SaveManager.SetValue("LockTable", serialized);
                m_SaveManager.WriteSaves();
                // Cleared only after both save calls return, so if either one throws, the table
                // stays dirty.
                m_IsDirty = false;
            }
        }
        /// <summary>
        /// Stores the SaveManager singleton in m_SaveManager for the save and load methods.
        /// </summary>
        private void InitializeSaver()
        {
            Singleton<SaveManager>.GetInstance(ref m_SaveManager);
        }

        /// <summary>
        /// Overwrites the main arrays from the stored string, segment by segment in the order
        /// GetSequence wrote them. Missing trailing segments leave their arrays at the defaults,
        /// and a short segment replaces only its leading slots, so slots past its end keep their
        /// default lock.
        /// </summary>
        public void LoadLockTable()
        {
            string serialized = string.Empty;
            string[] splited = null;

            serialized = (string)m_SaveManager.GetValue("LockTable");
            if (serialized != string.Empty)
            {
                // A string with no separator yields a single segment, which is applied to game
                // modes only.
                splited = serialized.Split(new char[] { c_SeparatorChar });
                if (splited != null)
                {
                    if (splited.Length > 0) { UnserializeArray(ref m_GameModes, splited[0]); }
                    if (splited.Length > 1) { UnserializeArray(ref m_Fields, splited[1]); }
                    if (splited.Length > 2) { UnserializeArray(ref m_Teams, splited[2]); }
                    if (splited.Length > 3) { UnserializeArray(ref m_SpecialSkills, splited[3]); }
                    if (splited.Length > 4) { UnserializeArray(ref m_Dribbles, splited[4]); }
                    if (splited.Length > 5) { UnserializeArray(ref m_Spirits, splited[5]); }
                }
            }
            else
            {
                // Nothing stored yet, so the current defaults are written; this depends on the
                // dirty flag set while Initialize applied them, without which SaveLockTable would
                // write nothing.
                SaveLockTable();
            }
        }

        /// <summary>
        /// Example: {false, true, true} becomes "011"; the string is built by concatenation, one
        /// character per slot.
        /// </summary>
        private string SerializeArray(ref bool[] array)
        {
            string serialized = string.Empty;
            for(int i = 0; i < array.Length; ++i)
            {
                serialized += (array[i] ? c_LockedChar : c_UnlockedChar);
            }

            return serialized;
        }
        /// <summary>
        /// Slot i takes serialized[i], and only c_LockedChar means locked, so "1x0" gives {true,
        /// false, false}. The segment may not be longer than the array. m_IsDirty is not touched,
        /// so loading alone triggers no save.
        /// </summary>
        private void UnserializeArray(ref bool[] array, string serialized)
        {
            for(int i = 0; i < serialized.Length; ++i)
            {
                array[i] = (serialized[i] == c_LockedChar);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Lets callers test characters of GetSequence output without access to the private
        /// constant.
        /// </summary>
        public char UnlockedChar
        {
            get
            {
                return c_UnlockedChar;
            }
        }


        #region Public Unlock/To Be Unlocked Toolset
        /// <summary>
        /// Queues a request without checking it; the lock state is examined, and the element
        /// unlocked, only when ProcessUnlockRequests runs. Duplicate requests are stored as
        /// separate entries.
        /// </summary>
        public void AskForUnlock(ELockable lockable, object elt)
        {
            Unlocker unlkr = new Unlocker();
            unlkr.Lockable = lockable;
            unlkr.Element = elt;

            m_ToBeUnlocked.Add(unlkr);
        }
        /// <summary>
        /// Unlocks each queued element that is still locked in the main table, then calls function
        /// with its category and, when Steamworks is initialized, reports it through
        /// Zennetro.Achievements.UnlockReward. An element already unlocked, including a duplicate
        /// request, is skipped, so the callback fires once per element actually unlocked. Changes
        /// only mark the table dirty; SaveLockTable must be called to persist them.
        /// </summary>
        public void ProcessUnlockRequests(bool doesClearList, UnlockEvent function)
        {
            foreach (Unlocker unlkr in m_ToBeUnlocked)
            {
                // Uses the private check, so FakeUnlock and demo locks do not prevent a real
                // unlock from being recorded in the main table.
                if(IsLocked(unlkr.Lockable, unlkr.Element))
                {
                    Lock(unlkr.Lockable, unlkr.Element, false);

                    if(function != null)
                    {
                        function(unlkr.Lockable);
                    }

                    if(Steamworks.IsInitialized)
                    {
                        Zennetro.Achievements.UnlockReward(unlkr.Lockable, unlkr.Element);
                    }
                }
            }

            // With doesClearList false the requests stay queued; running them again finds their
            // elements unlocked and does nothing unless something locked them again in between.
            if (doesClearList)
            {
                m_ToBeUnlocked.Clear();
            }
        }
        /// <summary>
        /// Drops all pending requests without unlocking anything.
        /// </summary>
        public void CancelUnlockReqests()
        {
            m_ToBeUnlocked.Clear();
        }
        #endregion
        #region Public Unlock/To Be Unlocked Toolset
        /// <summary>
        /// Only the base clear runs; the lock arrays, the dirty flag and the request queue keep
        /// their contents.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
        }
        #endregion
    }
}
