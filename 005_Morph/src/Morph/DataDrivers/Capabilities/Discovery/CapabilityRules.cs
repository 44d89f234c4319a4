using Morph.CSContracts.Actions;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using System.Linq;

namespace Morph.DataDrivers.Capabilities.Discovery
{
    public class CapabilityRules
    {
        /// <summary>
        /// Each rule applies on its own when its IsApplicable matches the requested capability and
        /// system. Connector rules narrow the bulk loaders for InstallCapability; the generated
        /// rules remove one action type for one capability on the listed systems.
        /// </summary>
        // The rules read the built names of the systems and capabilities this version named otherwise: PostgreSQL
        // (PostgreSql), MicrosoftSQLServer (SqlServer), Redshift (Amazon_Redshift), Access (Microsoft_Access),
        // ExcelSpreadsheet (Microsoft_Excel), LocalFileSystem (FileSystem_TabularAndTextualFormats), Sftp (SFTP_Server),
        // and BulkExport (InstallCapability: the bulk load of a dataset into a database, narrowed to the bulk loaders
        // and blocked on the databases without bulk export). Enum aliases would do the same, but an alias of an
        // enum value becomes the name its ToString gives, so the built names are used here instead.
        public static readonly CompatibilityRule[] Rules = new CompatibilityRule[]
        {
            new CompatibilityRule
            {
                // The description text follows "capability; command; loader" and is for reading
                // only; matching is done by IsApplicable.
                Description = "InstallCapability; WriteDataCommand; PostgreSqlLoad",
                IsApplicable = (a, c) => a == ActionCapability.BulkExport && c == KnownSystem.PostgreSQL,
                ConnectorFilter = a => a == typeof(PostgreSqlDataConnector),
            },
            new CompatibilityRule
            {
                Description = "InstallCapability; WriteDataCommand; SqlServerLoad",
                IsApplicable = (a, c) => a == ActionCapability.BulkExport && c == KnownSystem.MicrosoftSQLServer,
                // The SQL Server connector (004 DataConnectors/SqlDataConnector.cs) is out of the build (another
                // version); it is matched by its full name, which no built connector has until it comes in
                ConnectorFilter = a => a.FullName == "Morph.CSContracts.DataConnectors.SqlDataConnector",
            },
            new CompatibilityRule
            {
                Description = "InstallCapability; WriteDataCommand; SFLoad+ODBCLoad",
                IsApplicable = (a, c) => a == ActionCapability.BulkExport && c == KnownSystem.Snowflake,
                ConnectorFilter = a => a == typeof(SnowflakeDataConnector) || a == typeof(OdbcDataConnector),
            },
            new CompatibilityRule
            {
                Description = "InstallCapability; WriteDataCommand; BigQueryLoad",
                IsApplicable = (a, c) => a == ActionCapability.BulkExport && c == KnownSystem.BigQuery,
                ConnectorFilter = a => a == typeof(BigQueryDataConnector),
            },
            new CompatibilityRule
            {
                Description = "InstallCapability; WriteDataCommand; Bulk export is not supported",
                IsApplicable = (a, c) => a == ActionCapability.BulkExport && KnownSystemRepository.NoBulkExportDbs.Contains(c),
                ConnectorFilter = a => false, // blocks all loaders
            },

            SqlCommandActionRule(typeof(SqlCommandAction), ActionCapability.ExecuteNoData, new KnownSystem[] { KnownSystem.Redshift, KnownSystem.Access, KnownSystem.ExcelSpreadsheet, KnownSystem.Teradata }),
            SqlCommandActionRule(typeof(SqlCommandAction), ActionCapability.ExecuteReturnsRecordset, new KnownSystem[] { KnownSystem.Redshift, KnownSystem.Teradata }),
            SqlCommandActionRule(typeof(SqlCommandAction), ActionCapability.ExecuteReturnsScalar, new KnownSystem[] { KnownSystem.Redshift, KnownSystem.Access, KnownSystem.ExcelSpreadsheet, KnownSystem.Teradata }),
            SqlCommandActionRule(typeof(SqlCommandAction), ActionCapability.ExecuteReturnsScalarValueOrDefault, new KnownSystem[] { KnownSystem.Redshift }),
            SqlCommandActionRule(typeof(SqlCommandAction), ActionCapability.ExecuteReturnsNonQuery, new KnownSystem[] { KnownSystem.Redshift }),
            SqlCommandActionRule(typeof(FileTransferAction), ActionCapability.DownloadFileWithOriginalName, new KnownSystem[] { KnownSystem.LocalFileSystem }),
            SqlCommandActionRule(typeof(FileTransferAction), ActionCapability.DownloadFileWithTargetName, new KnownSystem[] { KnownSystem.LocalFileSystem }),
            SqlCommandActionRule(typeof(FileTransferAction), ActionCapability.ListFiles, new KnownSystem[] { KnownSystem.Sftp }),
            SqlCommandActionRule(typeof(FileTransferAction), ActionCapability.ListFilesWithNameFilter, new KnownSystem[] { KnownSystem.Sftp }),
            SqlCommandActionRule(typeof(FileTransferAction), ActionCapability.ListFilesWithoutSubentries, new KnownSystem[] { KnownSystem.Sftp }),
            SqlCommandActionRule(typeof(FileTransferAction), ActionCapability.UploadFileWithOriginalName, new KnownSystem[] { KnownSystem.Sftp }),
            SqlCommandActionRule(typeof(FileTransferAction), ActionCapability.DownloadFolderWithOriginalName, new KnownSystem[] { KnownSystem.Sftp }),
            SqlCommandActionRule(typeof(FileTransferAction), ActionCapability.DownloadFolderWithTargetName, new KnownSystem[] { KnownSystem.Sftp }),
            SqlCommandActionRule(typeof(FileTransferAction), ActionCapability.UploadFileWithTargetName, new KnownSystem[] { KnownSystem.Sftp }),
            SqlCommandActionRule(typeof(FileTransferAction), ActionCapability.DeleteFile, new KnownSystem[] { KnownSystem.Sftp }),
            SqlCommandActionRule(typeof(FileTransferAction), ActionCapability.UploadFolderWithOriginalName, new KnownSystem[] { KnownSystem.Sftp }),
        };

        /// <summary>
        /// Builds an exclusion rule: when the capability is requested against one of the listed
        /// systems, the given action type is filtered out and every other type passes. The
        /// description reads like "[Amazon_Redshift, Teradata]; !SqlCommandAction;
        /// !ExecuteReturnsRecordset". The systems array is captured by the lambda, so changing it
        /// later changes what the rule matches.
        /// </summary>
        private static CompatibilityRule SqlCommandActionRule(System.Type actionType, ActionCapability capability, KnownSystem[] systemIds)
            => new CompatibilityRule
            {
                Description = $"[{string.Join(", ", systemIds.Select(p => p.ToString()))}]; !{actionType.Name}; !{capability}",
                IsApplicable = (a, c) => a == capability && systemIds.Contains(c),
                ActionFilter = a => a != actionType
            };
    }
}
