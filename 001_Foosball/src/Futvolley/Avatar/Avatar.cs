using System;
using System.Collections.Generic;

using UnityEngine;

using JalbeVio;
using JalbeVio.Anim;
using JalbeVio.Steering;
using JalbeVio.Pause;
using JalbeVio.Sound;

using Sports.Avatar;

using MelvoNia;

using Futvolley.Team;
using Futvolley.Ball;

namespace Futvolley.Avatar
{
	public class Avatar : AAvatarBase<Avatar>, IPausable, ISounds
	{
		#region ANIMATION CONSTS
		/// <summary>
		/// Normalized clip times, so 0.35 means 35 % of the clip. Each send time must stay below
		/// its end time: a head-high pass sends at 35 % and counts as over at 75 %.
		/// </summary>
		private const float c_ServiceReleaseTime	= 0.17f;
		private const float c_ServiceEndTime		= 0.50f;
		private const float c_HHSendTime			= 0.35f;
		private const float c_HHEnd					= 0.75f;
		private const float c_HLSendTime			= 0.22f;
		private const float c_HLEnd					= 0.59f;
		private const float c_FHSendTime			= 0.31f;
		private const float c_FHEnd					= 0.66f;
		private const float c_FLSendTime			= 0.29f;
		private const float c_FLEnd					= 0.49f;
		private const float c_FSSendTime			= 0.17f;
		private const float c_FSEnd					= 0.55f;
		private const float c_CounterSnapTime		= 0.25f;
		private const float c_CounterReleaseTime	= 0.35f;
		private const float c_CounterEndTime		= 0.62f;
		/// <summary>
		/// Lower than the snap time, so a counter can be cut into a smash at 14 % of the clip,
		/// before it snaps at 25 %.
		/// </summary>
		private const float c_CounterCanSmashTime	= 0.14f;
		private const float c_SmashHeadReleaseTime	= 0.35f;
		private const float c_SmashHeadEndTime		= 0.75f;
		private const float c_SmashFootReleaseTime	= 0.13f;
		private const float c_SmashFootEndTime		= 0.60f;
		#endregion
		#region CONSTS
		private const int c_AnimatorDefaultLayer	= 0;
		private const float c_RunningSpeedMin		= 0.1f;
		private const float c_RunningSpeedMax		= 1.0f;
		private const float c_RunningAccel			= 0.5f;
		private const float c_MoveThreshold			= 0.2f;
		#endregion
		#region ENUMS
		private enum EAnimatorState
		{
			/// <summary>
			/// Values reach the animator as integers, so reordering members changes which animator
			/// state each call selects.
			/// </summary>
			None = -1,
			
			Idle = 0,
			IdleWithBall,
			WalkWithBall,
			Run,
			PassShoot,
			Service,
			Counter,
			Smash,
			TurnOnPlace
		}
		/// <summary>
		/// Names double as animator state tags. Count means no type chosen, and Bicycle has no
		/// timing case, so both make the pass-shoot checks return false.
		/// </summary>
		public enum EPassShootType
		{
			HeadHigh = 0,
			HeadLow,
			FootHigh,
			FootLow,
			FootSlide,
			Bicycle,
			Count
		}
		#endregion
		
		private bool m_EndAction = false;
		
		// Actions (these are used to force to end an animation when it is needed)
		private bool m_PreparingService = false;
		/// <summary>
		/// Count stands for no pass-shoot type chosen.
		/// </summary>
		private EPassShootType m_PassShootType = EPassShootType.Count;
		private bool m_SmashHead = false;
		
		private AvatarController.EStatesId m_CurrentDirectorState = AvatarController.EStatesId.None;
		
		private bool m_CancelLastOperation;
		
		// A VERY generic way to tell the AI to run anywhere to not get stuck
		private Vehicle m_Vehicle;
		
		public bool IsPreparingService
		{
			get
			{
				return m_PreparingService;
			}
		}
		public EPassShootType PassShootType
		{
			get
			{
				return m_PassShootType;
			}
			set
			{
				m_PassShootType = value;
			}
		}
		public bool MustEndAction
		{
			set
			{
				m_EndAction = value;
			}
			get
			{
				return m_EndAction;
			}
		}
		/// <summary>
		/// Only for Smash action.
		/// Gets or sets a value indicating whether to send the ball with the head or with the foot in a Smash.
		/// </summary>
		/// <value>
		/// <c>true</c> if ball is sent with the head in a Smash; otherwise, <c>false</c>.
		/// </value>
		public bool SmashHead
		{
			get
			{
				return m_SmashHead;
			}
			set
			{
				m_SmashHead = value;
			}
		}
		
