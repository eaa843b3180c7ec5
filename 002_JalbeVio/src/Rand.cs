using UnityEngine;

namespace JalbeVio
{
	/// <summary>
	/// Custom Randomizer Class. Allows to manipulate static seeds, and to Get a random number anywhere.
	/// Avoids having to define and Initialization method.
	/// </summary>
	public class Rand 
	{
		private static uint 		m_SeedA;
		private static uint 		m_SeedB;
		
		static Rand()
		{
			m_SeedA = 521288629;
			m_SeedB = 362436069;
		}
	
		/// <summary>
		/// Sets the seed.
		/// </summary>
		/// <param name="seedA">Seed A.</param>
		/// <param name="seedB">Seed B.</param>
		public static void SetSeed(uint seedA, uint seedB)
		{
			m_SeedA = seedA;
			m_SeedB = seedB;
		}
		
		/// <summary>
		/// Gets the seed.
		/// </summary>
		/// <param name="seedA">Seed A.</param>
		/// <param name="seedB">Seed B.</param>
		public static void GetSeed(out uint seedA, out uint seedB)
		{
			seedA = m_SeedA;
			seedB = m_SeedB;
		}

		/// <summary>
		/// Gets a random number between 0 and 1.
		/// </summary>
		/// <returns>The random number.</returns>
		public static float GetRandomNumber()
		{
			// Each half keeps its low 16 bits times a multiplier plus its high 16 bits as carry.
			// uint arithmetic wraps, so the state stays 32-bit.
			m_SeedA = 36969 * (m_SeedA & 65535) + (m_SeedA >> 16);
			m_SeedB = 18000 * (m_SeedB & 65535) + (m_SeedB >> 16);
			// The combined 32-bit value is scaled into the 0 to 1 range.
			return ((m_SeedA << 16) + m_SeedB) * 2.3283064e-10f;
		}
		
		/// <summary>
		/// Gets a random number from lower bound to upper bound.
		/// </summary>
		/// <returns>The random number.</returns>
		/// <param name="lowerBound">Lower bound.</param>
		/// <param name="upperBound">Upper bound.</param>
		public static float GetRandomNumber(float lowerBound, float upperBound)
		{
			return lowerBound + Rand.GetRandomNumber() * (upperBound - lowerBound);
		}
		
		/// <summary>
		/// Gets a random number from lower bound to upper bound.
		/// </summary>
		/// <returns>The random number.</returns>
		/// <param name="lowerBound">Lower bound.</param>
		/// <param name="upperBound">Upper bound.</param>
		public static int GetRandomNumber(int lowerBound, int upperBound)
		{
			// Flooring rounds negative values down, so -2.3 gives -3. upperBound is returned only
			// when the float draw reaches it.
			return Mathf.FloorToInt( Rand.GetRandomNumber((float)lowerBound, (float)upperBound) );
		}		
	}
}
