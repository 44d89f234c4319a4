using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.Exceptions
{
    /// <summary>
    /// An error the API answers with its own HTTP status; the text for the user, when given, is shown instead of
    /// <see cref="Exception.Message"/>.
    /// </summary>
    [Serializable]
    public abstract class ApiBaseException : Exception
    {
        protected ApiBaseException(int httpCode, string message, string messageForUser = null)
            : base(message)
        {
            this.HttpCode = httpCode;
            this.MessageForUser = messageForUser == null ? FSharpOption<string>.None : FSharpOption<string>.Some(messageForUser);
        }

        public int HttpCode { get; }

        public FSharpOption<string> MessageForUser { get; }
    }

    /// <summary>The requested item does not exist (answered as 404).</summary>
    [Serializable]
    public class ApiNotFoundException : ApiBaseException
    {
        public ApiNotFoundException(string message)
            : base(404, message)
        {
        }
    }

    /// <summary>The request can't be served as it is (answered as 400).</summary>
    [Serializable]
    public class ApiBadRequestException : ApiBaseException
    {
        public ApiBadRequestException(string message)
            : base(400, message)
        {
        }
    }

    /// <summary>The initiator may not do what it asked (answered as 403).</summary>
    [Serializable]
    public class ApiForbiddenException : ApiBaseException
    {
        public ApiForbiddenException(string message)
            : base(403, message)
        {
        }

        public ApiForbiddenException(string message, string messageForUser)
            : base(403, message, messageForUser)
        {
        }
    }

    /// <summary>The requested item is no longer there (answered as 410).</summary>
    [Serializable]
    public class ApiGoneException : ApiBaseException
    {
        public ApiGoneException(string message)
            : base(410, message)
        {
        }
    }

    /// <summary>The request conflicts with the current state of the item (answered as 409).</summary>
    [Serializable]
    public class ApiConflictException : ApiBaseException
    {
        public ApiConflictException(string message)
            : base(409, message)
        {
        }
    }

    /// <summary>The operation failed for a reason the caller can't fix by changing the request.</summary>
    [Serializable]
    public class ApiGeneralErrorException : ApiBaseException
    {
        public ApiGeneralErrorException(string message)
            : base(500, message)
        {
        }
    }

    /// <summary>The item changed since the caller read it (answered as 412).</summary>
    [Serializable]
    public class ApiPreconditionFailedException : ApiBaseException
    {
        public ApiPreconditionFailedException(string message)
            : base(412, message)
        {
        }
    }

    /// <summary>
    /// One field of a request has a value that is not accepted.
    /// </summary>
    [Serializable]
    public class DataValidationError : ApiBaseException
    {
        public DataValidationError(string fieldName, string message)
            : base(400, message)
        {
            this.FieldName = fieldName;
            this.ValidationErrors = new[] { new FieldError(fieldName, message, FieldErrorType.MalformedValue) };
        }

        public string FieldName { get; }

        /// <summary>The field and its message, as the API answers them.</summary>
        public IReadOnlyList<FieldError> ValidationErrors { get; }
    }
}
