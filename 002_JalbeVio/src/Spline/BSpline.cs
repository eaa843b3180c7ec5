/*
 * Builds a uniform quadratic B-spline from this object's children, another transform's children or
 * a given list, samples it into a polyline of vertices, and moves a transform along that polyline.
 * Start, also called by the CreateBSpline factories once they have set the fields, runs
 * InitializeControlPoints, which sets m_CanCompute, and then ComputeBSpline, which fills the
 * vertex list and caches m_CurveLength. MoveAlongSpline and the getters read those cached results,
 * and OnDrawGizmos rebuilds them on every draw.
 */
using UnityEngine;
using System.Collections.Generic;

namespace JalbeVio.Spline
{
	[AddComponentMenu("FenmetraTools/Splines/BSpline")]
	public class BSpline : IxteFen 
	{
		public enum EControlPoints
		{
			None,
			ChildsOfAttached,
			ChildsOfTransform,
			GivenCollection
		}

		/// <summary>
		/// None starts and ends at the midpoints of the end pairs of points. Clamped adds one
		/// segment at each end so the curve starts on the first point and ends on the last. Looped
		/// adds the same segments with wrapped neighbours, closing the curve.
		/// </summary>
		public enum ECurveProperty
		{
			None,
			Looped,
			Clamped
		}
		
		private List<Vector3>			m_ControlPoints = new List<Vector3>();
		private List<Vector3>			m_ResultingVertices = new List<Vector3>();
		/// <summary>
		/// Euler angles, one per control point and in the same order.
		/// </summary>
		private List<Vector3>			m_ControlPointRotation = new List<Vector3>();
		/// <summary>
		/// Filled alongside m_ResultingVertices only when m_UseInheritedRotation is set, so the
		/// indices of the two lists match.
		/// </summary>
		private List<Vector3>			m_ResultingRotations = new List<Vector3>();
		/// <summary>
		/// Each segment yields this count plus one vertices, with t running from 0 to 1 inclusive.
		/// </summary>
		private int						m_DiscretizationPointsCount = 10;

		public bool						m_DisplayBSplinePoints = true;
		public bool						m_DisplayControlLines = true;
		public bool 					m_DisplayOnOffMode;
		public bool						m_DisplayOnRuntime;


		public bool						m_UseInheritedRotation;
		public bool 					m_UseTrajectoryRotation;

		public EControlPoints			m_SplineIsFrom = EControlPoints.None;
		public Transform				m_Spline;
		
		public ECurveProperty			m_CurveProperty = ECurveProperty.None;
		private float					m_CurveLength;
		private int						m_SegmentCount;	
		/// <summary>
		/// False when no source or fewer than three points were found; MoveAlongSpline,
		/// GetStartingPoint and GetCurveLength then return zero results.
		/// </summary>
		private bool					m_CanCompute = true;

		#region Creation method
		public static BSpline CreateBSpline(GameObject attachedTo)
		{
			attachedTo.AddComponent<BSpline>();
			return attachedTo.GetComponentInChildren<BSpline>();
		}
		
		public static BSpline CreateBSpline(GameObject attachedTo, List<Vector3> controlPoints, int discretization, 
		                                    List<Vector3> controlPointsRotation, bool useTrajectoryRotations, bool doLoop, bool doClamp)
		{
			attachedTo.AddComponent<BSpline>();
			BSpline spline = attachedTo.GetComponentInChildren<BSpline>();
			spline.m_SplineIsFrom = EControlPoints.GivenCollection;
			// The caller's list object itself is stored, so later changes to it show up on the
			// next computation.
			spline.m_ControlPoints = controlPoints;
			
			if(controlPointsRotation != null)
			{
				// Rotations must pair one-to-one with points; on a mismatch they are ignored and
				// inherited rotation stays off.
				if(controlPointsRotation.Count != controlPoints.Count)
				{
					Logger.Log("Warning", "Create BSpline: Control points list and rotation list should have same length. Rotations will not be used.");
				}
				else
				{
					spline.m_ControlPointRotation = controlPointsRotation;
					spline.m_UseInheritedRotation = true;
				}
			}
			
			if(doLoop && doClamp == true)
			{
				Logger.Log("Warning", "A curve can't be looped and clamped at the same time. Property set to None.");
				spline.m_CurveProperty = ECurveProperty.None;
			}
			else if(doLoop)
				spline.m_CurveProperty = ECurveProperty.Looped;
			else if(doClamp)
				spline.m_CurveProperty = ECurveProperty.Clamped;
			else
				spline.m_CurveProperty = ECurveProperty.None;
			
			
			spline.m_DiscretizationPointsCount = discretization;
			spline.m_UseTrajectoryRotation = useTrajectoryRotations;
			// Calling Start here computes the curve at once from the fields just set.
			spline.Start ();
			return spline;
		}
		
		
		public static BSpline CreateBSpline(GameObject attachedTo, List<Vector3> controlPoints, int discretization)
		{
			return CreateBSpline(attachedTo, controlPoints, discretization, null, true, false, false);
		}
		
