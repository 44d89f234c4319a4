/*
 * Defines an action, implementing IActionWithDataConnector, that selects rows from a named
 * database table where key fields match its single input. A DataConnectorDefinition and a
 * TypifiedText table name locate the data. MatchingColumns pairs local names (Name1) with database
 * names (Name2), and DbColumnNames lists the database fields to import. Each of the four settings
 * is validated, saved under its own child element and read back from that same element, and they
 * drive the generated documentation.
 */
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Transformations
{
	[Attributes.ActionCategory("Import", "Database")]
	[Attributes.MiniHelp("Select rows in a database table where key fields match TordaNix table.")]
	[Attributes.DisplayName("Select matching database rows")]
    [Attributes.HelpTopic("selectdbrows")]
    public class SelectDbRowsTransformation : ActionBase, IActionWithDataConnector
	{
		public SelectDbRowsTransformation() : base(1, 1)
		{ }

		#region Import data

		private DataConnectorDefinition _dbConnectionConfig = new DataConnectorDefinition();
		public DataConnectorDefinition DataConnectorDefinition
		{
			get { return _dbConnectionConfig; }
			set { _dbConnectionConfig = value; }
		}

		private TypifiedText _tableName = new TypifiedText();
		public TypifiedText TableName
		{
			get { return _tableName; }
			set { _tableName = value; }
		}

		/// <summary>
		/// Each pair holds a local column name in Name1 and its database counterpart in Name2.
		/// </summary>
		private NamePairCollection _keyColumns = new NamePairCollection();
		public NamePairCollection MatchingColumns
		{
			get { return _keyColumns; }
			set { _keyColumns = value; }
		}

		private StringCollection _dbColumnNames = new StringCollection();
		public StringCollection DbColumnNames
		{
			get { return _dbColumnNames; }
			set { _dbColumnNames = value; }
		}

		#endregion Import data

        /// <summary>
        /// Four independent checks: connector settings, a required table name (resolved against
        /// project parameters), at least one matching pair and at least one import field. A null or
        /// empty MatchingColumns gives the same error.
        /// </summary>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
            DataConnectorDefinition.ValidateProperties(res, proj.Parameters, TextConstants.DbDataConnectionProperty);
			TableName.ValidateProperties(res, "Table name", true, proj.Parameters);
			if (CollectionUtil.IsListNullOrEmpty(MatchingColumns))
				res.Add("Matching fields are required.");
            if (!DbColumnNames.Any())
				res.Add("Export database fields required.");
		}

		public override string Description
		{
			get 
			{
				if (ArePropertiesValid)
				{
					return "Select rows in the table '" + StringUtil.InDoubleQuotes(TableName.Value) +
						"' from database '"+DataConnectorDefinition.Description+"' where key fields match.";
				}
				return null; 
			}
		}

		/// <summary>
		/// Both the connector and a parameter-typed table name can refer to project parameters, so
		/// both report into RefParameterNames.
		/// </summary>
		public override void CollectParameterNames()
		{
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);
			TableName.CollectParameterNames(RefParameterNames);
		}

		public override void CollectColumnNames()
		{
			// Only Name1 of each pair is reported as a column name; the documentation table heads
			// Name1 as the local column and Name2 as the database column.
			CollectColumnNames(MatchingColumns.Select(nm => nm.Name1));
		}

		public override void ReadOverride(XElement data)
		{
			// The connector is stored under "DbConnectionConfig", not its property name; Save uses
			// the same element names, so the two lists must stay in step.
			DataConnectorDefinition.Read(data.Element("DbConnectionConfig"));
			TableName.Read(data.Element("TableName"));
			MatchingColumns.Read(data.Element("MatchingColumns"));
			DbColumnNames.Read(data.Element("DbColumnNames"));
		}

		public override XElement Save(string name)
		{
			var result = base.Save(name);
			result.Add(DataConnectorDefinition.Save("DbConnectionConfig"));
			result.Add(TableName.Save("TableName"));
			result.Add(MatchingColumns.Save("MatchingColumns"));
			result.Add(DbColumnNames.Save("DbColumnNames"));
			return result;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices)
		{
            DataConnectorDefinition.GenerateDocumentation<DbDataConnectorBase>(step.Description, this.Project, 
                string.Format(TextConstants.DbDataConnectionProperty+ " table {0}",
                TableName.ToString("table")), "and select rows where key fields match.");
			// A two-column table whose first row is the header, followed by one row per matching
			// pair in collection order.
			var keyTable = new Documentation.Table(2);
			keyTable.AddRow("TordaNix column name","Database table column name");
			foreach(var field in MatchingColumns)
				keyTable.AddRow(new Paragraph(field.Name1), new Paragraph(field.Name2));
			step.Items.Add(keyTable);
			step.AddParagraph("Columns to import from the database:");
			step.Items.Add(new List(ListType.Unordered, DbColumnNames));
		}
	}
}
