using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Exceptions;
using Morph.Server.FSLogic.Utils;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// Sync state of Webhook Gateway items.
    /// </summary>
    [Serializable]
    public abstract class SyncDetails
    {
        // ReSharper disable InconsistentNaming
        internal SyncTag syncTag;
        /// <summary>
        /// This is None when the item has never been synced.
        /// </summary>
        internal FSharpOption<DateTime> syncDate;
        // ReSharper restore InconsistentNaming

        public SyncTag SyncTag => this.syncTag;

        public FSharpOption<DateTime> SyncDate => this.syncDate;
    }
}
