/*
 * Reads the formations XML config into a FormationTable. LoadConfigProperties first fills
 * name-to-enum lookup tables, then walks the tree: Formations holds GravityPoints followed by
 * GameMode nodes, each GameMode holds Formation nodes, and each Formation holds Player nodes. The
 * current game mode, phase, gravity point and team are kept in fields while parsing, so
 * LoadGameMode must set the mode before its formations are added. Unknown names are logged and
 * skipped rather than thrown.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Xml;
using System.Globalization;

using JalbeVio;
using Logger = JalbeVio.Logger;

using static MelvoNia.Constants.Game;

namespace MelvoNia.Formation
{
	//-------------------------------------------------
	// FormationReader Class
	//-------------------------------------------------
	public class FormationReader : ConfigFileBase
	{
		public FormationReader ()
		: base (c_ConfigFilePath)
		{
		}
		//----------------------------------
		//	Methods
		//----------------------------------
		
		private void FillEnumHashtables ()
		{
			//GameMode
			m_GameModes.Clear ();
			// Keys are each member's ToString name, so XML text resolves straight to the enum;
			// bounds are inclusive (0..6 gives seven modes). Clearing first matters because
			// Hashtable.Add throws on a duplicate key if this runs again.
			for (int i = 0; i <= 6; i++) {
				m_GameModes.Add (((Constants.Game.EGameMode)i).ToString (), (Constants.Game.EGameMode)i);
			}
			
			//GamePhase
			m_GamePhases.Clear ();
			for (int i = 0; i <= 13; i++) {
				m_GamePhases.Add (((Constants.Game.EGamePhase)i).ToString (), (Constants.Game.EGamePhase)i);
			}

			//GravityPoint
			m_GravityPoints.Clear ();
			for (int i = 0; i <= 13; i++) {
				m_GravityPoints.Add (((Constants.Game.EGravityPoint)i).ToString (), (Constants.Game.EGravityPoint)i);
			}
			
			//Team
			m_Teams.Clear ();
			for (int i = 0; i <= 10; i++) {
				m_Teams.Add (((Constants.Game.ETeam)i).ToString (), (Constants.Game.ETeam)i);
			}
			
			//Post
			m_Posts.Clear ();
			for (int i = 0; i <= 4; i++) {
				m_Posts.Add (((Constants.Game.EPost)i).ToString (), (Constants.Game.EPost)i);
			}
		}

		/// <summary>
		/// An absent attribute gives an empty string, so the callers' Contains lookups fail and
		/// they log instead of throwing.
		/// </summary>
		private string GetProperty (XmlAttributeCollection attributes, string propName)
		{
			if (attributes [propName] != null)
				return attributes [propName].Value;
			else
				return String.Empty;
		}
		
		/// <summary>
		/// With the invariant culture, "2.5" reads as 2.5 whatever the device locale, and "1,000"
		/// reads as 1000 because thousands separators are allowed.
		/// </summary>
		private float GetPropertyAsFloat (XmlAttributeCollection attributes, string propName)
		{
			float value = 0;
			
			// A missing or unparsable attribute yields 0. Values are parsed with the invariant
			// culture's number format.
			if (Single.TryParse (GetProperty (attributes, propName), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
				return value;
			else
				return 0;
		}
		
		private void LoadFormations (XmlNode node)
		{
			XmlNodeList propList = node.ChildNodes;
			
			// The first child is expected to be GravityPoints and is loaded only when the check
			// passes.
			if (Scene.CheckAssertion (propList [0].Name == "GravityPoints", "LoadFormations failed reading: " + propList [0].Name)) {
				LoadGravityPoints (propList [0]);
			}
			
			// Starts at 1 because index 0 was handled above; every later child is expected to be a
			// GameMode.
			for (int i = 1; i < propList.Count; i++) {
				#region Logs
				Logger.Log ("FormationReader", "LoadFormations: propertyNode.Name: " + propList [i].Name);
				#endregion
				
				if (Scene.CheckAssertion (propList [i].Name == "GameMode", "LoadFormations failed reading: " + propList [i].Name)) {
					LoadGameMode (propList [i]);
				}
			}
		}
		
		private void LoadGravityPoints (XmlNode node)
		{
			float gravityValue = 0;
			
			// Only the first two children are read, and the child's position becomes the game
			// phase: points under child 0 go to phase 0, those under child 1 to phase 1.
			for (int i = 0; i < 2; i++) {
				
				XmlNodeList list = node.ChildNodes [i].ChildNodes;
				
				foreach (XmlNode gravityPoint in list) {
					
					if (Scene.CheckAssertion (gravityPoint.Name == "Point", "LoadGravityPoints failed reading: " + gravityPoint.Name)) {
						
						Vector2 gravity = new Vector2 (0,0);
						
						#region Logs						
						Logger.Log ("FormationReader", "LoadGravityPoints: point Name: " + gravityPoint.Attributes ["Name"].Value);
						#endregion
						
						// If X or Y fails to parse, that axis stays 0 and the point is still
						// stored; "-1.5" gives -1.5.
						if (Single.TryParse (gravityPoint.Attributes ["X"].Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out gravityValue))
							gravity.x = gravityValue;
						else
							Logger.Log ("FormationReader", "LoadGravityPoints: Fail to Read X value");
						
						if (Single.TryParse (gravityPoint.Attributes ["Y"].Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out gravityValue))
							gravity.y = gravityValue;
						else
							Logger.Log ("FormationReader", "LoadGravityPoints: Fail to Read Y value");
											
						// The Name attribute is looked up in the gravity point table; the stored
						// value is a boxed enum, unboxed through int.
						m_FormationTable.SetGravityPoint ((Constants.Game.EGamePhase)i, (Constants.Game.EGravityPoint)(int)m_GravityPoints [gravityPoint.Attributes["Name"].Value], gravity);
					}
				}
			}
		}
		
		private void LoadGameMode (XmlNode node)
		{
			string type = GetProperty (node.Attributes, "Type");
			
			// An unknown or missing Type skips the whole GameMode, including its formations.
			if (m_GameModes.Contains (type))
			{
				// LoadFormation reads this field when adding each formation, so it must be set
				// before the children are walked.
				m_CurrentGameMode = (Constants.Game.EGameMode)(int)m_GameModes [type];
				
				XmlNodeList propList = node.ChildNodes;
				
				foreach (XmlNode propertyNode in propList) {
								
					#region Logs
					Logger.Log ("FormationReader", "LoadGameMode: propertyNode.Name: " + propertyNode.Name);
					#endregion
					
					if (Scene.CheckAssertion (propertyNode.Name == "Formation", "LoadGameMode failed reading: " + propertyNode.Name))
					{
						LoadFormation (propertyNode);
					}
				}
			}
			else {
				Logger.Log ("FormationReader", "LoadGameMode: Unable to read Type attribute");
			}
		}
		
		private void LoadFormation (XmlNode node)
		{
			// Resetting to Count means a missing or unknown attribute leaves Count instead of the
			// previous formation's value; the formation is still built and added either way.
			m_CurrentGamePhase = Constants.Game.EGamePhase.Count;
			m_CurrentGravityPoint = Constants.Game.EGravityPoint.Count;
			m_CurrentTeam = Constants.Game.ETeam.Count;
			
			string gamePhase = GetProperty (node.Attributes, "GamePhase");
			if (m_GamePhases.Contains (gamePhase))
				m_CurrentGamePhase = (Constants.Game.EGamePhase)(int)m_GamePhases [gamePhase];
			else
				Logger.Log ("FormationReader", "LoadFormation: Unable to read GamePhase attribute: " + gamePhase);
			
			string gravityPoint = GetProperty (node.Attributes, "GravityPoint");
			if (m_GravityPoints.Contains (gravityPoint))
				m_CurrentGravityPoint = (Constants.Game.EGravityPoint)(int)m_GravityPoints [gravityPoint];
			else
				Logger.Log ("FormationReader", "LoadFormation: Unable to read GravityPoint attribute: " + gravityPoint);
			
			string team = GetProperty (node.Attributes, "Team");
			if (m_Teams.Contains (team))
				m_CurrentTeam = (Constants.Game.ETeam)(int)m_Teams [team];
			else
				Logger.Log ("FormationReader", "LoadFormation: Unable to read Team attribute: " + team);			

			Formation formation = new Formation (m_CurrentGamePhase, m_CurrentGravityPoint, m_CurrentTeam);
			
			XmlNodeList propList = node.ChildNodes;
			
			foreach (XmlNode propertyNode in propList) {
				
				#region Logs
				Logger.Log ("FormationReader", "LoadFormation: propertyNode.Name: " + propertyNode.Name);
				#endregion
				
				if (Scene.CheckAssertion (propertyNode.Name == "Player", "LoadFormation failed reading: " + propertyNode.Name)) {
					// Players are added one by one to the same formation instance.
					LoadPlayer (propertyNode, ref formation);
				}
			}

			formation.Log();
			
			// Filed under the game mode set by the enclosing LoadGameMode call.
			m_FormationTable.AddFormation (m_CurrentGameMode, formation);
		}
		
		private void LoadPlayer (XmlNode node, ref Formation formation)
		{
			string post = GetProperty (node.Attributes, "Post");
			
			// A missing or unknown Post skips only this player.
			if (m_Posts.Contains (post))
			{
				Constants.Game.EPost ePost = (Constants.Game.EPost)(int)m_Posts [post];

				Vector2 formationPos = new Vector2();
				formationPos.x = GetPropertyAsFloat (node.Attributes, "PosX");
				formationPos.y = GetPropertyAsFloat (node.Attributes, "PosY");

				// Only the exact, case-sensitive text "True" counts; "true" or a missing attribute
				// gives false.
				bool bIsBallHolder = (GetProperty (node.Attributes, "IsBallHolderAtStart") == "True") ? true : false;
				
				formation.AddPlayerPosition (ePost, formationPos, bIsBallHolder);
			}
			else {
				Logger.Log ("FormationReader", "LoadPlayer: Unable to read Post attribute");
			}
		}

		public override void Initialize ()
		{
		}
		
		public override void Shutdown ()
		{
		}
		
		protected override void LoadConfigProperties (XmlNode document)
		{
			// Must run before any lookup, since every name resolution below reads these tables.
			FillEnumHashtables ();
			
			// An absolute path matching the root element named Formations, so the loop runs at
			// most once.
			XmlNodeList nodeList = document.SelectNodes ("/Formations");
			
			foreach (XmlNode propertyNode in nodeList) {
				#region Logs
				Logger.Log ("FormationReader", "LoadConfigProperties: propertyNode.Name: " + propertyNode.Name);
				#endregion
				
				if (Scene.CheckAssertion (propertyNode.Name == "Formations", "LoadConfigProperties failed reading: " + propertyNode.Name)) {
					LoadFormations (propertyNode);
				}
			}
		}
		
		/// <summary>
		/// The table is created once and never replaced, so loading again adds into the same
		/// instance.
		/// </summary>
		public FormationTable FormationTable
		{
			get
			{
				return m_FormationTable;
			}
		}
		
		//----------------------------------
		//	Members
		//----------------------------------
		private const string c_ConfigFilePath = "Config/Formations";
		
		/// <summary>
		/// Lookup tables from enum member names to boxed enum values, filled by FillEnumHashtables.
		/// </summary>
		private Hashtable m_GameModes         = new Hashtable ();
		private Hashtable m_GamePhases        = new Hashtable ();
		private Hashtable m_GravityPoints     = new Hashtable ();
		private Hashtable m_Teams             = new Hashtable ();
		private Hashtable m_Posts             = new Hashtable ();
		
		/// <summary>
		/// Parsing context shared between the Load methods; Count means no valid value has been
		/// read.
		/// </summary>
		private Constants.Game.EGameMode m_CurrentGameMode
			= Constants.Game.EGameMode.Count;
		private Constants.Game.EGamePhase m_CurrentGamePhase
			= Constants.Game.EGamePhase.Count;
		private Constants.Game.EGravityPoint m_CurrentGravityPoint
			= Constants.Game.EGravityPoint.Count;
		private Constants.Game.ETeam m_CurrentTeam
			= Constants.Game.ETeam.Count;		
		
		private FormationTable m_FormationTable = new FormationTable();
	}
}
