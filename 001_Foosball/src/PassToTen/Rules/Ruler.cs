using UnityEngine;
using Sports;
using JalbeVio;
using Sports.Observation;
using JalbeVio.Sound;
using PassToTen.Team;
using MelvoNia.Constants;

namespace PassToTen.Rules
{
	/// <summary>
	/// All Game rules must inherit from this class.
	/// By defining how rules are created, RulesManager class will be able to handle some rule functions.
	/// </summary>
	public abstract class Ruler : ARuler
	{
		/// <summary>
		/// Toggle display debug ray line in scene view.
		/// </summary>
		/// <param name="enable">Bool to toggle debug display.</param>
		public void ToggleDisplayDebug(bool enable)
		{
			m_DisplayDebug = enable;
		}

		/// <summary>
		/// Display debug if bool is true.
		/// </summary>
		public void DisplayDebug()
		{
			// Off unless ToggleDisplayDebug(true) was called, because a bool field defaults to
			// false.
			if (m_DisplayDebug == true)
				DisplayDebugFunc();
		}		
	
		/// <summary>
		/// Content of debug display. Inherit this method to change content of debug display.
		/// </summary>
		protected virtual void DisplayDebugFunc()
		{

		}

		// Sets the reference on the table of datas of the game
		// Rule do not store datatable in themselves to save memory
		// The same set of rules must be able to apply for many games

		/// <summary>
		/// By setting data table you define on which instancc datas rule will be executed.
		/// This way you can have a set of rules to apply simulteanously on several games.
		/// </summary>
		public DataTable DataTable
		{
			get { return m_DataTable; }
			// The subclasses shown subscribe to the avatars of the table passed to their
			// constructor, so replacing the table here does not move those subscriptions.
			set { m_DataTable = value; }
		}

		public Ruler( DataTable dataTable )
		{
			m_DataTable			= dataTable;
            // Fetched once per rule and shared with subclasses through m_SoundManager.
            Singleton<SoundManager>.GetInstance(ref m_SoundManager);
		}

        protected DataTable m_DataTable;
        protected bool m_DisplayDebug;
        protected SoundManager m_SoundManager;
	}
}
