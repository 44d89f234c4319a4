/*
 * Verifies data in the table linked as the second input and builds verification results from it.
 * One verification object per VerificationMode is created in the constructor, and the Mode setter
 * points Verification at the matching one. Validation, name collection, reading, saving and
 * documentation then go through that active object. A column selection applies in every mode
 * except CustomRules, and the column list itself is used only when ColumnsMode is Selected or
 * AllExceptSelected. Setting OtherTable also sets SecondInput and the stored table name.
 */
#nullable disable
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions.Verify;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
	[DisplayName("Verify data in another table")]
	[HelpTopic("verify")]
	[MiniHelp("Verify data quality in another table. Accumulate verification results.")]
	[ActionCategory("Transform", new string[] { "Advanced" })]
	public class VerifyAction : ActionBase
	{
		// This list is read, saved, collected and validated only when both AllowsColumns(Mode) and
		// RequiresColumns(ColumnsMode) hold.
		private StringCollection columnNames = new StringCollection();

		private bool appendResults;

		private VerifyColumnsMode columnsMode;

		// Always one of the seven per-mode fields below, chosen by the Mode setter. Assigning it
		// directly bypasses that link to Mode.
		private VerificationBase verification;

		private GeneralVerification generalVerification;

		private TextValuesVerification textValuesVerification;

		private NumbersVerification numbersVerification;

		private DatesVerification datesVerification;

		private ValueContentVerification valueContentVerification;

		private ColumnNamesVerification columnNamesVerification;

		private RulesVerification rulesVerification;

		// The fallback name, used by OtherTableName only while no Table object is set.
		private string otherTableName = string.Empty;

		private Table otherTable;

		private VerificationMode mode;

		public bool AppendResults
		{
			get
			{
				return appendResults;
			}
			set
			{
				appendResults = value;
			}
		}

		public VerifyColumnsMode ColumnsMode
		{
			get
			{
				return columnsMode;
			}
			set
			{
				columnsMode = value;
			}
		}

		public StringCollection ColumnNames
		{
			get
			{
				return columnNames;
			}
			set
			{
				columnNames = value;
			}
		}

		public VerificationBase Verification
		{
			get
			{
				return verification;
			}
			set
			{
				verification = value;
			}
		}

		public GeneralVerification GeneralVerification
		{
			get
			{
				return generalVerification;
			}
		}

		// These private overloads are the only way to replace a per-mode verification. Clone uses
		// them to install each cloned verification on the copy.
		private void SetVerification(GeneralVerification value)
		{
			generalVerification = value;
		}

		public TextValuesVerification TextValuesVerification
		{
			get
			{
				return textValuesVerification;
			}
		}

		private void SetVerification(TextValuesVerification value)
		{
			textValuesVerification = value;
		}

		public NumbersVerification NumbersVerification
		{
			get
			{
				return numbersVerification;
			}
		}

		private void SetVerification(NumbersVerification value)
		{
			numbersVerification = value;
		}

		public DatesVerification DatesVerification
		{
			get
			{
				return datesVerification;
			}
		}

		private void SetVerification(DatesVerification value)
		{
			datesVerification = value;
		}

		public ValueContentVerification ValueContentVerification
		{
			get
			{
				return valueContentVerification;
			}
		}

		private void SetVerification(ValueContentVerification value)
		{
			valueContentVerification = value;
		}

		public ColumnNamesVerification ColumnNamesVerification
		{
			get
			{
				return columnNamesVerification;
			}
		}

		private void SetVerification(ColumnNamesVerification value)
		{
			columnNamesVerification = value;
		}

		public RulesVerification RulesVerification
		{
			get
			{
				return rulesVerification;
			}
		}

		private void SetVerification(RulesVerification value)
		{
			rulesVerification = value;
		}

		public Table OtherTable
		{
			get
			{
				return otherTable;
			}
			set
			{
				otherTable = value;
				// A non-null table copies its Output into SecondInput and its name into
				// otherTableName. Null clears SecondInput but keeps the last stored name.
				if (otherTable != null)
				{
					SecondInput = otherTable.Output;
					OtherTableName = otherTable.Name;
				}
				else
				{
					SecondInput = null;
				}
			}
		}

		public string OtherTableName
		{
			get
			{
				// A linked table's live name always wins over the stored string, so setting
				// OtherTableName has no visible effect while otherTable is set.
				if (otherTable != null)
				{
					return otherTable.Name;
				}
				return otherTableName;
			}
			set
			{
				otherTableName = value;
			}
		}

		public override Table SecondTable
		{
			get
			{
				return OtherTable;
			}
			set
			{
				OtherTable = value;
			}
		}

		public override string SecondTableName
		{
			get
			{
				return OtherTableName;
			}
			set
			{
				OtherTableName = value;
			}
		}

		public override string SecondTablePropertyName => dw.alr(14773859);

		public VerificationMode Mode
		{
			get
			{
				return mode;
			}
			set
			{
				mode = value;
				// The per-mode fields must already exist, or Verification becomes null. A value
				// outside the listed cases leaves Verification unchanged.
				switch (mode)
				{
				case VerificationMode.GeneralVerification:
					Verification = GeneralVerification;
					break;
				case VerificationMode.VerifyTextValues:
					Verification = TextValuesVerification;
					break;
				case VerificationMode.VerifyNumbers:
					Verification = NumbersVerification;
					break;
				case VerificationMode.VerifyDates:
					Verification = DatesVerification;
					break;
				case VerificationMode.VerifyValueContent:
					Verification = ValueContentVerification;
					break;
				case VerificationMode.VerifyColumnNames:
					Verification = ColumnNamesVerification;
					break;
				case VerificationMode.CustomRules:
					Verification = RulesVerification;
					break;
				}
			}
		}

		public VerifyAction()
			: base(2, 1)
		{
			// All seven verifications are built before Mode is set below, because the Mode setter
			// reads these fields.
			generalVerification = new GeneralVerification(this);
			textValuesVerification = new TextValuesVerification(this);
			numbersVerification = new NumbersVerification(this);
			datesVerification = new DatesVerification(this);
			valueContentVerification = new ValueContentVerification(this);
			columnNamesVerification = new ColumnNamesVerification(this);
			rulesVerification = new RulesVerification(this);
			Mode = VerificationMode.GeneralVerification;
		}

		public override void HandleSecondTableRename(Table table, string newName)
		{
			// The table is matched by reference, so renaming any other table leaves the stored
			// name alone.
			if (table == SecondTable)
			{
				OtherTableName = newName;
			}
		}

		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			// Column checks run only when the mode allows columns and the column mode needs a
			// list. For example, with ColumnsMode All they are skipped. Existence is checked only
			// once the second input's dataset has been calculated.
			if (AllowsColumns(Mode) && RequiresColumns(ColumnsMode))
			{
				if (ColumnNames.IsListNullOrEmpty())
				{
					res.Add(dw.alr(14768336));
				}
				ValidationUtil.ValidateDuplicateNames(res, ColumnNames, dw.alr(14770500));
				if (IsSecondInputCalculated)
				{
					ValidationUtil.ValidateColumnsExistence(res, SecondInput.Dataset, ColumnNames);
				}
			}
			// The active verification is validated in every mode, whatever the column settings
			// are.
			Verification.ValidateProperties(res, base.Module.Parameters);
		}

		public override string Description
		{
			get
			{
				if (ArePropertiesValid)
				{
					string text = ContractsUtil.TableName(OtherTableName);
					switch (mode)
					{
					case VerificationMode.GeneralVerification:
						return dw.alr(14681235) + text;
					case VerificationMode.VerifyTextValues:
						return dw.alr(14681343) + text;
					case VerificationMode.VerifyNumbers:
						return dw.alr(14681308) + text;
					case VerificationMode.VerifyDates:
						return dw.alr(14681397) + text;
					case VerificationMode.VerifyValueContent:
						return dw.alr(14681356) + text;
					case VerificationMode.VerifyColumnNames:
						return dw.alr(14681451) + text;
					case VerificationMode.CustomRules:
						// Only CustomRules appends a second fixed string after the table name.
						return dw.alr(14681417) + text + dw.alr(14681439);
					}
				}
				// Null when the properties are invalid, or when Mode matches none of the cases.
				return null;
			}
		}

		public override void CollectColumnNames()
		{
			if (AllowsColumns(Mode) && RequiresColumns(ColumnsMode))
			{
				RefColumnNames.AddRange(ColumnNames);
			}
			// These five fixed names are added in every mode, on top of any selected columns and
			// the names from the active verification.
			RefColumnNames.AddRange(new string[5]
			{
				dw.alr(14769715),
				dw.alr(14769767),
				dw.alr(14681529),
				dw.alr(14681484),
				dw.alr(14681582)
			});
			Verification.CollectColumnNames(RefColumnNames);
		}

		public override void CollectParameterNames()
		{
			Verification.CollectParameterNames(RefParameterNames);
		}

		public override void ReadOverride(XElement data)
		{
			// Mode is read first because it chooses which verification object reads the child
			// element at the end. A missing attribute defaults to GeneralVerification.
			Mode = data.GetXAttributeEnumValue<VerificationMode>(dw.alr(14768117), VerificationMode.GeneralVerification);
			AppendResults = data.GetXAttributeBoolValue(dw.alr(14681541), false);
			// ColumnsMode is read only when the mode allows columns. Otherwise it keeps its
			// current value, which Save also leaves unwritten.
			if (AllowsColumns(Mode))
			{
				ColumnsMode = data.GetXAttributeEnumValue<VerifyColumnsMode>(dw.alr(14770990), VerifyColumnsMode.All);
				if (RequiresColumns(ColumnsMode))
				{
					ColumnNames.Read(data.Element((XName)dw.alr(14768621)));
				}
			}
			Verification.Read(data.Element((XName)dw.alr(14681561)));
		}

		public override XElement Save(string name)
		{
			XElement xElement = base.Save(name);
			// The attribute names and the conditions here mirror ReadOverride, so every value
			// written here can be read back.
			xElement.Add(XmlUtil.CreateAttribute(dw.alr(14768117), Mode), XmlUtil.CreateAttribute(dw.alr(14681541), AppendResults));
			if (AllowsColumns(Mode))
			{
				xElement.Add(XmlUtil.CreateAttribute(dw.alr(14770990), ColumnsMode));
				if (RequiresColumns(ColumnsMode))
				{
					xElement.Add(ColumnNames.Save(dw.alr(14768621)));
				}
			}
			xElement.Add(Verification.Save(dw.alr(14681561)));
			return xElement;
		}

		public override ActionBase Clone()
		{
			VerifyAction obj = base.Clone<VerifyAction>();
			obj.AppendResults = AppendResults;
			obj.ColumnsMode = ColumnsMode;
			obj.ColumnNames = ColumnNames.Clone();
			// Each verification is cloned with the new action as its owner. This happens before
			// Mode is assigned, so the copy's Verification points at its own clone and not at this
			// action's object.
			obj.SetVerification((GeneralVerification)(object)GeneralVerification.Clone(obj));
			obj.SetVerification((TextValuesVerification)(object)TextValuesVerification.Clone(obj));
			obj.SetVerification((NumbersVerification)(object)NumbersVerification.Clone(obj));
			obj.SetVerification((DatesVerification)(object)DatesVerification.Clone(obj));
			obj.SetVerification((ValueContentVerification)(object)ValueContentVerification.Clone(obj));
			obj.SetVerification((ColumnNamesVerification)(object)ColumnNamesVerification.Clone(obj));
			obj.SetVerification((RulesVerification)(object)RulesVerification.Clone(obj));
			obj.Mode = Mode;
			return obj;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
		{
			Paragraph description = step.Description;
			if (AllowsColumns(Mode))
			{
				string text = string.Empty;
				// Each of the three column modes picks its own fragment. Any other value leaves
				// the fragment empty.
				if (ColumnsMode == VerifyColumnsMode.All)
				{
					text = dw.alr(14770519);
				}
				else if (ColumnsMode == VerifyColumnsMode.Selected)
				{
					text = dw.alr(14776764);
				}
				else if (ColumnsMode == VerifyColumnsMode.AllExceptSelected)
				{
					text = dw.alr(14681644);
				}
				description.AddText(dw.alr(14681417) + text + dw.alr(14787009));
			}
			else
			{
				description.AddText(dw.alr(14681624));
			}
			description.AddTableName(OtherTableName);
			// The extra wording appears only when AppendResults is true.
			string str = AppendResults ? dw.alr(14681716) : string.Empty;
			description.AddText(dw.alr(14681670) + str + dw.alr(14681689));
			if (RequiresColumns(ColumnsMode))
			{
				step.Items.Add(new List(ListType.Unordered, ColumnNames.ToColumnNames()));
			}
			Verification.GenerateDocumentation(step);
		}

		// True for every mode except CustomRules.
		public static bool AllowsColumns(VerificationMode mode)
		{
			return mode != VerificationMode.CustomRules;
		}

		public static bool RequiresColumns(VerifyColumnsMode columnsMode)
		{
			// True only for Selected and AllExceptSelected. For example, All returns false, so no
			// column list is needed.
			return columnsMode.IsOneOf(VerifyColumnsMode.Selected, VerifyColumnsMode.AllExceptSelected);
		}
	}
}
