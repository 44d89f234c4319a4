/*
 * Holds the settings for an unpivot step: the name of a labels column, the name of a data column
 * and a collection of column names to unpivot. Validation checks both names and, once the first
 * input has been calculated, checks that each listed column exists in that input's dataset.
 * Description and GenerateDocumentation both put a default resource name in place of an empty
 * labels or data name. ReadOverride and Save store the two names as attributes and the collection
 * as a child element under the same resource keys. Clone passes ExceptColumnNames.Clone() to the
 * new instance rather than the same reference.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Entities;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Utility;
using Morph.FSContracts;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Entities.Transformations
{
	/// <summary>
	/// Transformation that unpivots dataset.
	/// </summary>
	[HelpTopic("unpivot")]
	[DisplayName("Unpivot")]
	[Tags("Excel", "Advanced")]
	[MiniHelp("Convert a matrix table into a straight table.")]
	public class UnpivotTransformation : TransformationBase
	{
		private string _labelsColumnName;
		private string _dataColumnName;
		private StringCollection _exceptColumnNames;

		/// <summary>
		/// <see cref="TransformationBase.TransformationBase"/>
		/// </summary>
		public UnpivotTransformation() : base(1, 1)
		{
			// Both names start as empty strings rather than null, and the collection starts
			// non-null; Description calls ExceptColumnNames.Any() and ReadOverride reads into the
			// existing collection, so both would fail on a null collection.
			LabelsColumnName = string.Empty;
			DataColumnName = string.Empty;
			ExceptColumnNames = new StringCollection();
		}

		/// <summary>
		/// Name of column to which column names(specified in <see cref="UnpivotTransformation.ExceptColumnNames"/> will be written.
		/// </summary>
		public string LabelsColumnName
		{
			get { return _labelsColumnName; }
			set { _labelsColumnName = value; }
		}

		/// <summary>
		/// Name of column to which data in columns will be written.<br></br>
		/// Column names whose data have to be placed in this column are defined in <see cref="UnpivotTransformation.ExceptColumnNames"/>.
		/// </summary>
		public string DataColumnName
		{
			get { return _dataColumnName; }
			set { _dataColumnName = value; }
		}

		/// <summary>
		/// Collection of column names that would be unpivoted.
		/// </summary>
		public StringCollection ExceptColumnNames
		{
			get { return _exceptColumnNames; }
			set { _exceptColumnNames = value; }
		}


		/// <summary>
		/// <see cref="TransformationBase.ValidatePropertiesOverride"/>
		/// </summary>
		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			ValidationUtil.ValidateColumnName(res, LabelsColumnName, Properties.Resources.LabelsColumnName_Title);
			ValidationUtil.ValidateColumnName(res, DataColumnName, Properties.Resources.DataOutputColumnName_Title);

			// The listed columns can only be checked against the first input's dataset after it
			// has been calculated; until then only the two output names are validated.
			if (IsFirstInputCalculated)
			{
				ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, ExceptColumnNames, null);
			}
		}

		/// <summary>
		/// <see cref="TransformationBase.Description"/>
		/// </summary>
		public override string Description
		{
			get
			{
				if (ArePropertiesValid)
				{
					string fieldsFragment = Properties.Resources.Transform;
					// The count is appended only when the list is non-empty. For example, with
					// three listed columns the fragment becomes Transform + TheFollowing + "3",
					// and with an empty list it is just the Transform resource.
					if (ExceptColumnNames.Any())
					{
						fieldsFragment += Properties.Resources.TheFollowing + ExceptColumnNames.Count.ToString();
					}
					// An empty name is replaced by the default resource name before
					// ContractsUtil.ColumnName is called, so the description always names some
					// column even when the user left the field blank.
					string labelCol = ContractsUtil.ColumnName(String.IsNullOrEmpty(LabelsColumnName) ? Properties.Resources.DefaultLabelColumnName : LabelsColumnName);
					string dataCol = ContractsUtil.ColumnName(String.IsNullOrEmpty(DataColumnName) ? Properties.Resources.DefaultDataColumnName : DataColumnName);

					return fieldsFragment +
						Properties.Resources.UnpivotTransformation_Description_LabelsFragment + labelCol +
						Properties.Resources.UnpivotTransformation_Description_DataFragment + dataCol;
				}

				// Null is returned whenever the properties are not valid, so callers must handle a
				// missing description.
				return null;
			}
		}

		/// <summary>
		/// <see cref="TransformationBase.CollectColumnNames"/>
		/// </summary>
		public override void CollectColumnNames()
		{
			// Only the two output column names are passed here; the names in ExceptColumnNames are
			// not part of this call.
			CollectColumnNames(new[] { LabelsColumnName, DataColumnName });
		}

		/// <summary>
		/// <see cref="TransformationBase.ReadOverride"/>
		/// </summary>
		public override void ReadOverride(XElement data)
		{
			LabelsColumnName = XmlUtil.GetXAttributeValue(data, Properties.Resources.LabelsColumnName, true);
			DataColumnName = XmlUtil.GetXAttributeValue(data, Properties.Resources.DataColumnName, true);

			// This reads into the collection object that already exists instead of assigning a new
			// one, so the collection must be non-null when this runs.
			ExceptColumnNames.Read(data.Element(Properties.Resources.ExceptColumns));
		}


		/// <summary>
		/// <see cref="TransformationBase.Save"/>
		/// </summary>
		public override XElement Save(string name)
		{
			var elem = base.Save(name);

			XmlUtil.AddStringAttributeIfNotEmpty(elem, Properties.Resources.LabelsColumnName, LabelsColumnName);
			XmlUtil.AddStringAttributeIfNotEmpty(elem, Properties.Resources.DataColumnName, DataColumnName);
			// The collection is written as a child element under the ExceptColumns key, the same
			// element name that ReadOverride looks up.
			elem.Add(ExceptColumnNames.Save(Properties.Resources.ExceptColumns));

			return elem;
		}

		/// <summary>
		/// <see cref="TransformationBase.Clone"/>
		/// </summary>
		public override TransformationBase Clone()
		{
			// The new instance's constructor creates a collection first, and the initializer then
			// replaces it with ExceptColumnNames.Clone().
			return new UnpivotTransformation
			{
				LabelsColumnName = LabelsColumnName,
				DataColumnName = DataColumnName,
				ExceptColumnNames = ExceptColumnNames.Clone()
			};
		}

		/// <summary>
		/// <see cref="TransformationBase.GenerateDocumentation"/>
		/// </summary>
		public override void GenerateDocumentation(Step step)
		{
			step.Description.AddText(Properties.Resources.UnpivotTransformation_GenerateDocumentation_BeginJump);
			step.Description.AddColumnName(String.IsNullOrEmpty(LabelsColumnName) ? Properties.Resources.DefaultLabelColumnName : LabelsColumnName);
			step.Description.AddText(Properties.Resources.UnpivotTransformation_GenerateDocumentation_Middle);
			step.Description.AddColumnName(String.IsNullOrEmpty(DataColumnName) ? Properties.Resources.DefaultDataColumnName : DataColumnName);
			step.Description.AddText(Properties.Resources.UnpivotTransformation_GenerateDocumentation_EndJump);
			// A non-empty list adds an unordered list item of the column names; an empty list adds
			// the ForEveryColumn text instead.
			if (ExceptColumnNames.Any())
			{
				step.Description.AddText(Properties.Resources.UnpivotTransformation_GenerateDocumentation_ColumnsList);
				step.Items.Add(new List(ListType.Unordered, ExceptColumnNames));
			}
			else
			{
				step.Description.AddText(Properties.Resources.UnpivotTransformation_GenerateDocumentation_ForEveryColumn);
			}
		}

	}
}
