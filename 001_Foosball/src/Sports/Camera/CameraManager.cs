/*
 * Game-level camera manager that owns the camera state machine and switches it between per-sport
 * camera states. The private constructor sets a default offset, smoothing factor and distance, and
 * initializes the JalbeVio camera manager. Initialize creates the CameraFSM, and the update, GUI,
 * gizmo and state-change methods all use it. Each frame callback runs the base manager first, then
 * the machine. Target, Field, Offset, SmoothFactor and DesiredDistance are shared settings that
 * states such as DebugState read.
 */
using JalbeVio;
using JalbeVio.FSM;
using JalbeVio.Pause;
using System;
using UnityEngine;

using Foosball;
using Foosball.Camera;
using Futvolley.Camera;
using Jokgu.Camera;
using Metegol.Camera;
using PanYQueso.Camera;
using PassToTen.Camera;
using PassToTen;

namespace Sports.Camera
{
	public class CameraManager : ManagerBase<CameraManager>
	{
		protected JalbeVio.CameraManager m_RealCameraManager;

		protected CameraFSM				m_CameraFSM;
		
		protected Transform		m_Target;
		protected Field.IField	m_Field;

		protected Vector3	m_Offset;
		protected float		m_SmoothFactor;
		protected float 	m_DesiredDistance;

