using System;

namespace Morph.Server.FSLogic.Models.Exceptions
{
    /// <summary>The requested item does not exist (answered as 404).</summary>
    [Serializable]
    public class ApiNotFoundException : Exception
    {
        public ApiNotFoundException(string message)
            : base(message)
        {
        }
    }

    /// <summary>The request can't be served as it is (answered as 400).</summary>
    [Serializable]
    public class ApiBadRequestException : Exception
    {
        public ApiBadRequestException(string message)
            : base(message)
        {
        }
    }

    /// <summary>The initiator may not do what it asked (answered as 403).</summary>
    [Serializable]
    public class ApiForbiddenException : Exception
    {
        public ApiForbiddenException(string message)
            : base(message)
        {
        }

        public ApiForbiddenException(string message, string messageForUser)
            : base(message)
        {
            this.MessageForUser = messageForUser;
        }

        /// <summary>The text shown to the user instead of <see cref="Exception.Message"/>, when given.</summary>
        public string MessageForUser { get; }
    }

    /// <summary>The operation failed for a reason the caller can't fix by changing the request.</summary>
    [Serializable]
    public class ApiGeneralErrorException : Exception
    {
        public ApiGeneralErrorException(string message)
            : base(message)
        {
        }
    }

    /// <summary>The item changed since the caller read it (answered as 412).</summary>
    [Serializable]
    public class ApiPreconditionFailedException : Exception
    {
        public ApiPreconditionFailedException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// One field of a request has a value that is not accepted.
    /// </summary>
    [Serializable]
    public class DataValidationError : Exception
    {
        public DataValidationError(string fieldName, string message)
            : base(message)
        {
            this.FieldName = fieldName;
        }

        public string FieldName { get; }
    }
}
