/*
 * Steering behaviour that drives a Vehicle away from a threat position. Each step asks the vehicle
 * for a flee force using the squared safe distance and reports Success once that force is zero.
 * The debug drawing labels the threat and shows the distance still to cover.
 */
using UnityEngine;

namespace JalbeVio.Steering
{
	[AddComponentMenu( "FenmetraTools/Steering/Steer/SteerForFlee" )]
	[RequireComponent( typeof( Vehicle ) )]
	public class SteerForFlee : Steer
	{
		[SerializeField]
		private Vector3 m_Menace; // The position to flee from.

		[SerializeField]
		private Transform m_MenaceTransform; // An optional Transform. If given it will override the vector3.

		[SerializeField]
		private float m_SqrSafeDistance; // The distance max that the agent will be affected by the menace.

		protected override Vector3 CalculateForce()
		{
			// Far enough: stop
			Vector3 flee = Vehicle.GetFleeForce( Menace, m_SqrSafeDistance );
			if( flee == Vector3.zero ) {
				Success();
			}

			return flee;
		}

		#region Gizmos

		public override void DrawGUI()
		{
			// Draw menace pos
			GUI.color = Color.red;
			Vector3 menacePosScreen = Camera.main.WorldToScreenPoint( Menace );
			// Screen points count y from the bottom while GUI rectangles count from the top, so y
			// is flipped here.
			GUI.Label( new Rect( menacePosScreen.x, Screen.height - menacePosScreen.y, 250, 30 ), "Flee" );
			GUI.color = Color.white;
		}

		public override void DrawGizmos()
		{
			Vector3 dist = Vehicle.Position - Menace;
			if( dist.sqrMagnitude < m_SqrSafeDistance ) {
				// With a safe distance of 5 and the vehicle 3 units away, this draws a 2-unit red
				// line pointing away from the threat.
				float distanceToCover = SafeDistance - dist.magnitude;
				Gizmos.color = Color.red;
				Gizmos.DrawLine( Vehicle.Position, Vehicle.Position + ( dist.normalized * distanceToCover ) );
			}
		}

		#endregion

		/// <summary>
		/// An assigned Transform takes priority. The setter writes only m_Menace, so setting Menace
		/// has no visible effect while a Transform is set.
		/// </summary>
		public Vector3 Menace { get { return ( m_MenaceTransform != null ) ? m_MenaceTransform.position : m_Menace; } set { m_Menace = value; } }
		public Transform MenaceTransform { get { return m_MenaceTransform; } set { m_MenaceTransform = value; } }
		public float SqrSafeDistance { get { return Mathf.Max( m_SqrSafeDistance, 0.01f ); } set { m_SqrSafeDistance = Mathf.Max( value, 0.01f ); } }
		/// <summary>
		/// Both setters keep the stored square at 0.01 or more. Setting SafeDistance to 4 stores
		/// 16.
		/// </summary>
		public float SafeDistance { get { return Mathf.Sqrt( m_SqrSafeDistance ); } set { m_SqrSafeDistance = Mathf.Clamp( value * value, 0.01f, float.MaxValue ); } }
	}
}