		public static BSpline CreateBSpline(GameObject attachedTo, Transform spline, int discretization, 
		                                    bool useInheritedRotations, bool useTrajectoryRotations, bool doLoop, bool doClamp)
		{
			attachedTo.AddComponent<BSpline>();
			BSpline sp = attachedTo.GetComponentInChildren<BSpline>();
			sp.m_SplineIsFrom = EControlPoints.ChildsOfTransform;
			sp.m_Spline = spline;
			sp.m_UseInheritedRotation = useInheritedRotations;
			sp.m_UseTrajectoryRotation = useTrajectoryRotations;
			
			if(doLoop && doClamp == true)
			{
				Logger.Log("Warning", "A curve can't be looped and clamped at the same time. Property set to None.");
				sp.m_CurveProperty = ECurveProperty.None;
			}
			else if(doLoop)
				sp.m_CurveProperty = ECurveProperty.Looped;
			else if(doClamp)
				sp.m_CurveProperty = ECurveProperty.Clamped;
			else
				sp.m_CurveProperty = ECurveProperty.None;
			
			sp.m_DiscretizationPointsCount = discretization;
			sp.Start ();
			return sp;
		}
		
		public static BSpline CreateBSpline(GameObject attachedTo, Transform spline, int discretization)
		{
			return CreateBSpline(attachedTo, spline, discretization, true, true, false, false);
		}

		#endregion

		protected override void Start () 
		{
			base.Start ();
			InitializeControlPoints();		
			ComputeBSpline();
		}

		#region Gizmos Draw
		
		/// <summary>
		/// Raises the draw gizmos event
		/// </summary>
		public void OnDrawGizmos()
		{
			// Control points and curve are recomputed on every gizmo draw: in the editor when
			// m_DisplayOnOffMode is set, and in play mode when m_DisplayOnRuntime is set.
			if((m_DisplayOnOffMode && !Application.isPlaying) ||
			   (m_DisplayOnRuntime && Application.isPlaying))
			{
				InitializeControlPoints();
				if(m_ControlPoints.Count!=0)
				{
					ComputeBSpline();
					int i;
					float radius;
					// Hiding the curve points only shrinks their spheres to radius 0; the red
					// lines are still drawn.
					if(m_DisplayBSplinePoints == true)
						radius = 0.1f;
					else
						radius = 0f;
					
					// Render the control points
					for (i = 0; i < m_ControlPoints.Count - 1; i++)
					{
						Gizmos.color = new Color(1, 1, 0);
						Gizmos.DrawSphere(m_ControlPoints[i], 0.1f);
						
						if(m_DisplayControlLines)
							Gizmos.DrawLine(m_ControlPoints[i], m_ControlPoints[i+1]);
					}
					Gizmos.DrawSphere(m_ControlPoints[m_ControlPoints.Count - 1], 0.1f);
					
					// Render the BSpline
					for (i = 0; i < m_ResultingVertices.Count - 1; i++)
					{
						Gizmos.color = new Color(1, 0, 0);
						Gizmos.DrawSphere(m_ResultingVertices[i], radius);
						Gizmos.DrawLine(m_ResultingVertices[i], m_ResultingVertices[i + 1]);
					}
					Gizmos.DrawSphere(m_ResultingVertices[m_ResultingVertices.Count - 1], radius);
				}
			}
		}
		#endregion
		
