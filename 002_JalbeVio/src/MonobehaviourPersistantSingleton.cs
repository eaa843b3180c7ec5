/*
 * Keeps one component of type T alive across scene loads. Instance and GetInstance build a new
 * GameObject holding T when no copy has awoken yet. Awake on each copy either claims the static
 * slot or removes itself as a duplicate. IsInstanciated is set only in Awake, so the creation path
 * relies on AddComponent running Awake on the new component before it returns.
 */
using UnityEngine;
namespace JalbeVio
{
    public abstract class MonoBehaviourPersistantSingleton<T> : IxteFen where T : Component
    {
        private static T s_Instance = null;
        private static bool s_GameObjectCreated = false;

        public static bool IsInstanciated { get; private set; }

        public static T Instance
        {
            get
            {
                if (IsInstanciated == false)
                {
                    var singletonName = typeof(T).ToString();

                    var singleton = new GameObject(singletonName);
                    s_Instance = singleton.AddComponent<T>();

                    Scene.DontDestroyOnLoadRecursivelyDownTop(singleton.transform);

                    s_GameObjectCreated = true;
                    Logger.LogWithContext("Singleton", "GameObject created for singleton use : " + singletonName,
                        singleton);
                }

                return s_Instance;
            }
        }

        /// <summary>
        /// Unlike Instance, this path does not call DontDestroyOnLoadRecursivelyDownTop itself;
        /// persistence comes only from the Awake call.
        /// </summary>
        public static void GetInstance(ref T instance)
        {
            if (IsInstanciated == false)
            {
                var singletonName = typeof(T).ToString();

                var singleton = new GameObject(singletonName);
                s_Instance = singleton.AddComponent<T>();

                s_GameObjectCreated = true;
                Logger.LogWithContext("Singleton", "GameObject created for singleton use : " + singletonName,
                    singleton);
            }

            instance = s_Instance;
        }

        protected override void Awake()
        {
            if (!IsInstanciated)
            {
                base.Awake();

                Scene.DontDestroyOnLoadRecursivelyDownTop(transform);

                // The slot is read back from this GameObject. If it holds no T, this throws, but
                // IsInstanciated is already true by then, so later accesses return null instead of
                // creating an instance.
                s_Instance = gameObject.GetComponent<T>();
                IsInstanciated = true;
                if (s_Instance == null)
                {
                    throw new UnityException("Component not found : " + typeof(T));
                }
            }
            else
            {
                // A later copy on another object: if the existing instance came from code-side
                // creation, this throws rather than removing the copy. Otherwise only the T
                // component is destroyed when other MonoBehaviours share the object, else the
                // whole object.
                if (gameObject != s_Instance.gameObject)
                {
                    if (s_GameObjectCreated)
                    {
                        throw new UnityException("Must wait behaviour awoken : " + typeof(T));
                    }

                    var s = gameObject.GetComponents<MonoBehaviour>();
                    if (s.Length > 1)
                    {
                        var instance = gameObject.GetComponent<T>();
                        DestroyImmediate(instance);
                    }
                    else
                    {
                        DestroyImmediate(gameObject);
                    }
                }
            }
        }
    }
}
