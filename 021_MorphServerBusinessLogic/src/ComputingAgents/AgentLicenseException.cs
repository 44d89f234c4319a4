/*
 * Exception carrying only a caller-supplied message, with no extra data.
 */
using System;

namespace Morph.Server.BusinessLogic.ComputingAgents;

public class AgentLicenseException : Exception
{
    public AgentLicenseException(string message) : base(message)
    {
    }
}
