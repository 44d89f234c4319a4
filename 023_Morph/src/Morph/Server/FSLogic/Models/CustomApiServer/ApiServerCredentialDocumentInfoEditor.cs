/*
 * Records an editor of a credential document: an optional user identity as an F# option and a
 * timestamp. The constructor stores both as given, and getters return them.
 */
using System;

using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// Represents modified credential document information for backend users
    /// </summary>
    [Serializable]
    public sealed class ApiServerCredentialDocumentInfoEditor
    {
        internal FSharpOption<string> userIdentity;
        internal DateTime timeStamp;

        public ApiServerCredentialDocumentInfoEditor(FSharpOption<string> userIdentity, DateTime timeStamp)
        {
            this.userIdentity = userIdentity;
            this.timeStamp = timeStamp;
        }

        public FSharpOption<string> UserIdentity => this.userIdentity;

        public DateTime TimeStamp => this.timeStamp;
    }
}
