/*
 * Sets this field's quality tiers and supplies its bloom, depth-of-field and render settings. The
 * tiers differ only in the RedLight2 object and the second post-effect flag. Only Fastest hides
 * RedLight2. Every tier passes true as the first post-effect flag, and the second flag is true
 * from Good upward.
 */
using UnityEngine;
using JalbeVio;

public class TannedsQuality : FieldQuality
{
    #region CONTROLLER

    public TannedsQuality() : base() { }

    #endregion

    protected override void ApplyFastestQuality()   
    {
        // Adjust red light
        AdjustRedLight(false);

        // Place Post Effects, if any
        SetPostEffects(true, false);
    }

    /// <summary>
    /// Fast and Simple keep RedLight2 on but leave the second post-effect flag off.
    /// </summary>
    protected override void ApplyFastQuality()       { AdjustRedLight(true); SetPostEffects(true, false); }
    protected override void ApplySimpleQuality()     { AdjustRedLight(true); SetPostEffects(true, false); }
    protected override void ApplyGoodQuality()       { AdjustRedLight(true); SetPostEffects(true, true);  }
    protected override void ApplyBeautifulQuality()  { AdjustRedLight(true); SetPostEffects(true, true);  }
    protected override void ApplyFantasticQuality()  { AdjustRedLight(true); SetPostEffects(true, true);  }

    #region AUX

    /// <summary>
    /// If RedLight2 is not found under FieldRoot, nothing happens.
    /// </summary>
    private void AdjustRedLight(bool active)
    {
        GameObject go = Finder.FindGameObject(FieldRoot, "RedLight2");
        if(go != null)
        {
            SetObjectVisibility(go, active);
        }
    }

    /// <summary>
    /// Blur iterations and enabled are written after the base call, so they override whatever the
    /// base sets for them.
    /// </summary>
    protected override void ConfigureBloom(Bloom bloom)
    {
        // Configure values
        bloom.bloomIntensity = 0.2f;
        bloom.bloomThreshhold = 0.66f;
        bloom.sepBlurSpread = 10f;

        // Base behaviour
        base.ConfigureBloom(bloom);

        // Common values
        bloom.bloomBlurIterations = 4;
        bloom.enabled = true;
    }

    /// <summary>
    /// No focal size is set here, so it keeps its current value or whatever the base assigns.
    /// </summary>
    protected override void ConfigureDoF(DepthOfField34 dof)
    {
        // Configure values
        dof.focalPoint = 7f;
        dof.smoothness = 6f;

        // Common values
        dof.enabled = true;

        // Base behaviour
        base.ConfigureDoF(dof);        
    }

    /// <summary>
    /// Fog on/off is not changed here. Only the fog colour (before the base call) and the fog
    /// density (after it) are set.
    /// </summary>
    protected override void ConfigureRenderSettings()
    {
        // Configure values
        RenderSettings.fogColor = new Color(244f / 255f, 211f / 255f, 96f / 255f, 255f / 255f);
        RenderSettings.ambientLight = new Color(93f / 255f, 120f / 255f, 129f / 255f, 255f / 255f);

        // Base behaviour
        base.ConfigureRenderSettings();  

        // Common values
        RenderSettings.fogDensity = 0.01f;         
    }

    #endregion
}
