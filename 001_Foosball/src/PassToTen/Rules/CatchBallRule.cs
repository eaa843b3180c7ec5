/*
 * Decides which avatar takes the ball, and keeps a short history of recent ball events that gates
 * those catches. Avatars entering or leaving the ball's trigger arrive through ProceedOwnerChange
 * and are kept as candidates. Game notifications (pass, shot, stun, fall, teleport and others)
 * push history states and drop or hand over the ball. Each ApplyRule ages the history, filters
 * candidates with CatchingEvaluation and TryCatchBy, then ResolveReadyCatchers picks one by weight
 * and moves the ball with MakeDropTheBall and MakeCatchTheBall. Initialize must run before
 * ApplyRule, AddActionResultObserver or Shutdown, because it creates the notifier link and the
 * action-result observable.
 */
using System;
using PassToTen;
using PassToTen.Observation;
using Sports.Observation;
using System.Collections.Generic;
using JalbeVio;
using UnityEngine;

namespace PassToTen.Rules {

	public class CatchBallRule : Ruler, IObjectObserver<CatchBallEvent> {
		

		#region CONSTANTS
		private const int c_RulesCount				= 6;
		/// <summary>
		/// Compared against the ball's squared velocity, so 36 means a ball speed below 6.
		/// </summary>
		private const float c_BallSqrSpeedThreshold 	= 36.0f;
		/// <summary>
		/// Compared against a squared distance, so an opponent must be within 0.5 of the ball to
		/// steal it.
		/// </summary>
		private const float c_CatchDistanceThreshold 	= 0.25f;
		private const float c_BallVisibility			= -1.0f;
		/// <summary>
		/// Upper bound on the dot product between the avatar-to-ball and holder-to-avatar
		/// directions in IsAbleToCatchBall.
		/// </summary>
		private const float c_BallBetweenAvatars		= 0.8f;
		#endregion

		/// <summary>
		/// Kinds of recent ball events kept in the history; None is only reported when the history
		/// is empty.
		/// </summary>
		private enum EBallState {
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
		/// One history entry: an event kind, the avatar involved (may be null) and an age that
		/// grows each time IsTooOld is called.
		/// </summary>
		private class BallState {
			int m_Frame = 0;
			float m_Duration = 0.0f;
			const float c_MaxStateDuration = 0.3f;
			const int c_MaxStateFrame = 15;

			EBallState m_State = EBallState.None;
			public EBallState State { get { return m_State; } }

			PassToTen.Avatar.IAvatar m_StateParam;
			public PassToTen.Avatar.IAvatar StateParam { get { return m_StateParam; } }

			public BallState(EBallState state, PassToTen.Avatar.IAvatar stateParam) {
				m_State = state;
				m_StateParam = stateParam;
				m_Frame = 0;
				m_Duration = 0.0f;
			}

			/// <summary>
			/// Each call advances the age by one frame and Time.deltaTime, so calling it is not
			/// side-effect free. The entry expires only when both limits are passed: at 30 fps, 16
			/// calls give 0.53 s; at 60 fps, 19 calls are needed before the time passes 0.3 s.
			/// </summary>
			public bool IsTooOld() {
				m_Frame++;
				m_Duration += Time.deltaTime;

				if(m_Frame > c_MaxStateFrame && m_Duration > c_MaxStateDuration) {
					return true;
				}
				return false;
			}
		}

		#region m_
		/// <summary>
		/// Avatars currently inside the ball's trigger, filled and emptied by ProceedOwnerChange;
		/// being in it makes an avatar a catch candidate each ApplyRule.
		/// </summary>
		private HashSet<PassToTen.Avatar.IAvatar> m_WantTakeBallList;
        /// <summary>
        /// Eight weights used by index 0 to 7 in CatchingEvaluationWeight; index 3 is a divisor,
        /// and index 6 is zero, so the free-ball term adds nothing.
        /// </summary>
        private readonly float[] c_RulesWeight = new float[] { 10f, 5f, 5f, 5f, 6f, 10f, 0f, 8f };
        private PassToTen.Ball.IBall m_Ball;
		private JalbeVio.NotifierManager m_NotifierManager;
		/// <summary>
		/// History of recent ball events. Entries leave it through expiry in ApplyRule or through
		/// Clear in PushBallState.
		/// </summary>
		private JalbeVio.Queue<BallState> m_BallStack = new JalbeVio.Queue<BallState>();
		private PassToTen.Observation.ActionResultObservable m_ActionResult;
		#endregion

		/// <summary>
		/// Registers itself as catch observer on the ball, so trigger enter, exit and bounce events
		/// reach ProceedOwnerChange.
		/// </summary>
		public CatchBallRule (DataTable dataTable) : base(dataTable) {
			m_Ball = dataTable.Ball;
			m_Ball.AddCatchBallObserver(this);
			m_WantTakeBallList = new HashSet<PassToTen.Avatar.IAvatar>();
		}