		// Mecanimator Animations
		public bool IsServiceOver()
		{
			// Unlike the other checks, this one does not reject a state that is mid-transition.
			AnimatorStateInfo currentState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
					
			if (currentState.IsTag("Service") != true)
			{
				return false;
			}
					
			if (currentState.normalizedTime < c_ServiceEndTime)
			{
				return false;
			}
			
			return true;
		}
		public bool PassShootCanSendTheBall()
		{
			AnimatorStateInfo currentState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
			
			// PassShoot tag is made by the enum Avatar::EPassShootType
			if (currentState.IsTag(m_PassShootType.ToString()) != true || m_Animator.IsInTransition(c_AnimatorDefaultLayer) == true)
			{
				return false;
			}
			
			switch (m_PassShootType)
			{
				case EPassShootType.HeadHigh:
				{
					return currentState.normalizedTime >= c_HHSendTime;
				}
				
				case EPassShootType.HeadLow:
				{
					return currentState.normalizedTime >= c_HLSendTime;
				}
				
				case EPassShootType.FootHigh:
				{
					return currentState.normalizedTime >= c_FHSendTime;
				}
				
				case EPassShootType.FootLow:
				{
					return currentState.normalizedTime >= c_FLSendTime;
				}
				
				case EPassShootType.FootSlide:
				{
					return currentState.normalizedTime >= c_FSSendTime;
				}
				
				default:
				{
					return false;
				}
			}
		}
		public bool IsPassShootOver()
		{
			AnimatorStateInfo currentState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
			
			// PassShoot tag is made by the enum Avatar::EPassShootType
			if (currentState.IsTag(m_PassShootType.ToString()) != true || m_Animator.IsInTransition(c_AnimatorDefaultLayer) == true)
			{
				return false;
			}
			
			switch (m_PassShootType)
			{
				case EPassShootType.HeadHigh:
				{
					if (currentState.normalizedTime < c_HHEnd)
					{
						return false;
					}
				} break;
				
				case EPassShootType.HeadLow:
				{
					if (currentState.normalizedTime < c_HLEnd)
					{
						return false;
					}
				} break;
				
				case EPassShootType.FootHigh:
				{
					if (currentState.normalizedTime < c_FHEnd)
					{
						return false;
					}
				} break;
				
				case EPassShootType.FootLow:
				{
					if (currentState.normalizedTime < c_FLEnd)
					{
						return false;
					}
				} break;
				
				case EPassShootType.FootSlide:
				{
					if (currentState.normalizedTime < c_FSEnd)
					{
						return false;
					}
				} break;
				
				default:
				{
					return false;
				}
			}
			
			return true;
		}
		public bool CounterCanSnap()
		{
			AnimatorStateInfo currentState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
			
			if (currentState.IsTag("Counter") == false || m_Animator.IsInTransition(c_AnimatorDefaultLayer) == true)
			{
				return false;
			}
			
			if (currentState.normalizedTime < c_CounterSnapTime)
			{
				return false;
			}
			
			return true;
		}
		public bool CounterCanSendTheBall()
		{
			AnimatorStateInfo currentState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
			
			if (currentState.IsTag("Counter") == false || m_Animator.IsInTransition(c_AnimatorDefaultLayer) == true)
			{
				return false;
			}
			
			if (currentState.normalizedTime < c_CounterReleaseTime)
			{
				return false;
			}
			
			return true;
		}
		public bool IsCounterOverForSmash()
		{
			AnimatorStateInfo currentState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
			
			if (currentState.IsTag("Counter") == false || m_Animator.IsInTransition(c_AnimatorDefaultLayer) == true)
			{
				return false;
			}
			
			if (currentState.normalizedTime < c_CounterCanSmashTime)
			{
				return false;
			}
			
			return true;
		}
		public bool IsCounterOver()
		{
			AnimatorStateInfo currentState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
			
			if (currentState.IsTag("Counter") == false || m_Animator.IsInTransition(c_AnimatorDefaultLayer) == true)
			{
				return false;
			}
			
			if (currentState.normalizedTime < c_CounterEndTime)
			{
				return false;
			}
			
			return true;
		}
		public bool SmashCanSendTheBall()
		{
			AnimatorStateInfo currentState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
			
			string tag;
			float start;
			if(m_SmashHead)
			{	
				tag = "SmashHead";
				start = c_SmashHeadReleaseTime;
			}
			else
			{
			
				tag = "SmashFoot";
				start = c_SmashFootReleaseTime;
			}
			
			// SmashHead or SmashFoot always tags by the Avatar::ESmashType enum width wich state to play
			if (currentState.IsTag(tag) == false || m_Animator.IsInTransition(c_AnimatorDefaultLayer) == true)
			{
				return false;
			}

			if (currentState.normalizedTime < start)
			{
				return false;
			}
			
			return true;
		}
		public bool IsSmashOver()
		{
			AnimatorStateInfo currentState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
			
			string tag;
			float end;
			if(m_SmashHead)
			{	
				tag = "SmashHead";
				end = c_SmashHeadEndTime;
			}
			else
			{
			
				tag = "SmashFoot";
				end = c_SmashFootEndTime;
			}
			
			// SmashHead or SmashFoot always tags by the Avatar::ESmashType enum width wich state to play
			if (currentState.IsTag(tag) == false || m_Animator.IsInTransition(c_AnimatorDefaultLayer) == true)
			{
				return false;
			}
			
			if (currentState.normalizedTime < end)
			{
				return false;
			}
			
			return true;
		}
		