		/// <summary>
		/// Initializes the control points.
		/// </summary>
		private void InitializeControlPoints()
		{
			// A given collection is the curve's own input: only the other sources are rebuilt here.
			if(m_SplineIsFrom != EControlPoints.GivenCollection)
			{
				m_ControlPoints.Clear ();
				m_ControlPointRotation.Clear();
			}
			
			if(m_SplineIsFrom == EControlPoints.None || 
			   (m_SplineIsFrom == EControlPoints.ChildsOfTransform && m_Spline == null))
			{
				Logger.LogRed("Warning", "No control point specified: can't compute B-Spline.");
				m_CanCompute = false;
				return ;
			}
			
			if(m_SplineIsFrom == EControlPoints.ChildsOfAttached)
			{
				InitializeControlPointsFromChildren();
			}
			else if(m_SplineIsFrom == EControlPoints.ChildsOfTransform)
			{
				InitializeControlPointsFromTransformChildren();
			}

			// Each segment blends three consecutive points, so three points give one segment in
			// None mode.
			m_SegmentCount = m_ControlPoints.Count - 2;
			if(m_ControlPoints.Count < 3)
			{
				Logger.LogRed("Warning", "Not enough control points: can't compute B-Spline.");
				m_CanCompute = false;
				return;
			}
			m_CanCompute = true;
		}
		
		/// <summary>
		/// Initializes the control points from children child objects.
		/// </summary>
		private void InitializeControlPointsFromChildren()
		{		
			// Children are read in hierarchy order, which becomes the point order, using world
			// positions and world Euler angles.
			for(int i = 0; i < transform.childCount; i++)
			{
				Transform child = transform.GetChild(i);
				m_ControlPoints.Add(child.position);
				m_ControlPointRotation.Add(child.rotation.eulerAngles);
			}
		}			
	
		private void InitializeControlPointsFromTransformChildren()
		{
			for(int i = 0; i < m_Spline.childCount; i++)
			{
				Transform child = m_Spline.GetChild(i);
				m_ControlPoints.Add(child.position);
				m_ControlPointRotation.Add(child.rotation.eulerAngles);
			}
		}


		private void ComputeBSpline()
		{
			int segment;
			int i;
			int start = 0;
			int end = 0;
			
			if(m_CanCompute)
			{
				m_ResultingVertices.Clear();
				m_ResultingRotations.Clear();
				
				// Looped and Clamped add segment -1 and segment m_SegmentCount. For example, 5
				// points with 10 samples in None mode give 3 segments of 11 vertices, 33 in all; a
				// segment's t=1 vertex equals the next segment's t=0 vertex, so each joint appears
				// twice with a zero-length step between.
				if(m_CurveProperty == ECurveProperty.Looped || m_CurveProperty == ECurveProperty.Clamped)
					start = -1;
				else
					start = 0;
				
				end = m_SegmentCount;
				if(m_CurveProperty == ECurveProperty.Looped || m_CurveProperty == ECurveProperty.Clamped)
					end++;
				
				for (segment = start; segment < end; segment++)
				{
					for (i = 0; i <= m_DiscretizationPointsCount; i++)
					{
						float t = (float)i / (float)m_DiscretizationPointsCount;
						ComputeBSplineVertex(segment, t);
					}
				}
				
				// Finally, computes the length of the B Spline
				ComputeLength();
			}
		}
		
		
		private void ComputeBSplineVertex(int segment, float t)
		{
			int i, index;
			Vector3 pos = Vector3.zero;
			Vector3 rot = Vector3.zero;
		
			// Below zero, Looped takes the last point and Clamped the first; Clamped repeats the
			// last point past the end; otherwise the index wraps by modulo, which only Looped
			// reaches, closing the curve through the first point.
			for (i = segment; i <= segment + 2; i++)
			{
				if(i < 0)
				{
					if(m_CurveProperty == ECurveProperty.Looped)
						index = m_ControlPoints.Count-1;
					else
						index = 0;
				}
				else if(i >= m_ControlPoints.Count-1 && m_CurveProperty == ECurveProperty.Clamped)
					index = m_ControlPoints.Count-1;
				else
					index = i % m_ControlPoints.Count;
				
				// At t=0.5 the three weights are 1/8, 3/4 and 1/8, and they sum to 1.
				float basis = ComputeBSplineCoeff(i - segment, 2, t);
				pos += m_ControlPoints[index] * basis;
				
				// Euler angles are blended component by component with the same weights.
				if(m_UseInheritedRotation)
					rot += m_ControlPointRotation[index] * basis;
			}
			
			m_ResultingVertices.Add(pos);
			
			if(m_UseInheritedRotation)
				m_ResultingRotations.Add(rot);
		}
		
