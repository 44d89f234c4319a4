/*
 * Converts exceptions to FaultBase fault objects and back again.
 */
namespace Morph.AgentContracts.Faults;

public interface IFaultMapper
{
    FaultBase ToFault(Exception ex);
    Exception ToException(FaultBase fault);
}
