/*
 * Configures a step that compares one column of the main input with a column of a second, lookup
 * table, then replaces matched values and handles misses through a chosen option. The lookup table
 * is kept both as a Table reference and as a stored name. ReadOverride fills the name from XML,
 * and ReadReferences later resolves it to a table, which also sets SecondInput. Validation, Save,
 * ReadOverride and GenerateDocumentation all branch on MatchMode and NoMatchOption. DefaultValue
 * only takes part in the UseDefault case, and EditDistance only in the Fuzzy case.
 */
using Morph.FSContracts;
using Morph.CSContracts.Entities.Parameters;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Documentation;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System;

namespace Morph.CSContracts.Entities.Transformations
{
	[MiniHelp("Find if values of a column match values in another table.")]
	[DisplayName("Match")]
	[HelpTopic("match")]
	[Tags(@"Advanced")]
	public class MatchTransformation : TransformationBase
	{
		string columnName;

		public string ColumnName
		{
			get { return columnName; }
			set { columnName = value; }
		}

		string lookupColumnName;

		public string LookupColumnName
		{
			get { return lookupColumnName; }
			set { lookupColumnName = value; }
		}

		MatchMode matchMode;

		public MatchMode MatchMode
		{
			get { return matchMode; }
			set { matchMode = value; }
		}

		bool caseSensitive;

		public bool CaseSensitive
		{
			get { return caseSensitive; }
			set { caseSensitive = value; }
		}

		NoMatchOption noMatchOption;

		public NoMatchOption NoMatchOption
		{
			get { return noMatchOption; }
			set { noMatchOption = value; }
		}

		TypifiedExpression defaultValue;

		public TypifiedExpression DefaultValue
		{
			get { return defaultValue; }
			set { defaultValue = value; }
		}

		/// <summary>
		/// Saved, read and described only when MatchMode is Fuzzy. The constructor starts it at 1,
		/// and a loaded step that is not fuzzy keeps that value.
		/// </summary>
		int editDistance;

		public int EditDistance
		{
			get { return editDistance; }
			set { editDistance = value; }
		}

		Table lookupTable;

		public Table LookupTable
		{
			get { return lookupTable; }
			// Attaching a table also points SecondInput at its output and copies the table's name.
			// Clearing it drops SecondInput but leaves lookupTableName untouched, so the name
			// outlives the reference.
			set
			{
				lookupTable = value;

				if (lookupTable != null)
				{
					this.SecondInput = lookupTable.Output;
					lookupTableName = lookupTable.Name;
				}
				else
					this.SecondInput = null;
			}
		}

		string lookupTableName;

		public string LookupTableName
		{
			// An attached table's current name wins over the stored one, so a renamed table is
			// reported correctly even if lookupTableName is stale. The stored name is seen only
			// while no table is attached, as between ReadOverride and ReadReferences.
			get
			{
				if (lookupTable != null)
					return lookupTable.Name;
				else return lookupTableName;
			}
			set { lookupTableName = value; }
		}

		public override Table SecondTable
		{
			get
			{
				return LookupTable;
			}
			set
			{
				LookupTable = value;
			}
		}

		public override string SecondTableName
		{
			get
			{
				return LookupTableName;
			}
			set
			{
				LookupTableName = value;
			}
		}

		/// <summary>
		/// Compares by reference, so only a rename of the table this step points to updates the
		/// stored name.
		/// </summary>
		public override void HandleSecondTableRename(Table table, string newName)
		{
			if (table == this.SecondTable)
				this.LookupTableName = newName;
		}

		/// <summary>
		/// Empty names and a constant default expression give a fresh instance non-null values for
		/// validation, Save and Clone to work on.
		/// </summary>
		public MatchTransformation()
			: base(2, 1)
		{
			ColumnName = string.Empty;
			LookupColumnName = String.Empty;
			lookupTableName = string.Empty;
			DefaultValue = new TypifiedExpression(TypifiedExpressionType.Constant);
			EditDistance = 1;
		}

		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "column to replace", false);
			ValidationUtil.ValidateRequiredStringProperty(res, LookupColumnName, "lookup column", false);

			// The default expression is checked only when it would be used. In the other no-match
			// options its content is ignored.
			if (NoMatchOption == NoMatchOption.UseDefault)
				DefaultValue.ValidateProperties(res, "value to use when no match is found", true);

