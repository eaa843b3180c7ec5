/*
 * Applies the Pink Gang dribble effect: opponents near the dribbler are stunned, and the outcome
 * is reported when the dribble ends. The constructor subscribes this rule to every avatar's action
 * events and makes every team an observer of its results. A dribble's Start clears the touch
 * flags. Its Event moment stuns opponents in range through ProceedDribble. Its End sends a Dribble
 * or DodgeTackle stat and a Success result if anyone was touched. ApplyRule counts each stun down
 * once per frame and resets the avatar when the time runs out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sports;
using JalbeVio;
using Sports.Observation;
using MelvoNia.Constants;
using PassToTen.Avatar;
using PassToTen.Observation;

namespace PassToTen.Rules
{
    using Game = MelvoNia.Constants.Game;
    using Event = MelvoNia.Constants.Event;
    /// <summary>
    /// Description of PinkGangDribbleRule.
    /// </summary>
    public class PinkGangDribbleRule : Ruler, Sports.Observation.IObjectObserver<AvatarActionEvent>
    {

        /// <summary>
        /// Squared radius (1.2 × 1.2 = 1.44), so range checks can compare squared distances without
        /// taking a square root.
        /// </summary>
        private readonly float c_PinkGangDribbleSqrRadius;
        /// <summary>
        /// Set to 1.2 in the constructor, the same value as the radius, and counted down by
        /// Time.deltaTime in ApplyRule.
        /// </summary>
        private readonly float c_PinkGangDribbleStunDuration;
        /// <summary>
        /// Angle in degrees of the frontal cone. It is used only when c_Consider360 is false; with
        /// it true, as set here, every direction around the dribbler counts.
        /// </summary>
        private readonly float c_PinkGangDribbleAngle;
        private readonly bool c_Consider360;

        private const float c_PinkGangDribbleRadius = 1.2f;

        /// <summary>
        /// Maps each stunned opponent to its remaining stun time. An avatar appears at most once,
        /// so a second touch during a stun does not extend it.
        /// </summary>
        private Dictionary<IAvatar, float> m_StunnedAvatars;
        /// <summary>
        /// Scratch buffers that are filled and emptied within each ApplyRule call, so the stun
        /// dictionary is not changed while its keys are being enumerated.
        /// </summary>
        private Dictionary<IAvatar, float> m_StunnedAvatarsUpdate;
        private List<IAvatar> m_ToUnstun;


        private NotifierManager m_NotifierManager;
        private ActionResultObservable m_ActionResult;

        /// <summary>
        /// Per-dribble flags. ProceedDribble sets them, SpecialSkillIncrease reads and clears them
        /// at the dribble's end, and they are also cleared at its start.
        /// </summary>
        private bool m_HasTouched;
        private bool m_Dodged;

        #region Core
        /// <summary>
        /// Next time rule is applied, pink gang dribble effect starts.
        /// </summary>
        public PinkGangDribbleRule(DataTable dataTable)
            : base(dataTable)
        {
            c_PinkGangDribbleSqrRadius = c_PinkGangDribbleRadius * c_PinkGangDribbleRadius;
            c_PinkGangDribbleStunDuration = c_PinkGangDribbleRadius;
            c_PinkGangDribbleAngle = 30f;
            c_Consider360 = true;

            // Subscribing to each avatar's action events is what brings ProceedControllerChange
            // into play; this loop runs once, at construction.
            foreach (Avatar.IAvatar avatar in m_DataTable.Avatars)
            {
                avatar.AddAvatarActionObserver(this);
            }

            m_StunnedAvatars = new Dictionary<IAvatar, float>();
            m_StunnedAvatarsUpdate = new Dictionary<IAvatar, float>();
            m_ToUnstun = new List<IAvatar>();

            Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);
            m_ActionResult = new ActionResultObservable();

            // Each team becomes an observer of the dribble results that SpecialSkillIncrease
            // sends.
            foreach (Team.ITeam team in m_DataTable.Teams)
            {
                AddActionResultObserver(team);
            }
        }
        #endregion

        #region ARule Members

        public override void UpdateRule()
        {

        }

        public override void ApplyRule()
        {

			// Example: at 60 frames per second (deltaTime about 0.0167), a 1.2 second stun expires
			// after about 72 calls; then the avatar is removed and Reset is called on it.
			foreach(IAvatar avatar in m_StunnedAvatars.Keys)
			{
				float duration = m_StunnedAvatars[avatar] - Time.deltaTime;
				if (duration <= 0f)
					m_ToUnstun.Add(avatar);
				else
					m_StunnedAvatarsUpdate.Add(avatar, duration);
			}

			// Done outside a loop for the foreach not to be modified during its execution
			foreach(IAvatar avatar in m_ToUnstun)
			{
				m_StunnedAvatars.Remove(avatar);
				avatar.Reset();
			}
			// The shortened times are written back only after the first loop has finished
			// enumerating the keys.
			foreach(IAvatar avatar in m_StunnedAvatarsUpdate.Keys)
			{
				m_StunnedAvatars[avatar] = m_StunnedAvatarsUpdate[avatar];
			}

			// Both buffers are cleared so the next call starts empty; otherwise the next Add would
			// throw on a duplicate key.
			m_StunnedAvatarsUpdate.Clear();
			m_ToUnstun.Clear();
        }
        #endregion

        public void AddActionResultObserver(IObjectObserver<ActionResultEvent> actionResultObserver)
        {
            m_ActionResult.AddObserver(actionResultObserver);
        }

        // Stuns opponents close to the dribbler
        private void ProceedDribble(IAvatar catcher)
        {


            // Do it only for opponents
            IAvatar[] avatars = catcher.Team.OpponentTeam.Avatars;

			// Only the catcher's opposing team is scanned, so teammates are never stunned.
			for (int avatarCount = 0; avatarCount < avatars.Length; avatarCount++)
			{
                IAvatar avatar = avatars[avatarCount];
                // The test point sits 0.55 units from the dribbler toward the opponent. Example:
                // an opponent 1.5 units away is 0.95 from that point, inside 1.2. One 2.0 units
                // away is 1.45 from it and outside. The reach along that line is therefore 1.75
                // units.
                Vector3 centrecapsule = catcher.Position + (avatar.Position - catcher.Position).NormalizedSafe() * 0.55f;
			    float sqDistance =  (avatar.Position - centrecapsule).sqrMagnitude;

                if (sqDistance <= c_PinkGangDribbleSqrRadius)
                {
                    bool tackle = true;

                    // afterDir works out to 1.4 × Forward, so the angle is measured against the
                    // dribbler's facing. The opponent must be in front (dot ≥ 0) and within 30
                    // degrees of that facing.
                    if (!c_Consider360)
                    {
                        Vector3 avatarDirection = avatar.Position - catcher.Position;
                        Vector3 afterBodyDir = catcher.Position + catcher.Forward;
                        Vector3 bodyPoint = catcher.Position - catcher.Forward * 0.4f; 
                        Vector3 afterDir = afterBodyDir - bodyPoint;
                        float angle = Mathf.Abs(Vector3.Angle(avatarDirection, afterDir));
                        float dot = Vector3.Dot(avatarDirection.NormalizedSafe(), catcher.Forward);
                        tackle = dot >= 0f && angle < c_PinkGangDribbleAngle;
                    }

                    if (tackle)
                    {
                        // A tackling opponent caught in range marks the whole dribble as a dodge,
                        // which changes the stat sent at the end.
                        if (avatar.IsTackling())
                        {
                            m_Dodged = true;
                        }

                        // Opponents who are already stunned keep their running timer and get no
                        // second Curtsy, yet they still count as touched.
                        if (!m_StunnedAvatars.ContainsKey(avatar))
                        {
                            avatar.Curtsy();
                            m_StunnedAvatars.Add(avatar, c_PinkGangDribbleStunDuration);
                        }

                        m_HasTouched = true;
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is sent unless at least one opponent was touched during the dribble, and a dodge
        /// takes priority over a plain dribble. The flags are cleared in either case.
        /// </summary>
        private void SpecialSkillIncrease(IAvatar catcher)
        {
            if (m_HasTouched)
            {
                if (m_Dodged)
                {
                    m_NotifierManager.SendEvent(Event.EEvent.Stats_Dodge, new object[] { catcher });
                    // The shared result event object is filled in field by field and then pushed
                    // to the registered observers.
                    m_ActionResult.Event.Action = Game.EAction.DodgeTackle;
                }
                else
                {
                    m_NotifierManager.SendEvent(Event.EEvent.Stats_Dribble, new object[] { catcher });
                    m_ActionResult.Event.Action = Game.EAction.Dribble;
                }

                m_ActionResult.Event.Value = ActionResultEvent.EValue.Success;
                m_ActionResult.Event.Avatar = catcher;
                m_ActionResult.NotifyObserversOnEvent();
            }

            m_Dodged = false;
            m_HasTouched = false;

        }

		// Inherited from IObjectObserver<AvatarActionEvent>

		#region IObjectObserver implementation
		
		public void NotifyObserverAdded (IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{
			
		}
		
		public void NotifyObserverRemoved (IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{
			
		}
		
		public void NotifyEventRegisterNeeded (AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.RegisterToEvent(this, ProceedControllerChange);
		}
		
		public void NotifyEventUnregisterNeeded (AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.UnregisterFromEvent(this, ProceedControllerChange);
		}
		
		#endregion

        private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner,AvatarActionEvent evt)
        {

			switch(evt.m_Action)
			{
		        case AvatarActionEvent.EValue.Dribble:
			        // Only Pink Gang dribbles are handled; other dribbles and other actions pass
			        // through unchanged. The flags describe a single dribble only if its Start,
			        // Event and End arrive in that order.
			        if (evt.m_AvatarCaller.GetDribble() == Game.ETeam.PinkGang)
			        {
						if (evt.m_Time == AvatarActionEvent.ETime.Start)
						{
							m_Dodged = m_HasTouched = false;
						}

				        if (evt.m_Time == AvatarActionEvent.ETime.Event)
				        {
					        ProceedDribble(evt.m_AvatarCaller);
				        }
				        if (evt.m_Time == AvatarActionEvent.ETime.End)
				        {
					        SpecialSkillIncrease(evt.m_AvatarCaller);
				        }

			        }
			        break;
            }
        }
    }
}
