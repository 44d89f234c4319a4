/*
 * Defines an action that brings columns from a second table into the current one, pairing rows
 * through a list of matching column pairs and a merge mode. Setting SecondTable also sets
 * SecondInput from that table's output and records its name. InitializeProperties then derives the
 * matching pairs from the first input and that output, so the table should be attached before
 * initialization. Validation checks the column list and the pairs, and Read, Save and Clone carry
 * the columns, pairs and mode. GenerateDocumentation describes the merge as text, a table of pairs
 * and a list of columns.
 */
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;


namespace Morph.CSContracts.Actions
{
	[ActionCapability(ActionCapability.MergeData)]
	[DisplayName("Merge another table")]
	[HelpTopic("merge")]
	[MiniHelp("Merge columns from another table where certain columns match, using lookup or join mode.")]
	[ActionCategory("Transform", "Basic")]
	public class MergeAction : ActionBase
	{
		/// <summary>
		/// Names of the columns to bring over from the second table; an empty list changes the
		/// Description text.
		/// </summary>
		private StringCollection columns = new StringCollection();
		/// <summary>
		/// Pairs of column names, Name1 on the current table's side and Name2 on the second table's
		/// side, that rows must share to match.
		/// </summary>
		private MatchingColumnCollection matchingColumns = new MatchingColumnCollection();
		private Table secondTable = null;
		/// <summary>
		/// Name kept for when no Table object is attached, such as after reading from XML; the
		/// SecondTableName getter prefers the attached table's name.
		/// </summary>
		private string secondTableName = string.Empty;
		/// <summary>
		/// Holds the enum's zero value until set; ReadOverride uses Lookup when the attribute is
		/// absent.
		/// </summary>
		private MergeMode mergeMode;

		public MergeAction()
			: base(2, 1)
		{
		}

		public StringCollection Columns
		{
			get { return this.columns; }
			set { this.columns = value; }
		}

		public MatchingColumnCollection MatchingColumns
		{
			get { return matchingColumns; }
			set { this.matchingColumns = value; }
		}

		public MergeMode MergeMode
		{
			get { return this.mergeMode; }
			set { this.mergeMode = value; }
		}

		public override Table SecondTable
		{
			get { return this.secondTable; }
			// Keeps SecondInput in step with the table. A non-null table supplies its Output and
			// copies its Name into the stored name. Null clears SecondInput but keeps the stored
			// name, so SecondTableName then falls back to it.
			set
			{
				this.secondTable = value;
				if (this.secondTable != null) {
					this.SecondInput = this.secondTable.Output;
					this.SecondTableName = this.secondTable.Name;
				} else {
					this.SecondInput = null;
				}
			}
		}

		public override string SecondTableName
		{
			// The attached table's current name wins over the stored one, so a rename of an
			// attached table shows up even if the field was not updated.
			get
			{
				if (this.secondTable != null) {
					return this.secondTable.Name;
				} else {
					return this.secondTableName;
				}
			}
			set { this.secondTableName = value; }
		}

		public override void HandleSecondTableRename(Table table, string newName)
		{
			// A rename is only recorded when the renamed table is this action's second table;
			// renames of other tables are ignored.
			if (table == this.SecondTable) {
				this.SecondTableName = newName;
			}
		}

		public override void InitializeProperties(Table table)
		{
			base.InitializeProperties(table);
			// Pairs are only rebuilt when a second table is attached. With none, the existing
			// pairs are kept; with one, the rebuild replaces any pairs set before.
			if (this.SecondTable != null) {
				this.MatchingColumns = MorphUtil.InitializeMatchingColumns(this.FirstInput, this.SecondTable.Output);
			}
		}

		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			// Each listed name must be non-empty; the list as a whole is then checked for
			// duplicate names.
			foreach (string columnName in this.Columns) {
                ValidationUtil.ValidateRequiredStringProperty(res, columnName, Strings.MergeAction_ValidateProperties_COLUMN_LIST_CONTAINS_EMPTY_NAME, false);
			}
			ValidationUtil.ValidateDuplicateNames(res, this.Columns, Strings.MergeAction_ValidateProperties_COLUMN_LIST_CONTAINS_DUPLICATED_COLUMN_NAMES, false);

			// Checks the pairs against both inputs; the message passed covers the case where no
			// set of columns identifies second-table rows uniquely.
			matchingColumns.ValidateProperties(res, this.FirstInput, this.SecondInput, Strings.MergeAction_MatchingColumns_CANT_FIND_A_MINIMAL_SET_OF_COLUMNS_THAT_UNIQUELY_IDENTIFIES_ROWS_IN_THE_SECOND_TABLE);
		}

