using UnityEngine;
using JalbeVio;
using EGameMode = MelvoNia.Constants.Game.EGameMode;

/// <summary>
/// Base of the per-field quality presets (RollingPlayersQuality, TannedsQuality, ...). ApplyQuality
/// runs the preset of a Unity quality level, 0 Fastest to 5 Fantastic, on the objects found under
/// FieldRoot, then sets the render settings. The post effects live on the 3D camera: a preset
/// switches them with SetPostEffects, and an effect switched on is configured by ConfigureBloom or
/// ConfigureDoF.
/// </summary>
public abstract class FieldQuality
{
    #region Fields

    private GameObject m_FieldRoot = null;

    /// <summary>
    /// The mode played on the field; some presets differ by mode.
    /// </summary>
    protected EGameMode m_GameMode;

    #endregion

    #region CONTROLLER

    protected FieldQuality() {}

    #endregion

    #region Accessors

    /// <summary>
    /// The root of the field's scene objects that the presets look up by name.
    /// </summary>
    public GameObject FieldRoot
    {
        get { return m_FieldRoot; }
        set { m_FieldRoot = value; }
    }

    public EGameMode GameMode
    {
        get { return m_GameMode; }
        set { m_GameMode = value; }
    }

    #endregion

    /// <summary>
    /// Levels above 5 use the Fantastic preset, levels below 0 the Fastest one.
    /// </summary>
    public void ApplyQuality(int qualityLevel)
    {
        switch(qualityLevel)
        {
            case 1:  ApplyFastQuality();      break;
            case 2:  ApplySimpleQuality();    break;
            case 3:  ApplyGoodQuality();      break;
            case 4:  ApplyBeautifulQuality(); break;
            default:
                if(qualityLevel <= 0) { ApplyFastestQuality(); }
                else                  { ApplyFantasticQuality(); }
                break;
        }

        ConfigureRenderSettings();
    }

    #region Presets

    protected abstract void ApplyFastestQuality();
    protected abstract void ApplyFastQuality();
    protected abstract void ApplySimpleQuality();
    protected abstract void ApplyGoodQuality();
    protected abstract void ApplyBeautifulQuality();
    protected abstract void ApplyFantasticQuality();

    #endregion

    #region AUX

    /// <summary>
    /// Shows or hides a scene object with its children (lights, particles and meshes alike).
    /// </summary>
    protected void SetObjectVisibility(GameObject go, bool visible)
    {
        go.SetActive(visible);
    }

    /// <summary>
    /// Sets the emission rate of every particle system on the object and its children.
    /// </summary>
    protected void SetParticlesQuality(GameObject go, int emissionRate)
    {
        foreach(ParticleSystem particles in go.GetComponentsInChildren<ParticleSystem>())
        {
            particles.emissionRate = emissionRate;
        }
    }

    /// <summary>
    /// Switches the bloom and the depth of field of the 3D camera. A camera that lacks either
    /// component skips it.
    /// </summary>
    protected void SetPostEffects(bool bloomActive, bool dofActive)
    {
        JalbeVio.CameraManager cameraManager = JalbeVio.CameraManager.Instance;
        if(cameraManager == null || cameraManager.Camera3D == null)
        {
            return;
        }

        Bloom bloom = cameraManager.Camera3D.GetComponent<Bloom>();
        if(bloom != null)
        {
            bloom.enabled = bloomActive;
            if(bloomActive)
            {
                ConfigureBloom(bloom);
            }
        }

        DepthOfField34 dof = cameraManager.Camera3D.GetComponent<DepthOfField34>();
        if(dof != null)
        {
            dof.enabled = dofActive;
            if(dofActive)
            {
                ConfigureDoF(dof);
            }
        }
    }

    protected virtual void ConfigureBloom(Bloom bloom)
    {
        bloom.enabled = true;
    }

    protected virtual void ConfigureDoF(DepthOfField34 dof)
    {
        dof.enabled = true;
    }

    /// <summary>
    /// Every field has fog; the presets set its colour and density around this call.
    /// </summary>
    protected virtual void ConfigureRenderSettings()
    {
        RenderSettings.fog = true;
    }

    #endregion
}
