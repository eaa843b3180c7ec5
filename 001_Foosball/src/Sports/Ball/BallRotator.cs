/*
 * Makes a ball look like it rolls by rotating it according to its movement on each LateUpdate
 * while CanRotate is set. It measures how far the ball moved since the last frame and turns that
 * into an angular step about the horizontal axis perpendicular to the motion. The step is applied
 * on top of the rotation accumulated since Start.
 */
using JalbeVio;

using UnityEngine;

namespace Sports.Ball
{
	public class BallRotator : IxteFen
	{
		
		public float m_Radius = -1;
		private Quaternion m_Rotation = Quaternion.identity;
		private Vector3 m_LastPosition = Vector3.zero;
		
		protected bool	m_CanRotate = true;
	
		protected override void Start()
		{
			base.Start();

			m_Rotation = transform.rotation;
		}

		protected override void LateUpdate()
		{
			base.LateUpdate();
			if( m_CanRotate )
			{
				SimulateRotation();
			}
		}
		
	  	private void SimulateRotation()
		{
			// The result equals timeScale divided by deltaTime.
			float frequency = 1.0f / (Time.deltaTime / Time.timeScale);	
			Vector3 deltaPos = (gameObject.transform.position - m_LastPosition) * frequency;
			
			float linearVelocity = deltaPos.magnitude;	

		    if (linearVelocity > 0.000001f)
		    {
	        	deltaPos /= linearVelocity;
	      		
				// Example: a speed of 2 with a radius of 0.5 gives an angle of 4, which is passed
				// to AngleAxis.
				float angularVelocity = linearVelocity / Radius;
				
				
		        // Crossing world up with the motion direction gives the horizontal axis the ball
		        // rolls around.
		        Vector3 orthoAxis = Vector3.Cross(Vector3.up, deltaPos);
				
				orthoAxis.y = 0;
				orthoAxis = orthoAxis.NormalizedSafe();
				
				Quaternion deltaRot = Quaternion.AngleAxis(angularVelocity, orthoAxis);
				
				
				m_Rotation = deltaRot * m_Rotation;
				transform.rotation = m_Rotation;
				
			}	
	    	
			// The position is stored even when the ball barely moved, so the next frame measures
			// from here.
			m_LastPosition = gameObject.transform.position;
		}

		private void GetRadius()
		{
			SphereCollider sphereCollider = collider as SphereCollider;
			if( sphereCollider.IsValid("BallRotator.sphereCollider") )
			{
				m_Radius = sphereCollider.radius;
			}
			else
			{
				m_Radius = 10;
			}
		}
		
		public float Radius
		{
			get
			{
				if( m_Radius < 0 )
					GetRadius();
				return m_Radius;
			}
			
			set 
			{
				m_Radius = value;
			}
		}

		public bool CanRotate
		{
			get
			{
				return m_CanRotate;
			}
			set
			{
				m_CanRotate = value;
			}
		}
		
	}


}
