/*
 * Static helpers that draw arrows and a cross through Unity's Gizmos, meant to be called from
 * gizmo drawing callbacks. Each arrow builds a frame from its direction and world up, then draws
 * two head strokes that reach back along the direction and out to each side. The overloads combine
 * three options. A size scales the head, a margin pulls both ends inward, and the wide form
 * outlines the shaft with two parallel lines in place of a single one. Arrows use whatever
 * Gizmos.color is currently set, while DrawCross sets it first.
 */
namespace JalbeVio
{
    using UnityEngine;

    #region GizmosTools

    public static class GizmosTools
    {
        public static void DrawArrow(Vector3 origin, Vector3 target)
        {
            // OrthoNormalize keeps dir and makes normal perpendicular to it. Starting binormal at
            // zero lets it be computed as a unit vector perpendicular to both, so it is horizontal
            // for any arrow that is not vertical.
            Vector3 dir = (target - origin).normalized;
            Vector3 normal = Vector3.up;
            Vector3 binormal = Vector3.zero;

            Vector3.OrthoNormalize(ref dir, ref normal, ref binormal);

            Gizmos.DrawLine(origin, target);
            // Each head stroke ends one unit back along dir and one unit to the side, which is 45
            // degrees to the shaft and about 1.41 units long, whatever the arrow's length.
            Gizmos.DrawLine(target, target - dir - binormal);
            Gizmos.DrawLine(target, target - dir + binormal);
        }
        public static void DrawWideArrow(Vector3 origin, Vector3 target)
        {
            Vector3 dir = (target - origin).normalized;
            Vector3 normal = Vector3.up;
            Vector3 binormal = Vector3.zero;

            Vector3.OrthoNormalize(ref dir, ref normal, ref binormal);

            // The shaft lines are offset one unit to each side and stop at target - dir, exactly
            // where the head strokes end, so the outline closes.
            Gizmos.DrawLine(origin - binormal, target - dir - binormal);
            Gizmos.DrawLine(origin + binormal, target - dir + binormal);
            Gizmos.DrawLine(target, target - dir - binormal);
            Gizmos.DrawLine(target, target - dir + binormal);
        }
        public static void DrawArrow(Vector3 origin, Vector3 target, float arrowSize)
        {
            Vector3 dir = (target - origin).normalized;
            Vector3 normal = Vector3.up;
            Vector3 binormal = Vector3.zero;

            Vector3.OrthoNormalize(ref dir, ref normal, ref binormal);

            Gizmos.DrawLine(origin, target);
            // Here the head is scaled: with arrowSize 0.5 each stroke ends 0.5 back and 0.5 to the
            // side of target.
            Gizmos.DrawLine(target, target - (dir - binormal) * arrowSize);
            Gizmos.DrawLine(target, target - (dir + binormal) * arrowSize);
        }
        public static void DrawWideArrow(Vector3 origin, Vector3 target, float arrowSize)
        {
            Vector3 dir = (target - origin).normalized;
            Vector3 normal = Vector3.up;
            Vector3 binormal = Vector3.zero;

            Vector3.OrthoNormalize(ref dir, ref normal, ref binormal);

            // The side offsets are scaled by arrowSize too, so the shaft outline still meets the
            // ends of the scaled head strokes.
            Gizmos.DrawLine(origin + binormal * arrowSize, target - (dir - binormal) * arrowSize);
            Gizmos.DrawLine(origin - binormal * arrowSize, target - (dir + binormal) * arrowSize);
            Gizmos.DrawLine(target, target - (dir - binormal) * arrowSize);
            Gizmos.DrawLine(target, target - (dir + binormal) * arrowSize);
        }
        public static void DrawArrow(float margin, Vector3 origin, Vector3 target)
        {
            Vector3 dir = (target - origin).normalized;
            Vector3 normal = Vector3.up;
            Vector3 binormal = Vector3.zero;


            Vector3.OrthoNormalize(ref dir, ref normal, ref binormal);

            // Compares squared lengths against (2 * margin)^2 so no square root is needed. With
            // margin 0.5 an arrow 3 units long is drawn from 0.5 to 2.5, while an arrow 1 unit or
            // shorter keeps its full length.
            if ((target - origin).sqrMagnitude > margin * margin * 4)
            {
                origin += dir * margin;
                target -= dir * margin;
            }

            Gizmos.DrawLine(origin, target);
            // The head keeps its unscaled one-unit size whether or not the margin was applied.
            Gizmos.DrawLine(target, target - dir - binormal);
            Gizmos.DrawLine(target, target - dir + binormal);
        }
        public static void DrawWideArrow(float margin, Vector3 origin, Vector3 target)
        {
            Vector3 dir = (target - origin).normalized;
            Vector3 normal = Vector3.up;
            Vector3 binormal = Vector3.zero;

            Vector3.OrthoNormalize(ref dir, ref normal, ref binormal);
            // Same margin rule as the plain arrow, applied before the outline offsets are added.
            if ((target - origin).sqrMagnitude > margin * margin * 4)
            {
                origin += dir * margin;
                target -= dir * margin;
            }

            Gizmos.DrawLine(origin - binormal, target - dir - binormal);
            Gizmos.DrawLine(origin + binormal, target - dir + binormal);
            Gizmos.DrawLine(target, target - dir - binormal);
            Gizmos.DrawLine(target, target - dir + binormal);
        }
        public static void DrawArrow(float margin, Vector3 origin, Vector3 target, float arrowSize)
        {
            Vector3 dir = (target - origin).normalized;
            Vector3 normal = Vector3.up;
            Vector3 binormal = Vector3.zero;

            Vector3.OrthoNormalize(ref dir, ref normal, ref binormal);

            // The margin is applied before the head is scaled, so the head sits at the shortened
            // tip.
            if ((target - origin).sqrMagnitude > margin * margin * 4)
            {
                origin += dir * margin;
                target -= dir * margin;
            }

            Gizmos.DrawLine(origin, target);
            Gizmos.DrawLine(target, target - (dir - binormal) * arrowSize);
            Gizmos.DrawLine(target, target - (dir + binormal) * arrowSize);
        }
        public static void DrawWideArrow(float margin, Vector3 origin, Vector3 target, float arrowSize)
        {
            Vector3 dir = (target - origin).normalized;
            Vector3 normal = Vector3.up;
            Vector3 binormal = Vector3.zero;

            Vector3.OrthoNormalize(ref dir, ref normal, ref binormal);

            if ((target - origin).sqrMagnitude > margin * margin * 4)
            {
                origin += dir * margin;
                target -= dir * margin;
            }

            // Both ends are already shortened by the margin, and the outline and head share the
            // arrowSize scale.
            Gizmos.DrawLine(origin + binormal * arrowSize, target - (dir - binormal) * arrowSize);
            Gizmos.DrawLine(origin - binormal * arrowSize, target - (dir + binormal) * arrowSize);
            Gizmos.DrawLine(target, target - (dir - binormal) * arrowSize);
            Gizmos.DrawLine(target, target - (dir + binormal) * arrowSize);
        }
        public static void DrawCross(Vector3 center, float radius, Color color)
        {
            // Gizmos.color is shared gizmo state, so this color stays in effect for later gizmo
            // calls, including the arrows here, which never set it.
            Gizmos.color = color;
            if (radius < 0f)
            {
                radius = -radius;
            }

            // Draws two lines in the XY plane, 2 * radius long and centered on center. Radius 2 at
            // the origin gives (2,0,0) to (-2,0,0) and (0,2,0) to (0,-2,0).
            Vector3 start = Vector3.zero;
            start.x = 1f;
            Gizmos.DrawLine(center + start * radius, center - start * radius);
            start.x = 0f;
            start.y = 1f;
            Gizmos.DrawLine(center + start * radius, center - start * radius);
        }
    }

    #endregion
}
