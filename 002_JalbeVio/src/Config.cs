/*
 * Loads name/value pairs from the XML resource at Config/Config into a hashtable and serves them
 * through static typed getters. Construction triggers the base loader, which calls the override to
 * read each /Config/Property element, and every getter first makes sure an instance exists. A
 * missing key logs an error and returns an empty or zero value, and an unparsable value logs and
 * returns the type's default.
 */
using System;
using System.Collections;
using System.Xml;

namespace JalbeVio
{
	public class Config : ConfigFileBase
	{
		private static Config s_Instance;
		/// <summary>
		/// Initialized before the base constructor runs, so it already exists when the base calls
		/// the loading override during construction.
		/// </summary>
		private Hashtable m_ConfigProperties = new Hashtable();
		
		public Config() : base("Config/Config")
		{
			// Assigned only after loading finishes; a later construction replaces the instance
			// that the static getters read.
			s_Instance = this;
		}

		private static void CheckInstance()
		{
			if (s_Instance == null)
				s_Instance = new Config();
		}

		protected override void LoadConfigProperties(XmlNode document)
		{
			// query, collect all property elements of the config file
			XmlNodeList idList = document.SelectNodes("/Config/Property");

			for (int i = 0; i < idList.Count; ++i)
			{
				XmlNode node = idList[i];
				string key = ((XmlAttribute)node.Attributes["Name"]).Value;
				string val = ((XmlAttribute)node.Attributes["Value"]).Value;
				// A repeated Name makes Hashtable.Add throw, so each key may appear only once in
				// the file.
				m_ConfigProperties.Add(key, val);
			}
		}

		public static Hashtable Properties
		{
			get
			{
				CheckInstance();
				return s_Instance.m_ConfigProperties;
			}
		}

		public static string GetProperty(string prop)
		{
			CheckInstance();
			if (Properties.Contains(prop))
				return (string)Properties[prop];
			LogMissingProperty(prop);
			return "";
		}

		public static int GetPropertyAsInt(string prop)
		{
			CheckInstance();
			if (Properties.Contains(prop))
				{
					int numProp = 0;
					// On failure TryParse leaves numProp at 0, which is returned after the error
					// is logged; this parse uses the current culture.
					if (!Int32.TryParse((string)Properties[prop], out numProp))
						LogParsingError(prop, "int");
					return numProp;
				}
			LogMissingProperty(prop);
			return 0;
		}

		public static float GetPropertyAsFloat(string prop)
		{
			CheckInstance();
			if (Properties.Contains(prop))
			{
				float numProp = 0f;
				// Parsing uses the invariant culture, so "1.5" reads the same on every machine.
				if (!Single.TryParse((string)Properties[prop], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out numProp))
					LogParsingError(prop, "float");
				return numProp;
			}
			LogMissingProperty(prop);
			return 0f;
		}

		public static double GetPropertyAsDouble(string prop)
		{
			CheckInstance();
			if (Properties.Contains(prop))
			{
				double numProp = 0;
				if (!Double.TryParse((string)Properties[prop], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out numProp))
					LogParsingError(prop, "double");
				return numProp;
			}
			LogMissingProperty(prop);
			return 0;
		}

		public static bool GetPropertyAsBool(string prop)
		{
			CheckInstance();
			if (Properties.Contains(prop))
			{
				bool boolProp = false;
				if (!Boolean.TryParse((string)Properties[prop], out boolProp))
					LogParsingError(prop, "bool");
				return boolProp;
			}
			LogMissingProperty(prop);
			return false;
		}

	}

}
