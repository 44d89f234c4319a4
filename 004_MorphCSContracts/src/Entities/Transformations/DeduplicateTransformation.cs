/*
 * Describes a step that removes duplicate rows, comparing either every column or only the columns
 * listed in ColumnNames. CompareAllColumns is the switch. ColumnNames is validated, saved and
 * documented only when that switch is false. The list must then be non-empty, and its columns are
 * checked against the first input only once that input has been calculated. The XML attribute that
 * stores the switch is named IgnoreColumnNames, and ReadOverride and Save both use that name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.FSContracts;

namespace Morph.CSContracts.Entities.Transformations
{
	/// <summary>
	/// Deduplicate transformation - Remove duplicate rows
	/// </summary>
	[Tags("Filters")]
	[DisplayName("Deduplicate rows")]
	[HelpTopic("deduplicate")]
	[MiniHelp("Remove duplicate rows in entire table based on all or selected columns.")]
	public class DeduplicateTransformation : TransformationBase
	{
		/// <summary>
		/// Compares all columns by default and sets IsEdited to true. The column-list constructor
		/// below does not set IsEdited.
		/// </summary>
		public DeduplicateTransformation() : base(1, 1)
		{
			this.CompareAllColumns = true;
			this.ColumnNames = new StringCollection();
			this.IsEdited = true;
		}

		public DeduplicateTransformation(StringCollection columns) : base(1, 1)
		{
			this.CompareAllColumns = false;
			this.ColumnNames = columns;
		}

		private Boolean compareAllColumns;
		/// <summary>
		/// TRUE if all columns should be compared on search for duplicates, FALSE value means that not all columns, a particular columns are given in ColumnNames property.
		/// </summary>
		public Boolean CompareAllColumns
		{
			get { return this.compareAllColumns; }
			set { this.compareAllColumns = value; }
		}

		private StringCollection columnNames;
		/// <summary>
		/// Columns on which the duplicates analysis is based, used with CompareAllColumns property set to FALSE.
		/// </summary>
		public StringCollection ColumnNames
		{
			get { return this.columnNames; }
			set { this.columnNames = value; }
		}

		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			if (!this.CompareAllColumns)
			{
				// An empty list is an error only in column mode; with CompareAllColumns true, the
				// list is ignored.
				if (!this.ColumnNames.Any())
					res.Add(Morph.CSContracts.Entities.Transformations.Dedup.TRDeduplicate.ColumnsNameRequired);

				if (this.IsFirstInputCalculated)
					ValidationUtil.ValidateColumnsExistence(res, this.FirstInput.Dataset, this.ColumnNames, null);
			}
		}

		public override String Description
		{
			get
			{
				if (!this.ArePropertiesValid)
					return null;
				else if (this.CompareAllColumns)
					return TR.DeduplicateCaptionShort;
				else
					return TR.DeduplicateDscCaption + ContractsUtil.QuantityString(this.ColumnNames.Count, TR.columns);
			}
		}

		public override void CollectColumnNames()
		{
			this.CollectColumnNames(this.ColumnNames);
		}

		public override void ReadOverride(XElement data)
		{
			// When column mode is read but the ColumnNames element is absent, ColumnNames keeps
			// its current contents instead of being cleared.
			this.CompareAllColumns = XmlUtil.GetXAttributeBoolValue(data, SN.IgnoreColumnNames, true);
			if ((!this.CompareAllColumns) && (data.Element(SN.ColumnNames) != null))
			{
				this.ColumnNames.Read(data.Element(SN.ColumnNames));
			}
		}

		public override XElement Save(String name)
		{
			var element = base.Save(name);
			// The column list is written only in column mode, so a step saved in compare-all mode
			// loses any columns it held.
			element.Add(new XAttribute(SN.IgnoreColumnNames, this.CompareAllColumns));
			if (!this.CompareAllColumns)
			{
				element.Add(this.ColumnNames.Save(SN.ColumnNames));
			}
			return element;
		}

		/// <summary>
		/// Built through the parameterless constructor, so the clone also gets IsEdited set to
		/// true, whatever the original had.
		/// </summary>
		public override TransformationBase Clone()
		{
			return new DeduplicateTransformation()
			{
				CompareAllColumns = this.CompareAllColumns,
				ColumnNames = this.ColumnNames.Clone()
			};
		}

		public override void GenerateDocumentation(Step step)
		{
			// One sentence covers both modes. Only column mode adds a bullet list of the chosen
			// columns.
			step.Description.AddText(TR.DeduplicateDsc + (this.CompareAllColumns ? TR.DeduplicateVleueIgnoringColumns : TR.DeduplicateWhichHasEqualValue));
			if (!this.CompareAllColumns)
			{
				var list = new List(ListType.Unordered, this.ColumnNames);
				step.Items.Add(list);
			}
		}
	}
}