		public override string Description
		{
			get
			{
				// Returns null while properties are invalid. With no columns chosen the text is
				// built from the display name; otherwise it lists the columns and the second
				// table's name.
				if (this.ArePropertiesValid) {
					if (CollectionUtil.IsListNullOrEmpty(this.Columns)) {
						return this.DisplayName + Strings.MergeAction_Description_;
					} else {
						return Strings.Merge + ContractsUtil.ColumnNames(this.Columns) + " " + Strings.from + " " + ContractsUtil.TableName(this.SecondTableName);
					}
				} else {
					return null;
				}
			}
		}

		public override void CollectColumnNames()
		{
			// Both sides of every matching pair are collected, along with the chosen columns.
			this.CollectColumnNames(this.MatchingColumns.Select(nm => nm.Name1));
			this.CollectColumnNames(this.MatchingColumns.Select(nm => nm.Name2));
			this.CollectColumnNames(this.Columns);
		}

		public override void ReadOverride(XElement data)
		{
			this.Columns.Read(data.Element(Strings.COL));
			this.MatchingColumns.Read(data.Element(Strings.MATCH_COLUMNS));
			// A missing mode attribute falls back to Lookup.
			this.MergeMode = XmlUtil.GetXAttributeEnumValue<MergeMode>(data, Strings.MODE, MergeMode.Lookup);
		}

		public override XElement Save(string name)
		{
			XElement e = base.Save(name);
			e.Add(this.Columns.Save(Strings.COL));
			e.Add(this.MatchingColumns.Save(Strings.MATCH_COLUMNS));
			e.Add(XmlUtil.CreateAttribute(Strings.MODE, this.MergeMode));
			return e;
		}

		public override ActionBase Clone()
		{
			// The collections are cloned so the copy does not share lists with this action.
			var res = this.Clone<MergeAction>();
			res.Columns = this.Columns.Clone();
			res.MatchingColumns = this.MatchingColumns.Clone();
			res.MergeMode = this.MergeMode;
			return res;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices, Morph.CSContracts.DataConnectors.DataConnectorCollection sharedDataConnectors)
		{
            step.Description.AddText(Strings.MergeAction_GenerateDocumentation_Merge, null);
			step.Description.AddTableName(this.SecondTableName);
			step.Description.AddText(Strings.MergeAction_GenerateDocumentation_using_columns, null);
			// A two-column documentation table: a header row, then one row per matching pair with
			// the current table's column on the left.
			var t = new Morph.CSContracts.Documentation.Table(2);
            t.AddRow(Strings.MergeAction_GenerateDocumentation_Current_table, Strings.MergeAction_GenerateDocumentation_1_st_table_ + this.SecondTableName);
			foreach (var nm in this.MatchingColumns) {
				t.AddRow(ContractsUtil.ColumnName(nm.Name1), ContractsUtil.ColumnName(nm.Name2));
			}
			step.Items.Add(t);
			var p = step.AddParagraph(Strings.MergeAction_GenerateDocumentation_This_operation_was_performed_using_the__);
			p.AddTableName(this.SecondTableName);
			// Lookup names the second table twice around its text. Each join mode adds a single
			// sentence, and any other value gets a warning sentence.
			switch (this.MergeMode) {
				case Morph.CSContracts.MergeMode.Lookup:
					p.AddText(Strings.MergeAction_GenerateDocumentation_a__s1_s_table_to_obtain_values_in_new_columns, null);
					p.AddTableName(this.SecondTableName);
					p.AddText(Strings.MergeAction_GenerateDocumentation__s2_s_table, null);
					break;
				case Morph.CSContracts.MergeMode.LeftJoin:
					p.AddText(Strings.MergeAction_GenerateDocumentation_a_left_join_Rows_from_1_st_table_are_kept_no_matter_if_they_find_matche, null);
					break;
				case Morph.CSContracts.MergeMode.FullJoin:
					p.AddText(Strings.MergeAction_GenerateDocumentation_a_full_join_All_rows_from_both_tables_are_kept_no_matter_if_they_find_m, null);
					break;
				case Morph.CSContracts.MergeMode.InnerJoin:
                    p.AddText(Strings.MergeAction_GenerateDocumentation_an_inner_join_Only_rows_from_1_st_tables_that_find_a_match_in_2_nd_tab + Strings.MergeAction_GenerateDocumentation__sd_tables, null);
					break;
				default:
                    p.AddText(Strings.MergeAction_GenerateDocumentation_an_unknown_mode_that_may_cause_problems_in_data_production, null);
					break;
			}
			// The list of obtained columns is only written when at least one column is chosen.
			if (this.Columns.Any()) {
                var pDef = step.AddParagraph(Strings.MergeAction_GenerateDocumentation_Columns_obtained_from_);
				pDef.AddTableName(this.SecondTableName);
                pDef.AddText(Strings.MergeAction_GenerateDocumentation__were, null);
				step.Items.Add(new List(ListType.Unordered, this.Columns.ToColumnNames()));
			}
		}
	}
}
