namespace PassToTen.Team
{
    /// <summary>
    /// Component interface of the team behaviour. The team runs no swappable component of its
    /// own, so nothing is called through it.
    /// </summary>
    public interface ITeamComponent
    {
    }
}
