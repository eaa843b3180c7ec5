/*
 * Camera state that moves the camera toward the target plus an offset, clamped per axis into a
 * box, then turns it to face the target. OnGUI lets the offset, bounds and smoothing be edited at
 * run time, and OnDrawGizmos draws the offset line and the box during play.
 */
using UnityEngine;
using JalbeVio;

namespace Sports.Camera
{
	public class TrackingLimitedState: CameraState
	{
		#region Attributs
		protected Vector3 m_Offset;
		protected Vector3 m_CoordMin = Vector3.zero;
		protected Vector3 m_CoordMax = Vector3.zero;
		protected float m_SmoothFactor;
		#endregion

		#region Unity3D related functions
		public TrackingLimitedState(Transform target, Vector3 offset, Vector3 coordMin, Vector3 coordMax, float smoothFactor) : base(target)
		{
			m_Offset = offset;
			m_CoordMin = coordMin;
			m_CoordMax = coordMax;
			m_SmoothFactor = smoothFactor;
		}
		#endregion

		#region CameraState implementation

		public override void Update ()
		{
			//On s'assure que la position de la cible soit dans les limites du champ de vision, son positionnement le long des axes est limité par:
			Vector3 final_position = m_Target.position + m_Offset;
			// The clamp applies to the camera position, not the target, so the camera halts at the
			// box edge; a target at x = 15 with zero offset and CoordMax.x = 10 puts the camera at
			// x = 10.
			final_position.x = Mathf.Clamp(final_position.x, m_CoordMin.x, m_CoordMax.x);
			final_position.y = Mathf.Clamp(final_position.y, m_CoordMin.y, m_CoordMax.y);
			final_position.z = Mathf.Clamp(final_position.z, m_CoordMin.z, m_CoordMax.z);

			m_Camera.transform.MoveTowards(final_position, m_SmoothFactor);
			// The look point shares the camera's x, so the camera faces within the y–z plane and
			// never turns sideways along x.
			m_Camera.transform.LookAt(new Vector3(m_Camera.transform.position.x, m_Target.position.y, m_Target.position.z), Vector3.up);
		}
		#endregion
		
		#region IStateGUI Members

		public override void  OnGUI()
		{
		    GUILayout.BeginHorizontal(GUILayout.Height(25));
		    m_Offset = GUILayoutTools.VectorField("Offset", m_Offset);
			m_CoordMin = GUILayoutTools.VectorField("CoordMin", m_CoordMin);
			m_CoordMax = GUILayoutTools.VectorField("CoordMax", m_CoordMax);
		    m_SmoothFactor = GUILayoutTools.FloatField("SmoothFactor", m_SmoothFactor);	    
		    GUILayout.EndHorizontal();
		}
		#endregion
		
		#region IGizmos implementation
		public override void  OnDrawGizmos()
		{
		    if(!Application.isPlaying)
				return;
		    Gizmos.color = Color.green;
		    Gizmos.DrawLine(m_Target.position, m_Target.position + m_Offset);


			Gizmos.color = Color.yellow;
			Vector3 center = (m_CoordMin + m_CoordMax);
			Gizmos.DrawWireCube(center/2, m_CoordMax-m_CoordMin);
		}
		#endregion
	}
}
