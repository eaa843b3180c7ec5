using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalbeVio.AdvancedFSM
{
	/// <summary>
	/// A stackable state. StackIndex 0 is the front, any other index is background, and -1 means
	/// not stacked. Sub-FSMs are driven by every callback this state receives.
	/// </summary>
	[Serializable]
	public class FSMState : TalreVia
	{
		#region Fields 
		protected const string		c_Tag			= "FSMState";

		[SerializeField]
		protected string			m_Name			= "";
		[SerializeField]
		private object				m_Reference		= null;
		/// <summary>
		/// -1 means off the stack. SetStackIndex fires no front/back callbacks when moving to or
		/// from it.
		/// </summary>
		[SerializeField]
		private int					m_StackIndex	= -1;
		[SerializeField]
		protected bool				m_IsOver		= true;
		[SerializeField]
		private bool				m_Active		= false;
		[SerializeField]
		protected bool				m_NeedToExit	= false;

		/// <summary>
		/// Neither field is marked SerializeField. m_SubFsmList holds the same FSMs as m_SubFsm,
		/// and PushSubFsm and RemoveSubFsm keep the two in step.
		/// </summary>
		private FSM					m_Fsm;
		private Dictionary<object, FSM>	m_SubFsm	= new Dictionary<object, FSM>();

		[SerializeField]
		private float				m_StateTime		= 0.0f;

		[SerializeField]
		private List<FSM>			m_SubFsmList = new List<FSM>();

		#endregion // Fields 

		#region Constructors 

		/// <summary>
		/// Utile pour l'encapsulation avec LUA
		/// </summary>
		private FSMState()
		{
		}

		public FSMState(object reference)
		{
			m_Reference = reference;
		}
	
		#endregion // Constructors 

		#region Queries 

		public object Reference { get { return m_Reference; } set { m_Reference = value; } }

		public bool Active { get { return m_Active; } }

		public bool NeedToExit { get { return m_NeedToExit; } }

		/// <summary>
		/// Fsm to this state
		/// </summary>
		public FSM Fsm
		{
			get { return m_Fsm; }
			set { m_Fsm = value; }
		}
		
		/// <summary>
		/// Sub fsms of this state
		/// </summary>
		public Dictionary<object, FSM> SubFsms
		{
			get { return m_SubFsm; }
		}

		///<summary>
		/// Temps de la actuelle State, depuis son Enter
		/// </summary>
		public float StateTime { get { return m_StateTime; } }
		
		public int StackIndex
		{
			get { return m_StackIndex; }
			set
			{
				SetStackIndex( value );
			}
		}

		/// <summary>
		/// La table d'échange contenant des valeurs partagés entre état
		/// </summary>
		public static Hashtable ExchangeTable { get { return FSM.ExchangeTable; } }

		/// <summary>
		/// A faire lorsque l'état doit prendre fin via une transition normal 
		/// *ne pas faire si c'est une transition avec un peek*
		/// </summary>
		public virtual bool IsOver()
		{
			return m_IsOver;
		}

		#endregion // Queries 

		#region Virtual Methods

		/// <summary>
		/// Lors de l'entrée dans l'état
		/// </summary>
		public virtual void Enter()
		{
			Logger.Log( c_Tag, "Enter: " + m_Name );
			m_Active	= true;
			m_StateTime = 0;
			// The exchange table is static and shared by every FSM. Values written on one state's
			// Exit stay there for later Enters to read.
			this.LoadDataFromExchangeTable(); // data load from previus state to this state
		}

		/// <summary>
		/// Lors de la sortie de l' état
		/// </summary>
		public virtual void Exit()
		{
			m_Active = false;
			m_NeedToExit = false;
			this.UnloadDataFromExchangeTable(); // data load from this state to next state
			Logger.Log( c_Tag, "Exit: " + this.GetType() );
		}

		/// <summary>
		/// Appelé lorsqu'un état commande la sortie de cet état
		/// </summary>
		public virtual void OnStateExit( FSMState exitingState )
		{ }

		public virtual void AskForExit( FSMState nextState )
		{
			Logger.Log( c_Tag, "AskForExit: " + this.GetType() );
			m_NeedToExit = true;
		}

		public virtual bool CanMoveTo( FSMState nextState )
		{
            return nextState != null;
		}

		/// <summary>
		/// Update de l'état
		/// </summary>
		public override void Update()
		{
			base.Update();
			m_StateTime += Time.deltaTime;
			
			// Only index 0 gets the Front hooks. Every other index, including -1, gets the
			// Background hooks.
			if( m_StackIndex == 0 ) FrontUpdate(); else BackgroundUpdate();

			// Sub-FSMs update after this state's own hooks, in dictionary enumeration order.
			if( m_SubFsm != null )
			{
				foreach( FSM fsm in m_SubFsm.Values )
				{
					fsm.Update();
				}       
			}
		}

		/// <summary>
		/// Update mais avec le temps fixe de l' engin (voir Unity FixedUpdate)
		/// </summary>
		public override void FixedUpdate()
		{
			base.FixedUpdate();

			if( m_StackIndex == 0 ) FrontFixedUpdate(); else BackgroundFixedUpdate();

			if( m_SubFsm != null )
			{
				foreach( FSM fsm in m_SubFsm.Values )
				{
					fsm.FixedUpdate();
				}       
			}
		}

		/// <summary>
		/// Update Tardif
		/// </summary>
		public override void LateUpdate()
		{      
			base.LateUpdate();
			
			if( m_StackIndex == 0 ) FrontLateUpdate(); else BackgroundLateUpdate();

			if( m_SubFsm != null )
			{
				foreach( FSM fsm in m_SubFsm.Values )
				{
					fsm.LateUpdate();
				}       
			}
		}

		public virtual void FrontUpdate()
		{ }

		public virtual void FrontFixedUpdate()
		{ }
		
		public virtual void FrontLateUpdate()
		{ }
		
		public virtual void BackgroundUpdate()
		{ }
		
		public virtual void BackgroundFixedUpdate()
		{ }
		
		public virtual void BackgroundLateUpdate()
		{ }

		public virtual void OnGUI()
		{
			if( m_SubFsm != null )
			{
				foreach( FSM fsm in m_SubFsm.Values )
				{
					fsm.OnGUI();
				}
			}
		}

		public virtual void OnDrawGizmos()
		{
			if( m_SubFsm != null )
			{
				foreach( FSM fsm in m_SubFsm.Values )
				{
					fsm.OnDrawGizmos();
				}
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			// Reference must be set before Initialize, because the name below dereferences it.
			m_Reference.IsValid( "FSMState.Reference" );
			// Example: a string reference "Idle" gives "<state type> - System.String.Idle".
			m_Name = GetType() + " - " + m_Reference.GetType() + "." + m_Reference;
		}

		public override void Shutdown()
		{
			// Children are shut down before the dictionaries are cleared and before m_Fsm is
			// dropped.
			foreach( FSM fsm in m_SubFsm.Values )
			{
				fsm.Shutdown();
			}
			m_SubFsm.Clear();
			m_SubFsmList.Clear();
			m_Fsm = null;
			base.Shutdown();
			Logger.Log( c_Tag, "Shutdown: " + m_Name );
		}

		public override void Reset( )
		{
			base.Reset();
			Logger.Log( c_Tag, "Reset: " + m_Name );
		}

		protected virtual void FrontToBack()
		{
			Logger.Log( c_Tag, "FrontToBack: " + m_Name );
		}

		protected virtual void BackToFront()
		{
			Logger.Log( c_Tag, "BackToFront: " + m_Name );
		}

		#endregion // Virtual Methods

		#region Methods

		protected void PushSubFsm(object identifier, FSM fsm)
		{
			PushSubFsm( identifier, fsm, true );
		}

		protected void PushSubFsm(object identifier, FSM fsm, bool initialize)
		{
			// Add throws on a duplicate identifier before Parent, Name or the list are touched, so
			// a failed push leaves nothing half-registered.
			m_SubFsm.Add( identifier, fsm );
			fsm.Parent = this;
			fsm.Name = identifier.ToString();
			// Pass false only when the caller has already initialized the sub-FSM.
			if (initialize)
				fsm.Initialize();
			m_SubFsmList.Add( fsm );
		}

		protected FSM RemoveSubFsm(object identifier)
		{
			return RemoveSubFsm( identifier, true );
		}

		protected FSM RemoveSubFsm(object identifier, bool shutdown)
		{
			// The indexer throws KeyNotFoundException for an unknown identifier, so check SubFsms
			// first.
			FSM subFsm = m_SubFsm[identifier];
			if( subFsm.IsValid( "FSMState.RemoveSubFsm: " + identifier ) )
			{
				// With shutdown false, the removed FSM is returned still live, and the caller
				// becomes responsible for shutting it down.
				if (shutdown)
					subFsm.Shutdown();
				m_SubFsm.Remove( identifier );
				m_SubFsmList.Remove( subFsm );
			}
			return subFsm;
		}

		/// <summary>
		/// Read a value from the exchange table
		/// </summary>
		/// <param name="key">Key to recover value</param>
		/// <returns>The value read</returns>
		protected static V ReadValue< V >( object key, V defaultValue ) where V : IConvertible
		{
			return ExchangeTable.ReadValue( key, defaultValue );
		}

		/// <summary>
		/// Read a value from the exchange table
		/// </summary>
		/// <param name="key">Key to recover value</param>
		/// <returns>The value read</returns>
		protected static T ReadXKValue< T >( object key, T defaultValue ) where T : TalreVia
		{
			return ExchangeTable.ReadXKValue( key, defaultValue );
		}

		/// <summary>
		/// Read a value from the exchange table
		/// </summary>
		/// <param name="key">Key to recover value</param>
		/// <returns>The value read</returns>
		protected static object ReadValue( object key, object defaultValue )
		{
            return ExchangeTable.ReadValue( key, defaultValue );
		}


        protected static void WriteValue(object key, object value)
        {
            // Overwrites any value already stored under the key.
            ExchangeTable[key] = value;
        }

        /// <summary>
		/// Load data available from the previous FSMState
		/// </summary>
		protected virtual void LoadDataFromExchangeTable() { }

        /// <summary>
        /// Unload data to teh exchange table, to be catched by the next FSMState
        /// </summary>
        protected virtual void UnloadDataFromExchangeTable() { }

		#endregion // Methods
		
		#region Private Methods
		
		/// <summary>
		/// Gère ce qui ce passe suivant si le stack sera le début ou l'arrière plan
		/// </summary>
		/// <param name="newStackIndex">New stack index.</param>
		private void SetStackIndex( int newStackIndex )
		{
			if (newStackIndex == m_StackIndex)
				return;
			// Front/back callbacks fire only between two stacked indices, and only when index 0 is
			// left or reached. A move from 2 to 3 fires nothing.
			if (m_StackIndex != -1 && newStackIndex != -1)
			{
				if (m_StackIndex == 0)
					FrontToBack();
				else if (newStackIndex == 0)
					BackToFront();
			}
			m_StackIndex = newStackIndex;
		}

		#endregion // Private Methods
	} 
}// Namespace: AdvancedFSM
