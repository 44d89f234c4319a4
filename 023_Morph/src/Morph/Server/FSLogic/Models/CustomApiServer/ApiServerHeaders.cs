using System;
using System.Collections.Generic;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// The request headers the custom API server keeps from the workflows (a key mapped to true is
    /// dropped; keys match whatever their case): the cookies, as the request decomposer of 021 also
    /// leaves them out of the stored request data.
    /// </summary>
    public static class ApiServerHeaders
    {
        public static readonly IReadOnlyDictionary<string, bool> ExcludedRequestHeaders =
            new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase)
            {
                { "Cookie", true }
            }.AsReadOnly();
    }
}
