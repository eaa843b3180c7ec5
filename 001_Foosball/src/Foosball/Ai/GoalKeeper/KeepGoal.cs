/*
 * Goalkeeper positioning while it does not hold the ball: each frame it tries, in order, a reflex
 * pass, a tackle on the ball holder, a catch, and otherwise stands on the line from the ball (or
 * its holder) to the goal. ComputePosition picks that spot geometrically, MoveToPosition commits
 * it to the brain's home position only when DoesUpdateScreen's timer fires, and
 * UpdateLookDirection aims from the committed spot. Look steering is switched on at Enter and off
 * at Exit.
 */
using UnityEngine;
using Foosball.Avatar;
using JalbeVio;

namespace Foosball.Ai.GoalKeeper
{
public class KeepGoal : GoalState
{
	Vector3 m_TargetPosition;
	Vector3 m_CurrentTargetPosition;
	
	float m_Timer = 0.0f;
	
    public KeepGoal() 
	{
	}
	
	public override void Enter()
	{
		base.Enter();
		
		Brain.Containment = true;
		AvatarVehicle.LookEnabled = true;
	}
	
	public override void Update()
	{
		// ReflexPass runs before base.Update and, when it acts, skips the rest of the frame.
		if (ReflexPass()) {
			return;
		}
		
		base.Update();
		
		if (!IsBallHolder()) {
			if (CanInterceptPlayer()) {
				Brain.Tackling(AiBallHolder);
			} else if (DoesInterceptBall()) {
				Brain.CatchBall();
			} else {
				ComputePosition();
				MoveToPosition();
				UpdateLookDirection();
			}
		}
	}
	
	public override void Exit()
	{
		base.Exit();
		
		AvatarVehicle.LookEnabled = false;
	}
	
	public override void OnDrawGizmos()
	{
		Vector3 upOffset = Vector3.up * 0.2f;
		
		//current target
		Gizmos.color = Color.magenta;
		Gizmos.DrawWireSphere(m_CurrentTargetPosition, 0.3f);
		
		//look direction
		if (AvatarVehicle.LookEnabled == true) {
			Gizmos.color = Color.green;	
		} else {
			Gizmos.color = Color.red;			
		}
		
		GizmosTools.DrawArrow(Position + upOffset, Position + upOffset + AvatarVehicle.LookDir);
		
		//ball/ball Holder position
		Vector3 targetPosition = Ball.Position;
		if (BallHolder != null) {
			targetPosition = BallHolder.Position;
		}
		
		if (targetPosition.z == 0.0f) {
			targetPosition.z = float.Epsilon;
		}
		
		float circleScale = 1.3f;
		
		//target goal lines
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(targetPosition + upOffset, Goal.Position + upOffset);
		
		//goal's post lines
		if (targetPosition.z < 0.0f) {
			
			// Same post order as ComputePosition: the yellow line goes to the post used as
			// postDirMax, the orange one to the postDirMin post.
			if (Team.IsLeftSide) {
				Gizmos.DrawLine(targetPosition + upOffset, Goal.LeftPost + upOffset);
				Gizmos.color = Color.Lerp(Color.yellow, Color.red, 0.5f);
				Gizmos.DrawLine(targetPosition + upOffset, Goal.RightPost + upOffset);
			} else {
				Gizmos.DrawLine(targetPosition + upOffset, Goal.RightPost + upOffset);
				Gizmos.color = Color.Lerp(Color.yellow, Color.red, 0.5f);
				Gizmos.DrawLine(targetPosition + upOffset,  Goal.LeftPost + upOffset);
			}
		} else {
			
			if (Team.IsLeftSide) {
				Gizmos.DrawLine(targetPosition + upOffset, Goal.RightPost + upOffset);
				Gizmos.color = Color.Lerp(Color.yellow, Color.red, 0.5f);
				Gizmos.DrawLine(targetPosition + upOffset, Goal.LeftPost + upOffset);
			} else {
				Gizmos.DrawLine(targetPosition + upOffset, Goal.LeftPost + upOffset);
				Gizmos.color = Color.Lerp(Color.yellow, Color.red, 0.5f);
				Gizmos.DrawLine(targetPosition + upOffset, Goal.RightPost + upOffset);
			}
		}
		
		//keepgoal target
		Gizmos.color = Color.red;
		// Radius 1.3 equals postsAngleAdvantage in ComputePosition.
		Gizmos.DrawWireSphere(m_TargetPosition, circleScale);
	}
	
