/*
 * Describes an identity provider found for sign-in: its public name, type, id, and whether it can
 * keep a long session.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.UserPermissions;


namespace Morph.Server.FSLogic.Models.UserSignIn
{
    [Serializable]
    public sealed partial class DiscoveredAuthProvider
    {
        // ReSharper disable InconsistentNaming

        internal string publicName;

        internal IdPType idPType;

        internal IdPId ProviderId;

        internal bool canKeepLongSession;

        // ReSharper restore InconsistentNaming
    }
}
