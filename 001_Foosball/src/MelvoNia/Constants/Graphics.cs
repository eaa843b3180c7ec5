namespace MelvoNia.Constants.Graphics
{
	/// <summary>
	/// Names of the animation curves that drive effects; a curve is looked up by ToString().
	/// </summary>
	public enum ECurveName
	{
		SFX_SpecialSkill = 0,
	}
}
