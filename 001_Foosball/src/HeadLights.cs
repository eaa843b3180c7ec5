using UnityEngine;
using JalbeVio;
using JalbeVio.Pause;
using JalbeVio.Graphics;
using JalbeVio.Sound;

/// <summary>
/// Simulates a passing vehicle: the yellow light leads, the red light follows one vehicle length
/// behind, both sweeping along X, with a car sound started just before the sweep.
/// </summary>
public class HeadLights : IxteFen, IPausable
{
    #region Fields private
    private	float	m_VehiculeNextStart = 0.0f;
    public	float	m_MinTimeBetweenVehicules;

    private	Transform	m_RedLight		= null;
    private	Transform	m_YellowLight	= null;

    /// <summary>
    /// Makes the car sound start once per vehicle; cleared when the next vehicle is set up.
    /// </summary>
    private	bool	m_CarDrived		= false;

    private SoundManager					m_SoundManager	= null;

    private	bool	m_IsPaused						= false;
    #endregion

    #region Fields public
    //Here are all the parameters to modify.
    public float	m_MinVehiculeSize		= 20.0f;
    public float	m_MaxVehiculeSize		= 50.0f;

    public float	m_MaxYellowIntensity	= 2.86f;
    public float	m_MaxRedIntensity		= 2.86f;

    public float	m_MinVehiculeSpeed		= 20.0f;
    public float	m_MaxVehiculeSpeed		= 90.0f;
    
    public float    m_MaxTimeBetweenVehicules       = 10.0f;

    public float	m_FadingRatio	= 40.0f;
    private float	m_FadingSpeed	= 0.75f;

    public float	m_XInitialPosition	= -65.0f;
    public float    m_YPosition         = -2.0f;
    public float	m_ZPosition			= -17.0f;

    //Where are the lights ?
    private	float	m_CurRedPosition	= -65.0f;
    private	float	m_CurYellowPosition	= -65.0f;

    //The size and speed of the current vehicule.
    private	float	m_VehiculeSize		= -1.0f;
    private	float	m_VehiculeSpeed		= -1.0f;
    /// <summary>
    /// Direction sign: positions are multiplied by it before every comparison, so one path serves
    /// both directions. With 1, lights start at x 65 (defaults) and travel toward negative X.
    /// </summary>
    private int     m_IsLeftToRight     = 1;
    #endregion

    #region Initialize
    //Get the two Lights. If they does not exist, display error messages.
    //Initialize the first vehicule and sets the initial intensity of both lights to 0.
    protected override void Start()
    {
        base.Start();

        m_RedLight = Finder.FindTransform(transform, "Redlight");
        m_YellowLight = Finder.FindTransform(transform, "Yellowlight");

        if (m_RedLight == null)
        {
            Logger.LogRed("Child \"Redlight\" not found.");
        }
        if (m_YellowLight == null)
        {
            Logger.LogRed("Child \"Yellowlight\" not found.");
        }

        // Order matters: RandomizeNextVehicule sets m_VehiculeSpeed, which InitializeVehicule
        // turns into m_FadingSpeed; swapped, the first vehicle would fade with a speed of -1/40.
        RandomizeNextVehicule();
        InitializeVehicule();

        Register(PauseManager.ELayer.Physic);

        Singleton<SoundManager>.GetInstance(ref m_SoundManager);
    }
    #endregion

