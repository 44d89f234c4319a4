using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Converters.Query;

namespace Morph.CSContracts.Queries
{
    /// <summary>
    /// A database query: the data connector it runs on and either a query-builder model or a given
    /// SQL statement, with the parameters embedded in it and the layout of the window that edits it.
    /// </summary>
    public class Query : IXmlPersistable
    {
        public Query()
        {
        }

        /// <summary>
        /// An empty query that uses its own (embedded) parameters or the module's.
        /// </summary>
        public Query(bool useEmbeddedParameters)
        {
            UseEmbeddedParameters = useEmbeddedParameters;
        }

        /// <summary>
        /// A query-builder query on the given model.
        /// </summary>
        public Query(SqlQueryModel model)
        {
            Model = model ?? throw new ArgumentNullException(nameof(model));
            QueryType = SqlQueryType.QueryBuilder;
        }

        /// <summary>
        /// A query of the given SQL statement, which is run as it is.
        /// </summary>
        public Query(string statement)
        {
            Statement = statement ?? string.Empty;
            QueryType = SqlQueryType.CustomSql;
        }

        public Query(string dataConnectorName, bool isSharedDataConnector, bool useEmbeddedParameters)
        {
            DataConnectorDefinition = new DataConnectorDefinition(dataConnectorName, isSharedDataConnector);
            UseEmbeddedParameters = useEmbeddedParameters;
        }

        public DataConnectorDefinition DataConnectorDefinition { get; set; } = new DataConnectorDefinition();

        public SqlQueryType QueryType { get; set; } = SqlQueryType.QueryBuilder;

        /// <summary>
        /// The query-builder model (used when the type is QueryBuilder).
        /// </summary>
        public SqlQueryModel Model { get; set; } = new SqlQueryModel();

        /// <summary>
        /// The given SQL text (used when the type is CustomSql).
        /// </summary>
        public string Statement { get; set; } = string.Empty;

        /// <summary>
        /// When set, the query's own <see cref="Parameters"/> are used instead of the module's.
        /// </summary>
        public bool UseEmbeddedParameters { get; set; }

        public ParameterCollection Parameters { get; set; } = new ParameterCollection();

        /// <summary>
        /// The saved widths of the result columns of a custom SQL statement, by field name.
        /// </summary>
        public QueryColumnCollection Columns { get; set; } = new QueryColumnCollection();

        #region File

        /// <summary>
        /// The query file this query was read from or last saved to; empty for a query never saved.
        /// </summary>
        public string FilePath { get; set; } = string.Empty;

        public string FileName => string.IsNullOrEmpty(FilePath) ? string.Empty : Path.GetFileNameWithoutExtension(FilePath);

        /// <summary>
        /// The project the query file was saved with (the query window sets it on save).
        /// </summary>
        public string ProjectPath { get; set; } = string.Empty;

        /// <summary>
        /// Writes the query file to filePath, which becomes the query's path. The file carries the query
        /// format version, which <see cref="ReadFile"/> checks.
        /// </summary>
        public void SaveFile(string filePath)
        {
            var element = Save(nameof(Query));
            element.Add(new XAttribute("version", ContractsUtil.GetQueryVersion()),
                new XAttribute(nameof(ProjectPath), ProjectPath ?? string.Empty));
            new XDocument(element).Save(filePath);
            FilePath = filePath;
        }

        /// <summary>
        /// Reads a query file, first brought to the format of this version; what the conversion reports
        /// goes to warnings. A file of a newer format than this program reads throws.
        /// </summary>
        public static Query ReadFile(string filePath, out List<string> warnings)
        {
            var element = XDocument.Load(filePath).Root;
            if (!QueryConverter.ParseEnsureQueryVersion(element, Convert.ToInt32(ContractsUtil.GetQueryVersion()), out _, out warnings))
                throw new FormatException(warnings.Count > 0 ? string.Join(Environment.NewLine, warnings) : "The file holds no query.");
            var query = new Query();
            query.Read(element);
            query.ProjectPath = (string)element.Attribute(nameof(ProjectPath)) ?? string.Empty;
            query.FilePath = filePath;
            return query;
        }

        #endregion

        #region Editor layout

        public int WindowWidth { get; set; }

        public int WindowHeight { get; set; }

        public string QueryBuilderObjectsAreaWidth { get; set; }

        public string QueryBuilderConditionAreaHeight { get; set; }

        public string QueryBuilderFiltersAreaHeight { get; set; }

        public string CustomSqlObjectsAreaWidth { get; set; }

        public string CustomSqlQueryAreaHeight { get; set; }

        #endregion

        /// <summary>
        /// True when the query restricts its rows: a built query with a WHERE condition (a tree with
        /// a root, or custom text). A custom SQL statement has no condition of its own.
        /// </summary>
        public bool IsConditionDefined
        {
            get
            {
                if (QueryType != SqlQueryType.QueryBuilder || Model == null)
                    return false;
                if (Model.WhereConditionType == QueryConditionType.ConditionBuilder)
                    return Model.WhereConditionTree?.Root != null;
                return !string.IsNullOrWhiteSpace(Model.Where);
            }
        }

        public void ValidateProperties(ParameterCollection parameters, ErrorCollection res, MetaDataset metaDataset)
        {
            DataConnectorDefinition.ValidateProperties(res, parameters);
            if (QueryType == SqlQueryType.CustomSql)
            {
                if (string.IsNullOrWhiteSpace(Statement))
                    res.AddError(new MissingPropertyValueError(nameof(Statement)));
            }
            else
            {
                Model.ValidateProperties(res, parameters, metaDataset);
            }
        }