		/// <summary>
		/// Relies on m_ActionResult, which Initialize creates.
		/// </summary>
		public void AddActionResultObserver(Sports.Observation.IObjectObserver<PassToTen.Observation.ActionResultEvent> actionResultObserver)
		{
			m_ActionResult.AddObserver(actionResultObserver);
		}

		#region Ruler
		/// <summary>
		/// Draws the holder, the candidate set and, in red, the ball history; the colour is reset
		/// to white so later GUI is not tinted.
		/// </summary>
		protected override void DisplayDebugFunc() {
			if(DataTable.BallHolder != null) {
				GUILayout.Label("Catch Ball Rule - Want Take Ball List - BHolder: " + DataTable.BallHolder.Name + ".T" + DataTable.BallHolder.Team.TeamIdentifier, new GUILayoutOption[0]);				
			}
			else {
                GUILayout.Label("Catch Ball Rule - Want Take Ball List", new GUILayoutOption[0]);
			}
			foreach(PassToTen.Avatar.IAvatar avatar in m_WantTakeBallList) {
                GUILayout.Label(avatar.Name + "_Team_" + avatar.Team.TeamIdentifier, new GUILayoutOption[0]);
			}

			if(m_BallStack.Count > 0) {
				GUI.color = Color.red;
				GUILayout.Label("Stack :", new GUILayoutOption[0]);
				foreach(BallState ballState in m_BallStack.Values) {
					GUILayout.BeginHorizontal( new GUILayoutOption[0]);
					GUILayout.Label(ballState.State.ToString(), new GUILayoutOption[0]);
					if(ballState.StateParam != null)
					{
						GUILayout.Label(ballState.StateParam.Team.TeamIdentifier.ToString() + "_" + ballState.StateParam.Name, new GUILayoutOption[0]);
					}
                    GUILayout.EndHorizontal();
				}
				GUI.color = Color.white;
			}
		}

		/// <summary>
		/// Subscribes one handler per ball event, then creates the action-result observable and
		/// subscribes every team, so teams learn of ball retakes.
		/// </summary>
		public override void Initialize() {
			base.Initialize();
			m_NotifierManager = JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance;
			m_NotifierManager.RegisterDelegate(AbortPass		, MelvoNia.Constants.Game.EBallEvent.AbortPass);
			m_NotifierManager.RegisterDelegate(CatchFromTackle  , MelvoNia.Constants.Game.EBallEvent.CatchFromTackle);
			m_NotifierManager.RegisterDelegate(DropFromFall		, MelvoNia.Constants.Game.EBallEvent.DropFromFall);
			m_NotifierManager.RegisterDelegate(DropFromEvent	, MelvoNia.Constants.Game.EBallEvent.DropFromEvent);
			m_NotifierManager.RegisterDelegate(DropFromPass		, MelvoNia.Constants.Game.EBallEvent.DropFromPass);
			m_NotifierManager.RegisterDelegate(DropFromShoot	, MelvoNia.Constants.Game.EBallEvent.DropFromShoot);
			m_NotifierManager.RegisterDelegate(DropFromStun		, MelvoNia.Constants.Game.EBallEvent.DropFromStun);
			m_NotifierManager.RegisterDelegate(DropFromVanish	, MelvoNia.Constants.Game.EBallEvent.DropFromVanish);
			m_NotifierManager.RegisterDelegate(TeleportTo		, MelvoNia.Constants.Game.EBallEvent.TeleportTo);

			m_ActionResult = new Observation.ActionResultObservable();

			foreach(Team.ITeam team in m_DataTable.Teams)
			{
				AddActionResultObserver(team);
			}


		}

		/// <summary>
		/// Must unregister exactly the nine delegates registered in Initialize, or the notifier
		/// keeps calling into a shut-down rule.
		/// </summary>
		public override void Shutdown() {
			base.Shutdown();
			m_NotifierManager.UnregisterDelegate(AbortPass			, MelvoNia.Constants.Game.EBallEvent.AbortPass);
			m_NotifierManager.UnregisterDelegate(CatchFromTackle	, MelvoNia.Constants.Game.EBallEvent.CatchFromTackle);
			m_NotifierManager.UnregisterDelegate(DropFromFall		, MelvoNia.Constants.Game.EBallEvent.DropFromFall);
			m_NotifierManager.UnregisterDelegate(DropFromEvent		, MelvoNia.Constants.Game.EBallEvent.DropFromEvent);
			m_NotifierManager.UnregisterDelegate(DropFromPass		, MelvoNia.Constants.Game.EBallEvent.DropFromPass);
			m_NotifierManager.UnregisterDelegate(DropFromShoot		, MelvoNia.Constants.Game.EBallEvent.DropFromShoot);
			m_NotifierManager.UnregisterDelegate(DropFromStun		, MelvoNia.Constants.Game.EBallEvent.DropFromStun);
			m_NotifierManager.UnregisterDelegate(DropFromVanish		, MelvoNia.Constants.Game.EBallEvent.DropFromVanish);
			m_NotifierManager.UnregisterDelegate(TeleportTo			, MelvoNia.Constants.Game.EBallEvent.TeleportTo);
		}
		public override void UpdateRule() { }

