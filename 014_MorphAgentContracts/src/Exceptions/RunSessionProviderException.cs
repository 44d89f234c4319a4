/*
 * Exception raised with a message about a run session provider.
 */
using System;

namespace Morph.AgentContracts.Exceptions;
public class RunSessionProviderException : Exception
{
    public RunSessionProviderException(string message) : base(message)
    {
    }
}
