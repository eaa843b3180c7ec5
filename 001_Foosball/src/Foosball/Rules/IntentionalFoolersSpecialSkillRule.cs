using System.Collections.Generic;
using UnityEngine;

using Foosball.Avatar;
using Foosball.Observation;
using Foosball.Team;

using Sports.Observation;

using pG = MelvoNia.Constants;

namespace Foosball.Rules
{
    /// <summary>
    /// Clase que maneja el poder especial de los equipos de Intentional Fooler
    /// </summary>
    public class IntentionalFoolersSpecialSkillRule : Ruler, IObjectObserver<AvatarActionEvent>
    {
        #region constants
        /// <summary>
        /// Velocidad del desplazamiento de la caida de los avatares que son atacados por el especial.
        /// </summary>
        private const float c_ProjectionSpeed = 5.0f;

        /// <summary>
        /// Radio de la proyección desde el avatar que activa el especial.
        /// </summary>
        private const float c_ProjectionRadius = 2.0f;
        #endregion

        #region private members
        /// <summary>
        /// Colección de los avatares que pueden caer
        /// </summary>
        Dictionary<IAvatar, bool> m_Falling;

        /// <summary>
        /// Colección de las direcciones de caída de cada avatar
        /// </summary>
        Dictionary<IAvatar, Vector3> m_FallDirection;

        /// <summary>
        /// Colección de los avatares que pueden caer?
        /// </summary>
        Dictionary<IAvatar, bool> m_NextFalling;

        /// <summary>
        /// Avatar que se encuentra activando la habilidad.
        /// </summary>
        IAvatar m_Fooler;
        #endregion

