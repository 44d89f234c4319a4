/*
 * Turns HTTP status codes into ApiException instances. When a code is listed in the
 * subclass-supplied KnownErrorMessages, its text becomes the message; otherwise the exception
 * keeps the default message and carries only the code.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Common
{
    public abstract class IntegratorErrorService
    {
        protected IntegratorErrorService()
        {
            // Default constructor.
        }

        /// <summary>
        /// Subclasses must assign this before the other members are called, because while it is
        /// null IsKnownErrorCode and FromHttpResponseCode throw.
        /// </summary>
        protected Dictionary<int, string> KnownErrorMessages { get; set; }

        public virtual bool IsKnownErrorCode(int code)
        {
            return KnownErrorMessages.ContainsKey(code);
        }

        /// <summary>
        /// The default ignores the response body and maps only the status code.
        /// </summary>
        public virtual Task<ApiException> FromHttpResponse(HttpResponseMessage response)
        {
            return Task.FromResult(this.FromHttpResponseCode((int)response.StatusCode));
        }

        public virtual ApiException FromHttpResponseCode(int code)
        {
            if (!KnownErrorMessages.TryGetValue(code, out var value))
                return new ApiException(new int?(code));
            return new ApiException(value, new int?(code));
        }
    }
}
