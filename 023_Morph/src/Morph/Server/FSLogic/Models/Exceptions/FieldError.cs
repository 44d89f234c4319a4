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

        /// <summary>
        /// A field error without its kind (the web task routines give none; nothing reads the kind): taken as a
        /// malformed one (Malformed), as the web space routines give for the same slug error.
        /// </summary>
        public FieldError(string field, string message)
            : this(field, message, FieldErrorType.Malformed)
        {
        }

        /// <summary>
        /// An error of a field inside others (the catalog item validator names the result's type code so): the path of
        /// field names joined by '.', as a model state key names a nested field.
        /// </summary>
        public FieldError(string[] path, string message, FieldErrorType errorType)
            : this(string.Join(".", path), message, errorType)
        {
        }

        public string Field { get; }

        public string Message { get; }

        public FieldErrorType ErrorType { get; }
    }
}
