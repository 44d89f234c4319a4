/*
 * Turns an optional owner reference into an optional owner view.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces;

public interface IOwnerLookup
{
    FSharpOption<OwnerView> View(FSharpOption<OwnerRef> owner);
}
