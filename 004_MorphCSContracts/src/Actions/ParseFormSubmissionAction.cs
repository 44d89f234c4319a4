/*
 * Holds the settings for parsing URL-encoded form bodies: the source column and whether other
 * input columns are kept. It guesses the column from a calculated input, requires it to be
 * non-empty on validation, and round-trips both settings through XML, clone and documentation.
 */
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Actions
{
	[DisplayName("Parse web form submission")]
	[HelpTopic("parseformsubmission")]
	[MiniHelp("Parse web form submissions in the \"x-www-form-urlencoded\" format.")]
	[ActionCategory("Transform", "Web")]
	[ActionCapability(ActionCapability.ParseWebForm)]
	public class ParseFormSubmissionAction : ActionBase
	{
		/// <summary>
		/// Preferred column name when the input has a column with exactly this name.
		/// </summary>
		public const string DefaultColumnName = "Request-Body";

		public ParseFormSubmissionAction()
			: base(1, 1)
		{
		}

		private string _columnName = string.Empty;

		public string ColumnName
		{
			get
			{
				return _columnName;
			}

			set
			{
				_columnName = value;
			}
		}

		private bool _keepOtherColumns;

		public bool KeepOtherColumns
		{
			get
			{
				return _keepOtherColumns;
			}

			set
			{
				_keepOtherColumns = value;
			}
		}

		/// <summary>
		/// Guesses the column only when the input dataset is calculated. A column named
		/// Request-Body wins; otherwise the sole column is used when there is exactly one. For an
		/// input with columns A and B and no Request-Body, ColumnName stays empty and IsEdited is
		/// not set.
		/// </summary>
		public override void InitializeProperties(Table table)
		{
			base.InitializeProperties(table);
			if (MetaDataset.IsCalculated(FirstInput))
			{
				if (FirstInput.Dataset.Fields.Any(x => x.Name == DefaultColumnName))
				{
					ColumnName = DefaultColumnName;
					IsEdited = true;
				}
				else
				{
					if (FirstInput.Dataset.Fields.Length == 1)
					{
						ColumnName = FirstInput.Dataset.Fields[0].Name;
						IsEdited = true;
					}
				}
			}
		}

		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			// ColumnName must be non-empty for the action to be valid, which also makes
			// Description non-null.
			ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "ColumnName", false);
		}

		public override string Description
		{
			get
			{
				return ArePropertiesValid ? "Parse web form submission(s) in column " + ContractsUtil.ColumnName(ColumnName) : null;
			}
		}

		public override void CollectColumnNames()
		{
			CollectColumnNames(ColumnName);
		}

		public override void ReadOverride(XElement data)
		{
			// The column name is stored under the generic Name attribute; KeepOtherColumns
			// defaults to false when absent.
			ColumnName = XmlUtil.GetXAttributeValue(data, XNamesAction.Name, true, false);
			KeepOtherColumns = XmlUtil.GetXAttributeBoolValue(data, XNamesAction.KeepOtherColumns, false);
		}

		public override XElement Save(string name)
		{
			var res = base.Save(name);
			// An empty column name writes no attribute at all, and reading it back restores an
			// empty name.
			XmlUtil.AddStringAttributeIfNotEmpty(res, XNamesAction.Name, ColumnName, false);
			XmlUtil.AddAttribute(res, XNamesAction.KeepOtherColumns, KeepOtherColumns);
			return res;
		}

		public override ActionBase Clone()
		{
			var res = base.Clone<ParseFormSubmissionAction>();
			res.ColumnName = ColumnName;
			res.KeepOtherColumns = KeepOtherColumns;
			return res;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
		{
			step.Description.AddText("The action parses the web form submission(s) in column " + ContractsUtil.ColumnName(ColumnName) + ".", null);
			// The note about shifted columns appears only when input columns are kept.
			if (KeepOtherColumns)
			{
				step.Description.AddText("Input columns are kept but shifted to the right.", null);
			}
		}
	}
}