        public void CollectParameterNames(List<string> names)
        {
            DataConnectorDefinition.CollectParameterNames(names);
            if (QueryType == SqlQueryType.CustomSql)
                CollectParameterNamesFromText(Statement, names);
            else
                Model.CollectParameterNames(names);
        }

        /// <summary>
        /// Adds the names of the parameters the text refers to as {Name} (the form
        /// <see cref="ParameterCollection.InsertInText"/> replaces), each once.
        /// </summary>
        internal static void CollectParameterNamesFromText(string text, List<string> names)
        {
            if (string.IsNullOrEmpty(text))
                return;
            int index = 0;
            while (index < text.Length)
            {
                int open = text.IndexOf('{', index);
                if (open < 0)
                    break;
                int close = text.IndexOf('}', open + 1);
                if (close < 0)
                    break;
                int reopen = text.LastIndexOf('{', close - 1, close - open - 1);
                if (reopen > open)
                {
                    index = reopen;
                    continue;
                }
                string name = text.Substring(open + 1, close - open - 1);
                if (name.Length > 0 && name.IndexOf('\r') < 0 && name.IndexOf('\n') < 0 && !names.Contains(name))
                    names.Add(name);
                index = close + 1;
            }
        }

        public void GenerateDocumentation(Step step, Appendices appendices, int appendixThreshold)
        {
            if (QueryType == SqlQueryType.CustomSql)
            {
                Statement.AddLimitedSizeStringToDocumentationStep(step, appendices, appendixThreshold);
                return;
            }
            var p = step.Description;
            p.AddText("Table: " + Model.TableName.ToString() + ". ", null);
            if (Model.SelectItems.Count > 0)
                p.AddText("Columns: " + string.Join(", ", Model.SelectItems.Select(i => i.Name)) + ". ", null);
            if (Model.UseDistinct)
                p.AddText("Distinct rows only. ", null);
            if (!Model.SelectAllRows)
                p.AddText("First " + Model.Rows.ToString() + " rows. ", null);
        }

        public Query Clone()
        {
            var res = (Query)MemberwiseClone();
            res.DataConnectorDefinition = DataConnectorDefinition.Clone();
            res.Model = Model?.Clone();
            res.Parameters = Parameters.Clone();
            res.Columns = Columns?.Clone();
            return res;
        }

        #region Read, Save

        public void Read(XElement data)
        {
            if (data == null)
                return;
            DataConnectorDefinition = new DataConnectorDefinition();
            if (data.Element(nameof(DataConnectorDefinition)) != null)
                DataConnectorDefinition.Read(data.Element(nameof(DataConnectorDefinition)));
            QueryType = Enum.TryParse((string)data.Attribute(nameof(QueryType)), out SqlQueryType type) ? type : SqlQueryType.QueryBuilder;
            Model = new SqlQueryModel();
            if (data.Element(nameof(Model)) != null)
                Model.Read(data.Element(nameof(Model)));
            Statement = (string)data.Element(nameof(Statement)) ?? string.Empty;
            UseEmbeddedParameters = (bool?)data.Attribute(nameof(UseEmbeddedParameters)) ?? false;
            Parameters = new ParameterCollection();
            if (data.Element(nameof(Parameters)) != null)
                Parameters.Read(data.Element(nameof(Parameters)));
            Columns = new QueryColumnCollection();
            Columns.Read(data.Element(nameof(Columns)));
            WindowWidth = (int?)data.Attribute(nameof(WindowWidth)) ?? 0;
            WindowHeight = (int?)data.Attribute(nameof(WindowHeight)) ?? 0;
            QueryBuilderObjectsAreaWidth = (string)data.Attribute(nameof(QueryBuilderObjectsAreaWidth));
            QueryBuilderConditionAreaHeight = (string)data.Attribute(nameof(QueryBuilderConditionAreaHeight));
            QueryBuilderFiltersAreaHeight = (string)data.Attribute(nameof(QueryBuilderFiltersAreaHeight));
            CustomSqlObjectsAreaWidth = (string)data.Attribute(nameof(CustomSqlObjectsAreaWidth));
            CustomSqlQueryAreaHeight = (string)data.Attribute(nameof(CustomSqlQueryAreaHeight));
        }

        public XElement Save(string name = nameof(Query))
        {
            var res = new XElement(name,
                new XAttribute(nameof(QueryType), QueryType),
                new XAttribute(nameof(UseEmbeddedParameters), UseEmbeddedParameters),
                new XAttribute(nameof(WindowWidth), WindowWidth),
                new XAttribute(nameof(WindowHeight), WindowHeight),
                DataConnectorDefinition.Save(nameof(DataConnectorDefinition)),
                (Model ?? new SqlQueryModel()).Save(nameof(Model)),
                new XElement(nameof(Statement), Statement ?? string.Empty),
                Parameters.Save(nameof(Parameters)),
                (Columns ?? new QueryColumnCollection()).Save(nameof(Columns)));
            AddAttributeIfSet(res, nameof(QueryBuilderObjectsAreaWidth), QueryBuilderObjectsAreaWidth);
            AddAttributeIfSet(res, nameof(QueryBuilderConditionAreaHeight), QueryBuilderConditionAreaHeight);
            AddAttributeIfSet(res, nameof(QueryBuilderFiltersAreaHeight), QueryBuilderFiltersAreaHeight);
            AddAttributeIfSet(res, nameof(CustomSqlObjectsAreaWidth), CustomSqlObjectsAreaWidth);
            AddAttributeIfSet(res, nameof(CustomSqlQueryAreaHeight), CustomSqlQueryAreaHeight);
            return res;
        }

        private static void AddAttributeIfSet(XElement element, string name, string value)
        {
            if (value != null)
                element.Add(new XAttribute(name, value));
        }

        #endregion
    }
}
