using Morph.CSContracts.DataConnectors;

namespace Morph.DataDrivers.RepositoryProviders
{
    /// <summary>
    /// Represents a exception when SharedConnectors were updated in other instance and a refresh of Morph is required.
    /// </summary>
    public sealed class ResyncRequiredException : RepositoryProviderException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResyncRequiredException"/> class that is provided with a specific message that
        /// describes the exception encountered.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public ResyncRequiredException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResyncRequiredException"/> class that is provided with
        /// a custom message.
        /// </summary>
        public ResyncRequiredException() : this("Morph must be re-synchronized in order to update connector.")
        {
        }
    }
}
