/*
 * Bulk-exports the single input table into a database table reached through a data connector, and
 * holds the settings for that export. Validation, the description, name collection, XML read/save,
 * cloning and documentation all branch the same way on two settings. Explicit column mappings are
 * handled only when ColumnMappingMode is Explicit. The CheckConstraints and TableLock flags are
 * handled only when DbType is Sql. ReadOverride and Save must keep the same element and attribute
 * names so that a saved action reloads with the same settings.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using System;

using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Bulk export to database")]
    [HelpTopic("bulkexportdb")]
    [MiniHelp("Fast export into a database table (only a limited set of target databases is supported).")]
    [ActionCategory("Export", "Database")]
    [ActionCapability(ActionCapability.BulkExport)]
    [System(SystemAttributeMode.Exclude,
        KnownSystem.Access, KnownSystem.AnyODBC, KnownSystem.ApacheHive, KnownSystem.AwsAthena, 
        KnownSystem.Redshift, KnownSystem.Databricks, KnownSystem.Db2, KnownSystem.Db2ForISeries, KnownSystem.Denodo, KnownSystem.Exasol, KnownSystem.GenericSql2003, KnownSystem.Hana,
        KnownSystem.MariaDb, KnownSystem.MySQL,
        KnownSystem.Sqlite,
        KnownSystem.SybaseIq,
        KnownSystem.Teradata, KnownSystem.Vertica)]  // compatible with Postgres, Oracle, SQL Server
    [UnavailableInFreeVersion]
    [LogicOwner(CodeOwners.BelriRo)]
    public class BulkExportDbAction : ActionBase, IActionWithDataConnector<DbDataConnectorBase, BigQueryDataConnector>
    {
        /// <summary>
        /// A new action starts with the enum's zero value, but ReadOverride falls back to BigQuery
        /// when the DbType attribute is missing, and the two need not be the same value.
        /// </summary>
        private BulkExportDbType dbType;
        private DataConnectorDefinition dataConnectorDefinition = new DataConnectorDefinition();
        private TypifiedText tableName = new TypifiedText();
        /// <summary>
        /// A new action starts with the enum's zero value, while ReadOverride falls back to
        /// Automatic when the attribute is missing.
        /// </summary>
        private ExportDbColumnMappingMode columnMappingMode;
        /// <summary>
        /// Used only in Explicit mode; in Automatic mode it is neither validated nor saved, so any
        /// mappings it holds are lost on a Save/Read round trip.
        /// </summary>
        private ColumnMappingCollection columnMappings = new ColumnMappingCollection();
        /// <summary>
        /// Read and saved only when DbType is Sql; for other types it keeps its current value
        /// (false on a new instance).
        /// </summary>
        private bool checkConstraints;
        private bool tableLock;

        public BulkExportDbAction()
            : base(1, 1)
        {
        }

        public BulkExportDbType DbType
        {
            get { return dbType; }
            set { dbType = value; }
        }

        public DataConnectorDefinition DataConnectorDefinition
        {
            get { return dataConnectorDefinition; }
            set { dataConnectorDefinition = value; }
        }

        /// <summary>
        /// Forwards to the current DataConnectorDefinition, so assigning a new definition
        /// afterwards discards the reference set here.
        /// </summary>
        public void SetDataConnectorReference(string name, bool isShared)
        {
            DataConnectorDefinition.SetReference(name, isShared);
        }

        public DependencyKind DependencyKind
        {
            // The export always writes out of the project, so the dependency is reported as
            // outbound regardless of settings.
            get { return DependencyKind.Outbound; }
        }

        public TypifiedText TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }

        public ExportDbColumnMappingMode ColumnMappingMode
        {
            get { return columnMappingMode; }
            set { columnMappingMode = value; }
        }

        public ColumnMappingCollection ColumnMappings
        {
            get { return columnMappings; }
            set { columnMappings = value; }
        }

        public bool CheckConstraints // used only for SQL Server
        {
            get { return checkConstraints; }
            set { checkConstraints = value; }
        }

        public bool TableLock // used only for SQL Server
        {
            get { return tableLock; }
            set { tableLock = value; }
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // Each check appends to res instead of throwing, so all problems are reported
            // together; mappings are checked against the first input only in Explicit mode.
            DataConnectorDefinition.ValidateProperties(res, Module.Parameters, "Output data connector");
            TableName.ValidateProperties(res, "Output table", true, Module.Parameters);
            if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
            {
                ColumnMappings.ValidateProperties(res, FirstInput);
            }
        }

        public override string Description
        {
            get
            {
                // Returns null while any property is invalid, so callers must handle a missing
                // description.
                if (ArePropertiesValid)
                {
                    return "exporting " + TableName.ToString() + " to " + DataConnectorDefinition.Description;
                }
                else
                {
                    return null;
                }
            }
        }

        public override Documentation.InputOutputDescription InputOutputDescription
        {
            get
            {
                // A List-type connector shows its name as is; any other type passes the name
                // through ContractsUtil.ParameterName first. An invalid connector gives an empty
                // output name and false.
                if (DataConnectorDefinition.ArePropertiesValid(Module.Parameters))
                {
                    var outputName = DataConnectorDefinition.Type == DataConnectorDefinitionType.List ?
                        DataConnectorDefinition.Name : ContractsUtil.ParameterName(DataConnectorDefinition.Name);
                    return new Documentation.InputOutputDescription("Input table", outputName, true);
                }
                else
                {
                    return new Documentation.InputOutputDescription("Input table", string.Empty, false);
                }
            }
        }

        public override bool CausesSideEffects
        {
            // Always true: running the action changes the target table.
            get { return true; }
        }

        public override void CollectColumnNames()
        {
            if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
            {
                // Only Name1 (the source-side name, per the documentation table) is collected,
                // because destination names are not columns of the input.
                CollectColumnNames(ColumnMappings.Select(cm => cm.Name1));
            }
        }

        public override void CollectParameterNames()
        {
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);
            TableName.CollectParameterNames(RefParameterNames);
        }

        public override void ReadOverride(XElement data)
        {
            // Enum attributes fall back to defaults when missing, so older or hand-written XML
            // without them still loads.
            DbType = data.GetXAttributeEnumValue<BulkExportDbType>("DbType", BulkExportDbType.BigQuery);
            DataConnectorDefinition.Read(data.Element("DataConnector"));
            TableName.Read(data.Element("TableName"));
            ColumnMappingMode = data.GetXAttributeEnumValue<ExportDbColumnMappingMode>("ColumnMappingMode", ExportDbColumnMappingMode.Automatic);
            if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
            {
                ColumnMappings.Read(data.Element("ColumnMappings"));
            }
            // Only the Sql type reads the two flags; for other types they are not read at all.
            if (DbType == BulkExportDbType.Sql)
            {
                CheckConstraints = data.GetXAttributeBoolValue("CheckConstraints", false);
                TableLock = data.GetXAttributeBoolValue("TableLock", false);
            }
        }

        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            // Mapping-mode and DbType-dependent parts are added after the fixed ones, matching
            // exactly the conditions ReadOverride uses.
            res.Add(
                XmlUtil.CreateAttribute("DbType", DbType),
                DataConnectorDefinition.Save("DataConnector"),
                TableName.Save("TableName"),
                XmlUtil.CreateAttribute("ColumnMappingMode", ColumnMappingMode));
            if (ColumnMappingMode == ExportDbColumnMappingMode.Explicit)
            {
                res.Add(ColumnMappings.Save("ColumnMappings"));
            }
            if (DbType == BulkExportDbType.Sql)
            {
                res.Add(
                    XmlUtil.CreateAttribute("CheckConstraints", CheckConstraints),
                    XmlUtil.CreateAttribute("TableLock", TableLock));
            }
            return res;
        }

        public override ActionBase Clone()
        {
            var res = base.Clone<BulkExportDbAction>();
            res.DbType = DbType;
            // Reference-typed settings get their own Clone so that editing the copy leaves this
            // action unchanged.
            res.DataConnectorDefinition = DataConnectorDefinition.Clone();
            res.TableName = TableName.Clone();
            res.ColumnMappingMode = ColumnMappingMode;
            res.ColumnMappings = ColumnMappings.Clone();
            res.CheckConstraints = CheckConstraints;
            res.TableLock = TableLock;
            return res;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            // The step description is built from fragments in order: connector text ("exporting …
            // in"), then "table", the table name and "in", so reordering these calls garbles the
            // sentence.
            DataConnectorDefinition.GenerateDocumentation<DbDataConnectorBase>(step.Description, Project, sharedDataConnectors, Module.Parameters, "exporting", "in");
            step.Description.AddText("table", null);
            step.Description.AddTableName(TableName.Value);
            step.Description.AddText("in", null);
            if (ColumnMappingMode == ExportDbColumnMappingMode.Automatic)
            {
                step.AddParagraph("Column names are the same in source and destination table.");
            }
            else
            {
                step.AddParagraph("Mappings between column names in source and destination table:");
                var table = new Documentation.Table(2);
                table.AddRow("In source table", "In destination table");
                foreach (var mapping in ColumnMappings)
                {
                    table.AddRow(ContractsUtil.ColumnName(mapping.Name1), ContractsUtil.ColumnName(mapping.Name2));
                }
                step.Items.Add(table);
            }
            if (DbType == BulkExportDbType.Sql)
            {
                // NOCHECK is documented when CheckConstraints is false, which is also the value
                // used when the attribute is missing on read.
                if (!CheckConstraints)
                {
                    step.AddParagraph("SQL Server NOCHECK option is used, so that check constraints in destination table are not verified during the export.");
                }

                if (TableLock)
                {
                    step.AddParagraph("SQL Server option TABLOCK is used, thus obtaining a lock on the table.");
                }
            }
        }
    }

}
