using UnityEngine;

namespace JalbeVio.Steering
{
    /// <summary>
    /// Classe dérivée utilisée pour contrôler le comportement d'un véhicule qui ne doit pas sortir d'une zone rectangulaire donnée
    /// </summary>
    [RequireComponent(typeof(Vehicle))]
    [AddComponentMenu("FenmetraTools/Steering/Steer/SteerForForbiddenZone")]
    public class SteerForForbiddenZone : Steer
    {
        /// <summary>
        /// Bounds lie in the XZ plane: the y of each Vector2 is read as world z, both in the edge
        /// tests and in the gizmo. Min is expected below Max on each axis, or the gizmo size turns
        /// negative.
        /// </summary>
        [SerializeField]
        private Vector2 m_MinBounds;
        [SerializeField]
        private Vector2 m_MaxBounds;
        /// <summary>
        /// Widens the zone on every side. Seek targets sit on the widened edge, so MinBounds.x 0
        /// with Margin 1 aims at x = -1.
        /// </summary>
        [SerializeField]
        private float m_Margin = 1;
        /// <summary>
        /// Seconds ahead used to predict the position tested against the edges; a larger value
        /// reacts earlier.
        /// </summary>
        [SerializeField]
        private float m_PredictionTime = 0.25f;

        public Vector2 MinBounds { get { return m_MinBounds; } set { m_MinBounds = value; } }
        public Vector2 MaxBounds { get { return m_MaxBounds; } set { m_MaxBounds = value; } }
        public float Margin { get { return m_Margin; } set { m_Margin = value; } }



        /// <summary>
        /// Méthode qui appelle l'algorythme de steering orientée ici sur la zone interdite
        /// </summary>
        /// <returns>La force résultante du calcul du comportement</returns>
        protected override Vector3 CalculateForce()
        {
            // calcul de la position future du véhicule
            Vector3 futurePos = Vehicle.PredictFuturePosition(m_PredictionTime);

            // X edges are tested before Z edges, and only the first matching test produces a force
            // in a given call.
            Vector3 desiredVelocity = Vector3.zero;
            // la force pour empecher la sortie de l'autre côté
            if (futurePos.x > m_MinBounds.x - m_Margin && Vehicle.Position.x < m_MaxBounds.x + m_Margin)
                return Vehicle.GetSeekForce(new Vector3(m_MinBounds.x - m_Margin, futurePos.y, futurePos.z), float.MinValue);
            else if (futurePos.x < m_MaxBounds.x + m_Margin && Vehicle.Position.x > m_MinBounds.x - m_Margin)
                return  Vehicle.GetSeekForce(new Vector3(m_MaxBounds.x + m_Margin, futurePos.y, futurePos.z), float.MinValue);
            // la force pour empêcher la sortie de l'autre côté
            else if (futurePos.z > m_MinBounds.y - m_Margin && Vehicle.Position.z < m_MaxBounds.y + m_Margin)
                return Vehicle.GetSeekForce(new Vector3(futurePos.x, futurePos.y, m_MinBounds.y - m_Margin), float.MinValue);
            else if (futurePos.z < m_MaxBounds.y + m_Margin && Vehicle.Position.z > m_MinBounds.y - m_Margin)
                return Vehicle.GetSeekForce(new Vector3(futurePos.x, futurePos.y, m_MaxBounds.y + m_Margin), float.MinValue);
            
            // si on ne sort pas de la frontière
            else
            {
                if ((desiredVelocity - Vector3.zero).sqrMagnitude < 0.01f)
                    Success();
                // None of the edge tests matched, so this behaviour adds no force.
                return Vector3.zero;
            }
        }

        /// <summary>
        /// Méthode d'affichage debug
        /// </summary>
        public override void DrawGUI()
        {
        }

        /// <summary>
        /// Méthode d'affichage debug de la zone
        /// </summary>
        public override void DrawGizmos()
        {
            // The gizmo is flat at height 0 and leaves out Margin. Min (0,0) and Max (10,4) give
            // center (5,0,2) and size (10,0,4).
            Vector3 center = new Vector3((m_MaxBounds.x + m_MinBounds.x) / 2, 0, (m_MaxBounds.y + m_MinBounds.y) / 2);
            Vector3 size = new Vector3(m_MaxBounds.x - m_MinBounds.x, 0, m_MaxBounds.y - m_MinBounds.y);

            Gizmos.color = Color.yellow;
            Gizmos.DrawWireCube(center, size);
        }

    }
}
