/*
 * Device screen classes: iPhone, iPad, or none.
 */
namespace JalbeVio
{
	public enum EResolution
	{
		IPhone,
		IPad,
		None
	}
}
