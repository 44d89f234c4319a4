using Morph.Server.FSLogic;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Defines version of a document for optimistic concurrency control
    /// </summary>
    public interface IHasDocumentVersion
    {
        /// <summary>
        /// Compare against the stored version before writing; a mismatch means another change
        /// happened.
        /// </summary>
        DocumentVersion DocumentVersion { get; }
    }
}
