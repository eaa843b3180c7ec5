namespace Futvolley.Field
{
    /// <summary>
    /// Behaviour unit that a Field could be given. The field runs no component of its own yet,
    /// so nothing is asked of one.
    /// </summary>
    public interface IFieldComponent
    {
    }
}