		/// <summary>
		/// Per-tick work: expire old history, then judge every candidate, then hand the ball to at
		/// most one of them.
		/// </summary>
		public override void ApplyRule() {
			if(Enabled == false) {
				return;
			}

			// Only the entry Peek returns is aged; the loop stops at the first entry that is not
			// yet too old, so entries behind it age only once they reach the front.
			while(m_BallStack.Count > 0 && m_BallStack.Peek().IsTooOld()) {
				m_BallStack.Dequeue();
			}

			if(m_WantTakeBallList.Count > 0) {
				List<PassToTen.Avatar.IAvatar> catchers = new List<PassToTen.Avatar.IAvatar>(m_WantTakeBallList.Count);


				// No one may take the ball while the holder is tackling or the holder's AI team is
				// in a phase.
				bool canStillTakeBall = true;
				if(m_DataTable.BallHolder != null)
				{
					canStillTakeBall &= !m_DataTable.BallHolder.IsTackling();
					canStillTakeBall &= !m_DataTable.AiBallHolder.AiTeam.IsInPhase();
				}
				if(canStillTakeBall)
				{
					// HashSet enumeration order is not defined, and ResolveReadyCatchers keeps the
					// earlier avatar on a weight tie, so the winner of a tie depends on this
					// order.
					foreach(PassToTen.Avatar.IAvatar avatar in m_WantTakeBallList)
					{
						bool wantCatchTheBall = CatchingEvaluation(avatar);
                        if (wantCatchTheBall)
						{
                            //Activate ai avatar to take ball
							PassToTen.Ai.AiAvatar avatarAi = avatar.AiBrain;
							// TakeBall is triggered for every candidate that passes the
							// evaluation, even when TryCatchBy then rejects it this tick.
							avatarAi.TakeBall();

							if(TryCatchBy (avatar)){
                                catchers.Add(avatar);
							}
						}
					}
				}
				
				if(catchers.Count > 0) {
					ResolveReadyCatchers(catchers);
				}
			}
		}

		/// <summary>
		/// Filters and records a ball event. Missed is kept only directly after Passed and then
		/// takes the passer as its avatar. Bounced is ignored after Passed, Shooted or Missed.
		/// Passed and Teleported first clear the history, so afterwards the new entry is the only
		/// one.
		/// </summary>
		private void PushBallState(EBallState newState, PassToTen.Avatar.IAvatar stateParam) {
			// The state Peek returns, or None when the history is empty.
			EBallState currentState = m_BallStack.Count > 0 ? m_BallStack.Peek().State : EBallState.None;
			if(newState == EBallState.Missed) {
				if(currentState == EBallState.Passed) {
					stateParam = m_BallStack.Peek().StateParam;
				}
				else {
					return;
				}
			}

			if(newState == EBallState.Bounced) {
				if(	currentState == EBallState.Passed 	||
					currentState == EBallState.Shooted 	||
					currentState == EBallState.Missed) {
						return;
				}

			}


			if(newState == EBallState.Teleported || newState == EBallState.Passed) {
				m_BallStack.Clear();
			}

			m_BallStack.Enqueue(new BallState(newState, stateParam));
			if(DebugComponent_Rules.CatchBallRuleEventLog){
				if(m_BallStack.Peek().StateParam != null)
				{
					Logger.Log(m_BallStack.Peek().State + " " + m_BallStack.Peek().StateParam.Name);
				}
				else {
					Logger.Log(m_BallStack.Peek().State);
				}

			}

		}

		/// <summary>
		/// Pushes Missed with no avatar; PushBallState either replaces it with the passer of a
		/// current Passed entry or discards it.
		/// </summary>
		private void AbortPass(params object[] param) {
			PushBallState(EBallState.Missed, null);
		}

		/// <summary>
		/// Records the tackle, then gives the ball straight to the tackler in param[0] without the
		/// candidate checks.
		/// </summary>
		private void CatchFromTackle(params object[] param) {
			PushBallState(EBallState.Tackled, (PassToTen.Avatar.IAvatar)param[0]);
			
			MakeCatchTheBall((PassToTen.Avatar.IAvatar)param[0]);
		}

