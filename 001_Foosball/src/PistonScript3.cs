/*
 * Plays particle puffs timed to 16 piston strokes, using the same schedule as the other pistons
 * but starting after 7.06 seconds. CalculationDuration then CalculationImpactTime must run first
 * so the coroutine has stroke and impact times. Each stroke waits until its impact, puffs for up
 * to one second and waits out the rest.
 */
using System.Collections;
using UnityEngine;
using JalbeVio;

public class PistonScript3 : IxteFen
{
    #region Constants
    const float c_TimeStepAnimation            = 0.0276f;
    #endregion

    #region Public
    private float m_Purcentage = 100f;
    private float[] m_TimeTab = new float[16];
    private float[] m_TimeImpact = new float[16];
    private float m_StartAnimation = 7.06f;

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

            // Sixth stroke: 2.07 - 1.122 = 0.948 s, below the 1 s cap, so the whole remainder is
            // puff and the following wait is zero.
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
            // At i = 5 the percentage is 75, giving 0.0276*75 = 2.07 s; it keeps falling if this
            // is called again.
            m_TimeTab[i] = c_TimeStepAnimation * m_Purcentage;
            m_Purcentage -= 5f;
        }
    }

    public void CalculationImpactTime()
    {
        for (int i = 0; i < 16; i++)
        {
            // Impact at 54.21% of the stroke: 2.07 s gives 1.122 s.
            m_TimeImpact[i] = (m_TimeTab[i] / 100) *54.21f;
        }
    }
    #endregion
}
