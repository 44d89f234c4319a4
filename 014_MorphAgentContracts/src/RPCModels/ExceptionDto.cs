/*
 * Protobuf form of an exception, reduced to its type name and message.
 */
using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public class ExceptionDto
    {
        [ProtoMember(1)]
        public string ExceptionType { get; set; }

        [ProtoMember(2)]
        public string Message { get; set; }
    }
}
