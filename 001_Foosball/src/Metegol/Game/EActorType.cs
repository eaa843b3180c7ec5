namespace Metegol.Game
{
    /// <summary>
    /// Kinds of actor the factory instantiates. A value's name is the asset folder its prefab is
    /// loaded from, and the name given to the field.
    /// </summary>
    public enum EActorType
    {
        Field,
        Ball,
    }
}
