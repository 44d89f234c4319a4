using System.Collections.Generic;

namespace Morph.DataDrivers.Integrators
{
    /// <summary>
    /// First step of the request builder chain: optional headers, then ConfigureAuth, which moves
    /// on to throttling.
    /// </summary>
    public interface IQueryServiceAuthBuilder
    {
        /// <summary>
        /// sets request headers builder class
        /// </summary>
        IQueryServiceAuthBuilder WithCustomRequestHeaders(IntegratorContext.CustomHeaderGenerator func);

        /// <summary>
        /// provides custom request headers
        /// </summary>
        IQueryServiceAuthBuilder WithCustomRequestHeaders(Dictionary<string, string> headers);


        /// <summary>
        /// configures request authorization
        /// </summary>
        IQueryServiceThrottleBuilder ConfigureAuth(System.Action<IAuthBuilder> authBuilder);
    }
}
