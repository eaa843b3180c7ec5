/*
 * Scales the emission rate of every particle system below the transform found as "Game", visiting
 * children depth first.
 */
using JalbeVio;

using UnityEngine;

public class ParticlesReducer : IxteFen
{
    public static void ReduceParticles(float percent)
    {
        Transform field = Finder.FindTransform(null, "Game");
        CheckChildren(field, percent);
    }

    private static void CheckChildren(Transform parent, float percent)
    {
        Transform child = null;
        for(int i = 0; i < parent.childCount; i++)
        {
            child = parent.GetChild(i);
            if(child.particleSystem != null)
            {
                // The rate is multiplied, not set, so repeated calls compound: 1000 becomes 500 at
                // 0.5, a second call at 0.5 leaves 250, and 0 stops emission.
                child.particleSystem.emissionRate = child.particleSystem.emissionRate * percent;
            }

            if(child.childCount > 0)
            {
                CheckChildren(child, percent);
            }
        }
    }
}
