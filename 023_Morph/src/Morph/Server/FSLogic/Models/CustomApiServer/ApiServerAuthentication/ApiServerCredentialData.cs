/*
 * Holds a key prefix string and a hashed value as a byte array for one API credential.
 */
using System;

using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ApiServerAuthentication
{
    /// <summary>
    /// Represents API key data
    /// </summary>
    [Serializable]
    public partial class ApiServerCredentialData
    {
        internal string keyPrefix;

        internal byte[] hashedValue;
    }
}
