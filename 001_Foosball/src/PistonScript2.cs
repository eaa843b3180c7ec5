/*
 * Plays particle puffs timed to 16 piston strokes, using the same schedule as the first piston but
 * starting after 6.6 seconds. The stroke lengths and impact times must be computed, in that order,
 * before Starting runs the coroutine. Each stroke waits until its impact, puffs for up to one
 * second, then waits out the remainder.
 */
using System.Collections;
using UnityEngine;
using JalbeVio;

public class PistonScript2 : IxteFen
{
    #region Constants
    const float c_TimeStepAnimation            = 0.0276f;
    #endregion

    #region Public
    private float m_Purcentage = 100f;
    private float[] m_TimeTab = new float[16];
    private float[] m_TimeImpact = new float[16];
    private float m_StartAnimation = 6.6f;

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

            // Last stroke: 0.69 - 0.374 = 0.316 s, so the puff fills the whole remainder and the
            // final wait is zero.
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
            // Stroke lengths fall from 2.76 s to 0.69 s in steps of 0.0276*5 = 0.138 s; the
            // percentage is not reset between calls.
            m_TimeTab[i] = c_TimeStepAnimation * m_Purcentage;
            m_Purcentage -= 5f;
        }
    }

    public void CalculationImpactTime()
    {
        for (int i = 0; i < 16; i++)
        {
            // Each impact sits at 54.21% of its stroke: 0.69 s gives 0.374 s.
            m_TimeImpact[i] = (m_TimeTab[i] / 100) * 54.21f;
        }
    }
    #endregion
}
