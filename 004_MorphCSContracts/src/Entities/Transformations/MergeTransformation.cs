/*
 * Configures a step that pairs rows of the main input with rows of a second table through matching
 * column pairs and brings selected columns across, in lookup, left-join or full-join mode. The
 * second table is held both as a Table reference and as a name. ReadOverride stores the name from
 * the table_name attribute, then ReadReferences resolves it, which also sets SecondInput.
 * InitializeProperties can seed the column pairs from the two outputs. Validation checks names and
 * duplicates, and once datasets are calculated it checks that each column exists on the correct
 * side.
 */
using Morph.FSContracts;
using System.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Documentation;
using System;
using Morph.CSContracts.Entities;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Morph.CSContracts.Entities.Transformations
{
	[DisplayName("Merge another table")]
	[HelpTopic("merge")]
	[MiniHelp("Merge columns from another table where certain columns match, using lookup or join mode.")]
	[Tags(@"Basic")]
	public class MergeTransformation : TransformationBase
	{
		Table secondTable;

		public override Table SecondTable
		{
			get
			{
				return secondTable;
			}
			set
			{
				// Attaching a table points SecondInput at its output and copies its name. Setting
				// null drops SecondInput but keeps the stored name.
				secondTable = value;

				if (secondTable != null)
				{
					this.SecondInput = secondTable.Output;
					secondTableName = secondTable.Name;
				}
				else
					this.SecondInput = null;
			}
		}

		string secondTableName;

		public override string SecondTableName
		{
			get
			{
				// An attached table's live name takes precedence, so renames show without touching
				// secondTableName.
				if (secondTable != null)
					return secondTable.Name;
				else return secondTableName;
			}
			set
			{
				secondTableName = value;
			}
		}

		/// <summary>
		/// Second-table columns to bring into the result. The list may be empty, in which case
		/// Description falls back to the display name.
		/// </summary>
		StringCollection columns;

		public StringCollection Columns
		{
			get { return columns; }
			set { columns = value; }
		}

		/// <summary>
		/// Pairs of Name1 from the first input and Name2 from the second table; validation requires
		/// at least one pair.
		/// </summary>
		NamePairCollection matchingColumns;

		public NamePairCollection MatchingColumns
		{
			get { return matchingColumns; }
			set { matchingColumns = value; }
		}



		MergeMode mergemode;

		public MergeMode MergeMode
		{
			get { return mergemode; }
			set { mergemode = value; }
		}


		/// <summary>
		/// Reference comparison: only the table this step uses triggers a name update.
		/// </summary>
		public override void HandleSecondTableRename(Table table, string newName)
		{
			if (table == this.SecondTable)
				this.SecondTableName = newName;
		}

		/// <summary>
		/// Pairs are seeded from the two outputs only when a second table is already attached;
		/// otherwise the current pairs are left as they are.
		/// </summary>
		public override void InitializeProperties(Project proj, Table table)
		{
			base.InitializeProperties(proj, table);
			if (this.SecondTable != null)
			{
				this.MatchingColumns = MorphUtil.InitializeMatchingColumns(FirstInput, SecondTable.Output);
			}
		}

		/// <summary>
		/// Collections start empty, so validation, Save and CollectColumnNames can iterate them on
		/// a new instance.
		/// </summary>
		public MergeTransformation()
			: base(2, 1)
		{
			secondTableName = String.Empty;
			columns = new StringCollection();
			matchingColumns = new NamePairCollection();
		}

		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			foreach (var s in columns)
				ValidationUtil.ValidateRequiredStringProperty(res, s, "column to merge", false);

			ValidationUtil.ValidateDuplicateNames(res, columns, "Duplicate column names in list of columns to merge", false);

			// Without at least one pair, rows cannot be matched, so this is an error even if the
			// columns list is valid.
			if (Util.IsListNullOrEmpty(matchingColumns))
				res.Add("Empty column matching");

			foreach (var cm in matchingColumns)
			{
				ValidationUtil.ValidateRequiredStringProperty(res, cm.Name1, "column in first table in column matching", false);
				ValidationUtil.ValidateRequiredStringProperty(res, cm.Name2, "column in second table in column matching", false);
			}
			ValidationUtil.ValidateDuplicateNames(res, matchingColumns.Names1, "Duplicate column names in first table in column matching", false);
			ValidationUtil.ValidateDuplicateNames(res, matchingColumns.Names2, "Duplicate column names in second table in column matching", false);

			// Names1 belong to the first input and are checked there. The merged Columns and
			// Names2 are checked against the second input, and only once each dataset is
			// calculated.
			if (IsFirstInputCalculated)
				ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, matchingColumns.Names1);

			if (IsSecondInputCalculated)
			{
				ValidationUtil.ValidateColumnsExistence(res, SecondInput.Dataset, Columns);
				ValidationUtil.ValidateColumnsExistence(res, SecondInput.Dataset, matchingColumns.Names2);
			}
		}

		public override string Description
		{
			get
			{
				if (!ArePropertiesValid)
					return null;
				// With columns chosen, the text lists them and the source table; an empty list
				// yields the display name followed by a space.
				if (Columns.Any())
					return "Merge columns " + ContractsUtil.ColumnNames(Columns) + " from table " + ContractsUtil.TableName(SecondTableName);
				else return DisplayName + " ";
			}
		}
		/// <summary>
		/// Registers the names from both sides of every pair, plus the merged columns.
		/// </summary>
		public override void CollectColumnNames()
		{
			this.CollectColumnNames(matchingColumns.Select((p) => p.Name1));
			this.CollectColumnNames(matchingColumns.Select((p) => p.Name2));
			this.CollectColumnNames(Columns);
		}

		public override void ReadOverride(XElement data)
		{
			Columns.Read(data.Element("columns"));
			MatchingColumns.Read(data.Element("column_matching"));
			// A missing merge_mode attribute reads as Lookup. The table name is only stored here;
			// ReadReferences resolves it later.
			MergeMode = XmlUtil.GetXAttributeEnumValue<MergeMode>(data, "merge_mode", MergeMode.Lookup);				
			SecondTableName = XmlUtil.GetXAttributeValue(data, "table_name", true);
		}

		public override void ReadReferences(XElement data, Project proj)
		{
			this.SecondTable = proj.ModelObjects.FindTableByKey(SecondTableName);
		}

		public override XElement Save(string name)
		{
			XElement elem = base.Save(name);
			// table_name is written only when non-empty, while merge_mode is always written.
			XmlUtil.AddStringAttributeIfNotEmpty(elem, "table_name", SecondTableName);

			elem.Add(Columns.Save("columns"));
			elem.Add(MatchingColumns.Save("column_matching"));

			elem.Add(new XAttribute("merge_mode", MergeMode));
			return elem;
		}

		public override TransformationBase Clone()
		{
			// The copy shares the Table reference but calls Clone() on both collections instead of
			// assigning the same instances.
			return new MergeTransformation()
			{
				SecondTable = this.SecondTable,
				SecondTableName = this.SecondTableName,
				Columns = this.Columns.Clone(),
				MatchingColumns = this.MatchingColumns.Clone(),
				MergeMode = this.MergeMode
			};
		}

		public override void GenerateDocumentation(Step step)
		{
			step.Description.AddText("This step modifies records in the Data step, by matching a column (or a combination of columns) from Data, with a column from table ");
			step.Description.AddTableName(this.SecondTableName);
			step.Description.AddText(", and then using values from the second table into the first one.");
			// Two-column table: a header row naming each side, then one row per matching pair.
			var t1 = new Documentation.Table(2);
			t1.AddRow("In Data", "In Table " + SecondTableName);
			foreach (var pair in MatchingColumns)
			{
				t1.AddRow(pair.Name1, pair.Name2);
			}
			step.Items.Add(t1);

			var paragraph = step.AddParagraph("There are three possible working modes, described below:");
			paragraph.AddTableName(this.SecondTableName);

			// Each of the three modes adds its own sentence; any other value gets an invalid-mode
			// note.
			switch (MergeMode)
			{
				case MergeMode.Lookup:
					paragraph.AddText(" For each row in Data, it finds the row in ");
					paragraph.AddTableName(SecondTableName);
					paragraph.AddText(" that matches its pair of columns " +
						"and use the values of this row to update the matching row of Data. " +
						"If no matching row is found, then the output table will have empty values in the columns.");
					break;
				case MergeMode.LeftJoin:
					paragraph.AddText(" All the rows from Data are kept, all the columns are kept, and the ones that match the other relation are completed.");
					break;
				case MergeMode.FullJoin:
					paragraph.AddText(" Perform a full join between the two tables. All rows and all columns from both tables are kept.");
					break;
				default:
					paragraph.AddText(" Invalid merge mode.");
					break;
			}

			// The list of merged columns appears only when some are chosen.
			if (Columns.Any())
			{
				var paragraph2 = step.AddParagraph(" The following columns from ");
				paragraph2.AddTableName(SecondTableName);
				paragraph2.AddText(" will be merged :");

				step.Items.Add(new List(ListType.Unordered, Columns));
			}
		}
	}
}