			// Column existence can only be checked once an input dataset is calculated; before
			// that, only the non-empty checks above report errors.
			if (IsFirstInputCalculated)
				ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, ColumnName);
			if (IsSecondInputCalculated)
				ValidationUtil.ValidateColumnExistence(res, LookupTable.Output.Dataset, LookupColumnName, LookupTable.Name);
		}

		public override String Description
		{
			get
			{
				// The prefix distinguishes only Fuzzy; every other mode is worded as a
				// replacement.
				string top = MatchMode == MatchMode.Fuzzy ? "Fuzzily match " : "Replace ";
				if (!ArePropertiesValid)
					return null;
				return top + ContractsUtil.ColumnName(ColumnName) + " with column " + ContractsUtil.ColumnName(LookupColumnName) + " from table " + ContractsUtil.TableName(LookupTableName);
			}
		}

		public override void CollectParameterNames()
		{
			if (NoMatchOption == NoMatchOption.UseDefault)
				DefaultValue.CollectParameterNames(RefParameterNames);
		}

		public override void CollectColumnNames()
		{
			this.CollectColumnNames(ColumnName, LookupColumnName);
		}

		public override void ReadOverride(XElement data)
		{
			// Missing attributes fall back to Contains, false and KeepOriginal. The lookup table
			// name is only stored here, and ReadReferences must run afterwards to resolve it.
			this.ColumnName = XmlUtil.GetXAttributeValue(data, "column_name", true);
			this.LookupColumnName = XmlUtil.GetXAttributeValue(data, "lookup_column_name", true);
			this.LookupTableName = XmlUtil.GetXAttributeValue(data, "lookup_table_name", true);

			this.MatchMode = XmlUtil.GetXAttributeEnumValue<MatchMode>(data, "match_mode", MatchMode.Contains);
			this.CaseSensitive = XmlUtil.GetXAttributeBoolValue(data, "case_sensitive", false);
			this.NoMatchOption = XmlUtil.GetXAttributeEnumValue<NoMatchOption>(data, "no_match_option", NoMatchOption.KeepOriginal);
			if (NoMatchOption == NoMatchOption.UseDefault)
				DefaultValue.Read(data.Element("value_to_use_when_no_match"));

			// A fuzzy step whose edit_distance attribute is absent reads as 0, not the
			// constructor's 1.
			if (MatchMode == MatchMode.Fuzzy)
				this.EditDistance = XmlUtil.GetXAttributeIntValue(data, "edit_distance", 0);
		}

		public override void ReadReferences(XElement data, Project proj)
		{
			// Resolves the name stored by ReadOverride; assigning through LookupTable also wires
			// SecondInput.
			this.LookupTable = proj.ModelObjects.FindTableByKey(LookupTableName);
		}

		public override XElement Save(string name)
		{
			XElement elem = base.Save(name);

			XmlUtil.AddStringAttributeIfNotEmpty(elem, "column_name", ColumnName);
			XmlUtil.AddStringAttributeIfNotEmpty(elem, "lookup_table_name", LookupTableName);
			XmlUtil.AddStringAttributeIfNotEmpty(elem, "lookup_column_name", LookupColumnName);

			// These three are written even when they equal the defaults that ReadOverride falls
			// back to.
			elem.Add(new XAttribute("match_mode", MatchMode));
			elem.Add(new XAttribute("case_sensitive", CaseSensitive));
			elem.Add(new XAttribute("no_match_option", NoMatchOption));

			// The child element and edit_distance are written under the same conditions that
			// ReadOverride reads them, so a save-and-load round trip keeps them.
			if (NoMatchOption == NoMatchOption.UseDefault)
				elem.Add(DefaultValue.Save("value_to_use_when_no_match"));

			if (MatchMode == MatchMode.Fuzzy)
				elem.Add(new XAttribute("edit_distance", EditDistance));

			return elem;
		}

		public override TransformationBase Clone()
		{
			// The copy shares the lookup Table reference with the original, while DefaultValue
			// goes through its own Clone().
			return new MatchTransformation()
			{
				ColumnName = this.ColumnName,
				LookupTable = this.LookupTable,
				LookupTableName =  this.LookupTableName,
				LookupColumnName = this.LookupColumnName,
				MatchMode = this.MatchMode,
				CaseSensitive = this.CaseSensitive,
				NoMatchOption = this.NoMatchOption,
				DefaultValue = (TypifiedExpression)this.DefaultValue.Clone(),
				EditDistance = this.EditDistance
			};
		}

		public override void GenerateDocumentation(Step step)
		{
			var paragraph = step.Description;
			paragraph.AddText("In column ");
			paragraph.AddColumnName(ColumnName);
			// The phrase is picked by passing MatchMode's integer value to Util.Choose, with four
			// phrases listed in the order of those values.
			paragraph.AddText(Util.Choose(
				(int)MatchMode, 
				"matching ignoring case and spelling errors of length ", 
				"matching ignoring case",
				"", 
				"matching with relative edit distance lower than " + EditDistance
			));
			paragraph.AddText(" from column " );
			paragraph.AddColumnName(LookupColumnName);
			paragraph.AddText(" of table ");
			paragraph.AddTableName(LookupTableName);		
			// Fuzzy mode puts a red warning span ahead of the no-match sentence, which is picked
			// the same way from NoMatchOption's integer value.
			var sb = MatchMode == MatchMode.Fuzzy ? "<span color=\"Red\">Warning:</span> Fuzzy matching is experimental and may be buggy.&#xA;" : "";
			sb += Util.Choose(
				(int)NoMatchOption,
				"Original value is kept when no match is found.",
				"Empty value is used when no match is found.",
				"Value provided below is used when no match is found."
			);
			paragraph.AddText(sb);
			if (NoMatchOption == NoMatchOption.UseDefault)
			{
				// The default expression gets its own paragraph, shown only when UseDefault makes
				// it relevant.
				step.AddParagraph(new ExpressionText(DefaultValue.Value, DefaultValue.Type == TypifiedExpressionType.Constant));
			}
		}
	}
}
