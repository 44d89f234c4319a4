/*
 * Wraps a GoogleApiException in an exception whose message prefers the API's error text and whose
 * ErrorCode copies the API error code, keeping the original as inner exception only when asked.
 */
using Google;
using System;

namespace Morph.DataDrivers.GoogleApi
{
    public class GoogleRequestException : Exception
    {
        public int ErrorCode;

        public GoogleRequestException(GoogleApiException exception, bool includeOriginalException = false)
            : base(GetMessage(exception), includeOriginalException ? exception : null)
        {
            ErrorCode = exception.Error.Code;
        }

        public GoogleRequestException(string messagePrefix, GoogleApiException exception, bool includeOriginalException = false)
            : base(messagePrefix + ": " + GetMessage(exception), includeOriginalException ? exception : null)
        {
            ErrorCode = exception.Error.Code;
        }

        /// <summary>
        /// Falls back to the exception's own message when the API error carries no message text.
        /// </summary>
        public static string GetMessage(GoogleApiException exception)
        {
            if (exception.Error.Message == null)
            {
                return exception.Message;
            }

            return exception.Error.Message;
        }
    }
}
