/*
 * Director state that charges the special skill held in SpecialSkill. Entry and update route to
 * the controller's matching prepare method with the direction, pass target, angle or gauge that
 * skill needs. It ends whenever the controller says so, with no immediate flag required, and then
 * asks for SpecialSkill. Unlike the other prepare states, it refuses a fall as well as Idle and
 * Move.
 */
using System;
using UnityEngine;
using JalbeVio;
using Sports.Actor;
using MelvoNia.Constants;

namespace Metegol.Avatar.States
{
	using Game = MelvoNia.Constants.Game;
	internal class AvatarDirectorPrepareSpecialSkill : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
	{
		private bool				m_ImmediateShoot;
		private float				m_AngleBetweenDirAndGoalCenter;
		private float				m_GaugePercent;
		private Vector3				m_Direction = Vector3.zero;
		private IAvatar				m_PassDestination;
		/// <summary>
		/// Starts at Count, which matches no case in the switches below, so nothing is sent to the
		/// controller until a skill is chosen.
		/// </summary>
		private Game.EAction		m_SpecialSkill = Game.EAction.Count;
		
		
		
		public float				AngleBetweenDirAndGoalCenter
		{ get { return m_AngleBetweenDirAndGoalCenter; } set { m_AngleBetweenDirAndGoalCenter = value; } }
		public IAvatar				PassDestination
		{ get { return m_PassDestination; } set { m_PassDestination = value; } }
		public float				GaugePercent
		{ get { return m_GaugePercent; } set { m_GaugePercent = value; } }
		public bool					ImmediateShoot
		{ get { return m_ImmediateShoot; } set { m_ImmediateShoot = value; } }
		public Vector3 Direction
		{ get { return m_Direction; } set { m_Direction = value; } }
		public Game.EAction SpecialSkill
		{ get { return m_SpecialSkill; } set { m_SpecialSkill = value; } }
		
		
		
		public AvatarDirectorPrepareSpecialSkill() : base((int)AvatarDirector.EStatesId.PrepareSpecialSkill) { }



		protected override void				StateEnter () 
		{
			base.StateEnter();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in PREPARE_SPECIAL_SKILL");
			// Only Pass and Shoot are prepared on entry. Dribble and Action get their first
			// controller call on the next update.
			switch (m_SpecialSkill)
			{
				case Game.EAction.Pass:
					m_ContextFSM.ActorControllerTyped.UpdatePrepareSpecialSkillPass(PassDestination, m_GaugePercent);
					break;
				case Game.EAction.Shoot:
					m_ContextFSM.ActorControllerTyped.UpdatePrepareSpecialSkillShoot(m_AngleBetweenDirAndGoalCenter, m_GaugePercent);
					break;
			}
		}
		protected override void				StateUpdate ()
		{
			base.StateUpdate();
			switch (m_SpecialSkill)
			{
				case Game.EAction.Pass:
					m_ContextFSM.ActorControllerTyped.UpdatePrepareSpecialSkillPass(PassDestination, m_GaugePercent);
					break;
				case Game.EAction.Dribble:
					m_ContextFSM.ActorControllerTyped.UpdatePrepareSpecialSkillDribble(Direction);
					break;
				case Game.EAction.Shoot:
					m_ContextFSM.ActorControllerTyped.UpdatePrepareSpecialSkillShoot(m_AngleBetweenDirAndGoalCenter, m_GaugePercent);
					break;
				// Tackle has no prepare step, so in this state it only waits for the controller to
				// end the state.
				case Game.EAction.Tackle:
					break;
				case Game.EAction.Action:
					m_ContextFSM.ActorControllerTyped.UpdatePrepareSpecialSkillAction();
					break;
			}
		}
		protected override void				StateExit ()
		{
			base.StateExit();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from PREPARE_SPECIAL_SKILL");
			// Only the flag and the angle are reset here. Direction, PassDestination, GaugePercent
			// and SpecialSkill keep their values into the next entry.
			m_ImmediateShoot = false;
			m_AngleBetweenDirAndGoalCenter = 0;
		}

		protected override int				OnRequestTransition()
		{
			return (int)AvatarDirector.EStatesId.SpecialSkill;
		}
		protected override bool				ShouldExitState()
		{
			return m_ContextFSM.ActorControllerTyped.ControllerShouldExitState(m_Identifier);
		}
		
		public override bool				CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state) 
		{
			if(state.StateIdentifier == (int)AvatarDirector.EStatesId.Move || state.StateIdentifier == (int)AvatarDirector.EStatesId.Idle
			   || state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
			{
				// Unlike the other charging states, this one refuses FallOnContact, so a hit
				// cannot interrupt the skill while it charges.
				return false;
			}
			
			return base.CanExitStateTo(state);
		}
	}
}
