/*
 * Holds the named input commands for the running platform and drives them each frame. Initialize
 * loads the command table from an XML config; it looks first for a file under the persistent data
 * path and falls back to a resource. Update then calls each command's Update, which polls its
 * device and hands the result to the registered listeners. A lock flag makes Update skip polling;
 * it is raised when a listener consumes an input or when the cursor is over a GUI rectangle, and
 * LateUpdate clears it.
 */
using System;
using System.Collections.Generic;

using JalbeVio;
using JalbeVio.Asset;
using JalbeVio.Data;


using UnityEngine;


namespace JalbeVio.XKInput
{
	public class InputManager : 
		ManagerBase<InputManager>
	{
		private	bool							m_InputsLocked;			// If inputs are being locked
		private bool							m_InputsSorted;			// If inputs are sorted


		/** Description of commands */
		public	Dictionary<string, InputCommand> Commands			{ get { if( m_Commands == null ) { m_Commands = new Dictionary<string, InputCommand>(); } return m_Commands; } 
																	  // A new dictionary is accepted only while none is
																	  // held, or when it has the same number of entries.
																	  // Any other assignment is ignored without notice.
																	  set { if( m_Commands == null ) { m_Commands = value; } 
																			else if( m_Commands.Count == value.Count ) { m_Commands = value; } } }

		public Dictionary<string, InputCommand>	m_Commands;

		/** Lock all user inputs from being sent to the listeners */
		public bool InputLocked			{ get { if( Singleton<InputManager>.Instance != null ) { return m_InputsLocked; } else { return false; } }
										  // Without a live singleton the getter returns false and
										  // the setter drops the value.
										  set {	if( Singleton<InputManager>.Instance != null ) { m_InputsLocked = value; } } }

		/** Sort the listeners by priority before sending inputs */
		public bool InputSorted			{ get { if( Singleton<InputManager>.Instance != null ) { return m_InputsSorted; } else { return false; } }
										  set {	if( Singleton<InputManager>.Instance != null ) { m_InputsSorted = value; } } }


		/// <summary>
		/// Load compares the requested platform with this field and returns early on a match.
		/// </summary>
		private UnityEngine.RuntimePlatform		m_CurrentPlatform			= (UnityEngine.RuntimePlatform)6;	// current platform, none loaded yet


		/** Constructor */
		private InputManager(): base() {}




		/** Retrieve the command sbased on its name */
		public InputCommand GetCommand( string name )
		{ if( m_Commands != null && m_Commands.ContainsKey(name) ) { return m_Commands[name]; } return null; }
		
		
		/** Associate a target to the listening list */
		public void AddListening( InputListener listener, string command )
		{ InputCommand comm = GetCommand(command); if( comm != null ) { comm.RegisterTarget(listener); } else { Logger.Log( "Error", "Command not found : " + command); } }

		/** Remove a target from the listening list */
		public void RemoveListening( string command, InputListener listener )
		{ InputCommand comm = GetCommand(command); if( comm != null ) { comm.UnregisterTarget(listener); } }

		
		/** Remove a target from every listening list */
		public void RemoveListener( InputListener listener )
		{ if( m_Commands != null ) { foreach( InputCommand comm in m_Commands.Values ) { comm.UnregisterTarget(listener); } } }


		/** Manage rectangles to lock users inputs whenever cursor is over one */
		public Rect CheckGUIRectangle( Rect guiRect )
		{
			// Input.mousePosition counts y from the bottom of the screen while GUI rectangles
			// count from the top, so y is flipped. The rectangle is returned unchanged.
			if( guiRect.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)) ) { m_InputsLocked = true; }
			return guiRect;
		}


		
		public static TalreVia CreateInstance()
		{
			// Returns the registered instance if one exists. Otherwise, if no creator is
			// registered for the type, it logs a warning and registers itself as the creator, then
			// builds a new manager.
			if( SingletonConstructor.ContainsInstance(typeof(InputManager)) )
			{
				return SingletonConstructor.GetInstanceTable(typeof(InputManager));
			}

			if( !SingletonConstructor.ContainsConstructor(typeof(InputManager)) )
			{
				Logger.Log( "Warning", "InputManager.CreateInstance() was called without being defined in SingletonCreator tables. " +
						"This function is not meant to be used directly!" );

				SingletonConstructor.PushCreatorTable( typeof(InputManager), CreateInstance );
			}

			return new InputManager();
		}


		
		public override void Initialize()
		{
			base.Initialize();

			Load( Application.platform );
		}

		
		public override void Shutdown()
		{
			base.Shutdown();
		}


		public override void Update()
		{
			// The lock is checked once before the loop, so a listener that locks during the loop
			// does not stop later commands in the same frame. LateUpdate clears the flag, so a
			// lock raised after LateUpdate blocks only the next frame's polling.
			if( m_InputsLocked )
				return;

			if( m_Commands != null )
			{
				foreach( InputCommand command in m_Commands.Values )
				{
					command.Update();
				}
			}
		}

		public override void LateUpdate()
		{
			m_InputsLocked		= false;
		}
		
		
		public void Load(RuntimePlatform platform)
		{
			if( m_CurrentPlatform == platform )
				return;

			// Set before the config is found, so after a failed load a second call for the same
			// platform returns at once instead of retrying.
			m_CurrentPlatform		= platform;

			// Find the file
			string configPath		= Application.persistentDataPath + "/Config/Input/";
			string readBuffer		= null;

			// Ok so first check in resources
			if(IO.FileExists( configPath+platform.ToString()+ ".xml" ) )
			{
				IO.LoadFile( configPath+platform.ToString()+ ".xml", out readBuffer );
			}
			else
			{
				AssetManager	_AM = null;
				Singleton<AssetManager>.GetInstance( ref _AM );

				if( _AM != null )
				{
					TextAsset textAsset = _AM.LoadResource<TextAsset>( "Config/Input/"+platform.ToString() );
					if( textAsset != null )
					{
						readBuffer = textAsset.text;
					}
				}
			}

			if( readBuffer == null )
			{
				Logger.Log( "Error", "No config file for " + platform + " found in folder : "+configPath);
				return;
			}


			// Matrix datas is to be stored as XML
			System.Xml.XmlDocument xmldoc		= new System.Xml.XmlDocument();
			System.IO.StringReader strReader	= new System.IO.StringReader( readBuffer );
			xmldoc.Load( strReader); // load the file.
			strReader.Dispose();

			// Extract the config data
			System.Xml.XmlNode nodeRoot				= xmldoc.SelectSingleNode("Config");
			// Expects a Config root element, as Save creates, that holds an IDictionary node.
			System.Xml.XmlNode commandsNode			= nodeRoot.SelectSingleNode("IDictionary");

			IDictionary<System.Object, System.Object> entries		= CollectionSerializer.GetIDictionaryFromXML(commandsNode);

			// Replaces the whole table, so listeners registered on earlier commands are not
			// carried over to the new ones.
			m_Commands				= new Dictionary<string, InputCommand>();
			foreach( KeyValuePair<System.Object, System.Object> entry in entries )
			{
				m_Commands.Add( (String)entry.Key, (InputCommand)entry.Value );
			}

		}

		
		public void Save(RuntimePlatform platform)
		{
			System.IO.StringWriter	StrWriter	= new System.IO.StringWriter();

			System.Xml.XmlDocument docData		= new System.Xml.XmlDocument();
			System.Xml.XmlNode		docNode		= docData.CreateElement( "Config" );
			docData.AppendChild(docNode);

			CollectionSerializer.ToXML( m_Commands, docData, docNode, false, true );

			docData.Save( StrWriter );


			string		configPath		= Application.persistentDataPath + "/Config/Input/";
			// Passes the folder and file name that Load looks for first, so a saved file takes
			// precedence over the resource on the next load.
			JalbeVio.Data.IO.SaveFile( configPath, platform.ToString()+".xml", StrWriter.ToString() );

			StrWriter.Dispose();
		}



	}
}
