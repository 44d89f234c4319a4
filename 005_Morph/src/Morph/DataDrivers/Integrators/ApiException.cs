using System;

namespace Morph.DataDrivers.Integrators
{
    /// <summary>
    /// A request to a remote API that ended with an error status (or no usable answer). Code is the HTTP
    /// status, when there was one.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(int? code)
            : base(code.HasValue ? $"The remote service answered with status {code.Value}." : "The remote service did not answer.")
        {
            Code = code;
        }

        public ApiException(int? code, string message)
            : base(message ?? (code.HasValue ? $"The remote service answered with status {code.Value}." : "The remote service did not answer."))
        {
            Code = code;
        }

        public ApiException(int? code, string message, Exception innerException)
            : base(message, innerException)
        {
            Code = code;
        }

        public int? Code { get; }

        /// <summary>The headers of the error answer, when there was one (a retry strategy reads its delay hints).</summary>
        public System.Net.Http.Headers.HttpResponseHeaders ResponseHeaders { get; set; }
    }
}
