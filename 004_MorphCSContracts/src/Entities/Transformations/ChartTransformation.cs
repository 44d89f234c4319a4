/*
 * Describes a chart step built from categories and series of the input table. Validation needs a
 * column name for every category and series, and a sort column when a category sorts by column.
 * Column existence in the first input's dataset is checked only once that input has been
 * calculated. Chart must be assigned before validation, because validation reads its categories
 * and series. Clone is a MemberwiseClone, so the copy shares the same Chart object and
 * ColumnNameMapping dictionary with the original.
 */
using System;
using System.Collections.Generic;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Entities.Charting;
using Morph.CSContracts.Errors;
using Morph.FSContracts;
using Morph.CSContracts.Converters;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Entities.Transformations
{
	/// <summary>
	/// Chart
	/// </summary>
	[DisplayName("Derive chart")]
	[StartTransformation]
	[MiniHelp("Chart with one catergory and multiple series represented as bars, lines or dots.")]
	[HelpTopic("chart")]
	[Tags("Derive")]
	public class ChartTransformation : TransformationBase
	{
		public ChartTransformation() : base(1, 1) { }

		public ChartTransformation(Chart chart) : base(1, 1)
		{
			this.Chart = chart;
		}

		/// <summary>
		/// Public field rather than a property. Because Clone is shallow, a clone sees every change
		/// made to this dictionary through the original.
		/// </summary>
		public Dictionary<Tuple<Object, String>, String> ColumnNameMapping = new Dictionary<Tuple<Object, String>, String>();

		private Chart chart;
		public Chart Chart
		{
			get { return this.chart; }
			set { this.chart = value; }
		}

		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			foreach (var category in this.Chart.Categories)
			{
				ValidationUtil.ValidateRequiredStringProperty(res, category.ColumnName, TR.ChartMissingCategory, false);

				if (category.SortType == CategorySortType.Column)
					ValidationUtil.ValidateRequiredStringProperty(res, category.SortColumnName, TR.ChartSortColumnNotSpecified, false);

				// Existence checks run only when the first input has been calculated, so an
				// uncalculated input still gets the required-name checks but no column lookups.
				if (this.IsFirstInputCalculated)
				{
					ValidationUtil.ValidateColumnExistence(res, this.FirstInput.Dataset, category.ColumnName, null);
					if (category.SortType == CategorySortType.Column)
						ValidationUtil.ValidateColumnExistence(res, this.FirstInput.Dataset, category.SortColumnName, null);
				}
			}
			foreach (var series in this.Chart.Series)
				ValidationUtil.ValidateRequiredStringProperty(res, series.ColumnName, TR.ChartMissingSeries, false);
		}

		public override String Description
		{
			get { return TR.ChartDsc; }
		}

		public override TransformationBase Clone()
		{
			return (ChartTransformation)this.MemberwiseClone();
		}

		public override void GenerateDocumentation(Step step)
		{
		}
	}
}
