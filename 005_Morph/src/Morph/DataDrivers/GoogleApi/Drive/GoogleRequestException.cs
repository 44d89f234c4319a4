using System;
using Google;

namespace Morph.DataDrivers.GoogleApi.Drive
{
    /// <summary>
    /// Use to translate the exception from Google driver to something we can use.
    /// </summary>
    public class GoogleRequestException : Exception
    {
        /// <summary>
        /// If known gets the error code.
        /// </summary>
        public int ErrorCode;

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleRequestException"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="includeOriginalException">if set to <c>true</c> [include original exception].</param>
        public GoogleRequestException(GoogleApiException exception, bool includeOriginalException = false)
            : base(exception.Error.Message, includeOriginalException ? exception : null)
        {
            // Copies the API error code so callers can branch on it without holding the original
            // exception.
            ErrorCode = exception.Error.Code;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleRequestException"/> class.
        /// </summary>
        /// <param name="messagePrefix">The message prefix.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="includeOriginalException">if set to <c>true</c> [include original exception].</param>
        public GoogleRequestException(String messagePrefix, GoogleApiException exception, bool includeOriginalException = false)
            : base($"{messagePrefix}; {exception.Error.Message}", includeOriginalException ? exception : null)
        {
            // Example: prefix "Read failed" and API message "Not found" give "Read failed; Not
            // found".
            ErrorCode = exception.Error.Code;
        }
    }
}
