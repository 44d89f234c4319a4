/*
 * Defines an action that computes aggregates over columns, optionally grouped by other columns.
 * The aggregate specs are kept in an AggregateColumnCollection and the group names in a
 * StringCollection. Validation checks the specs and, once the input metadata is calculated, checks
 * that every referenced column exists. The action builds its description and documentation from
 * the same two lists and persists both lists as child XML elements.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Actions
{
	[DisplayName("Aggregate")]
	[HelpTopic("aggregate")]
	[MiniHelp("Calculate aggregates (totals), such as sum or count, grouped by one or more columns.")]
	[ActionCategory("Transform", "Basic")]
	[ActionCapability(ActionCapability.AggregateData)]
	public class AggregateAction : ActionBase
	{
		private AggregateColumnCollection aggregateColumns;

		private StringCollection groupColumns;

		public AggregateAction()
			: base(1, 1)
		{
			// A new action starts with one default aggregate, Sum over an empty column name, and
			// no grouping.
			AggregateColumns = new AggregateColumnCollection(new[] { new AggregateColumn() });
			GroupColumns = new StringCollection();
		}

		public AggregateAction(AggregateColumnCollection aggregateColumns, StringCollection groupColumns)
			: base(1, 1)
		{
			AggregateColumns = aggregateColumns;
			// A null group list becomes an empty one, so later Any and Count calls have a list to
			// work on; the aggregate list is taken as given.
			GroupColumns = groupColumns ?? new StringCollection();
		}

		public AggregateColumnCollection AggregateColumns
		{
			get
			{
				return aggregateColumns;
			}
			set
			{
				aggregateColumns = value;
			}
		}

		public StringCollection GroupColumns
		{
			get
			{
				return groupColumns;
			}
			set
			{
				groupColumns = value;
			}
		}

		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			AggregateColumns.ValidateProperties(res);

			// Column existence is checked only against input metadata that has been calculated;
			// before that point, only the specs themselves are checked.
			if (IsFirstInputCalculated)
			{
				ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, AggregateColumns.Select(item => item.ColumnName));
				ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, GroupColumns);
			}
		}

		/// <summary>
		/// Null when properties are invalid. It names the first aggregate and its column, then
		/// gives a count of the other aggregates. It does the same for grouping: the first group
		/// column, then a count of the rest. Three aggregates and one group column give the first
		/// aggregate, a count of 2, and the group column.
		/// </summary>
		public override string Description
		{
			get
			{
				if (ArePropertiesValid)
				{
					if (AggregateColumns.Any())
					{
						string str = dw.alr(14763007) + AggregateColumns[0].Aggregation.GetEnumDescription() + dw.alr(14763331) + ContractsUtil.ColumnName(AggregateColumns[0].ColumnName);
						if (AggregateColumns.Count > 1)
						{
							str += dw.alr(14762970) + (AggregateColumns.Count - 1) + dw.alr(14763342);
						}
						if (GroupColumns.Any())
						{
							str = str + dw.alr(14763431) + ContractsUtil.ColumnName(GroupColumns[0]);
							if (GroupColumns.Count > 1)
							{
								str += dw.alr(14762970) + (GroupColumns.Count - 1) + dw.alr(14763068);
							}
						}
						return str;
					}
					return DisplayName + dw.alr(14763442);
				}
				return null;
			}
		}

		/// <summary>
		/// Both the aggregated columns and the grouping columns count as referenced.
		/// </summary>
		public override void CollectColumnNames()
		{
			CollectColumnNames(AggregateColumns.Select(item => item.ColumnName));
			CollectColumnNames(GroupColumns);
		}

		public override void ReadOverride(XElement data)
		{
			AggregateColumns.Read(data.Element(dw.alr(14763413)));
			GroupColumns.Read(data.Element(dw.alr(14763500)));
		}

		public override XElement Save(string name)
		{
			XElement el = base.Save(name);
			el.Add(AggregateColumns.Save(dw.alr(14763413)));
			el.Add(GroupColumns.Save(dw.alr(14763500)));
			return el;
		}

		public override ActionBase Clone()
		{
			AggregateAction clone = base.Clone<AggregateAction>();
			clone.AggregateColumns = AggregateColumns.Clone();
			clone.GroupColumns = GroupColumns.Clone();
			return clone;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
		{
			step.Description.AddText(dw.alr(14763519));
			// Each aggregate is listed through AggregateColumn.ToString.
			step.Items.Add(new List(ListType.Unordered, new List<string>(this.AggregateColumns.Select(item => item.ToString()))));
			// Without group columns, a different paragraph is written instead of a list.
			if (!GroupColumns.IsListNullOrEmpty())
			{
				step.Items.Add(new Paragraph(dw.alr(14763552)));
				step.Items.Add(new List(ListType.Unordered, this.GroupColumns.ToColumnNames()));
			}
			else
			{
				step.Items.Add(new Paragraph(dw.alr(14763569)));
			}
		}
	}
}
