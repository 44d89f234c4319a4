using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// A feature of a space failed to load; the code names the failure for callers and the console.
    /// </summary>
    [Serializable]
    public abstract class FeatureInitializationException : Exception
    {
        protected FeatureInitializationException(string code, string message, Exception innerException)
            : base(message, innerException)
        {
            Code = code;
        }

        public string Code { get; }
    }

    /// <summary>
    /// Any other failure while a feature loads, with the code "Generic"; the feature is tried again on
    /// the next rebuild.
    /// </summary>
    [Serializable]
    public sealed class GeneriсRetryableFeatureInitializationException : FeatureInitializationException
    {
        public GeneriсRetryableFeatureInitializationException(string message)
            : base("Generic", message, null)
        {
        }

        public GeneriсRetryableFeatureInitializationException(string message, Exception innerException)
            : base("Generic", message, innerException)
        {
        }
    }
}
