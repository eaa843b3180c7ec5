/*
 * Applies a dribble effect for avatars whose GetDribble() reports PinkGang. Opponents near the
 * dribbler curtsy and are held in a stun table, and the outcome is reported when the dribble ends.
 * Every avatar's action events reach ProceedControllerChange, which resets the touch flags at
 * Start, calls ProceedDribble at Event and calls SpecialSkillIncrease at End. Those three moments
 * must arrive in that order for a dribble to be scored. ApplyRule counts each stun down by frame
 * time and calls Reset on an avatar once its timer runs out. Results go to the notifier manager as
 * stats events and to every team through the action result observable.
 */
using UnityEngine;
using System.Collections.Generic;
using Metegol.Avatar;
using Metegol.Observation;
using Sports.Observation;
using MelvoNia.Constants;

namespace Metegol.Rules
{
	using Game = MelvoNia.Constants.Game;
	public class PinkGangDribbleRule : Ruler, IObjectObserver<AvatarActionEvent>
	{	
		/// <summary>
		/// Reach in world units, measured from a point 0.55 units out from the dribbler toward each
		/// opponent.
		/// </summary>
		private const	float				c_PinkGangDribbleRadius				= 1.2f;
		/// <summary>
		/// 1.2 squared is 1.44, compared against sqrMagnitude in ProceedDribble so the range test
		/// needs no square root.
		/// </summary>
		private readonly float				c_PinkGangDribbleSqrRadius			= c_PinkGangDribbleRadius * c_PinkGangDribbleRadius;
		/// <summary>
		/// Stun length in seconds, because ApplyRule subtracts Time.deltaTime from it each frame;
		/// it takes the same 1.2 value as the radius.
		/// </summary>
		private readonly float				c_PinkGangDribbleStunDuration		= c_PinkGangDribbleRadius;
		private readonly float				c_PinkGangDribbleAngle				= 30;
		/// <summary>
		/// While true, ProceedDribble skips the forward-cone test, so every opponent in range is
		/// affected whatever its direction.
		/// </summary>
		private readonly bool				c_Consider360						= true;
		
        /// <summary>
        /// Remaining stun seconds per avatar. An avatar is added only if absent, so a second
        /// dribble does not restart its timer.
        /// </summary>
        private Dictionary<IAvatar, float>	m_StunnedAvatars;
        /// <summary>
        /// Scratch collections filled while enumerating m_StunnedAvatars, because changing a
        /// Dictionary while enumerating it throws; ApplyRule empties both at the end of each pass.
        /// </summary>
        private Dictionary<IAvatar, float>	m_StunnedAvatarsUpdate;
		private List<IAvatar>				m_ToUnstun;
		
		private JalbeVio.NotifierManager		m_NotifierManager;
		private ActionResultObservable		m_ActionResult;
		
		/// <summary>
		/// Set when any opponent is caught in range during ProceedDribble; cleared at dribble Start
		/// and after SpecialSkillIncrease runs.
		/// </summary>
		private bool						m_HasTouched;
		/// <summary>
		/// Set when an opponent caught in range was tackling, which turns the reported result into
		/// a dodge.
		/// </summary>
		private bool						m_Dodged;
		
		////////////////////////////////////
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public PinkGangDribbleRule(DataTable dataTable) : base(dataTable)
        {
			// Subscribing to every avatar lets a dribble by any of them reach
			// ProceedControllerChange.
			foreach( IAvatar avatar in m_DataTable.Avatars )
        	{
        		avatar.AddAvatarActionObserver(this);
			}
			
			m_StunnedAvatars		= new Dictionary<IAvatar, float>();
            m_StunnedAvatarsUpdate	= new Dictionary<IAvatar, float>();
			m_ToUnstun				= new List<IAvatar>();
			
			JalbeVio.Singleton<JalbeVio.NotifierManager>.GetInstance(ref m_NotifierManager);
			
			m_ActionResult = new ActionResultObservable();
			
			// Every team receives the Dribble or DodgeTackle result published by
			// SpecialSkillIncrease.
			foreach( Metegol.Team.ITeam team in m_DataTable.Teams )
			{
				AddActionResultObserver(team);
			}	
        }

		////////////////////////////////////

        /// <summary>
		/// Update the rule before the game reacts.
		/// </summary>
        public override void UpdateRule()
		{	
		}
		
		/// <summary>
		/// Apply the rule to the game.
		/// </summary>
        public override void ApplyRule()
        {
			// Check stun effect timer
            foreach( IAvatar avatar in m_StunnedAvatars.Keys )
            {
				// Example: 1.2 seconds left and a 0.02 second frame give 1.18, which is written
				// back through the update table. After about 60 such frames the value reaches zero
				// or below and the avatar is released.
				float stunTimer = m_StunnedAvatars[avatar] - Time.deltaTime;
				
                if( stunTimer <= 0 )
				{
                    m_ToUnstun.Add( avatar );
				}
				else
				{
					m_StunnedAvatarsUpdate.Add( avatar, stunTimer );
				}
            }

			// Unstun those avatar whose timer reached the zero
            foreach( IAvatar unstun in m_ToUnstun )
            {
                m_StunnedAvatars.Remove( unstun );
				// Reset is the counterpart called when the stun begun with Curtsy in
				// ProceedDribble expires.
				unstun.Reset();
            }
			
			// Update stunned avatars timer
            foreach( IAvatar avatar in m_StunnedAvatarsUpdate.Keys )
            {
				m_StunnedAvatars[avatar] = m_StunnedAvatarsUpdate[avatar];
			}
			
			m_StunnedAvatarsUpdate.Clear();
			m_ToUnstun.Clear();
        }
		
