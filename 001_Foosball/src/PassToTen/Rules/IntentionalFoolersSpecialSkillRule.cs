/*
 * Makes an avatar whose SpecialSkillAvailable() returns IntentionalFoolers knock down the
 * opponents in front of it for as long as its skill runs. Every knocked-down avatar then slides
 * along a stored direction until it stops falling. ProceedControllerChange sets m_Fooler on the
 * skill's Event moment and clears it on the End moment. UpdateRule reads m_Fooler each frame to
 * pick victims, then runs the falling step over the m_Falling, m_FallDirection and m_NextFalling
 * dictionaries.
 */
using PassToTen.Avatar;
using PassToTen.Observation;
using MelvoNia.Constants;

using Sports.Observation;

using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;
using JalbeVio.Sound;

using System.Collections.Generic;

namespace PassToTen.Rules
{
    using Game = MelvoNia.Constants.Game;
    public class IntentionalFoolersSpecialSkillRule : Ruler, IObjectObserver<AvatarActionEvent>
    {
        /// <summary>
        /// Slide speed in units per second; at a deltaTime of 0.02 a falling avatar moves 0.1
        /// units.
        /// </summary>
        private const float c_ProjectionSpeed = 5.0f;

        /// <summary>
        /// Reach of the skill, compared as 2 × 2 = 4 against the squared distance.
        /// </summary>
        private const float c_ProjectionRadius = 2.0f;

        //Hot falling
        private Dictionary<IAvatar, bool> m_Falling;
	    private Dictionary<IAvatar, Vector3> m_FallDirection;
	    private Dictionary<IAvatar, bool> m_NextFalling;

        /// <summary>
        /// Avatar whose skill is running, or null; only one is tracked at a time.
        /// </summary>
        private IAvatar m_Fooler;

        public IntentionalFoolersSpecialSkillRule(DataTable dataTable)
            : base(dataTable)
        {
            //Hot falling
            m_Falling = new Dictionary<IAvatar, bool>();
            m_NextFalling = new Dictionary<IAvatar, bool>();
            m_FallDirection = new Dictionary<IAvatar, Vector3>();
            // Each avatar gets entries up front, so the dictionary reads below find a key for any
            // avatar of the data table.
            foreach (IAvatar avatar in m_DataTable.Avatars)
            {
                avatar.AddAvatarActionObserver(this);
                m_Falling[avatar] = false;
                m_FallDirection[avatar] = avatar.Forward;
            }
        }

        public override void UpdateRule()
        {

            // Victims are tested every frame while the skill runs, so FallOnContact is called
            // again on each frame an opponent stays in range and ahead.
            if (m_Fooler != null)
            {
                IAvatar[] avatars = m_Fooler.Team.OpponentTeam.Avatars;

                for (int i = 0; i < avatars.Length; ++i)
                {
                    IAvatar avatar = avatars[i];
                    float sqrDistance = (avatar.Position - m_Fooler.Position).sqrMagnitude;

                    // Example: an opponent 1.5 units away gives 2.25 ≤ 4 and is tested further;
                    // one 2.5 units away gives 6.25 and is skipped.
                    if (sqrDistance > c_ProjectionRadius * c_ProjectionRadius)
                        continue;

                    Vector3 dirToPlayer = (avatar.Position - m_Fooler.Position).NormalizedSafe();

                    // Only opponents in the half-plane ahead of the fooler's facing are hit; one
                    // exactly beside it gives a dot of 0 and still counts.
                    if (Vector3.Dot(m_Fooler.Forward, dirToPlayer) >= 0)
                    {
                        m_Falling[avatar] = true;

                        // A tackling opponent falls backward along its own facing; others fall
                        // forward if they face away from the fooler and backward if they face it,
                        // so each is pushed away from the fooler along its own axis.
                        if (avatar.IsTackling())
                        {
                            avatar.FallOnContact(-avatar.Forward);
                            m_FallDirection[avatar] = -avatar.Forward;
                        }
                        else
                        {
                            float forwardAngle = Vector3.Dot((avatar.Position - m_Fooler.Position).NormalizedSafe(), avatar.Forward);

                            if (forwardAngle >= 0)
                            {
                                avatar.FallOnContact(avatar.Forward);
                                m_FallDirection[avatar] = avatar.Forward;
                            }
                            else
                            {
                                avatar.FallOnContact(-avatar.Forward);
                                m_FallDirection[avatar] = -avatar.Forward;
                            }
                        }
                    }
                }
            }

            //Hot falling
            foreach (IAvatar avatar in m_Falling.Keys)
            {
                if (m_Falling[avatar])
                {
                    // A slide lasts only while the avatar is both falling and projectable.
                    bool isFalling = avatar.IsFalling() && avatar.IsProjectable();
                    if (isFalling)
                        avatar.Transform.position = avatar.Transform.position + (m_FallDirection[avatar] * c_ProjectionSpeed * Time.deltaTime);
                    m_NextFalling[avatar] = isFalling;
                }
            }
            // Flags are written back after the enumeration of m_Falling.Keys has ended, so that
            // dictionary is not changed while it is being enumerated.
            foreach (IAvatar avatar in m_NextFalling.Keys)
            {
                m_Falling[avatar] = m_NextFalling[avatar];
            }
            m_NextFalling.Clear();
        }

        public override void ApplyRule()
        {
        }


        void ProceedEvent(IAvatar foolers, IAvatar faller)
        {
            IAvatar avatar = faller;
            if (avatar.IsTackling())
            {
                avatar.FallOnContact(-avatar.Forward);
            }
            else
            {
                float forwardAngle = Vector3.Dot((avatar.Position - foolers.Position).NormalizedSafe(), avatar.Forward);

                if (forwardAngle >= 0)
                {
                    avatar.FallOnContact(avatar.Forward);
                    m_FallDirection[avatar] = avatar.Forward;
                }
                else
                {
                    avatar.FallOnContact(-avatar.Forward);
                    m_FallDirection[avatar] = -avatar.Forward;
                }
            }
            m_Falling[avatar] = true;
        }

        void ProceedStartEvent(IAvatar fooler)
        {
            // A new start replaces any fooler already being tracked.
            m_Fooler = fooler;
        }

        void ProceedEndEvent(IAvatar fooler)
        {
            // Reference check, so an End from a different avatar does not cancel the tracked
            // fooler.
            if (object.ReferenceEquals(fooler, m_Fooler))
                m_Fooler = null;
        }
        
        public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {
        }

        public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {
        }

        public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            // The handler registered here must match the one removed in
            // NotifyEventUnregisterNeeded.
            observableObject.RegisterToEvent(this, ProceedControllerChange);
        }

        public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, ProceedControllerChange);
        }

        private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            switch (evt.m_Action)
            {
                case AvatarActionEvent.EValue.SpecialSkill:
                    // Only skill actions whose caller's SpecialSkillAvailable() returns
                    // IntentionalFoolers matter; the Event moment starts the effect and the End
                    // moment stops it.
                    if (evt.m_AvatarCaller.SpecialSkillAvailable() == Game.ETeam.IntentionalFoolers)
                    {
                        if (evt.m_Time == AvatarActionEvent.ETime.Event)
                        {
                            ProceedStartEvent(evt.m_AvatarCaller);
                        }

                        if (evt.m_Time == AvatarActionEvent.ETime.End)
                        {
                            ProceedEndEvent(evt.m_AvatarCaller);
                        }
                    }
                    break;
            }
        }
    }
}
