using Morph.FSContracts.Catalog;

namespace Morph.Server.BusinessLogic.Services
{
    public interface IServerCatalogShimFactory
    {
        ICatalogServiceShim GetCatalogServiceShim();
    }
}
