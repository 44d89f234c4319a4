/*
 * Wraps each field of a FieldCollection in a FieldListItem inside an observable list, then answers
 * queries over those items: which fields are included, missing or excluded, and lookup by field
 * name.
 */
using Morph.Catalog.FieldControls;
using Morph.CSContracts.Catalog;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

internal sealed class FieldListCollection : ObservableCollection<FieldListItem>
{
	public FieldListCollection(FieldCollection columns)
	{
		foreach (var column in columns)
		{
			Add(new FieldListItem(column));
		}
	}

	public FieldCollection IncludedFields
	{
		// Builds a new FieldCollection on each read from the items currently marked included, in
		// list order.
		get { return new FieldCollection(this.Where(b => b.IsIncluded).Select(b => b.Field)); }
	}

	public FieldListItem FindByFieldName(string fieldName)
	{
		// Returns null when no item has the name, and throws InvalidOperationException when more
		// than one does.
		return this.SingleOrDefault(b => b.FieldName == fieldName);
	}

	public bool HasMissing
	{
		get { return this.Any(b => b.IsMissing); }
	}

	public bool HasNotIncluded
	{
		get { return this.Any(b => !b.IsIncluded); }
	}

	public IEnumerable<FieldListItem> NotIncludedItems
	{
		// Deferred LINQ, so IsIncluded is checked when the result is enumerated, not when the
		// property is read.
		get { return this.Where(b => !b.IsIncluded ); }
	}

	public IEnumerable<string> FieldNames
	{
		get { return this.Select(b => b.FieldName); }
	}
}
