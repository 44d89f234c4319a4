using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Turns stored owner references into display views, batched for lists or one at a time.
/// </summary>
public interface IOwnerPresentationService
{
    /// For lists / grids (batched)
    IOwnerLookup Resolve(IEnumerable<FSharpOption<OwnerRef>> owners);

    /// For edit form (bounded, one-shot)
    FSharpOption<OwnerView> ResolveOne(FSharpOption<OwnerRef> owner);

    /// If you need raw assignment (rare in presentation)
    OwnerAssignment ResolveAssignment(FSharpOption<OwnerRef> owner);
}
