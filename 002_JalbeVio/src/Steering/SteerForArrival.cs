using UnityEngine;

namespace JalbeVio.Steering
{
    /// <summary>
    /// Classe utilisée pour contrôler le comportement d'arrivée d'un véhicule à une position donnée ou sur un transform
    /// </summary>
    [RequireComponent(typeof(Vehicle))]
    [AddComponentMenu("FenmetraTools/Steering/Steer/SteerForArrival")]
    public class SteerForArrival : Steer
    {
        /// <summary>
        /// CalculateForce reads these fields directly in places, so the property clamps only cover
        /// values written through the properties.
        /// </summary>
        [SerializeField]
        private float m_StartBrakeDistance = 0;
        /// <summary>
        /// Kept squared so distance checks avoid a square root. The 0.01 floor in the property
        /// means a catch radius of at least 0.1.
        /// </summary>
        [SerializeField]
        private float m_SqrCatchDistance = 0;

        [SerializeField]
        private Vector3 m_Target;
        [SerializeField]
        private Transform m_TargetTransform;


        /// <summary>
        /// Cache interne de la distance à partir de laquelle le véhicule commence à freiner
        /// Mise à jour uniquement par la propriété associée. La variable ne peut pas être plus petite que 0.
        /// </summary>
        public float StartBrakeDistance {
            get { return Mathf.Max(m_StartBrakeDistance, 0); }
            set { m_StartBrakeDistance = Mathf.Max(value, 0); }
        }

        /// <summary>
        /// Cache interne de la distance carré à partir de laquelle le véhicule est considéré comme étant arrivé
        /// Mise à jour uniquement par la propriété associée. La variable ne peut pas être plus petite que 0.
        /// </summary>
        public float SqrCatchDistance {
            get { return Mathf.Max(m_SqrCatchDistance, 0.01f); }
            set { m_SqrCatchDistance = Mathf.Max(value, 0.01f); }
        }

        /// <summary>
        /// La distance à partir de laquelle le véhicule est considéré comme étant arrivé
        /// Mise à jour uniquement par la propriété associée. La variable SqrCatchDistance ne peut pas être plus petite que 0.
        /// </summary>
        public float CatchDistance {
            get { return Mathf.Sqrt(m_SqrCatchDistance); }
            // The value is squared before storing: 3 stores 9. It gets the same 0.01 floor as
            // SqrCatchDistance.
            set { m_SqrCatchDistance = Mathf.Clamp(value * value, 0.01f, float.MaxValue); }
        }

        /// <summary>
        /// Vecteur3 de la cible cherchée
        /// </summary>
        public Vector3 Target {
            get
            {
                // A set TargetTransform takes priority. m_Target is kept but ignored until the
                // transform is cleared or destroyed, since Unity's null check also covers
                // destroyed objects.
                return (m_TargetTransform != null) ? m_TargetTransform.position : m_Target;
            }
            set
            {
                m_Target = value;
            }
        }

        /// <summary>
        /// Transform de la cible cherchée
        /// </summary>
        public Transform TargetTransform {
            get
            {
                return m_TargetTransform;
            }
            set
            {
                m_TargetTransform = value;
            }
        }

        /// <summary>
        /// Méthode qui appelle l'algorythme de steering orientée ici sur le pointage d'arrivée
        /// </summary>
        /// <returns>La force résultante du calcul du comportement</returns>
        protected override Vector3 CalculateForce()
        {
            Vector3 desiredVelocity = Target - Vehicle.Position;

            // Used both for the braking ratio and to normalise the direction below.
            float distance = desiredVelocity.magnitude;

            // si on est en dehors du cercle de frein
            if (distance > m_StartBrakeDistance)
            {
                desiredVelocity = Vehicle.GetSeekForce(Target, m_SqrCatchDistance);
            }
            else
            {
                // Speed falls linearly inside the brake radius: MaxSpeed 10, brake distance 5 and
                // distance 2 give 4. The next line caps ratios above 1.
                float speed = Vehicle.MaxSpeed * (distance / m_StartBrakeDistance);
                speed = (speed > Vehicle.MaxSpeed) ? Vehicle.MaxSpeed : speed;

                desiredVelocity = speed * (desiredVelocity / distance);

                // cible atteinte
                if (distance * distance < SqrCatchDistance)
                {
                    Success();
                    return Vector3.zero;
                }
                // Inside the brake circle the desired velocity is turned into a steering force,
                // instead of seeking the target.
                desiredVelocity = Vehicle.GetForceToTargetVelocity(desiredVelocity);
            }

            return desiredVelocity;
        }

        /// <summary>
        /// Méthode d'affichage debug du pointage d'arrivée
        /// </summary>
        public override void DrawGUI()
        {
            GUI.color = Color.cyan + Color.gray;
            Vector3 screenPos = Camera.main.WorldToScreenPoint(Target);
            GUI.Label(new Rect(screenPos.x, Screen.height - screenPos.y, 250, 30), "Arrival");
            GUI.color = Color.white;
        }

        /// <summary>
        /// Méthode d'affichage debug du pointage du véhicule
        /// </summary>
        public override void DrawGizmos()
        {
            Vector3 dist = Target - Vehicle.Position;

            float magnitude = dist.magnitude;

            // si on est en dehors du cercle de frein
            if (magnitude > m_StartBrakeDistance)
            {
                Gizmos.color = Color.blue;
                dist -= dist.normalized * m_StartBrakeDistance;
                Gizmos.DrawLine(Vehicle.Position, Vehicle.Position + dist - dist.normalized * m_StartBrakeDistance);
                Gizmos.color = Color.cyan + Color.gray;
                // This segment runs from the target back toward the vehicle, one brake distance
                // long, marking the braking zone.
                Gizmos.DrawLine(Target, Target - dist.normalized * m_StartBrakeDistance);
            }
            else
            {
                Gizmos.color = Color.cyan + Color.gray;
                dist -= dist.normalized * CatchDistance;
                Gizmos.DrawLine(Vehicle.Position, Vehicle.Position + dist);
            }
        }
    }
}