		/// <summary>
		/// A second Fall for the same avatar, when the entry Peek returns is already that fall, is
		/// skipped so the history is not filled with repeats.
		/// </summary>
		private void DropFromFall(params object[] param) {
			PassToTen.Avatar.IAvatar avatar = param[0] as PassToTen.Avatar.IAvatar;
			if(m_BallStack.Peek() != null && m_BallStack.Peek().State == EBallState.Fallen && m_BallStack.Peek().StateParam == avatar)
			{
				return;
			}
			PushBallState(EBallState.Fallen, avatar);
			// A falling avatar loses the ball only if it is the current holder.
			if(avatar == this.DataTable.BallHolder)
			{
				MakeDropTheBall(avatar);
			}
		}

		private void DropFromEvent(params object[] param) {
			PushBallState(EBallState.Out, (PassToTen.Avatar.IAvatar)param[0]);

			// The rigidbody is made non-kinematic and unparented if needed, then given the vehicle
			// velocity, so the dropped ball keeps its motion under physics.
			if(MakeDropTheBall((PassToTen.Avatar.IAvatar)param[0])) {
				if(this.DataTable.Ball.RigidBody.isKinematic) {
					string log = "DropFromEvent: ball is kinematic - ";
					log += "hasParent: " + (this.DataTable.Ball.Transform.parent != null) + " - " ;
					log += "Velocity: " + this.DataTable.Ball.Vehicle.Velocity + " - " ;
					Logger.Log("Error", log);
					this.DataTable.Ball.Transform.parent = null;
					
					this.DataTable.Ball.RigidBody.isKinematic = false;
				}
				this.DataTable.Ball.RigidBody.velocity = this.DataTable.Ball.Vehicle.Velocity;
				
			}
		}

		/// <summary>
		/// Passed clears the history, so Peek returns the entry just pushed and its avatar is the
		/// passer.
		/// </summary>
		private void DropFromPass(params object[] param) {
			PushBallState(EBallState.Passed, (PassToTen.Avatar.IAvatar)param[0]);
			MakeDropTheBall(m_BallStack.Peek().StateParam);
		}

		private void DropFromShoot(params object[] param) {
			PushBallState(EBallState.Shooted, (PassToTen.Avatar.IAvatar)param[0]);
			MakeDropTheBall((PassToTen.Avatar.IAvatar)param[0]);
		}

		private void DropFromStun(params object[] param) {
			PushBallState(EBallState.Stunned, (PassToTen.Avatar.IAvatar)param[0]);
			MakeDropTheBall((PassToTen.Avatar.IAvatar)param[0]);
		}

		private void DropFromVanish(params object[] param) {
			PushBallState(EBallState.Vanished, (PassToTen.Avatar.IAvatar)param[0]);
			MakeDropTheBall((PassToTen.Avatar.IAvatar)param[0]);
		}

		/// <summary>
		/// param[0] is the target position and param[1] the avatar to receive the ball, which may
		/// be null. Any holder drops first, then the ball moves, then the receiver named in the
		/// only history entry catches it.
		/// </summary>
		private void TeleportTo(params object[] param) {
			PushBallState(EBallState.Teleported, (PassToTen.Avatar.IAvatar)param[1]);
			if(m_DataTable.BallHolder != null)
			{
				MakeDropTheBall(m_DataTable.BallHolder);
			}
			m_DataTable.Ball.Teleport((Vector3)param[0]);
			if(m_BallStack.Peek().StateParam != null) {
				MakeCatchTheBall(m_BallStack.Peek().StateParam);
			}

			
		}

		private void Bounced()
		{
			PushBallState(EBallState.Bounced, null);
		}

