using UnityEngine;
namespace JalbeVio.Replay
{
    /// <summary>
    /// Samples one Transform into a new RecordedEventTransform each time Record is called.
    /// </summary>
    public class EventRecorderTransform : EventRecorderBase
    {
        /// <summary>
        /// Attributes of the transform able to be recorded
        /// </summary>
        public enum EAttribute
        {
            /// <summary>
            /// Bit 0 is unused and the highest bit is 1 &lt;&lt; 9, so the "&gt; 0" mask tests
            /// never see a negative value. Group values add or remove all three components in one
            /// call.
            /// </summary>
            None = 0,
            PositionX = 1 << 1,
            PositionY = 1 << 2,
            PositionZ = 1 << 3,
            Position = PositionX | PositionY | PositionZ,

            RotationX = 1 << 4,
            RotationY = 1 << 5,
            RotationZ = 1 << 6,
            Rotation = RotationX | RotationY | RotationZ,

            ScaleX = 1 << 7,
            ScaleY = 1 << 8,
            ScaleZ = 1 << 9,
            Scale = ScaleX | ScaleY | ScaleZ,

            PosAndRot = Position | Rotation,
            Transform = Position | Rotation | Scale,
        }

        #region Fields
        protected Transform m_Trans = null;
        public Transform Trans { get { return m_Trans; } set { m_Trans = value; } }

        /// <summary>
        /// Flag indicating what the recorder should record in the attributes array.
        /// By default everything will be recorded except scale.
        /// </summary>
        protected int m_AttributeMask = (int)EAttribute.PosAndRot;

        #endregion

        #region Public Methods
        /// <summary>
        /// Create a recorder for the given transform, recording position and rotation by default.
        /// </summary>
        /// <param name="t">Transfrom on wich the action will take place</param>
        /// <param name="recorderManager">Recorder manager</param>
        /// <param name="replayManager">Replay manager</param>
        public EventRecorderTransform(Transform t, RecorderManager recorderManager, ReplayManager replayManager)
            : base(recorderManager, replayManager)
        {
            m_Trans = t;
        }

        /// <summary>
        /// The listed attributes are OR-ed onto the default PosAndRot mask. Position and rotation
        /// stay recorded unless removed with RemoveAttributeFromRecording, and a null array keeps
        /// the default.
        /// </summary>
        public EventRecorderTransform(Transform t, EAttribute[] attributes, RecorderManager recorderManager, ReplayManager replayManager)
            : base(recorderManager, replayManager)
        {
            m_Trans = t;

            if (attributes == null)
                return;
            for (int i = 0; i < attributes.Length; ++i)
                RecordAttribute(attributes[i]);
        }

        /// <summary>
        /// The attribute is added to PosAndRot, not substituted for it.
        /// </summary>
        public EventRecorderTransform(Transform t, EAttribute attribute, RecorderManager recorderManager, ReplayManager replayManager)
            : base(recorderManager, replayManager)
        {
            m_Trans = t;
            RecordAttribute(attribute);
        }
        #endregion

        #region EventRecorder Methods

        /// <summary>
        /// Returns null and records nothing when no transform is set.
        /// </summary>
        public override RecordedEventBase Record()
        {
            if (m_Trans != null)
            {
                RecordedEventTransform action = new RecordedEventTransform(m_RecorderManager, m_ReplayManager);
                BaseRecord(action);
                return action;
            }
            return null;
        }

        /// <summary>
        /// The argument must be a RecordedEventTransform and Trans must be non-null; only Record
        /// checks the transform.
        /// </summary>
        public override void BaseRecord(RecordedEventBase newActionBase)
        {
            // Recast the newActionBase to a recordedActionTransform
            RecordedEventTransform action = newActionBase as RecordedEventTransform;
            // The Add calls below follow bit order, which is the order
            // RecordedEventTransform.GetAttributesInVector reads them back in, so keep the two in
            // step.
            action.AttributeMask = m_AttributeMask;

            if (IsAttributeRecorded(EAttribute.PositionX))
            {
                action.Attributes.Add(m_Trans.position.x);
            }
            if (IsAttributeRecorded(EAttribute.PositionY))
            {
                action.Attributes.Add(m_Trans.position.y);
            }
            if (IsAttributeRecorded(EAttribute.PositionZ))
            {
                action.Attributes.Add(m_Trans.position.z);
            }
            if (IsAttributeRecorded(EAttribute.RotationX))
            {
                // Rotation is stored as Euler angles in degrees.
                action.Attributes.Add(m_Trans.rotation.eulerAngles.x);
            }
            if (IsAttributeRecorded(EAttribute.RotationY))
            {
                action.Attributes.Add(m_Trans.rotation.eulerAngles.y);
            }
            if (IsAttributeRecorded(EAttribute.RotationZ))
            {
                action.Attributes.Add(m_Trans.rotation.eulerAngles.z);
            }
            if (IsAttributeRecorded(EAttribute.ScaleX))
            {
                action.Attributes.Add(m_Trans.localScale.x);
            }
            if (IsAttributeRecorded(EAttribute.ScaleY))
            {
                action.Attributes.Add(m_Trans.localScale.y);
            }
            if (IsAttributeRecorded(EAttribute.ScaleZ))
            {
                action.Attributes.Add(m_Trans.localScale.z);
            }
            action.Transform = m_Trans;

            // record the time
            action.Time = Time.time;
            // record the action
            LinkerRecordedEvent(action);
        }

        /// <summary>
        /// Check if an attribute passed as paramter is recorded into the record
        /// </summary>
        /// <param name="attribute">Attribute to check</param>
        public bool IsAttributeRecorded(EAttribute attribute)
        {
            // True for a group value as soon as any one of its bits is set.
            return (m_AttributeMask & (int)attribute) > 0;
        }

        /// <summary>
        /// Make the recorder record that one more attribute
        /// </summary>
        /// <param name="attribute">Attribute to record</param>
        public void RecordAttribute(EAttribute attribute)
        {
            m_AttributeMask |= (int)attribute;
        }

        /// <summary>
        /// Make the recorder stop recording one attribute
        /// </summary>
        public void RemoveAttributeFromRecording(EAttribute attribute)
        {
            m_AttributeMask &= ~(int)attribute;
        }
        #endregion
    }
}
