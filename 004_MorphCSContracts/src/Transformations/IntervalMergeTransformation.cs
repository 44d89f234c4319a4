namespace Morph.CSContracts.Transformations {

	using System;
	using System.Linq;
	using System.Xml.Linq;
	using System.Collections.Generic;
	using Errors;
	using FSContracts;
	using Util;
	using Attributes;
	using Documentation;
	using Table = Morph.CSContracts.Table;

	/// <summary>Merge two tables based on whether values in one table are within boundaries defined by two columns in another table.</summary>
	/// <seealso cref="ActionBase" />
	[DisplayName("Interval merge")][HelpTopic("intervalmerge")][MiniHelp("Merge two tables based on whether values in one table are within boundaries defined by two columns in another table.")][ActionCategory("Transform", new String[]{"Advanced"})]
	public class IntervalMergeTransformation : ActionBase {

		private string secondTableName = string.Empty;
		private Table secondTable;
		private string matchColumnName = string.Empty;
		private string lowerBoundaryColumnName = string.Empty;
		private string upperBoundaryColumnName = string.Empty;
		private bool addDirectMatchingConditions;
		private NamePairCollection matchingColumns = new NamePairCollection();
		private StringCollection columns = new StringCollection();

		/// <summary>Initializes a new instance of the <see cref="IntervalMergeTransformation"/> class.</summary>
		public IntervalMergeTransformation() : base(2, 1) { }

		/// <summary>Gets or sets the name of the column matched against boundary columns.</summary>
		/// <value>The name of the match column.</value>
		public string MatchColumnName {
			get { return matchColumnName; }
			set { matchColumnName = value; }
		}

		/// <summary>Gets or sets the name of the lower boundary column.</summary>
		/// <value>The name of the lower boundary column.</value>
		public string LowerBoundaryColumnName {
			get { return lowerBoundaryColumnName; }
			set { lowerBoundaryColumnName = value; }
		}

		/// <summary>Gets or sets the name of the upper boundary column.</summary>
		/// <value>The name of the upper boundary column.</value>
		public string UpperBoundaryColumnName {
			get { return upperBoundaryColumnName; }
			set { upperBoundaryColumnName = value; }
		}

		/// <summary>Gets or sets a value indicating whether to add direct matching conditions (equi-join).</summary>
		/// <value><c>true</c> if to add direct matching conditions; otherwise, <c>false</c>.</value>
		public bool AddDirectMatchingConditions {
			get { return addDirectMatchingConditions; }
			set { addDirectMatchingConditions = value; }
		}

		/// <summary>Gets or sets the columns to compare directly.</summary>
		/// <value>The name pairs collection of columns to compare directly.</value>
		public NamePairCollection MatchingColumns {
			get { return matchingColumns; }
			set { matchingColumns = value; }
		}

		/// <summary>Gets or sets the list of column names from second table to include in output table.</summary>
		/// <value>The columns.</value>
		public StringCollection Columns {
			get { return columns; }
			set { columns = value; }
		}

		/// <summary>Gets or sets the second table.</summary>
		/// <value>The second table.</value>
		public override Table SecondTable {
			get { return secondTable; }
			set {
				secondTable = value;
				if (secondTable != null) {
					// Keeps the second input pointed at the chosen table's output, so validation
					// and column checks see that table's data.
					this.SecondInput = secondTable.Output;
					// Records the name as well, so it is still known if the table reference is
					// later cleared and the getter falls back to the stored string.
					this.SecondTableName = secondTable.Name;
				} else {
					// The stored name is left as it was, so a step whose second table is removed
					// still reports and saves the last known name.
					this.SecondInput = null;
				}
			}
		}

		/// <summary>Gets or sets the second table name.</summary>
		/// <value>The name of the second table.</value>
		public override string SecondTableName {
			// A live table reference wins over the stored string, so a renamed table shows its
			// current name without the field being updated.
			get { return secondTable != null ? secondTable.Name : secondTableName; }
			set { secondTableName = value; }
		}

		/// <summary>Handles the second table rename.</summary>
		/// <param name="table">The table.</param>
		/// <param name="newName">The new name.</param>
		public override void HandleSecondTableRename(Table table, string newName) {
			// Only a rename of the table this step refers to is taken; renames of other tables
			// leave the stored name untouched.
			if (table == SecondTable) SecondTableName = newName;
		}

		/// <summary>Initializes the properties of the transformation.</summary>
		/// <param name="proj">The project.</param>
		/// <param name="table">The table on which the transformation is created.</param>
		public override void InitializeProperties(Project proj, Table table) {
			base.InitializeProperties(proj, table);
			if (SecondTable != null) {
				// Matching pairs are rebuilt from the two inputs only when a second table is
				// already set; otherwise any existing pairs stay as they are.
				MatchingColumns = MorphUtil.InitializeMatchingColumns(FirstInput, SecondTable.Output);
			}
		}

		/// <summary>Validates the properties of this transformation.</summary>
		/// <param name="proj">The project.</param>
		/// <param name="res">The result of validation. This is an output parameter.</param>
		protected override void ValidatePropertiesOverride(Project proj, Errors.ErrorCollection res) {
			ValidationUtil.ValidateRequiredStringProperty(res, this.MatchColumnName, Resources.Labels.MatchColumnName);
			ValidationUtil.ValidateRequiredStringProperty(res, this.LowerBoundaryColumnName, Resources.Labels.LowerBoundaryColumnName);
			ValidationUtil.ValidateRequiredStringProperty(res, this.UpperBoundaryColumnName, Resources.Labels.UpperBoundaryColumnName);
			// Two empty names also count as equal here, so an unset pair of boundaries reports
			// this error on top of the required-field errors.
			if (LowerBoundaryColumnName == UpperBoundaryColumnName) {
				res.AddError(new Error(Resources.Messages.BoundaryColumnNamesShouldntBeTheSame));
			}
			if (CollectionUtil.IsListNullOrEmpty(Columns))
				res.Add(Resources.Messages.NoColumnsToBringFromSecondTable);
			foreach (var column in this.Columns)
				ValidationUtil.ValidateRequiredStringProperty(res, column, Resources.Labels.Column);
			ValidationUtil.ValidateDuplicateNames(res, this.Columns, Resources.Messages.DuplicateColumnNamesFromSecondTable);
			#region Matching columns
			// Pairs are only checked when direct matching is on, so a stale list left behind while
			// it is off never blocks validation.
			if (this.AddDirectMatchingConditions) {
				if (CollectionUtil.IsListNullOrEmpty(this.MatchingColumns)) {
					res.Add(Resources.Messages.ListOfMatchingColumnsIsEmpty);
				}
				foreach (var item in this.MatchingColumns) {
					ValidationUtil.ValidateRequiredStringProperty(res, item.Name1, Resources.Labels.FirstTableColumn);
					ValidationUtil.ValidateRequiredStringProperty(res, item.Name2, Resources.Labels.SecondTableColumn);
				}
				ValidationUtil.ValidateDuplicateNames(res, MatchingColumns.Names1, Resources.Messages.DuplicateNamesFoundInFirstTableMatchingColumns);
				ValidationUtil.ValidateDuplicateNames(res, MatchingColumns.Names2, Resources.Messages.DuplicateNamesFoundInSecondMetaDatasetMatchingColumns);
			}
			#endregion
			// Column existence is checked only once the input's columns are known; before that
			// only the name rules above apply.
			if (IsFirstInputCalculated) {
				ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, this.MatchColumnName);
				if (AddDirectMatchingConditions) {
					ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, MatchingColumns.Names1);
				}
			}
			if (IsSecondInputCalculated) {
				ValidationUtil.ValidateColumnExistence(res, SecondInput.Dataset, LowerBoundaryColumnName);
				ValidationUtil.ValidateColumnExistence(res, SecondInput.Dataset, UpperBoundaryColumnName);
				ValidationUtil.ValidateColumnsExistence(res, SecondInput.Dataset, Columns);
				if (AddDirectMatchingConditions) {
					ValidationUtil.ValidateColumnsExistence(res, SecondInput.Dataset, MatchingColumns.Names2);
				}
			}
		}

		/// <summary>Gets the human-readable description of this transformation.</summary>
		/// <value>The description.</value>
		public override string Description {
			get {
				if (ArePropertiesValid) {
					// With no columns to bring over, the description falls back to the display
					// name plus a note instead of listing columns.
					return Columns.Any()
						   ? Resources.Labels.Add +
							 ContractsUtil.ColumnNames(Columns) +
							 Resources.Labels.FromTable +
							 ContractsUtil.TableName(SecondTableName) +
							 Resources.Labels.MatchingByColumn +
							 ContractsUtil.ColumnName(MatchColumnName) +
							 Resources.Labels.InRange
						   : DisplayName + Resources.Labels.WithoutLines;
				}
				// Null signals that no description can be given while the settings are invalid.
				return null;
			}
		}

		/// <summary>Collects column names being explicitly accessed by this transformation.</summary>
		public override void CollectColumnNames() {
			// All three interval columns are reported even if empty, since they are gathered
			// before any validation.
			CollectColumnNames(new[] { MatchColumnName, LowerBoundaryColumnName, UpperBoundaryColumnName });
			if (AddDirectMatchingConditions) {
				// Pair names are reported only while direct matching is on, matching what is
				// validated and saved.
				CollectColumnNames(matchingColumns.Select(p => p.Name1));
				CollectColumnNames(matchingColumns.Select(p => p.Name2));
			}
			CollectColumnNames(Columns);
		}

		/// <summary>Reads this instance from the specified XML element.</summary>
		/// <param name="data">The XML element to read the object from.</param>
		public override void ReadOverride(XElement data) {
			this.MatchColumnName = XmlUtil.GetXAttributeValue(data, "mcn", true, false);
			this.LowerBoundaryColumnName = XmlUtil.GetXAttributeValue(data, "lbcn", true, false);
			this.UpperBoundaryColumnName = XmlUtil.GetXAttributeValue(data, "ubcn", true, false);
			this.AddDirectMatchingConditions = XmlUtil.GetXAttributeBoolValue(data, "admc", false);
			// Pairs are read only when the flag is set, which mirrors Save writing the element
			// only in that case.
			if (AddDirectMatchingConditions) {
				this.MatchingColumns.Read(data.Element("mmccs"));
			}
			this.Columns.Read(data.Element("cs"));
		}

		/// <summary>Saves this object to an XML element.</summary>
		/// <param name="name">The name.</param>
		/// <returns>XML element representing this object.</returns>
		public override XElement Save(string name) {
			XElement result = base.Save(name);
			XmlUtil.AddStringAttributeIfNotEmpty(result, "mcn", MatchColumnName, false);
			XmlUtil.AddStringAttributeIfNotEmpty(result, "lbcn", LowerBoundaryColumnName, false);
			XmlUtil.AddStringAttributeIfNotEmpty(result, "ubcn", UpperBoundaryColumnName, false);
			// The flag is always written, even when false, so reading it back never has to rely on
			// the default.
			result.Add(new XAttribute("admc", AddDirectMatchingConditions));
			// Pairs are not saved while direct matching is off, so turning it off and saving
			// discards the list.
			if (AddDirectMatchingConditions) {
				result.Add(MatchingColumns.Save("mmccs"));
			}
			result.Add(Columns.Save("cs"));
			return result;
		}

		/// <summary>Generates a documentation step for this action.</summary>
		/// <param name="step">The step to which the action steps are to be documented.</param>
		/// <param name="appendices">The appendices used to hold additional information needed for documentation.</param>
		public override void GenerateDocumentation( Step step, Appendices appendices ) {
			step.Description.AddText(Resources.Labels.AddColumns);
			step.Description.AddTableName(this.SecondTableName, true);
			step.Items.Add(new List(ListType.Unordered, Columns));
			Paragraph p = step.AddParagraph(Resources.Labels.WhereValuesOfColumn);
			p.AddColumnName(this.MatchColumnName);
			p.AddText(Resources.Labels.ParagraphIsBetweenColumns);
			p.AddColumnName(this.LowerBoundaryColumnName);
			p.AddText(Resources.Labels.And);
			p.AddColumnName(this.UpperBoundaryColumnName);
			p.AddText(Resources.Labels.AndAddColumns);
			if (AddDirectMatchingConditions) {
				step.AddParagraph(Resources.Labels.ParagraphWhereValuesMatch);
				Documentation.Table t = new Documentation.Table(2);
				t.AddRow(Resources.Labels.FirstTable, Resources.Labels.SecondTableWithName + this.SecondTableName);
				foreach (NamePair cm in this.MatchingColumns) t.AddRow(cm.Name1, cm.Name2);
				step.Items.Add(t);
			}
			// The closing sentence repeats the second table name so the step reads as one
			// statement about where the added columns come from.
			p = step.AddParagraph(Resources.Labels.FromTable);
			p.AddTableName(this.SecondTableName, true);
			p.AddText(Resources.Labels.AsResult);
		}

	}
}