	void ComputePosition()
	{
		Vector3 targetPosition = Ball.Position;
		if (BallHolder != null) {
			targetPosition = BallHolder.Position;
		}
		
		//to be not stuck on the goal bounds
		targetPosition.x = Mathf.Clamp(targetPosition.x, Field.BottomLeftBound.x + 0.5f, Field.TopRightBound.x - 0.5f);
		
		if (targetPosition.z == 0.0f) {
			targetPosition.z = float.Epsilon;
		}
		
		Vector3 targetGoalDir = Goal.Position - targetPosition;
		Vector3 postDirMax = Vector3.one;
		Vector3 postDirMin = Vector3.one;
		float postsAngle = 0.0f;
		float postsAngleAdvantage = 1.3f;
		
		// Which post becomes postDirMax depends on the side and the sign of z; its angle to the
		// centre line sets the distance and its length caps it.
		if (targetPosition.z < 0.0f) {
			
			if (Team.IsLeftSide) {
				postDirMax = Goal.RightPost - targetPosition;
				postDirMin = Goal.LeftPost - targetPosition;
			} else {
				postDirMax = Goal.LeftPost - targetPosition;
				postDirMin = Goal.RightPost - targetPosition;
			}
		} else {
			if (Team.IsLeftSide) {
				postDirMax = Goal.LeftPost - targetPosition;
				postDirMin = Goal.RightPost - targetPosition;
			} else {
				postDirMax = Goal.RightPost - targetPosition;
				postDirMin = Goal.LeftPost - targetPosition;
			}
		}
		
		postsAngle = Vector3.Angle(postDirMax.NormalizedSafe(), targetGoalDir.NormalizedSafe());
		// Distance from the target toward the goal at which the postDirMax ray lies 1.3 units off
		// the centre line (d * tan(angle) = 1.3); 45° gives 1.3, about 14° gives about 5.2. A zero
		// angle gives infinity, which the clamp below cuts to the post distance.
		float nDist = postsAngleAdvantage / Mathf.Tan(postsAngle * Mathf.Deg2Rad);
		
		//is there an opponent near the goal ?
		IAvatar opponent = null;
		// Starts at the keeper's own distance from the goal line, so only opponents nearer the
		// line than the keeper and within 6 units of the goal centre are picked; the nearest one
		// wins.
		float opponentDistToGoal = Team.IsLeftSide ? (Position.x - Goal.Position.x) : (Goal.Position.x - Position.x);
		for (int i = 0; i < OpponentTeam.Avatars.Length; ++i) {
			if ((OpponentTeam.Avatars[i].Position - Goal.Position).sqrMagnitude <= 6.0f * 6.0f) {
				float dist = Team.IsLeftSide ? OpponentTeam.Avatars[i].Position.x - Goal.Position.x : (Goal.Position.x - OpponentTeam.Avatars[i].Position.x);
				if (dist < opponentDistToGoal) {
					opponentDistToGoal = dist;
					opponent = OpponentTeam.Avatars[i];
				}
			}
		}
		
		Vector3 u = Vector3.zero;
		// The object casts compare references; the ball holder is skipped because the target is
		// already its position.
		if (opponent != null  && (object)opponent != (object)BallHolder) {
			//projection between player and the posts
			u = Vector3.Dot(opponent.Position - targetPosition, targetGoalDir.NormalizedSafe()) * targetGoalDir.NormalizedSafe();
		}
		
		// nDist is clamped between the opponent's projection along the line (capped at the
		// postDirMin length, floored at 0) and the postDirMax length, so with an opponent near
		// goal the keeper stands at least as far down the line as that projection.
		m_TargetPosition = targetPosition + (targetGoalDir.NormalizedSafe() * Mathf.Clamp(nDist, Mathf.Max(0.0f, Mathf.Min(u.magnitude, postDirMin.magnitude)), postDirMax.magnitude));
		
		//goal square bounds
		m_TargetPosition.x  = Mathf.Clamp(m_TargetPosition.x, Goal.MinZoneBounds.x, Goal.MaxZoneBounds.x);
		m_TargetPosition.z = Mathf.Clamp(m_TargetPosition.z, Goal.MinZoneBounds.z, Goal.MaxZoneBounds.z);
		
		//  dist from goal line advantages
		if (Team.IsLeftSide) {
			// Keep at least 0.4 units in front of the goal line.
			m_TargetPosition.x = Mathf.Max(m_TargetPosition.x, Goal.Position.x + 0.4f);
		} else {
			m_TargetPosition.x = Mathf.Min(m_TargetPosition.x, Goal.Position.x - 0.4f);
		}
		
		//keep within a circle around the goal, closer when the team has the ball
		if (TeamHasBall() == true) {
			
			//circle
			m_TargetPosition = Goal.Position + Vector3.ClampMagnitude(m_TargetPosition - Goal.Position, 2.0f);
		} else {
			
			m_TargetPosition = Goal.Position + Vector3.ClampMagnitude(m_TargetPosition - Goal.Position, 4.0f);
		}
	}
	
	void MoveToPosition()
	{	
		//update
		if (DoesUpdateScreen() == true) {
			// The spot computed each frame is committed only when the timer fires, so the keeper
			// moves in steps rather than every frame.
			m_CurrentTargetPosition = m_TargetPosition;
		}
		
		Brain.HomePosition = m_CurrentTargetPosition;
		Brain.SetInstantHomePosition();
		Brain.Replacment = true;
	}
	
	void UpdateLookDirection()
	{
		AvatarVehicle.LookEnabled = true;
		// Look steering is turned off while the committed spot is at least sqrt(20), about 4.5
		// units, away.
		if ((m_CurrentTargetPosition - Position).sqrMagnitude >= 20.0f) {
			AvatarVehicle.LookEnabled = false;
		}
		
		Vector3 lookPosition = Ball.Position;
		
		//bounds
		if (Team.IsLeftSide) {
			// Clamp the look point so it is never behind the keeper toward its own goal.
			lookPosition.x = Mathf.Max(Ball.Position.x, Position.x + float.Epsilon);
		} else {
			lookPosition.x = Mathf.Min(Ball.Position.x, Position.x - float.Epsilon);
		}
		
		// Measured from the committed spot rather than the current position.
		AvatarVehicle.LookDir = lookPosition - m_CurrentTargetPosition;
	}
	protected bool DoesUpdateScreen()
	{
		m_Timer += Time.deltaTime;
		
		if (IsBallOnOurSide() == true) {
			
			// The interval comes from brain constants, one while the ball is on our side and
			// another otherwise; m_Timer accumulates in both cases and resets only when it fires.
			if (m_Timer > Brain.GetConstant("KeepGoalUpdatetime")) {
				m_Timer = 0.0f;
				return true;		
			}
		} else {

			if (m_Timer > Brain.GetConstant("KeepGoalLazyUpdatetime")) {
				m_Timer = 0.0f;
				return true;		
			}
		}
		return false;
	}
}
}
