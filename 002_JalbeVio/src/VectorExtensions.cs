using UnityEngine;

namespace JalbeVio
{
	/// <summary>
	/// Vector constants kept as static fields, so reading one builds no new vector.
	/// </summary>
	public static class VectorExtensions
	{
		public static readonly Vector3 ZERO = Vector3.zero;
	}
}