		public void PrepareService()
		{
			m_PreparingService = true;
		}
		public void Serve()
		{
			m_PreparingService = false;
			
			// Play "serve" action always
			SetAnimatorState(EAnimatorState.Service);
		}
		public bool ServiceCanReleaseBall()
		{
			AnimatorStateInfo currentState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
			
			// Service tag is the one associated to the State::EMatchServiceState state
			if (currentState.IsTag("Service") == false)
			{
				return false;
			}
			
			if (currentState.normalizedTime < c_ServiceReleaseTime)
			{
				return false;
			}
			
			return true;
		}
		
		public void NoAction()
		{
			SetAnimatorState(EAnimatorState.Idle);
		}
		
		public void PassShoot()
		{
			// set de data ready, just play the action (animator...)
			SetAnimatorPassShoot();
		}
		
		public void Counter()
		{
			// Play "counter" action always
			SetAnimatorState(EAnimatorState.Counter);
		}
		
		public void Smash()
		{
			// set de data ready, just play the action (animator...)
			SetAnimatorSmash();
		}
		public void ExitSmash()
		{
			// Resets to a foot smash, so a later smash must set SmashHead again.
			m_SmashHead = false;	
		}
		
#region Animator Layers
		
		/// <summary>
		/// Updates the idle animation.
		/// </summary>
		public void UpdateIdle()
		{
			// get the direction where the player should be looking
			Vector3 delta = m_Ball.Position - Position;
			Vector3 look  = m_Ball.Position - Position;
			look.y = 0;
			look = look.NormalizedSafe();
			
			// Quick fix so player don't turn arround near ball
			if(delta.magnitude > 1f || m_Ball.Velocity.magnitude > 1f) 
			{
				Orient( look );
			}
		}
		
		public void IdleWithBall()
		{
			SetAnimatorState(EAnimatorState.IdleWithBall);
		}
		
		public bool HasTheBall
		{
			get
			{
				return m_HasTheBall;
			}
			set
			{
				m_HasTheBall = value;
				
				// Kept in step with the animator parameter on every assignment.
				SetAnimatorHasTheBall(value);
			}
		}
		
