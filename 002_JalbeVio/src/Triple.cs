using System;
using UnityEngine;

namespace JalbeVio
{
    /// <summary>
    /// Classe permettant de stocker 3 valeurs dans un seul objet.
    /// </summary>
    /// <typeparam name="T1">Premier type</typeparam>
    /// <typeparam name="T2">Second type</typeparam>
    /// <typeparam name="T3">Troisieme type</typeparam>
    [Serializable]
    public class Triple<T1, T2, T3> : TalreVia
    {
        /// <summary>
        /// Lets if (t) stand for a reference test.
        /// </summary>
        public static implicit operator bool(Triple<T1, T2, T3> t)
        {
            return t != null;
        }
        public static bool operator ==(Triple<T1, T2, T3> t1, Triple<T1, T2, T3> t2)
        {
            // Casting to object makes == compare references, avoiding recursion into this
            // operator. Two nulls are equal; a single null is not.
            object o1 = t1;
            object o2 = t2;
            if (o1 == null || o2 == null)
                return o1 == o2;
            
            // Both are non-null here, so value equality through Equals decides.
            return t1.Equals(t2);
        }
        public static bool operator !=(Triple<T1, T2, T3> t1, Triple<T1, T2, T3> t2)
        {
            object o1 = t1;
            object o2 = t2;
            if (o1 == null || o2 == null)
                return !(o1 == o2);

            return !t1.Equals(t2);
        }

        public T1 A { get; set; }
        public T2 B { get; set; }
        public T3 C { get; set; }

        public Triple(T1 item1, T2 item2, T3 item3)
        {
            this.A = item1;
            this.B = item2;
            this.C = item3;
        }

        /// <summary>
        /// Copies the three values; reference-typed components end up shared. t must not be null.
        /// </summary>
        public Triple(Triple<T1, T2, T3> t)
        {
            this.A = t.A;
            this.B = t.B;
            this.C = t.C;
        }

        public Triple()
        {
            this.A = default(T1);
            this.B = default(T2);
            this.C = default(T3);
        }

        /// <summary>
        /// Only the exact same generic instantiation can match, since as returns null for any
        /// other. object.Equals treats two null components as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null)
            {
                Triple<T1, T2, T3> other = obj as Triple<T1, T2, T3>;
                if (other != null)
                    return object.Equals(this.A, other.A) && object.Equals(this.B, other.B) && object.Equals(this.C, other.C);
            }
            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int h = 17;
                h = h * 31 + (this.A == null ? 0 : this.A.GetHashCode());
                h = h * 31 + (this.B == null ? 0 : this.B.GetHashCode());
                h = h * 31 + (this.C == null ? 0 : this.C.GetHashCode());
                return h;
            }
        }
    }
    
    /// <summary>
    /// Classe permettant de convertir un Triple en Vector3
    /// </summary>
    public static class TripleExtensions
    {
        /// <summary>
        /// Méthode de conversion d'un Triple d'Ints en Vector3
        /// </summary>
        public static Vector3 ToVector3(this Triple<int, int, int> obj)
        {
            // Ints convert to float exactly only up to 2^24 in magnitude.
            return new Vector3(obj.A, obj.B, obj.C);
        }
        /// <summary>
        /// Méthode de conversion d'un Triple de Floats en Vector3
        /// </summary>
        public static Vector3 ToVector3(this Triple<float, float, float> obj)
        {
            return new Vector3(obj.A, obj.B, obj.C);
        }
        /// <summary>
        /// Méthode de conversion d'un Vector3 en Triple d'Ints
        /// </summary>
        public static Triple<int, int, int> ToIntTriple(this Vector3 obj)
        {
            // Mathf.RoundToInt rounds halves to even: (1.4, 2.5, -0.6) gives (1, 2, -1).
            return new Triple<int, int, int>(Mathf.RoundToInt(obj.x), Mathf.RoundToInt(obj.y), Mathf.RoundToInt(obj.z));
        }
        /// <summary>
        /// Méthode de conversion d'un Vector3 en Triple de Floats
        /// </summary>
        public static Triple<float, float, float> ToFloatTriple(this Vector3 obj)
        {
            return new Triple<float, float, float>(obj.x, obj.y, obj.z);
        }
    }
}
