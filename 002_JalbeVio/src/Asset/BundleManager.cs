/*
 * Keeps a library of asset bundles keyed by a reference object, loading each bundle once from a
 * local disk cache or over HTTP and reporting results through variadic callbacks. Loading, library
 * refresh and bulk download all run as coroutines on the shared CoroutineManager. They coordinate
 * through each BundleInfo's State: Unavailable starts a download, Downloading makes later requests
 * wait, and Available or Error decides which callback fires. The library is read from a
 * binary-serialized file in the cache folder at Initialize, grows by scanning an HTML index page
 * at SyncUrl for .unity3d links, and is written back after each successful refresh.
 */
namespace JalbeVio.Asset {
	using System.IO;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using System.Runtime.Serialization.Formatters.Binary;

	using UnityEngine;

	public class BundleManager : ManagerBase<BundleManager> {
		
		/// <summary>
		/// Callbacks take varying arguments: success gets the reference and its BundleInfo after a
		/// load and nothing after a refresh; failure gets the reference alone, the reference and
		/// the WWW, or an error string.
		/// </summary>
		public delegate void AssetBundleEvent(params object[] args);

		#region CONST
		private const string c_Tag = "Bundle";
		private const string c_DatabaseSyncFile = "bsync.db";
		private const string c_FileExtension = "unity3d";
		#endregion

		#region PROCESS

		enum EProcess
		{
			RefreshLibrary,
			DownloadBundle
		}

		#endregion		


		#region METHODS

		/// <summary>
		/// Order matters: GetCachedPath depends on m_CachePath, so the cache folder must be
		/// computed before LoadLibrary reads the sync file from it.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			InitSingleton();
			ComputeCachePath();
			LoadLibrary();
		}

		public void LoadAssetBundle(object reference, string url, AssetBundleEvent success, AssetBundleEvent failure)
		{
			LoadAssetBundle(reference, url, success, failure, false);
		}
		
		/// <summary>
		/// Only an Unavailable entry starts a download. An entry that is Downloading, Available or
		/// in Error goes to WaitForAssetBundle, so a bundle in Error reports failure again without
		/// retrying until UnloadBundle resets it. ignoreCache only matters when a download starts.
		/// </summary>
		public void LoadAssetBundle(object reference, string url, AssetBundleEvent success, AssetBundleEvent failure, bool ignoreCache)
		{
			BundleInfo binfo = CreateBundleInfo(reference, url);
			
			Logger.Log(c_Tag, "Loading bundle from '" + url + "'");
			if(binfo.State == BundleInfo.EState.Unavailable)
			{
				m_CoroutineManager.StartCoroutine(DownloadAssetBundle(binfo, success, failure, ignoreCache), EProcess.DownloadBundle);
			}
			else
			{
				m_CoroutineManager.StartCoroutine(WaitForAssetBundle(binfo, success, failure), EProcess.DownloadBundle);
			}
		}

		public void RefreshLibrary(AssetBundleEvent success, AssetBundleEvent failure)
		{
			m_CoroutineManager.StartCoroutine(ProcessRefreshLibrary(success, failure), EProcess.RefreshLibrary);
		}		

		public void DownloadLibrary(AssetBundleEvent success, AssetBundleEvent failure)
		{
			m_CoroutineManager.StartCoroutine(ProcessDownloadLibrary(success, failure), EProcess.RefreshLibrary);
		}

		/// <summary>
		/// Returns null and logs when the bundle has no object named objName.
		/// </summary>
		public Object LoadObjectFromBundle(object reference, string objName)
		{
			AssetBundle bundle = GetBundle(reference);
			if(bundle != null)
			{
				Object o = bundle.Load(objName);
				if(o == null)
					Logger.Log("Error", "LoadObjectFromBundle - Bundle '"+reference+"' does not contains '"+objName+"'");
				return o;
			}
			
			Logger.Log("Error", "LoadObjectFromBundle - Bundle is null - Reference: "+reference);
			return null;
		}

		public Object InstantiateObjectFromBundle(object reference, string objName)
		{
			AssetBundle bundle = GetBundle(reference);
			if(bundle != null)
			{
				Object o = bundle.Load(objName);
				if(o.IsValid(reference.ToString()))
				{
					o = (GameObject)Object.Instantiate(o);
				}
				else
				{
					Logger.Log("Error", "InstantiateObjectFromBundle - Bundle '"+reference+"' does not contains '"+objName+"'");
				}
				return o;
			}
			
			Logger.Log("Error", "InstantiateObjectFromBundle - Bundle is null - Reference: "+reference);
			return null;
		}
		
