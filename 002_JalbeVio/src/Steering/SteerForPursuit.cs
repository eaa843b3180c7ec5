/*
 * Steers the vehicle toward where the target vehicle will be, plus an offset, and reports success
 * when the seek force drops to zero. The look-ahead time is capped by the estimated time to reach
 * the target. DrawGUI and DrawGizmos repeat the same prediction to label and draw the aim point.
 */
using UnityEngine;
using JalbeVio;

namespace JalbeVio.Steering
{
	[RequireComponent(typeof(Vehicle))]
	[AddComponentMenu("FenmetraTools/Steering/Steer/SteerForPursuit")]
	public class SteerForPursuit : Steer
	{
		#region MemberData

		[SerializeField] private float m_SqrCatchDistance;
		[SerializeField] private Vehicle m_Target;
		[SerializeField] private Vector3 m_Offset;
		[SerializeField] private float m_PredictionTime;

		#endregion

		#region Methods

		protected override Vector3 CalculateForce()
		{
			if (m_Target == null)
			{
				return Vector3.zero;
			}

			// Only the length of this vector is used, so its direction does not matter.
			Vector3 offsetPosition = Vehicle.Position - m_Target.Position;
			float distance = offsetPosition.magnitude;
			// Despite its name, this is a time: distance over own speed. Example: distance 10 at
			// speed 5 gives 2, capped to 1 if PredictionTime is 1. A zero speed with a nonzero
			// distance gives infinity in float division, so the cap applies.
			float speed = distance / Vehicle.Speed;
			float prediction = speed > m_PredictionTime ? m_PredictionTime : speed;
			Vector3 predictedTargetPosition = m_Target.PredictFuturePosition(prediction) + m_Offset;

			Vector3 seeking = Vehicle.GetSeekForce(predictedTargetPosition, SqrCatchDistance);
			// A zero seek force is taken as having caught the target; Success() is called and the
			// zero force is still returned.
			if (seeking == Vector3.zero)
			{
				Success();
			}

			return seeking;
		}

		#endregion

		#region DEBUG
		public override void DrawGUI()
		{
			if (m_Target != null)
			{
				Vector3 offsetPosition = Vehicle.Position - m_Target.Position;
				float distance = offsetPosition.magnitude;
				float speed = distance / Vehicle.Speed;
				float prediction = speed > m_PredictionTime ? m_PredictionTime : speed;
				Vector3 predictedTargetPosition = m_Target.PredictFuturePosition(prediction) + m_Offset;
				GUI.color = Color.cyan;
				// Screen points have their origin at the bottom left and GUI rects at the top
				// left, so y is flipped with Screen.height.
				Vector3 position = Camera.main.WorldToScreenPoint(predictedTargetPosition);
				GUI.Label(new Rect(position.x, Screen.height - position.y, 250, 30), "Pursuit");
				GUI.color = Color.white;
			}
		}
		public override void DrawGizmos()
		{
			if (m_Target == null)
			{
				return;
			}

			Vector3 offsetPosition = Vehicle.Position - m_Target.Position;
			float distance = offsetPosition.magnitude;
			float speed = distance / Vehicle.Speed;
			float prediction = speed > m_PredictionTime ? m_PredictionTime : speed;
			Vector3 predictedTargetPosition = m_Target.PredictFuturePosition(prediction) + m_Offset;

			Gizmos.color = Color.cyan;
			Gizmos.DrawLine(Vehicle.Position, predictedTargetPosition);
		}
		#endregion


		#region Accessors

		/// <summary>
		/// Gets or sets the Square catch distance.
		/// .
		/// </summary>
		/// <value>The arrival distance.</value>
		public float SqrCatchDistance
		{
			get 
			{
				// The floor of 0.01 keeps the catch radius at least 0.1 even if the serialized
				// field is smaller.
				return Mathf.Max(m_SqrCatchDistance, 0.01f); 
			}
			set
			{
				m_SqrCatchDistance = Mathf.Max(value, 0.01f);
			}
		}

		/// <summary>
		/// Gets or sets the Catch distance.
		/// </summary>
		/// <value>The arrival distance.</value>
		public float CatchDistance
		{
			get 
			{ 
				return Mathf.Sqrt(m_SqrCatchDistance); 
			}
			set 
			{
				// The squared value is stored. Example: setting 0.05 squares to 0.0025, which is
				// raised to 0.01, so CatchDistance then reads 0.1.
				m_SqrCatchDistance = Mathf.Clamp(value * value, 0.01f, float.MaxValue);
			}
		}

		/// <summary>
		/// Gets or sets the prediction time.
		/// </summary>
		/// <value>The prediction time.</value>
		public float PredictionTime
		{
			get { return m_PredictionTime; }
			set { m_PredictionTime = value; }
		}

		/// <summary>
		/// Gets or sets the target.
		/// </summary>
		/// <value>The target.</value>
		public Vehicle Target
		{
			get { return m_Target; }
			set { m_Target = value; }
		}

		/// <summary>
		/// Gets or sets the offset.
		/// </summary>
		/// <value>The offset.</value>
		public Vector3 Offset
		{
			get { return m_Offset; }
			set { m_Offset = value; }
		}
		#endregion

	}
}
