/*
 * Runs a stack-based state machine. States are registered under a reference key, and change
 * requests are queued as CState entries. ProceedStateChanges moves at most one queued entry per
 * call onto the stack, whose index 0 is the top. Each entry says how it treats running states
 * (Stack), whether it empties the queue (Queue), and what happens to its state on exit (Exit).
 * Update applies pending changes before updating states, while FixedUpdate, LateUpdate, OnGUI and
 * OnDrawGizmos only forward to every stacked state, top first. A state leaves the stack only when
 * its IsOver reports true, or when ClearStates forces it out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalbeVio.AdvancedFSM
{
	[Serializable]
	public class FSM : TalreVia
	{
		const string c_Tag = "FSM";
		const string c_TagDump = "FSMDump";

		/// <summary>
		/// Set and read only through Parent; Shutdown clears it.
		/// </summary>
		FSMState m_Parent;

		[SerializeField]
		string m_Name = "";

		[Serializable]
		public class CState : TalreVia
		{
			[SerializeField]
			public FSMState	State;
			[SerializeField]
			public EStack 	Stack;
			[SerializeField]
			public EExit 	Exit;
			[SerializeField]
			public EQueue	Queue = EQueue.Push;
		}
		public enum EQueue
		{ Clear, Push }
		
		public enum EStack
		{ Clear , Replace, Push }
		
		public enum EExit
		{ DoNothing, Unregister }

		public enum ELogical
		{ Simple, Pool, Sequential}
		
		public enum EMode
		{ Immediate, OneFrameDelay }
		
		
		/// <summary>
		/// Options used by the shorter SetState overloads. With enum defaults this starts as Stack
		/// Clear, Exit DoNothing, Queue Push, the same as ELogical.Simple.
		/// </summary>
		CState  m_DefaultChange	= new CState();

		[SerializeField]
		EMode m_StateChangeMode = EMode.OneFrameDelay;

		//N x 1
		static Hashtable 		s_ExchangeTable = new Hashtable();

		//1 x N
		Hashtable				m_States = new Hashtable();

		//N x N (no null)
		[SerializeField]
		List<CState>				m_StateStack = new List<CState>();

		//N x N (no null)
		List<CState>				m_DeadStates = new List<CState>();
		//N x N (no null)
		[SerializeField]
		List<CState>				m_NextStates = new List<CState>();
		
		
		public FSM()
		{}
		
		public override void Initialize ()
		{
			base.Initialize();
		}
		
		public override void Update ()
		{
			base.Update();

			// Pending changes are applied first, so a state pushed here gets its Update in the
			// same frame.
			ProceedStateChanges();
			
			// Iterates from index 0, so the top state updates before the ones beneath it.
			for(int i=0;i<m_StateStack.Count;++i)
				m_StateStack[i].State.Update();
		}

		public override void FixedUpdate ()
		{
			base.FixedUpdate();
			
			for(int i=0;i<m_StateStack.Count;++i)
				m_StateStack[i].State.FixedUpdate();
		}
		
		public override void LateUpdate ()
		{
			base.LateUpdate();
			
			for(int i=0;i<m_StateStack.Count;++i)
				m_StateStack[i].State.LateUpdate();
		}
		
		public virtual void OnGUI()
		{
			for(int i=0;i<m_StateStack.Count;++i)
				m_StateStack[i].State.OnGUI();
		}
		
		public virtual void OnDrawGizmos()
		{
			for(int i=0;i<m_StateStack.Count;++i)
				m_StateStack[i].State.OnDrawGizmos();
		}
		
		public override void Shutdown()
		{
			base.Shutdown ();
			
			// Exits every stacked state with forced unregistering, and shuts down all registered
			// states, before the collections are dropped.
			ClearStates(true);
			
			m_States.Clear();
			// The collections are nulled rather than recreated, so the instance cannot be reused
			// after Shutdown.
			m_States = null;
			
			m_StateStack.Clear();
			m_StateStack = null;
			
			m_DeadStates.Clear();
			m_DeadStates = null;
			
			m_NextStates.Clear();
			m_NextStates = null;

			m_Parent = null;
		}
		
		///***************************************************************
		/// Manage State Stack
		
		//You cannot have a state in next sequence which are in stack.
		void AddNextState(CState next)
		{
			// With EQueue.Clear, pending requests are discarded before appending, so the new entry
			// becomes the only queued one; stacked states are not affected.
			EQueue insertMode = next.Queue;
			
			//clear the next states
			if(insertMode == EQueue.Clear)
			{
				// Each discarded entry loses its State reference, as exited entries do in
				// ExitState.
				for(int i=0; i < m_NextStates.Count; ++i)
					m_NextStates[i].State = null;
				
				//we keep the deads
				m_NextStates.Clear();
			}
			
			m_NextStates.Add(next);
			
			Logger.Log(c_Tag,"AddNextState - next: "+next.State.Reference+" - next.Queue:"+next.Queue+" - next.Stack:"+next.Stack+" - m_NextStates.count:"+m_NextStates.Count);
		
			// Immediate mode processes now, but ProceedStateChanges only considers the first
			// queued entry, so other queued requests wait for later calls.
			if(m_StateChangeMode == EMode.Immediate)
				ProceedStateChanges();
		}
		
		//We can use it to see what happen for getting the next
		CState GetNextInternalState()
		{
			// Peeks without dequeuing; returns null on an empty queue, which the following steps
			// treat as a request with no target.
			CState next = null;
			
			if(m_NextStates.Count > 0)
				next = m_NextStates[0];
			
			return next;
		}

		void RemoveDeadStates()
		{	
			// Two passes: dead entries are collected first so the stack is not changed while it is
			// being scanned.
			if(m_StateStack.Count == 0) return;
			
			//Search the active state, record it if dead
			for(int i=0; i< m_StateStack.Count; ++i)
			{
				CState state = m_StateStack[i];
				if(state.State.IsOver())
					m_DeadStates.Add(state);
			}
			
			//for every dead state, quit the state
			for(int i=0; i < m_DeadStates.Count; ++i)
			{
				CState state = m_DeadStates[i];
				
				//Remove from stack.
				m_StateStack.Remove(state);
					
				// Surviving states learn which state left after it is off the stack, but before
				// its Exit runs.
				for(int j=0; j < m_StateStack.Count; ++j)
					m_StateStack[j].State.OnStateExit(state.State);
				
				// Not forced: the state is unregistered only if the entry's Exit option is
				// Unregister.
				ExitState(state,false);
			}
			
			// m_DeadStates only holds entries during this method.
			m_DeadStates.Clear();
		}
		
		bool ManageAskForExit(CState next)
		{
			// Clear asks every stacked state to exit, Replace asks only the top one, and Push asks
			// none. A state that agrees must still report IsOver to be removed. Returns false only
			// when nothing is queued.
			bool valid = false;
			
			if(next != null)
			{
				switch(next.Stack)
				{
				case EStack.Clear:
					for(int i=0; i < m_StateStack.Count;++i)
						m_StateStack[i].State.AskForExit(next.State);
					break;
				case EStack.Replace:
					if(m_StateStack.Count > 0)
						m_StateStack[0].State.AskForExit(next.State);
					break;
				}
				
				valid = true;
			}
		
			return valid;
		}
		
		//next == null means haltZero
		bool MoveToNextState(CState next)
		{
			// An empty stack or a Push request always proceeds; otherwise the top state's
			// CanMoveTo decides, and it receives null when the queue is empty. Example: stack [A],
			// queued B with Replace, and A.CanMoveTo(B) is false; B stays queued and is retried on
			// the next call.
			if(m_StateStack.Count == 0) return true;
			if(next != null)
				if(next.Stack == EStack.Push) return true;
			
			//Top actif state will decide
			return m_StateStack[0].State.CanMoveTo( next == null ? null : next.State);
		}
		
		//push the next state in the stack
		void PushStateToStack(CState next)
		{
			FSMState nextState = next.State;

			// Dead states are purged before the insert so the new entry is placed above live
			// states only.
			RemoveDeadStates();
			
			// Index 0 is the top; both branches put the entry there.
			if(m_StateStack.Count > 0)
				m_StateStack.Insert(0,next);
			else m_StateStack.Add(next);
			
			// Enter runs once the entry is on the stack, before the caller refreshes the indices.
			nextState.Enter();
		}
		
		/// <summary>
		/// StackIndex mirrors position: 0 for the top, rising downward. ExitState sets -1 for
		/// entries that left.
		/// </summary>
		void ResetStateIndices()
		{
			for(int i=0;i<m_StateStack.Count; ++i)
				m_StateStack[i].State.StackIndex = i;
		}
				
		/// <summary>
		/// Trace with Simple defaults: stack [A], queue [B]. A is asked to exit. If A.IsOver is now
		/// true, A is removed, the stack is empty, and B is dequeued, pushed and entered. If A is
		/// not over but A.CanMoveTo(B) is true, B is pushed above A, and A stays until it reports
		/// IsOver.
		/// </summary>
		void ProceedStateChanges()
		{
			//peek at the next state
			CState internalStateInfo = GetNextInternalState();
			
			//let the stack states know about the next state
			ManageAskForExit(internalStateInfo);
			RemoveDeadStates();
			
			if(MoveToNextState(internalStateInfo))
			{
				//Remove the state from ws stack, so it is not a dead state of a dying state!
				m_NextStates.Remove(internalStateInfo); //remove the current state.
				
				// A duplicate entry is still taken off the queue; it is only logged, not pushed.
				if(m_StateStack.Contains(internalStateInfo))
					Logger.Log("Error","The State Stack already contains the next state: "+internalStateInfo.State.ToString());
				
				//New state
				else if(internalStateInfo != null)
				{
					PushStateToStack(internalStateInfo);
					ResetStateIndices();
					// A second sweep catches states that report IsOver after the new state's
					// Enter.
					RemoveDeadStates();
				}
				
			}
			
			// Runs even when nothing was pushed, since RemoveDeadStates may have shrunk the stack.
			ResetStateIndices();
		}
		
		void ExitState(CState state, bool forceShutdown)
		{
			//Remove from stack: Exit
			state.State.Exit();
			// -1 marks a state that is no longer on the stack.
			state.State.StackIndex = -1;

			EExit exit = state.Exit;

			// Either the entry's Unregister option or a forced shutdown removes the state from
			// m_States through UnregisterState, which also shuts it down.
			if(exit == EExit.Unregister)
				UnregisterState(state.State.Reference);
			else if(forceShutdown)
				UnregisterState(state.State.Reference);
				
			state.State = null;
		}
		
		
		///***************************************************************
		/// Managing state

		public void SetState(object reference, EQueue queue, EStack stack, EExit exit)
		{
			// The state must already be registered. The request is queued only if
			// UnityEngineExtensions.IsValid accepts the looked-up state, which is null for an
			// unknown reference.
			CState newChange = new CState();

			newChange.State = (FSMState)m_States[reference];
			if(UnityEngineExtensions.IsValid(newChange.State,"AdvancedFSM.SetState("+reference.ToString()+")"))
			{
				newChange.Queue = queue;
				newChange.Stack = stack;
				newChange.Exit = exit;
				AddNextState(newChange);
			}
		}

		/// <summary>
		/// The shorter overloads take the missing options from m_DefaultChange, set through
		/// SetDefaultOption or SetDefaultLogical.
		/// </summary>
		public void SetState(object reference, EQueue queue, EStack stack)
		{
			SetState(reference,queue,stack,m_DefaultChange.Exit);
		}
		
		public void SetState(object reference, EQueue queue)
		{
			SetState(reference,queue,m_DefaultChange.Stack,m_DefaultChange.Exit); 
		}
		
		public void SetState(object reference)
		{
			SetState(reference,m_DefaultChange.Queue,m_DefaultChange.Stack,m_DefaultChange.Exit); 
		}
		
		public void SetDefaultOption(EQueue queue) { m_DefaultChange.Queue = queue; }
		public void SetDefaultOption(EStack stack) { m_DefaultChange.Stack = stack; }
		public void SetDefaultOption(EExit exit) { m_DefaultChange.Exit = exit; }

		public void SetDefaultLogical(ELogical logical)
		{
			// Simple asks the whole stack to exit, Pool stacks the new state over running ones,
			// and Sequential only affects the top. None of them clears the queue or unregisters on
			// exit.
			switch(logical)
			{
			case ELogical.Simple:
				SetDefaultOption(EQueue.Push);
				SetDefaultOption(EStack.Clear);
				SetDefaultOption(EExit.DoNothing);
				break;
			case ELogical.Pool:
				SetDefaultOption(EQueue.Push);
				SetDefaultOption(EStack.Push);
				SetDefaultOption(EExit.DoNothing);
				break;
			case ELogical.Sequential:
				SetDefaultOption(EQueue.Push);
				SetDefaultOption(EStack.Replace);
				SetDefaultOption(EExit.DoNothing);
				break;
			}
		}
		
		///***************************************************************
		/// Register Unregister State.

		//return null for not found !
		public FSMState GetState(object reference)
		{
			if(m_States.Contains(reference))
				return (FSMState)m_States[reference];			
			return null;
		}
		
		public void RegisterState(FSMState state)
		{
			// A state may belong to only one FSM. Re-registering with the same FSM passes the
			// assertion, but Hashtable.Add throws on a duplicate Reference key.
			Scene.CheckAssertion(state.Fsm == null || (state.Fsm == this) ,"State is referenced on several FSM, this is prohibited! - "+state);
			
			//Initialize all internal elements such as factories
			state.Fsm = this;
			state.Initialize();
			
			m_States.Add(state.Reference,state);
		}
		
		public void UnregisterState(object reference)
		{
			if(m_States.Contains(reference))
			{
				FSMState state = (FSMState)m_States[reference];
				
				// Fsm is cleared before Shutdown; an unknown reference is only logged.
				state.Fsm = null;
				state.Shutdown();
				m_States.Remove(reference);
				return;
			}
			Logger.Log("Error","FSM - Reference object is not registered: "+reference);
		}
		
		///***************************************************************
		/// Dangerous methods!
		
		//Clear the stack with force => we exit the states no matter what, and unregister them on shutdown.
		public void ClearStates(bool shutdown)
		{
			//forced to exit/shutdown, do not remove from the stack
			for(int i=0; i < m_StateStack.Count; ++i)
				ExitState(m_StateStack[i],shutdown);
			
			// Each stacked entry has been exited in place (state Exit, StackIndex -1, State
			// nulled) without the OnStateExit notifications that RemoveDeadStates sends. With
			// shutdown true, each state was also unregistered.
			m_StateStack.Clear();
			
			// Queued requests are discarded the same way as with EQueue.Clear.
			for(int i=0; i < m_NextStates.Count; ++i)
				m_NextStates[i].State = null;
			m_NextStates.Clear();
		
			if(shutdown)
			{
				// Reaches the registered states that were not on the stack; stacked ones were
				// already removed by UnregisterState.
				foreach(FSMState state in m_States.Values)
					state.Shutdown();
				m_States.Clear();
			}
		}
		
		public void LogDeadStates()
		{
			for(int i=0;i<m_DeadStates.Count;++i)
			{ 
				FSMState state = m_DeadStates[i].State;
				Logger.Log(c_TagDump,state.Reference.ToString()+" at "+i);
			}
		}

		/// <summary>
		/// Dumps each stacked state's reference with its position, 0 being the top.
		/// </summary>
		public void LogStack()
		{
			for(int i=0;i<m_StateStack.Count;++i)
			{ 
				FSMState state = m_StateStack[i].State;
				Logger.Log(c_TagDump,state.Reference.ToString()+" at "+i);
			}
		}
		
		public void LogNextStates()
		{
			for(int i=0;i<m_NextStates.Count;++i)
			{ 
				FSMState state = m_NextStates[i].State;
				Logger.Log(c_TagDump,state.Reference.ToString()+" at "+i);
			}
		}
		
		
		/// <summary>
		/// Returns a new list, top first, so changing it does not touch the stack.
		/// </summary>
		public List<FSMState> GetStates()
		{
			List<FSMState> states = new List<FSMState>();
			
			for(int i=0;i<m_StateStack.Count;++i)
				states.Add(m_StateStack[i].State);
			
			return states;
		}

		/// Use TopState instead
		[System.Obsolete("Use TopState instead")]
		public FSMState GetTopState()
		{
			if(m_StateStack.Count > 0)
				return m_StateStack[0].State;
			return null;
		}
		/// <summary>
		/// Compares with Equals, so value-equal references match; a null reference is logged and
		/// reported as not running.
		/// </summary>
		public bool IsStateRunning(object reference)
		{
			if(reference == null) 
			{
				Logger.Log("Error","reference is null");
				return false;
			}
			for(int i=0;i<m_StateStack.Count;++i)
			{ 
				object ref2 =  m_StateStack[i].State.Reference;
				if(ref2 != null && ref2.Equals(reference))
					return true;
			}
			return false;
		}
		/// <summary>
		/// Exposes the live list rather than a copy; changes through it bypass the queue and
		/// StackIndex updates.
		/// </summary>
		public List<CState> StateStack { get { return m_StateStack; } }
		public FSMState TopState
		{
			get
			{
				if(m_StateStack.Count > 0)
					return m_StateStack[0].State;
				return null;
			}
		}

		public object TopStateReference
		{
			get
			{
				if(m_StateStack.Count > 0)
					return m_StateStack[0].State.Reference;
				return null;
			}
		}
		
		public int StateStackCount
		{
			get { return m_StateStack.Count; }
		}
		
		public FSMState GetStackState() { return GetStackState(0); }

		/// <summary>
		/// depth counts down from the top; past the bottom it returns null.
		/// </summary>
		public FSMState GetStackState(int depth)
		{
			FSMState state = null;
			if(m_StateStack.Count > depth)
				state = m_StateStack[depth].State;
			
			return state;
		}

		public int NextStatesCount
		{
			get { return m_NextStates.Count; }
		}
		
		public FSMState GetNextState() { return GetNextState(0); }

		/// <summary>
		/// depth 0 is the request ProceedStateChanges will consider next.
		/// </summary>
		public FSMState GetNextState(int depth)
		{
			FSMState state = null;
			if(m_NextStates.Count > depth)
				state = m_NextStates[depth].State;
			
			return state;
		}
		
		/// <summary>
		/// True only when nothing is stacked and nothing is queued, so a pending request keeps the
		/// machine running.
		/// </summary>
		public bool IsOver
		{
			get { return m_StateStack.Count == 0 && m_NextStates.Count == 0; }
		}

		public Hashtable States
		{ get { return m_States; } }

		/// <summary>
		/// Static, so every FSM instance shares this one table.
		/// </summary>
		public static Hashtable ExchangeTable { get { return s_ExchangeTable; } }

		public FSMState Parent 
		{ 
			get { return m_Parent; } 
			set { m_Parent = value; }
		}

		public EMode StateChangeMode 
		{ 
			get { return m_StateChangeMode; } 
			set { m_StateChangeMode = value; }
		}

		public string Name
		{
			get { return m_Name; } set { m_Name = value; }
		}
	}
}
