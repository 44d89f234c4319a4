/*
 * Converts four transfer exception types into GenericFault codes and back again, so these errors
 * can cross a fault channel and be rebuilt on the other side. Any exception or fault it does not
 * recognise falls through to the FaultMapper base implementation, in both directions.
 */
using System;
using Morph.AgentContracts.FastLine.Exceptions;

namespace Morph.AgentContracts.Faults;

public class FastLineFaultMapper : FaultMapper
{
    /// <summary>
    /// Hides the base Instance, so code that names this type gets the transfer-aware mapper rather
    /// than the base one.
    /// </summary>
    public new static FastLineFaultMapper Instance { get; } = new();

    public override FaultBase ToFault(Exception ex)
    {
        return ex switch
        {
            TransferTimeoutException timeoutEx => new GenericFault(timeoutEx.Message, "Timeout"),
            AuthenticationException authEx => new GenericFault(authEx.Message, "AuthenticationFailed"),
            ProtocolException protocolEx => new GenericFault(protocolEx.Message, "ProtocolError"),
            TransferCancelledException cancelledEx => new GenericFault(cancelledEx.Message, "OperationCancelled"),
            _ => base.ToFault(ex)
        };
    }

    /// <summary>
    /// Only GenericFault codes are examined; other fault subtypes, and unknown codes, go to the
    /// base mapper.
    /// </summary>
    public override Exception ToException(FaultBase fault)
    {
        if (fault is GenericFault genericFault)
        {
            // The fault carries only a message and a code, so the long argument of the rebuilt
            // protocol and cancellation exceptions is passed as 0.
            return genericFault.OperationFaultCode switch
            {
                "Timeout" => new TransferTimeoutException(genericFault.Message),
                "AuthenticationFailed" => new AuthenticationException(genericFault.Message),
                "ProtocolError" => new ProtocolException(genericFault.Message, 0L),
                "OperationCancelled" => new TransferCancelledException(genericFault.Message, 0L),
                _ => base.ToException(fault)
            };
        }

        return base.ToException(fault);
    }
}
