/*
 * Configures a step that reads one value from a column of a second table and appends it to the
 * main input as a new column. The value comes either from the table's last row or from a row
 * number that may refer to a parameter. The second table is kept as a Table plus a stored name;
 * ReadOverride fills the name from XML and ReadReferences resolves it, which also sets
 * SecondInput. UseLastRow decides whether RowNumber is validated, saved, read and described.
 */
using Morph.FSContracts;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Morph.CSContracts.Entities.Parameters;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Entities.Transformations
{
	[MiniHelp("Peek a value from another table (e.g. total) and append it as a new column.")]
	[DisplayName("Peek")]
	[HelpTopic("peek")]
	[Tags(@"Basic")]
	public class PeekTransformation : TransformationBase
	{
		string columnName;

		public string ColumnName2
		{
			get { return columnName; }
			set { columnName = value; }
		}

		string tablename;

		Table table2;

		public Table Table2
		{
			get { return table2; }
			set
			{
				// The name is copied through the TableName2 property when a table is attached.
				// Clearing the table drops SecondInput but keeps the stored name.
				table2 = value;
				if (table2 != null)
				{
					this.SecondInput = table2.Output;
					this.TableName2 = table2.Name;
				}
				else
					this.SecondInput = null;
			}
		}

		public string TableName2
		{
			get
			{
				// An attached table's live name wins; the stored name is used only while no table
				// is attached.
				if (table2 != null)
					return table2.Name;
				else return tablename;
			}
			set { tablename = value; }
		}

		public override Table SecondTable
		{
			get
			{
				return Table2;
			}
			set
			{
				Table2 = value;
			}
		}

		public override string SecondTableName
		{
			get
			{
				return TableName2;
			}
			set
			{
				TableName2 = value;
			}
		}

		bool useLastRow;

		public bool UseLastRow
		{
			get { return useLastRow; }
			set { useLastRow = value; }
		}

		TypifiedNumber rowNumber;

		public TypifiedNumber RowNumber
		{
			get { return rowNumber; }
			set { rowNumber = value; }
		}

		/// <summary>
		/// Only a rename of the referenced table, compared by reference, updates the stored name.
		/// </summary>
		public override void HandleSecondTableRename(Table table, string newName)
		{
			if (table == this.SecondTable)
				this.TableName2 = newName;
		}

		/// <summary>
		/// Row 1 is the default, which Description and GenerateDocumentation render as the first
		/// row.
		/// </summary>
		public PeekTransformation()
			: base(2, 1)
		{
			ColumnName2 = string.Empty;
			tablename = string.Empty;
			RowNumber = new TypifiedNumber(1);
		}

		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			ValidationUtil.ValidateRequiredStringProperty(res, ColumnName2, "column to peek", false);
			if (IsSecondInputCalculated)
				ValidationUtil.ValidateColumnExistence(res, Table2.Output.Dataset, ColumnName2, Table2.Name);

			// RowNumber is validated only when used, against project parameters with 1 as the
			// lower bound, since rows are numbered from 1.
			if (!UseLastRow)
				RowNumber.ValidateProperties(res, "row number", true, proj.Parameters, 1);
		}

		public override String Description
		{
			get
			{				
				if (!ArePropertiesValid)
					return null;
				string top = "New column with value of ";
				if (UseLastRow)
					top += "last row ";
				else
					if (RowNumber.Type == TypifiedNumberType.Integer && RowNumber.IntNumberValue == 1)
						top += "first row";
					else
						top += "row # " + RowNumber.ToString();
				top += " in column " + ContractsUtil.ColumnName(ColumnName2) + " of table " + ContractsUtil.TableName(TableName2);
				return top;
			}
		}

		public override void CollectParameterNames()
		{
			RowNumber.CollectParameterNames(RefParameterNames);
		}

		public override void CollectColumnNames()
		{
			this.CollectColumnNames(ColumnName2);
		}

		public override void ReadOverride(XElement data)
		{
			ColumnName2 = XmlUtil.GetXAttributeValue(data, "column_name_2", true);
			TableName2 = XmlUtil.GetXAttributeValue(data, "table_name_2", true);
			UseLastRow = XmlUtil.GetXAttributeBoolValue(data, "use_last_row", false);
			// When the last row is used, no row_number element is read, so RowNumber keeps the
			// constructor's 1.
			if (!UseLastRow)
				this.RowNumber.Read(data.Element("row_number"));
		}

		public override void ReadReferences(XElement data, Project proj)
		{
			// Resolves the name read in ReadOverride; going through Table2 also sets SecondInput.
			this.Table2 = proj.ModelObjects.FindTableByKey(TableName2);
		}

		public override XElement Save(string name)
		{
			XElement elem = base.Save(name);
			XmlUtil.AddStringAttributeIfNotEmpty(elem, "column_name_2", ColumnName2);
			XmlUtil.AddStringAttributeIfNotEmpty(elem, "table_name_2", TableName2);
			elem.Add(new XAttribute("use_last_row", UseLastRow));
			// Mirrors ReadOverride: row_number is present only when a specific row is used.
			if (!UseLastRow)
				elem.Add(RowNumber.Save("row_number"));
			return elem;
		}

		public override TransformationBase Clone()
		{
			// Table2 is assigned after TableName2, so an attached table's name overrides the
			// copied one. RowNumber goes through its own Clone().
			return new PeekTransformation()
			{
				ColumnName2 = this.ColumnName2,
				TableName2 = this.TableName2,
				Table2 = this.Table2,
				UseLastRow = this.UseLastRow,
				RowNumber = this.RowNumber.Clone()
			};
		}

		public override void GenerateDocumentation(Step step)
		{
			// Uses the same row wording as Description, with the column and table added as
			// separate styled items.
			var sb = "This step appends to Data a column with the value of ";
			if (UseLastRow)
				sb += "the last row ";
			else
				if (RowNumber.Type == TypifiedNumberType.Integer && RowNumber.IntNumberValue == 1)
					sb += "the first row";
				else
					sb += "row # " + RowNumber.ToString();
			sb += " in column ";
			step.Description.AddText(sb);
			step.Description.AddColumnName(ColumnName2);
			step.Description.AddText(" of table ");
			step.Description.AddTableName(TableName2);
			step.Description.AddText(".");
		}
	}
}
