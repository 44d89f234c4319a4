/*
 * Exception types for web automation feature setup, each fixing the error code passed to its base.
 * A missing linked web space configuration counts as a configuration error. A missing linked
 * space, an unreachable gateway and tampered configuration count as initialization errors.
 */
using Morph.Server.FSLogic.Models;
using System;

namespace Morph.Server.BusinessLogic.Services;

public sealed class NoLinkedWebSpaceConfigurationException : FeatureConfigurationException
{
    public NoLinkedWebSpaceConfigurationException(string message, Exception innerException)
        : base("WA_NoLinkedWebSpace", message, innerException)
    {
    }
}

public sealed class LinkedWebSpaceIsMissingException : FeatureInitializationException
{
    public LinkedWebSpaceIsMissingException(string message, Exception innerException)
        : base("WA_LinkedWebSpaceMissing", message, innerException)
    {
    }
}

public sealed class GatewayUnreachableException : FeatureInitializationException
{
    public GatewayUnreachableException(string message, Exception innerException)
        : base(FeatureErrorCoders.WebAutomation_GatewayUnreachable, message, innerException)
    {
    }
}

public sealed class ConfigurationTamperedException : FeatureInitializationException
{
    /// <summary>
    /// Uses the "Generic" code and no inner exception, so only the message identifies the problem.
    /// </summary>
    public ConfigurationTamperedException(string message)
        : base("Generic", message, null)
    {
    }
}
