/*
 * Protobuf messages for resolving a file in a server space to a local path: a request addressed to
 * an agent instance wraps a payload of space name, relative path, access mode and initiator
 * context, and the response returns the resolved file path.
 */
using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{

    #region File based tools

    [ProtoContract]
    public sealed class ResolveServerFileRequest
    {
        [ProtoMember(1)]
        public Guid AgentInstanceId { get; set; }
        [ProtoMember(2)]
        public ResolveServerFileAsLocalFileRequestDto Payload { get; set; }
    }

    [ProtoContract]
    public sealed class ResolveServerFileResponse
    {
        [ProtoMember(1)]
        public string FilePath { get; set; }
    }

    [ProtoContract]
    public sealed class ResolveServerFileAsLocalFileRequestDto
    {
        [ProtoMember(1)]
        public string SpaceName { get; set; }

        [ProtoMember(2)]
        public string RelativeFilePath { get; set; }

        [ProtoMember(3)]
        public ServerSpaceFileAccessModeDto Mode { get; set; }

        [ProtoMember(4)]
        public string InitiatorContextDescriptor { get; set; }
    }

    #endregion
}
