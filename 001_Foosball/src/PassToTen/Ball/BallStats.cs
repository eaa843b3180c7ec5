using UnityEngine;
using static MelvoNia.Constants.Game;

namespace PassToTen.Ball
{
	/// <summary>
	/// Per-ball tuning values taken from config. No range is enforced, so a minimum speed above its
	/// maximum is kept as given.
	/// </summary>
	[System.Serializable]
	public class BallStats
	{
		[SerializeField]
		private float m_Friction;

		[SerializeField]
		private float m_MinPassSpeed;

		[SerializeField]
		private float m_MaxPassSpeed;

		[SerializeField]
		private float m_MinShootSpeed;

		[SerializeField]
		private float m_MaxShootSpeed;

		/// <summary>
		/// Initializes a new instance of the <see cref="BallStats"/> class.
		/// </summary>
		public BallStats()
		{

		}

		/// <summary>
		/// Copies all five values at once, overwriting any earlier setter calls.
		/// </summary>
		public void SetDatas(MelvoNia.Config.ConfigBalls.SBallDatas datas)
		{
			m_Friction = datas.Friction;
			m_MinPassSpeed = datas.MinPassSpeed;
			m_MaxPassSpeed = datas.MaxPassSpeed;
			m_MinShootSpeed = datas.MinShootSpeed;
			m_MaxShootSpeed = datas.MaxShootSpeed;
		}

		/// <summary>
		/// Gets or sets the friction.
		/// </summary>
		/// <value>The friction.</value>
		public float Friction
		{
			get
			{
				return m_Friction;
			}

			set
			{
				m_Friction = value;
			}
		}

		/// <summary>
		/// Gets or sets the minimum pass speed.
		/// </summary>
		/// <value>The minimum pass speed.</value>
		public float MinPassSpeed
		{
			get
			{
				return m_MinPassSpeed;
			}

			set
			{
				m_MinPassSpeed = value;
			}
		}

		/// <summary>
		/// Gets or sets the max pass speed.
		/// </summary>
		/// <value>The max pass speed.</value>
		public float MaxPassSpeed
		{
			get
			{
				return m_MaxPassSpeed;
			}

			set
			{
				m_MaxPassSpeed = value;
			}
		}

		/// <summary>
		/// Gets or sets the min shoot speed.
		/// </summary>
		/// <value>The min shoot speed.</value>
		public float MinShootSpeed
		{
			get
			{
				return m_MinShootSpeed;
			}

			set
			{
				m_MinShootSpeed = value;
			}
		}

		/// <summary>
		/// Gets or sets the max shoot speed.
		/// </summary>
		/// <value>The max shoot speed.</value>
		public float MaxShootSpeed
		{
			get
			{
				return m_MaxShootSpeed;
			}

			set
			{
				m_MaxShootSpeed = value;
			}
		}
	}
}
