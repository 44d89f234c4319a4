/*
 * Answers owner-view queries from a dictionary built ahead of time. An owner reference maps to its
 * stored view, or to a fresh view marked Missing when its user id is absent; None in gives None
 * out.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.IdentityManagement;

[Serializable]
[global::Microsoft.FSharp.Core.SealedAttribute]
[global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
internal sealed class OwnerLookup : IOwnerLookup
{
	internal IReadOnlyDictionary<UserId, OwnerView> views;

	public OwnerLookup(IReadOnlyDictionary<UserId, OwnerView> views)
	{
		this.views = views;
	}

	FSharpOption<OwnerView> IOwnerLookup.View(FSharpOption<OwnerRef> owner)
	{
		if (owner == null)
		{
			return null;
		}
		FSharpOption<OwnerRef> fSharpOption = owner;
		OwnerRef value = fSharpOption.Value;
		OwnerView value2 = null;
		// On a hit the stored view is returned as is, not rebuilt from this owner reference.
		OwnerView value3 = ((!views.TryGetValue(value.userId, out value2)) ? new OwnerView(value, OwnerUserState.Missing) : value2);
		return FSharpOption<OwnerView>.Some(value3);
	}
}
