/*
 * Decides which avatar gets the ball in a foosball match and keeps the ball's possession changes
 * in step with the physics. The ball reports avatars entering or leaving its catch trigger, which
 * fills a set of would-be catchers. Named ball events from the notifier manager record why the
 * ball was released and drop or hand it over. Each ApplyRule call ages that recent-event history
 * and filters the catchers through several checks. It then gives the ball to the best-weighted
 * one. The history is used to stop the last shooter, passer or diving keeper from getting the ball
 * straight back.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using static MelvoNia.Constants.Game;
using JalbeVio;
using Foosball.Avatar;
using Foosball.Ai;
using Foosball.Ball;
using Foosball.Observation;
using Foosball.HumanPlayer;
using MelvoNia.Constants;
using Logger = JalbeVio.Logger;

namespace Foosball.Rules
{
	/// <summary>
	/// Acts as an observer of the ball's catch events and must be constructed with a DataTable
	/// whose Ball exists, since the constructor subscribes to it at once.
	/// </summary>
	public class CatchBallRule: Ruler, 
		Sports.Observation.IObjectObserver<CatchBallEvent>
	{
		// rule 0,1,2,3,4,5,6,7
		private readonly float[] c_RulesWeight					= {10.0f , 5.0f, 5.0f, 5.0f, 6.0f, 10, 0.0f, 8.0f};
		private const int		 c_RulesCount					= 6;
		
		/// <summary>
		/// Compared against squared speeds, so 36 means 6 m/s: a ball at 5 m/s gives 25 and counts
		/// as slow.
		/// </summary>
		private const float		c_BallSqrSpeedThreshold	= 36.0f;//6m/s
		/// <summary>
		/// Used both as a squared distance (0.25 allows about 0.5 m) and as a plain length when
		/// extending the catch segment in TryCatchBy.
		/// </summary>
		private const float		c_CatchDistanceThreshold	= 0.25f;
		private const float		c_BallVisibility			= -1.0f;
		/// <summary>
		/// Threshold on the cosine between the directions to the ball and to the holder; 0.80 is
		/// about 37 degrees, so only a holder within that cone counts as standing in line with the
		/// ball.
		/// </summary>
		private const float		c_BallBetweenAvatars		= 0.80f;//dot between avatars 

		/// <summary>
		/// Avatars currently inside the ball's catch trigger; filled and emptied by
		/// ProceedOwnerChange and scanned each ApplyRule.
		/// </summary>
		private HashSet<IAvatar>			m_WantTakeBallList;
		private IBall						m_Ball;
		private NotifierManager				m_NotifierManager;
		private ActionResultObservable		m_ActionResult;
		/// <summary>
		/// Recent ball events with the avatar involved; entries are removed in ApplyRule once
		/// IsTooOld reports them expired, and Teleported or Passed wipes it.
		/// </summary>
		private JalbeVio.Queue<BallState>	m_BallStack			= new JalbeVio.Queue<BallState>();
		
		public CatchBallRule(DataTable dataTable) : base(dataTable) 
		{
			m_Ball = dataTable.Ball;
			m_Ball.AddCatchBallObserver(this);
			
			m_WantTakeBallList = new HashSet<IAvatar>();
		}
		
		public void AddActionResultObserver(Sports.Observation.IObjectObserver<ActionResultEvent> actionResultObserver) 
		{
			// Depends on m_ActionResult, which Initialize creates, so observers can only be added
			// once Initialize has run.
			m_ActionResult.AddObserver(actionResultObserver);
		}
		
		protected override void DisplayDebugFunc()
		{
			if (DataTable.BallHolder != null)
			{
				GUILayout.Label("Catch Ball Rule - Want Take Ball List - BHolder: " +
					DataTable.BallHolder.Name +
					".T" + DataTable.BallHolder.Team.TeamIdentifier);
			}
			else
			{
				GUILayout.Label("Catch Ball Rule - Want Take Ball List");
			}
			
			// Lists every avatar that is inside the catch trigger this frame.
			foreach(IAvatar avatar in m_WantTakeBallList)
			{
				GUILayout.Label(avatar.Name + "_Team_" + avatar.Team.TeamIdentifier);
			}
			
			// Shows the event history in red, with the team and avatar name for entries that carry
			// one.
			if (m_BallStack.Count > 0)
			{
				GUI.color = Color.red;
				GUILayout.Label("Stack :");
				foreach(BallState state in m_BallStack.Values)
				{
					GUILayout.BeginHorizontal();
					GUILayout.Label(state.State.ToString());
					if (state.StateParam != null)
					{
						GUILayout.Label(state.StateParam.Team.TeamIdentifier.ToString()+"_"+ state.StateParam.Name);
					}
					GUILayout.EndHorizontal();
				}
				GUI.color = Color.white;
			}
			
		}
		public override void Initialize ()
		{
			// Registers the nine ball-event handlers with the shared notifier; Shutdown must
			// unregister the same set so no handler outlives the rule.
			base.Initialize();
			
			m_NotifierManager = Singleton<NotifierManager>.Instance;
			m_NotifierManager.RegisterDelegate(AbortPass	, EBallEvent.AbortPass);
			m_NotifierManager.RegisterDelegate(CatchFromTackle	, EBallEvent.CatchFromTackle);
			m_NotifierManager.RegisterDelegate(DropFromFall	, EBallEvent.DropFromFall);
			m_NotifierManager.RegisterDelegate(DropFromEvent, EBallEvent.DropFromEvent);
			m_NotifierManager.RegisterDelegate(DropFromPass	, EBallEvent.DropFromPass);
			m_NotifierManager.RegisterDelegate(DropFromShoot	, EBallEvent.DropFromShoot);
			m_NotifierManager.RegisterDelegate(DropFromStun	, EBallEvent.DropFromStun);
			m_NotifierManager.RegisterDelegate(DropFromVanish, EBallEvent.DropFromVanish);
			m_NotifierManager.RegisterDelegate(TeleportTo		, EBallEvent.TeleportTo);
					
			// The action-result observable is built here and every team subscribes to it, so
			// RetakeBall results from ResolveReadyCatchers reach the teams.
			m_ActionResult	= new ActionResultObservable();
			foreach(Foosball.Team.ITeam team in m_DataTable.Teams)
				AddActionResultObserver(team);
			
		}
		
		public override void Shutdown ()
		{
			base.Shutdown();
			// Mirrors each registration made in Initialize, pairing each handler with the same
			// event.
			m_NotifierManager.UnregisterDelegate(AbortPass	, EBallEvent.AbortPass);
			m_NotifierManager.UnregisterDelegate(CatchFromTackle	, EBallEvent.CatchFromTackle);
			m_NotifierManager.UnregisterDelegate(DropFromFall	, EBallEvent.DropFromFall);
			m_NotifierManager.UnregisterDelegate(DropFromEvent, EBallEvent.DropFromEvent);
			m_NotifierManager.UnregisterDelegate(DropFromPass	, EBallEvent.DropFromPass);
			m_NotifierManager.UnregisterDelegate(DropFromShoot	, EBallEvent.DropFromShoot);
			m_NotifierManager.UnregisterDelegate(DropFromStun	, EBallEvent.DropFromStun);
			m_NotifierManager.UnregisterDelegate(DropFromVanish, EBallEvent.DropFromVanish);
			m_NotifierManager.UnregisterDelegate(TeleportTo		, EBallEvent.TeleportTo);
		}
		
		public override void UpdateRule ()
		{
			// nothing to do
		}
		
		public override void ApplyRule ()
		{
			// A disabled rule neither ages the history nor hands out the ball.
			if(Enabled == false)
				return;
			
			// Only the entry Peek returns is aged per call, and IsTooOld counts one frame each
			// time it is asked. Expired entries are removed one after another until a fresh one is
			// found.
			while(m_BallStack.Count>0
					&& m_BallStack.Peek().IsTooOld() == true)
			{
				m_BallStack.Dequeue();
			}
			
			if (m_WantTakeBallList.Count > 0)
			{
				// Collects candidates that pass both the evaluation and the physical catch test;
				// ResolveReadyCatchers then picks one of them.
				List<IAvatar> choosenList = new List<IAvatar>(m_WantTakeBallList.Count);
				
				bool bRundIsOver = true;
				// dont apply rule if the holder is tackling
				if (this.DataTable.BallHolder != null)
				{
					// While the holder is tackling, or the holder's AI team is in a phase, nobody
					// may take the ball. The list is left intact, so it is tried again next call.
					bRundIsOver &= this.DataTable.BallHolder.IsTackling() == false;
					bRundIsOver &= this.DataTable.AiBallHolder.AiTeam.IsInPhase() == false;
				}
				
				if (bRundIsOver == true)
				{
					foreach (IAvatar avatarGoingToTakeTheBall in m_WantTakeBallList)
					{
						// An avatar that passes the evaluation is told to take the ball even if
						// TryCatchBy then rejects it, so its AI starts moving for the ball.
						bool ok = this.CatchingEvaluation(avatarGoingToTakeTheBall);
						if (ok == true)
						{
							AiAvatar ai = avatarGoingToTakeTheBall.AiBrain;
							ai.TakeBall();
							if(TryCatchBy(avatarGoingToTakeTheBall)==true)
							{
								choosenList.Add(avatarGoingToTakeTheBall);
							}
						}
					}
				}
				
				if (choosenList.Count > 0)
				{
					ResolveReadyCatchers(choosenList);
				}
				
			}
		}
		
		private void PushBallState(EBallState newState, IAvatar stateParam)
		{
			// With an empty history the current state counts as None.
			EBallState currentState = (m_BallStack.Count>0)? m_BallStack.Peek().State : EBallState.None;
			
			// A Missed event is kept only directly after a Passed one. It takes over the passer as
			// its avatar, so the passer stays barred from catching the missed pass.
			if (newState == EBallState.Missed)
			{
				if (currentState == EBallState.Passed)
				{
					stateParam = m_BallStack.Peek().StateParam;
				}
				else
				{
					return;
				}
			}
			
			// Special Rule for Bounced
			if (newState == EBallState.Bounced)
			{
				// A plain bounce after a shot, pass or miss is dropped so it does not push out the
				// entry that names who released the ball.
				if (currentState == EBallState.Passed
					|| currentState == EBallState.Shooted
					|| currentState == EBallState.Missed)
					return;
			}
			
			// Special Rule for Teleported
			if (newState == EBallState.Teleported
				|| newState == EBallState.Passed)
			{
				// A teleport or a new pass starts a fresh history, so older shooters or fallers
				// are no longer barred.
				m_BallStack.Clear();
			}
			
			m_BallStack.Enqueue(new BallState(newState, stateParam));
			if (DebugComponent_Rules.CatchBallRuleEventLog == true)
				Logger.Log(m_BallStack.Peek().State + " " + m_BallStack.Peek().StateParam.Name);
		}
		
		private void AbortPass(params object[] param)
		{
			// Aborting a pass records Missed with no avatar, and PushBallState then copies the
			// passer from a preceding Passed entry.
			PushBallState(EBallState.Missed, null);
		}
		
		private void CatchFromTackle(params object[] param)
		{
			// param[0] is the tackler; recording Tackled first makes it the avatar that
			// MakeCatchTheBall then receives.
			PushBallState(EBallState.Tackled, (IAvatar)param[0]);
			MakeCatchTheBall(m_BallStack.Peek().StateParam);
		}
		
		private void DropFromFall(params object[] param)
		{
			IAvatar avatar = param[0] as IAvatar;
			// A repeated fall by the same avatar that is already recorded is ignored rather than
			// stacked again.
			if(m_BallStack.Peek() != null
					&& m_BallStack.Peek().State == EBallState.Fallen
					&& m_BallStack.Peek().StateParam == avatar)
			{
				// do nothing, that's just init
				return;
			}
			PushBallState(EBallState.Fallen, avatar);
			// The ball is dropped only when the faller actually holds it; a fall without the ball
			// is still recorded.
			if (avatar == DataTable.BallHolder)
			{
				MakeDropTheBall(m_BallStack.Peek().StateParam);
			}
		}

		private void DropFromEvent(params object[] param)
		{
			PushBallState(EBallState.Out, (IAvatar)param[0]);
			// After a successful drop the ball must be simulated by physics again. If it is still
			// kinematic, it is detached from its parent and unfrozen, and that case is logged with
			// its parent and velocity.
			if(MakeDropTheBall(m_BallStack.Peek().StateParam) == true)
			{
				if (DataTable.Ball.RigidBody.isKinematic)
				{
					string strLog = "DropFromEvent: ball is kinematic - ";
					strLog += "hasParent: " + (DataTable.Ball.Transform.parent != null) + " - ";
					strLog += "Velocity: " + DataTable.Ball.Vehicle.Velocity + " - ";
					Logger.Log("Error",strLog);
					DataTable.Ball.Transform.parent = null;
					DataTable.Ball.RigidBody.isKinematic = false;
				}
				// Carries the ball's logical velocity over to the rigidbody so the drop keeps its
				// motion.
				DataTable.Ball.RigidBody.velocity =DataTable.Ball.Vehicle.Velocity;
			}
		}
		
		private void DropFromPass(params object[] param)
		{
			// Recording Passed also clears older history, then the passer releases the ball.
			PushBallState(EBallState.Passed, (IAvatar)param[0]);
			MakeDropTheBall(m_BallStack.Peek().StateParam);
		}
		
		private void DropFromShoot(params object[] param)
		{
			PushBallState(EBallState.Shooted, (IAvatar)param[0]);
			MakeDropTheBall(m_BallStack.Peek().StateParam);
		}
		
		private void DropFromStun(params object[] param)
		{
			PushBallState(EBallState.Stunned, (IAvatar)param[0]);
			MakeDropTheBall(m_BallStack.Peek().StateParam);
		}
		
		private void DropFromVanish(params object[] param)
		{
			PushBallState(EBallState.Vanished, (IAvatar)param[0]);
			MakeDropTheBall(m_BallStack.Peek().StateParam);
		}
		
		private void TeleportTo(params object[] param)
		{
			// param[0] is the target position as a Vector3 and param[1] the avatar that should end
			// up with the ball, which may be null.
			PushBallState(EBallState.Teleported, (IAvatar)param[1]);
			if(DataTable.BallHolder != null)
			{
				// The current holder releases the ball before it moves, so it is not teleported
				// while still held.
				MakeDropTheBall(DataTable.BallHolder);
			}
			DataTable.Ball.Teleport((Vector3)param[0]);
			if(m_BallStack.Peek().StateParam != null)
			{
				// If an avatar was named, it is given the ball at the new position through the
				// usual catch checks.
				MakeCatchTheBall(m_BallStack.Peek().StateParam);
			}
		}
		
		private void Bounced()
		{
			// Reached from the ball's Bounced catch event; PushBallState may ignore it after a
			// shot, pass or miss.
			PushBallState(EBallState.Bounced, null);
		}
		
		private void MakeBounceTheBall(IAvatar goalKeeper)
		{
			// Three unit directions are built from the keeper's catch point: to the ball, from the
			// own goal to the ball, and to the latest toucher.
			Vector3 ballDirection = (m_Ball.Position - goalKeeper.CatchPosition).NormalizedSafe();
			Vector3 goalDirection = (m_Ball.Position - goalKeeper.Team.OwnGoal.Position).NormalizedSafe();
			Vector3 toucherDirection = (DataTable.LatestBallToucher.Position - goalKeeper.CatchPosition).NormalizedSafe();

			// Force bounce angle to be directed towards the goal
			float forwardForce = Mathf.Abs(Vector3.Dot(ballDirection, goalKeeper.Forward));
			
			// Make reflection after goal keeper hit the ball
			bool closeHit = Mathf.Sign((goalKeeper.Transform.worldToLocalMatrix * toucherDirection).x)
							==
							Mathf.Sign((goalKeeper.Transform.worldToLocalMatrix * ballDirection).x);
			
			float goalDirectionWeight = 1.0f - forwardForce;
			
			Vector3 normal = goalKeeper.Forward;
			// Above 0.3 m the ball reflects off a plane facing away from the goal. Lower balls
			// reflect off the keeper's forward tilted up by 2π/7 rad (about 51°), with the weight
			// cut to three quarters.
			if (m_Ball.Position.y > 0.3f)
			{
				normal = goalDirection;
			}
			else
			{
				normal = Vector3.RotateTowards(normal, Vector3.up, 2.0f * Mathf.PI / 7.0f, 1.0f);
				goalDirectionWeight *= 0.75f;
			}
			if(closeHit == true)
			{
				goalDirectionWeight = Mathf.Clamp01(goalDirectionWeight * 2.0f);
			}
			
			// The reflected speed is scaled by 0.2 to 0.9 of the incoming speed. For example,
			// forwardForce 0.6 gives weight 0.4; a low ball cuts that to 0.3, a close hit doubles
			// it to 0.6, and the factor becomes 0.2 + 0.42 = 0.62.
			Vector3 reflectDirection = Vector3.Reflect(m_Ball.Velocity, normal) * (0.20f + goalDirectionWeight * 0.7f);
			
			// Apply bounce
			m_Ball.RigidBody.velocity = Vector3.ClampMagnitude(reflectDirection, 10.0f);
			
			// notify
			PushBallState(EBallState.BouncedByGoal, goalKeeper);
		}
		
		// Partially implemented. Will catch the ball only if the avatar isn't moving
		private void MakeCatchTheBall(IAvatar catcher)
		{
			// The current holder releases the ball first, unless the catcher already is the
			// holder, which makes this a no-op.
			if(DataTable.BallHolder != null)
			{
				if (catcher == DataTable.BallHolder)
				{
					if (DebugComponent_Rules.CatchBallRuleLog == true)
						Logger.LogYellow("BallHolder already has The ball");
					return; // holder already has the ball
				}
				MakeDropTheBall(DataTable.BallHolder);
			}
			
			// A falling, stunned or vanished catcher gets nothing; the previous holder has still
			// dropped the ball.
			if(catcher.IsFalling()
				|| catcher.IsStunned()
				|| catcher.IsVanished())
			{
				return;
			}
			
			// A diving keeper does not hold the ball but deflects it with MakeBounceTheBall. A
			// keeper already recorded as BouncedByGoal in the history gets no second deflection.
			if (catcher.IsGoalKeeper() && catcher.IsDiving())
			{
				// do not give the ball back to the diving avatar
				// or just do not give the ball back if the diving avatar has catched
				if(m_BallStack.Count > 0)
				{
					foreach(BallState state in m_BallStack.Values)
					{
						if(state.State == EBallState.BouncedByGoal
								&& state.StateParam == catcher)
						{
							return;
						}
					}
					
				}
				
				MakeBounceTheBall(catcher);
			}
			else
			{
				// do not give the ball back to the shooter
				if(m_BallStack.Count > 0)
				{
					// An avatar recorded in the history as having shot, passed, missed or fallen
					// with the ball is refused until that entry expires.
					foreach(BallState state in m_BallStack.Values)
					{
						if((state.State == EBallState.Shooted
							|| state.State == EBallState.Passed
							|| state.State == EBallState.Missed
							|| state.State == EBallState.Fallen)
							&& state.StateParam == catcher)
						{
							if (DebugComponent_Rules.CatchBallRuleLog == true)
								Logger.LogYellow("Error","MakeCatchTheBall Deny to "+catcher.Name
									+" from Team"+catcher.Team.TeamIdentifier
									+" because he "+state.State.ToString()+" the ball.");
							return;
						}
					}
				}
				
				catcher.CatchBall(m_Ball);
				// The catcher keeps AI control when no human player is bound to it, or when it was
				// receiving or intercepting a pass; otherwise the human takes over.
				catcher.AiBrain.Enable = m_DataTable.GetHumanPlayer(catcher) == null
						|| catcher.AiBrain.IsReceivingPass()
						|| catcher.AiBrain.IsInterceptingPass();
				
				if (catcher.AiBrain.Enable == false)
				{
					// When control goes to the human, any AI movement is cancelled with a zero
					// move.
					catcher.Move(Vector3.zero, EMoveType.Normal);
				}
			}
		}
		
		private bool MakeDropTheBall(IAvatar dropper)
		{
			// Returns whether a drop happened; DropFromEvent uses it to decide whether to fix up
			// the rigidbody.
			if(dropper == null)
			{
				Logger.LogYellow("Error","dropper not valid: " + m_DataTable.BallHolder);
				return false;
			}

			if ( dropper == m_DataTable.BallHolder
				||dropper.HasTheBall() == true)
			{
				// The ball is snapped to the dropper's catch point before release so it leaves
				// from the hands rather than from wherever the held ball drifted.
				m_Ball.Transform.position = dropper.CatchPosition; // reset position
				dropper.DropBall(m_Ball);
				return true;
			}
			else
			{
				Logger.LogYellowWithContext("Error","dropper does not have the ball: ", dropper.GameObject);
				if (m_DataTable.BallHolder != null)
				{
					Logger.LogYellow("Error","ballHolder: " + m_DataTable.BallHolder.GameObject);
				}
				else
				{
					Logger.LogYellow("Error","ballHolder: No One !");
				}
				return false;
			}
		}
		
		private void AddPossibleCatcher(IAvatar avatar)
		{
			// The holder is never added. An avatar that re-enters while already listed is recorded
			// as the latest ball toucher instead, which MakeBounceTheBall later reads.
			if (this.DataTable.BallHolder != avatar)
			{
				if (m_WantTakeBallList.Contains(avatar) == false)
				{
					m_WantTakeBallList.Add(avatar);
				}
				else
				{
					m_DataTable.LatestBallToucher = avatar;
				}
			}
		}
		
		private void RemovePossibleCatcher(IAvatar avatar)
		{
			// Only an avatar that was in the set is processed. Its AI abandons taking the ball,
			// and when a human player is bound and the AI can be switched off, full input returns
			// to that player.
			if (m_WantTakeBallList.Remove(avatar) == true)
			{
				AiAvatar aiAvatar = avatar.AiBrain;
				HumanPlayer.HumanPlayer player = m_DataTable.GetHumanPlayer (avatar) as HumanPlayer.HumanPlayer;
				if (aiAvatar.AbortTakeBall() == true && player != null && aiAvatar.TryDisable() == true)
				{
					player.RestrictToContext(HumanPlayer.HumanPlayer.EContext.AllInput);
					// Controller 2 is activated when the avatar holds the ball and controller 1
					// otherwise.
					if(avatar.HasTheBall())
					{
						player.ActivateController(2);
					}
					else
					{
						player.ActivateController(1);
					}
				}
			}
		}
		
		// Partially implemented. Doesn't check Blocking
		private bool IsAbleToCatchBall(IAvatar avatar)
		{
			// Fails fast on the avatar's own state: already holding, falling, tackling, stunned,
			// vanished or unable to catch.
			bool bResult = true;
			bResult &= avatar.HasTheBall() == false;
			bResult &= m_DataTable.BallHolder != avatar;
			bResult &= avatar.IsAbleToCatchBall() == true;
			bResult &= avatar.IsFalling() == false;
			bResult &= avatar.IsTackling() == false;
			bResult &= avatar.IsStunned() == false;
			bResult &= avatar.IsVanished() == false;
			
			if(bResult == false)
				return false;
			
			// can't catch ball that has been shooted/passed/missed
			if (m_BallStack.Count > 0)
			{
				// Anyone recorded in the history as having shot, passed, missed or deflected the
				// ball as keeper is refused here.
				foreach(BallState state in m_BallStack.Values)
				{
					if((state.State == EBallState.Shooted
						|| state.State == EBallState.Passed
						|| state.State == EBallState.Missed
						|| state.State == EBallState.BouncedByGoal) &&
						state.StateParam == avatar)
					{
						return false;
					}
				}
			}
			
			if (DebugComponent_Rules.CatchBallRuleLog == true)
				Logger.LogYellow("player is able to catch ball 0"+ avatar.Team.TeamIdentifier
				+" "+ avatar.Name);
			
			{
				// Distances and directions are taken flat on the ground plane by zeroing y.
				Vector3 avatarToBall = m_Ball.Position - avatar.Position;
				avatarToBall.y = 0.0f;
				float ballDistance = avatarToBall.magnitude;
				avatarToBall = avatarToBall.NormalizedSafe();
				float dotForward = Vector3.Dot(avatar.Forward, avatarToBall);
				
				// The facing test is passed at once by a pass receiver, an avatar already taking
				// the ball or one controlling it.
				bResult &= (dotForward >= -1.0f || avatar.AiBrain.IsReceivingPass()
				             || avatar.AiBrain.IsTakingBall() || avatar.IsControllingBall());

				if (DebugComponent_Rules.CatchBallRuleLog == true)
					Logger.LogYellow("player condition 2 "+ avatar.Team.TeamIdentifier
					+" "+ avatar.Name+" "+bResult);
				
				if (this.DataTable.BallHolder != null)
				{
					Vector3 avatarToBallHolder = this.DataTable.BallHolder.Position - avatar.Position;
					avatarToBallHolder.y = 0.0f;
					float ballHolderDistance = avatarToBallHolder.magnitude;
					
					avatarToBall = avatarToBall.NormalizedSafe();
					avatarToBallHolder = avatarToBallHolder.NormalizedSafe();
					float dotBH = Vector3.Dot(avatarToBall, avatarToBallHolder);
					
					// Refuses an avatar when the holder is nearer than the ball and lies within
					// the c_BallBetweenAvatars cone toward it, unless the avatar is receiving a
					// pass or controls the ball.
					bResult &= avatar.AiBrain.IsReceivingPass()
							|| ballDistance < ballHolderDistance
							|| dotBH < c_BallBetweenAvatars
							|| avatar.IsControllingBall();
					
					if (DebugComponent_Rules.CatchBallRuleLog == true)
						Logger.LogYellow("player condition 3 "+ avatar.Team.TeamIdentifier
						+" "+ avatar.Name+" "+bResult);
				}

				// Only a goalkeeper can catch a ball above his head
				bResult &= (m_Ball.Position.y <= avatar.Position.y + avatar.Height + m_Ball.Radius
					|| avatar.Post == EPost.Goalkeeper);

				if (DebugComponent_Rules.CatchBallRuleLog == true)
					Logger.LogYellow("player condition 4 "+ avatar.Team.TeamIdentifier
					+" "+ avatar.Name+" "+bResult);
			}
			
			return bResult;
		}
		
		// Partially implemented. Doesn't check occlusion on the ball.
		private bool CatchingEvaluation(IAvatar avatar)
		{
			// IsAbleToCatchBall is the first gate; this method then applies different rules
			// depending on who holds the ball.
			if(IsAbleToCatchBall(avatar) == false)
			{
				if (DebugComponent_Rules.CatchBallRuleLog == true)
					Logger.LogYellow("player not able to catch ball"+ avatar.Team.TeamIdentifier
					+" "+ avatar.Name);

				return false;
			}
			
			bool bResult = true;
			#region CHAINED_RULE 
			
			IAvatar holder = m_DataTable.BallHolder;
			if (holder == null)
			{
				// For a free ball, the avatar passes if it is at least as fast as the ball, or any
				// of the following ORed cases holds. For example, an avatar at 0.8 m/s with the
				// rigidbody at 5 m/s (25 < 36) passes through the last case.
				bResult &= m_Ball.Vehicle.Speed <= avatar.CurrentSpeed;

				bResult |= avatar.AiBrain.IsReceivingPass();
				bResult |= avatar.AiBrain.IsInterceptingPass();
				bResult |= avatar.AiBrain.IsTakingBall();
				bResult |= avatar.IsControllingBall ();
				bResult |= (avatar.CurrentSpeed <= 1.0f && m_Ball.RigidBody.velocity.sqrMagnitude < c_BallSqrSpeedThreshold);
				
				if (DebugComponent_Rules.CatchBallRuleLog == true)
					Logger.LogYellow("player condition 0 "+ avatar.Team.TeamIdentifier
					+" "+ avatar.Name+" "+bResult);
			}
			else if(holder.Team != avatar.Team)
			{
				// Steal from an opponent: the avatar must be within 0.5 m of the ball (squared
				// 0.25) and in the half-space in front of the holder.
				float dotHolderForward = Vector3.Dot(holder.Forward, (avatar.Position - holder.Position).NormalizedSafe());
				float sqrDistance = (avatar.Position - m_Ball.Position).sqrMagnitude;
				bResult &= (sqrDistance<=c_CatchDistanceThreshold);

				if (DebugComponent_Rules.CatchBallRuleLog == true)
					Logger.LogYellow("player condition 1 "+ avatar.Team.TeamIdentifier
					+" "+ avatar.Name+" "+bResult);

				bResult &= dotHolderForward >= 0.0f;

				if (DebugComponent_Rules.CatchBallRuleLog == true)
					Logger.LogYellow("player condition 1 "+ avatar.Team.TeamIdentifier
					+" "+ avatar.Name+" "+bResult);

				// A goalkeeper holder cannot be robbed, nor can a holder who is acting, whose team
				// AI is in a phase, or who is tackling or in a slide-tackle animation.
				bResult &= holder.Post != EPost.Goalkeeper;

				if (DebugComponent_Rules.CatchBallRuleLog == true)
					Logger.LogYellow("player condition 1 "+ avatar.Team.TeamIdentifier
					+" "+ avatar.Name+" "+bResult);

				bResult &= !holder.IsPerformingAction();

				if (DebugComponent_Rules.CatchBallRuleLog == true)
					Logger.LogYellow("player condition 1 "+ avatar.Team.TeamIdentifier
					+" "+ avatar.Name+" "+bResult);

				bResult &= holder.Team.AiBrain.IsInPhase() == false; // Player Action Holder
				if (DebugComponent_Rules.CatchBallRuleLog == true)
					Logger.LogYellow("player condition 1 "+ avatar.Team.TeamIdentifier
					+" "+ avatar.Name+" "+bResult);

				bResult &= holder.IsTackling() == false;
				// if the holder is tackling he don't want to catch the ball'
				bResult &= holder.IsPlayingAnimation("RunSlideTackle") == false;
				bResult &= holder.IsPlayingAnimation("RunSlideTackle_Woman") == false;
				
				// Take free ball
				if (holder.CurrentSpeed <= 1.0f)
				{
					bResult &= avatar.CurrentSpeed >= 1.0f;
				}
				
				if (DebugComponent_Rules.CatchBallRuleLog == true)
					Logger.LogYellow("player condition 1 "+ avatar.Team.TeamIdentifier
					+" "+ avatar.Name+" "+bResult);
			}
			else
			{
				// A teammate of the holder never takes the ball through this rule.
				bResult = false;
				if (DebugComponent_Rules.CatchBallRuleLog == true)
					Logger.LogYellow("player condition 2 "+ avatar.Team.TeamIdentifier
					+" "+ avatar.Name+" "+bResult);
			}
			
			#endregion
			
			return bResult;
		}
		
		// Partially implemented. Doesn't fully exploit the description of CatchingEvaluation.
		private float CatchingEvaluationWeight(IAvatar avatar)
		{
			// Higher scores win in ResolveReadyCatchers. Terms are added in order: free ball (+10,
			// or -10 when held), slowness of the ball against 36, avatar speed minus ball speed,
			// catch distance, ball heading against the avatar's facing, tackling, free-ball flag
			// and facing toward the ball.
			float result =0.0f;
			result += ((m_DataTable.BallHolder == null)?1.0f:-1.0f) * c_RulesWeight[0];
			// This term dominates at low ball speeds: a ball at 4 m/s adds (36 - 16) × 5 = 100,
			// while one at 8 m/s subtracts 140.
			result += (c_BallSqrSpeedThreshold - m_Ball.RigidBody.velocity.sqrMagnitude) * c_RulesWeight[1];
			result += (avatar.CurrentSpeed - m_Ball.RigidBody.velocity.magnitude) * c_RulesWeight[2];
			// Divided by its weight rather than multiplied, so a squared distance of 0.5 adds only
			// 0.1.
			result += (m_Ball.Position - avatar.CatchPosition).sqrMagnitude / c_RulesWeight[3];
			result += Vector3.Dot(m_Ball.RigidBody.velocity.NormalizedSafe(), avatar.Forward) * c_RulesWeight[4];
			result += (avatar.IsTackling()?1.0f:0.0f) * c_RulesWeight[5];
			// The weight at index 6 is 0, so this term adds nothing.
			result += (m_Ball.IsFree()?1.0f:0.0f) * c_RulesWeight[6];
			result += Vector3.Dot(avatar.Forward,(m_Ball.Position - avatar.Position).NoY().NormalizedSafe()) *c_RulesWeight[7];
			return result;
		}
		
		// Not implemented
		// Should Choose the avatar with the highest sum of weight if both avatar have same weight
		private IAvatar CatchingEvaluationBetween(IAvatar avatar1, IAvatar avatar2)
		{
			// Called by ResolveReadyCatchers on equal weights; returning the first argument keeps
			// the current best.
			return avatar1;
		}
		
		// Partially implemented. Doesn't give the ball to 2nd player when 1st player loses the ball.
		// Partially redundant with other Catch methods.
		private bool TryCatchBy(IAvatar avatar)
		{
			bool result = false;
			if(avatar.IsDiving() == true)
			{
				bool inSegment = false;
				float ratio = 0.0f;
				Vector3 projection = Vector3.zero;
				// Builds a segment from the avatar's position out to its catch point, extended by
				// up to 0.25 along the same direction. For example, a catch point 0.6 ahead
				// reaches to 0.85.
				Vector3 avatarPoint = avatar.CatchPosition - avatar.Position;
				avatarPoint += Vector3.ClampMagnitude(avatarPoint,c_CatchDistanceThreshold);
				avatarPoint += avatar.Position;
				
				// Get a smaller Sqr Distance if the avatarPoint is not between the segment
				float newSqrDistance = Matht.GetSqrDistance(avatar.Position,avatarPoint,
					m_Ball.Position, out inSegment, out ratio, out projection);
				
				// The ball must be within squared distance 0.25 of that segment and project inside
				// it.
				result |= newSqrDistance < c_CatchDistanceThreshold;
				result &= inSegment;
			}
			else
			{
				bool inSegment = false;
				float ratio = 0.0f;
				Vector3 projection = Vector3.zero;
				Vector3 avatarPoint = avatar.CatchPosition - avatar.Position;
				avatarPoint += Vector3.ClampMagnitude(avatarPoint,c_CatchDistanceThreshold);
				avatarPoint += avatar.Position;
				
				// Get a smaller Sqr Distance if the avatarPoint is not between the segment
				float newSqrDistance = Matht.GetSqrDistance(avatar.Position,avatarPoint,
					m_Ball.Position, out inSegment, out ratio, out projection);
				
				result |= newSqrDistance < c_CatchDistanceThreshold;
				result &= inSegment;
			}
			
			// A pass receiver catches regardless of distance, but blocking, stun or a team lock
			// still override.
			result |= avatar.AiBrain.IsReceivingPass();

			// player is in getting up phase
			result &= !avatar.IsBlocking();
			result &= !avatar.IsStunned();
			
			// Experimental - Locked Player
			result &= !avatar.AiBrain.LockedByTeam;
			
			if (DebugComponent_Rules.CatchBallRuleLog == true)
				Logger.LogYellow("player TryCatchBy "+ avatar.Team.TeamIdentifier
				+" "+ avatar.Name+" "+result);
			return result;
		}
		
		private void ResolveReadyCatchers(List<IAvatar> avatars)
		{
			IAvatar readyCatcher= null;
			// A single candidate takes the ball directly. Otherwise the highest
			// CatchingEvaluationWeight wins, scanning from the first entry, which follows the
			// HashSet's enumeration order.
			if (avatars.Count == 1)
			{
				readyCatcher = avatars[0];
			}
			else if(avatars.Count > 0)
			{
				IAvatar originalCatcher = avatars[0];
				float originalCatcherWeight = CatchingEvaluationWeight(avatars[0]);
				
				for(int i=1;i<avatars.Count ; ++i)
				{
					float newWeight = CatchingEvaluationWeight(avatars[i]);
					if(newWeight > originalCatcherWeight)
					{
						originalCatcher = avatars[i];
						originalCatcherWeight = newWeight;
					}
					else if(newWeight == originalCatcherWeight)
					{
						originalCatcher = CatchingEvaluationBetween(originalCatcher,avatars[i]);
					}
				}
				readyCatcher = originalCatcher;
			}
			
			// Every avatar but the winner misses any controlled pass it was waiting for.
			foreach(IAvatar avatarCatcher in m_DataTable.Avatars)
			{
				if (avatarCatcher != readyCatcher)
				{
					avatarCatcher.MissControlPass();
				}
			}
			
			if(m_DataTable.BallHolder != null)
			{
				// Taking the ball from the other team is reported to the teams as a successful
				// RetakeBall before the holder drops it.
				if(m_DataTable.BallHolder.Team != readyCatcher.Team)
				{
					m_ActionResult.Event.Action = EAction.RetakeBall;
					m_ActionResult.Event.Value = ActionResultEvent.EValue.Success;
					m_ActionResult.Event.Avatar= readyCatcher;
					m_ActionResult.NotifyObserversOnEvent();
				}
				
				MakeDropTheBall(m_DataTable.BallHolder);
			}

			MakeCatchTheBall(readyCatcher);
		}
		
		public void NotifyObserverAdded (Sports.Observation.IObjectObserver<CatchBallEvent> objectObserver,
										 Sports.Observation.AObservableObject<CatchBallEvent> observableObject)
		{
		}
		
		public void NotifyObserverRemoved (Sports.Observation.IObjectObserver<CatchBallEvent> objectObserver,
										   Sports.Observation.AObservableObject<CatchBallEvent> observableObject)
		{
		}
		
		public void NotifyEventRegisterNeeded (Sports.Observation.AObservableObject<CatchBallEvent> observableObject)
		{
			// Called by the ball's observable when this observer needs its event hooked;
			// ProceedOwnerChange then receives every catch event.
			observableObject.RegisterToEvent (this, ProceedOwnerChange);
		}
		
		public void NotifyEventUnregisterNeeded (Sports.Observation.AObservableObject<CatchBallEvent> observableObject)
		{
			observableObject.UnregisterFromEvent (this, ProceedOwnerChange);
		}
		
		private void ProceedOwnerChange (Sports.Observation.AObservableObject<CatchBallEvent> owner,
										 CatchBallEvent evt)
		{
			// Trigger entry and exit maintain the catcher set, and bounces go to the history;
			// other values are ignored.
			switch(evt.Value)
			{
				case CatchBallEvent.EValue.EnterInTrigger:
					AddPossibleCatcher(evt.Avatar);				
					break;
				
				case CatchBallEvent.EValue.ExitFromTrigger:
					RemovePossibleCatcher(evt.Avatar);
					
					break;

				case CatchBallEvent.EValue.Bounced:
					this.Bounced();
					break;
			}
		}
		
		/// <summary>
		/// Kinds of history entries; None stands for an empty history and is never enqueued by this
		/// class.
		/// </summary>
		private enum EBallState
		{
			Fallen,
			Out,
			Passed,
			Missed,
			Shooted,
			Stunned,
			Tackled,
			Teleported,
			Vanished,
			Bounced,
			BouncedByGoal,
			None
		}
		
		/// <summary>
		/// One history entry: an event kind, the avatar it concerns (possibly null) and an age that
		/// grows each time IsTooOld is called.
		/// </summary>
		private class BallState
		{
			private EBallState m_State = EBallState.None;
			private const float c_MaxStateDuration = 0.3f;
			private const int c_MaxStateFrame = 15;
			private int m_Frame;
			private float m_Duration;
			
			private IAvatar m_StateParam;

			public BallState(EBallState state, IAvatar stateParam)
			{
				m_State = state;
				m_StateParam = stateParam;
				m_Frame = 0;
				m_Duration = 0.0f;
			}
			
			/// <summary>
			/// Expires only when both limits are passed: more than 15 calls and more than 0.3 s of
			/// summed deltaTime. At 60 fps that takes about 19 calls; at 30 fps the 16-call limit
			/// decides, at about 0.53 s.
			/// </summary>
			public bool IsTooOld()
			{
				m_Frame++;
				m_Duration += Time.deltaTime;
				if(m_Frame > c_MaxStateFrame
					&& m_Duration > c_MaxStateDuration)
				{
					return true;
				}
				return false;
			}
			
			public EBallState State{ get{return m_State;}}
			public IAvatar StateParam{ get{return m_StateParam;}}
			
		}
	}
}