		public bool IsReadyToMove()
		{
			bool ready = true;
			
			ready &= PassShootConditions();
			ready &= ServiceConditions();
			ready &= CounterConditions();
			ready &= SmashConditions();
			
			// The cancel flag overrides every blocking condition.
			ready |= m_CancelLastOperation; 
			
			return ready;
		}
		private bool PassShootConditions()
		{
			bool condition = true;
			
			// A PrepareAction state always blocks movement.
			condition &= m_CurrentDirectorState != AvatarController.EStatesId.PrepareAction;
			
			// Reads as: not in PassShoot, or the pass-shoot clip has passed its end time.
			condition &= !(m_CurrentDirectorState == AvatarController.EStatesId.PassShoot) || (m_CurrentDirectorState == AvatarController.EStatesId.PassShoot && IsPassShootOver() == true);
			
			return condition;
		}
		private bool CounterConditions()
		{
			bool condition = true;
			
			condition &= !(m_CurrentDirectorState == AvatarController.EStatesId.Counter) || (m_CurrentDirectorState == AvatarController.EStatesId.Counter && IsCounterOver() == true);
			
			return condition;
		}
		private bool SmashConditions()
		{
			bool condition = true;
			
			condition &= !(m_CurrentDirectorState == AvatarController.EStatesId.Smash) || (m_CurrentDirectorState == AvatarController.EStatesId.Smash && IsSmashOver() == true);
			
			return condition;
		}
		private bool ServiceConditions()
		{
			return !(m_CurrentDirectorState == AvatarController.EStatesId.Service) || (m_CurrentDirectorState == AvatarController.EStatesId.Service && IsServiceOver() == true);
		}
		
		/// <summary>
		/// Move and orients the specified direction.
		/// </summary>
		/// <param name='direction'>
		/// Direction to move.
		/// </param>
		public void Move(Vector3 direction, bool backward)
		{
			// Speed comes from the length of the direction, so a normalized direction always gives
			// 1.
			m_RunningSpeed = direction.magnitude;
			
			// set to walk with or without the ball
			if (HasTheBall)
			{
				SetAnimatorState(EAnimatorState.WalkWithBall);
			}
			// set to run
			else if (m_RunningSpeed > c_RunningSpeedMin)
			{
				SetAnimatorState(EAnimatorState.Run);
			}
			// set animation to idle due to lack of velocity (happens when pushed or stopped by another ...)
			else
			{
				SetAnimatorState(EAnimatorState.Idle);
			}
			
			// At 0.2 or below the speed parameter is left untouched. Between 0.1 and 0.2 the Run
			// state plays with the previous speed value. Backward movement is sent as a negative
			// speed.
			if (m_RunningSpeed > c_MoveThreshold) 
			{
				if (backward) { SetAnimatorRunningSpeed(-m_RunningSpeed); }
				else { SetAnimatorRunningSpeed(m_RunningSpeed); }
			}
			// rotate player in new direction
			Orient( direction.NormalizedSafe() );
		}
		/// <summary>
		/// Orient the player in the direction passed.
		/// </summary>
		/// <param name='direction'>
		/// Direction.
		/// </param>
		private bool m_TurnBack;
		private bool m_CanTurnBack;
		public void Orient(Vector3 direction)
		{
			direction.y = 0;
			float dot = Vector3.Dot(direction.NormalizedSafe(), Transform.forward.NormalizedSafe());
			
			// Should I play the RunTurnBack anim?
			if(dot < 0f && !m_TurnBack && m_RunningSpeed > 0.5f && m_CanTurnBack) 
			{
				m_TurnBack = true;
				m_CanTurnBack = false;
			}
			
			// do NOT orient if no direction exists
			if (direction != Vector3.zero)
			{
				Transform.forward = direction;
			}
		}
		/// <summary>
		/// Orient the player with the ball in hands in the direction passed
		/// </summary>
		new public void OrientWithBall(Vector3 direction)
		{
			// set de animation
			SetAnimatorState(EAnimatorState.IdleWithBall);
			
			// do orient
			Orient(direction.NormalizedSafe());
		}
		
		public float ComputeSpeed()
		{
			return m_InstantSpeed;
		}
		
		
		private void EnterInMove()
		{
			m_CurrentDirectorState = AvatarController.EStatesId.Move;
		}
		
		private void UpdateMove()
		{
			// Is running turn on place anim playing?
			if(m_TurnBack && !m_Animator.IsInTransition(c_AnimatorDefaultLayer)) 
			{
				AnimatorStateInfo currentState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
				
				if (currentState.IsTag("RunTurnBack") == true)
				{
					// The turn-back counts as finished at 94 % of the RunTurnBack clip.
					m_TurnBack = currentState.normalizedTime < 0.94f;
				}
			}
			
			if(!m_TurnBack)
			{
				AnimatorStateInfo currentState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
				
				// Turning back is allowed again only once a Run state is playing with no
				// transition.
				if (currentState.IsTag("Run") == true && !m_Animator.IsInTransition(c_AnimatorDefaultLayer))
				{
					m_CanTurnBack = true;
				}
				else
				{
					m_CanTurnBack = false;
				}
			}
		}
		
