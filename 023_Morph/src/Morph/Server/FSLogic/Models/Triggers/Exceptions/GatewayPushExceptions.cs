using System;

namespace Morph.Server.FSLogic.Models.Triggers.Exceptions
{
    /// <summary>
    /// The gateway refused to start the authorization of a gateway push trigger.
    /// </summary>
    [Serializable]
    public class GatewayPushAuthorizationException : Exception
    {
        public GatewayPushAuthorizationException(string message) : base(message) { }

        public GatewayPushAuthorizationException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// A SharePoint push trigger was configured without its site URL.
    /// </summary>
    [Serializable]
    public class SharePointSiteUrlRequiredException : Exception
    {
        public SharePointSiteUrlRequiredException(string message) : base(message) { }
    }

    /// <summary>
    /// The site URL of a SharePoint push trigger is not valid.
    /// </summary>
    [Serializable]
    public class SharePointSiteUrlValidationException : Exception
    {
        public SharePointSiteUrlValidationException(string message) : base(message) { }
    }

    /// <summary>
    /// The configuration of a SharePoint push trigger is not valid.
    /// </summary>
    [Serializable]
    public class SharePointConfigurationValidationException : Exception
    {
        public SharePointConfigurationValidationException(string message) : base(message) { }
    }

    /// <summary>
    /// A trigger of a type the gateway push handlers do not know.
    /// </summary>
    [Serializable]
    public class UnsupportedTriggerTypeException : Exception
    {
        public UnsupportedTriggerTypeException(string message) : base(message) { }
    }
}
