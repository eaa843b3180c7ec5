/*
 * Forwards AI work to an AiManagerDelegate set with SetDelegate, and adds a pause flag and an
 * enabled flag on top. It registers with the PauseManager on the game and cutscene layers, and
 * while paused Update does nothing. Changes to Enabled are passed on to the delegate as Sleep or
 * WakeUp calls. SetDelegate must run before ConfigureLevel, AddAgent or an Enabled change, since
 * those use the delegate without a null check, whereas Clear, Update and the drawing calls skip a
 * missing delegate.
 */
using JalbeVio;
using UnityEngine;
using JalbeVio.Pause;
using Sports.Avatar;

namespace Sports.Ai
{
    public class AiManager : ManagerBase<AiManager>, IPausable
    {
        private AiManagerDelegate m_Delegate;
        private bool m_Enabled;
        private bool m_IsPaused;

        #region Singleton
        private AiManager()
        {
            // Registered on both the game and cutscene layers; pausing either one stops every
            // agent.
            Register(PauseManager.ELayer.Game);
            Register(PauseManager.ELayer.Cutscenes);
        }

        /// <summary>
        /// Returns an instance already registered with SingletonConstructor if there is one.
        /// Otherwise it logs a warning and registers this method as the constructor when none is
        /// registered, then builds a new manager.
        /// </summary>
        public static TalreVia CreateInstance()
        {
            if (SingletonConstructor.ContainsInstance(typeof(AiManager)))
            {
                return SingletonConstructor.GetInstanceTable(typeof(AiManager));
            }
            if (!SingletonConstructor.ContainsConstructor(typeof(AiManager)))
            {
                Logger.Log("Warning", "AiManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(AiManager), new SingletonConstructor.Construct(AiManager.CreateInstance));
            }
            return new AiManager();
        }
        #endregion

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Shutdown()
        {
            // The PauseManager registration made in the constructor is dropped before the base
            // shutdown runs.
            Unregister();
            base.Shutdown();
        }

        public void ConfigureLevel(int possiblePriorityCount)
        {
            m_Delegate.ConfigureLevel(possiblePriorityCount);
        }

        public void AddAgent<AvatarInterface>(AiAgent<AvatarInterface>  agent, int priority)
            where AvatarInterface: IAvatar
        {
            m_Delegate.AddAgent<AvatarInterface>(agent, priority);
        }

        public override void Clear()
        {
            base.Clear();
            // Clearing also lifts any pause, but leaves Enabled as it was.
            m_IsPaused = false;
            if(m_Delegate != null)
                m_Delegate.Clear();
        }

        public void SetDelegate(AiManagerDelegate aiManagerDelegate)
        {
            m_Delegate = aiManagerDelegate;
            // Gives the delegate a back reference, which the delegate reads for Enabled in its own
            // guards.
            m_Delegate.SetManager(this);
        }

        public void OnDrawGizmos()
        {
            if (!Application.isPlaying)
                return;
            if (m_Delegate != null)
                m_Delegate.OnDrawGizmos();
        }

        public void OnGUI()
        {
            if (m_Delegate != null)
                m_Delegate.OnGUI();
        }

        private void Sleep()
        {
            m_Delegate.Sleep();
        }

        private void WakeUp()
        {
            m_Delegate.WakeUp();
        }

        public bool Enabled
        {
            get { return m_Enabled; }
            set
            {
                // m_Enabled is stored only after the delegate call, so the delegate's guards see
                // the previous value. For example, going from false to true, WakeUp runs while
                // Enabled still reads false.
                if (m_Enabled != value)
                {
                    if (value == true)
                        WakeUp();
                    else
                        Sleep();
                    m_Enabled = value;
                }
            }
        }

        public override void Update()
        {
            if(m_IsPaused)
                return;
			if(m_Delegate != null)
                m_Delegate.Update();
            // Runs on every unpaused frame, keeping the BallHolder log type in step with the AI
            // debug flag.
            Logger.EnableLogType("BallHolder", DebugComponent_AI.BallHolderLogEnabled);
        }

        #region IPausable Members

        public void Register(object layer)
        {
            PauseManager.Instance.RegisterObject(this, layer, true);
        }

        public void Unregister()
        {
            PauseManager.Instance.UnregisterObject(this);
        }

        /// <summary>
        /// No state is returned, so Resume has nothing to restore beyond clearing the flag.
        /// </summary>
        public object[] Pause(object layer)
        {
            m_IsPaused = true;
            return null;
        }

        public void Resume(object[] param, object layer)
        {
            m_IsPaused = false;
        }

        #endregion
    }
}
