namespace Foosball.Team
{
    /// <summary>
    /// Behaviour unit that a Team could be given. The team runs no component of its own yet, so
    /// nothing is asked of one.
    /// </summary>
    public interface ITeamComponent
    {
    }
}
