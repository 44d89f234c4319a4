/*
 * Opens a file path for reading as an MMFFileHandleDto, which CloseFileHandle later takes back.
 */
using Morph.AgentContracts.RPCModels;

namespace Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy;

public interface ICanInteractViaMMF
{
    MMFFileHandleDto OpenRead (string filePath);
    void CloseFileHandle(MMFFileHandleDto mMFFileHandle);
}
