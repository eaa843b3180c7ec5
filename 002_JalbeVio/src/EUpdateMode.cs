/*
 * Selects which Unity update loop a piece of logic runs in.
 */
namespace JalbeVio
{
	public enum EUpdateMode
	{
		FixedUpdate,
		Update,
		LateUpdate,
	}
}
