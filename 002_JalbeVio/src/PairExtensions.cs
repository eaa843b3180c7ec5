/*
 * Converts between Vector2 and two-element Pair values of int or float.
 */
using UnityEngine;

namespace JalbeVio
{
	//
	// Summary:
	//     Commodity functions for standard IntPair and FloatPair
	public static class PairExtensions
	{
		public static Vector2 ToVector2( this Pair<int, int> obj )		{ return new Vector2( obj.A, obj.B ); }
		public static Vector2 ToVector2( this Pair<float, float> obj )	{ return new Vector2( obj.A, obj.B ); }
	
		/// <summary>
		/// Mathf.RoundToInt rounds halves to even, so (2.5, 3.5) becomes (2, 4).
		/// </summary>
		public static Pair<int, int> ToPairIntInt( this Vector2 obj )		{ return new Pair<int, int>( Mathf.RoundToInt( obj.x ), Mathf.RoundToInt( obj.y ) ); }
		public static Pair<float, float> ToPairFloatFloat( this Vector2 obj ) { return new Pair<float, float>( obj.x, obj.y ); }
	}
}
