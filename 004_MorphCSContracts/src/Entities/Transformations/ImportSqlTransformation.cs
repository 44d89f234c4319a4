using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Queries;

namespace Morph.CSContracts.Entities.Transformations
{
	/// <summary>
	/// Defines a transformation for importing from a database.
	/// </summary>
  [StartTransformation]
  [HelpTopic("importsql")]
  [DisplayName("Import from database")]
  [Tags(new []{ "Database" })]
  [MiniHelp("Import data from a relational database or ODBC using a query.")]
	public class ImportSqlTransformation : TransformationBase
	{
    #region Public properties

    /// <summary>
    /// Gets or sets the query object encapsulating the settings of the SQL query.
    /// </summary>
    /// <value>The query.</value>
		public Query Query { get; set; }

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="ImportSqlTransformation"/> class.
    /// </summary>
    public ImportSqlTransformation() : base(noFirstInput, onePrimaryOutput) 
		{
			// Starts with an empty query so Read, Save and validation always have an object to
			// work on.
			Query = new Query();
		}

    /// <summary>
    /// Initializes a new instance of the <see cref="ImportSqlTransformation"/> class.
    /// </summary>
    /// <param name="query">The query to load.</param>
    public ImportSqlTransformation(Query query) : this() 
		{
			// Keeps the caller's query object as is, so later changes to it are seen by this
			// transformation.
			Query = query;
		}

    /// <summary>
    /// Validates the properties specific to this transformation.
    /// </summary>
    /// <param name="proj">The project.</param>
    /// <param name="res">The collection of validation errors.</param>
    protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
		{
      Query.ValidateProperties(proj, res);
		}

    #region Public overrides

    /// <summary>
    /// Gets the short transformation description based on its properties.
    /// </summary>
    public override string Description
    {
      get
      {
        if (ArePropertiesValid)
        {
          var res = string.Empty;
          // A table import names the table and then the connector; any other query type names only
          // the connector.
          if (Query.QueryType == QueryType.Table)
          {
            res += Resources.ImportTable + Util.InDoubleQuotes(Query.Model.TableName) + Resources.From;
          }
          else
          {
            res += Resources.ImportQuery;
          }
          // The connector name is appended in both branches, after the table part when there is
          // one.
          return res + Util.InDoubleQuotes(Query.DataConnectorName);
        }
        return null;
      }
    }

    /// <summary>
    /// Collects the parameter names used in this transformation.
    /// </summary>
    public override void CollectParameterNames()
    {
      Query.CollectParameterNames(RefParameterNames);
    }

    /// <summary>
    /// Reads the properties of the transformation from an XML element.
    /// </summary>
    /// <param name="data">The XML element.</param>
    public override void ReadOverride(XElement data)
    {
      Query.Read(data.Element(Elem.Query));
    }

    /// <summary>
    /// Saves the transformation as an XML element of the project file.
    /// </summary>
    /// <param name="name">The name of the XML element.</param>
    /// <returns>The XML element.</returns>
    public override XElement Save(string name)
    {
      var x = base.Save(name);
      x.Add(Query.Save(Elem.Query));
      return x;
    }

    /// <summary>
    /// Deep clones this instance of the transformation.
    /// </summary>
    /// <returns>The clone of this instance.</returns>
    public override TransformationBase Clone()
    {
      // The query is cloned so the copy's SQL settings are independent of the original.
      return new ImportSqlTransformation { Query = Query.Clone() };
    }

    /// <summary>
    /// Generates the documentation item for this transformation.
    /// </summary>
    /// <param name="step">The step item to populate.</param>
    public override void GenerateDocumentation(Step step)
    {
      step.Description.AddText(Resources.ImportData);
      step.Description.AddFileName(Query.DataConnectorName);
      if (Query.IsDataConnectorShared)
      {
        step.Description.AddText(Resources.SharedConnection);
      }
      // Only non-table queries show their statement text, since a table import has no statement to
      // document.
      if (Query.QueryType == QueryType.Table)
      {
        step.Description.AddText(Resources.FromTable);
      }
      else
      {
        step.Description.AddText(Resources.FromQuery);
        step.Items.Add(new Paragraph(new ExpressionText(Query.Statement, false)));
      }
    }

    #endregion
	}
}
