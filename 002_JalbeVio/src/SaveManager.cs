/*
 * Singleton that keeps save files in a Hashtable keyed by an arbitrary reference and routes reads
 * and writes to the file chosen as current. Default keys arrive through AddPatternEntry, which
 * creates the main save file lazily when none is current; CreateMainSave then registers that file
 * under MainSaveName. SetCurrentSave selects the file GetValue and SetValue use. WriteSaves
 * persists every registered file unless DoNotSave is set.
 */
using UnityEngine;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
namespace JalbeVio
{
	public sealed class SaveManager : ManagerBase<SaveManager>
	{
		public enum ESaveOutputMode
		{
			PlayerPrefs,
			JSON,
			XML,
			Binary,
			None
		}

		#region Public Variables
		public string				MainSaveName				{get{return m_MainSaveName;} set{m_MainSaveName = value;}}
		public object			    CurrentSaveFileReference	{get{return (m_CurrentSaveFile != null) ? m_CurrentSaveFile.Reference : null;} }
		public bool					DoNotSave					{get{return m_DoNotSave;} set{m_DoNotSave = value;}}
		public SaveFile.EOutputMode	OutputMode					{get{return m_OutputMode;} set{m_OutputMode = value;}}
		/// <summary>
		/// Revision handed to the main save file when AddPatternEntry creates it; set it before the
		/// first pattern entry.
		/// </summary>
		public int SAVE_REVISION = 0;
		#endregion

		#region Private/Protected Variables
		private			SaveFile.EOutputMode m_OutputMode 	= SaveFile.EOutputMode.Xml;
		private			string			m_MainSaveName		= "MainSave";
		private			Hashtable		m_SaveFiles			= new Hashtable();
		private			SaveFile  		m_CurrentSaveFile		= null;
		private			bool			m_DoNotSave				= false;
		#endregion

		#region Protected/Private Functions
		#region Constructors
		private SaveManager() {}
		#endregion

		#region Singleton Creation Function
		/// <summary>
		/// Returns the instance SingletonConstructor already holds, if there is one. Otherwise it
		/// registers itself as the constructor when none is listed, then builds a new instance
		/// through the private constructor.
		/// </summary>
		public static TalreVia
		CreateInstance()
		{
			if(SingletonConstructor.ContainsInstance(typeof(SaveManager)) == true)
			{
				return SingletonConstructor.GetInstanceTable(typeof(SaveManager));
			}

			if(SingletonConstructor.ContainsConstructor(typeof(SaveManager)) == false)
			{
				Logger.Log("Warning", "SaveManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable(typeof(SaveManager), new SingletonConstructor.Construct(SaveManager.CreateInstance));
			}

			return new SaveManager();
		}
		#endregion
		#endregion

		#region Save Patterns
		public void
		AddPatternEntry(string key, object defaultValue)
		{
			AddPatternEntry(key, defaultValue, 0);
		}
		public void
		AddPatternEntry(string key, object defaultValue, int revision)
		{
			if(m_CurrentSaveFile == null)
			{
				// Falls back to the registered main save, since Hashtable returns null for a
				// missing key. If that is also missing, a new file is created but not registered
				// until CreateMainSave runs.
				m_CurrentSaveFile = m_SaveFiles[m_MainSaveName] as SaveFile;

				if(m_CurrentSaveFile == null)
				{
					m_CurrentSaveFile = new SaveFile(m_MainSaveName, m_OutputMode, SAVE_REVISION);
				}
			}

			m_CurrentSaveFile.AddPatternEntry(key, defaultValue, revision);
		}
		#endregion

		#region Save Files
		public void
		RegisterSave(object reference, SaveFile file)
		{
			// Hashtable.Add throws on a duplicate or null reference, which happens after the file
			// has already been initialized.
			file.Reference = reference;
			file.Initialize();
			m_SaveFiles.Add(reference, file);
		}
		public bool
		SetCurrentSave(object reference)
		{
			if(reference == null)
			{
				// A null reference selects the main save.
				reference = m_MainSaveName;
			}
			
			m_CurrentSaveFile = m_SaveFiles[reference] as SaveFile;

			UnityEngineExtensions.IsValid(m_CurrentSaveFile, "SaveManager.CurrentSaveFile." + reference);

			// A missing reference leaves m_CurrentSaveFile null and makes this method return
			// false.
			return (m_CurrentSaveFile != null);
		}
		public void
		CreateMainSave()
		{
			// Only registers the main save file when it is current; a second call throws, because
			// the key is already present.
			if(m_CurrentSaveFile != null && m_CurrentSaveFile.SaveName == m_MainSaveName)
			{
				RegisterSave(m_MainSaveName, m_CurrentSaveFile);
			}
		}
		public void
		SetValue(string key, object value)
		{
			if(UnityEngineExtensions.IsValid(m_CurrentSaveFile, "SaveManager.CurrentSaveFile"))
			{
				m_CurrentSaveFile.SetValue(key, value);
			}
		}
		public object
		GetValue(string key)
		{
			if(UnityEngineExtensions.IsValid(m_CurrentSaveFile, "SaveManager.CurrentSaveFile"))
			{
				return m_CurrentSaveFile.GetValue(key);
			}

			return null;
		}
		public SaveFile
		GetSaveFile(object reference)
		{
			SaveFile sf = m_SaveFiles[reference] as SaveFile;
			UnityEngineExtensions.IsValid(sf, "SaveManager.GetSaveFile." + reference);
			return sf;
		}
		public void
		WriteSaves()
		{
			if(m_DoNotSave == true)
				return;
			
			// Hashtable iteration order is unspecified, so files may be written in any order.
			foreach(SaveFile sf in m_SaveFiles.Values)
			{
				sf.WriteSave();
			}
		}
		public void
		DeleteSave(object reference, bool removeFromSaveList = false)
		{
	        SaveFile file = m_SaveFiles[reference] as SaveFile;
        
	        if(UnityEngineExtensions.IsValid(file, "SaveManager." + reference) == true)
	        {
	            file.DeleteSave();
	            // Shutdown runs before removal, and only when the caller asks to drop the entry;
	            // otherwise the file stays registered.
	            if(removeFromSaveList == true)
	            {
	                file.Shutdown();
					m_SaveFiles.Remove(reference);
	            }
	        }
		}
		public void
		ResetSave(object reference)
		{
	        SaveFile file = m_SaveFiles[reference] as SaveFile;
        
	        if(UnityEngineExtensions.IsValid(file, "SaveManager." + reference) == true)
	        {
				file.ResetSave();
	        }
		}
		public bool
		ContainsSave(object reference)
		{
			// Hashtable.ContainsKey throws on a null reference.
			return m_SaveFiles.ContainsKey(reference);
		}
		#endregion
}
}
