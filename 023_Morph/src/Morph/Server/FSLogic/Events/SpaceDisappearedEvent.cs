namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// Raised when a space leaves the spaces collection (the counterpart of SpaceAppearedEvent); the listeners
    /// (the SFTP server, the scheduler, the dashboards, the failed computations) let go of it by its name.
    /// </summary>
    public sealed class SpaceDisappearedEvent : SpaceEventBase
    {
        public SpaceDisappearedEvent(string spaceName)
            : base(spaceName)
        {
        }
    }
}
