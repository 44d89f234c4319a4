/*
 * A persistable list of aggregate specs. Validation requires at least one spec, checks each one,
 * and reports specs that repeat the same column and aggregation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
	public class AggregateColumnCollection : XmlPersistableCollection<AggregateColumn>
	{
		public AggregateColumnCollection()
		{
		}

		public AggregateColumnCollection(IEnumerable<AggregateColumn> items)
		{
			AddRange(items);
		}

		protected override string ElementName
		{
			get
			{
				return dw.alr(14763657);
			}
		}

		public void ValidateProperties(ErrorCollection res)
		{
			if (!this.Any())
			{
				res.Add(dw.alr(14763679));
			}

			foreach (AggregateColumn column in this)
			{
				column.ValidateProperties(res);
			}

			// Duplicates are matched on column and aggregation only, so Sum(A), Sum(A), Count(A)
			// yields one duplicate, Sum(A). The message picks a singular or plural word according
			// to the count.
			AggregateColumnCollection duplicates = GetDuplicates();
			if (duplicates.Any())
			{
				string msg = string.Format(dw.alr(14763741), duplicates.Count == 1 ? dw.alr(14763867) : dw.alr(14763855), duplicates.ToCommaDelimitedString());
				res.Add(msg);
			}

		}

		public AggregateColumnCollection Clone()
		{
			return new AggregateColumnCollection(this.Select(item => item.Clone()));
		}

		public AggregateColumnCollection GetDuplicates()
		{
			// Returns one representative, the first, for each group that has more than one member.
			return new AggregateColumnCollection(this.GroupBy(item => new { item.ColumnName, item.Aggregation }).Where(item => item.Count() > 1).Select(item => item.First()));
		}
	}
}