		#region Interface implementation
		/// <summary>
		/// Select the player
		/// </summary>
		/// <param name='select'>
		/// If 'true', it highlights the player. Else, player returns to normal state.
		/// </param>
		public void SelectPlayer(bool select)
		{
			if(m_HumanControllerFader != null)
			{
				m_HumanControllerFader.Activate(select);
			}
		}
		
		/// <summary>
		/// Called when an animation updates its transformation. This can be caused due to Root Motion (usefull when using animations from motion capture)
		/// But we use this method to limit the movement to the different zones inside the playground.
		/// </summary>
		public override void OnAnimatorMove()
		{
			Vector3 pos = m_Animator.RootPosition;
			
			// If the avatar has the ball, we don't use the posible root motion stuff. It is not exaclty what we want
			// to perform in that situations. So, from now on, the movement stuff is predictable and more easy to manipulate.
			if (HasTheBall)
			{
				// With the ball, x is frozen, so root motion can only move the avatar along z,
				// within a narrower band of ±4.6 instead of ±6.
				pos.x = Transform.position.x;
				
				// Caused by a possible Lag, invoking OnAnimatorMove after OnControllerStateUpdate()
				// we need to limit here too, so we force him to remain in bounds
				pos.z = Mathf.Clamp(pos.z, -4.6f, 4.6f);
			}
			// The avatar has no ball. Now we limit its position depending on the side wich that avatar team is.
			else
			{
				// limit to a zone
				if (IsLeftSide)
				{
					// Each team stays in its own half. A 0.5 gap is kept on both sides of x = 0,
					// so the left range is -10.25 to -0.5.
					pos.x = Mathf.Clamp(pos.x, -10.25f, -0.5f);
				}	
				// limit to the other zone
				else
				{
					pos.x = Mathf.Clamp(pos.x, 0.5f, 10.25f);
				}
				
				// Caused by a possible Lag, invoking OnAnimatorMove after OnControllerStateUpdate()
				// we need to limit here too, so we force him to remain in bounds
				pos.z = Mathf.Clamp(pos.z, -6.00f, 6.00f);
			}
			
			Transform.position = pos;
		}
		/// <summary>
		/// AvatarController (the state machine attach to this avatar)
		/// uses a set of states for describing the different situations inside a match, and it is also a Future.Framework.Statemachine.State.IStateBrain.
		/// 
		/// What that means is that it "can" operates the avatar entering states and stepping in
		/// 
		/// This is an onEnter callback, happens everytime the AvatarController::Future.Framework.StateMachine.State.EStateMachine object enters in a new state.
		/// It is accesed via IStateBrain::OnEnter callback.
		/// 
		/// This method is the only callback that i DO NOT recomend to you guys to use, since i think that it is better to use OnControllerStateUpdate callback.
		/// it is just fine to set aditional info.
		/// </summary>
		/// <param name='stateIdentifier'>
		/// State identifier. This identifier is contained in a Future.Framework.StateMachine.State.IState interface. This is always unique.
		/// </param>
		public override void OnControllerStateEnter(int stateIdentifier)
		{
			// The raw identifier is assumed to be a valid EStatesId value.
			m_CurrentDirectorState = (AvatarController.EStatesId)stateIdentifier;
		}
		/// <summary>
		/// AvatarController (the state machine attach to this avatar)
		/// uses a set of states for describing the different situations inside a match, and it is also a Future.Framework.Statemachine.State.IStateBrain.
		/// 
		/// What that means is that it "can" operates the avatar entering states and stepping in
		/// 
		/// This is an onExit callback, it notify to the implementin object if the State machine must leave or not the state leave in.
		/// It is accesed via IStateBrain::OnEnter callback.
		/// </summary>
		/// <param name='stateIdentifier'>
		/// State identifier. This identifier is contained in a Future.Framework.StateMachine.State.IState interface. This is always unique.
		/// </param>
		public override bool ControllerShouldExitState(int stateIdentifier)
		{
			// Never asks the controller to leave a state.
			switch ((AvatarController.EStatesId)stateIdentifier)
			{
				default:
				{
					return false;
				}
			}
		}
		/// <summary>
		/// This method IS CALLED IF AND ONLY IF the correspondant state is ENTERED before. This method is called once per frame
		/// This is important to set up every condition, orientation and all the stuff related to the avatar behavior here.
		/// 
		/// We basically use direction like predefined sets of conditions, and let the avatar act by him self
		/// </summary>
		/// <param name='stateIdentifier'>
		/// State identifier. This identifier is contained in a Future.Framework.StateMachine.State.IState interface. This is always unique.
		/// </param>
		public override void OnControllerStateUpdate(int stateIdentifier)
		{
			switch ((AvatarController.EStatesId)stateIdentifier)
			{
				case AvatarController.EStatesId.Move:
				{
					// calculate speed
					m_RunningSpeed = m_Vehicle.Speed;
					SetAnimatorRunningSpeed(m_RunningSpeed);
				} break;
			}
		}
		
