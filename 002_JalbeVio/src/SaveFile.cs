/*
 * Keeps a keyed save whose shape and default values come from a pattern registered before
 * Initialize, and stores it on disk as JSON, XML or binary under the app's persistent data folder.
 * Each pattern entry is a small table holding a revision and a value. Initialize rebuilds the live
 * table from the pattern, merges a file if one exists, and writes it back only if something
 * changed. While merging, a file whose FileRevision differs from the pattern is discarded whole,
 * and a key whose own revision differs is upgraded through UpgradeKey or reset to its default.
 * SetValue marks the save dirty, and WriteSave persists it.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio.Data;

namespace JalbeVio
{
	public class SaveFile : TalreVia
	{
		/// <summary>
		/// Chooses both the serializer used in LoadSave/WriteSave and the file extension from
		/// GetExtension.
		/// </summary>
		public enum EOutputMode
		{
			Json,
			Xml,
			Binary
		}

		private const string c_Tag = "Save";
		
		/// <summary>
		/// Reserved pattern key whose value is the revision of the whole file; a loaded file with a
		/// different value here is deleted rather than merged.
		/// </summary>
		private const string c_FileRevision = "FileRevision";
		private const string c_KeyValue = "Value";
		private const string c_KeyRevision = "Rev";

		/// <summary>
		/// Once this is non-null, AddPatternEntry refuses new keys, so the pattern must be complete
		/// before it is set.
		/// </summary>
		private object m_Reference;
		private string m_SaveName = "";
		private bool m_IsDirty;
		/// <summary>
		/// Both tables map a key to an inner Hashtable with "Rev" and "Value" entries; m_Pattern
		/// holds the defaults and m_SaveTable the live values.
		/// </summary>
		private Hashtable m_Pattern = new Hashtable();
		private Hashtable m_SaveTable = new Hashtable();

		private SaveFile.EOutputMode m_OutputMode = SaveFile.EOutputMode.Xml;

		/// <summary>
		/// Called during a merge for each key whose stored revision differs from the pattern's; its
		/// return value becomes the key's live value.
		/// </summary>
		public delegate object UpgradeKeyDlg(object key, int saveRevision, object saveValue, int patternRevision, object patternValue);
		private UpgradeKeyDlg m_UpgradeKey;
		
		public SaveFile(string saveName, EOutputMode outputMode, int saveRevision = 0)
		{
			m_SaveName = saveName;
			m_OutputMode = outputMode;

			// The file revision is always the first pattern entry and uses key revision 0.
			AddPatternEntry(c_FileRevision, saveRevision);
		}

		/// <summary>
		/// Order matters: the live table is first filled with defaults so that the loaded file only
		/// overrides keys it holds with a matching revision.
		/// </summary>
		public override void Initialize()
 		{
 			base.Initialize();
			
			CreateSaveTable();
				
			if (IO.FileExists(GetFilePath(true)))
			{
				LoadSave();
			}
			else
			{
				m_IsDirty = true;
			}
			
			// Writes only when dirty, so an unchanged file that loaded cleanly is not rewritten.
			WriteSave();
		}

		public object Reference
		{
			get { return m_Reference; }
			set { m_Reference = value; }
		}

		public string SaveName
		{
			get { return m_SaveName; }
		}

		public UpgradeKeyDlg UpgradeKey
		{
			get { return m_UpgradeKey; }
			set { m_UpgradeKey = value; }
		}

		public void AddPatternEntry(string key, object defaultValue)
		{
			AddPatternEntry(key, defaultValue, 0);
		}

		public void AddPatternEntry(string key, object defaultValue, int revision)
		{
			if (m_Reference != null)
			{
				Logger.Log("Error", "SaveFile.AddPatternEntry cannot add new entries as the save file was already registered and initialized - Pattern Key: " + key);
				return;
			}

			if (m_Pattern.ContainsKey(key))
			{
				Logger.Log("Error", "SaveFile.Pattern already contains key: " + key);
				return;
			}

			Hashtable value = new Hashtable();
			value.Add(c_KeyRevision, revision);
			value.Add(c_KeyValue, defaultValue);

			m_Pattern.Add(key, value);
		}
		
		/// <summary>
		/// Only keys already present from the pattern can be set; unknown keys are logged and
		/// ignored.
		/// </summary>
		public void SetValue(string key, object value)
		{
			if ( m_SaveTable.ContainsKey(key) )
			{
				WriteValue(m_SaveTable, key, value);
				m_IsDirty = true;
				return;
			}

			Logger.Log("Error", "SaveFile.SaveTable does not contain key: " + key );
		}
		
		/// <summary>
		/// Returns default(V) without logging when the key is missing; the stored object is cast
		/// directly, so it must already be of type V.
		/// </summary>
		protected V GetValue<V> ( object key )
			where V : IConvertible
		{
			if (m_SaveTable.ContainsKey(key))
			{
				return (V)ReadValue(m_SaveTable, key);
			}
			
			return default(V);
		}
		
		public object GetValue(string key)
		{
			if ( m_SaveTable.ContainsKey(key) )
			{
				return ReadValue(m_SaveTable, key);
			}
			
			Logger.Log("Error", "SaveFile.SaveTable does not contain key: " + key );
			return null;
		}
		
		/// <summary>
		/// DeleteSave clears the dirty flag, so it is set again here to make the next WriteSave
		/// write the defaults back to disk.
		/// </summary>
		public void ResetSave()
		{
			DeleteSave();
			m_IsDirty = true;
		}
		
		/// <summary>
		/// Every output mode deletes the same single file path, and the live table is then rebuilt
		/// from the pattern defaults.
		/// </summary>
		public void DeleteSave()
		{
			switch (m_OutputMode)
			{
				case EOutputMode.Json:
				case EOutputMode.Xml:
				case EOutputMode.Binary:
					string path = GetFilePath(true);
					if (IO.FileExists(path))
					{
						IO.DeleteFile (path);
					}
					break;
				default:
					Logger.Log("Error", "No ESaveOutputMode Set");
					Debug.Break();
					break;
			}
			
			CreateSaveTable();
			m_IsDirty = false;
		}
		
		
		public void WriteSave()
		{
			if (!m_IsDirty)
				return;
			
			switch (m_OutputMode)
			{
				case EOutputMode.Json:
					WriteJsonSave(m_SaveTable);
					break;
				case EOutputMode.Xml:
					WriteXmlSave(m_SaveTable);
					break;
				case EOutputMode.Binary:
					WriteBinarySave(m_SaveTable);
					break;
				default:
					Logger.Log("Error", "ESaveOutputMode ot handled: " + m_OutputMode);
					Debug.Break();
					break;
			}
			
			m_IsDirty = false;
		}
		
		
		private void CreateSaveTable()
		{
			m_SaveTable.Clear();
			foreach(object key in m_Pattern.Keys)
			{
				// Each entry is cloned so that writing a value into the live table leaves the
				// pattern default untouched for later resets.
				m_SaveTable.Add(key, ((Hashtable)m_Pattern[key]).Clone());
			}
		}
		
		/// <summary>
		/// A table with no FileRevision key counts as outdated and is deleted.
		/// </summary>
		private bool ShouldDeleteFile(Hashtable table)
		{
			if (table.ContainsKey(c_FileRevision))
			{
				int patternFileRevision = (int)ReadValue(m_Pattern, c_FileRevision);
				int tableFileRevision = (int)ReadValue(table, c_FileRevision);
				
				return patternFileRevision != tableFileRevision;
			}

			return true;
		}

		/// <summary>
		/// Merges a loaded table into the live table, which already holds the defaults, and marks
		/// the save dirty whenever the file on disk differs from what would be written.
		/// </summary>
		private void ReloadSaveTable(Hashtable table)
		{
			int nbValidElement = 0;
			
			if ( table == null )
			{
				Logger.Log("Error", "Hashtable Unreadable in " + m_OutputMode +" Save");
				return;
			}

			if ( ShouldDeleteFile(table) )
			{
				Logger.Log(c_Tag, "Recreating deprecated save file: '" + Reference + "'");
				DeleteSave();
				m_IsDirty = true;
				return;
			}

			foreach(object key in table.Keys)
			{
				if (m_Pattern.ContainsKey(key))
				{
					int loadedKeyRevision = ReadRevision(table, key);
					int patternKeyRevision = ReadRevision(m_Pattern, key);

					if (patternKeyRevision == loadedKeyRevision)
					{
						// Matching key revisions copy the loaded value unchanged and leave the
						// dirty flag alone.
						WriteValue(m_SaveTable, key, ReadValue(table, key));
					}
					else if (m_UpgradeKey != null)
					{
						object newValue = m_UpgradeKey(key, loadedKeyRevision, ReadValue(table, key), patternKeyRevision, ReadValue(m_Pattern, key));
						WriteValue(m_SaveTable, key, newValue);
						m_IsDirty = true;
					}
					else
					{
						// The live value stays the default that CreateSaveTable copied from the
						// pattern.
						Logger.Log(c_Tag, "Resetting value to default as KeyRevision changed: " + loadedKeyRevision + " vs " + patternKeyRevision );
						m_IsDirty = true;
					}
					nbValidElement++;
				}
				else
				{
					// Keys absent from the pattern are not copied, so they vanish from the file on
					// the next write.
					Logger.Log(c_Tag, "Removing deprecated value from table: " + key );
					m_IsDirty = true;
				}
			}

			// Example: the pattern has 3 keys (FileRevision included) and the file matched 2 of
			// them, so 2 != 3 and the save is rewritten with the new key's default.
			if ( nbValidElement != m_Pattern.Count )
			{
				Logger.Log(c_Tag, "Upgrading save file with new entries" );
				m_IsDirty = true;
			}
		}
		
		private void LoadSave()
		{
			switch (m_OutputMode)
			{
				case EOutputMode.Json:
					string jsonFile;
					IO.LoadFile(GetFilePath(true), out jsonFile);
					LoadJsonSave(jsonFile);
					break;
				case EOutputMode.Xml:
					string xmlFile;
					IO.LoadFile(GetFilePath(true), out xmlFile);
					LoadXmlSave(xmlFile);
					break;
				case EOutputMode.Binary:
					byte[] binaryFile;
					IO.LoadFile(GetFilePath(true), out binaryFile);
					LoadBinarySave(binaryFile);
					break;
				default:
					Logger.Log("Error", "No ESaveOutputMode Set");
					Debug.Break();
					break;
			}
		}
	
		private void LoadJsonSave(string file)
		{
			if ( String.IsNullOrEmpty(file) )
			{
				Logger.Log("Error", "string file is Null Or Empty");
				return;
			}
		
			ReloadSaveTable(CollectionSerializer.HashtableFromJson(file));
			
		}
	
		private void LoadXmlSave(string file)
		{
			if ( String.IsNullOrEmpty(file) )
			{
				Logger.Log("Error", "string file is Null Or Empty");
				return;
			}

			XmlDocument xDoc = new XmlDocument();
			// With no resolver, the parser does not fetch external resources referenced by the
			// document.
			xDoc.XmlResolver = null;
			
			StringReader stringReader = new StringReader(file);
			try
			{
				xDoc.Load(stringReader);
			}
			catch (XmlException)
			{
				Logger.Log("Error", "Hashtable Unreadable in " + m_OutputMode +" Save");
				return;
			}
			finally
			{
				stringReader.Dispose();
			}
			
			// Expects the layout WriteXmlSave produces: a SaveGame root with a Hashtable child.
			XmlNode saveGameNode =  xDoc.SelectSingleNode("SaveGame");
			if ( saveGameNode == null )
			{
				Logger.Log("Error", "Hashtable Unreadable in " + m_OutputMode +" Save");
				return;
			}
			
			XmlNode saveTableNode =  saveGameNode.SelectSingleNode("Hashtable");
			if ( saveTableNode == null )
			{
				Logger.Log("Error", "Hashtable Unreadable in " + m_OutputMode +" Save");
				return;
			}
			
			ReloadSaveTable(CollectionSerializer.HashtableFromXML(saveTableNode));
		}
	
		private void LoadBinarySave(byte[] file)
		{
			if ( file == null )
			{
				Logger.Log("Error", "string file is Null Or Empty");
				return;
			}
		
			// The bytes are copied into a list because that is the form HashtableFromBinary takes.
			List<byte> byteList = new List<byte>();
			byteList.AddRange(file);
			ReloadSaveTable(CollectionSerializer.HashtableFromBinary(byteList));
		}


		void WriteJsonSave(Hashtable save)
		{
			string jsonOutput = CollectionSerializer.ToJson(save, true);
			
			if (String.IsNullOrEmpty(jsonOutput) )
			{
				Logger.Log("Error", "Failed to convert save to JSON file");
				return;
			}
			
			// Writing passes the folder and the file name separately, while loading uses the
			// joined path; both come from GetFilePath and GetExtension.
			IO.SaveFile(GetFilePath(false), m_SaveName + GetExtension(), jsonOutput);
		}

		void WriteXmlSave(Hashtable save)
		{
			StringWriter stringWriter = new StringWriter();
			
			XmlDocument xDoc = new XmlDocument();
			
			XmlNode saveGameNode =  xDoc.CreateElement("SaveGame");
			xDoc.AppendChild(saveGameNode);

			CollectionSerializer.ToXML(save, xDoc, saveGameNode);
			
			xDoc.Save(stringWriter);
			
			IO.SaveFile(GetFilePath(false), m_SaveName + GetExtension(), stringWriter.ToString() );
			
			stringWriter.Dispose();
		}

		void WriteBinarySave(Hashtable save)
		{
			List<byte> binaryData = CollectionSerializer.ToBinary(save, false);
			
			IO.SaveFile(GetFilePath(false), m_SaveName + GetExtension(), binaryData.ToArray() );
		}

		string GetExtension()
		{
			string extension = "";
			switch (m_OutputMode)
			{
				case EOutputMode.Binary:	extension = ".bin";		break;
				case EOutputMode.Json:		extension = ".json";		break;
				case EOutputMode.Xml			:	extension = ".xml";		break;
			}
			
			return extension;
		}
		
		/// <summary>
		/// Example: save name "profile" in Json mode gives persistentDataPath +
		/// "/Saves/profile.json", or just persistentDataPath + "/Saves" when the flag is false.
		/// </summary>
		private string GetFilePath(bool addFileNameAndExtension)
		{
			string path = Application.persistentDataPath + "/Saves";
			
			if (addFileNameAndExtension)
			{
				path += "/" + m_SaveName + GetExtension();
			}
			
			return path;
		}
		
		/// <summary>
		/// A missing key yields null here, 0 from ReadRevision, and no change from WriteValue.
		/// </summary>
		private object ReadValue(Hashtable table, object key)
		{
			Hashtable element = (Hashtable)table[key];
		
			if (element != null)
			{
				return element[c_KeyValue];
			}
			
			return null;
		}
		
		private int ReadRevision(Hashtable table, object key)
		{
			Hashtable element = (Hashtable)table[key];
		
			if (element != null)
			{
				return (int)element[c_KeyRevision];
			}
			
			return 0;
		}
		
		private void WriteValue(Hashtable table, object key, object value)
		{
			Hashtable element = (Hashtable)table[key];
		
			if (element != null)
			{
				element[c_KeyValue] = value;
			}
		}
	}
}
