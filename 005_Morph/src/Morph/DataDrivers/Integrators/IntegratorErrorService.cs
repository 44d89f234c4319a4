using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Integrators
{
    /// <summary>
    /// Turns a failed answer of a remote API into an <see cref="ApiException"/>. Subclasses read the service's
    /// own error body (overriding <see cref="FromHttpResponse"/>) and name the statuses they know in
    /// <see cref="KnownErrorMessages"/>; an unknown status keeps the default message.
    /// </summary>
    public abstract class IntegratorErrorService
    {
        protected IntegratorErrorService()
        {
        }

        protected Dictionary<int, string> KnownErrorMessages { get; set; } = new Dictionary<int, string>();

        public virtual bool IsKnownErrorCode(int code)
        {
            return KnownErrorMessages != null && KnownErrorMessages.ContainsKey(code);
        }

        public virtual ApiException FromHttpResponseCode(int code)
        {
            if (KnownErrorMessages != null && KnownErrorMessages.TryGetValue(code, out var message))
            {
                return new ApiException(code, message);
            }
            return new ApiException(code);
        }

        /// <summary>The exception a failed answer stands for.</summary>
        public Task<ApiException> CreateExceptionAsync(HttpResponseMessage response)
        {
            return FromHttpResponse(response);
        }

        protected virtual Task<ApiException> FromHttpResponse(HttpResponseMessage response)
        {
            return Task.FromResult(FromHttpResponseCode((int)response.StatusCode));
        }
    }
}
