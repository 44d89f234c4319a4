using System;
using System.Data.Common;

namespace Morph.Server.FSLogic.Models.Exceptions
{
    /// <summary>
    /// The owners of a list could not be looked up because the identities database failed; the database error is
    /// the inner exception.
    /// </summary>
    [Serializable]
    public class OwnerLookupUnavailableException : Exception
    {
        public OwnerLookupUnavailableException(DbException inner)
            : base("The owner accounts could not be read: the identities database is unavailable.", inner)
        {
        }
    }

    /// <summary>
    /// The owners of a list could not be looked up for any other reason than the database or a cancellation; the
    /// failure is the inner exception.
    /// </summary>
    [Serializable]
    public class OwnerLookupFailedException : Exception
    {
        public OwnerLookupFailedException(Exception inner)
            : base("The owner accounts could not be looked up.", inner)
        {
        }
    }
}
