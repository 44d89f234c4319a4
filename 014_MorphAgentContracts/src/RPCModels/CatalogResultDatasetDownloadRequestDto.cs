using ProtoBuf;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// Request DTO for downloading a catalog result's dataset file.
    /// </summary>
    [ProtoContract]
    public class CatalogResultDatasetDownloadRequestDto
    {
        /// <summary>
        /// The Morph space containing the catalog result.
        /// </summary>
        [ProtoMember(1)]
        public string SpaceName { get; set; }

        /// <summary>
        /// The catalog result data item id.
        /// </summary>
        [ProtoMember(2)]
        public string ResultId { get; set; } = default!;

        /// <summary>
        /// The context string for the process that is initiating the request.
        /// This is used to trace back the request to the originating process.
        /// </summary>
        [ProtoMember(3)]
        public string InitiatorContextDescriptor { get; set; }
    }
}
