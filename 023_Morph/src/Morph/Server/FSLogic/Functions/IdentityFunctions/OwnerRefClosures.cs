using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Functions.IdentityFunctions.OwnerPresentationServiceModule
{
    /// <summary>
    /// The closures the owner presentation service maps the stored owner references through.
    /// </summary>
    internal static class OwnerRefClosures
    {
        /// <summary>Keeps the references that are set (Some) and drops the empty ones (None).</summary>
        [Serializable]
        internal sealed class OwnerOptionFilter : FSharpFunc<FSharpOption<OwnerRef>, FSharpOption<OwnerRef>>
        {
            internal static readonly OwnerOptionFilter Instance = new OwnerOptionFilter();

            public override FSharpOption<OwnerRef> Invoke(FSharpOption<OwnerRef> owner) => owner;
        }

        /// <summary>The user id an owner reference names.</summary>
        [Serializable]
        internal sealed class OwnerRefMapper : FSharpFunc<OwnerRef, UserId>
        {
            internal static readonly OwnerRefMapper Instance = new OwnerRefMapper();

            public override UserId Invoke(OwnerRef owner) => owner.userId;
        }
    }
}
