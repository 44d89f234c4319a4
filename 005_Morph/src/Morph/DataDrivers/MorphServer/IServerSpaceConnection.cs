using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;

namespace Morph.DataDrivers.MorphServer
{
    /// <summary>
    /// The part of a server connection that the space file calls need (browse, exists, rename, delete,
    /// create folder): the base client, the session and the space. <see cref="IServerConnection"/> extends it.
    /// </summary>
    public interface IServerSpaceConnection
    {
        IMorphServerApiClient ApiClient { get; }

        ApiSession ApiSession { get; }

        string SpaceName { get; }
    }
}
