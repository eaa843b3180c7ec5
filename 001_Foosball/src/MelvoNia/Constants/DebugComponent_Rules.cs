/// <summary>
/// Debug switches of the rules.
/// </summary>
public static class DebugComponent_Rules
{
	public static bool CatchBallRuleEventLog = false;
	public static bool CatchBallRuleLog = false;
	public static bool DisplayDebugRules = false;
}
