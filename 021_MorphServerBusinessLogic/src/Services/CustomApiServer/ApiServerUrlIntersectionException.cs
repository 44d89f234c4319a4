/*
 * Feature configuration exception that forwards its message and inner exception to the base with
 * the fixed first argument "Generic".
 */
using Morph.Server.FSLogic.Models;
using System;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    public sealed class ApiServerUrlIntersectionException : FeatureConfigurationException
    {
        public ApiServerUrlIntersectionException(string message, Exception innerException)
            : base("Generic", message, innerException)
        {
        }
    }
}
