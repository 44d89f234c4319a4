namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// The steps of the server's life, in order: a step only ever moves to a later one.
    /// </summary>
    public enum GlobalServerStatus
    {
        Initializing = 0,
        CoreServicesStarted = 1,
        Started = 2,
        Stopping = 3,
        Error = 4
    }
}
