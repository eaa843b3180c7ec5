/*
 * Director state for aiming and charging a shot. Entry and each update send the angle between aim
 * and goal center plus the gauge percent to UpdatePrepareShoot. It ends only when the controller
 * agrees and ImmediateShoot is set, then asks for Shoot. Leaving resets the immediate flag, the
 * angle and ShootDirection, but keeps GaugePercent.
 */
using UnityEngine;
using JalbeVio;
using Sports.Actor;

namespace Metegol.Avatar.States
{
	internal class AvatarDirectorPrepareShoot : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
	{
		private bool			m_ImmediateShoot;
		private float			m_AngleBetweenDirAndGoalCenter;
		private Vector3			m_ShootDirection = Vector3.zero;
		private float			m_GaugePercent;

		
		
		public Vector3			ShootDirection
		{ get { return m_ShootDirection; } set { m_ShootDirection = value; } }
		public float			AngleBetweenDirAndGoalCenter
		{ get { return m_AngleBetweenDirAndGoalCenter; } set { m_AngleBetweenDirAndGoalCenter = value; } }
		public float			GaugePercent
		{ get { return m_GaugePercent; } set { m_GaugePercent = value; } }
		public bool				ImmediateShoot
		{ get { return m_ImmediateShoot; } set { m_ImmediateShoot = value; } }
		
		

		public AvatarDirectorPrepareShoot() : base((int)AvatarDirector.EStatesId.PrepareShoot) { }



		protected override void				StateEnter () 
		{
			base.StateEnter();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in PREPARE_SHOOT");
			m_ContextFSM.ActorControllerTyped.UpdatePrepareShoot(m_AngleBetweenDirAndGoalCenter, m_GaugePercent);
		}
		protected override void				StateUpdate ()
		{
			base.StateUpdate();
			m_ContextFSM.ActorControllerTyped.UpdatePrepareShoot(m_AngleBetweenDirAndGoalCenter, m_GaugePercent);
		}
		protected override void				StateExit ()
		{
			base.StateExit();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from PREPARE_SHOOT");
			m_ImmediateShoot = false;
			m_AngleBetweenDirAndGoalCenter = 0;
			// ShootDirection is only cleared here and is not passed to the controller by this
			// state, so a new aim must be written before the next entry.
			m_ShootDirection = Vector3.zero;
		}
		
		protected override int				OnRequestTransition()
		{
			return (int)AvatarDirector.EStatesId.Shoot;
		}
		protected override bool				ShouldExitState()
		{
			// Example: controller ready and ImmediateShoot true gives true; if either one is
			// false, the shot keeps charging.
			return m_ContextFSM.ActorControllerTyped.ControllerShouldExitState(m_Identifier) && m_ImmediateShoot;
		}
		
		public override bool				CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state) 
		{
			//Si nos caen siempre lo podemos dejar
			if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
			{
				return true;
			}
			// Besides Idle and Move, SpecialSkill is refused too, so a charging shot cannot switch
			// straight into a skill. Shoot and other targets go to the base rules.
			if(state.StateIdentifier == (int)AvatarDirector.EStatesId.Move || state.StateIdentifier == (int)AvatarDirector.EStatesId.Idle
			   || state.StateIdentifier == (int)AvatarDirector.EStatesId.SpecialSkill)
			{
				return false;
			}
			
			return base.CanExitStateTo(state);
		}
	}
}
