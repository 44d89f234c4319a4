using System;

namespace Morph.Server.BusinessLogic.Querybooks
{
    /// <summary>
    /// Thrown when a queried record has been modified by another process
    /// between the time it was read and the time the update was attempted.
    /// </summary>
    public sealed class QuerybookConcurrencyConflictException(string message) : Exception(message)
    {
    }
}
