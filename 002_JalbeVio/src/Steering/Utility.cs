/*
 * Static helpers for steering math: smoothing a float or vector toward a new value with a clamped
 * linear blend, converting between degrees and cosines, and splitting a vector into its parts
 * along and across a unit axis.
 */
using UnityEngine;

namespace JalbeVio.Steering
{
	internal static class Utility
	{
		public static float BlendIntoAccumulator (float smoothRate, float newValue, float smoothedAccumulator)
		{
			// A rate of 0 keeps the accumulator and 1 returns newValue; for example, rate 0.25
			// with accumulator 0 and new value 8 gives 2.
			return Mathf.Lerp (smoothedAccumulator, newValue, Mathf.Clamp (smoothRate, 0f, 1f));
		}
		
		public static Vector3 BlendIntoAccumulator (float smoothRate, Vector3 newValue, Vector3 smoothedAccumulator)
		{
			return Vector3.Lerp (smoothedAccumulator, newValue, Mathf.Clamp (smoothRate, 0f, 1f));
		}
		
		public static float CosFromDegrees (float angle)
		{
			return Mathf.Cos (angle * Mathf.Deg2Rad);
		}
		
		public static float DegreesFromCos (float cos)
		{
			return Mathf.Rad2Deg * Mathf.Acos (cos);
		}
		
		public static Vector3 parallelComponent (Vector3 source, Vector3 unitBasis)
		{
			// unitBasis must have length 1, or the result is scaled by its squared length.
			float projection = Vector3.Dot (source, unitBasis);
			return unitBasis * projection;
		}

		public static Vector3 perpendicularComponent (Vector3 source, Vector3  unitBasis)
		{
			return source - parallelComponent (source, unitBasis);
		}
	}
}
