/*
 * Flashes the floor line red after a foul or an out-of-field event, then fades it back. SetFoul
 * starts the fade-in and sets when the hold ends. Update raises the blend each frame, waits until
 * that time passes, then lowers the blend to zero and restores the starting colour.
 */
using UnityEngine;
using JalbeVio;

public class HighlightFloorLine : IxteFen 
{
    public float m_HightlightDuration = 1.5f;
    public float m_SmoothCoefficient = 0.2f;

    private NotifierManager m_NotifierManager;

    private Color m_InitialColor = Color.black;
    private Color m_FoulColor = Color.red;
    private float m_ActualLerp = 0;
    private Material m_Material;

    private bool m_Highlight = false;
    private bool m_ShutDown = false;
    private float m_EndFoulTime = 0;

    protected override void Start()
    {
        base.Start();

        m_NotifierManager = Singleton<NotifierManager>.Instance;
        // Both events share one handler, so a new event during a flash restarts the hold and the
        // fade-in from its first step.
        m_NotifierManager.RegisterDelegate(SetFoul, MelvoNia.Constants.Event.EEvent.Foul);
        m_NotifierManager.RegisterDelegate(SetFoul, MelvoNia.Constants.Event.EEvent.OutOfField);
        // Reading renderer.material gives this renderer its own material instance, so the colour
        // changes affect only this line.
        m_InitialColor = transform.renderer.material.GetColor("_Color");
        m_Material = transform.renderer.material;
    }

    protected override void Update()
    {
        base.Update();

        if (m_Highlight)
        {
            Color color = Color.black;

            // The step is applied per frame, not per second. At 0.2 the line reaches full red 4
            // frames after SetFoul. m_ActualLerp is kept within [0, 1], so the fade back starts
            // from full red as soon as the hold ends.
            m_ActualLerp = Mathf.Clamp01(m_ActualLerp + m_SmoothCoefficient * (m_ShutDown? -1 : 1));
            color = Color.Lerp(m_InitialColor, m_FoulColor, m_ActualLerp);
            m_Material.SetColor("_Color", color);

            if (m_ShutDown)
            {
                if (m_ActualLerp <= 0)
                {
                    m_Highlight = false;
                    m_ShutDown = false;
                    m_Material.SetColor("_Color", m_InitialColor);
                }
            }
            else
            {
                // Time.time is absolute, so the hold ends m_HightlightDuration seconds after the
                // latest SetFoul, which is 1.5 s by default.
                if (m_EndFoulTime < Time.time)
                {
                    m_ShutDown = true;
                }
            }
        }
    }

    #region private

    private void SetFoul(params System.Object[] args)
    {
        Color color = Color.Lerp(m_InitialColor, m_FoulColor, m_SmoothCoefficient);
        // The blend starts one step in, matching the colour set a few lines below.
        m_ActualLerp = m_SmoothCoefficient;
        m_Highlight = true;
        m_ShutDown = false;
        m_EndFoulTime = Time.time + m_HightlightDuration;
        m_Material.SetColor("_Color", color);
    }

    #endregion //private
}
