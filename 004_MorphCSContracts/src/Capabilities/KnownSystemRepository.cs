/*
 * Three static lists of KnownSystem values: database systems, a subset of those, and email
 * systems. Every read of a property returns a new array, so callers share no state through these
 * lists.
 */
namespace Morph.CSContracts.Capabilities
{
    public static class KnownSystemRepository
    {
        /// <summary>
        /// Holds 24 entries, listed in a fixed order.
        /// </summary>
        public static KnownSystem[] DatabaseSystems
        {
            get
            {
                // A collection expression aimed at an array builds a fresh array on each get, so
                // changing the returned array never affects a later read.
                return
                [
                    KnownSystem.Access,
                    KnownSystem.AnyODBC,
                    KnownSystem.ApacheHive,
                    KnownSystem.AwsAthena,
                    KnownSystem.Redshift,
                    KnownSystem.AzureSQL,
                    KnownSystem.BigQuery,
                    KnownSystem.Databricks,
                    KnownSystem.Db2,
                    KnownSystem.Db2ForISeries,
                    KnownSystem.Denodo,
                    KnownSystem.Exasol,
                    KnownSystem.GenericSql2003,
                    KnownSystem.Hana,
                    KnownSystem.MariaDb,
                    KnownSystem.MySQL,
                    KnownSystem.Oracle,
                    KnownSystem.PostgreSQL,
                    KnownSystem.MicrosoftSQLServer,
                    KnownSystem.Snowflake,
                    KnownSystem.Sqlite,
                    KnownSystem.SybaseIq,
                    KnownSystem.Teradata,
                    KnownSystem.Vertica,
                ];
            }
        }

        /// <summary>
        /// Holds 18 entries, each of which also appears in DatabaseSystems. The six database
        /// systems left out are AzureSQL, BigQuery, Oracle, PostgreSQL, MicrosoftSQLServer and
        /// Snowflake, so a check against this list treats only those six as having bulk export.
        /// Adding a system to DatabaseSystems does not add it here; each list is maintained on its
        /// own.
        /// </summary>
        public static KnownSystem[] NoBulkExportDbs
        {
            get
            {
                return
                [
                    KnownSystem.Access,
                    KnownSystem.AnyODBC,
                    KnownSystem.ApacheHive,
                    KnownSystem.AwsAthena,
                    KnownSystem.Redshift,
                    KnownSystem.Databricks,
                    KnownSystem.Db2,
                    KnownSystem.Db2ForISeries,
                    KnownSystem.Denodo,
                    KnownSystem.Exasol,
                    KnownSystem.GenericSql2003,
                    KnownSystem.Hana,
                    KnownSystem.MariaDb,
                    KnownSystem.MySQL,
                    KnownSystem.Sqlite,
                    KnownSystem.SybaseIq,
                    KnownSystem.Teradata,
                    KnownSystem.Vertica,
                ];
            }
        }

        /// <summary>
        /// Holds five entries, none of which appears in either database list, so no system here
        /// counts as both a database and an email system.
        /// </summary>
        public static KnownSystem[] EmailSystems
        {
            get
            {
                return
                [
                    KnownSystem.Gmail,
                    KnownSystem.Outlook,
                    KnownSystem.Exchange,
                    KnownSystem.SMTP,
                    KnownSystem.IMAP,
                ];
            }
        }
    }
}
