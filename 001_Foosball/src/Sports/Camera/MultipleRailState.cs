using JalbeVio;
using JalbeVio.FSM;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sports.Camera
{
	/// <summary>
	/// Slides the camera along a polyline rail toward the target's nearest point on it, looking at
	/// the target. A ringed rail also joins the last point to the first.
	/// </summary>
	class MultipleRailState : CameraState
	{
		private List<Vector3>	m_RailTrack;
		
		private Vector3 	m_RailStart = Vector3.zero;
		private Vector3 	m_RailDir = Vector3.forward;
		private float 		m_RailLength = 1.0f;

		private Vector3 	m_TargetDir = Vector3.right;
		private Vector3 	m_TargetProjection = Vector3.zero;
		private float 		m_CurrentDist = float.MaxValue;

		/// <summary>
		/// Never cleared in this class, so the nearest-segment search runs every frame.
		/// </summary>
		private bool 	m_IsIntransitionzone = true;
		
		private bool	m_IsRinged;
		
		private float	m_SmoothFactor;
		private bool	m_KeepPerpendicular;
		
		private int		m_CurrentTrack;
		
		private UnityEngine.Camera	m_camera;
	
		public 	MultipleRailState( Transform target, List<Vector3 > railTrack, bool isRinged, float smoothFactor, bool keepPerpendicular ) : base (target)
		{
			// The list is held, not copied, so later changes to it are seen in following frames.
			m_RailTrack = railTrack;
			m_SmoothFactor = smoothFactor;
			m_KeepPerpendicular = keepPerpendicular;
			m_IsRinged = isRinged;	
		}
		
		public override void Update ()
		{
			if( m_IsIntransitionzone )
			{
				// Only the current segment and its two neighbours are tested, so a target that
				// jumps several segments is caught up over several frames.
				int APriori = m_CurrentTrack; // we be easy on the cycles

				m_CurrentDist = float.MaxValue;

				// test distance from current track and the two nearest

				for( int i = APriori - 1 ; i < APriori +2; i++ )
				{
					// With four points and current track 2, i runs from 1 to 3. It tests [1,2] and
					// [2,3], and i = 3 only counts on a ring, as [3,0].
					if( i > -1 &&  i < m_RailTrack.Count -1 ) // normal operation, test segment [i ; i+1]
					{
						ComputeDistance(i, i+1);
					}
					else if( m_IsRinged ) // edge conditions on a ringed track
					{
						// Both i = -1 and i = Count-1 mean the closing segment, so it can be
						// tested twice in one frame.
						if ( i == -1 | i == m_RailTrack.Count-1 ) // segment [count-1 ; 0]
						{
							ComputeDistance(m_RailTrack.Count-1, 0);
						}
						else if ( i == m_RailTrack.Count) // segment [0 ; 1]
						{
							// Reached only when the current track is Count-1, the closing segment.
							ComputeDistance(0, 1);
						}
					}
				}
			}	
			
			ComputeView();
		}
		
		public override void OnGUI ()
		{
			GUILayout.BeginHorizontal(GUILayout.Height(25));
				// Smoothing and perpendicular mode can be tuned live from the GUI.
				m_SmoothFactor = GUILayoutTools.FloatField ("SmoothFactor",  m_SmoothFactor);
				m_KeepPerpendicular = GUILayout.Toggle( m_KeepPerpendicular, "KeepPerpendicular" );
			GUILayout.EndHorizontal();
		}

		public override void OnDrawGizmos ()
		{
			if( !Application.isPlaying )
				return;
			
			Gizmos.color = Color.blue;
			
			if( m_RailTrack != null && m_RailTrack.Count !=0 )
			{
				for (int i = 0 ; i < m_RailTrack.Count ; i++) 
				{
					if ( i < m_RailTrack.Count-1 ) 
					{
						Gizmos.DrawLine(m_RailTrack[i],m_RailTrack[i+1]); 
					}
					else if ( m_IsRinged ) 
					{
						Gizmos.DrawLine(m_RailTrack[i],m_RailTrack[0] ); 
					}
				}
			}
		}
		
		protected void ComputeView()
		{
			m_TargetDir = m_Target.position - m_RailStart;
			
			// our target is past the end of the current track
			
			float proj = Vector3.Dot( m_TargetDir, m_RailDir);
							
			if( proj < 0 ) // target is before current segment ?
			{
				// Stepping moves only one segment and returns, so the camera holds still this
				// frame. These steps never wrap around a ring; at the ends the projection is
				// clamped instead.
				if ( m_CurrentTrack > 0 ) // we are not at the first position of the smooth motion
				{
					m_CurrentTrack--;
					m_RailStart = m_RailTrack[m_CurrentTrack]; 
					m_RailDir = ( m_RailTrack[m_CurrentTrack+1] - m_RailStart );
					m_RailLength = m_RailDir.magnitude;
					m_RailDir = m_RailDir.NormalizedSafe();
				
					return;
				}
			}
			else if( proj > m_RailLength ) // target is after current segment ? proj greater than distance between start and end of segment)
			{
				if ( m_CurrentTrack < m_RailTrack.Count-2 )	 // we are not at the end of the smooth motion
				{
					m_CurrentTrack++;
					m_RailStart = m_RailTrack[m_CurrentTrack];
					m_RailDir = ( m_RailTrack[m_CurrentTrack+1] - m_RailStart );
					m_RailLength = m_RailDir.magnitude;
					m_RailDir = m_RailDir.NormalizedSafe();
				
					m_TargetDir = m_Target.position - m_RailStart;
					proj = Vector3.Dot( m_TargetDir, m_RailDir );
				}
			}
  
			// Clamping makes the camera stop at the ends of the segment instead of running past
			// them.
			if ( proj < 0 )							// set current projection of the target on the track segment - [0; Length]
			{
				proj = 0;
			}
			else if (  proj > m_RailLength ) 
			{ 
				proj = m_RailLength;
			}
			
			m_TargetProjection = m_RailStart;
			m_TargetProjection += ( proj * m_RailDir);
		
			if( m_KeepPerpendicular )																															// camera keeps perpendicular to track
			{
				// The step size is smoothFactor times deltaTime, so smoothing 8 at 60 fps gives
				// about 0.13 per frame.
				m_Camera.transform.MoveTowards( m_TargetProjection, m_SmoothFactor * Time.deltaTime);  												// move camera toward perpendicular
				// The look point takes the camera's own x, so the view direction has no x part and
				// the camera only pitches to follow the target.
				m_Camera.transform.LookAt( new Vector3( m_Camera.transform.position.x, m_Target.position.y, m_Target.position.z ), Vector3.up );		// rotate camera to watch the target
			}
			else 
			{
				m_Camera.transform.MoveTowards( m_TargetProjection, m_SmoothFactor * Time.deltaTime);           // move camera toward projection
				m_Camera.transform.LookAt( m_Target.position, Vector3.up );					// rotate camera to watch the target
			}

		}
		
		protected void ComputeDistance(int railStart, int railEnd )
		{
			Vector3 railDir;
			
			Vector3 thisRailStart = m_RailTrack[railStart];
			railDir = m_RailTrack[railEnd] - thisRailStart;
			
			float railLength = railDir.magnitude;
				
			railDir = railDir.NormalizedSafe();
			
			m_TargetDir = m_Target.position - thisRailStart;
				
			float proj = Vector3.Dot( m_TargetDir, railDir);
				
			if ( proj < 0 )							// set current projection of the target on the track segment - [0; Length]
			{
				proj = 0;
			}
			else if (  proj > railLength ) 
			{ 
				proj = railLength;
			}
		
			// Reuses m_TargetProjection to hold the vector from the nearest point on the segment
			// to the target; its length is the distance.
			m_TargetProjection = m_TargetDir - (proj * railDir );
			
			// Strictly less, so on a tie the segment tested first is kept.
			if ( m_TargetProjection.magnitude < m_CurrentDist )
			{
				m_CurrentDist = m_TargetProjection.magnitude;
				
				m_RailStart = thisRailStart;
				m_RailDir = railDir;
				m_RailLength = railLength;
				
				m_CurrentTrack = railStart;
			}
		}
		
		public bool KeepPerpendicular
		{
			get
			{
				return m_KeepPerpendicular;
			}
			set
			{
				m_KeepPerpendicular = value;
			}
		}
	}
}
