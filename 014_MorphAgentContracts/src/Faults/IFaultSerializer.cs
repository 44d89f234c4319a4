/*
 * Turns a FaultBase into a byte array and back again.
 */
namespace Morph.AgentContracts.Faults;

public interface IFaultSerializer
{
    byte[] Serialize(FaultBase fault);
    FaultBase Deserialize(ReadOnlySpan<byte> data);
}
