/*
 * A steering behaviour that pulls its Vehicle toward a point, either a fixed position or a
 * followed transform, shifted by an offset. Each CalculateForce asks the Vehicle for a seek force
 * using the squared catch distance and reports Success when that force comes back as zero. The
 * catch distance is stored squared and kept at 0.01 or more through both setters. DrawGUI and
 * DrawGizmos show the same offset target for debugging.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace JalbeVio.Steering
{
    [AddComponentMenu("FenmetraTools/Steering/Steer/SteerForSeek")]
    [RequireComponent(typeof(Vehicle))]
    public class SteerForSeek : Steer
    {
        [SerializeField]
        private float m_SqrCatchDistance;
        [SerializeField]
        private Vector3 m_Target;
        [SerializeField]
        private Vector3 m_Offset;
        [SerializeField]
        private Transform m_TargetTransform;

        protected override Vector3 CalculateForce()
        {
            // A zero vector from GetSeekForce is treated as arrival, and the zero force is still
            // returned for that step.
            Vector3 desired = Vehicle.GetSeekForce(Target + m_Offset, SqrCatchDistance);

            if (desired == Vector3.zero)
            {
                Success();
            }

            return desired;
        }

        public override void DrawGUI()
        {
            GUI.color = Color.blue;
            // Screen points have y measured from the bottom while GUI rectangles measure it from
            // the top, hence Screen.height minus y.
            Vector3 middle = Camera.main.WorldToScreenPoint(Target + m_Offset);
            GUI.Label(new Rect(middle.x, Screen.height - middle.y, 250, 30), "Seek");
            GUI.color = Color.white;
        }

        public override void DrawGizmos()
        {
            Gizmos.color = Color.blue;

            Vector3 toTarget = Target + m_Offset - Vehicle.Position;
            // The gizmo line stops CatchDistance short of the target. CatchDistance takes the
            // square root of the raw field, so a field of 0 draws the line all the way to the
            // target.
            toTarget -= toTarget.normalized * CatchDistance;
            Gizmos.DrawLine(Vehicle.Position, Vehicle.Position + toTarget);
        }

        public float SqrCatchDistance
        {
            // Example: a serialized value of 0 reads back as 0.01, so GetSeekForce never receives
            // zero.
            get { return Mathf.Max(m_SqrCatchDistance, 0.01f); }
            set { m_SqrCatchDistance = Mathf.Max(value, 0.01f); }
        }

        public float CatchDistance
        {
            get { return Mathf.Sqrt(m_SqrCatchDistance); }
            // Example: setting 2 stores 4, while setting 0.05 gives 0.0025, which is clamped to
            // 0.01 and reads back as 0.1.
            set { m_SqrCatchDistance = Mathf.Clamp(value * value, 0.01f, float.MaxValue); }
        }

        //The point to seek towards
        public Vector3 Target
        {
            get
            {
                // Unity's null check also treats a destroyed transform as null, so the target
                // falls back to the stored position.
                if (m_TargetTransform != null)
                {
                    return m_TargetTransform.position;
                }
                else
                {
                    return m_Target;
                }
            }
            set { m_Target = value; }
        }

        //The target transform overrides the static target position
        public Transform TargetTransform
        {
            get { return m_TargetTransform; }
            set { m_TargetTransform = value; }
        }

        //The offset from the target
        public Vector3 Offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }
    }
}
