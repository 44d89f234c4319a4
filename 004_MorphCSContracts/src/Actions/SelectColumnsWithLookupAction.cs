/*
 * Holds the settings of a step with two inputs and one output. The step selects columns whose
 * names appear in one column of a second, lookup table. The lookup table is exposed through the
 * base class's second-table properties, and assigning it also wires the second input to that
 * table's output. Validation checks the lookup column against the lookup table's dataset only once
 * the second input has been calculated.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
	[DisplayName("Select columns by lookup")]
	[HelpTopic("selectbylookup")]
	[MiniHelp("Select columns which names exist in another table.")]
	[ActionCategory("Transform", "Advanced")]
	[ActionCapability(ActionCapability.SelectColumns)]
	public class SelectColumnsWithLookupAction : ActionBase
	{
		private string lookupColumnName = string.Empty;
		private bool ignoreCase;
		private string lookupTableName = string.Empty;
		/// <summary>
		/// The live table reference. lookupTableName holds the name to use when no table is
		/// assigned.
		/// </summary>
		private Table lookupTable;

		public SelectColumnsWithLookupAction()
			: base(2, 1)
		{
		}

		public string LookupColumnName
		{
			get { return lookupColumnName; }
			set { lookupColumnName = value; }
		}

		public bool IgnoreCase
		{
			get { return this.ignoreCase; }
			set { this.ignoreCase = value; }
		}

		public Table LookupTable
		{
			get { return lookupTable; }
			// Assigning a table points SecondInput at its output and records its name. Assigning
			// null clears SecondInput but keeps the last stored name.
			set
			{
				lookupTable = value;
				if (lookupTable != null)
				{
					SecondInput = lookupTable.Output;
					LookupTableName = lookupTable.Name;
				}
				else
					SecondInput = null;
			}
		}

		public string LookupTableName
		{
			// Prefers the assigned table's current name, so a renamed table is reported by its new
			// name. Without a table it returns the stored name.
			get { return lookupTable != null ? lookupTable.Name : lookupTableName; }
			set { lookupTableName = value; }
		}

		// overrides

		public override Table SecondTable
		{
			get { return LookupTable; }
			set { LookupTable = value; }
		}

		public override string SecondTableName
		{
			get { return LookupTableName; }
			set { LookupTableName = value; }
		}

		public override string SecondTablePropertyName => "LookupTableName";

		public override string SecondTablePropertyDisplayName => "lookup table";

		/// <summary>
		/// Reacts only when the renamed table is this step's lookup table, and then stores the new
		/// name.
		/// </summary>
		public override void HandleSecondTableRename(Table table, string newName)
		{
			if (table == SecondTable)
				LookupTableName = newName;
		}

		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			ValidationUtil.ValidateRequiredStringProperty(res, this.LookupColumnName, "lookup column name");
			if (this.IsSecondInputCalculated)
				ValidationUtil.ValidateColumnExistence(res, this.LookupTable.Output.Dataset, this.LookupColumnName, this.LookupTable.Name);
		}

		public override string Description
		{
			get
			{
				if (this.ArePropertiesValid)
				{
					return "Select columns which names exist in column " + this.LookupColumnName.ColumnName() + " of table " + this.LookupTableName.TableName();
				}
				else
					return null;
			}
		}

		public override void CollectColumnNames()
		{
			CollectColumnNames(this.LookupColumnName);
		}

		/// <summary>
		/// Only the column name and the case flag are read here. IgnoreCase defaults to false when
		/// the attribute is absent.
		/// </summary>
		public override void ReadOverride(XElement data)
		{
			this.LookupColumnName = data.GetXAttributeValue("LookupColumnName");
			this.IgnoreCase = data.GetXAttributeBoolValue("IgnoreCase", false);
		}

		public override XElement Save(string name)
		{
			XElement data = base.Save(name);
			data.AddStringAttributeIfNotEmpty("LookupColumnName", this.LookupColumnName);
			data.Add(XmlUtil.CreateAttribute("IgnoreCase", this.IgnoreCase));
			return data;
		}

		public override ActionBase Clone()
		{
			SelectColumnsWithLookupAction newOne = Clone<SelectColumnsWithLookupAction>();
			newOne.LookupColumnName = this.LookupColumnName;
			newOne.IgnoreCase = this.IgnoreCase;
			return newOne;
		}

		/// <summary>
		/// The table name is added through AddTableName, between two plain text pieces.
		/// Case-insensitive comparison adds one more sentence, and case-sensitive comparison adds
		/// none.
		/// </summary>
		public override void GenerateDocumentation(Step step, Appendices appendices, CSContracts.DataConnectors.DataConnectorCollection sharedDataConnectors)
		{
			Paragraph desc = step.Description;
			desc.AddText("Select columns which names exist in column " + this.LookupColumnName.ColumnName() + " of table ");
			desc.AddTableName(this.LookupTableName);
			desc.AddText(".");
			if (this.IgnoreCase)
				desc.AddText(" The comparison is case-insensitive.");
		}
	}
}
