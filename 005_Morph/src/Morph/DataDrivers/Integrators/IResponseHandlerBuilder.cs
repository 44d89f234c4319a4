/*
 * Declares a fluent request builder. WithRequestHeaders returns the builder itself, so headers are
 * added before a call to one of the Execute methods, which return the response as headers only, a
 * stream, a JSON token or a typed object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Morph.DataDrivers.RestApi.Model;

namespace Morph.DataDrivers.Integrators
{
    public partial interface IResponseHandlerBuilder
    {
        /// <summary>
        /// Each tuple pairs one header name with its list of values.
        /// </summary>
        IResponseHandlerBuilder WithRequestHeaders(IEnumerable<Tuple<string, IEnumerable<string>>> customHeaders);

        Task<HeadersOnlyResult> ExecuteGetHeaders(CancellationToken token);

        Task<Stream> ExecuteGetStream(CancellationToken token);

        Task<JToken> ExecuteGetJToken(CancellationToken token);

        Task<TResponse> Execute<TResponse>(CancellationToken token);
    }
}