        /// <summary>
        /// Gives the ball to catcher. The current holder is dropped first. The catch is refused for
        /// an avatar that is falling, stunned or vanished, or that appears in the history as having
        /// shot, passed or missed the ball.
        /// </summary>
        private void MakeCatchTheBall(PassToTen.Avatar.IAvatar catcher) {
            if (m_DataTable.BallHolder != null) {
                if (catcher == m_DataTable.BallHolder) {
					if(DebugComponent_Rules.CatchBallRuleLog)
						JalbeVio.Logger.LogYellow("BallHolder already has The ball");
					return;
				}
				this.MakeDropTheBall(m_DataTable.BallHolder);
            }

			if(catcher.IsFalling() || catcher.IsStunned() || catcher.IsVanished()) {
				return;
			}

			if(m_BallStack.Count > 0)
			{
				foreach(BallState state in m_BallStack.Values)
				{
					if(state.State == EBallState.Shooted || state.State == EBallState.Passed || state.State == EBallState.Missed)
					{
						if(state.StateParam == catcher)
						{
							if(DebugComponent_Rules.CatchBallRuleLog)
								Logger.LogYellow("Error", "MakeCatchTheBall Deny to " + catcher.Name + " from Team" + catcher.Team.TeamIdentifier + " because he " + state.State.ToString() + " the ball.");
							return;
						}
					}
				}
			}

			catcher.CatchBall(m_Ball);
            // AI stays in control for avatars with no human player, or while their AI is receiving
            // or intercepting a pass; otherwise the human gets the avatar.
            catcher.AiBrain.Enable = m_DataTable.GetHumanPlayer(catcher) == null || catcher.AiBrain.IsReceivingPass() || catcher.AiBrain.IsInterceptingPass();

			if(catcher.AiBrain.Enable == false)
			{
				// With AI disabled the avatar is stopped, so the human's control begins from rest.
				catcher.Move(Vector3.zero, MelvoNia.Constants.Game.EMoveType.Normal);
			}
        }

		/// <summary>
		/// Returns true only when the ball was actually dropped; DropFromEvent relies on this. The
		/// ball is moved to the dropper's catch position before DropBall.
		/// </summary>
		private bool MakeDropTheBall(PassToTen.Avatar.IAvatar dropper) {
			if(dropper == null)
			{
				Logger.LogYellow("Error", "dropper not valid: " + m_DataTable.BallHolder);
				return false;
			}
			if(dropper == m_DataTable.BallHolder || dropper.HasTheBall()) {
                m_Ball.Transform.position = dropper.CatchPosition;
                dropper.DropBall(m_Ball);
				return true;
			}
			else {
				JalbeVio.Logger.LogYellowWithContext("Error", "dropper does not have the ball: ", dropper.GameObject);
				if(m_DataTable.BallHolder != null)
				{
					Logger.LogYellow("Error", "ballHolder: " + m_DataTable.BallHolder.GameObject);
				}
				else {
					Logger.LogYellow("Error", "ballHolder: No One !");
				}
				return false;
			}
		}

		/// <summary>
		/// The current holder never becomes a candidate. An avatar that re-enters while already
		/// listed is recorded as the latest ball toucher instead.
		/// </summary>
		private void AddPossibleCatcher(PassToTen.Avatar.IAvatar avatar) {
			if(this.DataTable.BallHolder != avatar)
			{
				if(m_WantTakeBallList.Contains(avatar) == false) {
					m_WantTakeBallList.Add(avatar);
				}
				else
				{
					m_DataTable.LatestBallToucher = avatar;
				}
			}
		}

		/// <summary>
		/// Only avatars actually listed are processed. AbortTakeBall runs for each of them; the
		/// human-control restore needs a human player and a successful TryDisable, checked in that
		/// order by short-circuit.
		/// </summary>
		private void RemovePossibleCatcher(PassToTen.Avatar.IAvatar avatar) {
			if(m_WantTakeBallList.Remove(avatar)) {
				PassToTen.Ai.AiAvatar avatarAi = avatar.AiBrain;
				HumanPlayer.HumanPlayer avatarHumanPlayer = this.DataTable.GetHumanPlayer(avatar) as HumanPlayer.HumanPlayer;
				if(avatarAi.AbortTakeBall() && avatarHumanPlayer != null && avatarAi.TryDisable())
				{
					// Input is reopened, and the offensive controller is chosen if the avatar
					// ended up with the ball, the defensive one otherwise.
					avatarHumanPlayer.RestrictToContext(HumanPlayer.HumanPlayer.EContext.AllInput);
					if(avatar.HasTheBall()) {
						avatarHumanPlayer.ActivateController((int)MelvoNia.Constants.Game.EPlayerController.Offensive);
					}
					else {
						avatarHumanPlayer.ActivateController((int)MelvoNia.Constants.Game.EPlayerController.Defensive);
					}
				}
			}
		}

