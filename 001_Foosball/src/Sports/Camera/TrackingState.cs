/*
 * Camera state that moves toward the target plus an offset and smoothly turns to face the target,
 * both using the same smoothing factor. In world space the offset is added as is; in self space it
 * follows the target's right, up and forward axes, so it turns with the target. OnGUI toggles
 * between the two spaces, and OnDrawGizmos draws the resulting offset line during play.
 */
using UnityEngine;
using JalbeVio;

namespace Sports.Camera
{
	public class TrackingState : CameraState {
		#region Attributs
		private Vector3 m_Offset;
		private Space m_TypeSpace;
		private float m_SmoothFactor;
		#endregion

		#region Unity3D related functions

		public TrackingState(Transform target, Vector3 offset, Space typeSpace, float smoothFactor) : base(target)
		{
			m_Offset = offset;
			m_TypeSpace = typeSpace;
			m_SmoothFactor = smoothFactor;
		}
		#endregion

		#region CameraState implementation

		public override void Update ()
		{
			// Pour simplifier
			Vector3 final_position = m_Target.position;
			// In self space an offset of (0, 2, -5) stays 2 units above and 5 behind the target
			// whichever way it faces.
			if (m_TypeSpace == Space.World)
			{
				final_position += m_Offset;
			}
			else if (m_TypeSpace == Space.Self)
			{
				//Les axes sont inversés sur la camera.
				final_position += m_Target.right * m_Offset.x;
				final_position += m_Target.up * m_Offset.y;
				final_position += m_Target.forward * m_Offset.z;
			}

			m_Camera.transform.MoveTowards(final_position, m_SmoothFactor);
			m_Camera.transform.SmoothLookAt(m_Target.position, Vector3.up, m_SmoothFactor);
		}
		#endregion
		
		#region IStateGUI Members
		
		public override void  OnGUI()
		{
		    GUILayout.BeginHorizontal(GUILayout.Height(25));
		    m_Offset = GUILayoutTools.VectorField("Offset", m_Offset);
		    // Unchecking the toggle selects Self, so any GUI edit leaves one of the two spaces
		    // set.
		    bool worldSpace = GUILayout.Toggle(m_TypeSpace == Space.World, "WorldSpace");
		    if(worldSpace)
		    	m_TypeSpace = Space.World;
		    else
		    	m_TypeSpace = Space.Self;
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
		if (m_TypeSpace == Space.World)
		{
			Gizmos.DrawLine(m_Target.position, m_Target.position + m_Offset);
		}
		else if (m_TypeSpace == Space.Self)
		{
			//Les axes sont inversés sur la camera.
			Vector3 final_position = m_Target.right * m_Offset.x;
			final_position += m_Target.up * m_Offset.y;
			final_position += m_Target.forward * m_Offset.z;
			// Draws the same target-relative offset that Update adds in self space.
			Gizmos.DrawLine(m_Target.position, m_Target.position + final_position);
		}
	}
	#endregion
	
	}
}
