/*
 * Keeps one component of type T in static state. A GameObject is created for it on first access if
 * none has awoken yet, and later copies are destroyed as they awake.
 */
using UnityEngine;

namespace JalbeVio
{
	public abstract class MonoBehaviourSingleton<T> : IxteFen where T : Component
	{
		private static T s_Instance = default(T);
		private static bool s_GameObjectCreated = false;

		public static bool IsInstanciated { get; private set; }

		public static T Instance
		{
			get
			{
				// AddComponent runs the new component's Awake at once, which sets IsInstanciated
				// and stores the instance. s_GameObjectCreated records that the object was made
				// here rather than placed in the scene.
				if (IsInstanciated == false)
				{
					string typeName = typeof(T).ToString();
					GameObject obj = new GameObject(typeName);
					s_Instance = obj.AddComponent<T>();
					s_GameObjectCreated = true;
					Logger.LogWithContext("Singleton", "GameObject created for singleton use : " + typeName, obj);
				}
				return s_Instance;
			}
		}

		/// <summary>
		/// This does the same lazy creation as Instance, but hands the result back through a ref
		/// parameter.
		/// </summary>
		public static void GetInstance(ref T instance)
		{
			if (IsInstanciated == false)
			{
				string typeName = typeof(T).ToString();
				GameObject obj = new GameObject(typeName);
				s_Instance = obj.AddComponent<T>();
				s_GameObjectCreated = true;
				Logger.LogWithContext("Singleton", "GameObject created for singleton use : " + typeName, obj);
			}
			instance = s_Instance;
		}

		protected override void Awake()
		{
			if (IsInstanciated == false)
			{
				base.Awake();
				s_Instance = gameObject.GetComponent<T>();
				IsInstanciated = true;

				if (s_Instance == null)
				{
					throw new UnityException("Component not found : " + typeof(T));
				}
			}
			else if (gameObject != s_Instance.gameObject)
			{
				// A second object that awakes after an instance was created on demand is rejected
				// with an exception instead of being removed.
				if (s_GameObjectCreated == true)
				{
					throw new UnityException("Must wait behaviour awoken : " + typeof(T));
				}

				MonoBehaviour[] components = gameObject.GetComponents<MonoBehaviour>();
				// The count includes this component, so more than one means the GameObject holds
				// other scripts, and only the duplicate T is destroyed. Otherwise the whole
				// GameObject is destroyed.
				if (components.Length > 1)
				{
					T duplicate = gameObject.GetComponent<T>();
					DestroyImmediate(duplicate);
				}
				else
				{
					DestroyImmediate(gameObject);
				}
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Casting to object compares references and bypasses Unity's overloaded equality. Only
			// the registered instance resets the statics, so destroying a duplicate leaves the
			// singleton intact.
			if ((object)s_Instance != (object)this)
			{
				return;
			}

			s_Instance = null;
			s_GameObjectCreated = false;
			IsInstanciated = false;
		}

		protected MonoBehaviourSingleton() { }
	}
}
