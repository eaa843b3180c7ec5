// Stand-in for the Unity engine: networking and downloads. There is no network: a connection test fails and a
// request to a server ends with the error a missing server gives; a file:// request reads the local file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
	public class NetworkView : Behaviour { }

	public static class Network
	{
		// Nothing can be reached to test against.
		public static ConnectionTesterStatus TestConnection(bool forceTest) { return ConnectionTesterStatus.Error; }
	}

	public sealed class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value)); }

		// The fields url-encoded, as a form post sends them.
		public byte[] data
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> field in m_Fields)
				{
					if (sb.Length > 0) sb.Append('&');
					sb.Append(WebUtility.UrlEncode(field.Key)).Append('=').Append(WebUtility.UrlEncode(field.Value));
				}
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}
	}

	// A request is over as soon as it is made: no server answers.
	public class WWW : IDisposable
	{
		byte[] m_Bytes = new byte[0];

		public WWW(string url) : this(url, (byte[])null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, null) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }

		public WWW(string url, byte[] postData, Hashtable headers)
		{
			this.url = url;
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) error = "<url> malformed";
			else if (uri.IsFile)
			{
				if (File.Exists(uri.LocalPath)) m_Bytes = File.ReadAllBytes(uri.LocalPath);
				else error = "Couldn't open file " + uri.LocalPath;
			}
			else error = "Could not resolve host: " + uri.Host;
		}

		public string url { get; private set; }
		public string error { get; private set; }
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public byte[] bytes { get { return m_Bytes; } }
		public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }

		// The bytes can't be read as an engine asset bundle: none.
		public AssetBundle assetBundle { get { return null; } }

		public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }

		public void Dispose() { }
	}

	public class AssetBundle : Object
	{
		public Object Load(string name) { return null; }
		public void Unload(bool unloadAllLoadedObjects) { }
	}
}
