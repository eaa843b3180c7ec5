namespace PassToTen.Field
{
    /// <summary>
    /// Component interface of the field behaviour. The field runs no swappable component of its
    /// own, so nothing is called through it.
    /// </summary>
    public interface IFieldComponent
    {
    }
}
