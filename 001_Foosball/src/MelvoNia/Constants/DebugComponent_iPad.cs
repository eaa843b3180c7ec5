/// <summary>
/// Switches that lighten the graphics on small devices. All off.
/// </summary>
public static class DebugComponent_iPad
{
	public enum EParticlesReduction
	{
		None = 0,
		HalfReducted,
		WithoutParticles,
	}

	public static EParticlesReduction ParticlesReduction = EParticlesReduction.None;
	public static bool ReduceScenery = false;
	public static bool RemoveShaders = false;
}
