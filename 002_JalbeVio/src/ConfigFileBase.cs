using System.Xml;

namespace JalbeVio
{
	/// <summary>
	/// Base class for configuration files that are stored as XML text assets
	/// in the Resources folder. Derived classes read the parsed document.
	/// </summary>
	public abstract class ConfigFileBase : TalreVia
	{
		/// <summary>
		/// Constructor, loading the config file found at the given resource path
		/// </summary>
		/// <param name="path">A path, with folder depth delineated by '/' characters.</param>
		public ConfigFileBase(string path)
		{
			// Runs before the derived constructor body, but after derived field initializers, so
			// derived fields are ready while the constructor has not yet run.
			LoadConfigProperties(path);
		}

		protected static void LogMissingProperty(string prop)
		{
			Logger.LogRed("Error", "Unable to read '" + prop + "' from config file, please add this very property");
		}

		protected static void LogParsingError(string prop, string type)
		{
			Logger.LogRed("Error", "Unable to parse '" + prop + "' from string to " + type);
		}

		protected abstract void LoadConfigProperties(XmlNode document);
		private void LoadConfigProperties(string path)
		{
			// A null or empty path loads nothing and logs nothing.
			if (path != null && path.Length > 0)
			{
				// attempt to open the given XML include
				string content = null;
				UnityEngine.TextAsset xmlFile = (UnityEngine.TextAsset)UnityEngine.Resources.Load(path);
				if (xmlFile.IsValid(path))
					content = xmlFile.ToString();
				// if the file contained xml text, load the config file
				if (content != null && content != "")
				{
					XmlDocument document = new XmlDocument();
					// Malformed XML throws XmlException, which is not caught here.
					document.LoadXml(content);
					XmlNode documentRoot = document.DocumentElement;
					LoadConfigProperties(documentRoot);
				}
			}
		}
	}

}
