using Morph.Server.FSLogic.Spaces;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// Builds an empty spaces collection; the spaces manager loads it from the storage.
    /// </summary>
    public interface IServerSpacesCollectionFactory
    {
        ServerSpacesCollection CreateNew();
    }
}
