/// <summary>
/// The property a MeshAnimator drives. The value n is bit n of the mask given to
/// MeshAnimator.CreateAnimators, and Count ends the range that it walks.
/// </summary>
public enum EAnimType
{
	Position = 0,
	Rotate,
	Scale,
	/// <summary>
	/// The colour of the transform's renderer material.
	/// </summary>
	Color,
	Count
}
