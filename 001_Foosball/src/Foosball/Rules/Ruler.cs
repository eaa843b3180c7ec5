/*
 * Base for these rules: it keeps the shared DataTable and the SoundManager singleton, and its
 * debug switch lets DisplayDebug run DisplayDebugFunc only when enabled.
 */
using Sports;
using JalbeVio;
using JalbeVio.Sound;

namespace Foosball.Rules
{
	public abstract class Ruler : ARuler
	{
		protected DataTable m_DataTable;
		protected bool m_DisplayDebug;

		protected SoundManager m_SoundManager;

		public Ruler(DataTable dataTable)
		{
			m_DataTable = dataTable;
			m_SoundManager = Singleton<SoundManager>.GetInstance(ref m_SoundManager);
		}

		public void ToggleDisplayDebug(bool enable)
		{
			m_DisplayDebug = enable;
		}

		public void DisplayDebug()
		{
			if (m_DisplayDebug)
			{
				DisplayDebugFunc();
			}
		}

		/// <summary>
		/// Does nothing unless a subclass overrides it.
		/// </summary>
		protected virtual void DisplayDebugFunc()		
		{

		}
		
		public DataTable DataTable
		{
			get
			{
				return m_DataTable;
			}

			set
			{
				m_DataTable = value;
			}
		}
	}
}
