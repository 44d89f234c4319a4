/*
 * Indexes mailbox labels into an immutable F# map keyed by label name, and returns it wrapped in
 * an already-completed Ply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Collections;
using Morph.DataDrivers.GoogleApi.Gmail.Dto;

/// <summary>
/// Lookups over the labels of a mailbox.
/// </summary>
internal static class GmailLabelQueries
{
	internal static Ply.Ply<FSharpMap<string, GmLabel>> BuildLabelMap(IEnumerable<GmLabel> labels)
	{
		// If two labels share a name, the later one replaces the earlier, so the map keeps one
		// label per name.
		var labelsByName = MapModule.OfSeq(labels.Select(label => Tuple.Create(label.Name, label)));
		return new Ply.Ply<FSharpMap<string, GmLabel>>(labelsByName);
	}
}
