using UnityEngine;
using JalbeVio;
using JalbeVio.Pause;

/// <summary>
/// Flashes the "Thunder" child light in bursts of alternating high and low peaks, and turns it to
/// one of four orientations while it is dark.
/// </summary>
public class ThunderLighting : IxteFen, IPausable
{
    #region Fields private
    private	int _peakCount		= 0;
    private	float _peakLength		= 0;
    private	float _peakIntensity	= 0;

    private	float _lightningNextStart = 0.0f;
    #endregion

    #region Fields public
    public	bool	m_OnlyShortPeaks = false;
    public	float	m_MinIntensity = 0;

    private	float	m_MidIntensity = 0;

    private	Transform	m_LightningTransform	= null;
    private	Vector3[]	m_PossibleRotations		= null;
    private	bool		m_RotationChosen		= false;

    public	float	m_MinTimeBetweenLightnings = 0;

    public	int	m_MinPeakCount = 1;
    public	int	m_MaxPeakCount = 4;

    public	float	m_MinPeakLength				= 0.1f;
    public	float	m_MaxHighPeakLength			= 1;
    public	float	m_MaxLowPeakLength			= 0.5f;
    public	float	m_MaxHighPeakIntensity		= 0.3f;
    public	float	m_MaxLowPeakIntensity		= 0.1f;
    public	float	m_MaxTimeBetweenLightnings	= 10;
    private	float	m_SmoothIntensity			= 7;
    private	bool	m_IsPaused					= false;

    private	bool	m_IsHighPeak = true;
    #endregion

    #region Initialize
    protected override void Start()
    {
        m_LightningTransform = Finder.FindTransform(transform, "Thunder");

        if (m_LightningTransform == null)
        {
            Logger.LogRed("Child \"Thunder\" not found.");
        }

        InitializeRotations();

        // With defaults (0.3 + 0) / 2 = 0.15, so high peaks land between 0.15 and 0.3. It is
        // recomputed during a burst so inspector changes take effect.
        m_MidIntensity = (m_MaxHighPeakIntensity + m_MinIntensity) / 2;
        RandomizeNextLightning();

        Register(PauseManager.ELayer.Physic);
    }
    #endregion

    #region Loop
    //Update function of the lightning.
    //Wait the "m_LightningNextStart" timer before start lightning.
    //When the thunder starts, each lightning completes peak by peak 
    //before being completely finished.
    protected override void Update()
    {
        if (m_IsPaused == false && m_LightningTransform != null)
        {
            // Keeps decreasing below zero for the whole burst; it is only reset when the last peak
            // ends.
            _lightningNextStart -= Time.deltaTime;

            //IF THUNDER:
            if (_lightningNextStart <= 0)
            {
                m_MidIntensity = (m_MaxHighPeakIntensity + m_MinIntensity) / 2;

                m_LightningTransform.light.intensity = Mathf.Lerp(
                    m_LightningTransform.light.intensity,
                    _peakIntensity,
                    Time.deltaTime * m_SmoothIntensity);

                _peakLength -= Time.deltaTime;

                //IF CURRENT PEAK IS TERMINATED:
                if (_peakLength < 0 && m_LightningTransform.light.intensity >= _peakIntensity - 0.01)
                {
                    // A peak ends once its time is up and the light is no more than 0.01 below its
                    // target. For a rising target the light must nearly arrive; for a falling
                    // target the time alone decides.
                    _peakCount--;

                    //IF THUNDER ENDS: 
                    if (_peakCount == 0)
                    {
                        // Only one step toward 0 here; the rest of the fade happens in the
                        // no-thunder branch on later frames.
                        m_LightningTransform.light.intensity = Mathf.Lerp(
                        m_LightningTransform.light.intensity,
                        0,
                        Time.deltaTime * m_SmoothIntensity);

                        RandomizeNextLightning();
                        m_RotationChosen = false;
                    }
                    //IF NEXT PEAK:
                    else
                    {
                        RandomizeNextPart();
                    }
                }

            }//!IF THUNDER

            //IF NO THUNDER
            else
            {
                m_LightningTransform.light.intensity = Mathf.Lerp(
                m_LightningTransform.light.intensity,
                0,
                Time.deltaTime * m_SmoothIntensity);

                //IF LIGHTNING IS BLACK: ROTATION CAN BE MODIFIED
                if (m_LightningTransform.light.intensity - 0.01 <= 0 && !m_RotationChosen )
                {
                    // Reached once per dark gap, when intensity is at most 0.01, so the jump is
                    // not seen. The int Random.Range excludes 4, giving indices 0 to 3.
                    int rand = Random.Range(0, 4);
                    m_LightningTransform.localEulerAngles = m_PossibleRotations[rand];

                    m_RotationChosen = true;
                }
            }
        }
    }
    #endregion

