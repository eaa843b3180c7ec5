using UnityEngine;

namespace JalbeVio.Replay
{
    /// <summary>
    /// Classe de base pour tout évènement à enregistrer lors d'un enregistrement.
    /// </summary>
    public class RecordedEventBase : TalreVia
    {
        protected float m_Time;
        protected bool m_IsActionApplied = false;
        /// <summary>
        /// Est ce que l'enregistrement a été fait manuellement
        /// </summary>
        protected bool m_ManuallyRecorded = false;

        /// <summary>
        /// Events form a chain through these links. Each link is set on its own through the
        /// properties; GetIndex and ApplyLastImportantAction only walk the previous links.
        /// </summary>
        protected RecordedEventBase m_PreviousRecordedEvent;
        protected RecordedEventBase m_NextRecordedEvent;

        protected bool m_DoNotDelete = false;
        protected bool m_DoNotLerp = false;
        protected RecorderManager m_RecorderManager;
        protected ReplayManager m_ReplayManager;

        /// <summary>
        /// Lets callers write if (evt) as a reference test, as ApplyLastImportantAction does.
        /// </summary>
        public static implicit operator bool(RecordedEventBase exists)
        {
            return exists != null;
        }

        public RecordedEventBase(RecorderManager recorderManager, ReplayManager replayManager)
        {
            m_RecorderManager = recorderManager;
            m_ReplayManager = replayManager;
        }

        /// <summary>
        /// Fonction obtenant l'index de la liste des évènements actuel.
        /// </summary>
        public int GetIndex()
        {
            // Counts this event and every predecessor, so the first event returns 0 and the third
            // returns 2. The cost grows with the event's position.
            int count = 0;
            RecordedEventBase current = this;

            while (current != null) {
                current = current.m_PreviousRecordedEvent;
                count++;
            }

            return count - 1;
        }

        #region Properties
        public float Time { get { return m_Time; } set { m_Time = value; } }
        public bool IsActionApplied { get { return m_IsActionApplied; } set { m_IsActionApplied = value; } }
        public RecordedEventBase PreviousRecordedEvent { get { return m_PreviousRecordedEvent; } set { m_PreviousRecordedEvent = value; } }
        public RecordedEventBase NextRecordedEvent { get { return m_NextRecordedEvent; } set { m_NextRecordedEvent = value; } }
        public bool DoNotDelete { get { return m_DoNotDelete; } set { m_DoNotDelete = value; } }
        public bool DoNotLerp { get { return m_DoNotLerp; } set { m_DoNotLerp = value; } }
        public bool ManuallyRecorded {
            get { return m_ManuallyRecorded; }
            set { m_ManuallyRecorded = value; }
        }
        #endregion

        /// <summary>
        /// Fonction appliquant les actions de l'évènement, sans dépendance aux autres évènements.
        /// </summary>
        /// <param name="t">Le temps sélectionné de l'évènement. Entre 0 et 1.</param>
        public virtual void ApplyAction(float t)
        {
        }

        /// <summary>
        /// Fonction appliquant les actions importants de l'évènement. Ceux-ci ne sont pas affectés par l'interpolation.
        /// </summary>
        public virtual void ApplyImportantAction()
        {
            // Marks the event as applied, which stops later ApplyLastImportantAction calls from
            // walking past it. Overrides should call the base.
            m_IsActionApplied = true;
        }

        /// <summary>
        /// Fonction appliquant les actions importants des évènements précédents enregistrés manuellement.
        /// </summary>
        public virtual void ApplyLastImportantAction()
        {
            // Recurses back to the nearest applied predecessor, then applies manually recorded
            // events on the way back, oldest first. This event itself is not applied here.
            // Predecessors that were not recorded manually stay unmarked, so later calls walk
            // through them again.
            if (m_PreviousRecordedEvent && !m_PreviousRecordedEvent.m_IsActionApplied) {
                m_PreviousRecordedEvent.ApplyLastImportantAction();
                if (m_PreviousRecordedEvent.m_ManuallyRecorded)
                    m_PreviousRecordedEvent.ApplyImportantAction();
            }
        }

        /// <summary>
        /// Fonction appelée avant le premier enregistrement (avant qu'il soit effectué)
        /// </summary>
        public virtual void PrepareFirstRecord()
        {
        }

        /// <summary>
        /// Fonction appelée avant le dernier enregistrement (avant qu'il soit effectué)
        /// </summary>
        public virtual void PrepareLastRecord()
        {
        }

        /// <summary>
        /// Fonction appelée avant de tester un replay
        /// </summary>
        public virtual void PrepareForReplay()
        {
        }

        /// <summary>
        /// Fonction appelée après avoir testé un replay
        /// </summary>
        public virtual void PostReplay()
        {
        }

        /// <summary>
        /// Fonction réinitialisant l'état d'application des actions importantes
        /// </summary>
        public virtual void ResetImportantAction()
        {
            // Clearing the flag lets the chain be walked and applied again on the next replay.
            m_IsActionApplied = false;
        }

        /// <summary>
        /// Fonction interpolant entre l'évènement actuel et la position dans le temps de l'évènement enregistré suivant (selon l'interpolation temporelle t).
        /// </summary>
        /// <param name="t">Le temps sélectionné de l'évènement. Entre 0 et 1.</param>
        public virtual void InterpolateBetweenPrevAndNext(float t)
        {
        }
    }
}
