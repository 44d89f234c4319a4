namespace Morph.CSContracts.Transformations
{
	using System.Linq;
	using System.Xml.Linq;

	using Morph.CSContracts.Attributes;
	using Morph.CSContracts.DataConnectors;
	using Morph.CSContracts.Documentation;
	using Morph.CSContracts.Errors;
	using Morph.CSContracts.Util;

	/// <summary>
	/// Implements an action that deletes rows form a database table based on their keys.
	/// </summary>
	/// <seealso cref="ActionBase" />
	[ActionCategory("Workflow", new string[] { "External" })]
	[HelpTopic("deletedbrowsbykeys")]
	[DisplayName("Delete matching database rows")]
	[MiniHelp("Delete rows in a database table where key fields match (or don't match) TordaNix table.")]
	public class DeleteDbRowsByKeysTransformation : ActionBase, Morph.CSContracts.Transformations.IActionWithDataConnector
	{
		private DataConnectorDefinition _DataConnectorDefinition = new DataConnectorDefinition();
		private TypifiedText _TableName = new TypifiedText();
		// By default matching rows are deleted; set this to delete the rows that have no match.
		private bool _DeleteNotMatching = false;
		private bool _DisableWhenNothingMatched = true;
		private NamePairCollection _MatchingColumns = new NamePairCollection();

		/// <summary>
		/// Initializes a new instance of the <see cref="DeleteDbRowsByKeysTransformation"/> class.
		/// </summary>
		public DeleteDbRowsByKeysTransformation() : base(1, 1)
		{
		}

		/// <summary>
		/// Implemented <c>IActionWithDataConnector</c>. A reference to associated <c>DataConnectorDefinition</c>. 
		/// </summary>
		public DataConnectorDefinition DataConnectorDefinition { get { return _DataConnectorDefinition; } set { _DataConnectorDefinition = value; } }

		/// <summary>
		/// Name of the target table.
		/// </summary>
		public TypifiedText TableName { get { return _TableName; } set { _TableName = value; } }

		/// <summary>
		/// Determines how to interpret column bindings: if <c>True</c> all rows that do NOT match the list will be deleted,
		/// otherwise if <c>False</c>, all rows that match the list.will be deleted.
		/// </summary>
		public bool DeleteNotMatching { get { return _DeleteNotMatching; } set { _DeleteNotMatching = value; } }

		/// <summary>
		/// Determines whether this action is disabled if there are no rows matching the key.
		/// </summary>
		public bool DisableWhenNothingMatched { get { return _DisableWhenNothingMatched; } set { _DisableWhenNothingMatched = value; } }

		/// <summary>
		/// List of corresponding column names.
		/// </summary>
		public NamePairCollection MatchingColumns { get { return _MatchingColumns; } set { _MatchingColumns = value; } }

		/// <summary>
		/// Validates the action properties and return a collection of errors.
		/// </summary>
		/// <param name="proj">The project.</param>
		/// <param name="res">Errors collection.</param>
		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			// Both the connector and the table name may refer to project parameters, so the
			// project's parameters are passed in.
			DataConnectorDefinition.ValidateProperties(res, proj.Parameters, "DataConnectorDefinition");
			TableName.ValidateProperties(res, "TableName", true, proj.Parameters);
			// Without a key pair the delete would have nothing to match on, so at least one pair
			// is required.
			if (MatchingColumns.IsListNullOrEmpty())
				res.Add("At least one column pair must be specified.");
		}

		/// <summary>
		/// Gets the textual description of the action.
		/// </summary>
		public override string Description
		{
			get
			{
				if (ArePropertiesValid)
				{
					string mode = "Delete rows in database table " + TableName.Value.InDoubleQuotes() +
						" at " + DataConnectorDefinition.Description + " where ";
					// Only the not-matching mode adds wording; in the default mode the text goes
					// straight to the key columns.
					if (DeleteNotMatching)
						mode += "no such row exists in the current table by using ";
					mode += "key columns: " + string.Join(", ", MatchingColumns.Select(x => x.Name1.InDoubleQuotes() + " = " + x.Name2.InDoubleQuotes()));
					return mode;
				}
				else
					return null;
			}
		}

		/// <summary>
		/// Indicates that the action makes change out of the model.
		/// </summary>
		public override bool CausesSideEffects { get { return true; } }

		/// <summary>
		/// Collects the names of parameters that are referenced in action properties.
		/// </summary>
		public override void CollectParameterNames()
		{
			DataConnectorDefinition.CollectParameterNames(RefParameterNames);
			TableName.CollectParameterNames(RefParameterNames);
		}

		/// <summary>
		/// Collects the names of columns that are referenced in action properties.
		/// </summary>
		public override void CollectColumnNames()
		{
			// Only Name1, the model-side column, is collected; Name2 names a database column.
			CollectColumnNames(MatchingColumns.Select(x => x.Name1));
		}

		/// <summary>
		/// Read the properties describing the action.
		/// </summary>
		/// <param name="data">An XML element containing the properties.</param>
		public override void ReadOverride(XElement data)
		{
			DataConnectorDefinition.Read(data.Element("DataConnectorDefinition"));
			TableName.Read(data.Element("TableName"));
			DeleteNotMatching = data.GetXAttributeBoolValue("DeleteNotMatching", false);
			MatchingColumns.Read(data.Element("MatchingColumns"));
			// Defaults to true when the attribute is absent, the same as the field initializer.
			DisableWhenNothingMatched = data.GetXAttributeBoolValue("DisableWhenNothingMatched", true);
		}

		/// <summary>
		/// Saves content of the action.
		/// </summary>
		/// <param name="name">Name of the top XML element.</param>
		/// <returns>An XML element containing the actions properties.</returns>
		public override XElement Save(string name)
		{
			XElement res = base.Save(name);
			res.Add(DataConnectorDefinition.Save("DataConnectorDefinition"));
			res.Add(TableName.Save("TableName"));
			res.Add(new XAttribute("DeleteNotMatching", DeleteNotMatching));
			res.Add(MatchingColumns.Save("MatchingColumns"));
			res.Add(new XAttribute("DisableWhenNothingMatched", DisableWhenNothingMatched));
			return res;
		}

		/// <summary>
		/// Generates a documentation of the action.
		/// </summary>
		/// <param name="step">A documentation step the documentation of the action will be appended to.</param>
		/// <param name="appendices">Documentation appendices. If the action requires an appendix, it can add items to it.</param>
		public override void GenerateDocumentation(Step step, Appendices appendices)
		{
			// The connector writes the location into the description between the given prefix and
			// suffix.
			DataConnectorDefinition.GenerateDocumentation<DbDataConnectorBase>(step.Description, this.Project,
				"Delete rows in database table " + TableName.ToString(null) + " located at ", " where ");
			Table matchedColumnsTable = new Table(2);
			// Each pair gives one row, with the model column on the left and the database column
			// on the right.
			matchedColumnsTable.AddRow("Table model column", "Database table column");
			foreach (NamePair cp in MatchingColumns)
				matchedColumnsTable.AddRow(new Paragraph(cp.Name1), new Paragraph(cp.Name2));
			step.Items.Add(matchedColumnsTable);
		}
	}
}
