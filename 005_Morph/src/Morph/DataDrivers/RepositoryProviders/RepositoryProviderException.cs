using System;
using System.Linq;

namespace Morph.DataDrivers.RepositoryProviders
{
    /// <summary>
    /// Represents the base class for exceptions thrown from <see cref="RepositoryProviderBase"/> subclasses.
    /// </summary>
    public class RepositoryProviderException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RepositoryProviderException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public RepositoryProviderException(string message) : base(message)
        {
        }
    }
}
