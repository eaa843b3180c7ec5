/*
 * Sets how detailed this field looks at each of the six quality tiers. It shows or hides named
 * scene objects, scales rain and splash particles, and supplies the field's own bloom,
 * depth-of-field and render settings. Each Apply method chooses one level per feature and passes
 * it to an Adjust helper. The helper finds a parent object under FieldRoot and then each named
 * child, and skips any object it can't find. The helpers compare enum levels with >, so a higher
 * tier switches on everything a lower one does and more. The Configure overrides write their
 * values around a call to the base implementation.
 */
using UnityEngine;
using JalbeVio;

public class RollingPlayersQuality : FieldQuality
{
    #region TYPES

    /// <summary>
    /// These values are the particle rates passed as ints to SetParticlesQuality. Good, Beautiful
    /// and Fantastic all equal 1000, so casting any of them gives the same number.
    /// </summary>
    public enum ERainEmissionRate
    {
        Fastest = 250,
        Fast    = 500,
        Simple  = 750,
        Good    = 1000,
        Beautiful = 1000,
        Fantastic = 1000
    }

    /// <summary>
    /// Ordered levels from 0 to 3. AdjustLights compares against them with &gt;, so each step up
    /// switches on more lights.
    /// </summary>
    public enum ELightsLevel
    {
        None = 0,
        WithoutStreetLamp,
        OnlyOneStreetLamp,
        All
    }

    /// <summary>
    /// Ordered levels from 0 to 3. AdjustSewer shows three steam emitters at Few, six at Some and
    /// all seven at All.
    /// </summary>
    public enum ESewerSteamsLevel
    {
        None = 0,
        Few,
        Some,
        All
    }

    #endregion

    #region CONTROLLER

    public RollingPlayersQuality() : base() {}

    #endregion

    /// <summary>
    /// Lowest tier: rain and splash at 250, no water reflection, every light in the Light group off
    /// and no sewer steam.
    /// </summary>
    protected override void ApplyFastestQuality()   
    {
        // Adjust particles emission
        AdjustRain(ERainEmissionRate.Fastest);
        AdjustSplash(ERainEmissionRate.Fastest);

        // Adjust reflect around a new water
        AdjustWaterReflect(false);

        // Adjust lights level
        AdjustLights(ELightsLevel.None);

        // Adjust sewer steam
        AdjustSewer(ESewerSteamsLevel.None);

        // Place Post Effects, if any
        SetPostEffects(false, false);
    }

    /// <summary>
    /// The goal spotlights and the directional light come on at this tier, the street lamps stay
    /// off, and three sewer emitters show.
    /// </summary>
    protected override void ApplyFastQuality()       
    {
        // Adjust particles emission
        AdjustRain(ERainEmissionRate.Fast);
        AdjustSplash(ERainEmissionRate.Fast);

        // Adjust reflect around a new water
        AdjustWaterReflect(false);

        // Adjust lights level
        AdjustLights(ELightsLevel.WithoutStreetLamp);

        // Adjust sewer steam
        AdjustSewer(ESewerSteamsLevel.Few);

        // Place Post Effects, if any
        SetPostEffects(false, false);
    }

    /// <summary>
    /// Adds the first street lamp and three more sewer emitters. There is still no water
    /// reflection.
    /// </summary>
    protected override void ApplySimpleQuality()     
    {
        // Adjust particles emission
        AdjustRain(ERainEmissionRate.Simple);
        AdjustSplash(ERainEmissionRate.Simple);

        // Adjust reflect around a new water
        AdjustWaterReflect(false);

        // Adjust lights level
        AdjustLights(ELightsLevel.OnlyOneStreetLamp);

        // Adjust sewer steam
        AdjustSewer(ESewerSteamsLevel.Some);

        // Place Post Effects, if any
        SetPostEffects(false, false);
    }

    /// <summary>
    /// From this tier up, every light, every steam emitter and the water reflection are on, both
    /// post-effect flags are true, and rain uses 1000.
    /// </summary>
    protected override void ApplyGoodQuality()       
    {
        // Adjust particles emission
        AdjustRain(ERainEmissionRate.Good);
        AdjustSplash(ERainEmissionRate.Good);

        // Adjust reflect around a new water
        AdjustWaterReflect(true);

        // Adjust lights level
        AdjustLights(ELightsLevel.All);

        // Adjust sewer steam
        AdjustSewer(ESewerSteamsLevel.All);

        // Place Post Effects, if any
        SetPostEffects(true, true);
    }

