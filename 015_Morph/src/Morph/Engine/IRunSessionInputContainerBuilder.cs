namespace Morph.Engine
{
    /// <summary>
    /// Builds the reader of a run's input container (the records or stream a server run is started
    /// with). The host supplies it; the incoming HTTP request action reads the container through it.
    /// </summary>
    public interface IRunSessionInputContainerBuilder
    {
        /// <summary>Reads the run's input (request body and records) into one container.</summary>
        global::System.Threading.Tasks.Task<global::Morph.FSContracts.IncomingRequestContainer> BuildContainerAsync(global::System.Threading.CancellationToken cancellationToken);
    }
}
