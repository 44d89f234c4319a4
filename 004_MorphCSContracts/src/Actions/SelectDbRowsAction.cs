/*
 * Holds the settings of an import step with one input and one output. The step reads rows of a
 * database table whose key fields match the input table. It combines a data connector reference, a
 * table name that may use parameters, pairs of matching key columns, and the list of database
 * columns to read. Validation, XML reading and saving, and cloning each work through these four
 * parts in the same order, handing each part to its own type.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
	[DisplayName("Select matching database rows")]
	[HelpTopic("selectdbrowsbykeys")]
	[MiniHelp("Select rows in a database table where key fields match TordaNix table.")]
	[ActionCategory("Import", "Database")]
	[ActionCapability(ActionCapability.ImportData)]
	[SystemAttribute(SystemAttributeMode.Exclude, KnownSystem.AnyODBC, KnownSystem.ApacheHive)]
	[LogicOwner(CodeOwners.Caltavel_Wellazo)]
	public class SelectDbRowsAction : ActionBase, IActionWithDataConnector<DbDataConnectorBase>
	{
		/// <summary>
		/// Starts as a new definition. SetDataConnectorReference points it at a named connector,
		/// which may be shared.
		/// </summary>
		private DataConnectorDefinition dataConnectorDefinition = new DataConnectorDefinition();
		private TypifiedText tableName = new TypifiedText();
		private MatchingColumnCollection matchingColumns = new MatchingColumnCollection();
		private StringCollection dbColumnNames = new StringCollection();

		public SelectDbRowsAction()
			: base(1, 1)
		{
		}

		public DataConnectorDefinition DataConnectorDefinition
		{
			get { return dataConnectorDefinition; }
			set { dataConnectorDefinition = value; }
		}

		public void SetDataConnectorReference(string name, bool isShared)
		{
			DataConnectorDefinition.SetReference(name, isShared);
		}

		public DependencyKind DependencyKind => DependencyKind.Inbound;

		public TypifiedText TableName
		{
			get { return tableName; }
			set { tableName = value; }
		}

		public MatchingColumnCollection MatchingColumns
		{
			get { return matchingColumns; }
			set { matchingColumns = value; }
		}

		public StringCollection DbColumnNames
		{
			get { return dbColumnNames; }
			set { dbColumnNames = value; }
		}

		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			DataConnectorDefinition.ValidateProperties(res, this.Module.Parameters, "database connection");
			TableName.ValidateProperties(res, "database table name", true, this.Module.Parameters);
			// Key pairs are validated against the first input. An empty list of database columns
			// to read is reported as an error.
			MatchingColumns.ValidateProperties(res, this.FirstInput, null, "batch size");
			if (!DbColumnNames.Any())
				res.Add(ErrorMessages.NoDbColumns);
		}

		public override string Description
		{
			get
			{
				// Null while the properties are invalid. Otherwise it names the table in double
				// quotes, followed by the connector's description.
				if (this.ArePropertiesValid)
					return "Select rows in " + TableName.Value.InDoubleQuotes() +
						" database table " + DataConnectorDefinition.Description +
						" where key fields match TordaNix table";
				else
					return null;
			}
		}

		public override void CollectParameterNames()
		{
			DataConnectorDefinition.CollectParameterNames(RefParameterNames);
			TableName.CollectParameterNames(RefParameterNames);
		}

		public override void CollectColumnNames()
		{
			// Only Name1 of each pair refers to the input table, so only Name1 is collected as a
			// column reference.
			CollectColumnNames(this.MatchingColumns.Select(pair => pair.Name1));
		}

		public override void ReadOverride(XElement data)
		{
			// Reads each part from its own child element, using the same element names Save
			// writes.
			DataConnectorDefinition.Read(data.Element("DataConnectorDefinition"));
			TableName.Read(data.Element("TableName"));
			MatchingColumns.Read(data.Element("MatchingColumns"));
			DbColumnNames.Read(data.Element("DbColumnNames"));
		}

		public override XElement Save(string name)
		{
			XElement data = base.Save(name);
			data.Add(DataConnectorDefinition.Save("DataConnectorDefinition"));
			data.Add(TableName.Save("TableName"));
			data.Add(this.MatchingColumns.Save("MatchingColumns"));
			data.Add(this.DbColumnNames.Save("DbColumnNames"));
			return data;
		}

		public override ActionBase Clone()
		{
			SelectDbRowsAction newOne = Clone<SelectDbRowsAction>();
			// Every part is cloned, so the copy shares no connector definition or collection with
			// this step.
			newOne.DataConnectorDefinition = DataConnectorDefinition.Clone();
			newOne.TableName = TableName.Clone();
			newOne.MatchingColumns = MatchingColumns.Clone();
			newOne.DbColumnNames = DbColumnNames.Clone();
			return newOne;
		}

		public override void GenerateDocumentation(Step step, Appendices appendices, CSContracts.DataConnectors.DataConnectorCollection sharedDataConnectors)
		{
			// The connector documentation comes first, with the table-reading sentence and the
			// purpose text passed in. The key-pair table and the list of columns to read follow
			// it.
			DataConnectorDefinition.GenerateDocumentation<DbDataConnectorBase>(step.Description, this.Project, sharedDataConnectors, this.Module.Parameters,
				"Reads values from a database table " + TableName.ToString("database table name", "text") + ".",
				"for reading");

			// Two-column table: a header row first, then one row per key pair with Name2 (the
			// database column) on the left and Name1 (the input column) on the right.
			Documentation.Table table = new Documentation.Table(2);
			table.AddRow("Database", "TordaNix");
			foreach (NamePair pair in this.MatchingColumns)
				table.AddRow(new Paragraph(pair.Name2), new Paragraph(pair.Name1));

			step.Items.Add(table);
			
			step.AddParagraph("This operation reads values of the following database table columns to TordaNix:");
			step.Items.Add(new List(ListType.Unordered, this.DbColumnNames.ToColumnNames()));
		}
	}
}
