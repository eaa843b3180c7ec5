/*
 * Each Starting call runs its own coroutine, which waits 30 seconds, plays the particle system for
 * 3 seconds and then stops it.
 */
using System.Collections;
using UnityEngine;
using JalbeVio;

public class VanneRegulationScript : IxteFen
{
    #region Public
    

    public void Starting()
    {
        StartCoroutine(VanneRegulationParticles());
    }

    private IEnumerator VanneRegulationParticles()
    {
        yield return new WaitForSeconds(30);

        particleSystem.Play();
        yield return new WaitForSeconds(3);
        particleSystem.Stop();

        yield return null;
    }

    #endregion
}
