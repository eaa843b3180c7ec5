using UnityEngine;

namespace JalbeVio.Steering
{
	[RequireComponent( typeof( Vehicle ) )]
	[AddComponentMenu( "FenmetraTools/Steering/Steer/SteerForWander" )]
	public class SteerForWander : Steer
	{
		[SerializeField]
		private float m_WanderRadius;
		[SerializeField]
		private float m_WanderDistance;

		/// <summary>
		/// The target lies on a sphere of radius m_WanderRadius centred m_WanderDistance along -up.
		/// With radius 2 and distance 5, it lies 3 to 7 units from the vehicle.
		/// </summary>
		protected override Vector3 CalculateForce()
		{
			// 1- Selectionner un point (direction) aléatoirement dans un sphere de rayon 1f.
			Vector3 wanderDir = Random.insideUnitSphere; // [x, y, z] = [-1, 1].

			// 2- Influencer ce point par rapport a la direction courante du véhicle. exemple : ( direction X) <- (x, y, z).
			wanderDir = Vehicle.ApplyIgnorance( wanderDir );

			// 3- Normaliser ce point afin d'avoir un présize sphere d'un rayon de 1 autour du véhicule.
			wanderDir.Normalize();

			// 4- Multiplier par le rayon du cercle que devra décrire notre véhicle.
			wanderDir *= m_WanderRadius;

			// 5- Translater notre cercle en avant du véhicle. Afin d'avoir un effet de rayon décrit autour du véhicule.
			wanderDir += -( transform.up * m_WanderDistance );

			return Vehicle.GetSeekForce( Vehicle.Position + wanderDir, -1f );
		}

		public float WanderRadius { get { return m_WanderRadius; } set { m_WanderRadius = value; } }
		public float WanderDistance { get { return m_WanderDistance; } set { m_WanderDistance = value; } }
	}
}