		/// <summary>
		/// Hard eligibility test: the avatar must be free to act, must not be the shooter, passer
		/// or misser recorded in the history, must roughly see the ball, must not have the holder's
		/// body behind the ball and must reach the ball's height.
		/// </summary>
		private bool IsAbleToCatchBall(PassToTen.Avatar.IAvatar avatar) {
			bool condition = true;

			condition &= !avatar.HasTheBall();
			condition &= this.DataTable.BallHolder != avatar;
			condition &= avatar.IsAbleToCatchBall();
			condition &= !avatar.IsFalling();
			condition &= !avatar.IsTackling();
			condition &= !avatar.IsStunned();
			condition &= !avatar.IsVanished();
			
			if(!condition) {
				return false;
			}

			if(m_BallStack.Count > 0) {
				foreach(BallState ballState in m_BallStack.Values)
				{
					if(ballState.State == EBallState.Shooted || ballState.State == EBallState.Passed || ballState.State == EBallState.Missed || ballState.State == EBallState.BouncedByGoal)
					{
						if(ballState.StateParam == avatar)
						{
							return false;
						}
					}
				}
			}

			if(DebugComponent_Rules.CatchBallRuleLog)
				JalbeVio.Logger.LogYellow("player is able to catch ball 0" + avatar.Team.TeamIdentifier + " " + avatar.Name);
			// Horizontal vector only; y is zeroed so height does not affect distance or facing.
			Vector3 avatarToBall = m_Ball.Position - avatar.Position;
			avatarToBall.y = 0.0f;
			float avatarToBallDistance = avatarToBall.magnitude;
			avatarToBall = avatarToBall.NormalizedSafe();
			float avatarAngleOnBall = Vector3.Dot(avatar.Forward, avatarToBall);

			condition &= avatarAngleOnBall >= c_BallVisibility || avatar.AiBrain.IsReceivingPass() || avatar.AiBrain.IsTakingBall() || avatar.IsControllingBall();
			if(DebugComponent_Rules.CatchBallRuleLog)
				JalbeVio.Logger.LogYellow("player condition 2 " + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + condition);
			if(this.DataTable.BallHolder != null) {
				Vector3 ballHolderToAvatar = this.DataTable.BallHolder.Position - avatar.Position;
				ballHolderToAvatar.y = 0.0f;
				float ballHolderDistance = ballHolderToAvatar.magnitude;
				avatarToBall = avatarToBall.NormalizedSafe();
				ballHolderToAvatar = ballHolderToAvatar.NormalizedSafe();
				float ballBetweenAvatars = Vector3.Dot(avatarToBall, ballHolderToAvatar);
				// With a holder, the avatar qualifies if receiving a pass, controlling the ball,
				// nearer the ball than to the holder, or if the ball is not lined up with the
				// holder (dot below 0.8).
				condition &= avatar.AiBrain.IsReceivingPass() || (avatarToBallDistance < ballHolderDistance || ballBetweenAvatars < c_BallBetweenAvatars || avatar.IsControllingBall());
				
				if(DebugComponent_Rules.CatchBallRuleLog)
					JalbeVio.Logger.LogYellow("player condition 3 " + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + condition);
			}

			// Height reach: with avatar y 0, height 1.8 and ball radius 0.1, the ball's y may be
			// up to 1.9. Goalkeepers skip this limit.
			condition &= m_Ball.Position.y <= avatar.Position.y + avatar.Height + m_Ball.Radius || avatar.Post == MelvoNia.Constants.Game.EPost.Goalkeeper;

			if(DebugComponent_Rules.CatchBallRuleLog)
				JalbeVio.Logger.LogYellow("player condition 4 " + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + condition);
			return condition;
		}
		