    /// <summary>
    /// Passes Good rather than Beautiful, but both cast to 1000, so the result is the same as
    /// ApplyGoodQuality.
    /// </summary>
    protected override void ApplyBeautifulQuality()  
    {
        // Adjust particles emission
        AdjustRain(ERainEmissionRate.Good);
        AdjustSplash(ERainEmissionRate.Good);

        // Adjust reflect around a new water
        
        AdjustWaterReflect(true);

        // Adjust lights level
        AdjustLights(ELightsLevel.All);

        // Adjust sewer steam
        AdjustSewer(ESewerSteamsLevel.All);

        // Place Post Effects, if any
        SetPostEffects(true, true);
    }
    
    /// <summary>
    /// Same settings as the Good tier.
    /// </summary>
    protected override void ApplyFantasticQuality()  
    {
        // Adjust particles emission
        AdjustRain(ERainEmissionRate.Good);
        AdjustSplash(ERainEmissionRate.Good);

        // Adjust reflect around a new water
        AdjustWaterReflect(true);

        // Adjust lights level
        AdjustLights(ELightsLevel.All);

        // Adjust sewer steam
        AdjustSewer(ESewerSteamsLevel.All);

        // Place Post Effects, if any
        SetPostEffects(true, true);
    }

    #region STATIC

    /// <summary>
    /// Chooses a rain rate from Unity's current quality level, not from the tier applied to this
    /// field. Level 0 gives 250, level 1 gives 750, and any other level gives 1000
    /// (ERainEmissionRate.Beautiful).
    /// </summary>
    public static int RainEmissionRate
    {
        get 
        {
            int emission = (int)ERainEmissionRate.Beautiful;

            // If quality level 1 is used, emit a little bit less
            if(QualitySettings.GetQualityLevel() == 1)
            {
                emission = 750;
            }

            // If quality level 0 is used, emit even less
            if(QualitySettings.GetQualityLevel() == 0)
            {
                emission = 250;
            }

            return emission;                            
        }
    }

    #endregion

    #region AUX

    /// <summary>
    /// Sends the same rate to each of the five hose emitters under FX_Rain. If FX_Rain is missing
    /// nothing changes, and a missing hose is skipped without affecting the others.
    /// </summary>
    private void AdjustRain(ERainEmissionRate quality)
    {
        GameObject go = null;
        GameObject preGo = Finder.FindGameObject(FieldRoot, "FX_Rain");
        if(preGo != null)
        {
            go = Finder.FindGameObject(preGo, "FX_HoseTR_01");
            if(go != null)
            {
                SetParticlesQuality(go, (int)quality);
            }

            go = Finder.FindGameObject(preGo, "FX_HoseTR_02");
            if(go != null)
            {
                SetParticlesQuality(go, (int)quality);
            }

            go = Finder.FindGameObject(preGo, "FX_HoseTR_03");
            if(go != null)
            {
                SetParticlesQuality(go, (int)quality);
            }

            go = Finder.FindGameObject(preGo, "FX_HoseTR_04");
            if(go != null)
            {
                SetParticlesQuality(go, (int)quality);
            }

            go = Finder.FindGameObject(preGo, "FX_HoseTR_05");
            if(go != null)
            {
                SetParticlesQuality(go, (int)quality);
            }
        }
    }

    /// <summary>
    /// Unlike rain, the splash effect is one object found directly under FieldRoot.
    /// </summary>
    private void AdjustSplash(ERainEmissionRate quality)
    {
        GameObject go = Finder.FindGameObject(FieldRoot, "FX_Splash");
        if(go != null)
        {
            SetParticlesQuality(go, (int)quality);
        }
    }

    /// <summary>
    /// The reflection object is shown from the Good tier up and hidden below it.
    /// </summary>
    private void AdjustWaterReflect(bool active)
    {
        GameObject go = Finder.FindGameObject(FieldRoot, "Water_Reflect__DC_DR_CP");
        if(go != null)
        {
            SetObjectVisibility(go, active);
        }
    }

    /// <summary>
    /// Each light has its own threshold. Spotlight_Street01 needs OnlyOneStreetLamp or higher,
    /// Street02 and Street03 need All, and the four goal spotlights and the directional light need
    /// anything above None. Example: WithoutStreetLamp (1) shows the goal spotlights and the
    /// directional light but no street lamp.
    /// </summary>
    private void AdjustLights(ELightsLevel level)
    {
        GameObject preGo = Finder.FindGameObject(FieldRoot, "Light");
        GameObject go = null;
        if(preGo != null)
        {
            go = Finder.FindGameObject(preGo, "Spotlight_Street01");
            if(go != null)
            {
                if(level > ELightsLevel.WithoutStreetLamp)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }   
            }

            go = Finder.FindGameObject(preGo, "Spotlight_Street02");
            if(go != null)
            {
                if(level > ELightsLevel.OnlyOneStreetLamp)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }
            }
            
