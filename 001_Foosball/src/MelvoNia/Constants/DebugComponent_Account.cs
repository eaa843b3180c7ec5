/// <summary>
/// Debug switch of the account page. The account activation is never skipped unless this is set.
/// </summary>
public static class DebugComponent_Account
{
	public static bool SkipActivateAccount = false;
}
