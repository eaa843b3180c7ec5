/*
 * Adds a team's dribble to an avatar as a decorator. The enter, update and exit state hooks cast
 * the id to AvatarDirector.EStatesId, send only Dribble to the virtual EnterInDribble,
 * UpdateDribble and ExitFromDribble, and then call the base decorator. Entering counts the dribble
 * in the stats, writes the team into the animator's teamId parameter and starts a dribble zoom.
 * Exiting writes 0 to teamId and cancels that zoom. Team subclasses override the virtual hooks to
 * time the dribble against its animation.
 */
using UnityEngine;

using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;

using Foosball.Observation;
using Foosball.Field;

namespace Foosball.Avatar
{
	public class AvatarDecoratorDribble<SubclassType> : AAvatarDecoratorBase<SubclassType> where SubclassType : AvatarDecoratorDribble<SubclassType>
	{
		//Class constants
		protected const int c_AnimatorDefaultLayer = 0;
		// Animator tag of the dribble states
		protected const string c_DribbleTag = "Dribble";
		
		//Required variables
		protected JalbeVio.Anim.Mecanimator m_Animator = null;
		protected ETeam m_Team = ETeam.None;
		protected GoalFB m_OpponentGoal = null;
		protected GoalFB m_OwnGoal = null;
		private readonly int c_Animator_TeamVar = -1;
		protected readonly int c_Animator_SlowMotionVar = -1;
		
		protected Vector3 m_GoalForwardDir = Vector3.zero;
		
		protected float m_ZoomDistance = 0.85f;
		protected float m_ReducedZoomDistance = 0.95f;
		protected float m_ZoomTime = 60f;

		public AvatarDecoratorDribble (	ETeam team, 
			                            JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<Avatar, 
			                            IAvatarPrivate, 
			                            IAvatarComponent> internalComponent) : base(internalComponent)
		{
			m_Animator = this.Avatar.Animator;

			c_Animator_TeamVar = JalbeVio.Anim.Mecanimator.StringToHash("teamId");
			c_Animator_SlowMotionVar = JalbeVio.Anim.Mecanimator.StringToHash("slowMotion");

			m_Team = team;
			m_OpponentGoal = this.Avatar.Team.OpponentGoal;
			m_OwnGoal = this.Avatar.Team.OwnGoal;

			// Direction from own goal to opponent goal on the ground plane, with y dropped. For
			// goals at (0,1,-10) and (0,1,10) the difference is (0,0,20), which is then passed
			// through NormalizedSafe.
			m_GoalForwardDir = new Vector3(m_OpponentGoal.Position.x, 0f, m_OpponentGoal.Position.z) -
				new Vector3(m_OwnGoal.Position.x, 0f, m_OwnGoal.Position.z);
			m_GoalForwardDir = m_GoalForwardDir.NormalizedSafe();
		}

		public override IAvatarComponent RemoveDecorator ()
		{
			//Set the original time scale during the dribble.
			Time.timeScale = 1f;

			// Time.timeScale is global, so removing the decorator puts game time and this avatar's
			// animation speed back to 1. This undoes any speed change a subclass made, such as the
			// slow-motion AnimSpeed of 0.6.
			m_Animator.AnimSpeed = 1f;
			
			return base.RemoveDecorator();
		}

		public override void OnControllerStateEnter( int stateIdentifier )
		{
			switch ((AvatarDirector.EStatesId)stateIdentifier)
			{
			case AvatarDirector.EStatesId.Dribble:
				EnterInDribble();
				break;
			}
			base.OnControllerStateEnter (stateIdentifier);
		}
		
		public override void OnControllerStateExit( int stateIdentifier )
		{
			switch ((AvatarDirector.EStatesId)stateIdentifier)
			{
			case AvatarDirector.EStatesId.Dribble:
				ExitFromDribble();
				break;
			}
			base.OnControllerStateExit (stateIdentifier);
		}
		
		public override bool ControllerShouldExitState( int stateIdentifier )
		{			
			// Non-Dribble states default to true, so the base decorator decides them. Because &&
			// short-circuits, a Dribble check that says stay returns false without consulting the
			// base at all.
			bool shouldExit = true;
			
			switch ((AvatarDirector.EStatesId)stateIdentifier)
			{
			case AvatarDirector.EStatesId.Dribble:
				shouldExit = ShouldExitDribble();
				break;
			}
			shouldExit = shouldExit && base.ControllerShouldExitState(stateIdentifier);
			
			return shouldExit;
		}
		
		public override void OnControllerStateUpdate( int stateIdentifier )
		{
			switch ((AvatarDirector.EStatesId)stateIdentifier)
			{
			case AvatarDirector.EStatesId.Dribble:
				UpdateDribble();
				break;
			}
			
			base.OnControllerStateUpdate (stateIdentifier);
		}

		public override void Dribble (Vector3 direction)
		{
			//do nothing.
		}

		public override ETeam GetDribble ()
		{
			return m_Team;
		}

		protected virtual void EnterInDribble()
		{
			this.Avatar.Stats.Dribble();

			SetAnimatorTeam();
			SetAnimatorState(EAnimatorState.Dribble);

			// Unibrownies zooms with m_ReducedZoomDistance (0.95 by default) and every other team
			// with m_ZoomDistance (0.85 unless a subclass changes it), both over m_ZoomTime.
			if (m_Team == ETeam.Unibrownies)
			{
				this.Avatar.SendZoomAtEvent(EZoomAction.Dribble, m_ZoomTime, m_ReducedZoomDistance);
			}
			else
			{
				this.Avatar.SendZoomAtEvent(EZoomAction.Dribble, m_ZoomTime, m_ZoomDistance);
			}
		}

		protected virtual void ExitFromDribble()
		{
			ResetAnimatorTeam();
			this.Avatar.SendZoomCancelEvent(EZoomAction.Dribble);
		}

		protected virtual void UpdateDribble()
		{
		}

		protected virtual bool ShouldExitDribble()
		{
			return true;
		}

		protected void SetAnimatorTeam ()
		{
			m_Animator.SetInteger(c_Animator_TeamVar, (int)m_Team);
		}

		protected void ResetAnimatorTeam ()
		{
			m_Animator.SetInteger(c_Animator_TeamVar, 0);
		}

		protected bool IsAnimatorSlowMotion ()
		{
			// Slow motion counts as on from 0.05 upward on the animator's slowMotion float, so
			// 0.04 is off and 0.05 is on.
			return m_Animator.GetFloat(c_Animator_SlowMotionVar)>=0.05f;
		}
	}
}
