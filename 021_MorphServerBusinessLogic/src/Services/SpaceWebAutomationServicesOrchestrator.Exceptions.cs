using System;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Base of the validation failures raised while the web automation feature is being set up for
    /// a space; callers can catch this one type to handle every configuration problem.
    /// </summary>
    public class WebAutomationConfigurationValidationException : Exception
    {
        public WebAutomationConfigurationValidationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class LinkedWebSpaceIsMissingException : WebAutomationConfigurationValidationException
    {
        public LinkedWebSpaceIsMissingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class NoLinkedWebSpaceConfigurationException : WebAutomationConfigurationValidationException
    {
        public NoLinkedWebSpaceConfigurationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class GatewayUnreachableException : WebAutomationConfigurationValidationException
    {
        public GatewayUnreachableException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