            go = Finder.FindGameObject(preGo, "Spotlight_Street03");
            if(go != null)
            {
                if(level > ELightsLevel.OnlyOneStreetLamp)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }
            }
            
            go = Finder.FindGameObject(preGo, "Spotlight_GoalLeft01");
            if(go != null)
            {
                if(level > ELightsLevel.None)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }
            }
            
            go = Finder.FindGameObject(preGo, "Spotlight_GoalLeft04");
            if(go != null)
            {
                if(level > ELightsLevel.None)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }
            }
            
            go = Finder.FindGameObject(preGo, "Spotlight_GoalRight01");
            if(go != null)
            {
                if(level > ELightsLevel.None)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }
            }
            
            go = Finder.FindGameObject(preGo, "Spotlight_GoalRight03");
            if(go != null)
            {
                if(level > ELightsLevel.None)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }
            }
            
            go = Finder.FindGameObject(preGo, "Directional light");
            if(go != null)
            {
                // The ambient colour follows the directional light. With the light on, ambient is
                // the darker (32, 31, 67), the same value ConfigureRenderSettings uses. With it
                // off, a brighter (94, 77, 143) is used. This happens only when the directional
                // light object is found.
                if(level > ELightsLevel.None)
                {
                    SetObjectVisibility(go, true);
                    RenderSettings.ambientLight = new Color(32f / 255f, 31f / 255f, 67f / 255f, 255f / 255f);
                }
                else
                {
                    SetObjectVisibility(go, false);
                    RenderSettings.ambientLight = new Color(94f / 255f, 77f / 255f, 143f / 255f, 255f / 255f);                        
                }
            }
        }
    }

    /// <summary>
    /// Thresholds per emitter: Large needs All; Small03, Small04 and VerySmall01 need Some or
    /// higher; Small01, Small02 and VerySmall02 need Few or higher. Example: Few shows three
    /// emitters and Some shows six.
    /// </summary>
    private void AdjustSewer(ESewerSteamsLevel level)
    {
        GameObject preGo = Finder.FindGameObject(FieldRoot, "FX_Sewer");
        GameObject go = null;
        if(preGo != null)
        {
            go = Finder.FindGameObject(preGo, "Large");
            if(go != null)
            {
                if(level > ESewerSteamsLevel.Some)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }    
            }

            go = Finder.FindGameObject(preGo, "Small03");
            if(go != null)
            {
                if(level > ESewerSteamsLevel.Few)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }    
            }

            go = Finder.FindGameObject(preGo, "Small04");
            if(go != null)
            {
                if(level > ESewerSteamsLevel.Few)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }    
            }

            go = Finder.FindGameObject(preGo, "VerySmall01");
            if(go != null)
            {
                if(level > ESewerSteamsLevel.Few)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }   
            }

            go = Finder.FindGameObject(preGo, "Small01");
            if(go != null)
            {
                if(level > ESewerSteamsLevel.None)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }   
            }

            go = Finder.FindGameObject(preGo, "Small02");
            if(go != null)
            {
                if(level > ESewerSteamsLevel.None)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }   
            }

            go = Finder.FindGameObject(preGo, "VerySmall02");
            if(go != null)
            {
                if(level > ESewerSteamsLevel.None)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }      
            }
        }
    }

    /// <summary>
    /// The field's own values are written before the base call. Blur iterations and the enabled
    /// flag are written after it, so those two override anything the base sets for them.
    /// </summary>
    protected override void ConfigureBloom(Bloom bloom)
    {
        // Configure values
        bloom.bloomIntensity = 0.24f;
        bloom.bloomThreshhold = 0.22f;
        bloom.sepBlurSpread = 6.91f;

        // Base behaviour
        base.ConfigureBloom(bloom);

        // Common values
        bloom.bloomBlurIterations = 4;
        bloom.enabled = true;
    }

    /// <summary>
    /// Here enabled is set before the base call, so the base implementation has the final say on
    /// it.
    /// </summary>
    protected override void ConfigureDoF(DepthOfField34 dof)
    {
        // Configure values
        dof.focalPoint = 8f;
        dof.smoothness = 7.86f;
        dof.focalSize = 0.5f;

        // Common values
        dof.enabled = true;

        // Base behaviour
        base.ConfigureDoF(dof);        
    }

    /// <summary>
    /// Fog colour and ambient are set before the base call. Fog is switched off after it, and its
    /// density is still written.
    /// </summary>
    protected override void ConfigureRenderSettings()
    {
        // Configure values
        RenderSettings.fogColor = new Color(190f / 255f, 194f / 255f, 240f / 255f, 255f / 255f);
        RenderSettings.ambientLight = new Color(32f / 255f, 31f / 255f, 67f / 255f, 255f / 255f);

        // Base behaviour
        base.ConfigureRenderSettings();  

        // Common values
        RenderSettings.fog = false;
        RenderSettings.fogDensity = 0.02f; 
    }


    #endregion
}
