using ProtoBuf;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// Names the file to download from the agent.
    /// </summary>
    [ProtoContract]
    public class FileDownloadRequest
    {
        /// <summary>
        /// Path of the file that is read and sent.
        /// </summary>
        [ProtoMember(1)]
        public string FilePath { get; set; } = default!;
    }

    /// <summary>
    /// Reply sent before the data of a file download, naming the file.
    /// </summary>
    [ProtoContract]
    public class FileDownloadResponse
    {
        [ProtoMember(1)]
        public string FileName { get; set; } = default!;
    }
}