        #region contructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataTable">Tabla de datos.</param>
        public IntentionalFoolersSpecialSkillRule(DataTable dataTable)
        : base(dataTable)
        {
            // m_Falling holds which avatars are being pushed. m_FallDirection holds where each one
            // is pushed, and m_NextFalling stages the next values of m_Falling.
            m_Falling = new Dictionary<IAvatar, bool>();
            m_NextFalling = new Dictionary<IAvatar, bool>();
            m_FallDirection = new Dictionary<IAvatar, Vector3>();

            foreach (IAvatar avatar in m_DataTable.Avatars)
            {
                avatar.AddAvatarActionObserver(this);
                m_Falling[avatar] = false;
                // Until a hit sets it, the fall direction is the avatar's forward.
                m_FallDirection[avatar] = avatar.Forward;
            }
        }
        #endregion
        #region overrides
        /// <see cref="Ruler.UpdateRule()"/>
        public override void UpdateRule()
        {
            // m_Fooler is set only between the Update and End events of the skill, so hits are
            // checked every frame in that window.
            if (m_Fooler != null)
            {
                IAvatar[] avatarsFromContraryTeam = m_Fooler.Team.OpponentTeam.Avatars;
                for (int i = 1; i < avatarsFromContraryTeam.Length; ++i)
                {
                    IAvatar avatar = avatarsFromContraryTeam[i];
                    float distance = (avatar.Position - m_Fooler.Position).sqrMagnitude;
                    if (distance <= c_ProjectionRadius * c_ProjectionRadius)
                    {
                        Vector3 unitary = (avatar.Position - m_Fooler.Position).NormalizedSafe();
                        // Only opponents in the half-space in front of the fooler are hit, meaning
                        // within 90 degrees of its forward.
                        if (Vector3.Dot(m_Fooler.Forward, unitary) >= 0.0f)
                        {
                            m_Falling[avatar] = true;

                            if (avatar.IsTackling())
                            {
                                // A tackling avatar falls backwards, and its stored push direction
                                // follows that fall.
                                avatar.FallOnContact(-avatar.Forward);
                                m_FallDirection[avatar] = -avatar.Forward;
                            }
                            else if (Vector3.Dot((avatar.Position - m_Fooler.Position).NormalizedSafe(), avatar.Forward) >= 0.0f)
                            {
                                // The avatar falls along whichever of its own forward or backward
                                // axes points away from the fooler.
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

            // New flags go into m_NextFalling because writing to m_Falling while enumerating its
            // Keys would invalidate the enumerator.
            foreach (IAvatar avatar in m_Falling.Keys)
            {
                if (m_Falling[avatar])
                {
                    bool checkFall = avatar.IsFalling() && avatar.IsProjectable();

                    if (checkFall)
                    {
                        // The avatar moves 5 units per second in its fall direction only while it
                        // is both falling and projectable. Once either stops, its flag is cleared.
                        avatar.Transform.position += m_FallDirection[avatar] * c_ProjectionSpeed * Time.deltaTime;
                    }

                    m_NextFalling[avatar] = checkFall;
                }
            }

            foreach (IAvatar avatar in m_NextFalling.Keys)
            {
                m_Falling[avatar] = m_NextFalling[avatar];
            }
            m_NextFalling.Clear();

        }
        /// <see cref="Ruler.ApplyRule()"/>
        public override void ApplyRule()
        {

        }
        #endregion

        #region private methods
        /// <summary>
        /// Proceder cuando se activa el poder.
        /// </summary>
        /// <param name="foolers">Avatar que activó el poder.</param>
        /// <param name="faller">Avatar contrario al avatar que activó el poder.</param>
        private void ProceedEvent(IAvatar foolers, IAvatar faller)
        {
            IAvatar avatar = faller;
            if (avatar.IsTackling())
            {
                avatar.FallOnContact(-avatar.Forward);
            }
            else if (Vector3.Dot((avatar.Position - foolers.Position).NormalizedSafe(), avatar.Forward) >= 0.0f)
            {
                avatar.FallOnContact(avatar.Forward);
                m_FallDirection[avatar] = avatar.Forward;
            }
            else
            {
                avatar.FallOnContact(-avatar.Forward);
                m_FallDirection[avatar] = -avatar.Forward;
            }

            // This marks the avatar so that UpdateRule pushes it while it falls.
            m_Falling[avatar] = true;
        }

        /// <summary>
        /// Proceder al iniciar el desarrollo del poder.
        /// </summary>
        /// <param name="fooler">Avatar que activó el poder.</param>
        private void ProceedStartEvent(IAvatar fooler)
        {
            m_Fooler = fooler;
        }

        /// <summary>
        /// Procesar el fin del desarrollo del poder
        /// </summary>
        /// <param name="fooler">Avatar que activó el poder.</param>
        private void ProceedEndEvent(IAvatar fooler)
        {
            // Only the avatar that started the skill can end it, so an End event from another
            // avatar leaves m_Fooler set.
            if (fooler == m_Fooler)
            {
                m_Fooler = null;
            }
        }

        #endregion

        #region IObjectObserver<AvatarActionEvent> implementation
        /// <see cref="IObjectObserver.NotifyObserverAdded(IObjectObserver, AObservableObject)"/>
        public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {

        }

        /// <see cref="IObjectObserver.NotifyObserverRemoved(IObjectObserver, AObservableObject)"/>
        public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {

        }

        /// <see cref="IObjectObserver.NotifyEventRegisterNeeded(AObservableObject)"/>
        public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            observableObject.RegisterToEvent(this, ProceedControllerChange);
        }

        /// <see cref="IObjectObserver.NotifyEventUnregisterNeeded(AObservableObject)"/>
        public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, ProceedControllerChange);
        }

        private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            switch (evt.m_Action)
            {
                case AvatarActionEvent.EValue.SpecialSkill:
                    // This reacts only to the Intentional Foolers team. The Event phase starts
                    // the skill and the End phase finishes it.
                    if (evt.m_AvatarCaller.SpecialSkillAvailable() == pG.Game.ETeam.IntentionalFoolers)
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

        #endregion
    }
}
