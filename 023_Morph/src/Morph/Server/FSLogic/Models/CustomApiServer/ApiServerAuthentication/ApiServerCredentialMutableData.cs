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

        public ApiServerCredentialMutableData(FSharpOption<DateTime> lastAccessed)
        {
            this.lastAccessed = lastAccessed;
        }

        public FSharpOption<DateTime> LastUsed => this.lastAccessed;

        /// <summary>
        /// Records a use of the credential; the manager writes it to the vault later.
        /// </summary>
        public void SetLastUsed(DateTime lastUsed)
        {
            this.lastAccessed = FSharpOption<DateTime>.Some(lastUsed);
        }
    }
}