    #region Loop
    //Update the given lightning, including:
    //- the start time of the next vehicule
    //- the position of the lights
    //- the intensity of the lights depending on the position, the size and the speed of the vehicule.
    protected override void Update()
    {
        base.Update();
        float delta;
        float YellowDelta = 0.0f;
        float RedDelta = 0.0f;


        // Both lights are required; if either child is missing the whole effect stays idle.
        if (m_IsPaused == false && m_RedLight != null && m_YellowLight != null)
        {
            m_VehiculeNextStart -= Time.deltaTime;

            //if the vehicule is going to pass, the sound of the car starts.
            if (m_VehiculeNextStart >= 0 && m_VehiculeNextStart <= 0.1f && !m_CarDrived)
            {

                // Plays only inside the last 0.1 s before the sweep starts.
                AudioElement element = m_SoundManager.Play("MovingCar", SoundConfig.EAudioGroup.AmbientFX, PauseManager.ELayer.Physic, 0, 0, 1.0f, 64, false, false, true);

                if (element)
                {

                    // Parenting the sound to the red light makes it travel with the rear light.
                    element.GameObject.transform.parent = m_RedLight;

                    element.GameObject.transform.localPosition = Vector3.zero;

                }
                m_CarDrived = true;
            }

            //Passage of the vehicule.
            if (m_VehiculeNextStart <= 0)
            {

                // Example: speed 50, deltaTime 0.02 and direction 1 give -1 unit per frame.
                delta = -m_IsLeftToRight * m_VehiculeSpeed * Time.deltaTime;

                // The yellow light moves until its signed X reaches m_XInitialPosition, i.e. from
                // +65 to -65 with defaults.
                if (m_IsLeftToRight * m_CurYellowPosition > m_XInitialPosition)
                    YellowDelta = delta;



                // The red light waits until the yellow one is m_VehiculeSize ahead: with size 30
                // it starts once the yellow passes x 35, which keeps the gap equal to the vehicle
                // length.
                if (m_IsLeftToRight * m_CurRedPosition > m_XInitialPosition &&
                    (m_IsLeftToRight * m_CurYellowPosition < -m_XInitialPosition - m_VehiculeSize || m_IsLeftToRight * m_CurYellowPosition > -m_XInitialPosition))
                    RedDelta = delta;


                m_YellowLight.Translate(YellowDelta, 0, 0);
                m_CurYellowPosition = m_YellowLight.position.x;

                m_RedLight.Translate(RedDelta, 0, 0);
                m_CurRedPosition = m_RedLight.position.x;

                //If the vehicule is in the screen: make the intensity growing
                //from "MinIntensity" to another value (depends of the vehicle)
                if (m_IsLeftToRight * m_CurYellowPosition > 0)
                    m_YellowLight.light.intensity = Mathf.Lerp(
                        m_YellowLight.light.intensity,
                        m_MaxYellowIntensity,
                        Time.deltaTime * m_FadingSpeed);

                // Lights brighten while their signed X is above 0 and fade once below; at exactly
                // 0 the intensity is left as it is for that frame.
                if (m_IsLeftToRight * m_CurRedPosition > 0)
                    m_RedLight.light.intensity = Mathf.Lerp(
                        m_RedLight.light.intensity,
                        m_MaxRedIntensity,
                        Time.deltaTime * m_FadingSpeed);


                //If it left the screen: the intensity must decrease.
                if (m_IsLeftToRight * m_CurYellowPosition < 0 )
                    m_YellowLight.light.intensity = Mathf.Lerp(
                        m_YellowLight.light.intensity,
                        0,
                        Time.deltaTime * m_FadingSpeed);

                if (m_IsLeftToRight * m_CurRedPosition < 0)
                    m_RedLight.light.intensity = Mathf.Lerp(
                        m_RedLight.light.intensity,
                        0,
                        Time.deltaTime * m_FadingSpeed);


                //If both have lefts the screen: modify the start time of the next one.
                if ((m_IsLeftToRight * m_CurYellowPosition <= m_XInitialPosition && m_IsLeftToRight * m_CurRedPosition <= m_XInitialPosition))
                {
                    // Runs once both lights reach the far bound: new timer, size and speed first,
                    // then the lights jump back to the start and go dark.
                    RandomizeNextVehicule();
                    InitializeVehicule();
                    m_CarDrived = false;
                }

            }//!if vehicule passes
        }//!if m_IsPaused  == false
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

    #region UtilsVehicule
    //Moves the two lightning under the manhole with a given intensity and position.
    //Compute the fading speed depending on the vehicle.
    private void InitializeVehicule()
    {
        if (m_YellowLight != null && m_RedLight != null)
        {
            m_YellowLight.position = new Vector3(-m_XInitialPosition * m_IsLeftToRight  , m_YPosition, m_ZPosition);
            m_YellowLight.light.intensity = 0;

            m_RedLight.position = new Vector3(-m_XInitialPosition * m_IsLeftToRight, m_YPosition, m_ZPosition);
            m_RedLight.light.intensity = 0;
        }

        // Faster vehicles fade faster: speed 60 with ratio 40 gives 1.5, so each frame closes 1.5
        // × deltaTime of the remaining gap. A ratio of 0 gives an infinite speed, which Lerp
        // clamps to an instant change.
        m_FadingSpeed = m_VehiculeSpeed / m_FadingRatio;
    }
    //Starts randomly a new vehicule and gives it a size and a speed 
    //(from "MinSize" to "MaxSize" and from "MinSpeed" to "MaxSpeed")
    private void RandomizeNextVehicule()
    {
        // m_MinTimeBetweenVehicules has no initializer, so it is 0 unless set in the inspector.
        m_VehiculeNextStart = Random.Range(m_MinTimeBetweenVehicules, m_MaxTimeBetweenVehicules);

        m_VehiculeSize = Random.Range(m_MinVehiculeSize, m_MaxVehiculeSize);
        m_VehiculeSpeed = Random.Range(m_MinVehiculeSpeed, m_MaxVehiculeSpeed);
    }
    #endregion
}
