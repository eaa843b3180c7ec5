/*
 * Names the two feet, Left and Right, which default to values 0 and 1.
 */
namespace PanYQueso.Avatar
{
    public enum EFoot
    {
        Left,
		Right
    }
}
