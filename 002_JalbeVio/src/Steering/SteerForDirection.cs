using UnityEngine;

namespace JalbeVio.Steering
{
    /// <summary>
    /// Classe utilisée pour contrôler le comportement d'un véhicule dans une direction précise
    /// </summary>
    [RequireComponent(typeof(Vehicle))]
    [AddComponentMenu("FenmetraTools/Steering/Steer/SteerForDirection")]
    public class SteerForDirection : Steer
    {
        [SerializeField]
        private Vector3 m_Direction;


        public Vector3 Direction {
            get { return m_Direction; }
            set { m_Direction = value; }
        }


        /// <summary>
        /// Méthode qui appelle l'algorythme de steering orientée ici sur le pointage de direction
        /// </summary>
        /// <returns>La force résultante du calcul du comportement</returns>
        protected override Vector3 CalculateForce()
        {
            Vector3 forward = transform.forward;
            // The stored direction is overwritten with the filtered value on every call. Forward
            // is filtered the same way, so the angle compares like with like.
            m_Direction = Vehicle.ApplyIgnorance(m_Direction);
            forward = Vehicle.ApplyIgnorance(forward);

            // Success is raised when no direction is set or forward is within 1 degree of it. The
            // force is still returned, so steering continues.
            if (m_Direction == Vector3.zero || Vector3.Angle(m_Direction, forward) <= 1f)
                Success();

            // Seeking a point one direction length ahead of the vehicle turns a seek into steering
            // along the direction.
            return Vehicle.GetSeekForce(Vehicle.Position + m_Direction, 0);
        }

        /// <summary>
        /// Méthode d'affichage debug du pointage direction
        /// </summary>
        public override void DrawGUI()
        {
            GUI.color = Color.magenta;
            // Needs Camera.main. Screen y is flipped because GUI rects start top-left, while
            // WorldToScreenPoint starts bottom-left.
            Vector3 screenPos =  Camera.main.WorldToScreenPoint(Vehicle.Position + m_Direction);
            GUI.Label(new Rect(screenPos.x, Screen.height - screenPos.y, 250, 30), "Direction");
            GUI.color = Color.white;
        }

        /// <summary>
        /// Méthode d'affichage debug du pointage du véhicule
        /// </summary>
        public override void DrawGizmos()
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawLine(Vehicle.Position, Vehicle.Position + m_Direction);
        }
    }
}
