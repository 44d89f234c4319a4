using System;

namespace Morph.CSContracts.Documentation
{
    /// <summary>
    /// Documentation exception.
    /// </summary>
    public class DocumentationException : Exception
    {
        /// <summary>
        /// Initialises instance of <see cref="DocumentationException"/>.
        /// </summary>
        public DocumentationException(string message)
            : base(message)
        {
        }
    }
}