		/// <summary>
		/// Decides whether an eligible avatar wants the ball, with separate rules for a loose ball,
		/// an opponent holder and a teammate holder.
		/// </summary>
		private bool CatchingEvaluation(PassToTen.Avatar.IAvatar avatar) {
			if(!IsAbleToCatchBall(avatar)) {
				if(DebugComponent_Rules.CatchBallRuleLog)
					JalbeVio.Logger.LogYellow("player not able to catch ball" + avatar.Team.TeamIdentifier + " " + avatar.Name);
				return false;
			}

			bool condition = true;

			PassToTen.Avatar.IAvatar ballHolder = m_DataTable.BallHolder;
			if(ballHolder == null) {
				// Loose ball: the base test is the ball being no faster than the avatar; each
				// later flag can turn the result true.
				condition &= m_Ball.Vehicle.Speed <= avatar.CurrentSpeed;
				condition |= avatar.AiBrain.IsReceivingPass();
				condition |= avatar.AiBrain.IsInterceptingPass();
				condition |= avatar.AiBrain.IsTakingBall();
				condition |= avatar.IsControllingBall();
                // Example: an avatar at speed 0.5 and a ball with squared velocity 25 (speed 5)
                // qualifies, since 0.5 <= 1 and 25 < 36.
                condition |= (avatar.CurrentSpeed <= 1.0f && m_Ball.RigidBody.velocity.sqrMagnitude < c_BallSqrSpeedThreshold);
				if(DebugComponent_Rules.CatchBallRuleLog)
					JalbeVio.Logger.LogYellow("player condition 0 " + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + condition);

            }
            else if(ballHolder.Team != avatar.Team) {
				float avatarAngleOnHolder = Vector3.Dot(ballHolder.Forward, (avatar.Position - ballHolder.Position).NormalizedSafe());
				float avatarBallSqrDistance = (avatar.Position - m_Ball.Position).sqrMagnitude;
				// Steal from an opponent: squared distance at most 0.25, i.e. distance at most
				// 0.5.
				condition &= avatarBallSqrDistance <= c_CatchDistanceThreshold;

				if(DebugComponent_Rules.CatchBallRuleLog)
					JalbeVio.Logger.LogYellow("player condition 1 " + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + condition);
				// The avatar must be in front of the holder or level with it, with a dot of the
				// holder's forward with the direction to the avatar of at least zero.
				condition &= avatarAngleOnHolder >= 0.0f;
				if(DebugComponent_Rules.CatchBallRuleLog)
					JalbeVio.Logger.LogYellow("player condition 1 " + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + condition);

				condition &= ballHolder.Post != MelvoNia.Constants.Game.EPost.Goalkeeper;
				if(DebugComponent_Rules.CatchBallRuleLog)
					JalbeVio.Logger.LogYellow("player condition 1 " + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + condition);

				condition &= !ballHolder.IsPerformingAction();
				if(DebugComponent_Rules.CatchBallRuleLog)
					JalbeVio.Logger.LogYellow("player condition 1 " + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + condition);

				condition &= !ballHolder.Team.AiBrain.IsInPhase();
				if(DebugComponent_Rules.CatchBallRuleLog)
					JalbeVio.Logger.LogYellow("player condition 1 " + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + condition);

				condition &= !ballHolder.IsTackling();
				condition &= !ballHolder.IsPlayingAnimation("RunSlideTackle", 0);
				condition &= !ballHolder.IsPlayingAnimation("RunSlideTackle_Woman", 0);

				// Against a holder moving at speed 1 or less, the stealer must itself be moving at
				// speed 1 or more.
				if(ballHolder.CurrentSpeed <= 1.0f)
				{
                    condition &= avatar.CurrentSpeed >= 1f;
                }

				if(DebugComponent_Rules.CatchBallRuleLog)
					JalbeVio.Logger.LogYellow("player condition 1 " + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + condition);
			}
			else {
				// A teammate of the holder never takes the ball here.
				condition = false;
				if(DebugComponent_Rules.CatchBallRuleLog)
					JalbeVio.Logger.LogYellow("player condition 2 " + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + condition);
			}
			return condition;
		}

		/// <summary>
		/// Scores a ready catcher, higher is better. Example: no holder +10, ball squared speed 16
		/// gives (36-16)*5 = 100, avatar speed 3 against ball speed 4 gives -5, squared catch
		/// distance 1 gives 1/5 = 0.2, ball moving along the avatar's forward +6, facing the ball
		/// +8, not tackling 0; total 119.2.
		/// </summary>
		private float CatchingEvaluationWeight(PassToTen.Avatar.IAvatar avatar) {
			float weight = 0.0f;

			weight += (m_DataTable.BallHolder == null ? 1.0f	: -1.0f)				* c_RulesWeight[0];
			weight += (c_BallSqrSpeedThreshold - m_Ball.RigidBody.velocity.sqrMagnitude)		* c_RulesWeight[1];
			weight += (avatar.CurrentSpeed - m_Ball.RigidBody.velocity.magnitude)		* c_RulesWeight[2];
            weight += (m_Ball.Position - avatar.CatchPosition).sqrMagnitude				/ c_RulesWeight[3];
			weight += Vector3.Dot(m_Ball.RigidBody.velocity.NormalizedSafe(), avatar.Forward)				* c_RulesWeight[4];
			weight += (avatar.IsTackling() ? 1.0f : 0.0f)							* c_RulesWeight[5];
			weight += (m_Ball.IsFree() ? 1.0f : 0.0f)								* c_RulesWeight[6];
			weight += Vector3.Dot(avatar.Forward, (m_Ball.Position - avatar.Position).NoY().NormalizedSafe())				* c_RulesWeight[7];

			return weight;
		}

		/// <summary>
		/// Tie-breaker; it returns avatar1, so the earlier candidate keeps the lead.
		/// </summary>
		private PassToTen.Avatar.IAvatar CatchingEvaluationBetween(PassToTen.Avatar.IAvatar avatar1, PassToTen.Avatar.IAvatar avatar2) {
            return avatar1;
        }

