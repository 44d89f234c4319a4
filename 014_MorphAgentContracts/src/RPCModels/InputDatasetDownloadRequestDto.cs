using ProtoBuf;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// Request DTO for downloading an input dataset file.
    /// </summary>
    [ProtoContract]
    public class InputDatasetDownloadRequestDto
    {
        /// <summary>
        /// The name of the Morph space containing the dataset.
        /// </summary>
        [ProtoMember(1)]
        public string SpaceName { get; set; }

        /// <summary>
        /// The unique ticket identifying the dataset file within the space.
        /// </summary>
        [ProtoMember(2)]
        public string Ticket { get; set; } = default!;
    }
}
