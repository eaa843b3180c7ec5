// Part of the stand-in for the Unity engine's value types: a 3D vector (Unity 4 API,
// left-handed, Y up, Z forward).
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Vector3
	{
		const float kEpsilon = 1e-5f;

		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3(float x, float y) { this.x = x; this.y = y; z = 0f; }

		public static Vector3 zero    { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one     { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 up      { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 right   { get { return new Vector3(1f, 0f, 0f); } }
		public static Vector3 left    { get { return new Vector3(-1f, 0f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
		public static Vector3 back    { get { return new Vector3(0f, 0f, -1f); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude    { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

		public Vector3 normalized { get { return Normalize(this); } }

		public void Normalize() { this = Normalize(this); }

		public void Set(float newX, float newY, float newZ) { x = newX; y = newY; z = newZ; }

		/// <summary>
		/// Private in this stub, while Unity's Vector3.Normalize(Vector3) is public.
		/// </summary>
		static Vector3 Normalize(Vector3 value)
		{
			float mag = value.magnitude;
			return mag > kEpsilon ? value / mag : zero;
		}

		public static float Dot(Vector3 lhs, Vector3 rhs) { return lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z; }

		public static Vector3 Cross(Vector3 lhs, Vector3 rhs)
		{
			return new Vector3(lhs.y * rhs.z - lhs.z * rhs.y, lhs.z * rhs.x - lhs.x * rhs.z, lhs.x * rhs.y - lhs.y * rhs.x);
		}

		public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
		public static float SqrMagnitude(Vector3 a) { return a.sqrMagnitude; }
		public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

		public static Vector3 Lerp(Vector3 from, Vector3 to, float t)
		{
			t = Mathf.Clamp01(t);
			return new Vector3(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t, from.z + (to.z - from.z) * t);
		}

		// Angle in degrees between two directions, 0..180.
		public static float Angle(Vector3 from, Vector3 to)
		{
			return (float)Math.Acos(Mathf.Clamp(Dot(from.normalized, to.normalized), -1f, 1f)) * Mathf.Rad2Deg;
		}

		public static Vector3 ClampMagnitude(Vector3 vector, float maxLength)
		{
			if (vector.sqrMagnitude > maxLength * maxLength) return vector.normalized * maxLength;
			return vector;
		}

		public static Vector3 Reflect(Vector3 inDirection, Vector3 inNormal)
		{
			return -2f * Dot(inNormal, inDirection) * inNormal + inDirection;
		}

		// Makes normal unit length, tangent unit length and at right angle to normal, binormal
		// unit length and at right angle to both.
		public static void OrthoNormalize(ref Vector3 normal, ref Vector3 tangent, ref Vector3 binormal)
		{
			normal = Normalize(normal);
			if (normal.sqrMagnitude < kEpsilon) normal = right;
			tangent = tangent - normal * Dot(normal, tangent);
			float mag = tangent.magnitude;
			tangent = mag > kEpsilon ? tangent / mag : AnyPerpendicular(normal);
			binormal = binormal - normal * Dot(normal, binormal) - tangent * Dot(tangent, binormal);
			mag = binormal.magnitude;
			binormal = mag > kEpsilon ? binormal / mag : Cross(normal, tangent);
		}

		// Spherical interpolation: the direction turns by angle * t, the length goes linearly.
		public static Vector3 Slerp(Vector3 from, Vector3 to, float t)
		{
			t = Mathf.Clamp01(t);
			float fromMag = from.magnitude;
			float toMag = to.magnitude;
			if (fromMag < kEpsilon || toMag < kEpsilon) return Lerp(from, to, t);
			Vector3 fromDir = from / fromMag;
			Vector3 toDir = to / toMag;
			float dot = Mathf.Clamp(Dot(fromDir, toDir), -1f, 1f);
			if (dot > 1f - kEpsilon) return Lerp(from, to, t);
			float angle = (float)Math.Acos(dot) * t;
			Vector3 ortho = toDir - fromDir * dot;
			ortho = ortho.sqrMagnitude > kEpsilon * kEpsilon ? ortho.normalized : AnyPerpendicular(fromDir);
			Vector3 dir = fromDir * (float)Math.Cos(angle) + ortho * (float)Math.Sin(angle);
			return dir * (fromMag + (toMag - fromMag) * t);
		}

		// Turns current toward target by at most maxRadiansDelta and changes its length by at
		// most maxMagnitudeDelta.
		public static Vector3 RotateTowards(Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta)
		{
			float currentMag = current.magnitude;
			float targetMag = target.magnitude;
			if (currentMag > kEpsilon && targetMag > kEpsilon)
			{
				Vector3 currentDir = current / currentMag;
				Vector3 targetDir = target / targetMag;
				float dot = Dot(currentDir, targetDir);
				if (dot > 1f - kEpsilon) return MoveTowards(current, target, maxMagnitudeDelta);

				float angle = (float)Math.Acos(Mathf.Clamp(dot, -1f, 1f));
				Vector3 axis = dot < -1f + kEpsilon ? AnyPerpendicular(currentDir) : Normalize(Cross(currentDir, targetDir));
				Vector3 rotated = Quaternion.AngleAxis(Math.Min(maxRadiansDelta, angle) * Mathf.Rad2Deg, axis) * currentDir;
				float delta = targetMag - currentMag;
				float mag = delta > 0f ? currentMag + Math.Min(delta, maxMagnitudeDelta) : currentMag - Math.Min(-delta, maxMagnitudeDelta);
				return rotated * mag;
			}
			return MoveTowards(current, target, maxMagnitudeDelta);
		}

		public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
		{
			return SmoothDamp(current, target, ref currentVelocity, smoothTime, Mathf.Infinity, Time.deltaTime);
		}

		public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed)
		{
			return SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, Time.deltaTime);
		}

		// Critically damped spring toward target (Game Programming Gems 4, 1.10), as Unity does.
		public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			smoothTime = Math.Max(0.0001f, smoothTime);
			float omega = 2f / smoothTime;
			float k = omega * deltaTime;
			float exp = 1f / (1f + k + 0.48f * k * k + 0.235f * k * k * k);
			Vector3 change = ClampMagnitude(current - target, maxSpeed * smoothTime);
			Vector3 originalTo = target;
			target = current - change;
			Vector3 temp = (currentVelocity + omega * change) * deltaTime;
			currentVelocity = (currentVelocity - omega * temp) * exp;
			Vector3 output = target + (change + temp) * exp;
			if (Dot(originalTo - current, output - originalTo) > 0f)
			{
				output = originalTo;
				currentVelocity = (output - originalTo) / deltaTime;
			}
			return output;
		}

		/// <summary>
		/// Private in this stub, while Unity's Vector3.MoveTowards is public.
		/// </summary>
		static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
		{
			Vector3 diff = target - current;
			float mag = diff.magnitude;
			if (mag <= maxDistanceDelta || mag == 0f) return target;
			return current + diff / mag * maxDistanceDelta;
		}

		static Vector3 AnyPerpendicular(Vector3 n)
		{
			Vector3 p = Math.Abs(n.x) < 0.9f ? Cross(n, right) : Cross(n, up);
			return p.normalized;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
		public static bool operator ==(Vector3 lhs, Vector3 rhs) { return (lhs - rhs).sqrMagnitude < 9.99999944E-11f; }
		public static bool operator !=(Vector3 lhs, Vector3 rhs) { return !(lhs == rhs); }

		public override bool Equals(object other)
		{
			if (!(other is Vector3)) return false;
			Vector3 v = (Vector3)other;
			return x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z);
		}

		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}
	}
}
