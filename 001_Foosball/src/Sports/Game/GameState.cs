/*
 * Base state for GameFSM: Enter fetches the GUI manager singleton and copies the view from the
 * owning machine, with entry, exit and deletion logged by type name. Setting FSM also caches it as
 * a GameFSM.
 */
using JalbeVio;
using JalbeVio.FSM;
using Gui;

namespace Sports.Game
{
	public class GameState : FSBState
	{
		protected View.View m_GameMaster;
		protected GameFSM m_GameFSM;
		
		protected GuiManager m_GuiManager;
		
	    #region State implementation
        public GameState () : base()
        {
        }

		public override void Enter ()
		{
			base.Enter ();

			Singleton<GuiManager>.GetInstance(ref m_GuiManager);

			// FSM must already be a GameFSM here; the as cast yields null for any other machine.
			m_GameMaster = (FSM as GameFSM).GameMaster;

			Logger.Log("GameFSM", "Enter: " + TypeName);
		}

		public override void Exit ()
		{
			base.Exit ();
			
			Logger.Log("GameFSM", "Exit: " + TypeName);
		}
		
		// release resources
		public override void OnDelete ()
		{
			base.OnDelete ();
			
			Logger.Log("GameFSM", "OnDelete: " + TypeName);	
		}
		
		public virtual void OnGUI()
		{
			
		}
		
		public virtual void OnDrawGizmos()
		{
			
		}
		
        #endregion

		public override IFiniteStateMachine FSM { 
			get { return base.FSM; }
			set { 
				base.FSM = value;
				m_GameFSM = (value as GameFSM);
			}
		}

		public GameFSM GameFSM 
		{
			get
			{
				return m_GameFSM;
			}
		}
    }
}
