/*
 * State machine for a game view: it keeps the view given at construction and an optional data
 * table, and forwards GUI and gizmo drawing to the current state as a GameState.
 */
using UnityEngine;
using Sports.View;
using JalbeVio;
using JalbeVio.FSM;

namespace Sports.Game
{
	public class GameFSM : FiniteStateBehaviour
	{
		private View.View m_GameMaster;
		private ADataTable m_DataTable;
		
		public GameFSM(View.View gameMaster)
		{
			// The view is checked once here and has no setter afterwards.
			Scene.CheckAssertion(gameMaster, "GameFSM.GameMaster cannot be null.");
			m_GameMaster = gameMaster;
		}
        
		public void OnGUI()
		{
			if (CurrentState != null)
				(CurrentState as GameState).OnGUI();
		}
		
		public void OnDrawGizmos()
		{
			if(Application.isPlaying == false)
				return;
			
			if (CurrentState != null)
				(CurrentState as GameState).OnDrawGizmos();
		}
		
		// ---

		public virtual  View.View GameMaster
		{
			get { return m_GameMaster; }
		}
		
		public virtual ADataTable DataTable
		{
			get { return m_DataTable; }
			set { m_DataTable = value; }
		}
	}
}