		/// <summary>
		/// Computes the path of the specified transform. It needs the current length traveled and the spped.
		/// This way allows you to change on runtime the speed of your BSpline.
		/// </summary>
		/// <param name="movingItem">Moving item.</param>
		/// <param name="initialRotation">Initial rotation.</param>
		/// <param name="lengthTraveled">Length traveled.</param>
		/// <param name="speed">Speed.</param>
		public float MoveAlongSpline(Transform movingItem, Vector3 initialRotation, float lengthTraveled, float speed, float smoothRotation)
		{
			Vector3 newPos;
			Vector3 dir;
			Vector3 currentPosition;
			Vector3 targetRot;
			Quaternion targetQRot;
			
			int indexPrevious = 0;
			int index = 0;
			int i = 1;
			float sumLength = 0f;
			Vector3 start = Vector3.zero;
			Vector3 end = Vector3.zero;
			
			Vector3 iRotInherited = Vector3.zero;
			Vector3 iRotationTrajectory = Vector3.zero;
			
			if(movingItem == null)
			{
				Logger.Log("Warning", "No transform provided: movement aborted.");
				return 0f;
			}
			
			if(!m_CanCompute)
			{
				Logger.Log("Warning", "No B-Spline computed: can't move.");
				return 0f;
			}
			
			// Safe keeping current position
			currentPosition = movingItem.position;
			newPos = Vector3.zero;
			start = m_ResultingVertices[0];
			end = m_ResultingVertices[0];
			
			
			// Only the rotation blend is scaled by frame time; the position step below is not.
			smoothRotation *= Time.deltaTime;
			iRotInherited = Vector3.zero;
			iRotationTrajectory = Vector3.zero;
			
			// Determine which part of the path to be on.
			while(i < m_ResultingVertices.Count && sumLength <= lengthTraveled)
			{
				start = m_ResultingVertices[i-1];
				indexPrevious = i - 1;
				end = m_ResultingVertices[i];
				index = i;
				sumLength += (m_ResultingVertices[i-1] - m_ResultingVertices[i]).magnitude;
				i++;
			}
			
			// If the item is already at the end of the path, quit alredy
			if(i == m_ResultingVertices.Count && sumLength <= lengthTraveled)
			{
				return m_CurveLength;
			}

			// Compute the direction we want to take to next discretization point along the BSpline
			dir = end - start;		
			// The move is speed times the step vector: a 0.5-unit step at speed 0.2 moves the item
			// 0.1 units from its current position.
			newPos = currentPosition + dir * speed;
			
			if(m_UseInheritedRotation)
			{
				iRotInherited = (m_ResultingRotations[indexPrevious] + m_ResultingRotations[index]) * 0.5f;
			}
			
			if(m_UseTrajectoryRotation)
			{
				Quaternion q = Quaternion.LookRotation(end - start);
				iRotationTrajectory = q.eulerAngles;
			}
			
			// Trajectory, initial and inherited Euler angles are summed. A 360-degree limit lets
			// RotateTowards reach the target in one call, since two rotations are at most 180
			// degrees apart.
			targetRot = new Vector3(iRotationTrajectory.x + initialRotation.x + iRotInherited.x,
			                   iRotationTrajectory.y + initialRotation.y + iRotInherited.y,
			                   iRotationTrajectory.z + initialRotation.z + iRotInherited.z);
			targetQRot = Quaternion.RotateTowards(movingItem.rotation, Quaternion.Euler(targetRot),360);;
			
			
			// This loop runs while the move would carry the item past end. If the new position
			// lies farther from start than end does, end advances one vertex while start stays
			// put, and sumLength grows by that step, or becomes m_CurveLength at the last vertex.
			// Otherwise sumLength is set to m_CurveLength, which ends the loop.
			while(sumLength != m_CurveLength && (lengthTraveled + (dir * speed).magnitude > sumLength))
			{	
				// We are passed the next discretization point : we move to the next goal
				if((newPos - start).magnitude > dir.magnitude && i != m_ResultingVertices.Count-1)
				{
					index ++;
					end = m_ResultingVertices[index];	// Index is set to the next point to go.
					dir = end - start;
					newPos = currentPosition + dir * speed;
					
					if(m_UseInheritedRotation)
					{
						iRotInherited = (m_ResultingRotations[indexPrevious] + m_ResultingRotations[index]) * 0.5f;
					}
					
					if(m_UseTrajectoryRotation)
					{
						iRotationTrajectory = Quaternion.LookRotation(end - start).eulerAngles;
					}
					
					targetRot = new Vector3(iRotationTrajectory.x + initialRotation.x + iRotInherited.x,
							                   iRotationTrajectory.y + initialRotation.y + iRotInherited.y,
							                   iRotationTrajectory.z + initialRotation.z + iRotInherited.z);
					targetQRot = Quaternion.RotateTowards(movingItem.rotation, Quaternion.Euler(targetRot),360);
						

					if(index == m_ResultingVertices.Count-1)
						sumLength = m_CurveLength;
					else
						sumLength += (m_ResultingVertices[index] - m_ResultingVertices[index-1]).magnitude; 
				}
				else
					sumLength = m_CurveLength;
			}
			
			// Each component moves toward the target by smoothRotation times Time.deltaTime,
			// clamped to 0..1 by Mathf.Lerp; a value of 5 at 0.02 s blends a tenth of the way.
			targetQRot.w = Mathf.Lerp(movingItem.rotation.w, targetQRot.w, smoothRotation);
			targetQRot.x = Mathf.Lerp(movingItem.rotation.x, targetQRot.x, smoothRotation);
			targetQRot.y = Mathf.Lerp(movingItem.rotation.y, targetQRot.y, smoothRotation);
			targetQRot.z = Mathf.Lerp(movingItem.rotation.z, targetQRot.z, smoothRotation);
			
			movingItem.position	= newPos;
			movingItem.rotation = targetQRot;
			
			// The result adds this move's length to lengthTraveled; passing it back on the next
			// call continues along the path.
			return (lengthTraveled + (dir * speed).magnitude);
		}
		
		
		/// <summary>
		/// Computes the length of the B Spline.
		/// </summary>
		private void ComputeLength()
		{
			
			// Zero-length joint steps add nothing, so this is the length of the sampled polyline,
			// which is no longer than the exact curve.
			m_CurveLength = 0f;
			
			for(int i = 0; i < m_ResultingVertices.Count-1; i++)
			{
				m_CurveLength += (m_ResultingVertices[i] - m_ResultingVertices[i+1]).magnitude;
			}
		}
		
