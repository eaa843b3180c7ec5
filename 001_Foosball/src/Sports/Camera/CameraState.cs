/*
 * Base for camera states that holds the target transform. On Enter it picks up the CameraManager
 * and its 3D camera through the owning CameraFSM and registers with the pause manager on the Game
 * and Physic layers; Exit unregisters it. The FSM setter keeps m_CameraFSM in step with the
 * machine, and Enter reads it, so a state has to be attached to a CameraFSM before it is entered.
 * Pause and Resume do nothing here.
 */
using JalbeVio;
using JalbeVio.FSM;
using JalbeVio.Pause;

using UnityEngine;

namespace Sports.Camera
{
	public abstract class CameraState : FSMState, IPausable
	{
		protected CameraManager m_CameraManager;
		
		protected CameraFSM 	m_CameraFSM;
		protected UnityEngine.Camera		m_Camera;
		
		protected Transform	m_Target;
		
		protected PauseManager m_PauseManager;
	
	////////////////////////////////////////
	// CameraState
	public CameraState( Transform target ) : base()
		{
			m_Target = target;
		}

		public override void Enter()
		{
			base.Enter();

			m_CameraManager = CameraFSM.cameraManager;
			m_Camera = m_CameraManager.cameraManager.Camera3D;

			m_PauseManager = Singleton<PauseManager>.Instance;
			
			Register(PauseManager.ELayer.Game);
			Register(PauseManager.ELayer.Physic);
			
			Logger.Log("CameraFSM", "Enter: " + TypeName);
		}

		public virtual void OnGUI()
		{
		}
		
		public virtual void OnDrawGizmos()
		{
		}

		public override void Exit()
		{
			base.Exit();
			
			Unregister();
			
			Logger.Log("CameraFSM", "Exit: " + TypeName);
		}

		public override void OnDelete()
		{
			base.OnDelete();
			
			Logger.Log("CameraiewFSM", "OnDelete: " + TypeName);
		}
		
		public override JalbeVio.FSM.IFiniteStateMachine FSM
		{
			get
			{
				return base.FSM;
			}
			set
			{
				base.FSM = value;
				// The "as" cast leaves m_CameraFSM null when the machine is not a CameraFSM.
				m_CameraFSM = value as CameraFSM;
			}
		}
		
		public CameraFSM CameraFSM
		{
			get
			{
				return m_CameraFSM;
			}
		}
		
		public Transform Target
		{
			get
			{
				return m_Target;
			}
			set
			{
				m_Target = value;
			}
		}
		
	/////////////////////////////////////////
	// IPausable
		public void Register(object layer)
        {
			// m_PauseManager is set in Enter, so Register and Unregister rely on Enter having run.
			m_PauseManager.RegisterObject(this, layer);	
		}
		public void Unregister()
        {
			m_PauseManager.UnregisterObject(this);
		}
		public object[] Pause(object layer )
        {
			return null;
		}
		public void Resume(object[] param, object layer)
        {
		}
	}
}
