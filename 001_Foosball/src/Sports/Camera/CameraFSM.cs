/*
 * State machine that runs the active camera state and stops all updating while paused. The
 * constructor fetches the CameraManager singleton and registers with the pause manager on the Game
 * and Physic layers. Pause and Resume only flip m_IsPaused, which each update method checks before
 * doing anything. FixedUpdate and LateUpdate also forward to the current state after the base
 * call.
 */
using JalbeVio;
using JalbeVio.FSM;
using JalbeVio.Pause;

using UnityEngine;

using Foosball.Camera;
using Futvolley.Camera;
using Jokgu.Camera;
using Metegol.Camera;
using PanYQueso.Camera;
using PassToTen.Camera;

namespace Sports.Camera
{
	public class CameraFSM : FiniteStateMachine, IPausable
	{
		private CameraManager 	m_CameraManager;
		private bool m_IsPaused;
	
		public CameraFSM() : base()
		{
			Singleton<CameraManager>.GetInstance(ref m_CameraManager);
			
			Register(PauseManager.ELayer.Game);
			Register(PauseManager.ELayer.Physic);
		}
		
		public override void Update ()
		{
			if( m_IsPaused )
				return;
			base.Update ();
		}
		
		public override void FixedUpdate ()
		{
			if( m_IsPaused )
				return;
			base.FixedUpdate ();
		
			if (CurrentState != null)
				CurrentState.FixedUpdate();
		}
		
		public override void LateUpdate ()
		{
			if( m_IsPaused )
				return;
			base.LateUpdate ();
		
			if (CurrentState != null)
				CurrentState.LateUpdate();
		}
		public CameraManager cameraManager
		{
			get
			{
				return m_CameraManager;
			}
		}
		
	/////////////////////////////////////////
	// IPausable
		public void Register(object layer)
        {
			Singleton<PauseManager>.Instance.RegisterObject(this, layer);	
		}
		public void Unregister()
        {
			Singleton<PauseManager>.Instance.UnregisterObject(this);
		}
		public object[] Pause(object layer )
        {
			m_IsPaused = true;
			// Nothing needs to be handed back to Resume, since the flag is the only paused state.
			return null;
		}
		public void Resume(object[] param, object layer)
        {
			m_IsPaused = false;
		}
		/// <summary>
		/// Unfreezes the machine whatever layer paused it.
		/// </summary>
		public void Resume()
		{
			Resume(null, null);
		}
		
	}
}
