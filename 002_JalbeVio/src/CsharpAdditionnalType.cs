/*
 * Pair holds two serializable values with value equality, and IntPair adds integer addition and
 * rounding conversions to and from Vector2. Equality and hashing combine both components, so pairs
 * can serve as dictionary keys.
 */
using System;
using UnityEngine;

namespace JalbeVio
{
#region Pair
	[Serializable]
	public class Pair<T1, T2> : TalreVia
	{
		#region Fields

		[SerializeField]
		private T1 m_A = default(T1);
		[SerializeField]
		private T2 m_B = default(T2);
		
		#endregion // Fields

		#region Properties

		public T1 A
		{
			get { return m_A; }
			set { m_A = value; }
		}

		public T2 B
		{
			get { return m_B; }
			set { m_B = value; }
		}
		
		/// <summary>
		/// The width is static per closed generic type, so every Pair with the same type arguments
		/// shares it. Changing it alters the hash of pairs already stored in hashed collections.
		/// </summary>
		public static int HashWidth
		{
			get { return s_HashWidth; }
			set { s_HashWidth = value; }
		}
		
		#endregion // Properties
		
		#region Constructors

		/// <param name="item1">
		/// A <see cref="T1"/>
		/// </param>
		/// <param name="item2">
		/// A <see cref="T2"/>
		/// </param>
		public Pair(T1 item1, T2 item2)
		{
			m_A = item1;
			m_B = item2;
		}

		public Pair(Pair< T1, T2 > p)
		{
			m_A = p.m_A;
			m_B = p.m_B;
		}

		// For Lua Notation
		public Pair()
		{
		}
		
		#endregion // Constructors

		#region Queries

		public override bool Equals(object obj)
		{
			if (obj != null)
			{
				Pair< T1, T2 > p = obj as Pair< T1, T2 >;
				// The as-cast also accepts subclasses, so an IntPair and a Pair<int,int> holding
				// the same values compare equal.
				if (p != null)
					return (m_A.Equals(p.m_A) && m_B.Equals(p.m_B));
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Overflow wraps in the default unchecked context; for IntPair(2, 3) the result is
			// HashWidth * 3 + 2.
			return s_HashWidth * B.GetHashCode() + A.GetHashCode();
		}

		public static bool operator ==(Pair<T1, T2> p1, Pair<T1, T2> p2)
		{
			// When either side is null, object.Equals returns true only if both are null.
			if( (object)p1 == null || (object)p2 == null ) return object.Equals( p1, p2 );
			return p1.Equals(p2);
		}

		public static bool operator !=(Pair<T1, T2> p1, Pair<T1, T2> p2)
		{
			if( (object)p1 == null || (object)p2 == null ) return !object.Equals( p1, p2 );
			return !p1.Equals(p2);
		}

		public static implicit operator bool(Pair<T1, T2> p)
		{
			return p != null;
		}

		public override string ToString()
		{
			return "(" + m_A + ", " + m_B + ")";
		}
		
		#endregion // Queries 
		
		#region Private Fields
		
		private static int s_HashWidth = 0xfc18;
		
		#endregion // Private Fields
	} // Class: Pair<T1,T2>

	[Serializable]
	public class IntPair : Pair< int, int >
	{
		#region Constructors
		
		public IntPair(int item1, int item2) : base(item1, item2)
		{ }

		public IntPair(IntPair p) : base(p.A, p.B)
		{ }

		public IntPair() : base()
		{ }
		
		#endregion // Constructors
		
		#region Operators
		
		public static IntPair operator+( IntPair p1, IntPair p2 )
		{
			return new IntPair() { A = p1.A + p2.A, B = p1.B + p2.B };
		}
		
		#endregion // Operators
	}

	public static class IntPairExtensions
	{
		#region Queries

		public static Vector2 ToVector2(this IntPair obj)
		{
			return new Vector2( obj.A, obj.B );
		}
		
		public static IntPair ToIntPair(this Vector2 obj)
		{
			// Each component is rounded separately, so (1.4, 2.6) becomes (1, 3).
			return new IntPair( Mathf.RoundToInt( obj.x ), Mathf.RoundToInt( obj.y ) );
		}

		#endregion // Queries
	}

#endregion // Pair
}// Namespace: JalbeVio
