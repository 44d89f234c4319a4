using Morph.FSContracts.RunEnvironments;

namespace Morph.DataDrivers.MorphServer;

/// <summary>
/// Collects all parameters needed to exchange information with <see cref="Renmerix.Server"/>
/// </summary>
public class ServerExecutionContext
{
    /// <summary>
    /// All fields are readonly and exposed through getters only, so a context keeps the values it
    /// was built with for its whole lifetime.
    /// </summary>
    private readonly InitiatorContextDescriptor _initiatorContextDescriptor;
    private readonly string _spaceName;
    private readonly IServerSpaceFileResolver _serverSpaceFileResolver;
    private readonly Guid _instanceRunId;

    /// <summary>
    /// Creates a new <see cref="ServerExecutionContext"/>
    /// </summary>
    /// <param name="initiatorContextDescriptor">Descriptor describing data of initiator </param>
    /// <param name="spaceName">Name of the server space the instance will be run in</param>
    /// <param name="serverSpaceFileResolver">Callback function for resolving project and parameters files for a given Space Name. Implementation should be provided by package caller.</param>
    /// <param name="instanceRunId">Instance Run Identifier to support Operation Log integrations</param>
    /// <exception cref="ArgumentNullException"></exception>
    public ServerExecutionContext(InitiatorContextDescriptor initiatorContextDescriptor, string spaceName, IServerSpaceFileResolver serverSpaceFileResolver, Guid instanceRunId)
    {
        // Only the initiator descriptor is checked for null; space name, resolver and run id are
        // stored exactly as passed, so a null resolver surfaces later, when the instance tries to
        // resolve a file.
        _initiatorContextDescriptor = initiatorContextDescriptor ??
                             throw new ArgumentNullException(nameof(initiatorContextDescriptor));
        // Stored without validation, so an empty or null space name is kept as given.
        _spaceName = spaceName;
        _serverSpaceFileResolver = serverSpaceFileResolver;
        // A default Guid is accepted here; nothing in this class tells a server-generated id apart
        // from an empty one.
        _instanceRunId = instanceRunId;
    }

    /// <summary>
    /// Contains information related to the initiator of the activity (user or automation)
    /// </summary>
    public InitiatorContextDescriptor InitiatorContextDescriptor => _initiatorContextDescriptor;

    /// <summary>
    /// Name of the server space the instance is executed in
    /// </summary>
    public string SpaceName => _spaceName;

    /// <summary>
    /// Callback function to be called by the instance if it needs to resolve a parameters or metadata file.
    /// </summary>
    public IServerSpaceFileResolver ServerSpaceFileResolver => _serverSpaceFileResolver;

    /// <summary>
    /// The server generated execution id which is provided to each server action through the execution context.
    /// </summary>
    public Guid InstanceRunId => _instanceRunId;
}