		public virtual object[] Pause(object layer)
		{
			// Index 0 holds the animator speed. Resume reads it back as a float, so the array must
			// stay in this order.
			List<object> ret = new List<object>();
				
			// store current mecanimator speed
			ret.Add(m_Animator.AnimSpeed);
				
			// lock mecanimator speed
			m_Animator.AnimSpeed = 0f;
				
			return ret.ToArray();
		}
		public virtual void Resume(object[] param, object layer)
		{
			// if there are not parameters, exit
			if (param == null)
			{
				return;
			}
				
			// set stored mecanimator speed
			m_Animator.AnimSpeed = (float)param[0];
		}
		public virtual void Register(object layer)
		{
			Singleton<PauseManager>.Instance.RegisterObject(this, layer);
		}
		public virtual void Unregister()
		{
			Singleton<PauseManager>.Instance.UnregisterObject(this);
		}
		
		/// <summary>
		/// Play a sound  with the pause layer of the object as we wish. If the sound is part of a team only,
		/// we define wich team are we and play the corresponding sound. Else, it is a common sound.
		/// </summary>
		/// <returns>
		/// The &lt;see cref="AudioElement"/>.
		/// </returns>
		/// <param name='sound'>
		/// Sound.
		/// </param>
		private string PlayExactSound(string sound)
		{
			// Lookup order is the exact name, then "<team>_name", then "Common_name". The last
			// name is returned even when no such clip exists.
			string audioClip = sound;
			
			// Check if it is a team sound	
			if (m_SoundManager.GetClipNoLog(audioClip) == null)
			{
				audioClip = m_Team.TeamEnum.ToString() + '_' + sound;
			}
				
			// Check if it is a common sound
			if (m_SoundManager.GetClipNoLog(audioClip) == null)
			{
				audioClip = "Common_" + sound;
			}
			
			return audioClip;
		}
		/// <summary>
		/// Play goal keeper sound.
		/// </summary>
		private string PlayGoalKeeperSound(string sound)
		{
			string audioClip = string.Empty;
			int goalKeeperSoundCount = SoundConfig.GetGoalKeeperSoundCount(sound);
			
			if (goalKeeperSoundCount != 0)
			{
				int goalKeeperIndex = UnityEngine.Random.Range(0, goalKeeperSoundCount);
				// Random.Range with integers excludes the maximum, so +1 gives 1..count. A count
				// of 3 yields "GoalKeeper_Kick_1" to "GoalKeeper_Kick_3".
				goalKeeperIndex += 1;
				audioClip = "GoalKeeper_" + sound + '_' + goalKeeperIndex;

				if (m_SoundManager.GetClipNoLog(audioClip) == null)
				{
					audioClip = string.Empty;
				}
			}
			
			return audioClip;
		}
		/// <summary>
		/// Play random action sound
		/// </summary>
		private string PlayRandomActionSound(string sound)
		{
			string audioClip = string.Empty;
			int actionSoundCount = SoundConfig.GetActionSoundCount(sound, m_Team.TeamEnum);
			
			if (actionSoundCount != 0)
			{
				int actionIndex = UnityEngine.Random.Range(0, actionSoundCount);
				actionIndex += 1;
				audioClip = m_Team.TeamEnum.ToString() + '_' + sound + '_' + actionIndex;
				
				// Check if it is a team sound	
				if (m_SoundManager.GetClipNoLog(audioClip) == null)
				{
					// The common fallback keeps the same index as the team name.
					audioClip = "Common" + '_' + sound + '_' + actionIndex;
					
					// Check if it is a common sound
					if (m_SoundManager.GetClipNoLog(audioClip) == null)
					{
						audioClip = string.Empty;
					}
				}
			}
			
			return audioClip;
		}
		public AudioElement PlaySound(object sound, bool random, float pitch, Transform parent)
		{
			string audioClip = string.Empty;
			// The sound must be a string; any other type makes this cast throw.
			string soundType = (string)sound;
			AudioElement ret = null;
			
			if (random == true)
			{
				// Playing a goal keeper related sound
				audioClip = PlayGoalKeeperSound(soundType);
				
				// Check if it is action sound
				if (audioClip == string.Empty)
				{
					audioClip = PlayRandomActionSound(soundType);
				}
			}
			else // if random == false
			{
				// Check the exactly passed sound name (this is a reserved way. Sounds are recomended to be random)
				audioClip = PlayExactSound(soundType);
			}
			
			// Play the sound
			if (m_SoundManager.GetClipNoLog(audioClip) != null && BodyRenderer != null && BodyRenderer.isVisible == true)
			{
				// Played on the unpausable simulation layer.
				ret = m_SoundManager.Play(audioClip, SoundConfig.EAudioGroup.SFX, PauseManager.ELayer.GUI, 0f, 0f, pitch);
					
				// parent it to its transform
				if (ret && ret.GameObject != null)
				{		
					// The sound is attached at the parent's origin, so it follows that transform.
					ret.GameObject.transform.parent = parent;
					ret.GameObject.transform.localPosition = Vector3.zero;
				}
			}
			
			return ret;
		}
		public void PlaySound(object sound, object group, bool random, Transform parent)
		{
		}
		#endregion
#endregion
		