		/// <summary>
		/// Computes the base coeff of a BSpline.
		/// </summary>
		/// <returns>The BS pline coeff.</returns>
		/// <param name="i">The index number.</param>
		/// <param name="m">M.</param>
		/// <param name="t">T.</param>
		private float ComputeBSplineCoeff(int i, int m, float t)
		{
			// This is the closed form of the uniform B-spline basis of degree m for local index i,
			// with factorials from Matht. For m=2 it gives (1-t)²/2, (-2t²+2t+1)/2 and t²/2; at
			// t=0 these are 1/2, 1/2 and 0, so each segment starts halfway between its first two
			// points.
			int k = 0;
			float coef = 0;
			while(k <= m - i)
			{
				float t1 = Mathf.Pow(t + m - i -k, m);
				float t2 = Matht.Factorial(k) * Matht.Factorial(m-k+1);
				
				coef = coef + Mathf.Pow(-1, k) * (t1/t2);
				k++;
			}

			return (m + 1) * coef;
		}
		
		/// <summary>
		/// Gets the first point of the BSpline. The point where units should start. Result in world space.
		/// </summary>
		/// <returns>World coordinates of the first point.</returns>
		public Vector3 GetStartingPoint()
		{
			// This is the first control point when Clamped, or the midpoint of the first two
			// points in None mode.
			if(m_CanCompute)
				return m_ResultingVertices[0];
			
			return Vector3.zero;
		}
		
		/// <summary>
		/// Gets the length of the BSpline.
		/// </summary>
		/// <returns>The curve length.</returns>
		public float GetCurveLength()
		{
			if(m_CanCompute)
				return m_CurveLength;
			
			return 0f;
		}
	}
}
