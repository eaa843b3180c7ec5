/*
 * Wraps Debug.DrawRay, Debug.DrawLine and Debug.Break behind two Logger checks: the global IsLog
 * switch and whether the given log type string is enabled. Shorter overloads fill in defaults and
 * chain to the full one. The generic overloads turn their type argument into a string with
 * ToString, so an enum value can name the log type.
 */
using UnityEngine;

namespace JalbeVio
{
    /// <summary>
    /// A class that behave a bit like the <see cref="Debug"/> MonoBehaviour functions, but gives the control to the logger over what and when to log. In other words allows to Draw line in game, only if 1) the Logger level is set to log, 2) if the draw type is enabled in the logger.
    /// </summary>
    public static class XKDebug
    {
        /// <summary>
        /// Both conditions must hold, and if either is off the call does nothing, so drawing is
        /// switched from the logger settings instead of at each call site.
        /// </summary>
        public static void DrawRay(string type, Vector3 start, Vector3 dir, Color color, float duration, bool depthTest)
        {
            if (Logger.IsLog) {
                if (Logger.IsLogTypeEnabled(type)) {
                    Debug.DrawRay(start, dir, color, duration, depthTest);
                }
            }
        }

        /// <summary>
        /// Depth testing defaults to true, so the ray is hidden behind scene geometry.
        /// </summary>
        public static void DrawRay(string type, Vector3 start, Vector3 dir, Color color, float duration)
        {
            DrawRay(type, start, dir, color, duration, true);
        }

        public static void DrawRay(string type, Vector3 start, Vector3 dir, Color color)
        {
            // A duration of 0 draws the ray for a single frame.
            DrawRay(type, start, dir, color, 0f, true);
        }

        public static void DrawRay(string type, Vector3 start, Vector3 dir)
        {
            // The color defaults to white.
            DrawRay(type, start, dir, Color.white, 0f, true);
        }

        /// <summary>
        /// ToString is called on the argument before any logger check, so a null reference-type
        /// argument throws. With an enum value named Physics, the log type checked is the string
        /// "Physics".
        /// </summary>
        public static void DrawRay<T>(T type, Vector3 start, Vector3 dir, Color color, float duration, bool depthTest)
        {
            DrawRay(type.ToString(), start, dir, color, duration, depthTest);
        }

        public static void DrawRay<T>(T type, Vector3 start, Vector3 dir, Color color, float duration)
        {
            DrawRay(type.ToString(), start, dir, color, duration);
        }

        public static void DrawRay<T>(T type, Vector3 start, Vector3 dir, Color color)
        {
            DrawRay(type.ToString(), start, dir, color);
        }

        public static void DrawRay<T>(T type, Vector3 start, Vector3 dir)
        {
            DrawRay(type.ToString(), start, dir);
        }

        /// <summary>
        /// Same gating and defaults as DrawRay, but it takes an end point instead of a direction.
        /// </summary>
        public static void DrawLine(string type, Vector3 start, Vector3 end, Color color, float duration, bool depthTest)
        {
            if (Logger.IsLog) {
                if (Logger.IsLogTypeEnabled(type)) {
                    Debug.DrawLine(start, end, color, duration, depthTest);
                }
            }
        }

        public static void DrawLine(string type, Vector3 start, Vector3 end, Color color, float duration)
        {
            DrawLine(type, start, end, color, duration, true);
        }

        public static void DrawLine(string type, Vector3 start, Vector3 end, Color color)
        {
            DrawLine(type, start, end, color, 0f, true);
        }

        public static void DrawLine(string type, Vector3 start, Vector3 end)
        {
            DrawLine(type, start, end, Color.white, 0f, true);
        }

        public static void DrawLine<T>(T type, Vector3 start, Vector3 end, Color color, float duration, bool depthTest)
        {
            DrawLine(type.ToString(), start, end, color, duration, depthTest);
        }

        public static void DrawLine<T>(T type, Vector3 start, Vector3 end, Color color, float duration)
        {
            DrawLine(type.ToString(), start, end, color, duration);
        }

        public static void DrawLine<T>(T type, Vector3 start, Vector3 end, Color color)
        {
            DrawLine(type.ToString(), start, end, color);
        }

        public static void DrawLine<T>(T type, Vector3 start, Vector3 end)
        {
            DrawLine(type.ToString(), start, end);
        }

        /// <summary>
        /// Pauses the editor only when logging and this type are both enabled, so break calls can
        /// stay in code and be turned off from the logger.
        /// </summary>
        public static void Break(string type)
        {
            if (Logger.IsLog) {
                if (Logger.IsLogTypeEnabled(type)) {
                    Debug.Break();
                }
            }
        }

        /// <summary>
        /// Repeats the checks instead of delegating to Break(string). The type is still converted
        /// with ToString, so a null reference-type argument throws when logging is on.
        /// </summary>
        public static void Break<T>(T type)
        {
            if (Logger.IsLog) {
                if (Logger.IsLogTypeEnabled(type.ToString())) {
                    Debug.Break();
                }
            }
        }
    }
}