		private bool m_HasTheBall;
		
		private float m_InstantSpeed;
		
		private float m_RunningSpeed;
		
		private Renderer m_BodyRenderer;
		private Transform m_BallAnchor;
		private Mecanimator m_Animator;
		private HumanControllerFader m_HumanControllerFader;
		
		private ITeam m_Team;
		private Ball.Ball m_Ball;
		
		private SoundManager m_SoundManager;
		
		private int m_AvatarID = -1;
		
		protected override void Start()
		{
			base.Start();
			
			// Registered on both pause layers, so Pause and Resume can arrive from either.
			Register(PauseManager.ELayer.GUI);
			Register(PauseManager.ELayer.Game);
			
			Singleton<SoundManager>.GetInstance(ref m_SoundManager);
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			Unregister();
		}
		
		protected override void Awake()
		{
			base.Awake();
			
			m_Animator = gameObject.GetComponent<Mecanimator>();
			m_Animator.IsValid("Mecanimator");
			
			m_HumanControllerFader = gameObject.GetComponentInChildren<HumanControllerFader>();
			m_HumanControllerFader.IsValid("HumanControllerFader");
			
			m_HumanControllerFader.Activate(false);
			
			// A VERY generic way to tell the AI to run anywhere to not get stuck
			m_Vehicle = gameObject.GetComponent<Vehicle>();
			m_Vehicle.IsValid("Avatar.Vehicle");
			
			// If the child is missing, BodyRenderer stays null and PlaySound plays nothing.
			Transform fourth = Transform.FindChild("Man_Body");
			
			if (fourth.IsValid("Man/Man_Body"))
			{
				m_BodyRenderer = fourth.GetComponent<Renderer>();
				m_BodyRenderer.IsValid("Man/Man_Body.renderer");
			}
			
			fourth = Finder.FindTransform(Transform, "Ball_Node_Translate", false);
			if (fourth.IsValid("Ball_Node_Translate"))
			{
				m_BallAnchor = fourth;
			}
			
			// Remove the cute ball
			fourth = Finder.FindTransform(Transform, "Ball", false);
			if (fourth.IsValid("Ball"))
			{
				GameObject.Destroy(fourth.gameObject);
			}
			
			// Hashed once. The strings must match the animator parameter names exactly.
			animator_StateVar = Mecanimator.StringToHash("animatorState");
			animator_RunningSpeedVar = Mecanimator.StringToHash("runningSpeed");
			animator_PassShootType = Mecanimator.StringToHash("passShootType");
			animator_SmashHead = Mecanimator.StringToHash("smashHead");
			animator_HasTheBall = Mecanimator.StringToHash("hasTheBall");
		}
		
		
		protected void OnGUI()
		{
		}
		
