namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// Raised once per space each time the spaces are loaded or reloaded; the listeners find the
    /// space by its name.
    /// </summary>
    public sealed class SpaceAppearedEvent : SpaceEventBase
    {
        public SpaceAppearedEvent(string spaceName)
            : base(spaceName)
        {
        }
    }
}
