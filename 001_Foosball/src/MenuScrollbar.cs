/*
 * A tk2d scrollbar whose Value setter clamps the input to the range 0 to 1, raises OnScroll and
 * then moves the thumb. It also has a short out-and-back scale animation driven by real time, with
 * fixed timing.
 */
using Gui;
using System.Collections;
using UnityEngine;

public class MenuScrollbar : tk2dUIScrollbar
{
    public event System.Action<MenuScrollbar> OnScroll;

    public override float Value
    {
        get
        {
            return percent;
        }
        set
        {
            // Out-of-range values are clamped before subscribers see them; for example, setting
            // 1.3 stores 1 and -0.2 stores 0.
            percent = Mathf.Clamp(value, 0, 1);
            if (OnScroll != null)
                OnScroll(this);
            SetScrollThumbPosition();
        }
    }

    public IEnumerator coScaleUpDown(Vector3 defaultScale, float startScale, float endScale)
    {
        // Each half of the animation lasts 0.05 real seconds, so a call takes about 0.1 s no
        // matter how the time scale is set. Unlike MenuButton, it has no guard flags, so calls
        // that overlap can fight over the scale.
        float scaleTime = 0.05f;
        float t0 = Time.realtimeSinceStartup;
        Vector3 scale = defaultScale;
        float s = 0f;
        while (s < scaleTime)
        {
            float t = Mathf.Clamp01(s / scaleTime);
            float scl = Mathf.Lerp(startScale, endScale, t);
            scale = defaultScale * scl;
            transform.localScale = scale;
            yield return null;
            s = Time.realtimeSinceStartup - t0;
        }
        transform.localScale = defaultScale * endScale;

        s = 0f;
        t0 = Time.realtimeSinceStartup;
        while (s < scaleTime)
        {
            float t = Mathf.Clamp01(s / scaleTime);
            float scl = Mathf.Lerp(endScale, startScale, t);
            scale = defaultScale * scl;
            transform.localScale = scale;
            yield return null;
            s = Time.realtimeSinceStartup - t0;
        }
        transform.localScale = defaultScale * startScale;
    }
}
