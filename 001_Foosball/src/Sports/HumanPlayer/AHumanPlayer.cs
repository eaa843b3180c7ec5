/*
 * Base for a human player that owns a fixed array of controllers, updates each non-null one every
 * frame and shuts each down before its own shutdown. One controller index is active at a time, and
 * only that controller holds the player's current avatar; switching clears the avatar from the
 * previous one. SetControllable moves the IsControlled flag from the old avatar to the new one and
 * passes the new avatar to the active controller. SetDirections stores the directions, and profile
 * loading and control registration are left to subclasses.
 */
using JalbeVio;
using JalbeVio.FSM;
using Sports.Avatar;
using UnityEngine;

namespace Sports.HumanPlayer
{
	public abstract class AHumanPlayer<RealType, PlayerInterface, AvatarInterface> : TalreVia, 
																						IHumanPlayer<AvatarInterface>

	where RealType : AHumanPlayer<RealType, PlayerInterface, AvatarInterface>, IHumanPlayer<AvatarInterface>, PlayerInterface
    where PlayerInterface : class, IController<AvatarInterface>
    where AvatarInterface : IAvatar
	{        
		protected string 				m_PlayerName = "Player 1";
		protected float					m_InGameTime;

		protected AvatarInterface		m_Controllable = default(AvatarInterface);

		protected int					m_CurrentControllerActive = -1;
		protected PlayerInterface[]		m_Controllers;

		//pointers to get back the directions from the ADynamicState
		protected Vector3				m_Forward = Vector3.zero;
		protected Vector3				m_Left = Vector3.zero;
		protected Vector3				m_Up = Vector3.zero;

		protected View.View				m_MasterView;
		protected ADataTable 			m_DataTable;
		
		protected bool					m_Enabled = true;

		// ---
		
		protected AHumanPlayer(ADataTable dataTable, int controllersCount)
		{
			m_DataTable = dataTable;
			// Slots start empty; AddController fills them by index, so ids must lie between 0 and
			// controllersCount - 1.
			m_Controllers = new PlayerInterface[controllersCount];
			
			for (int i = 0; i < controllersCount; ++i)
			{
				m_Controllers[i] = null;
			}
		}
		
		// ---
		
		public abstract bool LoadProfile();
		public abstract bool RegisterControls();
		public abstract void UnregisterControls();

		public override void Update()
		{
			base.Update ();

			if (m_Controllers != null)
			{
				// Controllers run even while the player is not Enabled, since Update never reads
				// that flag.
				foreach (IController<AvatarInterface> controller in m_Controllers)
				{
					if (controller != null)
					{
						// pass-through
						controller.Update();
					}
				}
			}
		}
		
		public override void Shutdown()
		{
			for (int i = 0; i < m_Controllers.Length; ++i)
			{
				if (m_Controllers[i] != null)
				{
					m_Controllers[i].Shutdown();
				}
			}
			
			base.Shutdown ();
		}

		public virtual void AddController(int controllerId, IController<AvatarInterface> controller)
		{
			// A controller that is not a PlayerInterface leaves its slot null and only logs an
			// error.
			m_Controllers[controllerId] = controller as PlayerInterface;

			if (m_Controllers[controllerId] == null)
			{
				Logger.Log("Error", "m_Controller is null or not of type " + typeof(PlayerInterface) + ". Was it your intention ?");
			}
		}

		public virtual void ActivateController(int controllerId)
		{
			//trying to reactivate the current controller
			if(controllerId == m_CurrentControllerActive)
				return;

			// -1 means no controller is active; passing -1 deactivates the current one and
			// activates none.
			if(m_CurrentControllerActive != -1 && m_Controllers[m_CurrentControllerActive] != null)
				m_Controllers[m_CurrentControllerActive].SetControllable(default(AvatarInterface));

			m_CurrentControllerActive = controllerId;
			
			if(m_CurrentControllerActive != -1 && m_Controllers[m_CurrentControllerActive] != null)
				m_Controllers[m_CurrentControllerActive].SetControllable(m_Controllable);
		}
		
		public virtual void SetDirections(Vector3 forward, Vector3 left, Vector3 up)
		{
			m_Forward = forward;
			m_Left = left;
			m_Up = up;
		}
		

		public virtual void SetControllable(AvatarInterface controllable)
		{
			if((object)controllable == (object)m_Controllable)
				return;
			
			if (m_Controllable != null)
				m_Controllable.IsControlled = false;
			
			m_Controllable = controllable;
			
			// Inside this branch controllable is non-null, so the flag is always set to true.
			if (m_Controllable != null)
				m_Controllable.IsControlled = (controllable == null ? false : true);
			
			// A null avatar is passed on as well, so clearing the avatar also reaches the active
			// controller.
			if(m_CurrentControllerActive != -1)
				m_Controllers[m_CurrentControllerActive].SetControllable(controllable);
		}

		public virtual View.View MasterView 
		{
			get { return m_MasterView; }
			set { m_MasterView = value; }
		}
		
		public ADataTable DataTable
		{
			get { return m_DataTable; }
		}

		public string PlayerName
		{
			get { return m_PlayerName; }
			set { m_PlayerName=value;}
		}
			
		public float InGameTime
		{
			get { return m_InGameTime; }
			set { m_InGameTime=value;}
		}

		public virtual AvatarInterface Controllable
		{
			get { return m_Controllable; }
		}
		
		public Vector3 Forward
		{
			get { return m_Forward; }
		}
		
		public Vector3 Left
		{
			get { return m_Left; }
		}
		
		public virtual bool Enabled
		{
			get { return m_Enabled; }
			
			set { m_Enabled = value; }
		}
		
		public IController<AvatarInterface>[] GetControllers()
		{
			// Returns the live internal array through array covariance, not a copy.
			return m_Controllers;
		}
	}
}
