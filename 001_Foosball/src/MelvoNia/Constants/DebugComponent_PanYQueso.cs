/// <summary>
/// Debug switches of the PanYQueso mode.
/// </summary>
public static class DebugComponent_PanYQueso
{
	/// <summary>
	/// Foosball starts once the teams are picked.
	/// </summary>
	public static bool AllowStartFoosball = true;
	/// <summary>
	/// None lets the avatars pick their own animation.
	/// </summary>
	public static PanYQueso.Avatar.Avatar.EAnimatorSubState AnimToPlay = PanYQueso.Avatar.Avatar.EAnimatorSubState.None;
	public static bool FreeDribbleAvatar = false;
	/// <summary>
	/// Chance in percent, each second, that a waiting avatar asks to be taken; the highlighted
	/// avatar adds SelectedBonusPercent to it.
	/// </summary>
	public static int TakeMePercent = 20;
	public static int SelectedBonusPercent = 30;
	public static bool SkipPanYQueso = false;
}
