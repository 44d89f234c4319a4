namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// The kind of a poller trigger (an F# union without fields).
    /// </summary>
    public enum PollerType
    {
        FakePoller = 0,
        EmailReceivedPoller = 1,
        DbRowsAddedPoller = 2,
        WebResponseChangedPoller = 3
    }

    /// <summary>
    /// The kind of a listener trigger (an F# union without fields).
    /// </summary>
    public enum ListenerType
    {
        FakeListener = 0,
        FileEventsListener = 1
    }
}