		/// <summary>
		/// An instance already held in the singleton tables is returned as is. If no constructor is
		/// registered, the method logs a warning and registers itself before building a new
		/// manager.
		/// </summary>
		public static TalreVia CreateInstance()
		{
			if( SingletonConstructor.ContainsInstance(typeof(CameraManager)) )
			{
				return SingletonConstructor.GetInstanceTable(typeof(CameraManager));
			}
			if( !SingletonConstructor.ContainsConstructor(typeof(CameraManager)) )
			{
				Logger.Log("Warning", "CameraManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable(typeof(CameraManager), CreateInstance);
			}
			return new CameraManager();
		}
		
		private CameraManager()
		{
			// The default offset is 12 units up and 18 units back from the target.
			m_Offset 			= new Vector3( 0.0f, 12.0f, -18.0f );
			m_SmoothFactor 		= 8.0f;
			m_DesiredDistance 	= 4.5f;
			
			Singleton<JalbeVio.CameraManager>.GetInstance(ref m_RealCameraManager);
			m_RealCameraManager.Initialize();
		}
		
		public override void Initialize ()
		{
			base.Initialize();
			
			// The CameraFSM constructor itself looks up the CameraManager singleton.
			m_CameraFSM = new CameraFSM();
		}
		
		public override void Update ()
		{
			base.Update ();
			
			m_CameraFSM.Update();
		}
		
		public override void FixedUpdate ()
		{
			base.FixedUpdate ();

			m_CameraFSM.FixedUpdate();
		}
		
		public override void LateUpdate ()
		{
			base.LateUpdate();
			
			m_CameraFSM.LateUpdate();
		}
		
		public override void Clear ()
		{
			base.Clear ();
			
			if(m_RealCameraManager != null)
			{
				m_RealCameraManager.Clear();
			}
		}
		
		public override void Shutdown ()
		{
			base.Shutdown ();
			
			// Shutdown clears the JalbeVio camera manager the same way Clear does.
			if(m_RealCameraManager != null)
			{
				m_RealCameraManager.Clear();
			}
		}
		public void OnGUI()
		{
			GUILayout.BeginHorizontal(GUILayout.Height(20));
				if (GUILayout.Button("DebugState"))
					DebugState();
			
			GUILayout.EndHorizontal();
			// The cast assumes every state in the machine is a CameraState.
			if( m_CameraFSM.CurrentState != null )
			{
				((CameraState)m_CameraFSM.CurrentState).OnGUI();
			}
			
		}
		
		public void OnDrawGizmos()
		{
			if( !Application.isPlaying )
				return;
			
			if( m_CameraFSM.CurrentState != null )
			{
				((CameraState)m_CameraFSM.CurrentState).OnDrawGizmos();
			}	
		}
		
		public Vector3 ComputeCameraForwardProjected()
		{
			Vector3 vect = m_RealCameraManager.Camera3D.transform.forward;
	
			// Dropping y gives the camera's heading on the ground plane, and the result is not
			// normalized; for example, a forward of (0, -0.6, 0.8) gives (0, 0, 0.8).
			return new Vector3(vect.x, 0, vect.z);
		}
		
		public void DebugState()
		{	
			// The debug state is entered only if the current state's type name does not already
			// contain "DebugState", and it uses the manager's current Target.
			if(( m_CameraFSM.CurrentState == null ) || (!m_CameraFSM.CurrentState.TypeName.Contains("DebugState")))
				m_CameraFSM.ChangeState(new States.DebugState(m_Target));
		}
		
		public void FoosballMainState( Foosball.DataTable datatable )
		{
			// The main-state methods always replace the current state, even one of the same type.
			// FlyCamera, FollowBall and PhaseState skip the change when that state type is already
			// active.
			m_CameraFSM.ChangeState ( new Foosball.Camera.CameraMainState (  datatable ) );
		}
		
		public void FlyCamera( Foosball.DataTable datatable )
		{	
			if(( m_CameraFSM.CurrentState == null ) || (!(m_CameraFSM.CurrentState is Foosball.Camera.FlyCamera)))
				m_CameraFSM.ChangeState( new Foosball.Camera.FlyCamera ( datatable ));
		}
		
		public void FollowBall( Foosball.DataTable datatable )
		{
			if(( m_CameraFSM.CurrentState == null ) || (!(m_CameraFSM.CurrentState is Foosball.Camera.FollowBall)))
				m_CameraFSM.ChangeState( new Foosball.Camera.FollowBall ( datatable ));
		}
		
		public void PassToTenMainState( PassToTen.DataTable datatable )
		{
			m_CameraFSM.ChangeState ( new PassToTen.Camera.CameraMainState (  datatable ) );	
		}
		
		public void MetegolMainState( Metegol.DataTable datatable )
		{
			m_CameraFSM.ChangeState ( new Metegol.Camera.CameraMainState (  datatable ) );
		}
		
		public void FutvolleyMainState( Transform target )
		{
			m_CameraFSM.ChangeState ( new Futvolley.Camera.CameraMainState ( target ) );
		}
		
		public void PanYQuesoMainState( Transform target )
		{
			m_CameraFSM.ChangeState ( new PanYQueso.Camera.CameraMainState ( target ) );
		}
		
		public void JokguMainState( Jokgu.Ball.Ball ball )
		{
			m_CameraFSM.ChangeState ( new Jokgu.Camera.CameraMainState (  ball ) );
		}
		
		public void PhaseState( Foosball.DataTable datatable )
		{
			if(( m_CameraFSM.CurrentState == null ) || (!(m_CameraFSM.CurrentState is Foosball.Camera.PhaseState)))
				m_CameraFSM.ChangeState( new Foosball.Camera.PhaseState ( datatable ));
		}
		
		public JalbeVio.CameraManager cameraManager
		{
			get
			{
				return m_RealCameraManager;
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

		public CameraFSM CameraFSM
		{
			get
			{
				return m_CameraFSM;
			}
		}

		public Field.IField Field
		{
			get
			{
				return m_Field;
			}
			set
			{
				m_Field = value;
			}
		}
		
		public Vector3 Offset
		{
			get
			{
				return m_Offset;
			}
			set
			{
				m_Offset = value;
			}
			
		}
		public float SmoothFactor
		{
			get
			{
				return m_SmoothFactor;
			}
			set
			{
				 m_SmoothFactor = value;
			}
		}
		public float DesiredDistance
		{
			get
			{
				return m_DesiredDistance;
			}
			set
			{
				m_DesiredDistance = value;
			}
		}
		
	}
	
}
