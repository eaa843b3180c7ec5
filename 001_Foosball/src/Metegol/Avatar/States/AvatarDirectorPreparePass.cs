/*
 * Director state for aiming and charging a pass. On entry and on every update it sends the current
 * destination, gauge percent and center flag to UpdatePreparePass, so callers can change those
 * properties while it runs. It ends only when the controller agrees and ImmediatePass is set, then
 * asks for Pass. Leaving clears ImmediatePass.
 */
using UnityEngine;
using JalbeVio;
using Sports.Actor;

namespace Metegol.Avatar.States
{
	internal class AvatarDirectorPreparePass : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
	{
		private bool				m_ImmediatePass;
		private IAvatar				m_PassDestination;
		private float				m_GaugePercent;
		private bool				m_Center;



		public IAvatar				PassDestination
		{ get { return m_PassDestination; } set { m_PassDestination = value; } }
		public float				GaugePercent
		{ get { return m_GaugePercent; } set { m_GaugePercent = value; } }
		public bool					Center
		{ get { return m_Center; } set { m_Center = value; } }
		public bool					ImmediatePass
		{ get { return m_ImmediatePass; } set { m_ImmediatePass = value; } }



		public AvatarDirectorPreparePass() : base((int)AvatarDirector.EStatesId.PreparePass) { }



		protected override void				StateEnter () 
		{
			base.StateEnter();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in PREPARE_PASS");
			// Calling the update on entry means the controller gets the values at once rather than
			// waiting for the first update.
			m_ContextFSM.ActorControllerTyped.UpdatePreparePass(m_PassDestination, m_GaugePercent, m_Center);
		}
		protected override void				StateUpdate ()
		{
			base.StateUpdate();
			m_ContextFSM.ActorControllerTyped.UpdatePreparePass(m_PassDestination, m_GaugePercent, m_Center);
		}
		protected override void				StateExit ()
		{
			base.StateExit();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from PREPARE_PASS");
			m_ImmediatePass = false;
		}
		
		protected override int				OnRequestTransition()
		{
			return (int)AvatarDirector.EStatesId.Pass;
		}
		protected override bool				ShouldExitState()
		{
			// Both conditions must hold. If the controller is ready but ImmediatePass is false,
			// the state keeps charging.
			return m_ContextFSM.ActorControllerTyped.ControllerShouldExitState(m_Identifier) && m_ImmediatePass;
		}
		
		public override bool				CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state) 
		{
			//Si nos caen siempre lo podemos dejar
			if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
			{
				return true;
			}
			if(state.StateIdentifier == (int)AvatarDirector.EStatesId.Move || state.StateIdentifier == (int)AvatarDirector.EStatesId.Idle)
			{
				// Refusing Idle and Move means the charge cannot simply drop back to standing or
				// running. Other targets go to the base rules.
				return false;
			}
			
			return base.CanExitStateTo(state);
		}
	}
}
