using System;

namespace Morph.Server.FSLogic.Models.Exceptions
{
    /// <summary>
    /// One field of a request and what is wrong with its value.
    /// </summary>
    [Serializable]
    public sealed class FieldError
    {
        public FieldError(string field, string message, FieldErrorType errorType)
        {
            this.Field = field;
            this.Message = message;
            this.ErrorType = errorType;
        }

        public string Field { get; }

        public string Message { get; }

        public FieldErrorType ErrorType { get; }
    }
}
