namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// Raised after the whole spaces collection was rebuilt from a new location, after the
    /// SpaceAppearedEvent of each space.
    /// </summary>
    public sealed class SpacesRealoadedEvent : SystemEventBase
    {
    }
}
