/*
 * Configures a workflow step that selects rows from a database table, reached through a named data
 * connector, whose key fields match the incoming table, and returns a chosen set of database
 * columns. Matching is defined by name pairs in MatchingColumns, while DbColumnNames lists the
 * columns to return. Validation, parameter and column collection, XML persistence and cloning each
 * walk these properties, and the table name may refer to project parameters.
 */
using System.Linq;
using Morph.CSContracts.Entities.Dialogs;
using Morph.CSContracts.Entities;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Documentation;
using System.Xml.Linq;

namespace Morph.CSContracts.Entities.Transformations
{
    [DisplayName("Select matching database rows"), Tags("Workflow"), HelpTopic("selectdbrows"), MiniHelp("Select rows in a database table where key fields match EasyMorph table.")]
    public class SelectDbRowsTransformation : TransformationBase
    {
        // public constructors ------------------

        public SelectDbRowsTransformation() : base(1, 1)
        {
            // IsDataConnectorShared is not set here and starts false, the same default
            // ReadOverride uses.
            DataConnectorName = string.Empty;
            TableName = new TypifiedText();
            MatchingColumns = new NamePairCollection();
            DbColumnNames = new StringCollection();
        }



        // public properties --------------------

        public string DataConnectorName { get; set; }
        public bool IsDataConnectorShared { get; set; }
        public TypifiedText TableName { get; set; }
        public NamePairCollection MatchingColumns { get; set; }
        public StringCollection DbColumnNames { get; set; }



        // protected methods (TransformationBase) -----------

        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // Requires a connector name, a table name, at least one matching pair and at least one
            // return column; none of these is checked against the input's columns.
            ValidationUtil.ValidateRequiredStringProperty(res, DataConnectorName, "Data connection name", false);
            TableName.ValidateProperties(res, "Table name", true, proj.Parameters);
            if (Util.IsListNullOrEmpty(MatchingColumns))
            {
                res.Add("At least one column must be in the \"Match columns\" parameter.");
            }
            if (!DbColumnNames.Any())
            {
                res.Add("At least one column must be selected in the \"Return columns\" parameter.");
            }
        }

        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    // Uses the raw TableName.Value, so the result reads e.g. Select rows from
                    // table "Orders" via connection "Main" where its key fields match the table.
                    return "Select rows from table " + Util.InDoubleQuotes(TableName.Value) + " via connection " + Util.InDoubleQuotes(DataConnectorName) + " where its key fields match the table";
                }
                return null;
            }
        }

        public override void CollectParameterNames()
        {
            // Only the table name can refer to parameters.
            TableName.CollectParameterNames(RefParameterNames);
        }

        public override void CollectColumnNames()
        {
            // Reports only the Name side of each matching pair; DbColumnNames are not passed to
            // the collector.
            CollectColumnNames(MatchingColumns.Select(p => p.Name));
        }

        public override void ReadOverride(XElement data)
        {
            // The connection name is read with the optional flag used by the other steps'
            // string attributes.
            DataConnectorName = XmlUtil.GetXAttributeValue(data, "DataConnectorName", true);
            // A missing shared flag reads as false.
            IsDataConnectorShared = XmlUtil.GetXAttributeBoolValue(data, "IsDataConnectorShared", false);
            TableName.Read(data.Element("TableName"));
            MatchingColumns.Read(data.Element("MatchingColumns"));
            DbColumnNames.Read(data.Element("DbColumns"));
        }

        public override XElement Save(string name)
        {
            var res = base.Save(name);
            XmlUtil.AddStringAttributeIfNotEmpty(res, "DataConnectorName", DataConnectorName);
            res.Add(new XAttribute("IsDataConnectorShared", IsDataConnectorShared));
            res.Add(TableName.Save("TableName"));
            res.Add(MatchingColumns.Save("MatchingColumns"));
            // The element names MatchingColumns and DbColumns must stay in step with ReadOverride.
            res.Add(DbColumnNames.Save("DbColumns"));
            return res;
        }

        public override TransformationBase Clone()
        {
            // The three reference-typed members are passed through Clone, while the connector name
            // and shared flag are assigned directly.
            return new SelectDbRowsTransformation()
            {
                DataConnectorName = DataConnectorName,
                IsDataConnectorShared = IsDataConnectorShared,
                TableName = TableName.Clone(),
                MatchingColumns = MatchingColumns.Clone(),
                DbColumnNames = DbColumnNames.Clone()
            };
        }

        public override void GenerateDocumentation(Step step)
        {

        }
    }
}