		/// <summary>
		/// Contact test. A diving avatar catches once the ball's x passes its catch position, with
		/// a 0.1 margin, in the direction set by its team side. Others need squared distance below
		/// 0.5 to the catch position or body, or ball control. Receiving a pass always qualifies,
		/// but blocking, stun or a team lock veto the catch.
		/// </summary>
		private bool TryCatchBy(PassToTen.Avatar.IAvatar avatar) {
			bool condition = false;

			if(avatar.IsDiving()) {
				if(avatar.Team.IsLeftSide) {
					condition |= m_Ball.Position.x <		avatar.CatchPosition.x + 0.1f;
				}
				else {
					condition |= m_Ball.Position.x >		avatar.CatchPosition.x - 0.1f;
				}
			}
			else {
				condition |= (avatar.CatchPosition - m_Ball.Position).sqrMagnitude < 0.5f;
				condition |= (avatar.Position - m_Ball.Position).sqrMagnitude < 0.5f;
				condition |= avatar.IsBallControlled();
            }
			condition |= avatar.AiBrain.IsReceivingPass();
			
            condition &= !avatar.IsBlocking();
			condition &= !avatar.IsStunned();
			condition &= !avatar.AiBrain.LockedByTeam;

			if(DebugComponent_Rules.CatchBallRuleLog)
				JalbeVio.Logger.LogYellow("player TryCatchBy " + avatar.Team.TeamIdentifier + " " + avatar.Name + " " + condition);
			return condition;
		}

		/// <summary>
		/// With one ready avatar it wins outright; otherwise the highest weight wins, using strict
		/// greater-than so ties go through CatchingEvaluationBetween.
		/// </summary>
		private void ResolveReadyCatchers(List<PassToTen.Avatar.IAvatar> avatars) {
			PassToTen.Avatar.IAvatar catcher = null;

			if(avatars.Count == 1) {
				catcher = avatars[0];
			}
			else if(avatars.Count > 0) {
				PassToTen.Avatar.IAvatar catcherTemp = avatars[0];
				float catcherTempWeight = CatchingEvaluationWeight(avatars[0]);

				for(int i = 1; i < avatars.Count; ++i) {
					float weight = CatchingEvaluationWeight(avatars[i]);
					if(weight > catcherTempWeight) {
						catcherTemp = avatars[i];
						catcherTempWeight = weight;
					}
					else if(weight == catcherTempWeight)
					{
						catcherTemp = CatchingEvaluationBetween(catcherTemp, avatars[i]);
					}
				}

				catcher = catcherTemp;
			}

			// Every avatar except the winner has its pass control cancelled.
			foreach(PassToTen.Avatar.IAvatar avatar in m_DataTable.Avatars) {
				if(avatar != catcher) {
					avatar.MissControlPass();
				}
			}

			

			if(m_DataTable.BallHolder != null)
			{
                // A winner from the other team is reported to all observers as a successful ball
                // retake before the holder drops the ball.
                if (m_DataTable.BallHolder.Team != catcher.Team)
                {
                    m_ActionResult.Event.Action = MelvoNia.Constants.Game.EAction.RetakeBall;
                    m_ActionResult.Event.Value = Observation.ActionResultEvent.EValue.Success;
                    m_ActionResult.Event.Avatar = catcher;
                    m_ActionResult.NotifyObserversOnEvent();
                }
                MakeDropTheBall(m_DataTable.BallHolder);
			}

			MakeCatchTheBall(catcher);
		}
		#endregion

		#region IObservableEventObserver
        // IObservableObserver callback
        public void NotifyObserverAdded(IObjectObserver<CatchBallEvent> objectObserver, AObservableObject<CatchBallEvent> observableObject) { }
        public void NotifyObserverRemoved(IObjectObserver<CatchBallEvent> objectObserver, AObservableObject<CatchBallEvent> observableObject) { }
        /// <summary>
        /// Called by the ball's observable to hook ProceedOwnerChange; the unregister method below
        /// must use the same handler.
        /// </summary>
        public void NotifyEventRegisterNeeded(AObservableObject<CatchBallEvent> observableObject) {
			observableObject.RegisterToEvent(this, ProceedOwnerChange);
        }
        public void NotifyEventUnregisterNeeded(AObservableObject<CatchBallEvent> observableObject) {
			observableObject.UnregisterFromEvent(this, ProceedOwnerChange);
        }

        /// <summary>
        /// Routes trigger enter and exit to the candidate set and bounces to the history; any other
        /// value is ignored.
        /// </summary>
        private void ProceedOwnerChange(AObservableObject<CatchBallEvent> owner, CatchBallEvent evt) {
			switch(evt.Value) {
				case CatchBallEvent.EValue.EnterInTrigger :
					AddPossibleCatcher(evt.Avatar);
					break;
				case CatchBallEvent.EValue.ExitFromTrigger :
					RemovePossibleCatcher(evt.Avatar);
					break;
				case CatchBallEvent.EValue.Bounced :
					Bounced();
					break;
				default :
					break;
			}
		}
		#endregion
	}

}
