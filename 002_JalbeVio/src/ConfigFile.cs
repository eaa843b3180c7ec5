using System;
using System.Collections;
using System.Xml;

namespace JalbeVio
{
	/// <summary>
	/// A config file of Property elements (Name, Value) loaded from the given resource path. Unlike
	/// Config, each instance holds its own properties, so the game registers one per file.
	/// </summary>
	public class ConfigFile : ConfigFileBase
	{
		private Hashtable m_ConfigProperties;

		public ConfigFile(string path) : base(path)
		{
		}

		protected override void LoadConfigProperties(XmlNode document)
		{
			// Runs from the base constructor, before this class's field initializers would.
			m_ConfigProperties = new Hashtable();
			XmlNodeList idList = document.SelectNodes("/Config/Property");

			for (int i = 0; i < idList.Count; ++i)
			{
				XmlNode node = idList[i];
				m_ConfigProperties[node.Attributes["Name"].Value] = node.Attributes["Value"].Value;
			}
		}

		public string GetProperty(string prop)
		{
			if (m_ConfigProperties != null && m_ConfigProperties.Contains(prop))
				return (string)m_ConfigProperties[prop];
			LogMissingProperty(prop);
			return "";
		}

		public int GetPropertyAsInt(string prop)
		{
			int numProp = 0;
			string value = GetProperty(prop);
			if (value != "" && !Int32.TryParse(value, out numProp))
				LogParsingError(prop, "int");
			return numProp;
		}

		public float GetPropertyAsFloat(string prop)
		{
			float numProp = 0f;
			string value = GetProperty(prop);
			if (value != "" && !Single.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out numProp))
				LogParsingError(prop, "float");
			return numProp;
		}
	}
}
