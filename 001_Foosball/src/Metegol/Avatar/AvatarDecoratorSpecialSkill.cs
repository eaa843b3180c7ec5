/*
 * Maps the avatar director's three special-skill states to virtual enter, update, exit and
 * should-exit hooks that subclasses override. It also provides the shared camera zoom and the
 * animator team parameter. Each controller callback switches on the state id, runs the matching
 * hook, then calls the base; ids outside the three states reach only the base. Entering
 * SpecialSkill starts a team-dependent zoom that leaving it cancels, and leaving
 * FinishSpecialSkill resets the animator team to 0. The animator, goal and team are read once in
 * the constructor and kept in fields for every later call.
 */
using UnityEngine;

using Sports.Actor;
using MelvoNia.Constants;
using static MelvoNia.Constants.Game;
using Metegol.Field;
using JalbeVio.DecoratableBehaviour;
using JalbeVio.Anim;
using JalbeVio;

//-----------------------------------------------------------------------------

namespace Metegol.Avatar
{
	//-------------------------------------------------------------------------
	/**
	 * \ingroup Avatar
	 * \brief Controls AvatarDirector transitions in the States:
	 *  PrepareSpecialSkill, SpecialSkill and FinishSpecialSkill.
	 */
	public class AvatarDecoratorSpecialSkill<SubclassType> : AAvatarDecoratorBase<SubclassType>
		where SubclassType : AvatarDecoratorSpecialSkill<SubclassType>
	{
		// Data & Attributes - - - - - - - - - - - - - - - - - - - - - - -
		
		// The parameter, in the Animator class variable, that defines
		//  the animations and effects to use depending on the team
		protected const int c_AnimatorDefaultLayer = 0;
		/// <summary>
		/// Hash of "teamId", assigned once in the constructor and written only by SetAnimatorTeam
		/// and ResetAnimatorTeam.
		/// </summary>
		private readonly int c_Animator_TeamVar = -1;
		
		protected JalbeVio.Anim.Mecanimator m_Animator;
		protected GoalME m_Goal;
		protected ETeam m_Team;
		
		/// <summary>
		/// Set to -Z in the constructor; subclasses use it to place their aim point in front of the
		/// goal.
		/// </summary>
		protected Vector3 m_GoalForwardDir = Vector3.zero;

		/// <summary>
		/// These defaults give a reduced distance of (0.5 + 1) * 0.5 = 0.75; subclass constructors,
		/// which run after this one, may overwrite them.
		/// </summary>
		protected float m_ZoomInDistance = 0.5f;
		protected float m_ReducedZoomInDistance = 0.75f;
		protected float m_ZoomOutDistance = 1.25f;
		protected float m_ZoomTime = 60.0f;
		protected Vector3 m_ZoomTargetOffset = Vector3.up * 0.6f;

		// Public Methods and Accessors - - - - - - - - - - - - - - - - - -

		public AvatarDecoratorSpecialSkill( ETeam team, IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent )
			: base( internalComponent )
		{
			// Cached once, so a later change to the avatar's animator or goal is not seen by this
			// decorator.
			m_Animator = Avatar.Animator;
			c_Animator_TeamVar = JalbeVio.Anim.Mecanimator.StringToHash( "teamId" );
			
			m_Team = team;
			
			m_Goal = Avatar.AiBrain.Goal;
			m_GoalForwardDir = -Vector3.forward;
		}

		// ---------------------------------------------------------------------
		// AAvatarDecoratorBase

		public override void OnControllerStateEnter( int stateIdentifier )
		{
			switch( (AvatarDirector.EStatesId)stateIdentifier )
			{
			case AvatarDirector.EStatesId.PrepareSpecialSkill:
				EnterInPrepareSpecialSkill();
				break;

			case AvatarDirector.EStatesId.SpecialSkill:
				EnterInSpecialSkill();
				break;

			case AvatarDirector.EStatesId.FinishSpecialSkill:
				EnterInFinishSpecialSkill();
				break;
			}

			base.OnControllerStateEnter( stateIdentifier );
		}
		
		public override void OnControllerStateExit( int stateIdentifier )
		{
			switch( (AvatarDirector.EStatesId)stateIdentifier )
			{
			case AvatarDirector.EStatesId.PrepareSpecialSkill:
				ExitFromPrepareSpecialSkill();
				break;
				
			case AvatarDirector.EStatesId.SpecialSkill:
				ExitFromSpecialSkill();
				break;
				
			case AvatarDirector.EStatesId.FinishSpecialSkill:
				ExitFromFinishSpecialSkill();
				break;
			}
			
			base.OnControllerStateExit( stateIdentifier );
		}

		public override bool ControllerShouldExitState( int stateIdentifier )
		{
			// Starts true so that, for states not in the switch, only the base decides; for the
			// three states, both the hook and the base must agree.
			bool exit = true;

			switch( (AvatarDirector.EStatesId)stateIdentifier )
			{
			case AvatarDirector.EStatesId.PrepareSpecialSkill:
				exit &= ShouldExitPrepareSpecialSkill();
				break;
				
			case AvatarDirector.EStatesId.SpecialSkill:
				exit &= ShouldExitSpecialSkill();
				break;
				
			case AvatarDirector.EStatesId.FinishSpecialSkill:
				exit &= ShouldExitFinishSpecialSkill();
				break;
			}

			exit &= base.ControllerShouldExitState(stateIdentifier);
			
			return exit;
		}
		
		public override void OnControllerStateUpdate( int stateIdentifier )
		{
			switch( (AvatarDirector.EStatesId)stateIdentifier )
			{
			case AvatarDirector.EStatesId.PrepareSpecialSkill:
				UpdatePrepareSpecialSkill();
				break;
				
			case AvatarDirector.EStatesId.SpecialSkill:
				UpdateSpecialSkill();
				break;
				
			case AvatarDirector.EStatesId.FinishSpecialSkill:
				UpdateFinishSpecialSkill();
				break;
			}
			
			base.OnControllerStateUpdate(stateIdentifier);
		}

		/// <summary>
		/// Reports the team passed to the constructor.
		/// </summary>
		public override ETeam SpecialSkillAvailable()
		{
			return m_Team;
		}

		// ---------------------------------------------------------------------
		// Specific methods of AvatarDecoratorSpecialSkill class

		protected virtual void EnterInPrepareSpecialSkill()
		{

		}
		
		protected virtual void UpdatePrepareSpecialSkill()
		{

		}
		
		protected virtual void ExitFromPrepareSpecialSkill()
		{

		}

		/// <summary>
		/// The default hooks let the state end at once; subclasses AND their own conditions onto
		/// these.
		/// </summary>
		protected virtual bool ShouldExitPrepareSpecialSkill()
		{
			return true;
		}

		protected virtual void EnterInSpecialSkill()
		{
			// Teams not listed keep m_ZoomInDistance; Granates, IntentionalFoolers and Unibrownies
			// zoom out to m_ZoomOutDistance, and PinkGang uses the reduced distance.
			float zoomInDistance = m_ZoomInDistance;

			// Zoom In configuration by team
			switch( m_Team )
			{
			case ETeam.Granates:
				zoomInDistance = m_ZoomOutDistance;
				break;

			case ETeam.IntentionalFoolers:
				zoomInDistance = m_ZoomOutDistance;
				break;

			case ETeam.PinkGang:
				zoomInDistance = m_ReducedZoomInDistance;
				break;

			case ETeam.Unibrownies:
				zoomInDistance = m_ZoomOutDistance;
				break;
			}

			// The same zoom action is cancelled in ExitFromSpecialSkill, so a subclass overriding
			// either hook must call the base to keep them paired.
			Avatar.SendZoomAtEvent( MelvoNia.Constants.Event.EZoomAction.SpecialSkill, m_ZoomTime, zoomInDistance, m_ZoomTargetOffset );
		}

		protected virtual void UpdateSpecialSkill()
		{

		}

		protected virtual void ExitFromSpecialSkill()
		{
			Avatar.SendZoomCancelEvent( MelvoNia.Constants.Event.EZoomAction.SpecialSkill );
		}

		protected virtual bool ShouldExitSpecialSkill()
		{
			return true;
		}

		protected virtual void EnterInFinishSpecialSkill()
		{

		}
		
		protected virtual void UpdateFinishSpecialSkill()
		{

		}
		
		protected virtual void ExitFromFinishSpecialSkill()
		{
			// Pairs with SetAnimatorTeam, which AvatarDecoratorShootSS calls on entering
			// SpecialSkill, so the team value stays set through FinishSpecialSkill.
			ResetAnimatorTeam();
		}
		
		protected virtual bool ShouldExitFinishSpecialSkill()
		{
			return true;
		}

		// Protected and Private Methods and Accessors - - - - - - - - - - - -

		// --- Unity inspector

		// --- Animator

		protected void SetAnimatorTeam()
		{
			// Writes the enum's integer value; ResetAnimatorTeam uses 0 as the cleared value.
			m_Animator.SetInteger( c_Animator_TeamVar, (int)m_Team );
		}

		protected void ResetAnimatorTeam()
		{
			m_Animator.SetInteger( c_Animator_TeamVar, 0 );
		}

	} // class AvatarDecoratorSpecialSkill

} // namespace Metegol.Avatar
