namespace Morph.CSContracts.Transformations
{
	using System.Linq;
	using System.Xml.Linq;

	using Morph.CSContracts.Documentation;
	using Morph.CSContracts.Errors;
	using Morph.CSContracts.Queries;
	using Morph.CSContracts.Attributes;
	using Morph.CSContracts.DataConnectors;
	using Morph.CSContracts.Util;

	/// <summary>
	/// Implementation of an action that deletes rows from a database table.
	/// </summary>
	/// <seealso cref="ActionBase" />
	[ActionCategory("Workflow", new string[] { "External" })]
	[MiniHelp("Delete rows from a database table using a query condition.")]
	[HelpTopic("deletedbrows")]
	[DisplayName("Delete database rows")]
	public class DeleteDbRowsTransformation : ActionBase, IActionWithDataConnector
	{
		private Query _Query = new Query();

		/// <summary>
		/// Initializes a new instance of the <see cref="DeleteDbRowsTransformation"/> class.
		/// </summary>
		public DeleteDbRowsTransformation() : base(1, 1) { }

		/// <summary>
		/// Gets the reference to a database query.
		/// </summary>
		public Query Query { get { return _Query; } set { _Query = value; } }

		/// <summary>
		/// Validates the action properties and return a collection of errors.
		/// </summary>
		/// <param name="proj">The project.</param>
		/// <param name="res">Errors collection.</param>
		protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
			// Custom SQL queries are rejected; only built queries with a defined condition are
			// accepted.
			if (Query.QueryType == SqlQueryType.CustomSql)
				res.AddError(new InvalidPropertyValueError("Query", "Type of query", null));
			else
			{
				// A condition is required so the delete never runs without a filter.
				if (!Query.IsConditionDefined)
					res.AddError(new InvalidPropertyValueError("Query", "Condition", null));
			}
		}

		/// <summary>
		/// Gets the textual description of the action.
		/// </summary>
		public override string Description
		{
			get
			{
				if (ArePropertiesValid)
					return "Delete rows in database table " + Query.Model.TableName.InDoubleQuotes() +
						" located at " + Query.DataConnectorDefinition.Description + " where ";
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
			// Parameters are collected from the whole query, including its connector and
			// condition.
			Query.CollectParameterNames(RefParameterNames);
		}

		/// <summary>
		/// Gets a reference to <c>DataConnectorDefinition</c>.
		/// </summary>
		public DataConnectorDefinition DataConnectorDefinition { get { return Query.DataConnectorDefinition; } }

		/// <summary>
		/// Read the properties describing the action.
		/// </summary>
		/// <param name="data">An XML element containing the properties.</param>
		public override void ReadOverride(XElement data)
		{
			Query.Read(data.Element("Query"));
		}

		/// <summary>
		/// Saves content of the action.
		/// </summary>
		/// <param name="name">Name of the top XML element.</param>
		/// <returns>An XML element containing the actions properties.</returns>
		public override XElement Save(string name)
		{
			XElement res = base.Save(name);
			res.Add(Query.Save("Query"));
			return res;
		}

		/// <summary>
		/// Generates a documentation of the action.
		/// </summary>
		/// <param name="step">A documentation step the documentation of the action will be appended to.</param>
		/// <param name="appendices">Documentation appendices. If the action requires an appendix, it can add items to it.</param>
		public override void GenerateDocumentation(Step step, Appendices appendices)
		{
			// Same text as Description, but the table name uses InQuotes instead of
			// InDoubleQuotes.
			Query.DataConnectorDefinition.GenerateDocumentation<DbDataConnectorBase>(step.Description, Project,
				"Delete rows in database table " + Query.Model.TableName.InQuotes() + " located at ",
				" where ");
		}
	}
}
