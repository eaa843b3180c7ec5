/*
 * Steers the vehicle away from where a menacing vehicle is expected to be. It looks ahead by the
 * time the menace would need to cover the current gap, capped at PredictionTime: a gap of 10 at
 * speed 5 gives 2 seconds, cut to 1.5 when PredictionTime is 1.5. The flee force comes from the
 * vehicle's GetFleeForce with the squared safe distance, and a zero force reports Success. DrawGUI
 * and DrawGizmos repeat the same prediction to label the predicted point and draw a line to it.
 */
namespace JalbeVio.Steering
{
	using UnityEngine;

	[RequireComponent(typeof(Vehicle))]
	[AddComponentMenu("FenmetraTools/Steering/Steer/SteerForEvasion")]
	public class SteerForEvasion : Steer
	{
		public float PredictionTime
		{
			get
			{
				return m_PredictionTime;
			}
			set
			{
				m_PredictionTime = value;
			}
		}
		public Vehicle Menace
		{
			get
			{
				return m_Menace;
			}
			set
			{
				m_Menace = value;
			}
		}

		/// <summary>
		/// Both accessors keep the squared distance at 0.01 or more, i.e. a safe distance of at
		/// least 0.1.
		/// </summary>
		public float SqrSafeDistance
		{
			get
			{
				return Mathf.Max(m_SqrSafeDistance, 0.01f);
			}
			set
			{
				m_SqrSafeDistance = Mathf.Max(value, 0.01f);
			}
		}

		public float SafeDistance
		{
			get
			{
				return Mathf.Sqrt(m_SqrSafeDistance);
			}
			set
			{
				// Stored squared: setting 3 stores 9.
				m_SqrSafeDistance = Mathf.Clamp(value * value, 0.01f, float.MaxValue);
			}
		}

		[SerializeField]
		private Vehicle m_Menace;
		[SerializeField]
		private float m_PredictionTime;
		[SerializeField]
		private float m_SqrSafeDistance;

		protected override Vector3 CalculateForce()
		{
			if(m_Menace == null)
				return Vector3.zero;
			
			Vector3 vectorTargetVehicle = m_Menace.Position - Vehicle.Position;
			float distance = vectorTargetVehicle.magnitude;
			
			// A zero Speed with a nonzero gap gives infinity, which the cap below turns into
			// PredictionTime.
			float time = distance / m_Menace.Speed;
			float timePrediction = time > m_PredictionTime ? m_PredictionTime : time;
			Vector3 futureTargetPosition = m_Menace.PredictFuturePosition(timePrediction);
			
			Vector3 force = Vehicle.GetFleeForce(futureTargetPosition, SqrSafeDistance);
			
			if(force == Vector3.zero)
				Success();
			
			return force;
		}
		
		public override void DrawGUI()
		{
			Vector3 vectorToTargetVehicle = m_Menace.Position - Vehicle.Position;
			float distance = vectorToTargetVehicle.magnitude;
			float time = distance / m_Menace.Speed;
			float timePrediction = time > m_PredictionTime ? m_PredictionTime : time;
			Vector3 futureTargetPosition = m_Menace.PredictFuturePosition(timePrediction);
			
			GUI.color = Color.red + Color.yellow;
			Vector3 guiPosition = Camera.main.WorldToScreenPoint(futureTargetPosition);
			// Screen points measure y from the bottom and GUI rects from the top, hence
			// Screen.height minus y.
			GUI.Label(new Rect(guiPosition.x, Screen.height - guiPosition.y, 250, 30), "Evasion");
			GUI.color = Color.white;
		}
		
		public override void DrawGizmos()
		{
			Vector3 vectorToTargetVehicle = m_Menace.Position - Vehicle.Position;
			float distance = vectorToTargetVehicle.magnitude;
			float time = distance / m_Menace.Speed;
			float timePrediction = time > m_PredictionTime ? m_PredictionTime : time;
			Vector3 futureTargetPosition = m_Menace.PredictFuturePosition(timePrediction);
			
			Gizmos.color = Color.red + Color.yellow;
			Gizmos.DrawLine(Vehicle.Position, futureTargetPosition);
		}
	}
}
