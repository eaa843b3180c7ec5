/*
 * Applies the debug-selected graphics reductions in a fixed order: shader swap, then scenery
 * trimming, then particle scaling, each only when its DebugComponent_iPad setting asks for it. A
 * log line is written before each step whether or not that step runs.
 */
using JalbeVio;

public class GraphicsConfiguration : IxteFen
{
    public static void ManageGraphics()
    {
            Logger.Log("Tracker", "GraphicsConfiguration.ManageGraphics() : sweep shaders");
        if(DebugComponent_iPad.RemoveShaders)
        {
            ShaderRemover.UpdateShaders();
        }

            Logger.Log("Tracker", "GraphicsConfiguration.ManageGraphics() : reduce scenery");
        if(DebugComponent_iPad.ReduceScenery)
        {
            SceneryReducer.UpdateScenery();
        }

            Logger.Log("Tracker", "GraphicsConfiguration.ManageGraphics() : reduce particles");
        // Only these two modes scale particles: one keeps 50% of each emission rate and the other
        // sets every rate to zero. Any other mode leaves particles as they are.
        if(DebugComponent_iPad.ParticlesReduction == DebugComponent_iPad.EParticlesReduction.HalfReducted)
        {
            ParticlesReducer.ReduceParticles(.5f);
        }

        if(DebugComponent_iPad.ParticlesReduction == DebugComponent_iPad.EParticlesReduction.WithoutParticles)
        {
            ParticlesReducer.ReduceParticles(0f);
        }
    }
}