		#region Properties
		public List<Vehicle> VehiclesToAvoid
		{
			get
			{
				return m_Vehicle.Neighbors;
			}
		}
		public Renderer BodyRenderer
		{
			get
			{
				return m_BodyRenderer;
			}
		}
		public Transform BallAnchor
		{
			get
			{
				return m_BallAnchor;
			}
		}
		
		public Ball.Ball Ball
		{
			get
			{
				return m_Ball;
			}
			set
			{
				m_Ball = value;
			}
		}
		public ITeam Team
		{
			get
			{
				return m_Team;
			}
			set
			{
				m_Team = value;
			}
		}
		public bool IsLeftSide
		{
			get
			{
				return m_Team.IsLeftSide;
			}
		}
		public void SetHumanControllerCubeColor(Color color)
		{
			// set cube to selected color
			if (m_HumanControllerFader != null)
			{
				m_HumanControllerFader.SetColor(color);
			}
		}
		#endregion
		
		// This is the unique ID that the avatar has inside a Match (this Id is per team)
		public int AvatarID
		{
			get
			{
				return m_AvatarID;
			}
			set
			{
				m_AvatarID = value;
			}
		}
		#region Mecanim interface
		private int animator_StateVar = -1;
		private void SetAnimatorState(EAnimatorState state)
		{
			// This is at the begining of functions that cause changes in the mecanimator. Debugging pourpouses
			JalbeVio.Logger.Log("Animation", GameObject.name + " - Avatar::SetAnimatorState: " + state);
			
			// Animator state, pass as integer instead of whole structure
			m_Animator.SetInteger(animator_StateVar, (int)state);
		}
		private EAnimatorState GetAnimatorState()
		{
			return (EAnimatorState)m_Animator.GetInteger(animator_StateVar);
		}
		
		private int animator_RunningSpeedVar = -1;
		private void SetAnimatorRunningSpeed(float runningSpeed)
		{
			m_Animator.SetFloat(animator_RunningSpeedVar, runningSpeed);
		}
		
		private int animator_PassShootType = -1;
		private void SetAnimatorPassShootType(EPassShootType type)
		{
			m_Animator.SetInteger(animator_PassShootType, (int)type);
		}
		
		private int animator_SmashHead = -1;
		private void SetAnimatorSmashHead(bool smashHead)
		{
			int smashType = 0;
			
			if(smashHead)
			{	
				// The animator parameter is an integer: 1 for head, 0 for foot.
				smashType = 1;
			}
			
			m_Animator.SetInteger(animator_SmashHead, smashType);
		}
		
		private int animator_HasTheBall = -1;
		private void SetAnimatorHasTheBall(bool hasTheBall)
		{
			m_Animator.SetBool(animator_HasTheBall, hasTheBall);
		}
		
		private void SetAnimatorSmash()
		{
			// Both parameters are set in the same call, so the animator sees the state and its
			// subtype together.
			SetAnimatorState(EAnimatorState.Smash);
			
			SetAnimatorSmashHead(m_SmashHead);
		}
		
		private void SetAnimatorPassShoot()
		{
			SetAnimatorState(EAnimatorState.PassShoot);
			
			SetAnimatorPassShootType(m_PassShootType);
		}
		
		public bool IsAnimationOver(string tag)
		{
			if (m_Animator.IsInTransition(c_AnimatorDefaultLayer) == true)
			{
				return false;
			}
			
			var currentState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
			// True once the tagged state has been left or its clip has reached its end. Always
			// false during a transition.
			return !currentState.IsTag(tag) || currentState.normalizedTime >= 1.0f;
		}
		public bool IsAnimationOver()
		{
			if (m_Animator.IsInTransition(c_AnimatorDefaultLayer) == true)
			{
				return false;
			}
			
			// Applies to whatever state is current, with no tag check.
			return m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer).normalizedTime >= 1.0f;
		}
		#endregion
	}
}
