/*
 * Server-error body built from an exception, copying its message and stack trace.
 */
using System;

namespace Morph.WebHook.ApiModels
{
    public class InternalServerErrorResponse: BaseApiErrorResponse
    {
        public InternalServerErrorResponse()
        {
        }

        public InternalServerErrorResponse(Exception ex)
        {
            ErrorType = ServerError;
            Message = ex.Message;
            StackTrace = ex.StackTrace;
            if (ex.InnerException != null)
            {
                // Recurses once per inner exception, so a chain of three exceptions yields three
                // nested responses.
                InnerException = new InternalServerErrorResponse(ex.InnerException);
            }
        }

        public string StackTrace { get; set; }
        public InternalServerErrorResponse InnerException { get; set; }
    }
}
