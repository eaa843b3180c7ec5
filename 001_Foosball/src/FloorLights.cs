/*
 * Scrolls the floor light material and answers goals with a timed colour show. Start hooks
 * SetFreak to the goal event, registers for pausing and fills the colour table. It also reads the
 * normal scroll speed from the first ModifyOffsetUV component and the normal colour and tiling
 * from the material. A goal shuffles the colours and switches to faster scrolling and wider
 * tiling. Update then steps through the colours until the show time runs out and restores the
 * normal look. Pause stops the scroll and passes the current speed state to Resume through the
 * returned array.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Pause;
using JalbeVio.Graphics;
using MelvoNia.Constants;

public class FloorLights : IxteFen, IPausable
{
    /// <summary>
    /// Show settings: scroll speed written to every ModifyOffsetUV, total length in seconds,
    /// seconds per colour, and texture tiling.
    /// </summary>
    public float m_FreakSpeed = 0.7f;
    public float m_FreakDuration = 4.0f;
    public float m_FreakColorChangeTime = 0.1f;
    public Vector2 m_FreakTiling = new Vector2(5.0f, 0.5f);

    /// <summary>
    /// Stays at -1 when there is no ModifyOffsetUV component. In that case m_SpeedModifier is null
    /// and SetSpeedLights never writes a speed.
    /// </summary>
    private float m_NormalSpeed = -1.0f;
    private Color m_NormalColor = Color.black;
    private Vector2 m_NormalTiling = Vector2.zero;

    private ModifyOffsetUV[] m_SpeedModifier;

    private NotifierManager m_NotifierManager;
    private bool m_IsFreaking;
    private float m_FreakEndTime;
    private float m_ColorChangeTime;
    private int m_CurColor;
    private Color[] m_ColorsOfGarrero;
    private bool m_IsPaused;

    protected override void Start()
    {
        base.Start();
        m_NotifierManager = Singleton<NotifierManager>.Instance;
        m_NotifierManager.RegisterDelegate(SetFreak, MelvoNia.Constants.Event.EEvent.Goal);

        Register(PauseManager.ELayer.Game);

        InitColors();
        m_SpeedModifier = gameObject.GetComponents<ModifyOffsetUV>();
        if (m_SpeedModifier.Length == 0)
        {
            Logger.Log("Error", "Speed modifier not found !");
            // Null marks the absence of components, and SetSpeedLights checks for it before
            // writing speeds.
            m_SpeedModifier = null;
        }
        else
        {
            // The normal speed is read from the first component only, but SetSpeedLights writes it
            // to all of them.
            m_NormalSpeed = m_SpeedModifier[0].m_OffsetModifier.x;
        }

        // We always use the default field material in the lights. So, instead of storing all the values by hand in the editor, we get the material color from the gameobject itself. 
        m_NormalColor = this.renderer.material.color;
        m_NormalTiling = this.renderer.material.mainTextureScale;
    }

    protected override void Update()
    {
        base.Update();
        if (m_IsPaused)
        {
            return;
        }

        if (m_IsFreaking)
        {
            m_FreakEndTime -= Time.deltaTime;
            m_ColorChangeTime -= Time.deltaTime;

            // When the show time ends, colour, tiling and speed all return to the values read in
            // Start, and the colour index goes back to 0.
            if (m_FreakEndTime <= 0.0f)
            {
                m_IsFreaking = false;
                m_CurColor = 0;
                renderer.material.SetColor("_Color", m_NormalColor);
                SetSpeedLights(1);
            }
            else if (m_ColorChangeTime <= 0.0f)
            {
                // Wraps over all 11 colours. A 4 s show at 0.1 s per colour takes about 40 steps,
                // so it goes round the table more than three times.
                m_CurColor = (m_CurColor + 1) % m_ColorsOfGarrero.Length;
                renderer.material.SetColor("_Color", m_ColorsOfGarrero[m_CurColor]);
                m_ColorChangeTime = m_FreakColorChangeTime;
            }
        }
    }

    #region IPausable

    public object[] Pause(object layer)
    {
        m_IsPaused = true;
        // State 2 if a show is running, otherwise 1. Resume hands this state back to
        // SetSpeedLights, so speed and tiling return as they were. The show timers also hold still
        // while paused, because Update returns early.
        int speedStatus = 1;
        if (m_IsFreaking)
        {
            speedStatus = 2;
        }

        // State 0 sets both tiling and scroll speed to zero.
        SetSpeedLights(0);
        return new object[] { speedStatus };
    }

    public void Resume(object[] param, object layer)
    {
        m_IsPaused = false;
        // param has to be the array returned by Pause, with the state as a boxed int in slot 0.
        SetSpeedLights((int)param[0]);
    }

    public void Register(object layer)
    {
        Singleton<PauseManager>.Instance.RegisterObject(this, layer);
    }

    public void Unregister()
    {
        Singleton<PauseManager>.Instance.UnregisterObject(this);
    }

    #endregion //IPausable

    #region private

    private void SetFreak(params System.Object[] args)
    {
        // A goal during a running show reshuffles the colours and restarts both timers from full.
        m_CurColor = 0;
        MixColors();
        renderer.material.SetColor("_Color", m_ColorsOfGarrero[m_CurColor]);
        SetSpeedLights(2);
        m_FreakEndTime = m_FreakDuration;
        m_ColorChangeTime = m_FreakColorChangeTime;
        m_IsFreaking = true;
    }

    /// <summary>
    /// State 1 means normal and 2 means show; any other value sets tiling and speed to zero. The
    /// main and illumination textures always get the same tiling.
    /// </summary>
    private void SetSpeedLights(int state)
    {
        Vector2 tiling = Vector2.zero;
        float speed = 0.0f;
        if (state == 1)
        {
            tiling = m_NormalTiling;
            speed = m_NormalSpeed;
        }
        else if (state == 2)
        {
            tiling = m_FreakTiling;
            speed = m_FreakSpeed;
        }

        renderer.material.SetTextureScale("_MainTex", tiling);
        renderer.material.SetTextureScale("_Illum", tiling);

        if (m_SpeedModifier != null)
        {
            for (int i = 0; i < m_SpeedModifier.Length; ++i)
            {
                m_SpeedModifier[i].m_OffsetModifier.x = speed;
            }
        }
    }

    private void MixColors()
    {
        int ind1;
        int ind2;
        // Makes ten random pair swaps in place. The int Random.Range excludes its upper bound, so
        // with 11 colours each index is 1..10 minus 1, which is 0..9.
        for (int k = 0; k < 10; ++k)
        {
            ind1 = Random.Range(1, m_ColorsOfGarrero.Length) - 1;
            ind2 = Random.Range(1, m_ColorsOfGarrero.Length) - 1;
			
            Color tmp = m_ColorsOfGarrero[ind1];
            m_ColorsOfGarrero[ind1] = m_ColorsOfGarrero[ind2];
            m_ColorsOfGarrero[ind2] = tmp; 
        }
    }

    private void InitColors()
    {
        // Eleven fixed colours for the show; MixColors reorders this array in place.
        m_ColorsOfGarrero = new Color[11];
        m_ColorsOfGarrero[0] = new Color(0.9568628f, 0.1607843f, 0.8156863f);
        m_ColorsOfGarrero[1] = new Color(0.5058824f, 0.2901961f, 1.0f);
        m_ColorsOfGarrero[2] = new Color(0.2705882f, 0.9607843f, 0.0f);
        m_ColorsOfGarrero[3] = new Color(0.9607843f, 0.5215687f, 0.0f);
        m_ColorsOfGarrero[4] = new Color(0.4588235f, 0.9686275f, 1.0f);
        m_ColorsOfGarrero[5] = new Color(0.9098039f, 0.1843137f, 0.4588235f);
        m_ColorsOfGarrero[6] = new Color(0.2196078f, 0.9372549f, 0.6078432f);
        m_ColorsOfGarrero[7] = new Color(0.5764706f, 0.2196078f, 0.9372549f);
        m_ColorsOfGarrero[8] = new Color(0.4f, 0.9254902f, 0.1411765f);
        m_ColorsOfGarrero[9] = new Color(0.4156863f, 0.5137255f, 0.9254902f);
        m_ColorsOfGarrero[10] = new Color(0.4627451f, 0.854902f, 0.0f);
    }
    #endregion //private
}
