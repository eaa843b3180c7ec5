/*
 * Spins its transform on each unpaused frame by m_EulerAngles, in degrees per second. Rotation
 * stops while the pause manager has paused the Physic layer this component registers with in
 * Start.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Pause;

public class Rotation : MonoBehaviour, IPausable
{
	#region Fields private
    private bool m_IsPaused = false;

    private PauseManager m_PauseManager;
	#endregion
	
	#region Editor options
    [SerializeField]
    private Vector3 m_EulerAngles = Vector3.zero;
	#endregion
    
    #region Unity Loop
		
		// Use this for initialization
		void Start ()
		{
		
			Register(PauseManager.ELayer.Physic);
		}
		
		// Update is called once per frame
		void Update ()
		{
			if (!m_IsPaused)
			{
				// Scaled by deltaTime, so (0, 90, 0) gives a quarter turn per second whatever the
				// frame rate.
				transform.Rotate(m_EulerAngles * Time.deltaTime);
			}
		}
	
	#endregion
    
    #region Pausable
        public object[] Pause(object layer)
        {
            m_IsPaused = true;

            return null;
        }
        public void Register(object layer)
        {
            m_PauseManager = Singleton<PauseManager>.Instance;
            m_PauseManager.RegisterObject(this, layer);
        }
        public void Resume(object[] param, object layer)
        {
            m_IsPaused = false;
        }
        public void Unregister()
        {
            // Uses the manager cached by Register, so Register must have run first.
            m_PauseManager.UnregisterObject(this);
        }
	#endregion
}