		/// <summary>
		/// Resetting to Unavailable makes the next LoadAssetBundle fetch the bundle again, from the
		/// disk cache when the file is still there.
		/// </summary>
		public void UnloadBundle(object reference, bool unloadAllLoadedObjects)
		{
			BundleInfo binfo = GetBundleInfo(reference);
			if(binfo != null)
			{
				if(binfo.Bundle != null)
				{
					binfo.Bundle.Unload(unloadAllLoadedObjects);
				}
				binfo.Bundle = null;
				binfo.State = BundleInfo.EState.Unavailable;
			}
			else
			{
				Logger.Log("Error", "UnloadBundle - Bundle is null - Reference: "+reference);
			}
		}

		/// <summary>
		/// The GUI component is added to m_GameObject only on the first request to show it; hiding
		/// before that does nothing.
		/// </summary>
		public void ShowLibrary(bool b)
		{
			if(m_BundleLibraryGUI == null)
			{
				if(b)
				{
					m_BundleLibraryGUI = m_GameObject.AddComponent<BundleLibraryGUI>();
				}
			}
			
			if(m_BundleLibraryGUI != null)
			{
				m_BundleLibraryGUI.enabled = b;
			}
		}
		
		/// <summary>
		/// Uses the dictionary indexer, so an unknown reference throws KeyNotFoundException rather
		/// than returning null.
		/// </summary>
		public AssetBundle GetBundle(object reference)
		{
			return m_Library[reference].Bundle;
		}
		
		public BundleInfo GetBundleInfo(object reference)
		{
			return m_Library[reference];
		}

		#endregion
		
		#region PROPERTIES
		public string SyncUrl
		{
			get
			{
				return m_SyncUrl;
			}
			set
			{
				m_SyncUrl = value;
				if(!m_SyncUrl.EndsWith("/"))
				{
					m_SyncUrl += "/";
				}
			}
		}

		public bool SyncReady
		{
			get
			{
				return m_SyncReady;
			}
		}

		public Dictionary<object, BundleInfo> Library
		{
			get
			{
				return m_Library;
			}
		}
		
		#endregion

		public string GetCachedPath(string filename)
		{
			return m_CachePath + filename;
		}



		#region PRIVATE
		private BundleManager()
		{
		}

