/*
 * Loads assets through Unity's Resources API by path, optionally prefixed by a folder registered
 * under an id, and clones them into the scene. Most overloads reduce to a few core methods. Folder
 * overloads resolve the prefix with GetPathFromFolder and forward. LoadResource and LoadPrefab log
 * and return null on failure, while the Ex variants throw UnityException instead.
 * InstantiatePrefab clones the loaded asset, then parents or places it. Instances come from
 * CreateInstance, which SingletonConstructor tables are meant to call.
 */
using UnityEngine;
using System.Collections;
using JalbeVio.Event;

namespace JalbeVio.Asset
{
	/// <summary>
	/// The asset manager.
	/// Allow to allocte and builds game objects at runtime.
	/// Run time loadings are not optimised!
	/// </summary>
	public class AssetManager : ManagerBase<AssetManager> , IManager 
	{
		/// <summary>
		/// Private constructor.
		/// Explicitly prevent external instantiation.
		/// </summary>
		private AssetManager() {}

		/// <summary>
		/// Creates the instance.
		/// USE ONLY BY SINGLETON CONSTRUCTOR!!
		/// </summary>
		/// <returns>
		/// The instance.
		/// </returns>
		public static TalreVia CreateInstance()
		{
			// Returns the table's existing instance when there is one. Otherwise it registers this
			// method as the creator if missing, logging a warning, and builds a new instance.
			if(SingletonConstructor.ContainsInstance(typeof(AssetManager))) return SingletonConstructor.GetInstanceTable(typeof(AssetManager));

			if(!SingletonConstructor.ContainsConstructor(typeof(AssetManager)))
			{
				Logger.Log("Warning","AssetManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable(typeof(AssetManager),CreateInstance);
			}

			return new AssetManager();
		}

		
		/// <summary>
		/// Maps a folder id to a path prefix with no leading slash and one trailing slash.
		/// </summary>
		private Hashtable m_Folders = new Hashtable();
		
		public void AddFolder(object id, string path)
		{
			// Normalizes the path: "/Prefabs/Units" becomes "Prefabs/Units/", and "Sounds/" is
			// kept as is. The path must be non-empty, since its first character is read. Adding an
			// existing id overwrites its path.
			int newEndingChar = path.Length;
			if(path[0] == '/')
			{
				path = path.Substring(1);
				--newEndingChar;
			}
			if(path[newEndingChar-1] != '/')
			{
				++newEndingChar;
				path = path + '/';
			}
			if(m_Folders == null) m_Folders = new Hashtable();
			if(!m_Folders.ContainsKey(id)) m_Folders.Add(id, path);
			else m_Folders[id] = path;
		}
		
		private string GetPathFromFolder(object id)
		{
			// An unknown id is logged, pauses the editor with Debug.Break, and yields an empty
			// prefix, so the caller then loads resPath on its own.
			if(!m_Folders.ContainsKey(id)) 
			{
				Logger.Log("Error","Tools.Asset:: Unable to find folder for "+id.ToString() );
				Debug.Break();
				return "";
			}
			return m_Folders[id] as string;
		}
		
		public U LoadResource<U>(object folder,string resPath) where U : Object
		{ return LoadResource<U>(GetPathFromFolder(folder)+resPath,true); }
		
		public U LoadResource<U>(object folder,string resPath, bool log) where U : Object
		{ return LoadResource<U>(GetPathFromFolder(folder)+resPath,log); }		
		
		public U LoadResource<U>(string resPath) where U : Object
		{ return LoadResource<U>(resPath,true); }

		/// <summary>
		/// Typed load: a missing asset returns null, and the failure is logged only when log is
		/// true.
		/// </summary>
		public U LoadResource<U>(string resPath, bool log) where U : Object
		{
			U obj = Resources.Load(resPath,typeof(U)) as U;
			if(obj == null) if(log) Logger.Log("Error","Tools.Asset:: Unable to load "+resPath);
			return obj;
		}
		
		public U LoadResourceEx<U>(object folder,string resPath) where U : Object
		{ return LoadResourceEx<U>(GetPathFromFolder(folder)+resPath); }	
		
		public U LoadResourceEx<U>(string resPath) where U : Object
		{
			// Loads without a type filter and casts with as, so an asset of another type at that
			// path is treated as missing and throws.
			U obj = Resources.Load(resPath) as U;
			if(obj == null) 
			{
				Logger.Log("Error","Tools.Asset:: Unable to load "+resPath);
				throw new UnityException("Tools.Asset:: Unable to load "+resPath);
			}
			return obj;
		}
		
		public Object LoadPrefab(object folder,string resPath)
		{ return LoadPrefab(GetPathFromFolder(folder)+resPath); }
		
		public Object LoadPrefab(string resPath)
		{
			Object obj = Resources.Load(resPath,typeof(Object));

			if(obj == null) Logger.Log("Error","Tools.Scene.LoadResource:: Unable to load "+resPath );
			return obj;
		}
		
		/// <summary>
		/// Tests existence by actually loading the asset, without logging.
		/// </summary>
		public bool PrefabExist(object folder,string resPath)
		{
			Object obj = Resources.Load(GetPathFromFolder(folder)+resPath,typeof(Object));
			if(obj == null) return false;
			return true;
		}
		
		public bool PrefabExist(string resPath)
		{
			Object obj = Resources.Load(resPath);
			if(obj == null) return false;
			return true;
		}
		
		public Object LoadPrefabEx(object folder,string resPath)
		{ return LoadPrefabEx(GetPathFromFolder(folder)+resPath); }
		
		public Object LoadPrefabEx(string resPath)
		{
			Object obj = Resources.Load(resPath);

			if(obj == null)
			{
				Logger.Log("Error","Tools.Scene.LoadResource:: Unable to load "+resPath );
				throw new UnityException("Tools.Scene.LoadResource:: Unable to load "+resPath );
			}
			return obj;
		}
		
		public U InstantiateResource<U>(object folder,string resPath,out U resource) where U: Object
		{ return InstantiateResource<U>(GetPathFromFolder(folder)+resPath,out resource); }
		
		public U InstantiateResource<U>(object folder,string resPath) where U: Object
		{ return InstantiateResource<U>(GetPathFromFolder(folder)+resPath); }
		
		public U InstantiateResource<U>(string resPath,out U resource) where U: Object
		{
			// The out parameter returns the loaded original; the return value is the clone, or
			// null when loading failed.
			resource = LoadResource<U>(resPath);
			
			if(resource != null)
			{ return (U)Object.Instantiate(resource); }
			
			return null;
		}
		
		public U InstantiateResource<U>(string resPath) where U: Object
		{
			U resource;
			return InstantiateResource<U>(resPath,out resource);
		}
		
		public GameObject InstantiatePrefab(string resPath,out Object resource)
		{
			resource = LoadPrefab(resPath);
			
			if(resource != null)
			{ return Object.Instantiate(resource) as GameObject; }
			
			return null;
		}
		
		public GameObject InstantiatePrefab(string resPath)
		{
			Object resource;
			return InstantiatePrefab(resPath,out resource);
		}
		
		public GameObject InstantiatePrefab(object folder,string resPath, out Object resource)
		{ return InstantiatePrefab(GetPathFromFolder(folder)+resPath,out resource); }
		
		public GameObject InstantiatePrefab(object folder,string resPath)
		{ return InstantiatePrefab(GetPathFromFolder(folder)+resPath); }
		
		public GameObject InstantiatePrefab(object folder,string resPath, Transform parent, out Object resource)
		{ return InstantiatePrefab(GetPathFromFolder(folder)+resPath,parent,out resource ); }
		
		public GameObject InstantiatePrefab(object folder,string resPath, Transform parent)
		{ return InstantiatePrefab(GetPathFromFolder(folder)+resPath,parent ); }
		
		public GameObject InstantiatePrefab(string resPath, Transform parent , out Object resource)
		{
			GameObject gameObject = InstantiatePrefab(resPath,out resource);
			// Setting transform.parent keeps the clone's world pose, so it stays where
			// instantiation placed it.
			if(gameObject != null)
				gameObject.transform.parent = parent;
			return gameObject;
		}
		
		public GameObject InstantiatePrefab(string resPath, Transform parent)
		{
			GameObject gameObject = InstantiatePrefab(resPath);
			if(gameObject != null)
				gameObject.transform.parent = parent;
			return gameObject;
		}

		public GameObject[] InstantiatePrefab(object folder,string resPath,int count,out Object[] resources)
		{ return InstantiatePrefab(GetPathFromFolder(folder)+resPath, count,out resources); }

		public GameObject[] InstantiatePrefab(object folder,string resPath,int count)
		{ return InstantiatePrefab(GetPathFromFolder(folder)+resPath, count); }

		public GameObject[] InstantiatePrefab(string resPath,int count,out Object[] resources)
		{
			// Each slot is loaded and cloned on its own, and a failed load leaves null in that
			// slot. Count 0 gives empty arrays, and a negative count throws when the arrays are
			// created.
			GameObject[] gameObjects = new GameObject[count];
			resources = new Object[count];
			for(int i=0;i<count;++i)
				gameObjects[i] = InstantiatePrefab(resPath,out resources[i]);
			return gameObjects;
		}
		
		public GameObject[] InstantiatePrefab(string resPath,int count)
		{
			GameObject[] gameObjects = new GameObject[count];
			for(int i=0;i<count;++i)
				gameObjects[i] = InstantiatePrefab(resPath);
			return gameObjects;
		}

		public GameObject[] InstantiatePrefab(object folder,string resPath,int count, Transform parent, out Object[] resources)
		{ return InstantiatePrefab(GetPathFromFolder(folder)+resPath, count, parent,out resources); }

		public GameObject[] InstantiatePrefab(object folder,string resPath,int count, Transform parent)
		{ return InstantiatePrefab(GetPathFromFolder(folder)+resPath, count,parent ); }

		public GameObject[] InstantiatePrefab(string resPath,int count, Transform parent, out Object[] resources)
		{
			GameObject[] gameObjects  = new GameObject[count];
			resources = new Object[count];
			for(int i=0;i<count;++i)
				gameObjects[i] = InstantiatePrefab(resPath,parent,out resources[i]);
			return gameObjects;
		}
		
		public GameObject[] InstantiatePrefab(string resPath,int count, Transform parent)
		{ 		
			GameObject[] gameObjects  = new GameObject[count];
			for(int i=0;i<count;++i)
				gameObjects[i] = InstantiatePrefab(resPath,parent);
			return gameObjects;
		}
		
		public GameObject[] InstantiatePrefab(object folder,string resPath,int count, DelegateVAB<GameObject,int> treatement,out Object[] resources)
		{ return InstantiatePrefab(GetPathFromFolder(folder)+resPath, count, treatement, out resources); }

		public GameObject[] InstantiatePrefab(object folder,string resPath,int count, DelegateVAB<GameObject,int> treatement)
		{ return InstantiatePrefab(GetPathFromFolder(folder)+resPath, count, treatement); }

		public GameObject[] InstantiatePrefab(string resPath,int count, DelegateVAB<GameObject,int> treatement,out Object[] resources)
		{
			GameObject[] gameObjects = new GameObject[count];
			resources = new Object[count];
			for(int i=0;i<count;++i)
			{ 
				gameObjects[i] = InstantiatePrefab(resPath,out resources[i]);
				// The callback receives each instance, possibly null, with its index, right after
				// that instance is created.
				if(treatement != null) treatement(gameObjects[i], i);
			}
			return gameObjects;
		}
		
		public GameObject[] InstantiatePrefab(string resPath,int count, DelegateVAB<GameObject,int> treatement)
		{ 
			GameObject[] gameObjects = new GameObject[count];
			for(int i=0;i<count;++i)
			{ 
				gameObjects[i] = InstantiatePrefab(resPath);
				if(treatement != null) treatement(gameObjects[i], i);
			}
			return gameObjects;
		}

		/// <summary>
		/// Named Instantiate, but resolves the folder and forwards to the positioned
		/// InstantiatePrefab.
		/// </summary>
		public GameObject Instantiate(object folder,string resPath,Vector3 position, Quaternion rotation, Vector3 scale , Transform parent, Space space, out Object resource)
		{ return InstantiatePrefab(GetPathFromFolder(folder)+resPath, position, rotation,scale,parent,space,out resource); }

		public GameObject Instantiate(object folder,string resPath,Vector3 position, Quaternion rotation, Vector3 scale , Transform parent, Space space)
		{ return InstantiatePrefab(GetPathFromFolder(folder)+resPath, position, rotation,scale,parent,space); }		
		
		public GameObject InstantiatePrefab(string resPath,Vector3 position, Quaternion rotation, Vector3 scale , Transform parent, Space space, out Object resource)
		{
			GameObject gameObject = InstantiatePrefab(resPath,out resource);
			if(gameObject == null)
				return null;
			// Self: parent first, then local values, so position, rotation and scale are relative
			// to the parent. World: the pose is set while the clone is still unparented, then
			// parenting keeps that world pose. Example: position (0,1,0) under an unrotated,
			// unscaled parent at (5,0,0) ends at world (5,1,0) with Self and at (0,1,0) with
			// World.
			if(space == Space.Self)
			{
				gameObject.transform.parent = parent;
				gameObject.transform.localPosition = position;
				gameObject.transform.localRotation = rotation;
				gameObject.transform.localScale = scale;
				
			}
			else
			{
				gameObject.transform.localScale = scale;
				gameObject.transform.position = position;
				gameObject.transform.rotation = rotation;
				gameObject.transform.parent = parent;
			}	
			return gameObject;
		}
		
		public GameObject InstantiatePrefab(string resPath,Vector3 position, Quaternion rotation, Vector3 scale , Transform parent, Space space)
		{ 
			Object resource;
			return InstantiatePrefab(resPath,position, rotation,scale,parent,space, out resource); 
		}
	}
}
