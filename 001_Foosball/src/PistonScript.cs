/*
 * Plays particle puffs timed to 16 piston strokes. CalculationDuration must run before
 * CalculationImpactTime, because impact times are derived from stroke lengths. Starting then
 * launches a coroutine that waits m_StartAnimation seconds. For each stroke it waits until the
 * impact point, plays particles for up to one second and waits out the rest of the stroke.
 */
using System.Collections;
using UnityEngine;
using JalbeVio;

public class PistonScript : IxteFen
{
    #region Constants
    const float c_TimeStepAnimation            = 0.0276f;
    #endregion

    #region Public
    private float m_Purcentage  = 100f;
    private float[] m_TimeTab   = new float[16];
    private float[] m_TimeImpact   = new float[16];
    private float m_StartAnimation = 6.13f;

    public void Starting()
    {
        StartCoroutine(VanneRegulationParticles());
    }

    private IEnumerator VanneRegulationParticles()
    {
        yield return new WaitForSeconds(m_StartAnimation);

        for (int i = 0; i < 16; i++)
        {
            yield return new WaitForSeconds(m_TimeImpact[i]);
            
            // First stroke: 2.76 - 1.496 = 1.264, so the puff is capped at 1 s and 0.264 s
            // remains. The loop's total wait equals the sum of all strokes, 27.6 s.
            float puff = Mathf.Min(1f, m_TimeTab[i] - m_TimeImpact[i]);
            particleSystem.Play();
            yield return new WaitForSeconds(puff);
            particleSystem.Stop();
            
            yield return new WaitForSeconds(m_TimeTab[i] - m_TimeImpact[i] - puff);
        }

        yield return null;
    }

    public void CalculationDuration()
    {
        for (int i = 0; i < 16; i++)
        {
            // The percentage drops 5 per stroke: 0.0276*100 = 2.76 s for the first stroke down to
            // 0.0276*25 = 0.69 s for the sixteenth. It is never reset, so a second call continues
            // from 20.
            m_TimeTab[i] = c_TimeStepAnimation * m_Purcentage;
            m_Purcentage -= 5f;
        }
    }

    public void CalculationImpactTime()
    {
        for (int i = 0; i < 16; i++)
        {
            // Impact falls at 54.21% of each stroke, for example 2.76 s becomes 1.496 s.
            m_TimeImpact[i] = (m_TimeTab[i] / 100) * 54.21f;
        }
    }
    #endregion
}