		/// <summary>
		/// Returns what SingletonConstructor already holds for this type; otherwise registers
		/// itself as the creator if none is registered, then builds a new BundleManager.
		/// </summary>
		public static TalreVia CreateInstance()
		{
			if(SingletonConstructor.ContainsInstance(typeof(BundleManager)))
			{
				return SingletonConstructor.GetInstanceTable(typeof(BundleManager));
			}
			
			if(!SingletonConstructor.ContainsConstructor(typeof(BundleManager)))
			{
				Logger.Log("Warning", "BundleManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable(typeof(BundleManager), new SingletonConstructor.Construct(CreateInstance));
			}
			return new BundleManager();
		}
		
		void InitSingleton()
		{
			Singleton<CoroutineManager>.GetInstance(ref m_CoroutineManager);
		}

		void ComputeCachePath()
		{
			// The trailing slash lets GetCachedPath append file names directly.
			m_CachePath = Application.persistentDataPath+"/BundleCache/";
			if(!Directory.Exists(m_CachePath))
			{
				Directory.CreateDirectory(m_CachePath);
			}
		}
		
		/// <summary>
		/// Stores the bundle and returns true only when there is no error and the response holds an
		/// AssetBundle; every other outcome calls failure with the reference and the WWW and
		/// returns false.
		/// </summary>
		bool HandleDownload(BundleInfo binfo, WWW www, AssetBundleEvent success, AssetBundleEvent failure)
		{
			if(string.IsNullOrEmpty(www.error))
			{
				if(www.assetBundle != null)
				{
					binfo.Bundle = www.assetBundle;
					Logger.Log(c_Tag, "AssetBundle successfully loaded - reference: "+binfo.Reference+" - www.url: "+www.url);
					if(success != null)
					{
						success(binfo.Reference, binfo);
					}
					return true;
				}
				else
				{
					Logger.Log("Error", "The downloaded package does not contains any AssetBundle object - reference: "+binfo.Reference+" - www.url: "+www.url);
				}
			}
			else
			{
				Logger.Log("Error", "An error occured while donwloading the AssetBundle from www.url: "+www.url+"\n"+www.error);
			}
			
			if(failure != null)
				failure(binfo.Reference, www);
			return false;
		}

		BundleInfo CreateBundleInfo(object reference, string url)
		{
			BundleInfo binfo = null;
			
			if(reference == null)
			{
				reference = Path.GetFileName(url);
			}
			
			if(m_Library.ContainsKey(reference))
			{
				binfo = m_Library[reference];
			}
			else
			{
				binfo = new BundleInfo();
				binfo.Url = url;
				binfo.Reference = reference;
				binfo.Path = GetCachedPath(binfo.Filename);
				binfo.State = BundleInfo.EState.Unavailable;
				m_Library[reference] = binfo;
			}
			return binfo;
		}
		
		/// <summary>
		/// A readable sync file replaces m_Library entirely; if deserialization fails, the error is
		/// logged and the existing dictionary is kept.
		/// </summary>
		void LoadLibrary()
		{
			Logger.Log(c_Tag, "LoadLibrary");
			
			string syncFilename = GetCachedPath(c_DatabaseSyncFile);
			
			if(File.Exists(syncFilename))
			{
				using(FileStream fs = File.OpenRead(syncFilename))
				{
					var bf = new BinaryFormatter();
					
					try
					{
						m_Library = (Dictionary<object, BundleInfo>)bf.Deserialize(fs);
					}
					catch(System.Exception e)
					{
						Logger.Log("Error", "Could not load BundleSync database: "+e);
					}
				}
			}
		}
		
		void SaveLibrary()
		{
			string syncFilename = GetCachedPath(c_DatabaseSyncFile);
			
			using(FileStream fs = File.OpenWrite(syncFilename))
			{
				var bf = new BinaryFormatter();
				bf.Serialize(fs, m_Library);
			}
		}
		
		/// <summary>
		/// Finds each &lt;a&gt; element, then takes an href value ending in .unity3d, e.g. &lt;a
		/// href="hero.unity3d"&gt;Hero&lt;/a&gt; yields "hero.unity3d". Anchors without such an
		/// href are skipped.
		/// </summary>
		List<string> FindLinks(string text)
		{
			List<string> results = new List<string>();
			MatchCollection aMatchs = Regex.Matches(text, "(<a.*?>.*?</a>)", RegexOptions.Singleline);
			for(int i = 0; i < aMatchs.Count; i++)
			{
				string aText = aMatchs[i].Groups[1].Value;
				Match bMatch = Regex.Match(aText, "href=\\\"(.*?)."+c_FileExtension+"\\\"", RegexOptions.Singleline);
				if(bMatch.Success)
				{
					results.Add(bMatch.Groups[1].Value+"."+c_FileExtension);
				}
			}
			return results;
		}
		
		IEnumerator DownloadAssetBundle(BundleInfo binfo, AssetBundleEvent success, AssetBundleEvent failure)
		{
			yield return DownloadAssetBundle(binfo, success, failure, false);
		}
		
		IEnumerator DownloadAssetBundle(BundleInfo binfo, AssetBundleEvent success, AssetBundleEvent failure, bool ignoreCache)
		{
			System.Uri uri = new System.Uri(binfo.Url);
			
			string dir = Path.Combine(Path.Combine(m_CachePath, uri.Host), Path.GetDirectoryName(uri.AbsolutePath).Substring(1));
			string file = Path.GetFileName(uri.AbsolutePath);
			string localPath = Path.Combine(dir, file);
			
			string cacheRoot = Path.GetFullPath(m_CachePath);
			// Urls whose host or path resolve outside the cache root are rejected before any
			// request, and the entry is marked Error.
			if(!Path.GetFullPath(localPath).StartsWith(cacheRoot, System.StringComparison.Ordinal))
			{
				Logger.Log("Error", "The AssetBundle url does not map to a location inside the bundle cache - url: "+binfo.Url);
				binfo.State = BundleInfo.EState.Error;
				if(failure != null)
					failure(binfo.Reference);
				yield break;
			}
			
			bool saveFile = false;

			WWW www;
			
			if(!ignoreCache && File.Exists(localPath))
			{
				www = new WWW("file://" + localPath);
				binfo.State = BundleInfo.EState.Downloading;
				while(!www.isDone)
				{
					yield return null;
					if(binfo != null)
					{
						binfo.Progress = www.progress;
					}
				}
			}
			else
			{
				saveFile = true;
				www = new WWW(uri.ToString());
				binfo.State = BundleInfo.EState.Downloading;
				
				while(!www.isDone)
				{
					yield return null;
					if(binfo != null)
					{
						binfo.Progress = www.progress;
					}
				}
			}
			
			// The file is written only after HandleDownload accepts the bundle. The success
			// callback has already run inside HandleDownload, so it still sees the state as
			// Downloading.
			if(HandleDownload(binfo, www, success, failure))
			{
				if(saveFile)
				{
					if(!Directory.Exists(dir))
					{
						Directory.CreateDirectory(dir);
					}
					File.WriteAllBytes(localPath, www.bytes);
				}
				
				binfo.State = BundleInfo.EState.Available;
			}
			else
			{
				binfo.State = BundleInfo.EState.Error;
			}
	}
		
		/// <summary>
		/// m_SyncReady stays false unless the index page loads. New links become Unavailable
		/// entries, and the library is saved before success fires.
		/// </summary>
		IEnumerator ProcessRefreshLibrary(AssetBundleEvent success, AssetBundleEvent failure)
		{
			Logger.Log(c_Tag, "ProcessRefreshLibrary");
			
			m_SyncReady = false;
			if(m_SyncUrl != "")
			{
				var www = new WWW(m_SyncUrl);
				yield return www;
				if(www.error == null)
				{
					List<string> links = FindLinks(www.text);
					for(int i = 0; i < links.Count; i++)
					{
						string url = links[i];
						// For a bare name such as "hero.unity3d", this key equals the one
						// CreateBundleInfo derives from the full url, so known bundles are not
						// added again.
						if(!m_Library.ContainsKey(url))
						{
							CreateBundleInfo(null, m_SyncUrl+url);
						}
					}
					
					m_SyncReady = true;
					
					SaveLibrary();
					
					if(success != null)
						success();
				}
				else
				{
					Logger.Log("Error", www.error);
					if(failure != null)
						failure(www.error);
				}
			}
			else
			{
				Logger.Log("Error", "No Url was providen to refresh asset bundles library");
				if(failure != null)
					failure("m_SyncUrl == \"\"");
			}
		}
		
		IEnumerator ProcessDownloadLibrary(AssetBundleEvent success, AssetBundleEvent failure)
		{
			Logger.Log(c_Tag, "ProcessDownloadLibrary");
			
			// Iterates a copy of the values because the coroutine yields between downloads, and
			// other calls may add entries in the meantime. success and failure fire per bundle;
			// there is no overall completion callback.
			foreach(var binfo in new List<BundleInfo>(m_Library.Values))
			{
				if(binfo.State == BundleInfo.EState.Unavailable)
				{
					yield return m_CoroutineManager.StartCoroutine(DownloadAssetBundle(binfo, success, failure), EProcess.DownloadBundle);
				}
			}
		}
		
		/// <summary>
		/// Polls each frame until the entry leaves Downloading. Any final state other than
		/// Available, including Unavailable after an unload, counts as failure.
		/// </summary>
		IEnumerator WaitForAssetBundle(BundleInfo binfo, AssetBundleEvent success, AssetBundleEvent failure)
		{
			while(binfo.State == BundleInfo.EState.Downloading)
			{
				yield return null;
			}
			
			if(binfo.State == BundleInfo.EState.Available)
			{
				if(success != null)
					success(binfo.Reference, binfo);
			}
			else if(failure != null)
			{
				failure(binfo.Reference);
			}
		}

		/// <summary>
		/// Obtained in InitSingleton; every coroutine here runs through it, tagged with an EProcess
		/// value.
		/// </summary>
		CoroutineManager m_CoroutineManager;
		
		// The known bundles, by reference
		Dictionary<object, BundleInfo> m_Library = new Dictionary<object, BundleInfo>();
		
		// A reference to the cache path
		string m_CachePath = "";
		
		/// <summary>
		/// ProcessRefreshLibrary refuses to run while this is empty.
		/// </summary>
		string m_SyncUrl = "";
		
		bool m_SyncReady;
		
		BundleLibraryGUI m_BundleLibraryGUI;
		
		#endregion
	}
}
