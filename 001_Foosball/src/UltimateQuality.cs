/*
 * Sets this field's quality tiers by switching on groups of lights under the NightLight object and
 * choosing post effects. It also supplies the field's bloom, depth-of-field and render settings.
 * Post effects are passed as true only from the Good tier up. Depth of field is switched off
 * whenever the base's game mode is Jokgu.
 */
using UnityEngine;
using JalbeVio;
using MelvoNia;
using Constants = MelvoNia.Constants;

public class UltimateQuality : FieldQuality
{
    #region TYPES

    /// <summary>
    /// Fastest uses None, Fast uses OnlyAmbient, and every higher tier uses All.
    /// </summary>
    public enum ELightLevel
    {
        None = 0,
        OnlyAmbient,
        All
    }

    #endregion

    #region CONTROLLER

    public UltimateQuality() : base() {}

    #endregion

    protected override void ApplyFastestQuality()   
    {
        // Adjust lights level
        AdjustLights(ELightLevel.None);

        // Place Post Effects, if any
        SetPostEffects(false, false);        
    }

    protected override void ApplyFastQuality()   
    {
        // Adjust lights level
        AdjustLights(ELightLevel.OnlyAmbient);

        // Place Post Effects, if any
        SetPostEffects(false, false);        
    }

    protected override void ApplySimpleQuality()   
    {
        // Adjust lights level
        AdjustLights(ELightLevel.All);

        // Place Post Effects, if any
        SetPostEffects(false, false);        
    }

    protected override void ApplyGoodQuality()   
    {
        // Adjust lights level
        AdjustLights(ELightLevel.All);

        // Place Post Effects, if any
        SetPostEffects(true, true);        
    }

    protected override void ApplyBeautifulQuality() 
    {
        // Adjust lights level
        AdjustLights(ELightLevel.All);

        // Place Post Effects, if any
        SetPostEffects(true, true);          
    }

    protected override void ApplyFantasticQuality() 
    {
        // Adjust lights level
        AdjustLights(ELightLevel.All);

        // Place Post Effects, if any
        SetPostEffects(true, true);          
    }

    #region AUX

    /// <summary>
    /// The two point lights are shown only when the level equals All. The three spotlights are
    /// shown at anything above None. Example: OnlyAmbient shows Spotlight02, 03 and 04 and hides
    /// both point lights. If NightLight is missing, no light changes.
    /// </summary>
    private void AdjustLights(ELightLevel level)
    {
        GameObject preGo = Finder.FindGameObject(FieldRoot, "NightLight");
        GameObject go = null;
        if(preGo != null)
        {
            go = Finder.FindGameObject(preGo, "Point light01");
            if(go != null)
            {
                if(level == ELightLevel.All)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }    
            }

            go = Finder.FindGameObject(preGo, "Point light02");
            if(go != null)
            {
                if(level == ELightLevel.All)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }
            }

            go = Finder.FindGameObject(preGo, "Spotlight02");
            if(go != null)
            {
                if(level > ELightLevel.None)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }
            }

            go = Finder.FindGameObject(preGo, "Spotlight03");
            if(go != null)
            {
                if(level > ELightLevel.None)
                {
                    SetObjectVisibility(go, true);
                }
                else
                {
                    SetObjectVisibility(go, false);
                }            
            }

            go = Finder.FindGameObject(preGo, "Spotlight04");
            if(go != null)
            {
                if(level > ELightLevel.None)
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
    /// enabled is set to true before the base call, so the base implementation can still change it.
    /// </summary>
    protected override void ConfigureBloom(Bloom bloom)
    {
        // Configure values
        bloom.bloomIntensity = 1.16f;
        bloom.bloomThreshhold = 0.78f;
        bloom.sepBlurSpread = 10f;

        // Copmmon values
        bloom.enabled = true;

        // Base behaviour
        base.ConfigureBloom(bloom);    
    }

    /// <summary>
    /// The enabled flag is decided after the base call, so the game-mode check has the last word:
    /// the Jokgu mode turns depth of field off and every other mode turns it on.
    /// </summary>
    protected override void ConfigureDoF(DepthOfField34 dof)
    {
        // Configure values
        dof.focalPoint = 5f;
        dof.smoothness = 11.24f;

        // Base behaviour
        base.ConfigureDoF(dof);   

        // Common values
        if(m_GameMode != Constants.Game.EGameMode.Jokgu)
        {
            dof.enabled = true;
        }   
        else
        {
            dof.enabled = false;
        }
    }

    /// <summary>
    /// Only fog colour, ambient and fog density are set here. Whether fog is on is not changed.
    /// </summary>
    protected override void ConfigureRenderSettings()
    {
        // Configure values
        RenderSettings.fogColor = new Color(98f / 255f, 0f / 255f, 255f / 255f, 255f / 255f);
        RenderSettings.ambientLight = new Color(0f / 255f, 25f / 255f, 30f / 255f, 255f / 255f);

        // Base behaviour
        base.ConfigureRenderSettings();  

        // Common values
        RenderSettings.fogDensity = 0.005f;         
    }

    #endregion
}
