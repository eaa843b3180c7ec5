/*
 * Screen helpers for Unity: they build GUI rectangles from fractions of the screen, place a button
 * in an evenly spaced grid, hit-test a point, and convert between world meters and pixels for an
 * orthographic camera. The position helpers go from world to screen, clamp or center X and Y, then
 * convert back. They keep the screen-space depth, so the object stays at the same distance from
 * the camera.
 */
using UnityEngine;

namespace JalbeVio
{
    public static class ScreenDevice
    {
        #region Rect Creation
        /// <summary>
        ///  Create a rect with percentage of the current screen instead of float value.
        /// 1.0f => 100% of windows.
        /// </summary>
        public static Rect CreateRect(float left, float top, float width, float height)
        {
            // Example: on a 1920x1080 screen, (0.1, 0.2, 0.5, 0.25) gives a rect at (192, 216)
            // sized 960x270.
            return new Rect(left * Screen.width, top * Screen.height, width * Screen.width, height * Screen.height);
        }

        /// <summary>
        /// All inputs are screen fractions. The area holds btnCount buttons with one gap before,
        /// between and after them on each axis, which is why there are btnCount + 1 gaps.
        /// </summary>
        public static Rect CreateRect(Vector2 btnIdx, Vector2 btnCount, Vector2 areaOffset, Vector2 areaSize, Vector2 spaceBetweenButtons)
        {
            Vector2 btnOffset = Vector2.zero;
            Vector2 btnSizes = spaceBetweenButtons;

            Vector2 areaSpaceWant = btnCount + new Vector2(1.0f, 1.0f);// The number of button give the number of space we want
            Vector2 areaSpaceLost = Vector2.zero;

            // Each failed check raises an assertion and returns an empty Rect.
            if (btnCount.x < 1.0f || btnCount.y < 1.0f)
            {
                Scene.CheckAssertion(false, "btnCount.x < 1.0f || btnCount.y < 1.0f");
                return new Rect();
            }
            if (btnIdx.x >= btnCount.x || btnIdx.y >= btnCount.y)
            {
                Scene.CheckAssertion(false, "btnIdx.x >= btnCount.x || btnIdx.y >= btnCount.y");
                return new Rect();
            }


            areaSpaceLost.x = areaSpaceWant.x * spaceBetweenButtons.x;
            areaSpaceLost.y = areaSpaceWant.y * spaceBetweenButtons.y;

            if (areaSpaceLost.x >= areaSize.x || areaSpaceLost.y >= areaSize.y)
            {
                Scene.CheckAssertion(false, "areaSpaceLost.x >= areaSize.x || areaSpaceLost.y >= areaSize.y");
                return new Rect();
            }

            btnSizes = areaSize - areaSpaceLost;
            btnSizes.x = btnSizes.x / btnCount.x;
            btnSizes.y = btnSizes.y / btnCount.y;

            // Example: areaSize (1,1), spacing (0.1,0.1) and btnCount (2,1) make the gaps cost
            // (0.3,0.2), so each button is 0.35 by 0.8. btnIdx (1,0) then starts at x = 2*0.1 +
            // 0.35 = 0.55 and y = 0.1, ending 0.1 before the right edge.
            btnOffset.x = (btnIdx.x + 1.0f) * spaceBetweenButtons.x + btnIdx.x * btnSizes.x;
            btnOffset.y = (btnIdx.y + 1.0f) * spaceBetweenButtons.y + btnIdx.y * btnSizes.y;

            btnOffset += areaOffset;

            return CreateRect(btnOffset.x, btnOffset.y, btnSizes.x, btnSizes.y);
        }

        public static bool IsInRect(Rect rect, Vector2 pos)
        {
            // Both edges are inclusive, so a point on xMax or yMax counts as inside.
            return pos.x >= rect.xMin && pos.x <= rect.xMax &&
                pos.y >= rect.yMin && pos.y <= rect.yMax;
        }
        #endregion

        #region Conversion World/Screen
        public static Vector3 MeterToPixel(Vector3 meter, Camera cam)
        {
            if (!cam.isOrthoGraphic)
                throw new System.ArgumentException("camera is not ortho");
            // An orthographic size is half the view height in world units, so this factor is
            // pixels per meter; for example, 1080 pixels and size 5 give 108.
            return meter * (Screen.height / (cam.orthographicSize * 2));
        }

        public static float MeterToPixel(float meter, Camera cam)
        {
            if (!cam.isOrthoGraphic)
                throw new System.ArgumentException("camera is not ortho");
            return meter * (Screen.height / (cam.orthographicSize * 2));
        }

        public static Vector3 PixelToMeter(Vector3 pixel, Camera cam)
        {
            if (!cam.isOrthoGraphic)
                throw new System.ArgumentException("camera is not ortho");
            // This is the inverse of MeterToPixel: it multiplies by meters per pixel.
            return pixel * (cam.orthographicSize * 2) / Screen.height;
        }

        public static float PixelToMeter(float pixel, Camera cam)
        {
            if (!cam.isOrthoGraphic)
                throw new System.ArgumentException("camera is not ortho");
            return pixel * (cam.orthographicSize * 2) / Screen.height;
        }

        public static void CheckScreenPosition(Transform t, Camera cam)
        {
            Vector3 pos = cam.WorldToScreenPoint(t.position);
            // The point is clamped to the nearest edge and moved back only when it is off screen;
            // the z from WorldToScreenPoint is kept as depth.
            if (pos.x < 0 || pos.x > Screen.width || pos.y < 0 || pos.y > Screen.height)
            {
                pos.x = Mathf.Clamp(pos.x, 0, Screen.width);
                pos.y = Mathf.Clamp(pos.y, 0, Screen.height);
                t.position = cam.ScreenToWorldPoint(pos);
            }
        }

        public static void CheckScreenPosition(Renderer r, Camera cam)
        {
            Vector3 pos = cam.WorldToScreenPoint(r.transform.position);
            Vector3 halfSize = r.bounds.size * 0.5f;

            // The test widens the centre by half the renderer's bounds, but only the centre itself
            // is clamped.
            if (pos.x - halfSize.x < 0 || pos.x + halfSize.x > Screen.width || pos.y - halfSize.y < 0 || pos.y + halfSize.y > Screen.height)
            {
                pos.x = Mathf.Clamp(pos.x, 0.0f, Screen.width);
                pos.y = Mathf.Clamp(pos.y, 0.0f, Screen.height);
                r.transform.position = cam.ScreenToWorldPoint(pos);
            }
        }

        public static void SetToCenter(Transform t, Camera cam)
        {
            Vector3 pos = cam.WorldToScreenPoint(t.position);
            // Only X and Y are replaced, so the object keeps its depth from the camera.
            pos.x = Screen.width * 0.5f;
            pos.y = Screen.height * 0.5f;
            t.position = cam.ScreenToWorldPoint(pos);
        }               
        #endregion            
    }
}
