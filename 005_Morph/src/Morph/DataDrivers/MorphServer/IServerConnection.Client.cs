using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.Server.Sdk.Client;

namespace Morph.DataDrivers.MorphServer
{
    public partial interface IServerConnection
    {
        /// <summary>The extended client; it also answers the space calls of <see cref="IServerSpaceConnection.ApiClient"/>.</summary>
        new IExtendedMorphServerApiClient ApiClient { get; }

        IMorphServerApiClient IServerSpaceConnection.ApiClient => this.ApiClient;
    }
}
