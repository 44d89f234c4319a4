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
        /// <summary>
        /// None when the change is not tied to a known user identity.
        /// </summary>
        internal FSharpOption<string> userIdentity;
        internal DateTime timeStamp;
    }
}
