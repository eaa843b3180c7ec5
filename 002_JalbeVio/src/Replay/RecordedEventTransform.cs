/*
 * Holds one replay sample of a Transform: a bit mask says which position, rotation and scale
 * components were captured, and a flat float list holds their values in a fixed order. The
 * Position, Rotation and Scale setters append whole groups. The getters and
 * InterpolateBetweenPrevAndNext decode the list through GetAttributesInVector, which walks the
 * mask bits in that same order. During replay ApplyAction blends from the previous sample to this
 * one, or snaps to this one when there is no previous sample.
 */
using System.Collections.Generic;
using UnityEngine;
namespace JalbeVio.Replay
{
    public class RecordedEventTransform : RecordedEventBase
    {
        protected Transform m_Trans = null;

        /// <summary>
        /// Uses the bit values of EventRecorderTransform.EAttribute; each set bit means the
        /// matching value is present in m_Attributes.
        /// </summary>
        protected int m_AttributeMask;

        /// <summary>
        /// Values are stored as position X,Y,Z, then rotation X,Y,Z as Euler degrees, then scale
        /// X,Y,Z, skipping any component whose bit is clear.
        /// </summary>
        protected List<float> m_Attributes = new List<float>();
        public List<float> Attributes { get { return m_Attributes; } set { m_Attributes = value; } }

        public int AttributeMask { get { return m_AttributeMask; } set { m_AttributeMask = value; } }

        public RecordedEventTransform(RecorderManager recorderManager, ReplayManager replayManager)
            : base(recorderManager, replayManager)
        { }

        /// <summary>
        /// Clearing the mask and the list together keeps them in step; this is needed before
        /// filling a sample again through the setters.
        /// </summary>
        public void CleanAttributes()
        {
            m_AttributeMask = 0;
            m_Attributes.Clear();
        }

        public Vector3 Position
        {
            get
            {
                Vector3 pos;
                Vector3 rot;
                Vector3 scale;
                GetAttributesInVector(out pos, out rot, out scale);
                return pos;
            }
            set
            {
                // Position comes first in the read order, so it can only be written into an empty
                // list; otherwise the setter logs and leaves the sample unchanged.
                if (m_Attributes.Count > 0)
                {
                    Logger.Log("Error", "The attributes list is not empty. Please clean it before recording new attributes and outer to the recording order.");
                    return;
                }

                // Marks all three position bits, matching the three values appended below.
                RecordAttribute(EventRecorderTransform.EAttribute.Position);
                Vector3 pos = value;
                m_Attributes.Add(pos.x);
                m_Attributes.Add(pos.y);
                m_Attributes.Add(pos.z);
            }
        }

        public Quaternion Rotation
        {
            get
            {
                Vector3 pos;
                Vector3 rot;
                Vector3 scale;
                GetAttributesInVector(out pos, out rot, out scale);
                // The stored values are Euler angles in degrees, rebuilt into a quaternion here.
                return Quaternion.Euler(rot);
            }
            set
            {
                if (m_Attributes.Count > 9)
                {
                    Logger.Log("Error", "The attributes list is full. Please clean it before recording new attributes and outer to the recording order.");
                    return;
                }

                // Set Rotation after Position and before Scale: values are appended in call order
                // but read back in mask order.
                RecordAttribute(EventRecorderTransform.EAttribute.Rotation);
                Vector3 rot = value.eulerAngles;
                m_Attributes.Add(rot.x);
                m_Attributes.Add(rot.y);
                m_Attributes.Add(rot.z);
            }
        }

        public Vector3 Scale
        {
            get
            {
                Vector3 pos;
                Vector3 rot;
                Vector3 scale;
                GetAttributesInVector(out pos, out rot, out scale);
                return scale;
            }
            set
            {
                if (m_Attributes.Count > 9)
                {
                    Logger.Log("Error", "The attributes list is full. Please clean it before recording new attributes and outer to the recording order.");
                    return;
                }

                RecordAttribute(EventRecorderTransform.EAttribute.Scale);
                Vector3 scale = value;
                m_Attributes.Add(scale.x);
                m_Attributes.Add(scale.y);
                m_Attributes.Add(scale.z);
            }
        }

        public Transform Transform
        {
            get { return m_Trans; }
            set { m_Trans = value; }
        }

        #region RecordedAction Methods
        /// <summary>
        /// Nothing happens without a target Transform; t is the blend factor from the previous
        /// sample (0) to this one (1).
        /// </summary>
        public override void ApplyAction(float t)
        {
            if (m_Trans == null)
                return;

            InterpolateBetweenPrevAndNext(t);
        }

        public override void InterpolateBetweenPrevAndNext(float t)
        {
            Vector3 pos, rot, scale;
            bool setPos, setRot, setScale;
            GetAttributesInVector(out pos, out rot, out scale, out setPos, out setRot, out setScale);

            // With no previous sample there is nothing to blend from, so the recorded groups are
            // applied as they are.
            if (m_PreviousRecordedEvent == null)
            {
                if (setPos)
                    m_Trans.position = pos;
                if (setRot)
                    m_Trans.rotation = Quaternion.Euler(rot);
                if (setScale)
                    m_Trans.localScale = scale;
            }
            else
            {
                // The previous sample must also be a RecordedEventTransform, since the cast gives
                // null otherwise.
                RecordedEventTransform immediateTransAction = (m_PreviousRecordedEvent as RecordedEventTransform);

                Vector3 aPos;
                Vector3 aRot;
                Vector3 aScale;
                immediateTransAction.GetAttributesInVector(out aPos, out aRot, out aScale, out setPos, out setRot, out setScale);

                Quaternion quatA = Quaternion.Euler(rot);
                Quaternion quatB = Quaternion.Euler(aRot);

                if (setPos)
                    m_Trans.position = Vector3.Lerp(aPos, pos, t);
                // Rotations are blended as quaternions, not as raw Euler angles, which would jump
                // where the angles wrap at 360.
                if (setRot)
                    m_Trans.rotation = Quaternion.Lerp(quatB, quatA, t);
                if (setScale)
                    m_Trans.localScale = Vector3.Lerp(aScale, scale, t);
            }
        }
        #endregion

