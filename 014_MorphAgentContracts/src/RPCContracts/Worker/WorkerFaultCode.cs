namespace Morph.AgentContracts.RPCContracts.Worker
{
    /// <summary>
    /// The file operation fault codes a worker sends; each member's name is the code text on the wire
    /// (see <see cref="Morph.AgentContracts.RPCModels.FileOperationFaultCode"/>).
    /// </summary>
    public enum WorkerFaultCode
    {
        UnauthorizedAccessException,
        DirectoryNotFoundException,
        DirectoryAlreadyExists,
        FileExistsException,
        FileNotFoundException,
        FileEmptyException,
        IOException
    }
}