    #region Pause
    /// <inherited from Intherface />
    public virtual object[] Pause(object layer)
    {
        m_IsPaused = true;

        return null;
    }

    /// <inherited from Intherface />
    public virtual void Resume(object[] param, object layer)
    {
        m_IsPaused = false;
    }

    /// <inherited from Intherface />
    public virtual void Register(object layer)
    {
        IPausable pausable = this;
        Singleton<PauseManager>.Instance.RegisterObject(pausable, layer);
    }

    /// <inherited from Intherface />
    public virtual void Unregister()
    {
        IPausable pausable = this;
        Singleton<PauseManager>.Instance.UnregisterObject(pausable);
    }
    #endregion

    #region UtilsThunder
    //Calculates the intensity and the length of the next peak of a current lightning.
    //Depends on "min" et "max" options.
    private void RandomizeNextPart()
    {
        // Peaks alternate: low ones draw from [m_MinIntensity, m_MaxLowPeakIntensity], high ones
        // from [m_MidIntensity, m_MaxHighPeakIntensity].
        if (m_IsHighPeak)
        {
            m_IsHighPeak = false;
            _peakIntensity = Random.Range(m_MinIntensity, m_MaxLowPeakIntensity);
            _peakLength = ComputeLength();
        }
        else
        {
            m_IsHighPeak = true;
            _peakIntensity = Random.Range(m_MidIntensity, m_MaxHighPeakIntensity);
            _peakLength = ComputeLength();
        }
    }

    //Calculates the options for the next lightning and 
    //calculates the beginning of the next thunder.
    private void RandomizeNextLightning()
    {
        // The int Random.Range excludes the max, so defaults draw 1 to 3, giving 1, 3 or 5 peaks;
        // an odd count starting high also ends high. m_MinPeakCount must be at least 1, because a
        // count of -1 never decrements to zero.
        _peakCount = Random.Range(m_MinPeakCount, m_MaxPeakCount) * 2 - 1 ;
        m_IsHighPeak = true;

        _peakIntensity = Random.Range(m_MidIntensity, m_MaxHighPeakIntensity);
        _peakLength = ComputeLength();

        _lightningNextStart = Random.Range(m_MinTimeBetweenLightnings, m_MaxTimeBetweenLightnings);
    }

    //Calculates the length of the next thunder according it has to be long or short.
    //If it misses: long peak.
    private float ComputeLength()
    {
        // With zero length, each peak ends as soon as the light is within 0.01 of its target.
        if (m_OnlyShortPeaks)
            return 0.0f;

        if (m_IsHighPeak)
            return Random.Range(m_MinPeakLength, m_MaxHighPeakLength);
        else
            return Random.Range(m_MinPeakLength, m_MaxLowPeakLength);
    }

    //Initialize the rotations of the Thunder to include different possibilities
    //of orientation.
    private void InitializeRotations()
    {
        // Four fixed Euler orientations in degrees; one is picked at random between bursts.
        m_PossibleRotations = new Vector3[4];

        m_PossibleRotations[0] = new Vector3(-18, -47, -0.1f);
        m_PossibleRotations[1] = new Vector3(-17, 64, -70.5f);
        m_PossibleRotations[2] = new Vector3(-28, -57, 311);
        m_PossibleRotations[3] = new Vector3(-17.6f, 38, 1.12f);
    }
    #endregion

}
