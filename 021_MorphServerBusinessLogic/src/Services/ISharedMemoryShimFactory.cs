using Morph.CSContracts.MutableStates;

namespace Morph.Server.BusinessLogic.Services;

public interface ISharedMemoryShimFactory
{
    ISharedMemoryShim GetSharedMemoryServiceShim();
}
