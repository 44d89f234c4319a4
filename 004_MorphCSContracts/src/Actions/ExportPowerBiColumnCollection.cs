/*
 * Holds the columns of a Power BI export, keyed by each column's Name, and persists them through
 * the base keyed collection under the XML element name "Levels". Inserting a column whose name is
 * already a key throws, so names stay unique within one collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.Actions
{
	public class ExportPowerBiColumnCollection : XmlPersistableKeyedCollection<string, ExportPowerBiColumn>
	{
		public ExportPowerBiColumnCollection()
		{
		}

		public ExportPowerBiColumnCollection(IEnumerable<ExportPowerBiColumn> items)
		{
			AddRange(items);
		}

		protected override string ElementName => "Levels";

		protected override string GetKeyForItem(ExportPowerBiColumn item)
		{
			return item.Name;
		}

		protected override void InsertItem(int index, ExportPowerBiColumn item)
		{
			if (KeyExists(item.Name))
				throw new Exception("Column '" + item.Name + "' already exists in Columns");
			base.InsertItem(index, item);
		}

		public IEnumerable<string> Names => this.Select(i => i.Name);

		public ExportPowerBiColumnCollection Clone()
		{
			// The new collection receives the same column objects, not copies of them, so a change
			// to a column shows in both collections.
			return new ExportPowerBiColumnCollection(this.Select(x => x));
		}
	}
}
