/*
 * Value type that pairs a vocabulary cell with its current count, its total count and a selection
 * flag, as one line of a facet listing.
 */
using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

public struct FacetLine
{
	public Cell Cell;
	public int Count;
	public int Total;
	public bool Selected;

	public FacetLine(Cell cell, int fieldCurrentCount, int fieldTotalCount, bool selected)
	{
		Cell = cell;
		Count = fieldCurrentCount;
		Total = fieldTotalCount;
		Selected = selected;
	}
	public override string ToString()
	{
		return $"Facet:[{Cell.Content} {Count}/{Total} {Selected}]";
	}
}
