using ProtoBuf;
using Morph.AgentContracts.Grpc.Streaming;

namespace Morph.AgentContracts.RPCModels
{
    /// <summary>
    /// A chunk of run session input data.
    /// </summary>
    [ProtoContract]
    public class InputDataChunk : IChunkedResponse<InputDataMetadata>
    {
        /// <summary>
        /// A chunk of input data
        /// </summary>
        [ProtoMember(1)]
        public byte[] Data { get; set; } = default!;

        /// <summary>
        /// The metadata for the response
        /// </summary>
        [ProtoMember(2)]
        public InputDataMetadata Metadata { get; set; } = default!;
    }
}
