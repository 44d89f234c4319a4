using System;

using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    /// <summary>
    /// Represents data for detailed error reporting
    /// </summary>
    [Serializable]
    public abstract class ApiServerErrorResponseData
    {
        /// <summary>
        /// Every error response subtype carries at least a message and a code.
        /// </summary>
        internal string message;
        internal string code;

        public string Message => this.message;
    }
}
