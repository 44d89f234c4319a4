using System;

using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication
{
    /// <summary>
    /// Represents mutable access information of an API credential
    /// </summary>
    [Serializable]
    public class ApiServerCredentialMutableData
    {
        /// <summary>
        /// None when no access time is recorded.
        /// </summary>
        internal FSharpOption<DateTime> lastAccessed;
    }
}
