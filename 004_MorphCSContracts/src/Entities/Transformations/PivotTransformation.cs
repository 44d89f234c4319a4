/*
 * Configures a step that turns the distinct values of a labels column into columns and fills each
 * row by aggregating a data column, using Sum by default. Both column names are required, and they
 * are checked against the input dataset once it is calculated. Description and
 * GenerateDocumentation build the same sentence from these settings.
 */
using Morph.FSContracts;
using Morph.CSContracts.Errors;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Entities.Transformations
{
	[Tags(@"Advanced")]
	[DisplayName("Pivot")]
	[HelpTopic("pivot")]
	[MiniHelp("Create a matrix table.")]
	public class PivotTransformation : TransformationBase
	{
		string labelsColumnName;

		public string LabelsColumnName
		{
			get { return labelsColumnName; }
			set { labelsColumnName = value; }
		}

		string dataColumnName;

		public string DataColumnName
		{
			get { return dataColumnName; }
			set { dataColumnName = value; }
		}

		PivotAggregation aggregation;

		public PivotAggregation Aggregation
		{
			get { return aggregation; }
			set { aggregation = value; }
		}


		/// <summary>
		/// Empty names and Sum give a new instance defined values before anything is read or
		/// edited.
		/// </summary>
		public PivotTransformation()
			: base(1, 1)
		{
			LabelsColumnName = String.Empty;
			DataColumnName = String.Empty;
			this.Aggregation = PivotAggregation.Sum;
		}
		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			ValidationUtil.ValidateRequiredStringProperty(res, LabelsColumnName, "labels column", false);
			ValidationUtil.ValidateRequiredStringProperty(res, DataColumnName, "data column", false);

			// Column existence can be checked only after the input dataset is calculated.
			if (IsFirstInputCalculated)
			{
				ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, LabelsColumnName);
				ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, DataColumnName);
			}
		}

		public override String Description
		{
			get
			{
				if (!ArePropertiesValid)
					return null;
				// An empty column name is shown as (none); the aggregation is named through its
				// enum description.
				String data = "Split column " + ContractsUtil.ColumnName(string.IsNullOrEmpty(LabelsColumnName) ? "(none)" : LabelsColumnName) + " per value and aggregate ";
				data += Util.GetEnumDescription(Aggregation) + " of column " + ContractsUtil.ColumnName(string.IsNullOrEmpty(DataColumnName) ? "(none)" : DataColumnName) + " for each row";
				return data;
			}
		}

		public override void CollectColumnNames()
		{
			this.CollectColumnNames(LabelsColumnName, DataColumnName);
		}

		public override void ReadOverride(XElement data)
		{
			LabelsColumnName = XmlUtil.GetXAttributeValue(data, "labels_column", true);
			DataColumnName = XmlUtil.GetXAttributeValue(data, "data_column", true);
			// A missing aggregation attribute reads as Sum, the same default as the constructor.
			this.Aggregation = XmlUtil.GetXAttributeEnumValue<PivotAggregation>(data, "aggregation", PivotAggregation.Sum);
		}

		public override XElement Save(string name)
		{
			XElement elem = base.Save(name);
			// Empty column names are left out of the element, while the aggregation is always
			// written.
			XmlUtil.AddStringAttributeIfNotEmpty(elem, "labels_column", LabelsColumnName);
			XmlUtil.AddStringAttributeIfNotEmpty(elem, "data_column", DataColumnName);
			elem.Add(new XAttribute("aggregation", Aggregation));
			return elem;
		}

		public override TransformationBase Clone()
		{
			// MemberwiseClone copies every field, including those of the base class, as-is,
			// without running the constructor.
			return (PivotTransformation)this.MemberwiseClone();
		}

		public override void GenerateDocumentation(Step step)
		{
			// Builds the same wording as Description, with both column names as styled items and
			// (none) for an empty name.
			step.Description.AddText("Split column ");
			step.Description.AddColumnName(string.IsNullOrEmpty(LabelsColumnName) ? "(none)" : LabelsColumnName);
			step.Description.AddText(" per value and aggregate " + Util.GetEnumDescription(Aggregation) + " of column ");
			step.Description.AddColumnName(string.IsNullOrEmpty(DataColumnName) ? "(none)" : DataColumnName);
			step.Description.AddText(" for each row");
		}
	}
}
