/*
 * Converts faults to and from protobuf bytes, reading every payload as FaultBase.
 */
using ProtoBuf;

namespace Morph.AgentContracts.Faults;

public class ProtobufFaultSerializer : IFaultSerializer
{
    public static ProtobufFaultSerializer Instance { get; } = new ProtobufFaultSerializer();

    public byte[] Serialize(FaultBase fault)
    {
        using var ms = new MemoryStream();
        Serializer.Serialize(ms, fault);
        return ms.ToArray();
    }

    public FaultBase Deserialize(ReadOnlySpan<byte> data)
    {
        try
        {
            return Serializer.Deserialize<FaultBase>(data);
        }
        catch
        {
            // Any deserialization failure gives null instead of an exception, so callers must
            // check the result.
            return null;
        }
    }
}
