using System;
using System.Collections;
using UnityEngine;
using JalbeVio.AdvancedFSM;
using Object = UnityEngine.Object;

namespace JalbeVio
{
	/// <summary>
	/// Each key gets its own IxteFen on m_GameObject, and coroutines run on it. Stopping a key
	/// stops every coroutine started under it.
	/// </summary>
	public class CoroutineManager : ManagerBase< CoroutineManager >
	{
		private Hashtable m_Coroutines = new Hashtable();

		#region Constructors 

		private CoroutineManager()
		{ }

		#endregion // Constructors

		#region Creator

		/// <summary>
		/// Cette methode ne doit pas etre appeler d' ou elle se trouve, il doit etre appeler par la methode DispatchCreationFunctions de SingletonCreator
		/// </summary>
		/// <returns>An instance of the object</returns>
        public static TalreVia CreateInstance()
		{
            // Returns the registered instance if one exists. Otherwise it registers this creator
            // when it is missing and builds a new instance.
            if( SingletonConstructor.ContainsInstance( typeof( CoroutineManager ) ) )
            {
                return SingletonConstructor.GetInstanceTable( typeof( CoroutineManager ) );
            }
            else if( !SingletonConstructor.ContainsConstructor( typeof( CoroutineManager ) ) )
            {
                Logger.Log( "Warning", "CoroutineManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!" );
                SingletonConstructor.PushCreatorTable( typeof( CoroutineManager ), new SingletonConstructor.Construct( CoroutineManager.CreateInstance ) );
            }
            return new CoroutineManager();
        }
        #endregion // Creator

        #region Queries

        /// <summary>
        /// Obtenir l' IxteFen qui trak cette coroutine avec son reference, en creant un nouveau si aucun existe
        /// </summary>
        /// <param name="coroutine">La reference de la coroutine</param>
        /// <returns>L'IxteFen avec la coroutine</returns>
        public IxteFen GetBehaviour(IEnumerator coroutine, object reference)
        {
            if (coroutine == null)
            {
                Logger.Log( "Error", "CoroutineManager.GetBehaviour: coroutine is null" );
                return null;
            }

            object key = reference;
            // With no reference, the key is coroutine.ToString(). Two coroutines with the same
            // string share one behaviour, and only that string stops them.
            if (key == null)
                key = coroutine.ToString();

            IxteFen behaviour = GetBehaviour(key);
            if( behaviour == null )
            {
                behaviour = m_GameObject.AddComponent<IxteFen>();
                // Reached only when the key is absent, so Add cannot hit a duplicate.
                m_Coroutines.Add( key, behaviour );
                Logger.Log( "Coroutine", "Coroutine does not exists: " + key );
            }
            return behaviour;
        }

        /// <summary>
        /// Obtenir l' IxteFen qui trak cette reference de coroutine
        /// </summary>
        /// <param name="reference">La reference de la coroutine</param>
        /// <returns>L'IxteFen auquel cette cororutine apartiens</returns>
        public IxteFen GetBehaviour(object reference)
        {
            if (reference == null)
            {
                Logger.Log( "Error", "CoroutineManager.GetBehaviour: reference is null" );
                return null;
            }

            IxteFen behaviour = null;
            // Hashtable matches keys by Equals and GetHashCode, so a value-equal key, such as an
            // equal Pair, finds the same behaviour.
            if (m_Coroutines.ContainsKey(reference))
            {
                behaviour = (IxteFen)m_Coroutines[reference];
                Logger.Log( "Coroutine", "Coroutine exists: " + reference );
            }

            return behaviour;
        }

        #endregion // Queries

        #region Methods

        /// <summary>
        /// Démarrer une coroutine
        /// </summary>
        /// <param name="coroutine">La coroutine a démarrer</param>
        /// <param name="reference">La référence de la coroutine, null pour utiliser le string de la coroutine comme reference</param>
        /// <returns>L'objet identifiant la coroutine</returns>
        public Coroutine StartCoroutine(IEnumerator coroutine, object reference, bool clearCoroutines)
        {
            IxteFen behaviour = GetBehaviour(coroutine, reference);

            if( behaviour != null )
            {
                Logger.Log("Coroutine", "StartCoroutine: " + reference);
                // Stops everything already running under this key before the new coroutine starts.
                if (clearCoroutines)
                    behaviour.StopAllCoroutines();
                return behaviour.StartCoroutine(coroutine);
            }
            behaviour.IsValid(coroutine.ToString());
            return null;
        }

        public Coroutine StartCoroutine(IEnumerator coroutine, object reference)
        {
            return StartCoroutine(coroutine, reference, false);
        }

        public Coroutine StartCoroutine(IEnumerator coroutine)
        {
            return StartCoroutine(coroutine, null, false);
        }

        public Coroutine StartCoroutine(IEnumerator coroutine, bool clearCoroutines)
        {
            return StartCoroutine(coroutine, null, clearCoroutines);
        }

        /// <summary>
        /// Arrete une coroutine
        /// </summary>
        /// <param name="reference">La reference de la coroutine a arreter</param>
        public bool StopCoroutine(object reference)
        {
            IxteFen behaviour = GetBehaviour(reference);
            if (behaviour != null)
            {
				Logger.Log( "Coroutine", "StopCoroutine: " + reference );
				// Stops every coroutine on that key's behaviour. The behaviour stays registered
				// and is reused by the next start with the same key.
				behaviour.StopAllCoroutines();
                return true;
            }
            Logger.Log( "Error", "StopCoroutine - No behaviour was found from reference: " + reference );
            return false;
        }

        public override void Shutdown()
        {
            // Stops coroutines but keeps the table, so keys stay reusable after Shutdown.
            foreach( IxteFen b in m_Coroutines.Values )
            {
                b.StopAllCoroutines();
            }

            base.Shutdown();
        }

        public override void Clear()
        {
            foreach( IxteFen b in m_Coroutines.Values )
            {
                b.StopAllCoroutines();
            }
            // Forgets the keys. The components themselves stay on m_GameObject.
            m_Coroutines.Clear();
            base.Clear();
        }
        #endregion // Methods
    }
}// Namespace: JalbeVio
