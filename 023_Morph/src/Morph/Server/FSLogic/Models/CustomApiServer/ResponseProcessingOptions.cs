/*
 * Carries one flag saying whether a response body is permitted; the constructor stores it and
 * ResponseBodyPermitted reads it back.
 */
using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// Configures response processing behavior
    /// </summary>
    [Serializable]
    public class ResponseProcessingOptions
    {
        internal bool responseBodyPermitted;

        public ResponseProcessingOptions(bool responseBodyPermitted)
        {
            this.responseBodyPermitted = responseBodyPermitted;
        }

        public bool ResponseBodyPermitted => this.responseBodyPermitted;
    }
}
