/*
 * Geometry, interpolation and small arithmetic helpers on Unity vectors and colors, kept in one
 * static class with no fields beyond constants and no shared state. Most Vector3 overloads pick
 * two components (XY, XZ or YZ), pass them to a float-based core method and write the answer back
 * into those same two components. The segment and circle tests each funnel into one float routine
 * that does the actual math, while the remaining methods are independent one-step formulas. Apart
 * from the ref overload of RotateVector, every method works on copies of its struct arguments and
 * returns a new value.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace JalbeVio
{
    /// <summary>
    /// Stateless; every member is static, so calls may be made in any order and from any caller
    /// without setup.
    /// </summary>
    public static class Matht
    {
        /// <summary>
        /// The cosine constants are rounded to three decimals, so any comparison against them
        /// carries an error of roughly 0.001.
        /// </summary>
        public const float Cos30 = 0.866f;
        public const float Cos15 = 0.966f; // (30/2)
        public const float Cos45 = 0.707f;
        public const float Cos60 = 0.5f;

        /// <summary>
        /// Outcome of the segment tests; Parallel is returned only after both range checks have
        /// passed, so it does not cover every pair of parallel segments.
        /// </summary>
        public enum EResult
        {
            DontIntersect,
            Intersect,
            Parallel
        }

        /// <summary>
        /// Solves for the crossing point of two 2D segments. It first rejects pairs whose bounding
        /// ranges do not overlap on X or on Y, then checks that both segment parameters lie in
        /// [0,1] without dividing, and only then divides to get the point. Example: (0,0)-(2,2)
        /// against (0,2)-(2,0) gives num = -4, denom = -8, num2 = -4, both inside range, so x = 0 +
        /// (-4*2)/(-8) = 1 and y = 1. The point p is a tolerance on the denominator, not a
        /// distance.
        /// </summary>
        public static EResult SegmentsIntersect(float seg1StartX, float seg1StartY, float seg1EndX, float seg1EndY,
            float seg2StartX, float seg2StartY, float seg2EndX, float seg2EndY, float p, out float x, out float y)
        {
            // Outputs are zeroed first, so every early return leaves (0,0) in x and y.
            x = 0.0f;
            y = 0.0f;
            float min, max;
            float dx1 = seg1EndX - seg1StartX;
            // dx2 runs from the end of the second segment back to its start, the opposite
            // direction from dx1; the sign tests below and the num/denom formulas depend on that.
            float dx2 = seg2StartX - seg2EndX;
            if (dx1 < 0)
            {
                min = seg1EndX;
                max = seg1StartX;
            }
            else
            {
                max = seg1EndX;
                min = seg1StartX;
            }

            // When dx2 > 0 the second segment's start lies to the right of its end, so its X range
            // is [seg2EndX, seg2StartX]; otherwise the range is reversed.
            if (dx2 > 0)
            {
                if (max < seg2EndX || seg2StartX < min)
                    return EResult.DontIntersect;
            }
            else
            {
                if (max < seg2StartX || seg2EndX < min)
                    return EResult.DontIntersect;
            }
            
            float dy1 = seg1EndY - seg1StartY;
            float dy2 = seg2StartY - seg2EndY;
            if (dy1 < 0)
            {
                min = seg1EndY;
                max = seg1StartY;
            }
            else
            {
                max = seg1EndY;
                min = seg1StartY;
            }

            // Same bounding test on Y, reusing min and max, which now hold the first segment's Y
            // range.
            if (dy2 > 0)
            {
                if (max < seg2EndY || seg2StartY < min)
                    return EResult.DontIntersect;
            }
            else
            {
                if (max < seg2StartY || seg2EndY < min)
                    return EResult.DontIntersect;
            }
            
            float s1_x = seg1StartX - seg2StartX;
            float s1_y = seg1StartY - seg2StartY;
            float num = dy2 * s1_x - dx2 * s1_y;
            // denom is the 2D cross product of the two direction vectors; its sign decides which
            // way the range checks below are written, so the ratio num/denom can be tested against
            // [0,1] without a division.
            float denom = dy1 * dx2 - dx1 * dy2;
            // With a positive denom the ratio is in [0,1] when 0 <= num <= denom; with a negative
            // one the inequalities flip. An exact zero denom falls into the else branch and passes
            // only when num is also zero.
            if (denom > 0)
            {
                if (num < 0 || num > denom)
                    return EResult.DontIntersect;
            }
            else
            {
                if (num > 0 || num < denom)
                    return EResult.DontIntersect;
            }
            
            // num2 is the matching numerator for the position along the second segment and is
            // checked against [0,1] the same way.
            float num2 = dx1 * s1_y - dy1 * s1_x;
            if (denom > 0)
            {
                if (num2 < 0 || num2 > denom)
                    return EResult.DontIntersect;
            }
            else
            {
                if (num2 > 0 || num2 < denom)
                    return EResult.DontIntersect;
            }
            // This is reached only when both parameter checks have passed, so a tiny denom either
            // means nearly parallel segments whose ratios happened to stay in range or a collinear
            // pair with zero numerators.
            if (Mathf.Abs (denom - 0.0f) < p)
            {
                return EResult.Parallel;
            }

            float num3 = num*dx1;
            float halfDenom = denom/2.0f;
            float temp = IsSameSign (num3, denom) ? halfDenom : -halfDenom;
            // The point is seg1Start plus the ratio num/denom times the first segment's direction;
            // the product is formed before dividing.
            x = seg1StartX + num3/denom;

            num3 = num*dy1;
            temp = IsSameSign(num3, denom) ? halfDenom : -halfDenom;
            y = seg1StartY + num3 / denom;
            return EResult.Intersect;
        }

        /// <summary>
        /// Vector2 wrapper; the Vector3 built from x and y converts implicitly to the Vector2 out
        /// value.
        /// </summary>
        public static EResult SegmentsIntersect (Vector2 seg1Start, Vector2 seg1End, Vector2 seg2Start, Vector2 seg2End, float p, out Vector2 intersect)
        {
            float x, y;
            EResult result = SegmentsIntersect (seg1Start.x, seg1Start.y, seg1End.x, seg1End.y,
                          seg2Start.x, seg2Start.y, seg2End.x, seg2End.y, p, out x, out y);
            intersect = new Vector3 (x, y);
            return result;
        }

        /// <summary>
        /// Tests the segments as seen from above: z takes the place of y in the 2D solver, and the
        /// returned point has y set to 0.
        /// </summary>
        public static EResult SegmentsIntersectXZ(Vector3 seg1Start, Vector3 seg1End, Vector3 seg2Start, Vector3 seg2End, float p, out Vector3 intersect)
        {
            float x, y;
            EResult result = SegmentsIntersect(seg1Start.x, seg1Start.z, seg1End.x, seg1End.z,
                          seg2Start.x, seg2Start.z, seg2End.x, seg2End.z, p, out x, out y);
            intersect = new Vector3(x, 0, y);
            return result;
        }

        public static EResult SegmentsIntersectXY(Vector3 seg1Start, Vector3 seg1End, Vector3 seg2Start, Vector3 seg2End, float p, out Vector3 intersect)
        {
            float x, y;
            EResult result = SegmentsIntersect(seg1Start.x, seg1Start.y, seg1End.x, seg1End.y,
                          seg2Start.x, seg2Start.y, seg2End.x, seg2End.y, p, out x, out y);
            intersect = new Vector3(x, y, 0);
            return result;
        }

        /// <summary>
        /// Projects onto YZ; the solver's x result goes into the vector's y and its y result into
        /// z, with x left at 0.
        /// </summary>
        public static EResult SegmentsIntersectYZ(Vector3 seg1Start, Vector3 seg1End, Vector3 seg2Start, Vector3 seg2End, float p, out Vector3 intersect)
        {
            float x, y;
            EResult result = SegmentsIntersect(seg1Start.y, seg1Start.z, seg1End.y, seg1End.z,
                          seg2Start.y, seg2Start.z, seg2End.y, seg2End.z, p, out x, out y);
            intersect = new Vector3(0, x, y);
            return result;
        }

        /// <summary>
        /// Combines the XY and XZ projections. If XY intersects, it returns Intersect, taking x and
        /// y from XY and z from XZ when XZ also intersects, otherwise the XY point with z = 0. If
        /// XY is Parallel the XZ result is used as is. If only XZ is Parallel, XY's result is
        /// returned, which at that point is DontIntersect. Otherwise XZ decides.
        /// </summary>
        public static EResult SegmentsIntersect(Vector3 seg1Start, Vector3 seg1End, Vector3 seg2Start, Vector3 seg2End, float p, out Vector3 intersect)
        {
            Vector3 intersectXY, intersectXZ;
            EResult resultXY = SegmentsIntersectXY(seg1Start, seg1End, seg2Start, seg2End, p, out intersectXY);
            EResult resultXZ = SegmentsIntersectXZ(seg1Start, seg1End, seg2Start, seg2End, p, out intersectXZ);
            if (resultXY == EResult.Intersect)
            {
                if (resultXZ == EResult.Intersect)
                    intersect = new Vector3(intersectXY.x, intersectXY.y, intersectXZ.z);
                else
                    intersect = intersectXY;
                return resultXY;
            }

            if (resultXY == EResult.Parallel)
            {
                intersect = intersectXZ;
                return resultXZ;
            }

            if (resultXZ == EResult.Parallel)
            {
                intersect = intersectXY;
                return resultXY;
            }

            intersect = intersectXZ;
            return resultXZ;
        }

        /// <summary>
        /// Shared core for the public circle tests. It moves both points into the circle's frame,
        /// then computes the direction (dx, dy), its squared length dr, the cross product d of the
        /// two shifted points, and delta = r*r*dr - d*d. delta is the discriminant for the whole
        /// line through the two points, and where the points sit along that line does not enter it.
        /// A true result means delta &gt;= 0.
        /// </summary>
        private static bool CircleSegmentIntersect (float cx, float cy, float r, float x1, float y1, float x2, float y2,
            out float dx, out float dy, out float dr, out float d, out float delta)
        {
            float ax = x1 - cx;
            float ay = y1 - cy;
            float bx = x2 - cx;
            float by = y2 - cy;
            dx = bx - ax;
            dy = by - ay;
            dr = dx * dx + dy * dy;
            d = (ax * by - bx * ay);
            delta = r * r * dr - d * d;
            return (delta >= 0);
        }

        public static bool CircleSegmentIntersect (float cx, float cy, float r, float x1, float y1, float x2, float y2)
        {
            float dx, dy, dr, d, delta;
            return CircleSegmentIntersect (cx, cy, r, x1, y1, x2, y2, out dx, out dy, out dr, out d, out delta);
        }

        /// <summary>
        /// Computes both crossing points from the discriminant. Example: unit circle at the origin
        /// with points (-2,0) and (2,0) gives dx = 4, dy = 0, dr = 16, d = 0 and delta = 16, so the
        /// points are (1,0) and (-1,0). When the test fails all four outputs are 0.
        /// </summary>
        public static bool CircleSegmentIntersect (float cx, float cy, float r, float x1, float y1, float x2, float y2, out float i1x, out float i1y, out float i2x, out float i2y)
        {
            float dx, dy, dr, d, delta;
            bool result = CircleSegmentIntersect (cx, cy, r, x1, y1, x2, y2, out dx, out dy, out dr, out d, out delta);
            if (result)
            {
                float deltaSqrt = Mathf.Sqrt (delta);
                float oneOnDr = 1.0f / dr;
                float temp = d*dy;
                // Mathf.Sign returns 1 for 0, so a horizontal direction (dy = 0) still produces
                // two distinct x values instead of collapsing them.
                float temp3 = Mathf.Sign (dy) * dx * deltaSqrt;
                i1x = cx + (temp + temp3) * oneOnDr;
                i2x = cx + (temp - temp3) * oneOnDr;

                temp = -d*dx;
                temp3 = Mathf.Abs (dy)*deltaSqrt;
                i1y = cy + (temp + temp3) * oneOnDr;
                i2y = cy + (temp - temp3) * oneOnDr;
            }
            else
            {
                i1x = 0;
                i1y = 0;
                i2x = 0;
                i2y = 0;
            }
            return result;
        }

        public static bool CircleSegmentIntersect (Vector2 center, float radius, Vector2 segStart, Vector2 segEnd)
        {
            return CircleSegmentIntersect (center.x, center.y, radius, segStart.x, segStart.y,
                segEnd.x, segEnd.y);
        }

        /// <summary>
        /// Writes straight into the fields of the out vectors; Vector2 has only x and y, so every
        /// field ends up assigned.
        /// </summary>
        public static bool CircleSegmentIntersect(Vector2 center, float radius, Vector2 segStart, Vector2 segEnd,
                                                  out Vector2 inter1, out Vector2 inter2)
        {
            return CircleSegmentIntersect (center.x, center.y, radius, segStart.x, segStart.y,
                segEnd.x, segEnd.y, out inter1.x, out inter1.y, out inter2.x, out inter2.y);
        }

        public static bool CircleSegmentIntersectXZ (Vector3 center, float radius, Vector3 segStart, Vector3 segEnd)
        {
            return CircleSegmentIntersect(center.x, center.z, radius, segStart.x, segStart.z,
                segEnd.x, segEnd.z);
        }

        public static bool CircleSegmentIntersectXZ (Vector3 center, float radius, Vector3 segStart, Vector3 segEnd,
                                                     out Vector3 inter1, out Vector3 inter2)
        {
            // y is not produced by the 2D solver, so it is set to 0 here; that way, together with
            // the x and z outputs, every field of the out vectors gets assigned.
            inter1.y = 0;
            inter2.y = 0;
            return CircleSegmentIntersect (center.x, center.z, radius, segStart.x, segStart.z,
                segEnd.x, segEnd.z, out inter1.x, out inter1.z, out inter2.x, out inter2.z);
        }

        public static bool CircleSegmentIntersectXY (Vector3 center, float radius, Vector3 segStart, Vector3 segEnd)
        {
            return CircleSegmentIntersect (center.x, center.y, radius, segStart.x, segStart.y,
                segEnd.x, segEnd.y);
        }

        public static bool CircleSegmentIntersectXY (Vector3 center, float radius, Vector3 segStart, Vector3 segEnd,
                                                     out Vector3 inter1, out Vector3 inter2)
        {
            // z is set to 0 first for the same reason as in the XZ overload.
            inter1.z = 0;
            inter2.z = 0;
            return CircleSegmentIntersect (center.x, center.y, radius, segStart.x, segStart.y,
                segEnd.x, segEnd.y, out inter1.x, out inter1.y, out inter2.x, out inter2.y);
        }

        /// <summary>
        /// P is a corner and Q and R are its two neighbours. The point is written as P + a*(R-P) +
        /// b*(Q-P) and solved with Cramer's rule. Example: P = (0,0), Q = (2,0), R = (0,2), point
        /// (1,1) gives det(Q,R) = 4, a = 0.5 and b = 0.5, so the point is inside. Edges count as
        /// inside.
        /// </summary>
        public static bool ParallelogramContainsPoint (float Px, float Py, float Qx, float Qy, float Rx, float Ry, float x, float y)
        {
            Vector2 point = new Vector2 (x - Px, y - Py);
            Vector2 Q = new Vector2 (Qx - Px, Qy - Py);
            Vector2 R = new Vector2 (Rx - Px, Ry - Py);

            // The reciprocal is taken once and shared by both coefficients.
            float tempR = 1.0f / Determinant(Q, R);

            // Swapping the arguments of the determinant flips its sign, which is why a carries a
            // minus sign and b does not.
            float a = -Determinant(point, Q) * tempR;
            float b = Determinant(point, R) * tempR;

            return 0 <= a && a <= 1 && 0 <= b && b <= 1;
        }

        public static bool ParallelogramContainsPoint(Vector2 P, Vector2 Q, Vector2 R, Vector2 A)
        {
            return ParallelogramContainsPoint(P.x, P.y, Q.x, Q.y, R.x, R.y, A.x, A.y);
        }

        public static bool ParallelogramContainsPointXZ(Vector3 P, Vector3 Q, Vector3 R, Vector3 A)
        {
            return ParallelogramContainsPoint(P.x, P.z, Q.x, Q.z, R.x, R.z, A.x, A.z);
        }

        public static bool ParallelogramContainsPointXY(Vector3 P, Vector3 Q, Vector3 R, Vector3 A)
        {
            return ParallelogramContainsPoint(P.x, P.y, Q.x, Q.y, R.x, R.y, A.x, A.y);
        }

        /// <summary>
        /// For each edge, multiplies the side the point lies on by the side of the opposite vertex;
        /// a product &gt;= 0 means they share a side or the point is on that edge line. The sides
        /// are taken from the signs of IsInLeftSide.
        /// </summary>
        public static bool IsInTriangle (Vector2 point, Vector2 vertexA, Vector2 vertexB, Vector2 vertexC)
        {
            float Aside = IsInLeftSide(vertexC, vertexB, point) * IsInLeftSide(vertexC, vertexB, vertexA);
            float Bside = IsInLeftSide(vertexC, vertexA, point) * IsInLeftSide(vertexC, vertexA, vertexB);
            float Cside = IsInLeftSide(vertexA, vertexB, point) * IsInLeftSide(vertexA, vertexB, vertexC);

            // All three products are zero exactly when the vertices are collinear, since a point
            // cannot lie on all three edge lines of a proper triangle; such triangles contain
            // nothing.
            if (Aside == 0 && Bside == 0 && Cside == 0)
                return false;

            if (Aside >= 0 && Bside >= 0 && Cside >= 0)
                return true;

            return false;
        }

        /// <summary>
        /// Cubic interpolation between y1 and y2 that uses y0 and y3 as outer neighbours to shape
        /// the curve. mu = 0 gives a3 = y1, and mu = 1 gives a0 + a1 + a2 + a3 = y2, so the curve
        /// passes through both inner samples.
        /// </summary>
        public static float Cerp(float y0, float y1, float y2, float y3, float mu)
        {
            float mu2 = mu * mu;
            float a0 = y3 - y2 - y0 + y1;
            float a1 = y0 - y1 - a0;
            float a2 = y2 - y0;
            float a3 = y1;

            return (a0 * mu * mu2 + a1 * mu2 + a2 * mu + a3);
        }

        /// <summary>
        /// Maps 0..1 onto outMin..outMax without clamping: 0.25 with 10..20 gives 12.5, and values
        /// outside 0..1 extrapolate.
        /// </summary>
        public static float LinearInterpolation01(float inValue, float outMin, float outMax)
        {
            return outMin + inValue * (outMax - outMin);
        }

        /// <summary>
        /// Inverse of the mapping above; it has the same formula as the three-argument
        /// LinearInterpolation. Equal min and max make the float division yield infinity or NaN
        /// rather than throw.
        /// </summary>
        public static float GetMu(float min, float max, float f)
        {
            return (f - min) / (max - min);
        }

        public static float LinearInterpolation(float inValue, float inMin, float inMax)
        {
            return (inValue - inMin) / (inMax - inMin);
        }

        /// <summary>
        /// Remaps a value from one range to another, unclamped: 5 in 0..10 mapped to 100..200 gives
        /// 150.
        /// </summary>
        public static float LinearInterpolation(float inValue, float inMin, float inMax, float outMin, float outMax)
        {
            return outMin + (inValue - inMin) * (outMax - outMin) / (inMax - inMin);
        }

        /// <summary>
        /// The vector and color overloads apply the scalar formula channel by channel and return
        /// the modified by-value copy, so the caller's argument is not changed.
        /// </summary>
        public static Vector2 LinearInterpolation01(Vector2 inValue, Vector2 outMin, Vector2 outMax)
        {
            inValue.Set(LinearInterpolation01(inValue.x, outMin.x, outMax.x),
                        LinearInterpolation01(inValue.y, outMin.y, outMax.y));
            return inValue;
        }

        public static Vector2 LinearInterpolation(Vector2 inValue, Vector2 inMin, Vector2 inMax)
        {
            inValue.Set(LinearInterpolation(inValue.x, inMin.x, inMax.x),
                        LinearInterpolation(inValue.y, inMin.y, inMax.y));
            return inValue;
        }

        public static Vector2 LinearInterpolation(Vector2 inValue, Vector2 inMin, Vector2 inMax, Vector2 outMin, Vector2 outMax)
        {
            inValue.Set(LinearInterpolation(inValue.x, inMin.x, inMax.x, outMin.x, outMax.x),
                        LinearInterpolation(inValue.y, inMin.y, inMax.y, outMin.y, outMax.y));
            return inValue;
        }

        public static Vector3 LinearInterpolation01(Vector3 inValue, Vector3 outMin, Vector3 outMax)
        {
            inValue.Set(LinearInterpolation01(inValue.x, outMin.x, outMax.x),
                        LinearInterpolation01(inValue.y, outMin.y, outMax.y),
                        LinearInterpolation01(inValue.z, outMin.z, outMax.z));
            return inValue;
        }

        public static Vector3 LinearInterpolation(Vector3 inValue, Vector3 inMin, Vector3 inMax)
        {
            inValue.Set(LinearInterpolation(inValue.x, inMin.x, inMax.x),
                        LinearInterpolation(inValue.y, inMin.y, inMax.y),
                        LinearInterpolation(inValue.z, inMin.z, inMax.z));
            return inValue;
        }

        public static Vector3 LinearInterpolation(Vector3 inValue, Vector3 inMin, Vector3 inMax, Vector3 outMin, Vector3 outMax)
        {
            inValue.Set(LinearInterpolation(inValue.x, inMin.x, inMax.x, outMin.x, outMax.x),
                        LinearInterpolation(inValue.y, inMin.y, inMax.y, outMin.y, outMax.y),
                        LinearInterpolation(inValue.z, inMin.z, inMax.z, outMin.z, outMax.z));
            return inValue;
        }

        /// <summary>
        /// The XY variants leave z untouched and the XZ variants leave y untouched.
        /// </summary>
        public static Vector3 LinearInterpolation01XY(Vector3 inValue, Vector3 outMin, Vector3 outMax)
        {
            inValue.x = LinearInterpolation01(inValue.x, outMin.x, outMax.x);
            inValue.y = LinearInterpolation01(inValue.y, outMin.y, outMax.y);
            return inValue;
        }

        public static Vector3 LinearInterpolationXY(Vector3 inValue, Vector3 inMin, Vector3 inMax)
        {
            inValue.x = LinearInterpolation(inValue.x, inMin.x, inMax.x);
            inValue.y = LinearInterpolation(inValue.y, inMin.y, inMax.y);
            return inValue;
        }

        public static Vector3 LinearInterpolationXY(Vector3 inValue, Vector3 inMin, Vector3 inMax, Vector3 outMin, Vector3 outMax)
        {
            inValue.x = LinearInterpolation(inValue.x, inMin.x, inMax.x, outMin.x, outMax.x);
            inValue.y = LinearInterpolation(inValue.y, inMin.y, inMax.y, outMin.y, outMax.y);
            return inValue;
        }

        public static Vector3 LinearInterpolation01XZ(Vector3 inValue, Vector3 outMin, Vector3 outMax)
        {
            inValue.x = LinearInterpolation01(inValue.x, outMin.x, outMax.x);
            inValue.z = LinearInterpolation01(inValue.z, outMin.z, outMax.z);
            return inValue;
        }

        public static Vector3 LinearInterpolationXZ(Vector3 inValue, Vector3 inMin, Vector3 inMax)
        {
            inValue.x = LinearInterpolation(inValue.x, inMin.x, inMax.x);
            inValue.z = LinearInterpolation(inValue.z, inMin.z, inMax.z);
            return inValue;
        }

        public static Vector3 LinearInterpolationXZ(Vector3 inValue, Vector3 inMin, Vector3 inMax, Vector3 outMin, Vector3 outMax)
        {
            inValue.x = LinearInterpolation(inValue.x, inMin.x, inMax.x, outMin.x, outMax.x);
            inValue.z = LinearInterpolation(inValue.z, inMin.z, inMax.z, outMin.z, outMax.z);
            return inValue;
        }

        /// <summary>
        /// Applies the same 0..1 mapping to all four channels, alpha included; the RGB variants
        /// keep the input alpha.
        /// </summary>
        public static Color LinearInterpolation(Color inValue, float outMin, float outMax)
        {
            inValue.r = LinearInterpolation01(inValue.r, outMin, outMax);
            inValue.g = LinearInterpolation01(inValue.g, outMin, outMax);
            inValue.b = LinearInterpolation01(inValue.b, outMin, outMax);
            inValue.a = LinearInterpolation01(inValue.a, outMin, outMax);
            return inValue;
        }

        public static Color LinearInterpolationRGB(Color inValue, float outMin, float outMax)
        {
            inValue.r = LinearInterpolation01(inValue.r, outMin, outMax);
            inValue.g = LinearInterpolation01(inValue.g, outMin, outMax);
            inValue.b = LinearInterpolation01(inValue.b, outMin, outMax);
            return inValue;
        }

        public static Color LinearInterpolation(Color inValue, Color outMin, Color outMax)
        {
            inValue.r = LinearInterpolation01(inValue.r, outMin.r, outMax.r);
            inValue.g = LinearInterpolation01(inValue.g, outMin.g, outMax.g);
            inValue.b = LinearInterpolation01(inValue.b, outMin.b, outMax.b);
            inValue.a = LinearInterpolation01(inValue.a, outMin.a, outMax.a);
            return inValue;
        }

        public static Color LinearInterpolationRGB(Color inValue, Color outMin, Color outMax)
        {
            inValue.r = LinearInterpolation01(inValue.r, outMin.r, outMax.r);
            inValue.g = LinearInterpolation01(inValue.g, outMin.g, outMax.g);
            inValue.b = LinearInterpolation01(inValue.b, outMin.b, outMax.b);
            return inValue;
        }

		/// <summary>
		/// Each component gets its own interpolation factor taken from f; Mathf.Lerp clamps each
		/// factor to [0,1].
		/// </summary>
		public static Vector3 Lerp(Vector3 from, Vector3 to, Vector3 f)
		{
            f.Set(
                Mathf.Lerp(from.x, to.x, f.x),
                Mathf.Lerp(from.y, to.y, f.y),
                Mathf.Lerp(from.z, to.z, f.z)
            );
            return f;
		}

        public static Vector2 Lerp(Vector2 from, Vector2 to, Vector2 f)
        {
            f.Set(
                Mathf.Lerp(from.x, to.x, f.x),
                Mathf.Lerp(from.y, to.y, f.y)
            );
            return f;
        }

        /// <summary>
        /// Projects the point onto the segment and returns the squared distance to the nearest
        /// point on it. ratio is the position along the segment, clamped to [0,1]. inSeg is true
        /// only when no clamping happened, so a projection landing exactly on an endpoint still
        /// counts. Example: segment (0,0,0)-(10,0,0) and point (4,3,0) give ratio 0.4, projection
        /// (4,0,0) and 9.
        /// </summary>
        public static float GetSqrDistance(Vector3 segStart, Vector3 segEnd, Vector3 point, out bool inSeg, out float ratio, out Vector3 projection)
        {
            inSeg = false;

            Vector3 V = segEnd - segStart;
            float sqrLength = V.sqrMagnitude;
            // A segment of near-zero length is treated as the single point segStart, with inSeg
            // false.
            if (sqrLength < float.Epsilon)
            {
                ratio = 0;
                projection = segStart;
                return Vector3.SqrMagnitude(point - segStart);
            }
            ratio = (V.x * (point.x - segStart.x) + V.y * (point.y - segStart.y) + V.z * (point.z - segStart.z)) / sqrLength;
            if (ratio < 0)
            {
                ratio = 0;
                projection = segStart;
                return Vector3.SqrMagnitude(point - segStart);
            }

            if (ratio > 1)
            {
                ratio = 1;
                projection = segEnd;
                return Vector3.SqrMagnitude(point - segEnd);
            }

            inSeg = true;
            projection = segStart + ratio * V;
            return Vector3.SqrMagnitude(point - projection);
        }

        /// <summary>
        /// Same outputs as GetSqrDistance; only the returned value is square-rooted, giving 3 in
        /// the example above.
        /// </summary>
        public static float GetDistance (Vector3 segStart, Vector3 segEnd, Vector3 point, out bool inSeg, out float ratio, out Vector3 projection)
        {
            return Mathf.Sqrt (GetSqrDistance(segStart, segEnd, point, out inSeg, out ratio, out projection));
        }

        public static float SquareDist (float x1, float y1, float x2, float y2)
        {
            return new Vector2 (x2 - x1, y2 - y1).sqrMagnitude;
        }

        public static float SquareDistXZ (Vector3 from, Vector3 to)
        {
            return Matht.SquareDist (from.x, from.z, to.x, to.z);
        }

        public static float SquareDistXY (Vector3 from, Vector3 to)
        {
            return Matht.SquareDist (from.x, from.y, to.x, to.y);
        }

        /// <summary>
        /// Vector3.Angle returns the unsigned angle in degrees, 0 to 180, so the order of the
        /// segments and their turning direction are lost.
        /// </summary>
        public static float AngleBetweenSegments(Vector3 seg1Start, Vector3 seg1End, Vector3 seg2Start, Vector3 seg2End)
        {
            return Vector3.Angle(seg1End - seg1Start, seg2End - seg2Start);
        }

        /// <summary>
        /// Moves a fraction smoothCoef of the way toward the target: 0 toward 10 with 0.1 gives 1.
        /// A coefficient of 1 lands on the target.
        /// </summary>
        public static float SmoothValue (float currentValue, float wantedValue, float smoothCoef)
        {
            float deltaValue = wantedValue - currentValue;
            return currentValue + deltaValue * smoothCoef;
        }

        /// <summary>
        /// Chooses the shortest of delta, delta + 360 and delta - 360, steps that fraction of the
        /// way and wraps the result into [0,360). Example: from 350 toward 10 with 0.5, delta -340
        /// becomes 20, so the step is 10 and 360 wraps to 0.
        /// </summary>
        public static float SmoothAngle(float startAngle, float angleToReach, float smoothCoef)
        {
            float delta = angleToReach - startAngle;
            float deltaRemainder = angleToReach - startAngle + 360.0f;
            if (Mathf.Abs(deltaRemainder) < Mathf.Abs(delta))
                delta = deltaRemainder;
            deltaRemainder = angleToReach - startAngle - 360.0f;
            if (Mathf.Abs(deltaRemainder) < Mathf.Abs(delta))
                delta = deltaRemainder;
            delta *= smoothCoef;
            startAngle += delta;
            while (startAngle >= 360.0f)
                startAngle -= 360.0f;
            while (startAngle < 0)
                startAngle += 360.0f;
            return startAngle;
        }

        /// <summary>
        /// Counterclockwise rotation by angle radians in a y-up frame: (1,0) by pi/2 gives (0,1).
        /// </summary>
        public static Vector2 RotateRad(Vector2 v, float angle)
        {
            Vector2 newPos = Vector2.zero;
            float cos = Mathf.Cos(angle);
            float sin = Mathf.Sin(angle);

            newPos.x = v.x * cos - v.y * sin;
            newPos.y = v.y * cos + v.x * sin;
            return newPos;
        }

        public static Vector2 RotateDeg(Vector2 v, float angle)
        {
            return RotateRad(v, angle * Mathf.Deg2Rad);
        }

        /// <summary>
        /// The result is built as a Vector2, so the returned Vector3 always has z = 0 whatever v.z
        /// was.
        /// </summary>
        public static Vector3 RotateRadXY(Vector3 v, float angle)
        {
            Vector2 newPos = Vector2.zero;
            float cos = Mathf.Cos(angle);
            float sin = Mathf.Sin(angle);

            newPos.x = v.x * cos - v.y * sin;
            newPos.y = v.y * cos + v.x * sin;
            return newPos;
        }

        public static Vector3 RotateDegXY(Vector3 v, float angle)
        {
            return RotateRadXY(v, angle * Mathf.Deg2Rad);
        }

        /// <summary>
        /// Starts from Vector3.zero, so the returned y is always 0. At 90 degrees, (1,0,0) becomes
        /// (0,0,1).
        /// </summary>
        public static Vector3 RotateRadXZ(Vector3 v, float angle)
        {
            Vector3 newPos = Vector3.zero;
            float cos = Mathf.Cos(angle);
            float sin = Mathf.Sin(angle);

            newPos.z = v.z * cos + v.x * sin;
            newPos.x = v.x * cos - v.z * sin;
            return newPos;
        }

        public static Vector3 RotateDegXZ(Vector3 v, float angle)
        {
            return RotateRadXZ(v, angle * Mathf.Deg2Rad);
        }

        /// <summary>
        /// Returns the angle from +x in (-pi, pi]: acos of the normalized x gives 0..pi, and the
        /// result is negated when y &lt; 0. (0,-1) gives -pi/2. Vectors shorter than about 0.0316
        /// (squared length under 0.001) return 0.
        /// </summary>
        public static float GetRotationRad(Vector2 v)
        {
            float rot = 0;
            if (v.sqrMagnitude < 0.001f)
                return 0;
            v = v.normalized;
            rot = Mathf.Acos (v.x);
            if (v.y < 0)
                rot *= -1;
            return rot;
        }

        public static float GetRotationDeg(Vector2 v)
        {
            return GetRotationRad(v) * Mathf.Rad2Deg;
        }

        public static float GetRotationRadXY(Vector3 v)
        {
            float rot = 0;
            if (v.sqrMagnitude < 0.001f)
                return 0;
            v = v.normalized;
            rot = Mathf.Acos(v.x);
            if (v.y < 0)
                rot *= -1;
            return rot;
        }

        public static float GetRotationDegXY(Vector3 v)
        {
            return GetRotationRadXY(v) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Measured from +z instead of +x, negative when x &lt; 0. The short-vector check uses the
        /// full vector, including y, before NoY is applied.
        /// </summary>
        public static float GetRotationRadXZ(Vector3 v)
        {
            float rot = 0;
            if (v.sqrMagnitude < 0.001f)
                return 0;
            v = v.NoY().normalized;
            rot = Mathf.Acos(v.z);
            if (v.x < 0)
                rot *= -1;
            return rot;
        }

        public static float GetRotationDegXZ(Vector3 v)
        {
            return GetRotationRadXZ(v) * Mathf.Rad2Deg;
        }

        public static void RotateVector(ref Vector3 v, Vector3 axe, float angle)
        {
            // Quaternion.AngleAxis takes the angle in degrees; this overload overwrites the
            // caller's vector in place.
            v = Quaternion.AngleAxis(angle, axe) * v;
        }

        public static Vector3 RotateVector(Vector3 v, Vector3 axe, float angle)
        {
            return Quaternion.AngleAxis(angle, axe) * v;
        }

        /// <summary>
        /// Turns the vector 90 degrees counterclockwise: (x,y) becomes (-y,x), so (1,0) gives
        /// (0,1).
        /// </summary>
        public static Vector2 Perp(Vector2 v)
        {
            v.Set(-v.y, v.x);
            return v;
        }

        /// <summary>
        /// The Scale, Add and Substract helpers change only the named components or channels,
        /// leaving the others, and alpha for colors, as they were.
        /// </summary>
        public static Vector3 ScaleXY (Vector3 a, Vector3 b)
        {
            a.x = a.x * b.x;
            a.y = a.y * b.y;
            return a;
        }

        public static Vector3 ScaleXY (Vector3 a, float f)
        {
            a.x = a.x * f;
            a.y = a.y * f;
            return a;
        }

        public static Vector3 ScaleXZ (Vector3 a, Vector3 b)
        {
            a.x = a.x * b.x;
            a.z = a.z * b.z;
            return a;
        }

        public static Vector3 ScaleXZ (Vector3 a, float f)
        {
            a.x = a.x * f;
            a.z = a.z * f;
            return a;
        }

        public static Vector3 AddXY (Vector3 a, Vector3 b)
        {
            a.x = a.x + b.x;
            a.y = a.y + b.y;
            return a;
        }

        public static Vector3 AddXY (Vector3 a, float f)
        {
            a.x = a.x + f;
            a.y = a.y + f;
            return a;
        }

        public static Vector3 AddXZ(Vector3 a, Vector3 b)
        {
            a.x = a.x + b.x;
            a.z = a.z + b.z;
            return a;
        }

        public static Vector3 AddXZ(Vector3 a, float f)
        {
            a.x = a.x + f;
            a.z = a.z + f;
            return a;
        }

        public static Vector3 SubstractXY (Vector3 a, Vector3 b)
        {
            a.x = a.x - b.x;
            a.y = a.y - b.y;
            return a;
        }

        public static Vector3 SubstractXZ(Vector3 a, Vector3 b)
        {
            a.x = a.x - b.x;
            a.z = a.z - b.z;
            return a;
        }

        public static Color ScaleRGB (Color c, float f)
        {
            c.r = c.r * f;
            c.g = c.g * f;
            c.b = c.b * f;
            return c;
        }

        public static Color ScaleRGB (Color a, Color b)
        {
            a.r = a.r * b.r;
            a.g = a.g * b.g;
            a.b = a.b * b.b;
            return a;
        }

        public static Color AddRGB (Color a, float b)
        {
            a.r = a.r + b;
            a.g = a.g + b;
            a.b = a.b + b;
            return a;
        }

        public static Color AddRGB (Color a, Color b)
        {
            a.r = a.r + b.r;
            a.g = a.g + b.g;
            a.b = a.b + b.b;
            return a;
        }

        public static Color SubstractRGB (Color a, Color b)
        {
            a.r = a.r - b.r;
            a.g = a.g - b.g;
            a.b = a.b - b.b;
            return a;
        }

        /// <summary>
        /// Weighted luminance whose three weights sum to 1.0, so white stays white; alpha is kept.
        /// </summary>
        public static Color ConvertToGreyScale(Color col)
        {
            float lum = 0.2125f * col.r + 0.7154f * col.g + 0.0721f * col.b;
            col.r = lum;
            col.g = lum;
            col.b = lum;
            return col;
        }

        /// <summary>
        /// Zero counts as non-negative: (0, 5) is true and (0, -1) is false.
        /// </summary>
        public static bool IsSameSign (float a, float b)
        {
            return !((a >= 0) ^ (b >= 0));
        }

        /// <summary>
        /// 2D cross product; it is positive when the second vector lies counterclockwise from the
        /// first.
        /// </summary>
        public static float Determinant (float x1, float y1, float x2, float y2)
        {
            return x1 * y2 - x2 * y1;
        }

        public static float Determinant (Vector2 a, Vector2 b)
        {
            return Determinant (a.x, a.y, b.x, b.y);
        }

        /// <summary>
        /// Clamps to [min, max]; if min exceeds max, max wins because it is applied last.
        /// </summary>
        public static float LimitValue (float value, float min, float max)
        {
            return Mathf.Min (Mathf.Max (value, min), max);
        }

        /// <summary>
        /// Returns the smallest power of two that is &gt;= n. n &amp; (n-1) clears the lowest set
        /// bit, and a zero result means n is already a power of two, or zero, which maps to 1.
        /// Otherwise the loop clears bits until only the highest one remains, then doubles it: 5
        /// (101) gives 4, then 8, and 8 returns 8.
        /// </summary>
        public static int SupOrEgalPow2 (int n)
        {
            int result = n & (n-1);
            if (result != 0)
            {
                while (result != 0) {
                    n = result;
                    result = result & (result - 1);
                }
                n = n << 1;
            }
            else
            {
                if (n == 0)
                    return 1;
            }
            return n;
        }

        /// <summary>
        /// v is shifted down by p on every axis, then each component must lie between the two
        /// corners inclusive, with the corners given in either order.
        /// </summary>
        public static bool IsBetween (Vector3 v, Vector3 c1, Vector3 c2, float p)
        {
            Vector3 v2 = v - new Vector3 (p, p, p);
            if ((v2.x >= c1.x && v2.x <= c2.x || v2.x >= c2.x && v2.x <= c1.x)
                && (v2.y >= c1.y && v2.y <= c2.y || v2.y >= c2.y && v2.y <= c1.y)
                && (v2.z >= c1.z && v2.z <= c2.z || v2.z >= c2.z && v2.z <= c1.z))
                        return true;
            return false;
        }

        /// <summary>
        /// Inclusive tolerance of 0.001; the overloads with a third argument use the caller's
        /// tolerance.
        /// </summary>
        public static bool MoreOrLessEquals (float a, float b)
        {
            return (Mathf.Abs (a - b) <= 0.001f);
        }

        public static bool MoreOrLessEquals(float a, float b, float delta)
        {
            return (Mathf.Abs(a - b) <= delta);
        }

        public static bool MoreOrLessEquals (double a, double b)
        {
            return (Matht.Abs (a - b) <= 0.001);
        }

        public static bool MoreOrLessEquals(double a, double b, double delta)
        {
            return (Matht.Abs(a - b) <= delta);
        }

        /// <summary>
        /// Sign of the cross product of (b-a) and (p-a): positive when p is left of the direction a
        /// to b in a y-up frame, zero when it is on the line. With a = (0,0), b = (1,0) and p =
        /// (0,1) it returns 1.
        /// </summary>
        public static float IsInLeftSide (Vector2 a, Vector2 b, Vector2 p)
        {
            return
                  (b.x - a.x) // B.x - A.x
                * (p.y - a.y) // P.y - A.y
                - (p.x - a.x) // P.x - A.x
                * (b.y - a.y); // B.y - A.y
        }

        /// <summary>
        /// Inputs of 1 or less, negatives included, return 1. Results above 12! do not fit in an
        /// int.
        /// </summary>
        public static int Factorial (int a)
        {
            int result = 1;
            for (int i=2 ; i <= a ; ++i)
            {
                result *= i;
            }
            return result;
        }

        /// <summary>
        /// Slope and intercept of y = a*x + b through the two points: (0,1) and (2,5) give a = 2
        /// and b = 1. Equal x values make the float division give infinity or NaN.
        /// </summary>
        public static void GetLineEquationCoef (Vector2 pointA, Vector2 pointB, out float a, out float b)
        {
            a = (pointB.y - pointA.y) / (pointB.x - pointA.x);
            b = pointA.y - (a * pointA.x);
        }

        public static double Abs (double v)
        {
            return v < 0 ? -v : v;
        }

        /// <summary>
        /// Eases t with a half sine wave before lerping: t = 0, 0.5 and 1 map to 0, 0.5 and 1, and
        /// the rate of change is zero at both ends. t is clamped first.
        /// </summary>
        public static float Slerp (float from, float to, float t)
        {
            return Mathf.Lerp (from, to, (Mathf.Sin (Mathf.PI * (Mathf.Clamp01 (t) - 0.5f)) + 1.0f) / 2.0f);
        }
    }
}
