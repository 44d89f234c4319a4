/*
 * A mutable value type that pairs one facet cell with two counts and a selection flag;
 * ListBasedFacetView.GetLine returns one per line.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

public struct FacetViewLine(Cell value, int count, int totalCount, bool selected)
{
    public Cell Value = value;
    public int Count = count;
    public int TotalCount = totalCount;
    public bool Selected = selected;
}
