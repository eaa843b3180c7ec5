/*
 * Sets this field's quality tiers through the lights under the Light object, an FX object shown or
 * hidden as a whole, and the post-effect flags. It also supplies the field's bloom, depth-of-field
 * and render settings. Fastest turns all of these off. Fast shows the lower half of the lights and
 * the FX object, and Simple and above show every light. Only the second post-effect flag is ever
 * true, from Good up. Bloom values are filled in, but enabled is set to false before the base
 * call.
 */
using System;
using UnityEngine;
using JalbeVio;

public class UnibrowniesQuality : FieldQuality
{
    #region TYPES

    /// <summary>
    /// Ordered levels from 0 to 2. AdjustLights compares against them with &gt; and !=, so Half is
    /// the step that switches on the first set of lights.
    /// </summary>
    public enum ELightsLevel
    {
        None = 0,
        Half,
        All
    }

    #endregion

    #region CONTROLLER

    public UnibrowniesQuality() : base() {}

    #endregion

    /// <summary>
    /// Lowest tier: none of the listed lights, no FX object and no post effects.
    /// </summary>
    protected override void ApplyFastestQuality()   
    {
        // Adjust lights level
        AdjustLights(ELightsLevel.None);

        // Adjust coffee and dust particles
        AdjustCoffeeAndDust(false);

        // Place Post Effects, if any
        SetPostEffects(false, false);
    }


    protected override void ApplyFastQuality()   
    {
        // Adjust lights level
        AdjustLights(ELightsLevel.Half);

        // Adjust coffee and dust particles
        AdjustCoffeeAndDust(true);

        // Place Post Effects, if any
        SetPostEffects(false, false);
    }

    protected override void ApplySimpleQuality()   
    {
        // Adjust lights level
        AdjustLights(ELightsLevel.All);

        // Adjust coffee and dust particles
        AdjustCoffeeAndDust(true);

        // Place Post Effects, if any
        SetPostEffects(false, false);
    }

    /// <summary>
    /// Differs from Simple only by passing true as the second post-effect flag.
    /// </summary>
    protected override void ApplyGoodQuality()   
    {
        // Adjust lights level
        AdjustLights(ELightsLevel.All);

        // Adjust coffee and dust particles
        AdjustCoffeeAndDust(true);

        // Place Post Effects, if any
        SetPostEffects(false, true);
    }

    protected override void ApplyBeautifulQuality() 
    {
        // Adjust lights level
        AdjustLights(ELightsLevel.All);

        // Adjust coffee and dust particles
        AdjustCoffeeAndDust(true);

        // Place Post Effects, if any
        SetPostEffects(false, true);    
    }

    protected override void ApplyFantasticQuality() 
    {
        // Adjust lights level
        AdjustLights(ELightsLevel.All);

        // Adjust coffee and dust particles
        AdjustCoffeeAndDust(true);

        // Place Post Effects, if any
        SetPostEffects(false, true);    
    }

    #region AUX

    /// <summary>
    /// PointLight09, 05, 02 and 08 need All. SpotLight04, SpotLight02 and PointLight01, 03, 04, 06
    /// and 07 need Half or higher. SpotLight01 is never hidden; below All its intensity is set to 3
    /// instead. Example: Half shows seven lights, hides four and sets SpotLight01 to 3.
    /// </summary>
    private void AdjustLights(ELightsLevel level)
    {
        GameObject preGo = Finder.FindGameObject(FieldRoot, "Light");
        GameObject go = null;
        if(preGo != null)
        {
            go = Finder.FindGameObject(preGo, "PointLight09");
            if(go != null)
            {
                if(level > ELightsLevel.Half)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }
            }

            go = Finder.FindGameObject(preGo, "PointLight05");
            if(go != null)
            {
                if(level > ELightsLevel.Half)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }
            }

            go = Finder.FindGameObject(preGo, "PointLight02");
            if(go != null)
            {
               if(level > ELightsLevel.Half)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }
            }

            go = Finder.FindGameObject(preGo, "PointLight08");
            if(go != null)
            {
               if(level > ELightsLevel.Half)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }
            }

            go = Finder.FindGameObject(preGo, "SpotLight01");
            // At All the intensity is left as it is. Nothing in this class sets it to any value
            // other than 3.
            if(go != null && level != ELightsLevel.All)
            {
                go.light.intensity = 3;
            }

            go = Finder.FindGameObject(preGo, "SpotLight04");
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

            go = Finder.FindGameObject(preGo, "SpotLight02");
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

            go = Finder.FindGameObject(preGo, "PointLight01");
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

            go = Finder.FindGameObject(preGo, "PointLight03");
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

            go = Finder.FindGameObject(preGo, "PointLight04");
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

            go = Finder.FindGameObject(preGo, "PointLight06");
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

            go = Finder.FindGameObject(preGo, "PointLight07");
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
        }
    }

    /// <summary>
    /// Shows or hides the whole FX object under FieldRoot as one unit. Only the Fastest tier passes
    /// false.
    /// </summary>
    private void AdjustCoffeeAndDust(bool active)
    {
        GameObject go = Finder.FindGameObject(FieldRoot, "FX");
        if(go != null)
        {
            SetObjectVisibility(go, active);
        }
    }


    /// <summary>
    /// enabled is set to false before the base call, so bloom stays off on this field unless the
    /// base changes it.
    /// </summary>
    protected override void ConfigureBloom(Bloom bloom)
    {
        // Configure values
        bloom.bloomIntensity = 0.03f;
        bloom.bloomThreshhold = -0.05f;
        bloom.sepBlurSpread = 2.61f;

        // Common values
        bloom.enabled = false;

        // Base behaviour
        base.ConfigureBloom(bloom);    
    }

    /// <summary>
    /// enabled is forced to true after the base call, so depth of field is on whatever the base
    /// decides.
    /// </summary>
    protected override void ConfigureDoF(DepthOfField34 dof)
    {
        // Configure values
        dof.smoothness = 3f;
        dof.focalPoint = 30f;

        // Base behaviour
        base.ConfigureDoF(dof);   

        // Common values
        dof.enabled = true;
    }

    /// <summary>
    /// Sets only fog colour and ambient, before the base call. Fog density and the fog switch are
    /// not set here.
    /// </summary>
    protected override void ConfigureRenderSettings()
    {
        // Configure values
        RenderSettings.fogColor = new Color(18f / 255f, 44f / 255f, 89f / 255f, 255f / 255f);
        RenderSettings.ambientLight = new Color(13f / 255f, 8f / 255f, 36f / 255f, 255f / 255f);

        // Base behaviour
        base.ConfigureRenderSettings();  
    }
    #endregion
}
