/*
 * Goalkeeper state that walks to a diving point and dives there, facing the ball throughout.
 * Without a pending action it recomputes the point with MustDiveOnBall each frame and dives once
 * in range; OnActionUpdated switches it to follow a shot or pass being prepared, updating the
 * point through the brain's anticipation, and drops back to the default state when that fails or
 * the action ends.
 */
using Foosball.Observation;
using UnityEngine;
using Sports.Observation;
using JalbeVio;

namespace Foosball.Ai.GoalKeeper
{
internal class PlaceForDive : GoalActionState, IRefreshableState
{
	bool m_IsAction = false;
	Vector3 m_DivingPoint = Vector3.zero;
	float m_DivingRange = 1.5f;
	
	public PlaceForDive(Vector3 divingPoint, bool isAction) 
	{
		m_DivingPoint = divingPoint;
		m_IsAction = isAction;
	}
	
	public override void Enter()
	{
		base.Enter();
		
		Brain.Containment = false;

		
		AvatarControlled.Vehicle.LookEnabled = true;
		
		// Squared arrival radius, passed as is to GoToPosition and square-rooted for the gizmo.
		m_DivingRange = Brain.GetConstant("SqrGoalKeeperDiveDist");
		
		//goal post protection
		if (Team.IsLeftSide) {
			m_DivingPoint.x = Mathf.Max(m_DivingPoint.x, Goal.Position.x + 0.4f);
		} else {
			m_DivingPoint.x = Mathf.Min(m_DivingPoint.x, Goal.Position.x - 0.4f);
		}
	}
	
	public override void OnDrawGizmos()
	{
		Vector3 upOffset = Vector3.up * 0.2f;
		
		//direction
		Gizmos.color = Color.green;
		GizmosTools.DrawArrow(Position + upOffset, m_DivingPoint + upOffset);
		
		//ball
		Gizmos.color = Color.red;
		GizmosTools.DrawArrow(Ball.Position + upOffset, m_DivingPoint + upOffset);
		
		//diving position
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(m_DivingPoint + upOffset, Mathf.Sqrt(m_DivingRange));
	}
	
	public override bool MakeAction()
	{
		if (ReflexPass()) {
			return false;
		}
		
		AvatarControlled.Vehicle.LookDir = (Ball.Position - m_DivingPoint).NormalizedSafe();
		AvatarControlled.Vehicle.LookEnabled = true;
		
		float tau = 0.0f;
		
		if (m_IsAction == false) {
			
			if (BallHolder != null) {
				Brain.DefaultState();
				return false;
			}
			
			//auto computing
			if (Brain.MustDiveOnBall(ref m_DivingPoint, ref tau) == false) {
				Brain.DefaultState();
				return false;
			} 
		}
		
		//am i right ?
		if (GoToPosition(m_DivingPoint.NoY(), m_DivingRange) == true) {
			
			//dive to this position
			if (m_IsAction == false) {
				// Only the auto-computed case dives here; in action mode the keeper only moves to
				// the point.
				Brain.Diving(m_DivingPoint, tau);
				return true;
			}
		}
		
		return false;
	}
	
	public override void Exit()
	{
		base.Exit();

		AvatarControlled.Vehicle.LookEnabled = false;
	}
	
	public void OnActionUpdated(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
	{
		if (evt.m_Action == AvatarActionEvent.EValue.PrepareShoot) {
			
			// Only a shot sets action mode; a prepared pass updates the point but leaves the mode
			// as it was.
			m_IsAction = true;
			
			if (Brain.AnticipateShoot(evt, ref m_DivingPoint) == false || evt.m_Time == AvatarActionEvent.ETime.End) {
				Brain.DefaultState();
			}
			
		} else if (evt.m_Action == AvatarActionEvent.EValue.PreparePass) {
			
			if (Brain.AnticipatePass(evt, ref m_DivingPoint) == false || evt.m_Time == AvatarActionEvent.ETime.End) {
				Brain.DefaultState();
			}
		}
	}
	
	public bool IsAction{
		set{
			m_IsAction = value;
		}
	}
}
}
