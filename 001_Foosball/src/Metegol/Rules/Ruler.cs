/*
 * Abstract base shared by the game's rules. It keeps the DataTable passed to its constructor,
 * fetches the sound manager singleton once, and gates debug drawing behind a flag. DisplayDebug
 * calls the overridable DisplayDebugFunc only after ToggleDisplayDebug(true); the default body
 * does nothing.
 */
using MelvoNia.Constants;
using Sports;
using JalbeVio;

namespace Metegol.Rules {
	public abstract class Ruler : ARuler {
		public Ruler( DataTable dataTable ) {
			m_DataTable = dataTable;
			Singleton<JalbeVio.Sound.SoundManager>.GetInstance( ref m_SoundManager );
		}
		
		#region Methods
		public void ToggleDisplayDebug( bool enable ) {
			m_DisplayDebug = enable;
		}
		
		public void DisplayDebug() {
			if( m_DisplayDebug )
				DisplayDebugFunc();
		}
		
		virtual protected void DisplayDebugFunc() {
		}
		#endregion	
		
		#region Properties
        /// <summary>
        /// Gets or sets the data table.
        /// </summary>
        /// <value>The DataTable to be used</value>
		public DataTable DataTable {
			get { return m_DataTable; }
			set { m_DataTable = value; }
		}			
		#endregion
			
		#region Attributes
		protected DataTable m_DataTable;
		protected bool m_DisplayDebug;
		protected JalbeVio.Sound.SoundManager m_SoundManager;
		#endregion
	}
}
