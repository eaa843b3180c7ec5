/*
 * Turns the shared special-skill flow into a team shot. While the avatar holds the ball, it first
 * turns toward the goal. The shot direction is then rewritten to aim between the goalkeeper and a
 * post. The animator's "shooted" value and its state progress decide when each phase ends.
 * PrepareSpecialSkillShoot stores the aim angle that SpecialSkillShootDone later uses, and
 * ExitFromFinishSpecialSkill turns the skill back on so the next IsReadyToPrepareSpecialSkill can
 * pass. Team subclasses add effects by overriding the enter and exit hooks and calling the base
 * first.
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
	public class AvatarDecoratorShootSS<SubclassType> : AvatarDecoratorSpecialSkill<SubclassType>
		where SubclassType : AvatarDecoratorShootSS<SubclassType>
	{
		// Data & Attributes - - - - - - - - - - - - - - - - - - - - - - -

		protected bool m_IsSpecialSkillActive = true;
		/// <summary>
		/// Cleared on entering the prepare phase and set once the avatar faces the goal;
		/// ShouldExitPrepareSpecialSkill waits on it.
		/// </summary>
		protected bool m_ReadyToSpecialSkill;
		/// <summary>
		/// Angle in degrees around the vertical axis, stored by PrepareSpecialSkillShoot and
		/// applied to the forward direction when the shot is not taken ahead of the goal.
		/// </summary>
		protected float m_SS_ShootTargetDelta;
		protected Vector3 m_TargetedPosition = Vector3.zero;
		
		/// <summary>
		/// Both hashes start at -1 and are replaced in the constructor, the only place these
		/// readonly fields can be assigned after their initializers.
		/// </summary>
		protected readonly int c_Animator_ShootedVar = -1;
		protected readonly int c_Animator_SlowMotionVar = -1;

		// Public Methods and Accessors - - - - - - - - - - - - - - - - - -

		public AvatarDecoratorShootSS( ETeam team,
			IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent )
			: base( team, internalComponent )
		{
			c_Animator_ShootedVar = JalbeVio.Anim.Mecanimator.StringToHash( "shooted" );
			c_Animator_SlowMotionVar = JalbeVio.Anim.Mecanimator.StringToHash( "slowMotion" );

			m_ZoomTargetOffset = Vector3.up * 2.0f;
			m_ZoomInDistance = 0.6f;
			// Halfway between the zoom-in distance and 1: (0.6 + 1) * 0.5 = 0.8, which the base
			// uses for teams that take the reduced zoom.
			m_ReducedZoomInDistance = ( m_ZoomInDistance + 1.0f ) * 0.5f;
		}

		/// <summary>
		/// Claims Shoot as this decorator's skill; every other skill is answered by the base.
		/// </summary>
		public override bool HasSpecialSkill( EAction skill )
		{
			if( skill == EAction.Shoot )
			{
				return true;
			}

			return base.HasSpecialSkill( skill );
		}
		
		public override void SetSpecialSkillActive( bool active )
		{
			base.SetSpecialSkillActive( active );

			m_IsSpecialSkillActive = active;
		}

		public override bool IsReadyToPrepareSpecialSkill( EAction skill )
		{
			// For Shoot, all three conditions must hold, so losing the ball, turning back or a
			// deactivated skill each block it; any other skill is left to the base.
			bool ready = true;

			// This Special Skill can only be a shoot
			if( skill == EAction.Shoot )
			{
				ready &= HasTheBall();
				ready &= ! IsTurningBack();
				ready &= m_IsSpecialSkillActive;
			}
			else
			{
				ready = base.IsReadyToPrepareSpecialSkill( skill );
			}

			return ready;
		}

		public override void PrepareSpecialSkillShoot( float angleBetweenDirAndGoalCenter, float gaugePercent )
		{
			m_SS_ShootTargetDelta = angleBetweenDirAndGoalCenter;

			// Calls the base version directly, so m_IsSpecialSkillActive keeps its value while the
			// base is told the skill is off; ExitFromFinishSpecialSkill later sets both back to
			// true.
			base.SetSpecialSkillActive( false );

			base.PrepareSpecialSkillShoot( angleBetweenDirAndGoalCenter, gaugePercent );
		}
		
		protected override void EnterInPrepareSpecialSkill()
		{
			base.EnterInPrepareSpecialSkill();

			m_ReadyToSpecialSkill = false;
		}

		protected override void UpdatePrepareSpecialSkill()
		{
			base.UpdatePrepareSpecialSkill();

			// Aims at a point 2 units along m_GoalForwardDir from the goal position, with the
			// height dropped so only the heading counts.
			Vector3 goalSide = ( m_Goal.Position + ( m_GoalForwardDir * 2.0f ) ) - ( Avatar.Position );
			goalSide.y = 0.0f;
			goalSide = goalSide.NormalizedSafe();

			Orient( goalSide, 0.5f );

			// A dot of 0.99 between unit vectors allows about 8 degrees of error before the avatar
			// counts as facing the goal.
			m_ReadyToSpecialSkill = Vector3.Dot( Avatar.Forward, goalSide ) >= 0.99f;
		}
		
		protected override bool ShouldExitPrepareSpecialSkill()
		{
			bool exit = base.ShouldExitPrepareSpecialSkill();

			exit &= m_ReadyToSpecialSkill;

			return exit;
		}
		
		public override void SpecialSkill( Vector3 direction )
		{
			base.SpecialSkill( direction );
		}
		
		/**
		 * Modifies the Shoot direction
		 * When ahead of the goal, the shoot splits the widest space between
		 * the goalkeeper and a post, raised according to the gauge.
		 * Otherwise it shoots forward, rotated by the prepared angle.
		 */
		public override void SpecialSkillShootDone( ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType )
		{
			base.SpecialSkillShootDone( ref shootDirection, ref gaugePercent, ref time, ref shootType );

			shootType = EShootType.SpecialSkill;

			if( Avatar.Vehicle.isAhead( m_Goal.Position, 0.3f ) )
			{
				// Height grows with the gauge, clamped to 0..1, up to 0.15 below the top post; for
				// example, a top post at y 1.15 and a gauge of 0.5 give 1.0 * 0.5 = 0.5 up, and
				// Max keeps the result from going negative.
				Vector3 topDirectionFactor = Vector3.up * Mathf.Max( 0.0f,
					( ( m_Goal.TopPost.y - 0.15f ) * Mathf.Clamp01( gaugePercent ) ) );

				Vector3 ballLeftPost = ( m_Goal.LeftPost - Avatar.DataTable.Ball.Position ).NoY();
				Vector3 ballRightPost = ( m_Goal.RightPost - Avatar.DataTable.Ball.Position ).NoY();
				Vector3 ballGoalKeeper =
					( Avatar.AiBrain.DataTable.GoalKeeper.Position - Avatar.DataTable.Ball.Position ).NoY();
				// A larger angle between the left post and the keeper, seen from the ball, means
				// the left gap is wider; for example, 20 degrees left against 10 right picks the
				// left side and aims 10 degrees from both.
				if( Vector3.Angle( ballLeftPost, ballGoalKeeper ) > Vector3.Angle( ballRightPost, ballGoalKeeper ) )
				{
					// Split left reachable space
					shootDirection = Vector3.Slerp(
						ballLeftPost.NormalizedSafe(),
						ballGoalKeeper.NormalizedSafe(), 0.5f );
					// Scaled by the flat ball-to-post distance, so the horizontal length matches
					// the chosen post.
					shootDirection = shootDirection * ballLeftPost.magnitude;
				}
				else
				{
					// Split the right reachable space
					shootDirection = Vector3.Slerp(
						ballRightPost.NormalizedSafe(),
						ballGoalKeeper.NormalizedSafe(), 0.5f );
					shootDirection = shootDirection * ballRightPost.magnitude;
				}

				// Adds the gauge height and subtracts the ball's Y() term, so the vertical part is
				// taken relative to the ball.
				shootDirection = shootDirection + ( topDirectionFactor - ( Avatar.DataTable.Ball.Position
					.Y() ) );
			}
			else
			{
				// Shoot slightly to the side without touching the goalkeeper
				shootDirection = Avatar.Forward;
				shootDirection = Quaternion.AngleAxis( m_SS_ShootTargetDelta, Vector3.up ) * shootDirection;
				// Aims at half the top post height, measured from the ball's height.
				shootDirection.y = ( m_Goal.TopPost.y * 0.5f ) - ( Avatar.DataTable.Ball.Position.y );
			}

			// The returned gauge is always full, whatever value was passed in.
			gaugePercent = 1.0f;
		}

		protected override void EnterInSpecialSkill()
		{
			base.EnterInSpecialSkill();
			
			// Runs after the base has started the zoom, so the team value is in the animator
			// before the SpecialSkill animator state is requested.
			SetAnimatorTeam();
			SetAnimatorState( EAnimatorState.SpecialSkill );
		}

		protected override void UpdateSpecialSkill()
		{
			base.UpdateSpecialSkill();
		}
		
		protected override bool ShouldExitSpecialSkill()
		{
			bool exit = base.ShouldExitSpecialSkill();

			// The phase ends only once the animator's "shooted" float reaches 0.05, on top of
			// whatever the base requires.
			exit &= IsAnimatorShooted();

			return exit;
		}

		protected override void EnterInFinishSpecialSkill()
		{
			base.EnterInFinishSpecialSkill();
		}

		protected override void UpdateFinishSpecialSkill()
		{
			base.UpdateFinishSpecialSkill();
		}
		
		protected override void ExitFromFinishSpecialSkill()
		{
			base.ExitFromFinishSpecialSkill();
			// Goes through the virtual setter, so both the base flag and m_IsSpecialSkillActive
			// become true again for the next shot.
			SetSpecialSkillActive( true );
		}

		protected override bool ShouldExitFinishSpecialSkill()
		{
			bool exit = base.ShouldExitFinishSpecialSkill();

			AnimatorStateInfo stateInfo = m_Animator.GetCurrentAnimatorStateInfo( c_AnimatorDefaultLayer );
			// Ends only when the default layer plays a state tagged "SpecialSkill" that has passed
			// 70% of its normalized time.
			exit &= stateInfo.IsTag("SpecialSkill")
				&& stateInfo.normalizedTime >= 0.7f;

			return exit;
		}

		// Protected and Private Methods and Accessors - - - - - - - - - - - -

		// --- Unity inspector

		// --- Animator

		/*
		 * Precondition: The variable exists
		 */
		protected bool IsAnimatorShooted()
		{
			// The 0.05 threshold treats small curve values as off; the slow-motion check below
			// uses the same threshold.
			return m_Animator.GetFloat( c_Animator_ShootedVar ) >= 0.05f;
		}

		protected bool IsAnimatorSlowMotion()
		{
			return m_Animator.GetFloat( c_Animator_SlowMotionVar ) >= 0.05f;
		}
	} // class AvatarDecoratorShootSS

} // namespace Metegol.Avatar