		/// <summary>
		/// Add an observer that will receive the event when the action result is available.
		/// </summary>
		/// <param name="actionResultObserver">The observer that will observe the observable</param>
		public void AddActionResultObserver(IObjectObserver<ActionResultEvent> actionResultObserver)
		{
			m_ActionResult.AddObserver(actionResultObserver);
		}
		
		////////////////////////////////////
        
        /// <summary>
		/// Proceed to the Dribbling effect around the caller.
		/// </summary>
		/// <param name="catcher">The avatar which is initiating the dribble.</param>
        private void ProceedDribble(IAvatar catcher)
        {
			// Only the dribbler's opponents are tested, so team-mates are never stunned.
			IAvatar[] avatars = catcher.Team.OpponentTeam.Avatars;
			
			for( int index = 0; index < avatars.Length; ++index )
			{
				IAvatar avatar = avatars[index];
				
				// The test circle is centred 0.55 units from the dribbler on the line to this
				// opponent, so its reach along that line is 0.55 + 1.2 = 1.75. Example: an
				// opponent 1.5 units away leaves 0.95 to the origin, 0.9025 squared, which is
				// within 1.44. An opponent 2 units away leaves 1.45, 2.1025 squared, which is out.
				Vector3 origin = catcher.Position + ((avatar.Position - catcher.Position).NormalizedSafe() * 0.55f);
				
				float distSqr = (avatar.Position - origin).sqrMagnitude;
				
				if( distSqr <= c_PinkGangDribbleSqrRadius )
				{
					bool isInAngle = true;
					
					if( !c_Consider360 )
					{
						// Cone test: the opponent must lie ahead of the dribbler, with a
						// non-negative dot product against Forward, and less than 30 degrees off
						// the reference. The reference reduces to 1.4 times Forward, so only its
						// direction matters.
						Vector3 target = avatar.Position - catcher.Position;
						
						Vector3 referencePosition = catcher.Position + (catcher.Forward);
						Vector3 originPosition = catcher.Position - (catcher.Forward * 0.4f);
						
						Vector3 reference = referencePosition - originPosition;
						
						float angle = Mathf.Abs(Vector3.Angle( target, reference ));
						float side  = Vector3.Dot( target.NormalizedSafe(), catcher.Forward );
						
						isInAngle = (side >= 0) && (angle < c_PinkGangDribbleAngle);
					}
					
					if( isInAngle )
					{
						// One tackling opponent in range marks the whole dribble as a dodge, even
						// if the other opponents caught were not tackling.
						if( avatar.IsTackling() )
						{
							m_Dodged = true;
						}
						
						// Already-stunned opponents keep their current timer and get no second
						// Curtsy, yet they still count as touched.
						if( !m_StunnedAvatars.ContainsKey(avatar) )
						{
							avatar.Curtsy();
							m_StunnedAvatars.Add( avatar, c_PinkGangDribbleStunDuration );
						}

						m_HasTouched	= true;
					}
				}
			}
        }
		
		/// <summary>
		/// Sends nothing when no opponent was in range. Otherwise it sends a Stats_Dodge or
		/// Stats_Dribble notification and a Success action result naming the dribbler. The flags
		/// are cleared either way so the next dribble starts fresh.
		/// </summary>
		private void SpecialSkillIncrease(IAvatar catcher)
		{
			if( m_HasTouched )
			{
				if( m_Dodged )
				{
					m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_Dodge, catcher);
					m_ActionResult.Event.Action = Game.EAction.DodgeTackle;
				}
				else
				{
					m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_Dribble, catcher);
					m_ActionResult.Event.Action = Game.EAction.Dribble;
				}
				
				m_ActionResult.Event.Value	= ActionResultEvent.EValue.Success;
				m_ActionResult.Event.Avatar	= catcher;
				m_ActionResult.NotifyObserversOnEvent();
			}
			
			m_Dodged	= false;
			m_HasTouched	= false;
		}
		
		#region Avatar's Actions Observing
		public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{
		}
		
		public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{
		}
		
		/// <summary>
		/// Hooks ProceedControllerChange to the avatar's action events when the observable asks for
		/// it; the unregister method below removes the same handler.
		/// </summary>
		public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.RegisterToEvent(this, this.ProceedControllerChange);			
		}
		
		public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.UnregisterFromEvent(this, this.ProceedControllerChange);				
		}
		
		
		// IObserver's MessageLayout's
		private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
		{
			// Other actions, and dribbles by avatars of other teams, fall through with no effect.
			switch(evt.m_Action) 
			{
			case AvatarActionEvent.EValue.Dribble:
				if( evt.m_AvatarCaller.GetDribble() == Game.ETeam.PinkGang )
				{
					if( evt.m_Time == AvatarActionEvent.ETime.Start )
					{
						m_Dodged		= false;
						m_HasTouched	= false;
					}
					
					if( evt.m_Time == AvatarActionEvent.ETime.Event )
			            ProceedDribble( evt.m_AvatarCaller );
					
					if( evt.m_Time == AvatarActionEvent.ETime.End )
			            SpecialSkillIncrease( evt.m_AvatarCaller );	
				}
				
				break;	
			}			
		}
		#endregion
	}
}
