using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Spaces
{
    /// <summary>
    /// Builds the spaces collections with the cryptor that keeps the space passwords and the
    /// reader of the space access settings.
    /// </summary>
    public sealed class ServerSpacesCollectionFactory : IServerSpacesCollectionFactory
    {
        private readonly ICryptor _cryptor;
        private readonly IServerSpaceAccessConfigReader _accessConfigReader;

        public ServerSpacesCollectionFactory(ICryptor cryptor, IServerSpaceAccessConfigReader accessConfigReader)
        {
            _cryptor = cryptor;
            _accessConfigReader = accessConfigReader;
        }

        public ServerSpacesCollection CreateNew() => new ServerSpacesCollection(_cryptor, _accessConfigReader);
    }
}
