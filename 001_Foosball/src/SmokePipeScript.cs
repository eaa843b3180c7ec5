/*
 * Plays the particle system for the duration passed to Starting, beginning 35 seconds after the
 * call.
 */
using System.Collections;
using UnityEngine;
using JalbeVio;

public class SmokePipeScript : IxteFen
{

    #region Public
    private float m_DurationPipeSmoke;

    public void Starting(float duration)
    {
        // The coroutine stops at its 35-second wait and reads m_DurationPipeSmoke only afterwards,
        // so the value set on the next line still takes effect.
        StartCoroutine(SmokePipeParticles());
        m_DurationPipeSmoke = duration;
    }

    private IEnumerator SmokePipeParticles()
    {
        yield return new WaitForSeconds(35);

        particleSystem.Play();
        yield return new WaitForSeconds(m_DurationPipeSmoke);
        particleSystem.Stop();

        yield return null;
    }
    #endregion
}