        #region Protected methods
        protected void GetAttributesInVector(out Vector3 pos, out Vector3 rot, out Vector3 scale)
        {
            bool setPos, setRot, setScale;
            GetAttributesInVector(out pos, out rot, out scale, out setPos, out setRot, out setScale);
        }

        /// <summary>
        /// Components without a bit fall back to the target's current world position, rotation and
        /// local scale, or to zero, zero and one when there is no target. Each flag turns true if
        /// any component of its group was read from the list.
        /// </summary>
        protected void GetAttributesInVector(out Vector3 pos, out Vector3 rot, out Vector3 scale, out bool setPos, out bool setRot, out bool setScale)
        {
            setPos = false;
            setRot = false;
            setScale = false;
            float posX = 0.0f;
            float posY = 0.0f;
            float posZ = 0.0f;
            float rotX = 0.0f;
            float rotY = 0.0f;
            float rotZ = 0.0f;
            float scaleX = 1.0f;
            float scaleY = 1.0f;
            float scaleZ = 1.0f;

            if (m_Trans)
            {
                posX = m_Trans.position.x;
                posY = m_Trans.position.y;
                posZ = m_Trans.position.z;

                rotX = m_Trans.rotation.eulerAngles.x;
                rotY = m_Trans.rotation.eulerAngles.y;
                rotZ = m_Trans.rotation.eulerAngles.z;

                scaleX = m_Trans.localScale.x;
                scaleY = m_Trans.localScale.y;
                scaleZ = m_Trans.localScale.z;
            }

            // idx advances only for set bits, so the list must hold exactly the values the mask
            // announces, in this order. Example: mask PosAndRot and list [1,2,3,10,20,30] give pos
            // (1,2,3) and rot (10,20,30), with scale taken from the target.
            int idx = 0;

            if ((m_AttributeMask & (int)EventRecorderTransform.EAttribute.PositionX) > 0)
            {
                posX = m_Attributes[idx++];
                setPos = true;
            }
            if ((m_AttributeMask & (int)EventRecorderTransform.EAttribute.PositionY) > 0)
            {
                posY = m_Attributes[idx++];
                setPos = true;
            }
            if ((m_AttributeMask & (int)EventRecorderTransform.EAttribute.PositionZ) > 0)
            {
                posZ = m_Attributes[idx++];
                setPos = true;
            }

            if ((m_AttributeMask & (int)EventRecorderTransform.EAttribute.RotationX) > 0)
            {
                rotX = m_Attributes[idx++];
                setRot = true;
            }
            if ((m_AttributeMask & (int)EventRecorderTransform.EAttribute.RotationY) > 0)
            {
                rotY = m_Attributes[idx++];
                setRot = true;
            }
            if ((m_AttributeMask & (int)EventRecorderTransform.EAttribute.RotationZ) > 0)
            {
                rotZ = m_Attributes[idx++];
                setRot = true;
            }

            if ((m_AttributeMask & (int)EventRecorderTransform.EAttribute.ScaleX) > 0)
            {
                scaleX = m_Attributes[idx++];
                setScale = true;
            }
            if ((m_AttributeMask & (int)EventRecorderTransform.EAttribute.ScaleY) > 0)
            {
                scaleY = m_Attributes[idx++];
                setScale = true;
            }
            if ((m_AttributeMask & (int)EventRecorderTransform.EAttribute.ScaleZ) > 0)
            {
                scaleZ = m_Attributes[idx++];
                setScale = true;
            }

            pos = new Vector3(posX, posY, posZ);
            rot = new Vector3(rotX, rotY, rotZ);
            scale = new Vector3(scaleX, scaleY, scaleZ);
        }

        /// <summary>
        /// Check if an attribute passed as paramter is recorded into the record
        /// </summary>
        /// <param name="attribute">Attribute to check</param>
        protected bool IsAttributeRecorded(EventRecorderTransform.EAttribute attribute)
        {
            // Any overlap counts, so asking for Position returns true even if only PositionY is
            // set.
            return (m_AttributeMask & (int)attribute) > 0;
        }

        /// <summary>
        /// Make the recorder record that one more attribute
        /// </summary>
        /// <param name="attribute">Attribute to record</param>
        protected void RecordAttribute(EventRecorderTransform.EAttribute attribute)
        {
            // This only sets bits and leaves the list untouched, so the caller must append the
            // matching values.
            m_AttributeMask |= (int)attribute;
        }

        /// <summary>
        /// Make the recorder stop recording one attribute
        /// </summary>
        protected void RemoveAttributeFromRecording(EventRecorderTransform.EAttribute attribute)
        {
            m_AttributeMask &= ~(int)attribute;
        }
        #endregion
    }
}
