/*
 * Goalkeeper behaviour while it holds the ball: it walks to a kick spot near its six-metre mark,
 * waits a short random delay, then passes to a chosen teammate or, with no teammate, moves away
 * from the nearest opponent and clears after a timeout. Update drives everything each frame:
 * RefreshTarget keeps the pass target current, CheckBlocking can force the kick phase when the
 * keeper is pushed back, and MoveToKickPosition may pass early on the way. Losing the ball at any
 * point hands control back to the brain's default state.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Steering;

namespace Foosball.Ai.GoalKeeper
{
internal class DispatchBall : GoalState
{
	/// <summary>
	/// Pass target from WhoToPass; null sends DecideWhatToDoWithBall down the flee-and-clear path
	/// instead of passing.
	/// </summary>
	AiAvatar m_Target;
	float m_TargetTime;
	Vector3 m_KickPosition;	
	float m_Delay;
	
	bool m_Blocked;
	bool m_Passed;
	/// <summary>
	/// Accumulates time spent with negative speed; once it passes 3 seconds, m_Blocked forces the
	/// kick phase regardless of distance.
	/// </summary>
	float m_BlockedTimer;
	float m_ClearTimeOut;
	
	public DispatchBall() 
	{
	}
	
	public override void Enter()
	{
		base.Enter();
		
		Brain.Containment = false;
		
		//my kick position
		if (Team.IsLeftSide) {
			m_KickPosition = Field.LeftGoal6m.position;
			// The kick spot is never behind the keeper: if it is already past the mark, it kicks
			// from its current x.
			m_KickPosition.x = Mathf.Max(m_KickPosition.x, Position.x);
		} else {
			m_KickPosition = Field.RightGoal6m.position;
			m_KickPosition.x = Mathf.Min(m_KickPosition.x, Position.x);
		}
		
		m_KickPosition = m_KickPosition.NoY();
		//delay before kicking the ball
		m_Delay = Random.Range(0.25f, 0.75f);
	}
	
	public override void Update()
	{	
		base.Update();
		
		if (IsBallHolder() == true) {
			RefreshTarget();
			
			// Squared distance to the kick spot, so the test below (< 1.0) means within one unit.
			Vector3 ballDir = m_KickPosition - Position;			
			float ballDist = ballDir.sqrMagnitude;
			
			//arrive to kick pos
			if (ballDist < 1.0f || m_Blocked == true) {
				
				Brain.ArrivalSteer.Disable();
				Brain.SeekSteer.Disable();
				
				m_Delay -= Time.deltaTime;
				//kick out ball with delay/choose if to pass or to clear
				if (m_Delay < 0.0f) {
					DecideWhatToDoWithBall();
				}
				
			//need to keep ball
			} else {
				
				if (CheckBlocking() == false) {
					
					if (m_Passed == false) {
						MoveToKickPosition();
					}
				}
			}
		} else {
			//no more ball holder, use default state
			Brain.DefaultState();
		}
	}
	
	void MoveToKickPosition()
	{
		//try to pass backwards
		if (m_Target != null) {
			
			//want to dispatch backward when getting in good space on the field
			if (Team.IsLeftSide) {
				// Early pass only once the keeper is more than 1.5 units out from its goal and
				// CanShareBallWith reports null for the target; m_Passed then stops further
				// walking.
				if (Position.x > Goal.Position.x + 1.5f && Brain.CanShareBallWith(m_Target.AvatarControlled) == null) {
					
					Brain.Passing(m_Target, false);
					
					Brain.ArrivalSteer.Disable();
					Brain.SeekSteer.Disable();
					
					m_Passed = true;
					return;
				}
			} else {
				
				if (Position.x < Goal.Position.x - 1.5f && Brain.CanShareBallWith(m_Target.AvatarControlled) == null) {
					
					Brain.Passing(m_Target, false);
					
					Brain.ArrivalSteer.Disable();
					Brain.SeekSteer.Disable();
					
					m_Passed = true;
					return;
				}
			}
		}
		
		if (GoToPosition(m_KickPosition, 1.0f) == true) {
			
			if (GoToPosition(m_KickPosition, 0.01f) == false) {

				if (AvatarVehicle.isAhead(m_KickPosition, 0.99f) == false) {
					Brain.JustTurnYourself();
				} else {
					
					AvatarControlled.Transform.LookAt(m_KickPosition, Vector3.up);
					ModulateSpeed((m_KickPosition - Position).magnitude, 0.5f);
				}
			}
		}
	}
	
	bool CheckBlocking()
	{
		//we are blocked by someone
		if (AvatarControlled.CurrentSpeed < 0.0f)  {
			
			m_BlockedTimer += Time.deltaTime;
			
			if (m_BlockedTimer > 3.0f) {
				m_Blocked = true;
				return true;		
			}
		}
		
		return false;
	}
	
	void DecideWhatToDoWithBall()
	{
		if (m_Target != null) {
			Singleton<NotifierManager>.Instance.ForceSendEvent(MelvoNia.Constants.Event.EEvent.BallInPlay);
			
			//pass
			Brain.Passing(m_Target, false);
			
		} else {
			
			//flee
			if ((Brain.ClosestEnnemy.Position - Position).sqrMagnitude < 3.0f * 3.0f) {
				// An opponent within 2 units along x is fled from a point at the keeper's own x,
				// so the escape runs sideways along z.
				if (Mathf.Abs(Brain.ClosestEnnemy.Position.x - Position.x) < 2.0f) {
					FleeFrom(new Vector3(Position.x, 0.0f, Brain.ClosestEnnemy.Position.z), 3.0f * 3.0f);
				} else {
					FleeFrom(Brain.ClosestEnnemy.Position, 3.0f * 3.0f);
				}
			} else {
				Brain.FleeSteer.Disable();
			}
			
			// Time without a target accumulates over frames; past 3 seconds the ball is cleared.
			m_ClearTimeOut += Time.deltaTime;
			//clear with a timeout if refuse to go			
			if (m_ClearTimeOut > 3.0f) {
				Brain.Clearing();
				return;
			}
		}
	}
	
	void RefreshTarget()
	{
		//keep same target every second
		if (m_Target == null) {
			m_Target = Brain.WhoToPass(AiAvatar.EPassType.Goal);
		} else {
			
			m_TargetTime += Time.deltaTime;
			// With a target already chosen, re-query at most once per second; a null target is
			// re-queried every frame.
			if (m_TargetTime > 1.0f) {
				
				m_Target = Brain.WhoToPass(AiAvatar.EPassType.Goal);
				m_TargetTime = 0.0f;
			}
		}
	}
}
}
